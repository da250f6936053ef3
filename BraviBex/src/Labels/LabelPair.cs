/*
 * Pairs two strings as public fields in a value type; both default to null.
 */
namespace Labels
{
	internal struct LabelPair
	{
		
		public string Primary;

		public string Secondary;
	}
}
