/*
 * Declares a callback type that passes its sender and a status string.
 */
namespace BraviBex.EventHandlers
{
	public delegate void ProgressStatusEventHandler(object sender, string aStatus);
}
