/*
 * Defines a contract with two read-only counts, three settable options and a parameterless Reset.
 */
namespace BraviBex.Formats
{
	public interface ISoundscape
	{
		int NrMutedParts
		{
			get;
		}

		int NrUnassignedParts
		{
			get;
		}

		byte Layouting
		{
			get;
			set;
		}

		bool IgnoreMutedParts
		{
			get;
			set;
		}

		bool IgnoreUnassignedParts
		{
			get;
			set;
		}

		void Reset();
	}
}
