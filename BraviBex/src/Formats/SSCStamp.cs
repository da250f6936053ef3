/*
 * Packs eight fields into single bytes, so each value is limited to 0 through 255.
 */
namespace BraviBex.Formats
{
	public struct SSCStamp
	{
		public byte day;

		public byte month;

		public byte year;

		public byte hour;

		public byte min;

		public byte sec;

		public byte tick;

		public byte xtra;
	}
}
