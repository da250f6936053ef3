/*
 * Holds a labelled span as start and end positions, both stored as 64-bit integers.
 */
namespace Regions
{
	internal struct Region
	{
		
		public string Label;

		public long StartPosition;

		public long EndPosition;
	}
}
