namespace BraviBex.Model
{
	/// <summary>
	/// PQ marker types of a Marker's TypeRead/TypeWrite: 0 marker (switch), 1 PQ start, 2 PQ end, 3 sub, 4 index.
	/// </summary>
	public static class PQType
	{
		public const byte Switch = 0;
		public const byte Beginning = 1;
		public const byte End = 2;
		public const byte Sub = 3;
		public const byte Index = 4;
	}
}
