// Stand-in for the product's hidden string table (StringTable.Strings), which is not part of this repository.
// It hides nothing and decodes nothing: every id gives a token made from the id alone ("_" + id), distinct per
// id, a valid XML name, and the same in upper and lower case (readers compare case-changed text with it). Formats that take their tags from it write and read these tokens, not the real text.
namespace StringTable
{
    public static class Strings
    {
        public static string Lookup(int id)
        {
            return "_" + id;
        }
    }
}
