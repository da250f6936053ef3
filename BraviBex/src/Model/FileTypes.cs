namespace BraviBex.Model
{
	/// <summary>
	/// Audio format ids of Project.SupportedAudioFormats and the target audio format, numbered as
	/// FormatType; tag 10 stands for "unchanged".
	/// </summary>
	public enum FileTypes
	{
		WAVE = FormatType.WAV,
		BWFWAVE = FormatType.BWF,
		AIFF = FormatType.AIFF,
		SDII = FormatType.SD1,
		SDII_MACSD_NEWER = FormatType.SD2,
		TFFV = FormatType.TFF,
		WAVEBWF = 17
	}
}
