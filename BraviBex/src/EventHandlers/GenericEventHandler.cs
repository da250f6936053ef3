/*
 * Declares a callback type that passes its sender and one string.
 */
namespace BraviBex.EventHandlers
{
	public delegate void GenericEventHandler(object sender, string aText);
}
