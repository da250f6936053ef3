namespace BraviBex.Model
{
	/// <summary>
	/// Audio file type ids (AudioFile.TypeId), numbered as FormatType; the variants FormatType has no slot
	/// for follow after it.
	/// </summary>
	public enum FileFormatIds
	{
		RiffWave = FormatType.WAV,
		BWAVE = FormatType.BWF,
		Aiff = FormatType.AIFF,
		AiffC = FormatType.AIFC,
		SD2f = FormatType.SD2,
		TFFV = FormatType.TFF,
		RiffWave64 = FormatType.W64OK,
		Aiff2 = 17,
		AudioIff = 18,
		SD2r = 19
	}
}
