/*
 * Holds a settings file path and an index into FormatInfo's conversion target formats, and shows
 * them in the list as "title (format)".
 */
using System.IO;
using BraviBex.Model;

namespace BraviBexControl
{
    /// <summary>
    /// A settings file listed in lstShortCuts, shown by its title and target format.
    /// </summary>
    public class Shortcut
    {
        private string fullPath;
        private int targetFormatIndex;

        public string FullPath
        {
            get { return fullPath; }
        }

        public Shortcut(string fullPath, int targetFormatIndex)
        {
            this.fullPath = fullPath;
            this.targetFormatIndex = targetFormatIndex;
        }

        public override string ToString()
        {
            string[] targetFormats = FormatInfo.GetConversionTargetFormats();
            // An index outside the target list, such as -1 or the list length, leaves out the
            // format part and shows the bare title.
            if (targetFormatIndex >= 0 && targetFormatIndex < targetFormats.Length)
                return Path.GetFileNameWithoutExtension(fullPath) + " (" + targetFormats[targetFormatIndex] + ")";
            return Path.GetFileNameWithoutExtension(fullPath);
        }
    }
}
