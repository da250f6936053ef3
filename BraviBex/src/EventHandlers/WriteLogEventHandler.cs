/*
 * Declares a callback type that passes its sender, a text string and an error flag.
 */
namespace BraviBex.EventHandlers
{
	public delegate void WriteLogEventHandler(object sender, string text, bool isError);
}
