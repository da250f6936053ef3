/*
 * Maps each TextID to a fixed English log text for the session block writer and the session
 * reader.
 */
namespace BraviBex.Interfaces
{
    /// <summary>
    /// Log texts of the session reader and writer.
    /// </summary>
    public static class Descriptions
    {
        public enum TextID
        {
            WriteProSessionBlock,
            ReadProSession
        }

        public static string GetUiText(TextID anId)
        {
            switch (anId)
            {
                case TextID.WriteProSessionBlock: return "Writing session block";
                case TextID.ReadProSession: return "Reading session";
            }
            // An id with no case, such as an integer cast to TextID, gives an empty string.
            return string.Empty;
        }
    }
}
