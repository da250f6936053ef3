/*
 * Declares a callback type that passes its sender and an integer; nothing here limits its range.
 */
namespace BraviBex.EventHandlers
{
	public delegate void ProgressEventHandler(object sender, int percent);
}
