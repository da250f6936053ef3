/*
 * Numbers marker kinds 0 to 11 with no gaps; Generic, as 0, is also the default value.
 */
namespace BraviBex.Model
{
	public enum MarkerType
	{
		Generic = 0,
		TrackStart = 1,
		SubIndex = 2,
		TrackEnd = 3,
		EndOfCD = 4,
		SourceIn = 5,
		SourceOut = 6,
		DestinationIn = 7,
		DestinationOut = 8,
		PlaybackStarter = 9,
		LoopStart = 10,
		LoopEnd = 11
	}
}
