using BraviBex.Model;
using BraviBex.Audio_Formats;

namespace BraviBex.Formats
{
    public partial class ProToolsv7 : Project
    {
        /// <summary>
        /// Audio file formats offered to the shared model. PCM and BWF are the tags WAVEFile
        /// gives its files (FORMAT_WAVETAG, FORMAT_BWFTAG); AES31 has no audio file tag of its own.
        /// </summary>
        private enum AudioFormatENUM
        {
            PCM = WAVEFile.FORMAT_WAVETAG,
            BWF = WAVEFile.FORMAT_BWFTAG,
            AES31 = 3
        }

        /// <summary>
        /// Frame rates in the FrameRateId numbering of AudioCalculations, which ReadFrameRate and
        /// WriteImportedSessionCaption map to and from the file's rate code. The rates that
        /// numbering lacks follow after its last id.
        /// </summary>
        private enum FrameRateENUM
        {
            FPS_23_98 = 0,
            FPS_24 = 1,
            FPS_25 = 3,
            FPS_29_97 = 4,
            FPS_29_97d = 5,
            FPS_30 = 6,
            FPS_30d = 7,
            FPS_60 = 8,
            FPS_59_94 = 9,
            FPS_30i = 10,
            FPS_29_97i = 11,
            FPS_25i = 12,
            FPS_50 = 13,
            FPS_47_952 = 14,
            FPS_47_95 = 15
        }

        /// <summary>
        /// Track.TrackType as the track readers set it: 0 for audio, 1 for video.
        /// </summary>
        private enum TrackType
        {
            Audio = 0,
            Video = 1
        }

        /// <summary>
        /// StatusId a file gets when its header could not be read (see AudioFile.GetHeader).
        /// </summary>
        private enum WaveFileStatus
        {
            Error = -1
        }

        /// <summary>
        /// TypeId of an audio file, in the numbering of BraviBex.Model.FormatType.
        /// </summary>
        private enum FileType
        {
            Wave = FormatType.WAV,
            BWF = FormatType.BWF,
            OMF = FormatType.OMF
        }

        /// <summary>
        /// Track.TimeBase of a sample-based track (see ReadTracks3 and DetectTimeSignature).
        /// </summary>
        private enum TimeBaseType
        {
            Samples = 2
        }
    }
}
