using System;
using System.Collections.Generic;
using System.IO;

namespace BraviBex.Model
{
    /// <summary>
    /// Used to hold information about a single clip
    /// 
    /// </summary>
    public class Clip : IComparable<Clip>, ICloneable
    {

        /******************** region Properties ********************/
        #region Properties


        private int nr;
        private int nrOrig;
        private int id;
        private string name;
        private string sourceInTime;
        private string sourceInFrames;
        private long sourceInSamples;
        private double sourceInMillis;
        private double sourceInOMillis;
        private long timeStamp;
        private string sourceOutTime;
        private string sourceOutFrames;
        private long sourceOutSamples;
        private double sourceOutMillis;
        private string editInTime;
        private string editInFrames;
        private long editInSamples;
        private double editInMillis;
        private string editOutTime;
        private string editOutFrames;
        private long editOutSamples;
        private double editOutMillis;
        private string durationTime;
        private string durationFrames;
        private long durationSamples;
        private double durationMillis;
        private int trackNr;
        private int trackNrOld;
        private int trackLeft;
        private int trackRight;
        private string trackFormat;
        private string trackName;
        private bool trackMute;
        private bool trackSolo;
        private long sourceFileNr;
        private long sourceFileId;
        private string sourceFilePath;
        private string sourceFileType;
        private string sourceFileMediaType;
        private string sourceFileRealName;
        private int sourceFileChannel;
        private int trackChannel;
        private char fileChannel;
        private double fileSampleRate;
        private int fileBitRate;
        private double fileSampleCount;
        private bool symmetricXFade;
        private Fade fadeIn;
        private Fade fadeOut;
        private int fileStatusId;
        private long playRate;
        private int layer;
        private long priority;
        private double overlapInMillis;
        private double overlapOutMillis;
        private string fileRealName;
        private int tempNr;
        public string FileRealName
        {
            get { return fileRealName; }
            set { fileRealName = value; }
        }
        /// <summary>
        /// The tracknr in the file the clip was originally cut from ( for OMF )
        /// </summary>
        public int TrackNrOld
        {
            get { return trackNrOld; }
            set { trackNrOld = value; }
        }

        /// <summary>
        /// Left track nr.
        /// </summary>
        public int TrackLeft
        {
            get { return trackLeft; }
            set { trackLeft = value; }
        }

        /// <summary>
        /// Right trcknr. 
        /// </summary>
        public int TrackRight
        {
            get { return trackRight; }
            set { trackRight = value; }
        }


        /// <summary>
        /// Trackformat = either mono or stereo
        /// </summary>
        public string TrackFormat
        {
            get
            {
                if ((trackFormat == null) || (trackFormat == string.Empty))
                {
                    // Built once and cached while empty or null; a later change to TrackNr,
                    // TrackLeft or TrackRight does not rebuild it unless the property is reset to
                    // null or empty first.
                    if (TrackLeft == TrackRight) trackFormat = string.Format(StringTable.Strings.Lookup(30600), TrackNr);
                    else trackFormat = string.Format(StringTable.Strings.Lookup(30616), TrackLeft) + StringTable.Strings.Lookup(30632) + string.Format(StringTable.Strings.Lookup(30638), TrackRight);
                }

                return trackFormat;
            }
            set
            {
                trackFormat = value;
            }
        }

        /// <summary>
        /// The tracks name
        /// </summary>
        public string TrackName
        {
            get { return trackName; }
            set { trackName = value; }
        }

        /// <summary>
        /// Track was muted when recording
        /// </summary>
        public bool TrackMute
        {
            get { return trackMute; }
            set { trackMute = value; }
        }

        /// <summary>
        /// Track was soloed when recording
        /// </summary>
        public bool TrackSolo
        {
            get { return trackSolo; }
            set { trackSolo = value; }
        }




        /// <summary>
        /// Sourcefilenr, used by OMF now
        /// </summary>
        public long SourceFileNr
        {
            get { return sourceFileNr; }
            set { sourceFileNr = value; }
        }


        /// <summary>
        /// SourceFileId Used in ExporterAVID, not actually an id, but equal to the index in the file list.
        /// </summary>
        public long SourceFileId
        {
            get
            {
                // While a File is attached, the file's FileIdOld overwrites the stored value on
                // every read, so a value set by hand only survives while File is null.
                if (File != null) sourceFileId = File.FileIdOld;
                return sourceFileId;

            }
            set
            {
                sourceFileId = value;
            }
        }

        /// <summary>
        /// The path part of the original sourcefile
        /// </summary>
        public string SourceFilePath
        {
            get { return sourceFilePath; }
            set { sourceFilePath = value; }
        }

