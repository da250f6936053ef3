/*
 * Describes a session format as a subclass of Project that keeps separate lists for audio files,
 * pending clips, envelopes, fades, automation lanes, tracks grouped by kind, and chunk headers,
 * along with a running block count. Both constructors start every list except the two chunk lists
 * as an empty list, so later code can add to them without null checks. The four Supported
 * properties build a new list on each read to give the allowed audio formats, sample rates, frame
 * rates and bit depths. SetFormatSpecifications fills the base class's limits for names, gain,
 * markers, tracks and split-file naming.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BraviBex.Model;

namespace BraviBex.Formats
{
    public partial class ProToolsv7 : Project
    {
        /// <summary>
        /// Working collections; the pending lists are kept apart from the main lists of the same
        /// element types.
        /// </summary>
        private List<AudioFile2> audioFiles = null;
        private List<AudioFile2> pendingRegionClips = null;
        private List<EnvelopeEntry> envelopes = null;
        private List<EnvelopeEntry> pendingEnvelopes = null;
        private List<ClipFadeInfo> clipFades = null;
        private List<AutomationLane> automationLanes = null;
        private List<Track> audioTracks = null;
        private List<Track> auxTracks = null;
        private List<Track> videoTracks = null;
        private List<Track> midiTracks = null;
        /// <summary>
        /// Neither constructor creates blocks or ExtraChunkHeaders, so both stay null until code
        /// assigns them.
        /// </summary>
        private List<ChunkEntry> blocks = null;
        private List<ChunkEntry> ExtraChunkHeaders = null;
        private List<FadeFile> renderedFadeFiles = null;
        private List<FadeFile> fadeFiles = null;
        /// <summary>
        /// Reset to zero by both constructors.
        /// </summary>
        private Int32 blockCount = 0;

        /// <summary>
        /// Calls the base constructor with no format id, title, folder or rates, so those depend on
        /// the base class defaults.
        /// </summary>
        public ProToolsv7()
            : base()
        {
            audioFiles = new List<AudioFile2>();
            pendingRegionClips = new List<AudioFile2>();
            envelopes = new List<EnvelopeEntry>();
            pendingEnvelopes = new List<EnvelopeEntry>();
            clipFades = new List<ClipFadeInfo>();
            automationLanes = new List<AutomationLane>();
            audioTracks = new List<Track>();
            auxTracks = new List<Track>();
            videoTracks = new List<Track>();
            midiTracks = new List<Track>();
            renderedFadeFiles = new List<FadeFile>();
            fadeFiles = new List<FadeFile>();
            blockCount = 0;
        }

        /// <summary>
        /// A new target session with the given title, folder, rates and bit depths. It creates the
        /// same lists as the constructor above.
        /// </summary>
        public ProToolsv7(string title, string folder, double sampleRate, int frameRateId, int bitRate, bool bit16, bool bit24, bool bit32)
            : base(FormatInfo.FormatIDProTools70, title, folder, sampleRate, frameRateId)
        {
            // The bit-depth settings are stored before the lists are created; the format id passed
            // to the base is always FormatIDProTools70.
            BitRate = bitRate;
            Bit16 = bit16;
            Bit24 = bit24;
            Bit32 = bit32;
            audioFiles = new List<AudioFile2>();
            pendingRegionClips = new List<AudioFile2>();
            envelopes = new List<EnvelopeEntry>();
            pendingEnvelopes = new List<EnvelopeEntry>();
            clipFades = new List<ClipFadeInfo>();
            automationLanes = new List<AutomationLane>();
            audioTracks = new List<Track>();
            auxTracks = new List<Track>();
            videoTracks = new List<Track>();
            midiTracks = new List<Track>();
            renderedFadeFiles = new List<FadeFile>();
            fadeFiles = new List<FadeFile>();
            blockCount = 0;
        }

        /// <summary>
        /// Each read returns a new list, so a caller can change the result without affecting later
        /// reads.
        /// </summary>
        public override List<int> SupportedAudioFormats
        {
            get
            {
                List<int> AudioFormats = new List<int>();
                AudioFormats.Add((int)AudioFormatENUM.PCM);
                AudioFormats.Add((int)AudioFormatENUM.AES31);
                AudioFormats.Add((int)AudioFormatENUM.BWF);
                return AudioFormats;
            }
        }

        /// <summary>
        /// Six rates: 44100 and 48000, and each of them doubled and quadrupled (88200 and 176400,
        /// 96000 and 192000).
        /// </summary>
        public override List<int> SupportedSampleRates
        {
            get
            {
                List<int> SampleRates = new List<int>();
                SampleRates.Add(44100);
                SampleRates.Add(48000);
                SampleRates.Add(88200);
                SampleRates.Add(96000);
                SampleRates.Add(176400);
                SampleRates.Add(192000);
                return SampleRates;
            }
        }

        /// <summary>
        /// Fifteen entries, each pairing a display label with a FrameRateENUM value cast to int;
        /// callers see them in this order.
        /// </summary>
        public override List<FrameRateClass> SupportedFrameRates
        {
            get
            {
                List<FrameRateClass> SupportedFrameRates = new List<FrameRateClass>();
                SupportedFrameRates.Add(new FrameRateClass("30i fps", (int)FrameRateENUM.FPS_30i));
                SupportedFrameRates.Add(new FrameRateClass("30d", (int)FrameRateENUM.FPS_30d));
                SupportedFrameRates.Add(new FrameRateClass("30.00 fps", (int)FrameRateENUM.FPS_30));
                SupportedFrameRates.Add(new FrameRateClass("29.97d", (int)FrameRateENUM.FPS_29_97d));
                SupportedFrameRates.Add(new FrameRateClass("29.97i fps", (int)FrameRateENUM.FPS_29_97i));
                SupportedFrameRates.Add(new FrameRateClass("29.97 fps", (int)FrameRateENUM.FPS_29_97));
                SupportedFrameRates.Add(new FrameRateClass("25.00i fps", (int)FrameRateENUM.FPS_25i));
                SupportedFrameRates.Add(new FrameRateClass("25.00 fps", (int)FrameRateENUM.FPS_25));
                SupportedFrameRates.Add(new FrameRateClass("24.00 fps", (int)FrameRateENUM.FPS_24));
                SupportedFrameRates.Add(new FrameRateClass("23.98 fps", (int)FrameRateENUM.FPS_23_98));
                SupportedFrameRates.Add(new FrameRateClass("60.00 fps", (int)FrameRateENUM.FPS_60));
                SupportedFrameRates.Add(new FrameRateClass("59.94 fps", (int)FrameRateENUM.FPS_59_94));
                SupportedFrameRates.Add(new FrameRateClass("50 fps", (int)FrameRateENUM.FPS_50));
                SupportedFrameRates.Add(new FrameRateClass("47.952 fps", (int)FrameRateENUM.FPS_47_952));
                SupportedFrameRates.Add(new FrameRateClass("47.95 fps", (int)FrameRateENUM.FPS_47_95));
                return SupportedFrameRates;
            }
        }

        /// <summary>
        /// Only 16 and 24 are listed, which agrees with Allow32BitFiles being false below.
        /// </summary>
        public override List<int> SupportedBitRates
        {
            get
            {
                List<int> BitRates = new List<int>();
                BitRates.Add(16);
                BitRates.Add(24);
                return BitRates;
            }
        }

		/// <summary>
		/// Sets the base-class limits for this format: 244 characters for clip and file names, 800
		/// for source paths, 999 markers and 256 tracks.
		/// </summary>
		protected override void SetFormatSpecifications()
        {
            MaxClipGainAllowed = 12;
            // The clip limit is stored as the plain number 12, while the volume limit is that same
            // 12 passed through GetGainFc.
            MaxVolumeGainAllowed = AudioCalculations.GetGainFc(12);
            TrackChannelDefault = 2;
            
            MaxClipNameLength = 244;
            MaxFileNameLength = 244;
            MaxSourceFileLength = 800;
            
            MaxNrOfMarkers = 999;
            // Patterns for naming the left and right files when a stereo file is split; SplitOut
            // true and SpanOut false select split output.
            SplitLeftFormat = "L%n%c";
            SplitRightFormat = "R%n%c";
            Allow32BitFiles = false;
            MaxNrOfTracks = 256;
            PointRef = 1;
            SpanOut = false;
            SplitOut = true;
        }
    }
}
