using BraviBex.Model;

namespace BraviBex.Formats
{
    /// <summary>
    /// Texts, names and labels the ProToolsv5 session reader uses.
    /// </summary>
    public static class ProToolsv5Texts
    {
        // Log texts of Load.
        public const string LogStartLoading = "Start loading Pro Tools session: ";
        public const string LogVersion = "Version Info: ";
        public const string LogProcessingTracks = "Processing tracks...";
        public const string LogProjectLength = "Project length: ";
        public const string LogSamplesSeparator = " samples / ";
        public const string LogFileNotFound = "File not found error while loading Pro Tools session: ";
        public const string LogLoadError = "Error while loading Pro Tools session: ";

        // The extension Save gives the session file; Load cuts the title there.
        public const string SessionExtension = ".ptx";

        // Version prefix of the 9 layout, and the Version, Format and FormatID of each layout.
        public const string Version9Prefix = "9.";
        public const string Version9 = "9.x";
        public const string Format9 = FormatInfo.FormatStringProTools9;
        public const string FormatId9 = FormatInfo.FormatIDProTools9;
        public const string Version10 = "10.x";
        public const string Format10 = FormatInfo.FormatStringProTools10;
        public const string FormatId10 = FormatInfo.FormatIDProTools10;
        public const string Version5And6 = "5.x/6.x";
        public const string Format51 = FormatInfo.FormatStringProTools51;
        public const string FormatId51 = FormatInfo.FormatIDProTools51;
        // FormatID of the 7.0 layout, whose directory entries carry no name.
        public const string FormatId70 = FormatInfo.FormatIDProTools70;

        // Name of the directory blocks Load skips.
        public const string SkippedBlockName = "Mtrx";
        // Folder of the session's audio files.
        public const string AudioFilesFolder = "Audio Files";
        // FileRealName of an audio file made from the session's file table.
        public const string NoRealName = "No";
        // Frame texts, which Load leaves at zero.
        public const string ZeroFrames = "0";
    }
}