        /// <summary>
        /// Sourcefile type, primary used by OMF
        /// </summary>
        public string SourceFileType
        {
            get { return sourceFileType; }
            set { sourceFileType = value; }
        }


        /// <summary>
        /// Media type of sourcefile, used by OMF
        /// </summary>
        public string SourceFileMediaType
        {
            get { return sourceFileMediaType; }
            set { sourceFileMediaType = value; }
        }



        /// <summary>
        /// Source filename in the original format
        /// </summary>
        public string SourceFileRealName
        {
            get { return sourceFileRealName; }
            set { sourceFileRealName = value; }
        }

        /// <summary>
        /// The number of channels ( from sourcefile ), Same as FileChannels, use that instead
        /// </summary>
        public int SourceFileChannel
        {
            get
            {
                // Same pattern: an attached File always wins over the setter, and its channel
                // count is written back into the field.
                if (File != null) sourceFileChannel = File.Channels;
                return sourceFileChannel;
            }
            set { sourceFileChannel = value; }
        }
        /// <summary>
        /// Clips own channelinfo, 
        /// 0 : mono 
        /// 1 : L
        /// 2 : R
        /// 3 : sorround type channel, primark used by OMF
        /// 4 LFE
        /// 5 Ls
        /// 6 Rs
        /// -1 : Auto
        /// 
        /// </summary>
        public int TrackChannel
        {
            get
            {
                // Values below 1 (the constructor's -1 "Auto" and 0 "mono") are replaced on first
                // read: a stereo file gives 2, a mono file gives 1. With no File attached, or with
                // more than two channels, the value stays as it was.
                if (trackChannel < 1)
                {
                    if (FileChannels == 2) trackChannel = 2;
                    else if (FileChannels == 1) trackChannel = 1;
                }
                return trackChannel;
            }
            set { trackChannel = value; }
        }

        /// <summary>
        /// The file channel, always L or R, only relevant for stereo files. Might be obsolete now. 
        /// </summary>
        public char FileChannel
        {
            get { return fileChannel; }
            set { fileChannel = value; }
        }
        /// <summary>
        ///  Number of channel in original file
        /// </summary>
        public short FileChannels
        {
            // Reports 0 when no File is attached; TrackChannel and AudioFormatDescription depend
            // on that 0 to fall through to their default branches.
            get { if (File != null) return File.Channels; else return 0; }
        }


        /// <summary>
        /// Samplerate of original file
        /// </summary>
        public double FileSampleRate
        {
            get
            {
                // The file's sample rate overrides whatever was set; the stored value is only
                // returned when File is null.
                if (File != null) fileSampleRate = File.SampleRate;
                return fileSampleRate;
            }
            set { fileSampleRate = value; }
        }

        /// <summary>
        /// Bitrate from original file
        /// </summary>
        public int FileBitRate
        {
            get
            {
                // The file's bit rate overrides whatever was set; the stored value is only
                // returned when File is null.
                if (File != null) fileBitRate = File.BitRate;
                return fileBitRate;
            }
            set { fileBitRate = value; }
        }

        /// <summary>
        /// Original sourcefiles length in samples
        /// </summary>
        public double FileSampleCount
        {
            get
            {
                // Unlike the other file properties, a missing File resets this to 0, so a value
                // given through the setter is never returned.
                if (File != null)
                {
                    fileSampleCount = File.SampleCount;
                }
                else
                {
                    fileSampleCount = 0;
                }

                return fileSampleCount;
            }
            set { fileSampleCount = value; }
        }


        /// <summary>
        /// Crossfades in and out are symmetric
        /// </summary>
        public bool SymmetricXFade
        {
            get { return symmetricXFade; }
            set { symmetricXFade = value; }
        }


        /// <summary>
        /// Fadein, will autocreate
        /// </summary>
        public Fade FadeIn
        {
            get
            {
                // Lazily created so callers never have to handle a null fade; the Id of -1 marks
                // it as not yet stored.
                if (fadeIn == null)
                {
                    fadeIn = new Fade();
                    fadeIn.Id = -1;    // If id not exists, fade wont be saved in DB.
                }
                return fadeIn;
            }
            set { fadeIn = value; }
        }

