/*
 * Numbers container formats 1 to 16, with Unknown as -1; the default value 0 names no member.
 */
namespace BraviBex.Model
{
	public enum FormatType
	{
		Unknown = -1,
		WAV = 1,
		BWF = 2,
		RAWL = 3,
		AIFF = 4,
		AIFC = 5,
		RAWB = 6,
		SD1 = 7,
		SD2 = 8,
		OMF = 9,
		SADIE3 = 10,
		AVI = 11,
		TFF = 12,
		W64OK = 13,
		W64FALSE = 14,
		AU = 15,
		MCSF = 16
	}
}
