/*
 * Internal subclass of Point that adds no members of its own.
 */
namespace BraviBex.Support
{
    internal class DefaultPoint : BraviBex.Model.Point
    {
    }
}