        /// <summary>
        /// Fadeout, will autocreate
        /// </summary>
        public Fade FadeOut
        {
            get
            {
                // Lazily created so callers never have to handle a null fade; the Id of -1 marks
                // it as not yet stored.
                if (fadeOut == null)
                {
                    fadeOut = new Fade();
                    fadeOut.Id = -1;    // If id not exists, fade wont be saved in DB.
                }
                return fadeOut;
            }
            set { fadeOut = value; }
        }
        /// <summary>
        /// The file Status identifier
        /// </summary>
        public int FileStatusId
        {
            get { return fileStatusId; }
            set { fileStatusId = value; }
        }
        /// <summary>
        /// The playrate, means play at 200% = 1, play at 50% = 2, play at 200% between start and end = 3
        /// </summary>
        public long PlayRate
        {
            get { return playRate; }
            set { playRate = value; }
        }
        /// <summary>
        /// The layer nr ( from 0 to X ) 0 = bottom layer.
        /// </summary>
        public int Layer
        {
            get { return layer; }
            set { layer = value; }
        }


        /// <summary>
        /// The priority if two clips overlaps, the higher priority is on top of the other.
        /// </summary>
        public long Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        /// <summary>
        /// Overlap IN in Milliseconds. If value is 0 ( default ) there is no overlapping.
        /// </summary>
        public double OverlapInMillis
        {
            get { return overlapInMillis; }
            set { overlapInMillis = value; }
        }

        /// <summary>
        /// Overlap time IN OUT Milliseconds. If value is 0 ( default ) there is no overlapping.
        /// </summary>
        public double OverlapOutMillis
        {
            get { return overlapOutMillis; }
            set { overlapOutMillis = value; }
        }
        /// <summary>
        /// The clip is muted
        /// </summary>
		private bool mute;
        public bool Mute
        {
            get { return mute; }
            set { mute = value; }
        }

        /// <summary>
        /// The clip is locked, cannot be editen. 
        /// </summary>
		private bool locked;
        public bool Locked
        {
            get { return locked; }
            set { locked = value; }
        }

        /// <summary>
        /// Left channel ofset in decibel
        /// </summary>
		private double leveldbL;
        public double LeveldbL
        {
            get { return leveldbL; }
            set { leveldbL = value; }
        }
        /// <summary>
        /// Left channel ofset as factor ( 1.0 = no changes )
        /// </summary>
		private double levelFcL;
        public double LevelFcL
        {
            get { return levelFcL; }
            set { levelFcL = value; }
        }

        /// <summary>
        /// Right channel ofset as factor ( 1.0 = no changes )
        /// </summary>
		private double levelFcR;
        public double LevelFcR
        {
            get { return levelFcR; }
            set { levelFcR = value; }
        }
        /// <summary>
        /// Right channel ofset in decibel
        /// </summary>
		private double leveldbR;
        public double LeveldbR
        {
            get { return leveldbR; }
            set { leveldbR = value; }
        }
        /// <summary>
        /// Number of the clip
        /// </summary>
        public int Nr
        {
            get { return nr; }
            set { nr = value; }
        }

        /// <summary>
        /// Original order in list. Used to keep verse tracks stable when sorting by start.
        /// </summary>
        public int NrOrig
        {
            get { return nrOrig; }
            set { nrOrig = value; }
        }

        /// <summary>
        /// ID in DB of clip
        /// </summary>
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Used in ExporterAVID, might be obsolete.
        /// </summary>
        public int TempNr
        {
            get { return tempNr; }
            set { tempNr = value; }
        }

