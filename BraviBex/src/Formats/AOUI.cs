using BraviBex.Model;

namespace BraviBex.Misc
{
    /// <summary>
    /// Texts, names and labels the ProToolsv5 session reader uses.
    /// </summary>
    public static class AOUI
    {
        // Log texts of Load.
        public const string PTProject = "Start loading Pro Tools session: ";
        public const string PTVersion = "Version Info: ";
        public const string PTProCount = "Processing tracks...";
        public const string PTPro = "Project length: ";
        public const string PTSamples = " samples / ";
        public const string PTNotFound = "File not found error while loading Pro Tools session: ";
        public const string PTLoading = "Error while loading Pro Tools session: ";

        // The extension Save gives the session file; Load cuts the title there.
        public const string PTSessionExt = ".ptx";

        // Version prefix of the 9 layout, and the Version, Format and FormatID of each layout.
        public const string PTVer9 = "9.";
        public const string PTV9 = "9.x";
        public const string PTF9 = FormatInfo.FormatStringProTools9;
        public const string PTF9V1 = FormatInfo.FormatIDProTools9;
        public const string PTV10 = "10.x";
        public const string PTF10 = FormatInfo.FormatStringProTools10;
        public const string PTF10V1 = FormatInfo.FormatIDProTools10;
        public const string PTV6 = "5.x/6.x";
        public const string PTF60 = FormatInfo.FormatStringProTools51;
        public const string PTF601 = FormatInfo.FormatIDProTools51;
        // FormatID of the 7.0 layout, whose directory entries carry no name.
        public const string PTF70 = FormatInfo.FormatIDProTools70;

        // Name of the directory blocks Load skips.
        public const string PTSel = "Mtrx";
        // Folder of the session's audio files.
        public const string PTFiles = "Audio Files";
        // FileRealName of an audio file made from the session's file table.
        public const string No = "No";
        // Frame texts, which Load leaves at zero.
        public const string PT0 = "0";
    }
}
