namespace BraviBex.Model
{
	/// <summary>
	/// Sample rates in Hz, the values of Project.SupportedSampleRates.
	/// </summary>
	public enum SampleRate
	{
		Hz44100 = 44100,
		Hz48000 = 48000,
		Hz88200 = 88200,
		Hz96000 = 96000,
		Hz176400 = 176400,
		Hz192000 = 192000
	}

	/// <summary>
	/// Frame rate ids of Project.SupportedFrameRates, numbered by their place in that list.
	/// </summary>
	public enum MovieFrameRate
	{
		TwentyFour,
		TwentyFive,
		TwentyFiveZeroFour,
		TwentyNineNineSeven,
		Thirty,
		ThirtyZeroNineSeven,
		SixtyNineNineFour,
		Sixty,
		SixtyZeroNineSeven,
		OneTwenty
	}

	/// <summary>
	/// Sample bit depths, the values of Project.SupportedBitRates.
	/// </summary>
	public enum Depth
	{
		SixteenBit = 16,
		TwentyfourBit = 24
	}

	/// <summary>
	/// Channel count of a track (Project.TrackChannelDefault).
	/// </summary>
	public enum ChannelFormat
	{
		Stereo = 2
	}

	/// <summary>
	/// Values of Project.PointRef.
	/// </summary>
	public enum DistanceMeasure
	{
		Bars = 1
	}
}