        /// <summary>
        /// The clips name
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                if (name != null)
                {
                    // Truncates at the first NUL character, so "ab\0cd" is stored as "ab". A null
                    // name is kept as null.
                    int i = name.IndexOf((char)0x00);
                    if (i > -1)
                    {
                        name = name.Remove(i);
                    }
                }
            }
        }

        /// <summary>
        /// The clips tracknr, used by AVID and OMF
        /// </summary>
        public int TrackNr
        {
            get { return trackNr; }
            set { trackNr = value; }
        }

        /// <summary>
        /// Source IN as a timecode 00:00:00:00:00, only used by AVID exporter
        /// </summary>
        public string SourceInTime
        {
            get { return sourceInTime; }
            set { sourceInTime = value; }
        }

        /// <summary>
        /// Source in as a framecount, used by Exporter AVID
        /// </summary>
        public string SourceInFrames
        {
            get { return sourceInFrames; }
            set { sourceInFrames = value; }
        }
        /// <summary>
        /// Source in as samples
        /// </summary>
        public long SourceInSamples
        {
            get { return sourceInSamples; }
            set { sourceInSamples = value; }
        }
        /// <summary>
        /// Source in as milliseconds
        /// </summary>
        public double SourceInMillis
        {
            get { return sourceInMillis; }
            set { sourceInMillis = value; }
        }

        /// <summary>
        /// Source in OFFSET ( used by exporters to change In )
        /// </summary>
        public double SourceInOMillis
        {
            get { return sourceInOMillis; }
            set { sourceInOMillis = value; }
        }
        /// <summary>
        /// Timestamp ( unix epoch time in miliseconds ) of when this clip was cut
        /// </summary>
        public long TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        /// <summary>
        /// Source out as a timecode, used by avid exporter
        /// </summary>
        public string SourceOutTime
        {
            get { return sourceOutTime; }
            set { sourceOutTime = value; }
        }

        /// <summary>
        /// Source out as framecount, used by AVID.
        /// </summary>
        public string SourceOutFrames
        {
            get { return sourceOutFrames; }
            set { sourceOutFrames = value; }
        }

        /// <summary>
        /// Source out in samples, used by DB
        /// </summary>
        public long SourceOutSamples
        {
            get { return sourceOutSamples; }
            set { sourceOutSamples = value; }
        }
        /// <summary>
        /// Source out as milliseconds
        /// </summary>
        public double SourceOutMillis
        {
            get { return sourceOutMillis; }
            set { sourceOutMillis = value; }
        }

        /// <summary>
        /// Edit in as a timecode, ie 00:00:00:00:00, used by AVID.
        /// </summary>
        public string EditInTime
        {
            get { return editInTime; }
            set { editInTime = value; }
        }

        /// <summary>
        /// Edit in as framecount, used by AVID.
        /// </summary>
        public string EditInFrames
        {
            get { return editInFrames; }
            set { editInFrames = value; }
        }

        /// <summary>
        /// Edit in as number of samples
        /// </summary>
        public long EditInSamples
        {
            get { return editInSamples; }
            set { editInSamples = value; }
        }
        /// <summary>
        /// Edit In as milliseconds
        /// </summary>
        public double EditInMillis
        {
            get { return editInMillis; }
            set { editInMillis = value; }
        }

        /// <summary>
        /// Edit out as timecode. Ie. 00:00:00:00:00, used by AVID
        /// </summary>
        public string EditOutTime
        {
            get { return editOutTime; }
            set { editOutTime = value; }
        }

        /// <summary>
        /// Edit out as framecount, used by AVID
        /// </summary>
        public string EditOutFrames
        {
            get { return editOutFrames; }
            set { editOutFrames = value; }
        }
        /// <summary>
        /// Edit out in samples, used by DB.
        /// </summary>
        public long EditOutSamples
        {
            get { return editOutSamples; }
            set { editOutSamples = value; }
        }
        /// <summary>
        /// Edit out as milliseconds
        /// </summary>
        public double EditOutMillis
        {
            get { return editOutMillis; }
            set { editOutMillis = value; }
        }
        /// <summary>
        /// The clips duration as timecode. 00:00:00:00:00
        /// </summary>
        public string DurationTime
        {
            get { return durationTime; }
            set { durationTime = value; }
        }
        /// <summary>
        /// The clips duration in framecount
        /// </summary>
        public string DurationFrames
        {
            get { return durationFrames; }
            set { durationFrames = value; }
        }
        /// <summary>
        /// The clips duration in number of samples
        /// </summary>
        public long DurationSamples
        {
            get
            {
                // Zero is treated as "not set": the first read fills it from EditOutSamples -
                // EditInSamples, e.g. 48000 - 12000 = 36000, and caches it. A clip whose real
                // duration is 0 is recomputed on every read, and later changes to the edit points
                // are not picked up once a non-zero value is stored.
                if (durationSamples == 0) durationSamples = (EditOutSamples - EditInSamples);
                return durationSamples;
            }
            set { durationSamples = value; }
        }
        /// <summary>
        /// The clips duration in milliseconds
        /// </summary>
        public double DurationMillis
        {
            get { return durationMillis; }
            set { durationMillis = value; }
        }

        /// <summary>
        /// A link to the original sourcefile
        /// </summary>
		private AbstractFile file;
        public AbstractFile File
        {
            get { return file; }
            set { file = value; }
        }

        /// <summary>
        /// A list over volume automation points. From 0.0 to 2.0, 1.0 is default.
        /// </summary>
        private List<VolumePoint> volumePointList;
        public List<VolumePoint> VolumePointList
        {
            // Never returns null; reading it allocates an empty list, which also happens when
            // HasVolumeAutomation is checked.
            get { if (volumePointList == null) volumePointList = new List<VolumePoint>(); return volumePointList; }
            set { volumePointList = value; }
        }

        /// <summary>
        /// A list over pan automation points. From 0.0 to 2.0, 1.0 is default.
        /// </summary>
        private List<PanPoint> panPointList;
        public List<PanPoint> PanPointList
        {
            // Never returns null; reading it allocates an empty list, which also happens when
            // HasPanAutomation is checked.
            get { if (panPointList == null) panPointList = new List<PanPoint>(); return panPointList; }
            set { panPointList = value; }
        }

        /// <summary>
        /// The EventNr in a AVID BL file.
        /// </summary>
        private int omfEventNr;
        public int OMFEventNr
        {
            get { return omfEventNr; }
            set { omfEventNr = value; }
        }



        #endregion

        /*********************************************************************************************/

        /******************** region Usefull Stuff ( properties, cloning etc try to keep it outside properties ( for size ) ********************/
        #region Usefull Stuff
        /// <summary>
        /// Description generated from sourcefile and editpoints about the clip.
        /// </summary>
        public string AudioFormatDescription
        {
            get
            {
                string af = string.Empty;
                // The parts are joined in a fixed order: sample rate, separator, bit rate, channel
                // layout, file type. A lookup string takes the place of each value that is unknown
                // or zero.
                if (FileSampleRate > 0) af = FileSampleRate.ToString();
                else af = StringTable.Strings.Lookup(30654);

                af += StringTable.Strings.Lookup(30660);
                if (FileBitRate > 0) af += FileBitRate + StringTable.Strings.Lookup(30672);
                else af += StringTable.Strings.Lookup(30690);

                if (FileChannels == 1) af += StringTable.Strings.Lookup(30712);
                else if (FileChannels == 2) af += StringTable.Strings.Lookup(30732);
                else if (FileChannels > 2) af += StringTable.Strings.Lookup(30756);
                else af += StringTable.Strings.Lookup(30778);

                if (File != null) af += File.Type;
                else af += StringTable.Strings.Lookup(30804);

                return af;
            }
        }

        /// <summary>
        /// If VolumePointList has at least one element, this value will be true, otherwise false.
        /// </summary>
        public bool HasVolumeAutomation
        {
            get { return (VolumePointList.Count > 0); }
        }

        /// <summary>
        /// If PanPointList has at least one element, this value will be true, otherwise false.
        /// </summary>
        public bool HasPanAutomation
        {
            get { return (PanPointList.Count > 0); }
        }

        /// <summary>
        /// Constructor, creates clip and sets some standard variables to something usefull.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Clip()
        {
            volumePointList = null;
            panPointList = null;
            // A play rate of 1 is the starting value for a new clip.
            playRate = 1;
            // -1 means Auto, so TrackChannel works out the real value from the file channel count
            // on first read.
            trackChannel = -1;
            fileStatusId = -1;
            timeStamp = 0;
            overlapInMillis = 0;
            overlapOutMillis = 0;
            // -1 marks a clip that has not been placed on any layer; placed layers count up from 0
            // at the bottom.
            layer = -1;
            omfEventNr = 0;

        }


        /// <summary>
        /// Sorts automationpoints
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void SortPoints()
        {
            // The null checks keep this from allocating lists that were never used, which the
            // public getters would do.
            if (volumePointList != null) volumePointList.Sort();
            if (panPointList != null) panPointList.Sort();

        }

        /// <summary>
        /// Compares clips by their edit in position in samples.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int CompareTo(Clip other)
        {
            // Only the edit start is compared, so clips that start at the same sample compare
            // equal and List.Sort may put them in any order. A null argument throws, because other
            // is dereferenced.
            return EditInSamples.CompareTo(other.EditInSamples);
        }

        /// <summary>
        /// This creates a copy of the clip. The fades are cloned, the automation point lists of the copy are empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object Clone()
        {
            // MemberwiseClone copies every field by reference, so File is shared with the
            // original; only the fades and the automation lists are replaced below.
            Clip clone = (Clip)this.MemberwiseClone();

            // Reading FadeIn through the getter creates a fade with Id -1 on the original when
            // none exists, so this test is always true and the copy always gets its own fade
            // object.
            if (clone.FadeIn != null) clone.FadeIn = (Fade)FadeIn.Clone();
            if (clone.FadeOut != null) clone.FadeOut = (Fade)FadeOut.Clone();

            // The copy starts with empty automation lists rather than sharing the original's, so
            // HasVolumeAutomation and HasPanAutomation are false on every fresh clone.
            clone.VolumePointList = new List<VolumePoint>();
            clone.PanPointList = new List<PanPoint>();

            return clone;
        }
        #endregion
        /*********************************************************************************************/


    }
}
