/// <summary>
/// Holds three shared static string-to-int dictionaries; none is created here, so each stays null
/// until assigned elsewhere.
/// </summary>
internal class LookupTables
{
	internal static System.Collections.Generic.Dictionary<string, int> NameIndex;

	internal static System.Collections.Generic.Dictionary<string, int> ShortNames;

	internal static System.Collections.Generic.Dictionary<string, int> AliasIndex;
}
