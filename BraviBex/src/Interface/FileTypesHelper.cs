using BraviBex.Model;

namespace BraviBex.Interface
{
    /// <summary>
    /// Names of the Soundscape v6.x variants: split suffixes, format descriptions, format ids and the
    /// arrange file extension.
    /// </summary>
    public static class FileTypesHelper
    {
        public const string SplitLeftSuffix = " L.wav";
        public const string SplitRightSuffix = " R.wav";
        public const string VASOFormatInfoV3 = "Soundscape v3";
        public const string VASOFormatInfoV6 = "Soundscape v6.6";
        public const string VasoFormatIdV3 = ProFormatIds.Soundscape;
        public const string VasoFormatIdV6 = FormatInfo.FormatIDSoundScape_Native;
        public const string VasoExtensionFileNameV3 = FormatInfo.SoundScapeExtension;
    }
}
