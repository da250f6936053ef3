/*
 * Declares a callback type that passes its sender and one boolean flag.
 */
namespace BraviBex.EventHandlers
{
	public delegate void ProcessFinishedEventHandler(object sender, bool isFinished);
}
