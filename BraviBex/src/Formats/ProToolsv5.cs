/*
 * Describes one project format's capabilities and limits on top of the shared Project model. It
 * advertises the audio file types, sample rates, frame rates and bit depths it accepts, and sets
 * fixed per-format limits in SetFormatSpecifications. File, region, clip, fade and track records
 * are kept in instance list fields that the constructor prepares. Each Supported getter builds a
 * new list on every call, so a caller can change the returned list without affecting later calls.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace BraviBex.Formats
{
    public partial class ProToolsv5 : BraviBex.Model.Project
    {
        /// <summary>
        /// Several of these lists come in pairs that share an element type, such as FadeFile,
        /// FileEntry, AudioFile2 and Track, so they can hold separate groups of records of the same
        /// kind.
        /// </summary>
        private List<FadeFile> fadeFileEntries;
        private List<FadeFile> fadeRecords;
        private List<ChunkEntry> SubRecords;
        private List<ChunkEntry> blocks;
        private List<FileEntry> fileTable;
        private List<FileEntry> fileEntries;
        private List<AudioFile2> SourceRegions;
        private List<AudioFile2> Regions;
        private List<ClipGeometry> clips;
        private List<AudioClipSettings> trackRegions;
        private List<BraviBex.Model.Track> videoTracks;
        private List<BraviBex.Model.Track> audioTracks;
        private List<BraviBex.Model.Track> TrackOrder;
        /// <summary>
        /// The constructor sets this counter to zero, next to the record lists.
        /// </summary>
        private int blockCount;
        public ProToolsv5()
        {
            // Lists start empty and blockCount at zero, so a fresh session holds no records.
            fileTable = new List<FileEntry>();
            fileEntries = new List<FileEntry>();
            SourceRegions = new List<AudioFile2>();
            Regions = new List<AudioFile2>();
            clips = new List<ClipGeometry>();
            trackRegions = new List<AudioClipSettings>();
            videoTracks = new List<BraviBex.Model.Track>();
            audioTracks = new List<BraviBex.Model.Track>();
            TrackOrder = new List<BraviBex.Model.Track>();
            fadeFileEntries = new List<FadeFile>();
            fadeRecords = new List<FadeFile>();
            blockCount = 0;
        }
        /// <summary>
        /// Casting each enum member to int means the list holds numeric FileTypes codes, three
        /// entries here, rather than enum values.
        /// </summary>
        public override List<int> SupportedAudioFormats
        {
            get
            {
                List<int> list = new List<int>();
                list.Add((int)BraviBex.Model.FileTypes.AIFF);
                list.Add((int)BraviBex.Model.FileTypes.WAVE);
                list.Add((int)BraviBex.Model.FileTypes.BWFWAVE);
                return list;
            }
        }
        /// <summary>
        /// Six rates are listed, from Hz44100 up to Hz192000, again stored as int codes.
        /// </summary>
        public override List<int> SupportedSampleRates
        {
            get
            {
                List<int> list = new List<int>();
                list.Add((int)BraviBex.Model.SampleRate.Hz44100);
                list.Add((int)BraviBex.Model.SampleRate.Hz48000);
                list.Add((int)BraviBex.Model.SampleRate.Hz88200);
                list.Add((int)BraviBex.Model.SampleRate.Hz96000);
                list.Add((int)BraviBex.Model.SampleRate.Hz176400);
                list.Add((int)BraviBex.Model.SampleRate.Hz192000);
                return list;
            }
        }

        /// <summary>
        /// Each entry pairs a display label with an int code from MovieFrameRate; the label text
        /// and the code are passed separately, ten entries in all.
        /// </summary>
        public override List<BraviBex.Model.FrameRateClass> SupportedFrameRates
        {
            get
            {
                List<BraviBex.Model.FrameRateClass> list = new List<BraviBex.Model.FrameRateClass>();
                list.Add(new BraviBex.Model.FrameRateClass("23.976", (int)BraviBex.Model.MovieFrameRate.TwentyFour));
                list.Add(new BraviBex.Model.FrameRateClass("24", (int)BraviBex.Model.MovieFrameRate.TwentyFive));
                list.Add(new BraviBex.Model.FrameRateClass("24.976", (int)BraviBex.Model.MovieFrameRate.TwentyFiveZeroFour));
                list.Add(new BraviBex.Model.FrameRateClass("29.97", (int)BraviBex.Model.MovieFrameRate.TwentyNineNineSeven));
                list.Add(new BraviBex.Model.FrameRateClass("30", (int)BraviBex.Model.MovieFrameRate.Thirty));
                list.Add(new BraviBex.Model.FrameRateClass("30.976", (int)BraviBex.Model.MovieFrameRate.ThirtyZeroNineSeven));
                list.Add(new BraviBex.Model.FrameRateClass("59.94", (int)BraviBex.Model.MovieFrameRate.SixtyNineNineFour));
                list.Add(new BraviBex.Model.FrameRateClass("60", (int)BraviBex.Model.MovieFrameRate.Sixty));
                list.Add(new BraviBex.Model.FrameRateClass("60.976", (int)BraviBex.Model.MovieFrameRate.SixtyZeroNineSeven));
                list.Add(new BraviBex.Model.FrameRateClass("120", (int)BraviBex.Model.MovieFrameRate.OneTwenty));
                return list;
            }
        }
        /// <summary>
        /// Only the 16-bit and 24-bit depths are offered; 32-bit appears in neither this list nor
        /// the Allow32BitFiles setting below.
        /// </summary>
        public override List<int> SupportedBitRates
        {
            get
            {
                List<int> list = new List<int>();
                list.Add((int)BraviBex.Model.Depth.SixteenBit);
                list.Add((int)BraviBex.Model.Depth.TwentyfourBit);
                return list;
            }
        }
        protected override void SetFormatSpecifications()
        {
            this.MaxClipGainAllowed = 12d;
            // The clip limit is stored as the raw 12, but the volume limit passes the same 12
            // through GetGainFc, so it holds that method's result instead of 12.
            this.MaxVolumeGainAllowed = BraviBex.Model.AudioCalculations.GetGainFc(12d);
            this.TrackChannelDefault = (int)BraviBex.Model.ChannelFormat.Stereo;
            // Clip and file names share a 244-character cap, while source file paths may run to
            // 800.
            this.MaxClipNameLength = 244;
            this.MaxFileNameLength = 244;
            this.MaxSourceFileLength = 800;
            this.MaxNrOfMarkers = 999;
            // These suffixes are the left and right parts of a split name, for example "Kick.1"
            // and "Kick.2".
            this.SplitLeftFormat = ".1";
            this.SplitRightFormat = ".2";
            this.Allow32BitFiles = false;
            this.MaxNrOfTracks = 256;
            // Positions use Bars from DistanceMeasure as the reference unit.
            this.PointRef = (int)BraviBex.Model.DistanceMeasure.Bars;
            this.SpanOut = false;
            this.SplitOut = false;
        }
    }
}
