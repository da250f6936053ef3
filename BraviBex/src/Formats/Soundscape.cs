/*
 * Reads a Soundscape project file into the shared Project model and writes the model back out in
 * the same binary layout. Load takes a global block from the file's last 168 bytes, reads the
 * marker slots and file stamps, then walks each of 256 per-track part chains through NextPartIndex
 * to build tracks, clips, audio files and fades. It matches .wav and automation side files to
 * parts by their 8-byte stamps. Save splits clips into body and fade parts, adds automation parts,
 * sorts and chains the parts, then writes them through WriteSSCTrack. Those Save steps share three
 * fields, so their order matters.
 */
namespace BraviBex.Formats {
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Text;
    using BraviBex.Model;

    /// <summary>
    /// Load and Save each rebuild their own working lists at the start, so one instance can load a
    /// file and later save whatever model it then holds.
    /// </summary>
    public class Soundscape : Project, ISoundscape
    {
        /// <summary>
        /// Track spreading used by MakeInitialSSCPart when saving: 16 and 24 spread track numbers
        /// into larger blocks. Any other value, including the 0 set in SetFormatSpecifications,
        /// writes track numbers unchanged.
        /// </summary>
        byte unitSize;
        List<Marker> markers;
        /// <summary>
        /// Fader entries from the .info file, numbered from 1 in read order. In layout 0 they name
        /// new tracks, and during automation loading they decide whether points are copied to a
        /// second track.
        /// </summary>
        List<TrackInfo> trackInfos;
        /// <summary>
        /// Raw part records in file order. NextPartIndex values and the first-part table read from
        /// the file are indexes into this list.
        /// </summary>
        List<SoundPart> parts;
        /// <summary>
        /// One entry per .wav file with an SSC-INFO header. FileId stays -1 until a stamp in the
        /// project file matches the entry, and then holds that stamp's zero-based position.
        /// </summary>
        List<SourceFileEntry> sourceFiles;
        /// <summary>
        /// Volume and pan points gathered while the part chains are walked, already moved to
        /// timeline samples. They are attached to tracks only after every chain has been read, once
        /// all tracks exist.
        /// </summary>
        List<AutomationPoint> automationPoints;
        /// <summary>
        /// Automation files created during Save. Their list order gives each one its FileId after
        /// the audio files, its track-table slot after the real tracks, and its place among the
        /// stamps written by WriteSSCTrack.
        /// </summary>
        List<GeneratedFileEntry> generatedFiles;
        /// <summary>
        /// Every part to be written, made by BuildClipsList and CreateAutomationPart and then
        /// sorted by time and track. After SortClips runs, a part's position in this list is its
        /// index in the written file.
        /// </summary>
        List<SortedPart> sortedParts;
        /// <summary>
        /// For each of the 256 track slots, the sortedParts index of the slot's first part, or -1.
        /// It is written as the table that Load reads back as SSCEntries.
        /// </summary>
        int[] firstPartPerTrack;
        /// <summary>
        /// Layout 0 places parts on their stored track number. Layouts 1 and 2 place parts on the
        /// track of the chain they are found in, and differ only in whether unassigned parts become
        /// muted clips.
        /// </summary>
        byte layouting;
        /// <summary>
        /// When set, parts with track number 0 are skipped during Load instead of being placed.
        /// They are still counted in nrUnassignedParts.
        /// </summary>
        bool ignoreUnassignedParts;
        /// <summary>
        /// When set, parts with a track number above 192 are skipped during Load. They are still
        /// counted in nrMutedParts.
        /// </summary>
        bool ignoreMutedParts;
        /// <summary>
        /// Counts of unassigned and muted parts met in the chains during the last Load, whether or
        /// not they were skipped. Reset sets them to zero, and Load logs any nonzero count at its
        /// end.
        /// </summary>
        int nrUnassignedParts;
        int nrMutedParts;

        public byte UnitSize {
            get { return this.unitSize; }
            set { this.unitSize = value; }
        }
        public byte Layouting {
            get { return this.layouting; }
            set { this.layouting = value; }
        }
        public bool IgnoreMutedParts {
            get { return this.ignoreMutedParts; }
            set { this.ignoreMutedParts = value; }
        }
        public bool IgnoreUnassignedParts {
            get { return this.ignoreUnassignedParts; }
            set { this.ignoreUnassignedParts = value; }
        }
        public int NrMutedParts { get { return this.nrMutedParts; } }
        public int NrUnassignedParts { get { return this.nrUnassignedParts; } }
        /// <summary>
        /// Built anew on every read, so a caller may change the returned list without affecting
        /// this project; the same holds for the other Supported lists below.
        /// </summary>
        public override List<int> SupportedAudioFormats {
            get {
                List<int> AudioFormats = new List<int>();
                AudioFormats.Add((int)FileTypes.TFFV);
                return AudioFormats;
            }
        }

        /// <summary>
        /// Sets layout 0 with both ignore options off, so a following Load places muted and
        /// unassigned parts unless the caller changes the properties first.
        /// </summary>
        public Soundscape() {
            this.layouting = 0;
            this.ignoreUnassignedParts = false;
            this.ignoreMutedParts = false;
            this.nrUnassignedParts = 0;
            this.nrMutedParts = 0;
        }

        /// <summary>
        /// A new, empty project of this format, as the conversion creates its target.
        /// </summary>
        public Soundscape(string aTitle, string aFolder, double aSampleRate, int aFrameRateId, int aBitRate, bool aBit16, bool aBit24, bool aBit32)
            : base(ProFormatIds.Soundscape, aTitle, aFolder, aSampleRate, aFrameRateId)
        {
            // The bit-depth flags here come from the caller. During Load they are instead set from
            // the bit rate of each audio file a clip uses.
            this.BitRate = aBitRate;
            this.Bit16 = aBit16;
            this.Bit24 = aBit24;
            this.Bit32 = aBit32;
            this.layouting = 0;
            this.ignoreUnassignedParts = false;
            this.ignoreMutedParts = false;
            this.nrUnassignedParts = 0;
            this.nrMutedParts = 0;
        }

        /// <summary>
        /// MaxNrOfTracks 256 matches the fixed 256-entry track table and first-part table in the
        /// file. WriteSSCTrack never writes more track entries than this value.
        /// </summary>
        protected override void SetFormatSpecifications() {
            this.MaxClipGainAllowed = 0;
            this.MaxVolumeGainAllowed = 2;
            this.TrackChannelDefault = 1;
            this.MaxClipNameLength = 63;
            this.MaxFileNameLength = 63;
            this.MaxSourceFileLength = 439;
            this.SplitLeftFormat = " L.wav";
            this.SplitRightFormat = " R.wav";
            this.Allow32BitFiles = false;
            this.MaxNrOfTracks = 256;
            this.PointRef = 1;
            // Zero leaves track numbers unspread when saving, unless a caller sets UnitSize to 16
            // or 24 afterwards.
            UnitSize = 0;
            this.Format = "SOUNDSCAPE";
        }
        /// <summary>
        /// Sample rates this format accepts, returned as a new list on each read.
        /// </summary>
        public override List<int> SupportedSampleRates {
            get {
                List<int> sampleRates = new List<int>();
                sampleRates.Add(22050);
                sampleRates.Add(32000);
                sampleRates.Add(44056);
                sampleRates.Add(44100);
                sampleRates.Add(47952);
                sampleRates.Add(48000);
                sampleRates.Add(64000);
                sampleRates.Add(88112);
                sampleRates.Add(88200);
                sampleRates.Add(95904);
                sampleRates.Add(96000);
                return sampleRates;
            }
        }

        /// <summary>
        /// The ids in this list are separate from the mapping that Load and
        /// MapInternalIdToFrameRate use, which pairs stored edit rates 24 to 31 with FrameRateId
        /// values 1 and 3 to 7.
        /// </summary>
        public override List<FrameRateClass> SupportedFrameRates {
            get {
                List<FrameRateClass> frameRates = new List<FrameRateClass>();
                frameRates.Add(new FrameRateClass("24", 0));
                frameRates.Add(new FrameRateClass("25", 1));
                frameRates.Add(new FrameRateClass("28", 2));
                frameRates.Add(new FrameRateClass("29", 3));
                frameRates.Add(new FrameRateClass("29.97", 4));
                frameRates.Add(new FrameRateClass("29.97 DF", 5));
                frameRates.Add(new FrameRateClass("30", 6));
                frameRates.Add(new FrameRateClass("30 DF", 7));
                return frameRates;
            }
        }
        /// <summary>
        /// Only 16 and 24 are listed as writable bit depths; Allow32BitFiles is false for this
        /// format as well.
        /// </summary>
        public override List<int> SupportedBitRates {
            get {
                List<int> bitRates = new List<int>();
                bitRates.Add(16);
                bitRates.Add(24);
                return bitRates;
            }
        }

        /// <summary>
        /// Fills this instance from a project file after calling Reset. It reads the global block
        /// at the end first. The part count at offset 8 then fixes where the marker and stamp
        /// sections start, because the file holds a 12-byte header, 256 track entries of 48 bytes,
        /// 256 first-part indexes and NrParts parts of 128 bytes before them. Any exception prints
        /// to the console and returns false, and clips added before the failure stay in the model.
        /// </summary>
        public override bool Load(string aFileName, string aSequence) {
            BinaryReader SSCReader = null;
            long SSCFileSize;
            long FileLength;
            long EditRate;
            long ProjectStart;
            long NrParts;
            long NrMarkers;
            long NrTmpFiles;
            long TimecodeInMSec;
            char[] carr;
            List<long> SSCEntries;
            long PartNr;
            long APartNr;
            long TmpLong;
            int FadeInType;
            int ii;
            // The track number the current part is placed on. It is set in the branch for the
            // part's track-number class and then checked against 1..MaxNrOfTracks.
            int intfCount = 0;
            // The smallest edit-in of the clips created, stored as EditInFirstSamples at the end.
            // It stays 0 when no clip is created.
            double firstEditInSamples = 0;

            // Reset clears the model lists, and the format's own lists are recreated below, so a
            // second Load on the same instance starts from nothing.
            this.Reset();
            this.FileName = aFileName;
            this.markers = new List<Marker>();
            this.trackInfos = new List<TrackInfo>();
            this.parts = new List<SoundPart>();
            this.sourceFiles = new List<SourceFileEntry>();
            this.automationPoints = new List<AutomationPoint>();

            try {
                // Only the first .info file that Directory.GetFiles returns for the project's
                // folder is read. It is read before any part, because trackInfos must already be
                // filled when tracks are named and automation is matched.
                FileInfo f_info = new FileInfo(aFileName);
                string folder = f_info.DirectoryName;
                string[] infoFiles = Directory.GetFiles(folder, "*.info");
                if (infoFiles.Length > 0) {
                    this.LoadInfoFile(infoFiles[0]);
                }

                // The file size is needed to find the global block, which occupies the last 168
                // bytes.
                SSCFileSize = f_info.Length;

                //  Bestanden openen
                string extension = f_info.Extension;
                // Title is the file name with its extension text removed.
                this.Title = f_info.Name.Replace(extension, "");
                // The whole file goes into a memory stream first, so the reader can seek freely
                // between the end block, the tables and the parts.
                MemoryStream mem_stream = this.LoadFileIntoMemory(aFileName);
                SSCReader = new BinaryReader(mem_stream);

                // The first 8 bytes are the version text. Format and FormatID are set here only
                // when that text contains 1.0.
                char[] temp = Encoding.UTF8.GetChars(SSCReader.ReadBytes(8));
                this.Version = new String(temp);
                if (Version.Contains("1.0")) {
                    this.Format = "SOUNDSCAPE";
                    this.FormatID = "SoundscapePro";
                }

                //  Globale info
                SSCReader.BaseStream.Position = SSCFileSize - 168;
                // The global block holds 22 integers and 80 spare bytes, in the order
                // WriteSSCTrack writes them. The marker and stamp counts read here are read again
                // further on from their own sections.
                this.SampleRate = SSCReader.ReadInt32();
                this.SampleRateOriginal = this.SampleRate;
                EditRate = SSCReader.ReadInt32();

                // Maps the stored edit rate onto FrameRateId, and MapInternalIdToFrameRate
                // reverses it when saving, for example 30 to 6 and back to 30. An edit rate not
                // listed gives -1, which is saved back as 25.
                switch (EditRate) {
                    case 24:
                        this.FrameRateId = 1;
                        break;
                    case 25:
                        this.FrameRateId = 3;
                        break;
                    case 28:
                        this.FrameRateId = 4;
                        break;
                    case 29:
                        this.FrameRateId = 5;
                        break;
                    case 30:
                        this.FrameRateId = 6;
                        break;
                    case 31:
                        this.FrameRateId = 7;
                        break;
                    default:
                        this.FrameRateId = -1;
                        break;
                }
                // These four values are read only to move through the block in order; the chains
                // and markers below use the values read from their own sections.
                NrTmpFiles = SSCReader.ReadInt32();
                NrMarkers = SSCReader.ReadInt32();
                ProjectStart = SSCReader.ReadInt32();
                PartNr = SSCReader.ReadInt32();
                APartNr = SSCReader.ReadInt32();
                TmpLong = SSCReader.ReadInt32();
                
                // The ninth value is the session start in samples, as WriteSSCTrack writes it. It
                // is turned back into milliseconds, so 96000 samples at 48000 Hz gives 2000 ms. A
                // zero length or zero sample rate gives 0.
                FileLength = SSCReader.ReadInt32();
                if (FileLength > 0 && SampleRate > 0){
                    this.SessionStart = Convert.ToInt64((FileLength / SampleRate)*1000);
                }
                else {
                    this.SessionStart = 0;
                }
                FadeInType = SSCReader.ReadInt32();
                // The remaining twelve integers and 80 bytes of the block are read only to move
                // past them.
                UInt32 TmpU1 = SSCReader.ReadUInt32();
                UInt32 TmpU2 = SSCReader.ReadUInt32();
                UInt32 TmpU3 = SSCReader.ReadUInt32();
                UInt32 TmpU4 = SSCReader.ReadUInt32();
                UInt32 TmpU5 = SSCReader.ReadUInt32();
                UInt32 TmpU6 = SSCReader.ReadUInt32();
                UInt32 TmpU7 = SSCReader.ReadUInt32();
                UInt32 TmpU8 = SSCReader.ReadUInt32();
                UInt32 TmpU9 = SSCReader.ReadUInt32();
                UInt32 TmpU10 = SSCReader.ReadUInt32();
                UInt32 TmpU11 = SSCReader.ReadUInt32();
                UInt32 TmpU12 = SSCReader.ReadUInt32();
                SSCReader.ReadBytes(80);

                //  Pointers naar de bestand-entries, part-entries en de tijd- en bestandsinformatie
                SSCReader.BaseStream.Position = 8;
                // NrParts at offset 8 fixes where the parts end, so the marker section starts at
                // 12 + 12288 + 1024 + NrParts × 128. For 10 parts that is offset 14604.
                NrParts = SSCReader.ReadInt32();
                long posFileEntries = 12;
                long posPartEntries = posFileEntries + 12288;        //  256 x 48 = 12288
                long posPairPartEntries = posPartEntries + 1024;    //  256 x 4 = 1024
                long posTimeAndFileInfo = posPairPartEntries + (NrParts * 128);
                SSCReader.BaseStream.Position = posTimeAndFileInfo;
                // The marker section begins with the slot count and then the index of the first
                // used slot. Slots are read below in slot order, not along their NextIndex links.
                NrMarkers = SSCReader.ReadInt32();
                ProjectStart = SSCReader.ReadInt32();
 
                //  Tijdsinformatie en namen
                for (ii = 0; ii < NrMarkers; ii++) {
                    TimecodeInMSec = SSCReader.ReadInt32();
                    // The 16 bytes after the name and the closing integer are read only so that
                    // the next slot starts in the right place.
                    carr = Encoding.UTF8.GetChars(SSCReader.ReadBytes(64));
                    byte[] naampart = SSCReader.ReadBytes(16);
                    long GenreInfo = SSCReader.ReadInt32();

                    if (TimecodeInMSec >= 0) {
                        // MarkerChunck counts the slots that actually hold a marker.
                        this.MarkerChunck++;
                        Marker mA = new Marker();
                        // The slot number decides the marker type: 0 to 99 are plain markers, 100
                        // to 199 PQ type 1, 200 to 299 PQ type 2, and 300 to 1000 PQ data with
                        // type 0. A slot above 1000 keeps the defaults of a new Marker.
                        if (ii >= 0 && ii <= 99) {
                            mA.MarkerData = true;
                            mA.PQData = false;
                            mA.TypeRead = 0;
                            mA.TypeWrite = 0;
                        } else if (ii >= 100 && ii <= 199) {
                            mA.MarkerData = false;
                            mA.PQData = true;
                            mA.TypeRead = 1;
                            mA.TypeWrite = 1;
                        } else if (ii >= 200 && ii <= 299) {
                            mA.MarkerData = false;
                            mA.PQData = true;
                            mA.TypeRead = 2;
                            mA.TypeWrite = 2;
                        } else if (ii >= 300 && ii <= 1000) {
                            mA.MarkerData = false;
                            mA.PQData = true;
                            mA.TypeRead = 0;
                            mA.TypeWrite = 0;
                        }
                        // Fields the file does not carry get fixed values: copy permit 1, no
                        // pre-emphasis, an empty ISRC, and unlocked.
                        mA.CopyPermit = 1;
                        mA.Preemphasis = 0;
                        mA.ISRC = string.Empty;
                        mA.Locked = false;
                        // TimecodeInMSec is known to be non-negative here, so the unsigned
                        // conversion succeeds.
                        mA.TimeRead = Convert.ToDouble(Convert.ToUInt32(TimecodeInMSec));
                        // Read and write times start equal; WriteSSCTrack saves TimeWrite.
                        mA.TimeWrite = mA.TimeRead;
                        mA.Name = new String(carr);
                        if (mA.Name == string.Empty) {
                            mA.Name = "Part " + (ii + 1);
                        }
                        mA.Description = string.Empty;
                        this.AddMarker(mA);
                    }
                }
                // The stamp section holds one 8-byte stamp per file id, in id order. The .wav
                // headers are scanned first so that each stamp can be matched against them as it
                // is read.
                NrTmpFiles = SSCReader.ReadInt32();
                if (NrTmpFiles > 0) {
                    this.LoadWaveFiles(folder, NrTmpFiles);
                    // Each stamp gives its index as FileId to the first scanned .wav entry whose
                    // header stamp equals it in all eight bytes and that has no FileId yet. If two
                    // files share a stamp, the first such stamp takes the first file and the next
                    // equal stamp takes the second. A stamp with no match leaves its id without a
                    // file.
                    for (ii = 0; ii < NrTmpFiles; ii++) {
                        byte ssc_day = SSCReader.ReadByte();
                        byte ssc_month = SSCReader.ReadByte();
                        byte ssc_year = SSCReader.ReadByte();
                        byte ssc_hour = SSCReader.ReadByte();
                        byte ssc_min = SSCReader.ReadByte();
                        byte ssc_sec = SSCReader.ReadByte();
                        byte ssc_tick = SSCReader.ReadByte();
                        byte ssc_xtra = SSCReader.ReadByte();
                        for (int fadx = 0; fadx < this.sourceFiles.Count; fadx++) {
                            SourceFileEntry tmplq = this.sourceFiles[fadx];
                            if (tmplq.FileId == -1 &&
                                tmplq.FileStamp.day == ssc_day &&
                                tmplq.FileStamp.month == ssc_month && 
                                tmplq.FileStamp.year == ssc_year && 
                                tmplq.FileStamp.hour == ssc_hour && 
                                tmplq.FileStamp.min == ssc_min && 
                                tmplq.FileStamp.sec == ssc_sec && 
                                tmplq.FileStamp.tick == ssc_tick && 
                                tmplq.FileStamp.xtra == ssc_xtra) {
                                    tmplq.FileId = ii;
                                    this.sourceFiles[fadx] = tmplq;
                                    break;
                            }
                        }
                    }
                }
                //  Eerste part per track
                SSCReader.BaseStream.Position = posPartEntries;
                SSCEntries = new List<long>();
                for (ii = 0; ii < 256; ii++) {
                    TmpLong = SSCReader.ReadInt32();
                    SSCEntries.Add(TmpLong);
                }

                //  Track parts
                SSCReader.BaseStream.Position = posPairPartEntries;
                // Each part record is 128 bytes, in the order of SoundPart's fields, which is also
                // the order WriteSSCTrack writes.
                if (NrParts > 0) {
                    this.parts = new List<SoundPart>();
                    for (ii = 0; ii < NrParts; ii++) {
                        SoundPart tmpI = new SoundPart();
                        tmpI.EditInSamples = SSCReader.ReadInt32();
                        byte[] c22 = SSCReader.ReadBytes(64);
                        // The name is decoded as UTF-8 from all 64 bytes, so any null padding
                        // stays in the string.
                        tmpI.Name = System.Text.Encoding.UTF8.GetString(c22);
                        tmpI.Flags = SSCReader.ReadInt32();
                        tmpI.TrackNr = SSCReader.ReadInt32();
                        tmpI.FadeInType = SSCReader.ReadByte();
                        tmpI.FadeInShape = SSCReader.ReadByte();
                        tmpI.FadeOutType = SSCReader.ReadByte();
                        tmpI.FadeOutShape = SSCReader.ReadByte();
                        tmpI.LevelLeft = SSCReader.ReadInt32();
                        tmpI.LevelRight = SSCReader.ReadInt32();
                        tmpI.FileId = SSCReader.ReadInt32();
                        tmpI.SourceInSamples = SSCReader.ReadInt32();
                        tmpI.DurationSamples = SSCReader.ReadInt32();
                        tmpI.PartType = SSCReader.ReadInt16();
                        tmpI.ChannelMode = SSCReader.ReadInt16();
                        tmpI.MixMode = SSCReader.ReadInt16();
                        tmpI.Layer = SSCReader.ReadInt16();
                        tmpI.FadeInLink = SSCReader.ReadInt16();
                        tmpI.FadeInCutMillis = SSCReader.ReadByte();
                        tmpI.FadeInFrames = SSCReader.ReadByte();
                        tmpI.FadeOutLink = SSCReader.ReadInt16();
                        tmpI.FadeOutCutMillis = SSCReader.ReadByte();
                        tmpI.FadeOutFrames = SSCReader.ReadByte();
                        tmpI.ExtraA = SSCReader.ReadInt32();
                        tmpI.ExtraB = SSCReader.ReadInt32();
                        // NextPartIndex links this part to the next one on the same track; -1 ends
                        // the chain.
                        tmpI.NextPartIndex = SSCReader.ReadInt32();
                        this.parts.Add(tmpI);
                    }
                    // The reader is closed once all parts are read, and everything below works
                    // from the parts list. When there are no parts, no chain is walked and the
                    // finally block closes the reader.
                    SSCReader.Close();

                    //  Links de tracks op                    
                    for(int ii2 = 0; ii2 < 256; ii2++) {
                        if (SSCEntries[ii2] >= 0) {
                            Track MTrack;
                            
                            SoundPart tmpDp;
                            // The slot's first-part index selects the part where the chain starts.
                            int partentry = Convert.ToInt32(SSCEntries[ii2]);
                            tmpDp = this.parts[partentry];
                            // A chain whose first part has type 21 is skipped as a whole.
                            if (tmpDp.PartType == 21) {
                                continue;
                            }
                            // The walk is limited to parts.Count + 1 steps, so a chain whose
                            // NextPartIndex values form a loop ends instead of running forever.
                            int visitedParts = 0;
                            while (tmpDp.Name != null && visitedParts++ <= this.parts.Count) {
                                // A part with a negative edit position is passed over. The walk
                                // moves on only when the next index lies inside the list.
                                if (tmpDp.EditInSamples < 0) {
                                    if (tmpDp.NextPartIndex > 0 && tmpDp.NextPartIndex < this.parts.Count) {
                                        tmpDp = this.parts[tmpDp.NextPartIndex];
                                    }
                                    else {
                                        break;
                                    }
                                    continue;
                                }
                                // Type 3 parts carry audio and become clips or extend one; type 20
                                // parts further down carry automation. Either kind is handled only
                                // when its FileId is below the stamp count.
                                if (tmpDp.PartType == 3 && tmpDp.FileId < NrTmpFiles) {
                                    // A track number above 192 marks a muted part whose track is
                                    // the number minus 192, so 195 means track 3, muted.
                                    // MakeInitialSSCPart adds the 192 on save. The muted count
                                    // grows even when the part is then skipped.
                                    if (tmpDp.TrackNr > 192) {
                                        this.nrMutedParts++;
                                        if (this.IgnoreMutedParts) {
                                            if (tmpDp.NextPartIndex < 0) {
                                                break;
                                            }
                                            else {
                                                tmpDp = this.parts[tmpDp.NextPartIndex];
                                            }
                                            continue;
                                        }
                                        // Layout 0 keeps the stored track, while layouts 1 and 2
                                        // use the chain slot, so slot 0 gives track 1.
                                        if (Layouting == 0) {
                                            intfCount = tmpDp.TrackNr - 192;
                                        }
                                        else if (Layouting == 1) {
                                            intfCount = ii2 + 1;
                                        }
                                        else if (Layouting == 2) {
                                            intfCount = ii2 + 1;
                                        }
                                    }
                                    else if (tmpDp.TrackNr == 0) {
                                        this.nrUnassignedParts++;
                                        if (this.IgnoreUnassignedParts) {
                                            if (tmpDp.NextPartIndex > 0) {
                                                tmpDp = this.parts[tmpDp.NextPartIndex];
                                            }
                                            else {
                                                break;
                                            }
                                            continue;
                                        }
                                        if (Layouting == 0) {
                                            if (tmpDp.NextPartIndex > 0) {
                                                tmpDp = this.parts[tmpDp.NextPartIndex];
                                            }
                                            else {
                                                break;
                                            }
                                            continue;
                                        }
                                        else if (Layouting == 1) {
                                            intfCount = ii2 + 1;
                                        }
                                        else if (Layouting == 2) {
                                            intfCount = ii2 + 1;
                                        }
                                    }
                                    else {
                                        // Negative track numbers are passed over in every layout.
                                        if (tmpDp.TrackNr < 0) {
                                            if (tmpDp.NextPartIndex > 0) {
                                                tmpDp = this.parts[tmpDp.NextPartIndex];
                                            } else {
                                                break;
                                            }
                                            continue;
                                        }
                                        if (Layouting == 0) {
                                            intfCount = tmpDp.TrackNr;
                                        }
                                        else if (Layouting == 1) {
                                            intfCount = ii2 + 1;
                                        }
                                        else if (Layouting == 2) {
                                            intfCount = ii2 + 1;
                                        }
                                    }
                                    
                                    // Parts that would land outside 1..MaxNrOfTracks are passed
                                    // over. For example, in layout 0 a muted part stored as 460
                                    // gives track 268, which is above 256, so it is passed over.
                                    if (intfCount < 1 || intfCount > this.MaxNrOfTracks) {
                                        if (tmpDp.NextPartIndex > 0 && tmpDp.NextPartIndex < this.parts.Count) {
                                            tmpDp = this.parts[tmpDp.NextPartIndex];
                                        } else {
                                            break;
                                        }
                                        continue;
                                    }
                                    // A missing track is created together with every
                                    // lower-numbered track missing from the end of the list, so a
                                    // track's number stays equal to its list position plus one.
                                    // Starting from an empty list, a first part for track 3 adds
                                    // tracks 1, 2 and 3, and MTrack ends as track 3.
                                    MTrack = this.FindTrackByNr(intfCount);
                                    if (MTrack == null) {
                                        while (this.TrackList.Count != intfCount) {
                                            MTrack = new Track();
                                            MTrack.Nr = this.TrackList.Count + 1;
                                            MTrack.NrOld = MTrack.Nr;
                                            MTrack.NrOrig = MTrack.Nr;
                                            MTrack.Name = "Track " + MTrack.Format;

                                            if (Layouting == 0) {
                                                // TrackInfo is a struct, so Find returns a default
                                                // value with a null Name when no fader has this
                                                // number. In that case the check keeps the default
                                                // track name.
                                                TrackInfo tmpDcm = this.trackInfos.Find(m => m.TrackNr == MTrack.Nr);
                                                if (tmpDcm.Name != null) {
                                                    MTrack.Name = tmpDcm.Name;
                                                }
                                            }
                                            // TmpNr numbers tracks that share a name and original
                                            // number. The earlier track becomes 1 and the new one
                                            // 2, or one above the earlier track's number when that
                                            // is already set.
                                            MTrack.TmpNr = 0;
                                            if (MTrack.Name != string.Empty) {
                                                Track tmpDo = this.FindTrackByNameAndOriginalNumber(MTrack.Name, MTrack.NrOld);
                                                    if (tmpDo != null) {
                                                        if (tmpDo.TmpNr == 0) {
                                                            tmpDo.TmpNr = 1;
                                                            MTrack.TmpNr = 2;
                                                        }
                                                        else {
                                                            if (tmpDo.TmpNr >= MTrack.TmpNr) {
                                                                MTrack.TmpNr = tmpDo.TmpNr + 1;
                                                            }
                                                        }
                                                    }
                                            }
                                            this.TrackList.Add(MTrack);
                                        }
                                    }
                                    // Looks for an existing clip on the track that this part
                                    // continues without a gap. The clip's edit and source out must
                                    // equal this part's in points, with the same file, the same
                                    // mute state and a matching left level, and the part must not
                                    // be a rising fade or a linked fade-in. The first such clip is
                                    // lengthened instead of a new clip being added. This lets the
                                    // fade-in, body and fade-out parts that BuildClipsList writes
                                    // for one clip come back as one clip.
                                    bool mergedWithPrevious = false;
                                    for (int ij = 0; ij < MTrack.ClipCount; ij++) {
                                        BraviBex.Model.Clip tmpCA = MTrack.ClipList[ij];
                                        if (tmpCA.EditOutSamples != tmpDp.EditInSamples) {
                                            continue;
                                        }
                                        if (tmpCA.SourceOutSamples != tmpDp.SourceInSamples) {
                                            continue;
                                        }
                                        if (tmpCA.SourceFileId != tmpDp.FileId) {
                                            continue;
                                        }
                                        if (tmpCA.Mute == false && tmpDp.TrackNr > 192) {
                                            continue;
                                        }
                                        if (tmpCA.Mute == true && tmpDp.TrackNr <= 192) {
                                            continue;
                                        }
                                        // A part whose left level is at most 3 and below its right
                                        // level is a fade-in. Such parts, and parts linked by
                                        // FadeInLink, always start a new clip.
                                        if ((tmpDp.LevelLeft <= 3 && tmpDp.LevelLeft < tmpDp.LevelRight) || tmpDp.FadeInLink > 0) {
                                            continue;
                                        }
                                        // Levels are stored with 32768 as unity, so 16384 means a
                                        // factor of 0.5. The comparison is exact, so the clip must
                                        // carry the same stored value.
                                        if (tmpCA.LevelFcL != Convert.ToDouble(tmpDp.LevelLeft) / 32768) {
                                            continue;
                                        }
                                        mergedWithPrevious = true;
                                        // For example, a clip with edit 0..48000 and source
                                        // 0..48000, followed by a 24000-sample part at edit and
                                        // source 48000, becomes one 72000-sample clip with both
                                        // out points at 72000.
                                        tmpCA.DurationSamples += tmpDp.DurationSamples;
                                        // Milliseconds come from samples / SampleRate × 1000,
                                        // while the frame fields are left at a zero time text.
                                        tmpCA.DurationMillis = tmpCA.DurationSamples / this.SampleRate * 1000;
                                        tmpCA.DurationTime = AudioCalculations.GetTimeMsecFromSamples(tmpCA.DurationSamples, this.SampleRate);
                                        tmpCA.DurationFrames = "00:00:00:00";
                                        tmpCA.EditOutSamples = tmpCA.EditInSamples + tmpCA.DurationSamples;
                                        tmpCA.EditOutMillis = tmpCA.EditOutSamples / this.SampleRate * 1000;
                                        tmpCA.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(tmpCA.EditOutSamples, this.SampleRate);
                                        tmpCA.EditOutFrames = "00:00:00:00";
                                        // EditOutLastSamples keeps the latest out point of any
                                        // clip, whether the clip was created or lengthened.
                                        if (tmpCA.EditOutSamples > this.EditOutLastSamples) {
                                            this.EditOutLastSamples = tmpCA.EditOutSamples;
                                        }
                                        tmpCA.SourceOutSamples = tmpCA.SourceInSamples + tmpCA.DurationSamples;
                                        tmpCA.SourceOutMillis = tmpCA.SourceOutSamples / this.SampleRate * 1000;
                                        tmpCA.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(tmpCA.SourceOutSamples, this.SampleRate);
                                        tmpCA.SourceOutFrames = "00:00:00:00";

                                        // CrossingMidnight counts values above
                                        // AudioCalculations.CrossingMidnightCheck, and each point
                                        // checked can add one.
                                        if (tmpCA.SourceOutMillis > AudioCalculations.CrossingMidnightCheck) {
                                            this.CrossingMidnight += 1;
                                        }

                                        // A part falling from a level to at most 3 becomes the
                                        // clip's fade-out. It covers the part's length, and the
                                        // clip level is taken from the part's left level.
                                        if (tmpDp.LevelRight <= 3 && tmpDp.LevelLeft > tmpDp.LevelRight) {
                                            Fade aFade = new Fade();
                                            aFade.Id = AudioCalculations.GetInternalFadeId(Convert.ToByte(tmpDp.FadeInType));
                                            aFade.Samples = (long)AudioCalculations.GetUsgLong(Convert.ToInt32(tmpDp.DurationSamples));
                                            aFade.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(aFade.Samples, this.SampleRate);
                                            aFade.Millis = aFade.Samples / this.SampleRate * 1000;
                                            aFade.MixGaindb = AudioCalculations.GetGaindB(Convert.ToDouble(tmpDp.LevelLeft) / 32768);
                                            tmpCA.FadeOut = aFade;
                                            tmpCA.LevelFcL = Convert.ToDouble(tmpDp.LevelLeft) / 32768;
                                            tmpCA.LevelFcR = tmpCA.LevelFcL;
                                            tmpCA.LeveldbL = AudioCalculations.GetGaindB(tmpCA.LevelFcL);
                                            tmpCA.LeveldbR = tmpCA.LeveldbL;
                                        }
                                        else if (tmpDp.FadeOutLink > 0) {
                                            Fade aFade = new Fade();
                                            aFade.Id = AudioCalculations.GetInternalFadeId(Convert.ToByte(tmpDp.FadeOutType));
                                            aFade.CutMillis = tmpDp.FadeOutCutMillis;
                                            aFade.FrameCount = tmpDp.FadeOutFrames;
                                            tmpCA.FadeOut = aFade;
                                            tmpCA.LevelFcL = Convert.ToDouble(tmpDp.LevelLeft) / 32768;
                                            tmpCA.LevelFcR = tmpCA.LevelFcL;
                                            tmpCA.LeveldbL = AudioCalculations.GetGaindB(tmpCA.LevelFcL);
                                            tmpCA.LeveldbR = tmpCA.LeveldbL;
                                        }

                                        // Only the first matching clip is lengthened.
                                        break;
                                    }

                                    //  Als dit part aan een bestaande clip is toegevoegd, door naar het volgende part
                                    if (mergedWithPrevious) {
                                        if (tmpDp.NextPartIndex > 0) {
                                            tmpDp = this.parts[tmpDp.NextPartIndex];
                                        } else {
                                            break;
                                        }
                                        continue;
                                    }

                                    // No clip was continued, so a new one is made. Its number,
                                    // original number and id all start as the project's clip count
                                    // plus one.
                                    BraviBex.Model.Clip tmpC = new Clip();
                                    tmpC.Nr = ClipCount + 1;
                                    tmpC.NrOrig = tmpC.Nr;
                                    tmpC.Id = tmpC.Nr;
                                    tmpC.Name = tmpDp.Name;
                                    tmpC.Layer = Convert.ToInt32(tmpDp.Layer);
                                    tmpC.EditInSamples = tmpDp.EditInSamples;
                                    tmpC.EditInMillis = tmpC.EditInSamples / this.SampleRate * 1000;
                                    tmpC.EditInTime = AudioCalculations.GetTimeMsecFromSamples(tmpC.EditInSamples, this.SampleRate);
                                    tmpC.EditInFrames = "00:00:00:00";
                                    
                                    if (tmpC.EditInMillis > AudioCalculations.CrossingMidnightCheck) {
                                        this.CrossingMidnight += 1;
                                    }

                                    // The first clip of the project, or any clip starting earlier,
                                    // sets the smallest edit-in.
                                    if (this.ClipCount == 0 || tmpC.EditInSamples < firstEditInSamples) {
                                        firstEditInSamples = tmpC.EditInSamples;
                                    }

                                    tmpC.SourceInSamples = tmpDp.SourceInSamples;
                                    tmpC.SourceInMillis = tmpC.SourceInSamples / this.SampleRate * 1000;
                                    tmpC.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(tmpC.SourceInSamples, this.SampleRate);
                                    tmpC.SourceInFrames = "00:00:00:00";
                                    if (tmpC.SourceInMillis > AudioCalculations.CrossingMidnightCheck) {
                                        this.CrossingMidnight += 1;
                                    }
                                    tmpC.DurationSamples = tmpDp.DurationSamples;
                                    tmpC.DurationMillis = tmpC.DurationSamples / this.SampleRate * 1000;
                                    tmpC.DurationTime = AudioCalculations.GetTimeMsecFromSamples(tmpC.DurationSamples, this.SampleRate);
                                    tmpC.DurationFrames = "00:00:00:00";
                                    tmpC.EditOutSamples = tmpC.EditInSamples + tmpC.DurationSamples;
                                    tmpC.EditOutMillis = tmpC.EditOutSamples / this.SampleRate * 1000;
                                    tmpC.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(tmpC.EditOutSamples, this.SampleRate);
                                    tmpC.EditOutFrames = "00:00:00:00";

                                    if (tmpC.EditOutMillis > AudioCalculations.CrossingMidnightCheck) {
                                        this.CrossingMidnight += 1;
                                    }

                                    if (tmpC.EditOutSamples > this.EditOutLastSamples) {
                                        this.EditOutLastSamples = tmpC.EditOutSamples;
                                    }
                                    tmpC.SourceOutSamples = tmpC.SourceInSamples + tmpC.DurationSamples;
                                    tmpC.SourceOutMillis = tmpC.SourceOutSamples / this.SampleRate * 1000;
                                    tmpC.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(tmpC.SourceOutSamples, this.SampleRate);
                                    tmpC.SourceOutFrames = "00:00:00:00";
                                    if (tmpC.SourceOutMillis > AudioCalculations.CrossingMidnightCheck) {
                                        this.CrossingMidnight += 1;
                                    }

                                    // Sets Mute from the track-number class and the layout,
                                    // repeating the skip rules above for ignored muted and
                                    // unassigned parts. The TrackNr set in these branches is
                                    // replaced just after by MTrack.Nr.
                                    if (tmpDp.TrackNr > 192) {
                                        if (this.IgnoreMutedParts) {
                                            if (tmpDp.NextPartIndex < 0) {
                                                break;
                                            }
                                            else {
                                                tmpDp = this.parts[tmpDp.NextPartIndex];
                                            }
                                            continue;
                                        }
                                        if (Layouting == 0) {
                                            tmpC.TrackNr = tmpDp.TrackNr - 192;
                                            tmpC.Mute = true;
                                        }
                                        else if (Layouting == 1) {
                                            tmpC.TrackNr = ii2 + 1;
                                            tmpC.Mute = true;
                                        }
                                        else if (Layouting == 2) {
                                            tmpC.TrackNr = ii2 + 1;
                                            tmpC.Mute = true;
                                        }
                                    } else if(tmpDp.TrackNr == 0) {
                                        if (this.IgnoreUnassignedParts) {
                                            if (tmpDp.NextPartIndex > 0) {
                                                tmpDp = this.parts[tmpDp.NextPartIndex];
                                            }
                                            else {
                                                break;
                                            }
                                            continue;
                                        }
                                        if (Layouting == 0) {
                                            if (tmpDp.NextPartIndex > 0) {
                                                tmpDp = this.parts[tmpDp.NextPartIndex];
                                            }
                                            else {
                                                break;
                                            }
                                            continue;
                                        }
                                        else if (Layouting == 1) {
                                            // In layout 1 an unassigned part becomes a muted clip,
                                            // while in layout 2 it stays unmuted.
                                            tmpC.TrackNr = ii2 + 1;
                                            tmpC.Mute = true;
                                        }
                                        else if (Layouting == 2) {
                                            tmpC.TrackNr = ii2 + 1;
                                            tmpC.Mute = false;
                                        }
                                    }
                                    else {
                                        if (tmpDp.TrackNr < 0) {
                                            if (tmpDp.NextPartIndex > 0) {
                                                tmpDp = this.parts[tmpDp.NextPartIndex];
                                            }
                                            else {
                                                break;
                                            }
                                            continue;
                                        }
                                        tmpC.Mute = false;
                                        if (Layouting == 0) {
                                            tmpC.TrackNr = tmpDp.TrackNr;
                                        }
                                        else if (Layouting == 1) {
                                            tmpC.TrackNr = ii2 + 1;
                                        }
                                        else if (Layouting == 2) {
                                            tmpC.TrackNr = ii2 + 1;
                                        }

                                    }
                                    // The clip takes the number, name, mute and solo of the track
                                    // found or created above.
                                    tmpC.TrackNr = MTrack.Nr;
                                    tmpC.TrackNrOld = MTrack.Nr;
                                    tmpC.TrackLeft = MTrack.Nr;
                                    tmpC.TrackRight = MTrack.Nr;
                                    tmpC.TrackName = MTrack.Name;
                                    tmpC.TrackMute = MTrack.Mute;
                                    tmpC.TrackSolo = MTrack.Solo;
                                    if (!(tmpC.TrackNr == MTrack.Nr)) {
                                        MTrack = this.FindTrackByNr(tmpC.TrackNr);
                                    }
                                    // The clip is added both to its track and to the project's
                                    // clip list.
                                    MTrack.AddClip(tmpC);
                                    this.AddClip(tmpC);
                                    // Audio files are shared between clips. A file already listed
                                    // under this part's FileId gets its ReferenceCount raised;
                                    // otherwise a new AudioFile is made.
                                    AudioFile tmpA = this.FindAudioFileByIdOldInList(tmpDp.FileId);
                                    if (tmpA == null) {
                                        tmpA = new AudioFile();
                                        // For an id beyond the stamps, the path is the project
                                        // folder plus the id plus one in nine digits, so id 4
                                        // gives 000000005.wav.
                                        if (tmpDp.FileId > NrTmpFiles - 1) {
                                            tmpA.FileId = AudioFileCount + 1;
                                            tmpA.FilePath = this.Folder + Path.DirectorySeparatorChar + string.Format("{0:000000000}", tmpDp.FileId + 1) + ".wav";
                                        }
                                        else {
                                            // The .wav matched to this id by stamp supplies the
                                            // path and header, and its data size is added to
                                            // ProjectSize. Without a match, the path is built in a
                                            // sources subfolder using the same nine-digit naming.
                                            SourceFileEntry tmpDU = this.sourceFiles.Find(p => p.FileId == tmpDp.FileId);
                                            if (tmpDU != null) {
                                                tmpA.GetHeader(tmpDU.Info.FullPath);
                                                tmpA.FilePath = tmpDU.Info.FullPath;
                                                // The file's number and FileId are its position in
                                                // the file list plus one. FileIdOld keeps the id
                                                // from the project file, the same value the lookup
                                                // above was given.
                                                tmpA.Nr = AudioFileCount + 1;
                                                tmpA.FileId = tmpA.Nr;
                                                tmpA.FileIdOld = tmpDp.FileId;
                                                if(tmpA.DataSize > 0) this.ProjectSize += tmpA.DataSize;
                                            }
                                            else {
                                                tmpA.FilePath = this.Folder + Path.DirectorySeparatorChar + "sources" + Path.DirectorySeparatorChar + string.Format("{0:000000000}", tmpDp.FileId + 1) + ".wav";
                                                tmpA.GetHeader(tmpA.FilePath);
                                                tmpA.Nr = AudioFileCount + 1;
                                                tmpA.FileId = tmpA.Nr;
                                                tmpA.FileIdOld = tmpDp.FileId;
                                            }
                                        }
                                        // A newly listed file starts with one reference, and each
                                        // further clip with the same FileId adds one.
                                        tmpA.ReferenceCount = 1;
                                        this.AudioFileList.Add(tmpA);

                                    } else {
                                        tmpA.ReferenceCount ++;
                                    }
                                    tmpC.File = tmpA;
                                    // Each bit depth met among the used files sets its flag. Flags
                                    // are not cleared here, so several can end up set.
                                    if (tmpA.BitRate == 8) this.Bit8 = true;
                                    else if (tmpA.BitRate == 16) this.Bit16 = true;
                                    else if (tmpA.BitRate == 24) this.Bit24 = true;
                                    else if (tmpA.BitRate == 32) this.Bit32 = true;

                                    // SourceFileChannel 2 gives file channel S and TrackChannel 2,
                                    // and 1 gives M and 1. Any other value gives ? and
                                    // TrackChannel -1.
                                    if (tmpC.SourceFileChannel == 2) {
                                        tmpA.FileChannel = 'S';
                                        tmpC.TrackChannel = 2;
                                    }
                                    else if (tmpC.SourceFileChannel == 1) {
                                        tmpA.FileChannel = 'M';
                                        tmpC.TrackChannel = 1;
                                    }
                                    else {
                                        tmpA.FileChannel = '?';
                                        tmpC.TrackChannel = -1;
                                    }

                                    // File facts are copied onto the clip, and a clip without a
                                    // name takes the file's base name.
                                    tmpC.FileSampleCount = tmpA.SampleCount;
                                    tmpC.FileSampleRate = tmpA.SampleRate;
                                    tmpC.FileBitRate = tmpA.BitRate;
                                    tmpC.FileStatusId = tmpA.StatusId;
                                    tmpC.SourceFileRealName = tmpA.FileRealName;
                                    if (tmpC.Name == string.Empty)
                                        tmpC.Name = tmpA.FileBaseName;
                                    // Clips that share a name get TempNr values the way tracks get
                                    // TmpNr: 1 for the earlier clip, 2 or higher for the new one.
                                    List<Model.Clip> clipMatches = this.FindClipsWithName(tmpC.Name);
                                    foreach(Clip Ctmp in clipMatches) {
                                        if( Ctmp != null && Ctmp != tmpC) {
                                            if( Ctmp.TempNr == 0) {
                                                Ctmp.TempNr = 1;
                                                tmpC.TempNr = 2;
                                            }
                                            else {
                                                if (Ctmp.TempNr >= tmpC.TempNr) {
                                                    tmpC.TempNr = Ctmp.TempNr + 1;
                                                }
                                            }
                                        }
                                    }
                                    
                                    //  Tijden op basis van de samplerate van het bestand
                                    if (tmpC.FileSampleRate > 0) {
                                        // When the file's own sample rate is known, source times
                                        // are computed again from it, because source positions
                                        // count in the file's samples. For example, 44100 source
                                        // samples in a 44100 Hz file give 1000 ms even in a 48000
                                        // Hz project.
                                        tmpC.SourceInMillis = tmpC.SourceInSamples / tmpC.FileSampleRate * 1000;
                                        tmpC.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(tmpC.SourceInSamples, tmpC.FileSampleRate);
                                        if (tmpC.SourceInMillis > AudioCalculations.CrossingMidnightCheck) {
                                            this.CrossingMidnight += 1;
                                        }
                                        tmpC.SourceOutMillis = tmpC.SourceOutSamples / tmpC.FileSampleRate * 1000;
                                        tmpC.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(tmpC.SourceOutSamples, tmpC.FileSampleRate);
                                        if (tmpC.SourceOutMillis > AudioCalculations.CrossingMidnightCheck) {
                                            this.CrossingMidnight += 1;
                                        }
                                    }
                                    // Bit 0x10 of the flags marks a locked part;
                                    // MakeInitialSSCPart sets the same bit when saving.
                                    tmpC.Locked = ((tmpDp.Flags & 16) > 0) ? true : false;

                                    // A part rising from at most 3 is a fade-in over its whole
                                    // length, with the level taken from the right side. A part
                                    // falling to at most 3 is a fade-out, with the level from the
                                    // left side. Linked parts carry crossfades given by cut time
                                    // and frame count. Any other part gets the mean of both
                                    // levels.
                                    if (tmpDp.LevelLeft <= 3 && tmpDp.LevelRight > tmpDp.LevelLeft) {
                                        Fade aFade = new Fade();
                                        aFade.Id = this.MapFadeToInternalId(null, Convert.ToInt32(tmpDp.FadeInType));
                                        aFade.Alpha = 0;
                                        aFade.Power = 1;
                                        aFade.Samples = tmpC.DurationSamples;
                                        aFade.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(aFade.Samples, this.SampleRate);
                                        aFade.Millis = aFade.Samples / this.SampleRate * 1000;
                                        aFade.MixGaindb = AudioCalculations.GetGaindB(Convert.ToDouble(tmpDp.LevelRight) / 32768);
                                        tmpC.FadeIn = aFade;
                                        // A fade-in part can also end in a linked fade-out.
                                        if (tmpDp.FadeOutLink >= 0) {
                                            aFade = new Fade();
                                            aFade.Id = this.MapFadeToInternalId(null, Convert.ToInt32(tmpDp.FadeOutType));
                                            aFade.CutMillis = tmpDp.FadeOutCutMillis;
                                            aFade.FrameCount = tmpDp.FadeOutFrames;
                                            aFade.MixGaindb = 0;
                                            tmpC.FadeOut = aFade;
                                        }
                                        tmpC.LevelFcL = Convert.ToDouble(tmpDp.LevelRight) / 32768;
                                        tmpC.LevelFcR = tmpC.LevelFcL;
                                        tmpC.LeveldbL = AudioCalculations.GetGaindB(tmpC.LevelFcL);
                                        tmpC.LeveldbR = tmpC.LeveldbL;
                                    }
                                    else if (tmpDp.LevelRight <= 3 && tmpDp.LevelLeft > tmpDp.LevelRight) {
                                        Fade aFade = new Fade();
                                        aFade.Id = this.MapFadeToInternalId(null, Convert.ToInt32(tmpDp.FadeInType));
                                        aFade.Samples = tmpC.DurationSamples;
                                        aFade.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(aFade.Samples, this.SampleRate);
                                        aFade.MixGaindb = AudioCalculations.GetGaindB(Convert.ToDouble(tmpDp.LevelLeft) / 32768);
                                        tmpC.FadeOut = aFade;
                                        // A fade-out part can also start with a linked fade-in,
                                        // whose code is read from FadeInShape.
                                        if (tmpDp.FadeInLink >= 0) {
                                            aFade = new Fade();
                                            aFade.Id = this.MapFadeToInternalId(null, Convert.ToInt32(tmpDp.FadeInShape));
                                            aFade.CutMillis = tmpDp.FadeInCutMillis;
                                            aFade.FrameCount = tmpDp.FadeInFrames;
                                            tmpC.FadeIn = aFade;
                                        }
                                        tmpC.LevelFcL = Convert.ToDouble(tmpDp.LevelLeft) / 32768;
                                        tmpC.LevelFcR = tmpC.LevelFcL;
                                        tmpC.LeveldbL = AudioCalculations.GetGaindB(tmpC.LevelFcL);
                                        tmpC.LeveldbR = tmpC.LeveldbL;
                                    }
                                    else if (tmpDp.FadeInLink >= 0 && tmpDp.FadeOutLink >= 0) {
                                        //  Overlaps aan beide kanten
                                        Fade aFade = new Fade();
                                        aFade.Id = this.MapFadeToInternalId(null, Convert.ToInt32(tmpDp.FadeInShape));
                                        aFade.CutMillis = tmpDp.FadeInCutMillis;
                                        aFade.FrameCount = tmpDp.FadeInFrames;
                                        aFade.MixGaindb = 0;
                                        tmpC.FadeIn = aFade;
                                        aFade = new Fade();
                                        aFade.Id = this.MapFadeToInternalId(null, Convert.ToInt32(tmpDp.FadeOutType));
                                        aFade.CutMillis = tmpDp.FadeOutCutMillis;
                                        aFade.FrameCount = tmpDp.FadeOutFrames;
                                        aFade.MixGaindb = 0;
                                        tmpC.FadeOut = aFade;
                                        // The sum is divided as integers before scaling, so 32768
                                        // and 16385 give 24576 and then a factor of 0.75.
                                        tmpC.LevelFcL = Convert.ToDouble((tmpDp.LevelLeft + tmpDp.LevelRight) / 2) / 32768;
                                        tmpC.LevelFcR = tmpC.LevelFcL;
                                        tmpC.LeveldbL = AudioCalculations.GetGaindB(tmpC.LevelFcL);
                                        tmpC.LeveldbR = tmpC.LeveldbL;
                                    }
                                    else if (tmpDp.FadeInLink >= 0) {
                                        Fade aFade = new Fade();
                                        aFade.Id = this.MapFadeToInternalId(null, Convert.ToInt32(tmpDp.FadeInShape));
                                        aFade.CutMillis = tmpDp.FadeInCutMillis;
                                        aFade.FrameCount = tmpDp.FadeInFrames;
                                        aFade.MixGaindb = 0;
                                        tmpC.FadeIn = aFade;
                                        tmpC.LevelFcL = Convert.ToDouble(tmpDp.LevelRight) / 32768;
                                        tmpC.LevelFcR = tmpC.LevelFcL;
                                        tmpC.LeveldbL = AudioCalculations.GetGaindB(tmpC.LevelFcL);
                                        tmpC.LeveldbR = tmpC.LeveldbL;
                                    }
                                    else if (tmpDp.FadeOutLink > 0) {
                                        Fade aFade = new Fade();
                                        aFade.Id = this.MapFadeToInternalId(null, Convert.ToInt32(tmpDp.FadeOutType));
                                        aFade.CutMillis = tmpDp.FadeOutCutMillis;
                                        aFade.FrameCount = tmpDp.FadeOutFrames;
                                        aFade.MixGaindb = 0;
                                        tmpC.FadeOut = aFade;
                                        tmpC.LevelFcL = Convert.ToDouble(tmpDp.LevelLeft) / 32768;
                                        tmpC.LevelFcR = tmpC.LevelFcL;
                                        tmpC.LeveldbL = AudioCalculations.GetGaindB(tmpC.LevelFcL);
                                        tmpC.LeveldbR = tmpC.LeveldbL;
                                    }
                                    else {
                                        // Here the mean is taken in floating point, so 32768 and
                                        // 16385 give 24576.5 / 32768.
                                        tmpC.LevelFcL = (tmpDp.LevelLeft + tmpDp.LevelRight) / 2.0 / 32768;
                                        tmpC.LevelFcR = tmpC.LevelFcL;
                                        tmpC.LeveldbL = AudioCalculations.GetGaindB(tmpC.LevelFcL);
                                        tmpC.LeveldbR = tmpC.LeveldbL;
                                    }
                                    // MaxClipGain keeps the highest clip level in dB met during
                                    // the load.
                                    if (tmpC.LeveldbL > this.MaxClipGain) {
                                        this.MaxClipGain = tmpC.LeveldbL;
                                    }
                                }
                                else if (tmpDp.PartType == 20 && tmpDp.FileId < NrTmpFiles) {
                                    //  Automatiseringsdata
                                    if (this.trackInfos.Count > 0) {
                                        // When fader info exists, the part is loaded only if a
                                        // fader has its track number, and a kind 2 fader sends
                                        // every point to the next track number as well. Without
                                        // fader info, the part is loaded unpaired. In both cases
                                        // the first .wav entry with this FileId and file type 20
                                        // supplies the file.
                                        for (int oli = 0; oli < this.trackInfos.Count; oli++) {
                                            if (this.trackInfos[oli].TrackNr == tmpDp.TrackNr) {
                                                bool isPair = false;
                                                for(int fadx2 = 0; fadx2 < this.sourceFiles.Count; fadx2 ++) {
                                                    SourceFileEntry tmpMz2 = this.sourceFiles[fadx2];
                                                    if (tmpMz2.FileId == tmpDp.FileId && 
                                                        tmpMz2.FileType == 20) {
                                                            if (this.trackInfos[oli].Kind == 2) {
                                                                isPair = true;
                                                            }
                                                            else {
                                                                isPair = false;
                                                            }
                                                            this.LoadAutomationFile(tmpMz2.Info.FullPath, tmpMz2.FileStamp, tmpDp.TrackNr, tmpDp.EditInSamples, tmpDp.SourceInSamples, isPair);
                                                            break;
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    else {
                                        for (int pnex = 0; pnex < this.sourceFiles.Count; pnex++) {
                                            SourceFileEntry tmpMz2 = this.sourceFiles[pnex];
                                            if (tmpMz2.FileId == tmpDp.FileId && 
                                                tmpMz2.FileType == 20) {
                                                    this.LoadAutomationFile(tmpMz2.Info.FullPath, tmpMz2.FileStamp, tmpDp.TrackNr, tmpDp.EditInSamples, tmpDp.SourceInSamples, false);
                                                    break;
                                            }
                                        }
                                    }
                                }
                                // The walk ends at -1 or at an index outside the list.
                                if( tmpDp.NextPartIndex != -1 && tmpDp.NextPartIndex < this.parts.Count) {
                                    tmpDp = this.parts[tmpDp.NextPartIndex];
                                }
                                else {
                                    break;
                                }
                            }
                        }
                    }
                }

                //  Volume- en panpunten aan de tracks toevoegen
                foreach (AutomationPoint tmpCt in this.automationPoints) {
                    // Points for a track number that has no track are dropped.
                    Model.Track tmpMC = this.FindTrackByNr(tmpCt.TrackNr);
                    if (tmpMC == null) continue;
                    // MixType 1 points become volume points and MixType 2 points become pan
                    // points. Only the sample position is set; the millisecond position is left at
                    // 0.
                    if(tmpCt.MixType == 1) {
                        BraviBex.Model.VolumePoint tmpVP = new VolumePoint();
                        tmpVP.MixType = tmpCt.MixType;
                        tmpVP.Value = tmpCt.Value;
                        tmpVP.MixPositionInSamples = tmpCt.PositionSamples;
                        tmpVP.MixPositionInMsec = 0.0;
                        tmpMC.VolumePointList.Add(tmpVP);
                        if (tmpVP.Value > this.MaxVolGain) {
                            this.MaxVolGain = tmpVP.Value;
                        }
                    } else if (tmpCt.MixType == 2) {
                        BraviBex.Model.PanPoint tmpPP = new PanPoint();
                        tmpPP.MixType = tmpCt.MixType;
                        tmpPP.Value = tmpCt.Value;
                        tmpPP.MixPositionInSamples = tmpCt.PositionSamples;
                        tmpPP.MixPositionInMsec = 0.0;
                        tmpMC.PanPointList.Add(tmpPP);
                    }
                }

                // EditInFirst is the smallest edit-in in milliseconds, so 24000 samples at 48000
                // Hz gives 500.
                this.EditInFirstSamples = firstEditInSamples;
                this.EditInFirst = this.EditInFirstSamples / this.SampleRate * 1000;

                this.CalculateFirstAndLastEvent();
                if (nrUnassignedParts > 0) {
                    Fire_WriteLog(this, "Geen FadeUSG ID's gevonden voor " + nrUnassignedParts + " Audiobestanden", false);
                }
                if (nrMutedParts > 0) {
                    Fire_WriteLog(this, "Gemute tracks gevonden: " + nrMutedParts + ". Zie resultaten", false);
                }
                return true;
            }
            catch (System.IO.FileNotFoundException e) {
                // A missing file gives false, and the finally block still closes the reader if one
                // was made.
                System.Console.Out.WriteLine("File niet gevonden: " + e);
                return false;
            }
            catch (Exception e) {
                System.Console.Out.WriteLine("loadSoundscapeFile() FOUT: " + e);
                return false;
            }
            finally {
                if (SSCReader != null) {
                    SSCReader.Close();
                }
            }
        }

        /// <summary>
        /// Reads fader entries from an .info file into trackInfos. The record count is at offset 40
        /// and the records start at 60. Each record holds a time stamp, a 64-byte name cut at its
        /// first null, and a list of variable-length entries that are skipped except for their
        /// type.
        /// </summary>
        private void LoadInfoFile(string aFileName) {
            int nrClips = 0;
            System.IO.Stream infostream = File.OpenRead(aFileName);
            if (infostream != null) {
                try {
                    BinaryReader SSCReader = new BinaryReader(infostream);
                    SSCReader.BaseStream.Position = 0;
                    char[] temp = Encoding.UTF8.GetChars(SSCReader.ReadBytes(4));
                    string sscid = new String(temp);
                    if (!(sscid.ToUpper().Equals("INFO"))) {
                        return; // wrong file type
                    }
                    SSCReader.BaseStream.Position = 40;
                    nrClips = SSCReader.ReadInt32();
                    SSCReader.BaseStream.Position = 60;

                    for (int hi = 0; hi < nrClips; hi++) {
                        TrackInfo tmpMcR;
                        tmpMcR = new TrackInfo();

                        tmpMcR.Kind = 1;
                        tmpMcR.TimeStamp = SSCReader.ReadInt32();
                        temp = Encoding.UTF8.GetChars(SSCReader.ReadBytes(64));                  //  fader name 64
                        tmpMcR.Name = new String(temp);
                        int indexofnull = tmpMcR.Name.IndexOf('\0');
                        if (indexofnull > -1) {
                            tmpMcR.Name = tmpMcR.Name.Remove(indexofnull);
                        }

                        // Each entry holds a type, five skipped integers, a byte length, a
                        // sub-record count, one integer and 8 bytes. That many bytes and that many
                        // 32-byte sub-records follow. Any entry of type 202 or 902 makes the fader
                        // kind 2.
                        int nrEntries = SSCReader.ReadInt32();
                        SSCReader.ReadBytes(16);
                        for (int entries = 0; entries < nrEntries; entries ++) {
                            int entryType = SSCReader.ReadInt32();
                            if (entryType == 202 || entryType == 902) {
                                tmpMcR.Kind = 2;
                            }
                            SSCReader.ReadInt32();
                            SSCReader.ReadInt32();
                            SSCReader.ReadInt32();
                            SSCReader.ReadInt32();
                            SSCReader.ReadInt32();
                            int Int1 = SSCReader.ReadInt32();
                            int Int2 = SSCReader.ReadInt32();
                            SSCReader.ReadInt32();
                            SSCReader.ReadBytes(8);
                            SSCReader.ReadBytes(Int1);
                            for (int inok = 0; inok < Int2; inok++) {
                                SSCReader.ReadInt32();
                                SSCReader.ReadInt32();
                                SSCReader.ReadBytes(24);
                            }
                        }

                        // Numbers follow the list length, so a kind 2 fader, which adds two
                        // entries, uses two numbers. A pair read first takes 1 and 2, and the next
                        // fader gets 3.
                        tmpMcR.TrackNr = this.trackInfos.Count + 1;
                        // An unnamed fader gets a two-digit number, for example LTCFader 03.
                        if (tmpMcR.Name == string.Empty) {
                            tmpMcR.Name = "LTCFader " + string.Format("{0:00}", tmpMcR.TrackNr);
                        }

                        // A kind 2 fader becomes a pair. The name with _L keeps this number, and a
                        // copy with _R gets the next one. The _R entry is added to the list first;
                        // lookups go by TrackNr, so this order does not affect them.
                        if (tmpMcR.Kind == 2) {
                            TrackInfo Dc6;
                            Dc6 = new TrackInfo();
                            Dc6.Name = tmpMcR.Name;
                            Dc6.Name = Dc6.Name + "_R";
                            tmpMcR.Name = tmpMcR.Name + "_L";
                            Dc6.TrackNr = this.trackInfos.Count + 2;
                            Dc6.Kind = 2;
                            Dc6.TimeStamp = tmpMcR.TimeStamp;
                            this.trackInfos.Add(Dc6);
                        }
                        this.trackInfos.Add(tmpMcR);
                    }
                } catch(Exception e) {
                    // Errors are logged, and the fader entries read before the error are kept.
                    this.Fire_WriteLog(this, "Info-file corrupt: " + aFileName, true);
                    this.Fire_WriteLog(this, e.Message, true);
                }
            }
        }

        /// <summary>
        /// Scans the project folder for .wav files that start with an SSC-INFO header and records
        /// their stamp, title, comment, file type and channel number. Subfolders are searched only
        /// when the top folder holds no .wav file at all. A file that cannot be read is logged and
        /// skipped, and the loop continues.
        /// </summary>
        private void LoadWaveFiles(string aFolder, long aCount) {
            string[] waveFiles = Directory.GetFiles(aFolder, "*.wav", SearchOption.TopDirectoryOnly);
            if (waveFiles == null || waveFiles.Length == 0) {
                waveFiles = Directory.GetFiles(aFolder, "*.wav", SearchOption.AllDirectories);
            }

            foreach(string waveFile in waveFiles) {
                try {
                    // Every .wav file found is logged before it is read.
                    this.Fire_WriteLog(this, "Leest: " + waveFile, false);
                    FileInfo fileInfo = new FileInfo(waveFile);
                    // This is the text after the first hyphen. With no hyphen, IndexOf gives -1
                    // and the whole name is used.
                    string nameSuffix = fileInfo.Name.Substring(fileInfo.Name.IndexOf("-") + 1);

                    BinaryReader SSCReader = new BinaryReader(fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read));
                    SSCReader.BaseStream.Position = 0;
                    char[] carr2 = Encoding.UTF8.GetChars(SSCReader.ReadBytes(8));
                    string TmpVersion = new String(carr2);
                    if (TmpVersion.StartsWith("SSC-INFO")) {
                        // The header puts the id at 0, a 64-byte title at 8, a 128-byte comment at
                        // 72, the 8-byte stamp at 216 and the file type at 250. These are the
                        // offsets WriteAutomationFile produces.
                        SSCReader.BaseStream.Position = 216;
                        SSCStamp stamp = new SSCStamp();
                        stamp.day = SSCReader.ReadByte();
                        stamp.month = SSCReader.ReadByte();
                        stamp.year = SSCReader.ReadByte();
                        stamp.hour = SSCReader.ReadByte();
                        stamp.min = SSCReader.ReadByte();
                        stamp.sec = SSCReader.ReadByte();
                        stamp.tick = SSCReader.ReadByte();
                        stamp.xtra = SSCReader.ReadByte();
                        SourceFileEntry entry = new SourceFileEntry();
                        entry.FileStamp = stamp;
                        // -1 marks the entry as not yet matched to a stamp in the project file.
                        entry.FileId = -1;
                        SourceFileInfo info = new SourceFileInfo();
                        info.FullPath = fileInfo.FullName;
                        SSCReader.BaseStream.Position = 8;
                        char[] carrfp = Encoding.UTF8.GetChars(SSCReader.ReadBytes(64));
                        string tmpTitl = new String(carrfp);
                        if (tmpTitl.IndexOf('\0') > -1) tmpTitl = tmpTitl.Remove(tmpTitl.IndexOf('\0'));
                        info.Title = tmpTitl;
                        char[] carexsc = Encoding.UTF8.GetChars(SSCReader.ReadBytes(128));
                        string tmpExtt = new String(carexsc);
                        if (tmpExtt.IndexOf('\0') > -1) tmpExtt = tmpExtt.Remove(tmpExtt.IndexOf('\0'));
                        info.Comment = tmpExtt;
                        entry.Info = info;
                        SSCReader.BaseStream.Position = 250;
                        // File type 20 marks automation files, and Load passes only type 20
                        // entries to LoadAutomationFile.
                        entry.FileType = SSCReader.ReadInt32();
                        SSCReader.Close();

                        //  Kanaalnummer uit de bestandsnaam
                        if (fileInfo.Name.ToUpper().Contains("-PT0C")) {
                            if (nameSuffix.Length > 4) {
                                string tmpString = nameSuffix.Substring(nameSuffix.Length - 2, 1);
                                int tmpInt;
                                if (int.TryParse(tmpString, out tmpInt)) {
                                    entry.ChannelNr = tmpInt;
                                }
                                else {
                                    entry.ChannelNr = 0;
                                }
                            }
                            else {
                                entry.ChannelNr = 0;
                            }
                        }
                        else {
                            entry.ChannelNr = 0;
                        }
                        this.sourceFiles.Add(entry);
                    }
                }
                catch(Exception e) {
                    this.Fire_WriteLog(this, e.Message, true);
                }
            }
        }
        
        /// <summary>
        /// Reads one automation file and adds volume and pan points for track aTrackNr, but only if
        /// the file's stamp equals aFileStamp. Positions are moved from source time to timeline time.
        /// Errors are logged and the points added so far are kept.
        /// </summary>
        private void LoadAutomationFile(string aFileName, SSCStamp aFileStamp, int aTrackNr, long EditIn, long SourceIn, bool addTwo) {
            string sscid = string.Empty;
            int value = 0;
            double dblRate = 0;
            int pointCount = 0;
            int curveCount = 0;
            int partKind = 0;

            int volumeCurve = -1;
            int panCurve = -1;
            try {
                char[] tmpe;
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(aFileName);
                BinaryReader reader = new BinaryReader(fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read));
                tmpe = Encoding.UTF8.GetChars(reader.ReadBytes(8));
                sscid = new String(tmpe);
                // The id is accepted if INFO appears anywhere in the first 8 characters, in any
                // letter case.
                if (sscid.ToUpper().IndexOf("INFO") > -1)
                {
                    reader.BaseStream.Position = 216;
                    SSCStamp stamp;
                    stamp = new SSCStamp();
                    stamp.day   = reader.ReadByte();
                    stamp.month = reader.ReadByte();
                    stamp.year  = reader.ReadByte();
                    stamp.hour  = reader.ReadByte();
                    stamp.min   = reader.ReadByte();
                    stamp.sec   = reader.ReadByte();
                    stamp.tick  = reader.ReadByte();
                    stamp.xtra  = reader.ReadByte();

                    int iOrigDay = aFileStamp.day;
                    int iOrigMonth = aFileStamp.month;
                    int iOrigYear = aFileStamp.year;
                    int iOrigHour = aFileStamp.hour;
                    int iOrigMin = aFileStamp.min;
                    int iOrigSec = aFileStamp.sec;
                    int iOrigTick = aFileStamp.tick;
                    int iOrigXtra = aFileStamp.xtra;

                    int iStmpDay = stamp.day;
                    int iStmpMonth = stamp.month;
                    int iStmpYear = stamp.year;
                    int iStmpHour = stamp.hour;
                    int iStmpMin = stamp.min;
                    int iStmpSec = stamp.sec;
                    int iStmpTick = stamp.tick;
                    int iStmpXtra = stamp.xtra;

                    // Points are read only when all eight stamp bytes equal the stamp the project
                    // file gave. Otherwise the file is closed without adding anything.
                    if (iStmpDay == iOrigDay && iStmpMonth == iOrigMonth && iStmpYear == iOrigYear && iStmpHour == iOrigHour && 
                        iStmpMin == iOrigMin && iStmpSec == iOrigSec && iStmpTick == iOrigTick && iStmpXtra == iOrigXtra) {
                        // Skips the name, the comment, two doubles, two 8-byte blocks and more
                        // header fields. Only the curve count and the point count are used.
                        reader.BaseStream.Position = 8;

                        tmpe = Encoding.UTF8.GetChars(reader.ReadBytes(64));
                        tmpe = Encoding.UTF8.GetChars(reader.ReadBytes(128));

                        dblRate = reader.ReadDouble();
                        dblRate = reader.ReadDouble();

                        reader.ReadBytes(8);
                        reader.ReadBytes(8);
                        value = reader.ReadInt32();
                        value = reader.ReadInt32();
                        value = reader.ReadInt32();
                        reader.ReadBytes(6);

                        value = reader.ReadInt32();
                        value = reader.ReadInt32();
                        value = reader.ReadInt32();
                        // The curve count sits at offset 262 and the point count at 266; after the
                        // padding, the curve records start at offset 522.
                        curveCount = reader.ReadInt32();                     //  aantal entries
                        pointCount = reader.ReadInt32();                     //  aantal punten
                        reader.ReadBytes(248);
                        reader.ReadInt32();

                        int index;
                        int typeCode;
                        // Each curve record is 256 bytes. The hundreds digit of its type code
                        // gives partKind, so 901 gives 9. A code under 100 keeps the kind of the
                        // record before it.
                        for(index=0;index<curveCount;index++)
                        {                            
                            reader.ReadInt32();
                            reader.ReadInt32();
                            reader.ReadInt32();
                            typeCode = reader.ReadInt32();
                            
                            if( typeCode >= 900){
                                partKind = 9;
                            }
                            else if(typeCode >= 800){
                                partKind = 8;
                            }
                            else if(typeCode >= 700){
                                partKind = 7;
                            }
                            else if(typeCode >= 600){
                                partKind = 6;
                            }
                            else if(typeCode >= 500){
                                partKind = 5;
                            }
                            else if(typeCode >= 400){
                                partKind = 4;
                            }
                            else if(typeCode >= 300){
                                partKind = 3;
                            }
                            else if(typeCode >= 200){
                                partKind = 2;
                            }
                            else if(typeCode >= 100){
                                partKind = 1;
                            }
                            value = reader.ReadInt32();
                            tmpe = Encoding.UTF8.GetChars(reader.ReadBytes(64));
                            value = reader.ReadInt32();
                            value = reader.ReadInt32();
                            value = reader.ReadInt32();
                            tmpe = Encoding.UTF8.GetChars(reader.ReadBytes(64));
                            string secondName = new String(tmpe);
                            // A kind 9 curve, or the first kind 6 curve while no volume curve is
                            // known yet, is chosen by its second name: START marks the volume
                            // curve and STOP the pan curve. WriteAutomationFile writes type 901
                            // with _START and _STOP names.
                            if ((partKind == 6 && volumeCurve == -1) || partKind == 9) {
                                if (secondName.ToUpper().Contains("START")) volumeCurve = index;
                                else if (secondName.ToUpper().Contains("STOP")) panCurve = index;
                            }
                            value = reader.ReadInt32();
                            value = reader.ReadInt32();
                            value = reader.ReadInt32();
                            reader.ReadBytes(36);
                            reader.ReadBytes(48);
                        }
                        
                        // Each point is 16 bytes: curve index, source position, value and one more
                        // integer. Points on other curves are read past.
                        for(index=0;index<pointCount;index++)
                        {
                            value  = reader.ReadInt32();
                            if (value == volumeCurve)
                            {
                                value = reader.ReadInt32();
                                // Points before SourceIn are dropped, and later ones are moved to
                                // timeline time. With SourceIn 1000 and EditIn 48000, a point at
                                // 1500 lands at 48500.
                                if (value >= SourceIn)
                                {
                                    AutomationPoint volumePoint;
                                    volumePoint = new AutomationPoint();
                                    volumePoint.MixType = 1;
                                    volumePoint.TrackNr = aTrackNr;
                                    volumePoint.PositionSamples = value + EditIn - SourceIn;
                                    value = reader.ReadInt32();
                                    // Volume values use 32768 as unity, so 16384 gives 0.5.
                                    volumePoint.Value = (double)value / 32768;
                                    this.automationPoints.Add(volumePoint);
                                    // For a paired fader, the same point is added again for the
                                    // next track number.
                                    if (addTwo) {
                                        AutomationPoint pairedVolumePoint;
                                        pairedVolumePoint = new AutomationPoint();
                                        pairedVolumePoint.Value = volumePoint.Value;
                                        pairedVolumePoint.MixType = volumePoint.MixType;
                                        pairedVolumePoint.PositionSamples = volumePoint.PositionSamples;
                                        pairedVolumePoint.TrackNr = volumePoint.TrackNr + 1;
                                        this.automationPoints.Add(pairedVolumePoint);
                                    }
                                }
                                else
                                {
                                    // A dropped point still has its value read, so the stream
                                    // stays aligned.
                                    value = reader.ReadInt32();
                                }
                                // The point's fourth integer is read past in every case, so the
                                // next point starts on its 16-byte boundary.
                                value   = reader.ReadInt32();
                            } else if(value == panCurve) {                               
                                value = reader.ReadInt32();
                                if (value >= SourceIn)
                                {
                                    AutomationPoint panPoint;
                                    panPoint = new AutomationPoint();
                                    panPoint.MixType = 2;
                                    panPoint.TrackNr = aTrackNr;
                                    panPoint.PositionSamples = value + EditIn - SourceIn;
                                    value = reader.ReadInt32();
                                    // Pan values run from 0 to 128 with 64 as centre, and become 2
                                    // to 0 with 1 as centre. Thus 0 gives 2, 32 gives 1.5, 96
                                    // gives 0.5 and 128 gives 0. MapInternalPanIdToPan reverses
                                    // this.
                                    if (value < 64)
                                    {
                                        dblRate = 2 - ((double)value) / 64;
                                        if (dblRate > 2) {
                                            dblRate = 2;
                                        }
                                    }
                                    else if (value > 64)
                                    {
                                        dblRate = 1 - (((double)value) - 64) / 64;
                                        if (dblRate < 0) {
                                            dblRate = 0;
                                        }
                                    }
                                    else
                                    {
                                        dblRate = 1;
                                    }
                                    panPoint.Value = dblRate;
                                    this.automationPoints.Add(panPoint);
                                    if (addTwo) {
                                        AutomationPoint pairedPanPoint;
                                        pairedPanPoint = new AutomationPoint();
                                        pairedPanPoint.Value = panPoint.Value;
                                        pairedPanPoint.MixType = panPoint.MixType;
                                        pairedPanPoint.PositionSamples = panPoint.PositionSamples;
                                        pairedPanPoint.TrackNr = panPoint.TrackNr + 1;
                                        this.automationPoints.Add(pairedPanPoint);
                                    }
                                }
                                else
                                {
                                    value = reader.ReadInt32();
                                }
                                value = reader.ReadInt32();
                            }
                            else
                            {
                                value = reader.ReadInt32();
                                value = reader.ReadInt32();
                                value = reader.ReadInt32();
                            }
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception e3) { this.Fire_WriteLog(this, e3.Message, true); }
        }

        /// <summary>
        /// Maps a fade type from the file to the internal fade id
        /// </summary>
        protected override int MapFadeToInternalId(string aFormat, double aParameter) {
            // File fade codes 1 to 7 map to internal ids, and GetFadeFileID maps them back, for
            // example 2 to 13 to 2, and 7 to 26 to 7. Code 0 and any unknown code give 0.
            int id = 0;
            switch (Convert.ToInt32(aParameter)) {
				case 0:				//  No fade
				    id = 0;
				    break;
				case 1:
				    id = 33;
				    break;
				case 2:
				    id = 13;
				    break;
				case 3:
				    id = 23;
				    break;
				case 4:
				    id = 14;
				    break;
				case 5:
				    id = 24;
				    break;
				case 6:
				    id = 16;
				    break;
				case 7:
				    id = 26;
				    break;
				default:
				    id = 0;
				    break;

            }
            return id;
        }

		//  FrameRates
		protected int MapInternalIdToFrameRate() {
			// Reverses the edit-rate mapping in Load: ids 1 and 3 to 7 give 24, 25, 28, 29, 30 and
			// 31. Any other id, including -1 from an unknown rate, gives 25.
			int lenSpeed = 0;
			switch (this.FrameRateId) {
				case 1:
					lenSpeed = 24;
					break;
				case 3:
					lenSpeed = 25;
					break;
				case 4:
					lenSpeed = 28;
					break;
				case 5:
					lenSpeed = 29;
					break;
				case 6:
					lenSpeed = 30;
					break;
				case 7:
					lenSpeed = 31;
					break;
				default:
					lenSpeed = 25;
					break;
			}
			return lenSpeed;
		}

        /// <summary>
        /// Turns an internal pan value from 0 to 2 into the file's 0 to 128 scale, so 0.5 gives 96
        /// and 1.5 gives 32, the inverse of the reading in LoadAutomationFile. Results are clamped
        /// to 0..128, so values outside 0..2 give the nearer end.
        /// </summary>
        protected int MapInternalPanIdToPan(double anID) {
            int pan = 0;
            if (anID == 0) pan = 128;    //  Hard L (128)
            else if (anID == 1) pan = 64;  //  Center
            else if (anID == 2) pan = 0;    //  Hard R (0)
            else if (anID < 1) pan = 128 - Convert.ToInt32(64 * anID);
            else if (anID > 1) pan = 64 - Convert.ToInt32(64 * (anID - 1));
            if(pan < 0) pan = 0;
            if (pan > 128) pan = 128;
            return pan;
        }

        #region IProjectCommands Members

        /// <summary>
        /// Writes the project to aFolder, adding .sscape.sdapx to the name when it is missing.
        /// BuildPointsList adds the automation parts and writes their files, the sort orders parts
        /// by time and track, SortClips links them, and WriteSSCTrack serialises the result. Any
        /// exception is logged and gives false, and automation files already written stay on disk.
        /// </summary>
        public override bool Save(string aFolder, string aFileName) {
            this.Folder = aFolder;
            if (!aFileName.EndsWith(".sscape.sdapx")) {
                aFileName = aFileName + ".sscape.sdapx";
            }
            this.generatedFiles = new List<GeneratedFileEntry>();
            this.sortedParts = new List<SortedPart>();
            // Fresh lists and a fresh table on every Save, so parts from an earlier save are not
            // written again.
            this.firstPartPerTrack = new int[256];

            MemoryStream mem_stream = null;
            BinaryWriter writer = null;
            Stream output = null;

            try {
                this.BuildClipsList();
                this.BuildPointsList();
                this.sortedParts.Sort();
                this.SortClips();

                mem_stream = new MemoryStream();
                // The whole file is built in memory and only then copied to disk, so an error
                // while building writes no project file. File.Create replaces any existing file.
                writer = new BinaryWriter(mem_stream, System.Text.Encoding.UTF8);
                this.WriteSSCTrack(writer);
                string sscFilePath = Path.Combine(aFolder, aFileName);
                output = File.Create(sscFilePath);
                mem_stream.WriteTo(output);
            } catch (Exception ex) {
                this.Fire_WriteLog(this, ex.Message, true);
                return false;
            } finally {
                if (mem_stream != null) mem_stream.Close();
                if (writer != null) writer.Close();
                if (output != null) output.Close();
            }
            return true;
        }


        /// <summary>
        /// Maps internal fade ids to the file's codes 1 to 7, with pairs or groups of ids sharing a
        /// code; for example, 12 and 13 both give 2. Any other id gives 0, which Load reads back as
        /// no fade.
        /// </summary>
        private byte GetFadeFileID(int aFadeID) {
            byte id = 0;
            if (aFadeID == 12 || aFadeID == 13) id = 2;
            else if (aFadeID == 14 || aFadeID == 15) id = 4;
            else if (aFadeID == 16 || aFadeID == 17) id = 6;

            else if (aFadeID == 22 || aFadeID == 23 || aFadeID == 42 || aFadeID == 43) id = 3;
            else if (aFadeID == 24 || aFadeID == 25 || aFadeID == 44 || aFadeID == 45) id = 5;
            else if (aFadeID == 26 || aFadeID == 27 || aFadeID == 46 || aFadeID == 47) id = 7;

            else if (aFadeID >= 32 && aFadeID <= 37) id = 1;
            else id = 0;
            return id;
        }

        /// <summary>
        /// Splits each clip of each track into parts, according to whether it has a fade-in and a
        /// fade-out and whether each one overlaps a neighbour. Plain fades become separate fade
        /// parts, while overlapping fades stay in the body part as linked crossfades. For example,
        /// a 10000-sample clip with plain fades of 1000 in and 2000 out gives a 1000-sample fade-in
        /// part, a 7000-sample body and a 2000-sample fade-out part.
        /// </summary>
        private void BuildClipsList() {
            for (int i = 0; i < this.TrackList.Count; i++) {
                Track tmpTk = this.TrackList[i];

                for (int i2 = 0; i2 < tmpTk.ClipList.Count; i2++) {
                    Clip tmpC2 = tmpTk.ClipList[i2];
                    if (tmpC2.FadeIn.Millis > 0 && tmpC2.OverlapInMillis <= 0) {
                        if (tmpC2.FadeOut.Millis > 0 && tmpC2.OverlapOutMillis <= 0) {
                            SortedPart tmpPAN = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipFadeInToSSCPart(tmpC2, ref tmpPAN);
                            this.sortedParts.Add(tmpPAN);

                            SortedPart tmpPAN2 = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipBodyToSSCPart(tmpC2, ref tmpPAN2);
                            this.sortedParts.Add(tmpPAN2);

                            SortedPart tmpPAN3 = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipFadeOutToSSCPart(tmpC2, ref tmpPAN3);
                            this.sortedParts.Add(tmpPAN3);
                        }
                        else if (tmpC2.FadeOut.Millis > 0 && tmpC2.OverlapOutMillis > 0) {
                            SortedPart tmpPAN = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipFadeInToSSCPart(tmpC2, ref tmpPAN);
                            this.sortedParts.Add(tmpPAN);

                            SortedPart tmpPAN2 = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipBodyAfterFadeInWithFadeOutOverlapToSSCPart(tmpC2, ref tmpPAN2);
                            this.sortedParts.Add(tmpPAN2);
                        }
                        else if (tmpC2.FadeOut.Millis <= 0) {
                            SortedPart tmpPAN = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipFadeInToSSCPart(tmpC2, ref tmpPAN);
                            this.sortedParts.Add(tmpPAN);

                            SortedPart tmpPAN2 = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipBodyToSSCPart(tmpC2, ref tmpPAN2);
                            this.sortedParts.Add(tmpPAN2);
                        }
                    }
                    else if (tmpC2.FadeIn.Millis > 0 && tmpC2.OverlapInMillis > 0) {
                        // With an overlapping fade-in, the body starts at the clip start and
                        // carries the fade-in as a link; a plain fade-out still gets its own part.
                        if (tmpC2.FadeOut.Millis > 0 && tmpC2.OverlapOutMillis <= 0) {
                            SortedPart tmpPAN = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipBodyWithFadeInOverlapBeforeFadeOutToSSCPart(tmpC2, ref tmpPAN);
                            this.sortedParts.Add(tmpPAN);

                            SortedPart tmpPAN2 = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipFadeOutToSSCPart(tmpC2, ref tmpPAN2);
                            this.sortedParts.Add(tmpPAN2);

                        }
                        else if (tmpC2.FadeOut.Millis > 0 && tmpC2.OverlapOutMillis > 0) {
                            SortedPart tmpPAN = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipBodyWithFadeInAndOutOverlapToSSCPart(tmpC2, ref tmpPAN);
                            this.sortedParts.Add(tmpPAN);
                        }
                        else if (tmpC2.FadeOut.Millis <= 0) {
                            SortedPart tmpPAN = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipBodyWithFadeInOverlapToSSCPart(tmpC2, ref tmpPAN);
                            this.sortedParts.Add(tmpPAN);
                        }
                    }
                    else if (tmpC2.FadeIn.Millis <= 0) {
                        // With no fade-in, the body starts at the clip start.
                        if (tmpC2.FadeOut.Millis > 0 && tmpC2.OverlapOutMillis <= 0) {
                            SortedPart tmpPAN = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipBodyWithFadeOutToSSCPart(tmpC2, ref tmpPAN);
                            this.sortedParts.Add(tmpPAN);

                            SortedPart tmpPAN2 = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipFadeOutToSSCPart(tmpC2, ref tmpPAN2);
                            this.sortedParts.Add(tmpPAN2);
                        }
                        else if (tmpC2.FadeOut.Millis > 0 && tmpC2.OverlapOutMillis > 0) {
                            SortedPart tmpPAN = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipBodyWithFadeOutOverlapToSSCPart(tmpC2, ref tmpPAN);
                            this.sortedParts.Add(tmpPAN);
                        }
                        else if (tmpC2.FadeOut.Millis <= 0) {
                            SortedPart tmpPAN = this.MakeInitialSSCPart(tmpC2, tmpTk.Nr);
                            this.ConvertClipToSSCPart(tmpC2, ref tmpPAN);
                            this.sortedParts.Add(tmpPAN);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only tracks with at least two volume points, or at least two pan points, get an
        /// automation part and file. A single point on its own is not written.
        /// </summary>
        private void BuildPointsList() {
            bool isVolCurve = false;
            bool isPanCurve = false;
            for (int i = 0; i < this.TrackList.Count; i++) {
                Model.Track tmpTk = this.TrackList[i];
                isVolCurve = false;
                isPanCurve = false;
                if (tmpTk.VolumePointCount > 1) {
                    isVolCurve = true;
                }
                if (tmpTk.PanPointCount > 1) {
                    isPanCurve = true;
                }
                if (isVolCurve || isPanCurve) {
                    this.CreateAutomationPart(tmpTk, isVolCurve, isPanCurve);
                }
            }
        }

        /// <summary>
        /// Runs after the sort, so positions in sortedParts are final. Each part gets its position
        /// as SortIndex, the first part of each track slot goes into firstPartPerTrack, and each
        /// later part is linked from the previous part of its slot through NextPartIndex. For
        /// example, A at time 0 on slot 0, B at time 0 on slot 1 and C at time 100 on slot 0 give
        /// first[0]=0, first[1]=1 and A.Next=2.
        /// </summary>
        private void SortClips() {
            int[] lastPartPerTrack = new int[256];
            for (int i = 0; i < 256; i++) lastPartPerTrack[i] = -1;
            for (int i = 0; i < 256; i++) this.firstPartPerTrack[i] = -1;
            for (short i = 0; i < this.sortedParts.Count; i++) {
                SortedPart tmpPAN = this.sortedParts[i];
                tmpPAN.SortIndex = i;

                if (this.firstPartPerTrack[tmpPAN.TrackIndex] == -1) {
                    this.firstPartPerTrack[tmpPAN.TrackIndex] = i;
                }
                else {
                    this.sortedParts[lastPartPerTrack[this.sortedParts[i].TrackIndex]].Part.NextPartIndex = this.sortedParts[i].SortIndex;
                    // FadeInLink 1 is the mark set by the overlap converters. It is replaced by
                    // the previous part's index, that part's FadeOutLink points back here, and the
                    // layer steps 0 to 1 to 2 and back to 0 from the previous part's layer, so
                    // neighbouring crossfaded parts differ.
                    if (tmpPAN.Part.FadeInLink == 1) {
                        this.sortedParts[lastPartPerTrack[tmpPAN.TrackIndex]].Part.FadeOutLink = tmpPAN.SortIndex;
                        tmpPAN.Part.FadeInLink = this.sortedParts[lastPartPerTrack[tmpPAN.TrackIndex]].SortIndex;
                        switch (this.sortedParts[lastPartPerTrack[tmpPAN.TrackIndex]].Part.Layer) {
                            case 0:
                                tmpPAN.Part.Layer = 1;
                                break;
                            case 1:
                                tmpPAN.Part.Layer = 2;
                                break;
                            case 2:
                                tmpPAN.Part.Layer = 0;
                                break;
                            default:
                                tmpPAN.Part.Layer = 0;
                                break;
                        }
                    }
                }
                lastPartPerTrack[tmpPAN.TrackIndex] = i;
            }
        }

        /// <summary>
        /// Fills the fields shared by every part of a clip: the padded name, flags, track number,
        /// file id, level and empty links. The converters then set the times, lengths and fades.
        /// </summary>
        private SortedPart MakeInitialSSCPart(BraviBex.Model.Clip aClip, int aTrackNr) {
            int tmpInt = 0;
            SortedPart tmpPAN = new SortedPart();
            tmpPAN.Part = new SoundPart();
            tmpPAN.Part.Name = aClip.Name.PadRight(64, '\0');
            // The flags start from a fixed base value. 0x2 is added for a left-channel file, 0x4
            // for a right-channel one, and 0x10 for a locked clip, the bit Load reads back as
            // Locked.
            tmpInt = 0x9DA300;
            if (aClip.FileChannel == 'L') tmpInt += 0x2; else if (aClip.FileChannel == 'R') tmpInt += 0x4;
            if (aClip.Locked) tmpInt += 0x10;
            tmpPAN.Part.Flags = tmpInt;
            // With unit size 16 the tracks are spread in groups of 16 over blocks of 32. For
            // example, track 17 becomes 33 and track 33 becomes 65. With unit size 24 the step is
            // 8 per group, so track 25 becomes 33. Tracks above 80 or 120 follow the same
            // pattern.
            if (this.UnitSize == 16) {
                if (aTrackNr >= 1 && aTrackNr <= 16) {
                    tmpInt = aTrackNr;
                } else if (aTrackNr >= 17 && aTrackNr <= 32) {
                    tmpInt = aTrackNr + 16;
                } else if (aTrackNr >= 33 && aTrackNr <= 48) {
                    tmpInt = aTrackNr + 32;
                } else if (aTrackNr >= 49 && aTrackNr <= 64) {
                    tmpInt = aTrackNr + 48;
                } else if (aTrackNr >= 65 && aTrackNr <= 80) {
                    tmpInt = aTrackNr + 64;
                } else {
                    tmpInt = aTrackNr + 16 * ((aTrackNr - 1) / 16);
                }
            }
            else if (this.UnitSize == 24) {
                if (aTrackNr >= 1 && aTrackNr <= 24) {
                    tmpInt = aTrackNr;
                } else if (aTrackNr >= 25 && aTrackNr <= 48) {
                    tmpInt = aTrackNr + 8;
                } else if (aTrackNr >= 49 && aTrackNr <= 72) {
                    tmpInt = aTrackNr + 16;
                } else if (aTrackNr >= 73 && aTrackNr <= 96) {
                    tmpInt = aTrackNr + 24;
                } else if (aTrackNr >= 97 && aTrackNr <= 120) {
                    tmpInt = aTrackNr + 32;
                } else {
                    tmpInt = aTrackNr + 8 * ((aTrackNr - 1) / 24);
                }
            }
            else {
                tmpInt = aTrackNr;
            }
            // TrackIndex is the zero-based slot before the mute offset. It indexes the 256-entry
            // tables in SortClips, so it must stay below 256.
            tmpPAN.TrackIndex = Convert.ToInt16(tmpInt - 1);
            // Muted clips are stored 192 higher, which Load reads back as muted.
            if (aClip.Mute == true) tmpInt = tmpInt + 192;
            tmpPAN.Part.TrackNr = tmpInt;
            tmpPAN.Part.PartType = 3;
            // File ids in the file start at 0, while AudioFile.FileId starts at 1.
            tmpPAN.Part.FileId = aClip.File.FileId - 1;
            tmpPAN.Part.ChannelMode = -1;
            tmpPAN.Part.MixMode = 0;
            tmpPAN.Part.Layer = 0;
            tmpPAN.Part.ExtraA = 0;
            tmpPAN.Part.ExtraB = 0;
            tmpPAN.Part.NextPartIndex = -1;
            // Levels are clamped at unity, so a LevelFcL of 1.2 gives 39322, which is stored as
            // 32768.
            tmpInt = Convert.ToInt32(32768 * (aClip.LevelFcL));
            tmpPAN.Part.LevelLeft = (tmpInt > 32768) ? 32768 : tmpInt;
            tmpPAN.Part.LevelRight = (tmpInt > 32768) ? 32768 : tmpInt;
            return tmpPAN;
        }

        /// <summary>
        /// A clip without fades becomes one part covering its full edit and source range. Links at
        /// -1 mean no crossfade.
        /// </summary>
        private void ConvertClipToSSCPart(BraviBex.Model.Clip aClip, ref SortedPart aPart) {
            try {
                aPart.TimeSamples = aClip.EditInSamples;
                aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
                aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
                aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples);
                aPart.Part.FadeInType = 0;
                aPart.Part.FadeInShape = 0;
                aPart.Part.FadeOutType = 0;
                aPart.Part.FadeOutShape = 0;
                aPart.Part.FadeInLink = -1;
                aPart.Part.FadeInCutMillis = 0;
                aPart.Part.FadeInFrames = 0xFF;
                aPart.Part.FadeOutLink = -1;
                aPart.Part.FadeOutCutMillis = 0;
                aPart.Part.FadeOutFrames = 0xFF;
            }
            catch (Exception e) {
                this.Fire_WriteLog(this, e.Message, true);
            }
        }

        /// <summary>
        /// A body that stops where the separate fade-out part begins: the clip duration minus the
        /// fade-out length.
        /// </summary>
        private void ConvertClipBodyWithFadeOutToSSCPart(BraviBex.Model.Clip aClip, ref SortedPart aPart) {
            try {
                aPart.TimeSamples = aClip.EditInSamples;
                aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
                aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
                aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples - aClip.FadeOut.Samples);
                aPart.Part.FadeInType = 0;
                aPart.Part.FadeInShape = 0;
                aPart.Part.FadeOutType = 0;
                aPart.Part.FadeOutShape = 0;
                aPart.Part.FadeInLink = -1;
                aPart.Part.FadeInCutMillis = 0;
                aPart.Part.FadeInFrames = 0xFF;
                aPart.Part.FadeOutLink = -1;
                aPart.Part.FadeOutCutMillis = 0;
                aPart.Part.FadeOutFrames = 0xFF;
            }
            catch (Exception e) {
                this.Fire_WriteLog(this, e.Message, true);
            }
        }

        /// <summary>
        /// The body covers the whole clip and carries the fade-out as a crossfade. The file code
        /// goes in FadeOutType, and FadeOutLink 1 marks the part for linking in SortClips.
        /// </summary>
        private void ConvertClipBodyWithFadeOutOverlapToSSCPart(BraviBex.Model.Clip aClip, ref SortedPart aPart) {
            try {
                aPart.TimeSamples = aClip.EditInSamples;
                aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
                aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
                aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples);
                aPart.Part.FadeInType = 0;
                aPart.Part.FadeInShape = 0;
                aPart.Part.FadeOutType = GetFadeFileID(aClip.FadeOut.Id);
                aPart.Part.FadeOutShape = 0;
                aPart.Part.FadeInLink = -1;
                aPart.Part.FadeInCutMillis = 0;
                aPart.Part.FadeInFrames = 0xFF;
                aPart.Part.FadeOutLink = 1;
                aPart.Part.FadeOutCutMillis = 0;
                aPart.Part.FadeOutFrames = 0xFF;
                aPart.Part.ChannelMode = 1;
                aPart.Part.Layer = 0;
            }
            catch (Exception e) {
                this.Fire_WriteLog(this, e.Message, true);
            }
        }

        /// <summary>
        /// Starts after the fade-in length on both edit and source, so edit 1000 with a 500-sample
        /// fade-in gives 1500. It runs to the clip end with the fade-out as a link.
        /// </summary>
        private void ConvertClipBodyWithFadeInToSSCPart(BraviBex.Model.Clip aClip, ref SortedPart aPart) {
            try {
                aPart.TimeSamples = aClip.EditInSamples + aClip.FadeIn.Samples;
                aPart.Part.EditInSamples = (Convert.ToInt32((aClip.EditInSamples + aClip.FadeIn.Samples)));
                aPart.Part.SourceInSamples = (Convert.ToInt32((aClip.SourceInSamples + aClip.FadeIn.Samples)));
                aPart.Part.DurationSamples = (Convert.ToInt32((aClip.DurationSamples - aClip.FadeIn.Samples)));
                aPart.Part.FadeInType = (0);
                aPart.Part.FadeInShape = (0);
                aPart.Part.FadeOutType = (GetFadeFileID(aClip.FadeOut.Id));
                aPart.Part.FadeOutShape = (0);
                aPart.Part.FadeInLink = (-1);
                aPart.Part.FadeInCutMillis = (0);
                aPart.Part.FadeInFrames = (0xFF);
                aPart.Part.FadeOutLink = (1);
                aPart.Part.FadeOutCutMillis = (0);
                aPart.Part.FadeOutFrames = (0xFF);
                aPart.Part.ChannelMode = (1);
                aPart.Part.Layer = (0);
            }
            catch (Exception e) {
                this.Fire_WriteLog(this,e.Message, true);
            }
        }

        /// <summary>
        /// The middle part between two separate fade parts: both in points move forward by the
        /// fade-in length, and the duration loses both fade lengths.
        /// </summary>
        private void ConvertClipBodyToSSCPart(BraviBex.Model.Clip aClip, ref SortedPart aPart) {
            try {
                aPart.TimeSamples = aClip.EditInSamples + aClip.FadeIn.Samples;
                aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples + aClip.FadeIn.Samples);
                aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples + aClip.FadeIn.Samples);
                aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples - aClip.FadeIn.Samples - aClip.FadeOut.Samples);
                aPart.Part.FadeInType = 0;
                aPart.Part.FadeInShape = 0;
                aPart.Part.FadeOutType = 0;
                aPart.Part.FadeOutShape = 0;
                aPart.Part.FadeInLink = -1;
                aPart.Part.FadeInCutMillis = 0;
                aPart.Part.FadeInFrames = 0xFF;
                aPart.Part.FadeOutLink = -1;
                aPart.Part.FadeOutCutMillis = 0;
                aPart.Part.FadeOutFrames = 0xFF;
            }
            catch (Exception e) {
                this.Fire_WriteLog(this,e.Message, true);
            }
        }

        /// <summary>
        /// Used when a plain fade-in has its own part and the fade-out overlaps. The body runs from
        /// the end of the fade-in to the clip end, with the fade-out linked.
        /// </summary>
        private void ConvertClipBodyAfterFadeInWithFadeOutOverlapToSSCPart(BraviBex.Model.Clip aClip, ref SortedPart aPart) {
            try {
                aPart.TimeSamples = aClip.EditInSamples + aClip.FadeIn.Samples;
                aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples + aClip.FadeIn.Samples);
                aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples + aClip.FadeIn.Samples);
                aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples - aClip.FadeIn.Samples);
                aPart.Part.FadeInType = 0;
                aPart.Part.FadeInShape = 0;
                aPart.Part.FadeOutType = GetFadeFileID(aClip.FadeOut.Id);
                aPart.Part.FadeOutShape = 0;
                aPart.Part.FadeInLink = -1;
                aPart.Part.FadeInCutMillis = 0;
                aPart.Part.FadeInFrames = 0xFF;
                aPart.Part.FadeOutLink = 1;
                aPart.Part.FadeOutCutMillis = 0;
                aPart.Part.FadeOutFrames = 0xFF;
                aPart.Part.ChannelMode = 1;
                aPart.Part.Layer = 0;
            }
            catch (Exception e) {
                this.Fire_WriteLog(this, e.Message, true);
            }
        }

        /// <summary>
        /// A body from the clip start with the fade-in as a linked crossfade. FadeInShape holds the
        /// code, FadeInLink 1 marks the part for SortClips, and layer 1 is set, which SortClips
        /// replaces when it links the part to a previous one.
        /// </summary>
        private void ConvertClipBodyWithFadeInOverlapToSSCPart(BraviBex.Model.Clip aClip, ref SortedPart aPart) {
            try {
                aPart.TimeSamples = aClip.EditInSamples;
                aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
                aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
                aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples);
                aPart.Part.FadeInType = 0;
                aPart.Part.FadeInShape = GetFadeFileID(aClip.FadeIn.Id);
                aPart.Part.FadeOutType = 0;
                aPart.Part.FadeOutShape = 0;
                aPart.Part.FadeInLink = 1;
                aPart.Part.FadeInCutMillis = 0;
                aPart.Part.FadeInFrames = 0xFF;
                aPart.Part.FadeOutLink = -1;
                aPart.Part.FadeOutCutMillis = 0;
                aPart.Part.FadeOutFrames = 0xFF;
                aPart.Part.ChannelMode = 0;
                aPart.Part.Layer = 1;
            }
            catch (Exception e) {
                this.Fire_WriteLog(this, e.Message, true);
            }
        }

        /// <summary>
        /// As above, but the body stops where the separate fade-out part begins. The level is set
        /// again here without the 32768 cap used in MakeInitialSSCPart.
        /// </summary>
        private void ConvertClipBodyWithFadeInOverlapBeforeFadeOutToSSCPart(BraviBex.Model.Clip aClip, ref SortedPart aPart) {
            try {
                aPart.TimeSamples = aClip.EditInSamples;
                aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
                aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
                aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples - aClip.FadeOut.Samples);

                int tmpInt = Convert.ToInt32(aClip.LevelFcL * 32768);
                aPart.Part.LevelLeft = (tmpInt);
                aPart.Part.LevelRight = (tmpInt);

                aPart.Part.FadeInType = 0;
                aPart.Part.FadeInShape = GetFadeFileID(aClip.FadeIn.Id);
                aPart.Part.FadeOutType = 0;
                aPart.Part.FadeOutShape = 0;
                aPart.Part.FadeInLink = 1;
                aPart.Part.FadeInCutMillis = 0;
                aPart.Part.FadeInFrames = 0xFF;
                aPart.Part.FadeOutLink = -1;
                aPart.Part.FadeOutCutMillis = 0;
                aPart.Part.FadeOutFrames = 0xFF;
                aPart.Part.ChannelMode = 0;
                aPart.Part.Layer = 1;
            }
            catch (Exception e) {
                this.Fire_WriteLog(this, e.Message, true);
            }
        }

        /// <summary>
        /// Both fades overlap neighbours, so the whole clip becomes one part with both fades
        /// linked.
        /// </summary>
        private void ConvertClipBodyWithFadeInAndOutOverlapToSSCPart(BraviBex.Model.Clip aClip, ref SortedPart aPart) {
            try {
                aPart.TimeSamples = aClip.EditInSamples;
                aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
                aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
                aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples);
                aPart.Part.FadeInType = 0;
                aPart.Part.FadeInShape = GetFadeFileID(aClip.FadeIn.Id);
                aPart.Part.FadeOutType = GetFadeFileID(aClip.FadeOut.Id);
                aPart.Part.FadeOutShape = 0;
                aPart.Part.FadeInLink = 1;
                aPart.Part.FadeInCutMillis = 0;
                aPart.Part.FadeInFrames = 0xFF;
                aPart.Part.FadeOutLink = 1;
                aPart.Part.FadeOutCutMillis = 0;
                aPart.Part.FadeOutFrames = 0xFF;
            }
            catch (Exception e) {
                this.Fire_WriteLog(this, e.Message, true);
            }
        }

        /// <summary>
        /// The fade-in part covers the clip's first FadeIn.Samples. The left level is 0 and the
        /// right level stays at the clip level, the rising shape Load reads as a fade-in.
        /// </summary>
        private void ConvertClipFadeInToSSCPart(BraviBex.Model.Clip aClip, ref SortedPart aPart) {
            try {
                aPart.TimeSamples = aClip.EditInSamples;
                aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
                aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
                aPart.Part.DurationSamples = Convert.ToInt32(aClip.FadeIn.Samples);
                aPart.Part.LevelLeft = 0;
                aPart.Part.FadeInType = GetFadeFileID(aClip.FadeIn.Id);
                aPart.Part.FadeInShape = 0;
                aPart.Part.FadeOutType = 0;
                aPart.Part.FadeOutShape = 0;
                aPart.Part.FadeInLink = -1;
                aPart.Part.FadeInCutMillis = 0;
                aPart.Part.FadeInFrames = 0xFF;
                aPart.Part.FadeOutLink = -1;
                aPart.Part.FadeOutCutMillis = 0;
                aPart.Part.FadeOutFrames = 0xFF;
            }
            catch (Exception e) {
                this.Fire_WriteLog(this, e.Message, true);
            }
        }

        /// <summary>
        /// The fade-out part covers the last FadeOut.Samples, starting at edit out minus that
        /// length, so out 10000 with a 2000-sample fade gives 8000. The right level 0 makes the
        /// falling shape Load reads as a fade-out, and the code goes in FadeInType, where Load
        /// reads it in that case.
        /// </summary>
        private void ConvertClipFadeOutToSSCPart(BraviBex.Model.Clip aClip, ref SortedPart aPart) {
            try {
                aPart.TimeSamples = aClip.EditOutSamples - aClip.FadeOut.Samples;
                aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditOutSamples - aClip.FadeOut.Samples);
                aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceOutSamples - aClip.FadeOut.Samples);
                aPart.Part.DurationSamples = Convert.ToInt32(aClip.FadeOut.Samples);
                aPart.Part.LevelRight = 0;
                aPart.Part.FadeInType = GetFadeFileID(aClip.FadeOut.Id);
                aPart.Part.FadeInShape = 0;
                aPart.Part.FadeOutType = 0;
                aPart.Part.FadeOutShape = 0;
                aPart.Part.FadeInLink = -1;
                aPart.Part.FadeInCutMillis = 0;
                aPart.Part.FadeInFrames = 0xFF;
                aPart.Part.FadeOutLink = -1;
                aPart.Part.FadeOutCutMillis = 0;
                aPart.Part.FadeOutFrames = 0xFF;
            }
            catch (Exception e) {
                this.Fire_WriteLog(this, e.Message, true);
            }
        }


        /// <summary>
        /// Makes one automation file and the part that refers to it for a track. The stamp comes
        /// from the current time, using the third and fourth digits of the year, with tick and xtra
        /// drawn from 1 to 254. Load can then match the file again by that stamp.
        /// </summary>
        private void CreateAutomationPart(BraviBex.Model.Track aTrack, bool withVolPoints, bool withPanPoints) {
            // The part's name is this relative folder text. The file goes to Folder plus that
            // folder plus /SSCPointsData.tmpinfo, so track 3 gives /PT0C-3/SSCPointsData.tmpinfo
            // under the project folder.
            string folder = "/PT0C-" + aTrack.Nr;
            string folder2 = this.Folder + folder + "/SSCPointsData.tmpinfo";

            System.Random random = new Random();
            GeneratedFileEntry entry = new GeneratedFileEntry();

            entry.TrackNr = aTrack.Nr;
            entry.Stamp.day = Convert.ToByte(DateTime.Now.Day);
            entry.Stamp.month = Convert.ToByte(DateTime.Now.Month);
            entry.Stamp.year = Convert.ToByte(DateTime.Now.Year.ToString().Substring(2, 2));
            entry.Stamp.hour = Convert.ToByte(DateTime.Now.Hour);
            entry.Stamp.min = Convert.ToByte(DateTime.Now.Minute);
            entry.Stamp.sec = Convert.ToByte(DateTime.Now.Second);
            entry.Stamp.tick = Convert.ToByte(random.Next(0, 254) + 1);
            entry.Stamp.xtra = Convert.ToByte(random.Next(0, 254) + 1);

            this.generatedFiles.Add(entry);
            // The file's zero-based id comes right after the audio files, so with 5 audio files
            // the first generated file gets 5. This matches WriteSSCTrack writing the audio stamps
            // before the generated ones.
            int tmpNr = (AudioFileCount - 1) + this.generatedFiles.Count;

            SortedPart part = new SortedPart();
            part.SortIndex = Convert.ToInt16(this.sortedParts.Count);
            part.TimeSamples = 0;
            // The part's track slot comes after the real tracks, so with 10 tracks the first
            // generated file uses slot 10, the slot where WriteSSCTrack writes its table entry.
            part.TrackIndex = Convert.ToInt16(this.TrackList.Count - 1 + this.generatedFiles.Count);
            part.Part.EditInSamples = 0; 
            part.Part.Name = folder.PadRight(64, '\0');
            part.Part.Flags = 96; 
            part.Part.TrackNr = aTrack.Nr; 
            part.Part.FadeInType = 0; 
            part.Part.FadeInShape = 0; 
            part.Part.FadeOutType = 0; 
            part.Part.FadeOutShape = 0; 
            part.Part.LevelLeft = 32768; 
            part.Part.LevelRight = 32768; 
            part.Part.FileId = tmpNr; 
            part.Part.SourceInSamples = 0;   
            // Type 20 marks an automation part for Load.
            part.Part.PartType = 20; 
            part.Part.ChannelMode = 0;  
            part.Part.MixMode = 0; 
            part.Part.Layer = 0; 
            part.Part.FadeInLink = -1;    
            part.Part.FadeInCutMillis = 0; 
            part.Part.FadeInFrames = 0xFF;
            part.Part.FadeOutLink = -1;    
            part.Part.FadeOutCutMillis = 0; 
            part.Part.FadeOutFrames = 0xFF; 
            part.Part.ExtraA = 0;  
            part.Part.ExtraB = 0; 
            part.Part.NextPartIndex = -1; 

            // The file is written before the part is added. Its returned length, one past the last
            // point, becomes the part's duration.
            int tmpLen = WriteAutomationFile(folder2, folder, aTrack, entry, withVolPoints, withPanPoints);
            part.Part.DurationSamples = tmpLen;
            this.sortedParts.Add(part);
        }

        /// <summary>
        /// Serialises the sorted parts in the layout Load reads. The order is an 8-byte version and
        /// the part count, 256 track entries of 48 bytes, the first-part table, 128-byte parts,
        /// marker slots, file stamps, and finally a 168-byte global block that Load finds from the
        /// file end. Exceptions are passed on to Save.
        /// </summary>
        private void WriteSSCTrack(System.IO.BinaryWriter aBinaryWriter) {
            byte emptyByte;
            int tmpInt;
            int trackCount = 0;
            int remainingEvents = 0;
            int i2;
            uint i50;
            try {
                string tmpVersion = BraviBex.Model.FormatInfo.ArrangeFileFormatVersion;
                tmpVersion = tmpVersion.PadRight(8, '\0');
                aBinaryWriter.Write(tmpVersion.ToCharArray());
                tmpInt = this.sortedParts.Count;
                aBinaryWriter.Write(tmpInt);

                // Real tracks fill the table first, up to MaxNrOfTracks, with type 3. Generated
                // automation files follow with type 0x14 while slots remain, and the rest of the
                // slots are zero-filled.
                if (this.TrackList.Count > this.MaxNrOfTracks) trackCount = this.MaxNrOfTracks; else trackCount = this.TrackList.Count;
                for (int i = 0; i < trackCount; i++) {
                    Track tmpTrack = this.TrackList[i];
                    tmpVersion = "PT0C-" + tmpTrack.Nr;
                    tmpVersion = tmpVersion.PadRight(32, '\0');
                    aBinaryWriter.Write(tmpVersion.ToCharArray());
                    aBinaryWriter.Write(tmpTrack.Nr);
                    emptyByte = 0;
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);

                    tmpInt = 3;
                    aBinaryWriter.Write(tmpInt);       //  Type
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                }
                remainingEvents = this.MaxNrOfTracks - trackCount;
                // Generated files that do not fit in the remaining slots get no track entry, but
                // their stamps are still written below.
                if (this.generatedFiles.Count <= remainingEvents) remainingEvents = this.generatedFiles.Count;
                for (i2 = 0; i2 < remainingEvents; i2++) {
                    GeneratedFileEntry entry = this.generatedFiles[i2];
                    tmpVersion = "PT0C-" + entry.TrackNr;
                    tmpVersion = tmpVersion.PadRight(32, '\0');
                    aBinaryWriter.Write(tmpVersion.ToCharArray());
                    aBinaryWriter.Write(entry.TrackNr);
                    emptyByte = 0;
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    tmpInt = 0x14;
                    aBinaryWriter.Write(tmpInt);        //  Type
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                }

                // The remaining slots up to MaxNrOfTracks become empty entries with type 0.
                i2 = trackCount + remainingEvents;
                for (; i2 < this.MaxNrOfTracks; i2++)
                {
                    tmpVersion = string.Empty;
                    tmpVersion = tmpVersion.PadRight(32, '\0');
                    aBinaryWriter.Write(tmpVersion.ToCharArray());
                    tmpInt = 0;
                    aBinaryWriter.Write(tmpInt);
                    emptyByte = 0;
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    tmpInt = 0;
                    aBinaryWriter.Write(tmpInt);       //  Type
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                    aBinaryWriter.Write(emptyByte);
                }

                //  Eerste part per track
                for (i2 = 0; i2 < 256; i2++)
                {
                    // Written in slot order; Load reads these 256 values as SSCEntries.
                    aBinaryWriter.Write(this.firstPartPerTrack[i2]);
                }

                i2 = 0;
                for (; i2 < this.sortedParts.Count; i2++)
                {
                    SoundPart tmpClip = this.sortedParts[i2].Part;
                    aBinaryWriter.Write(tmpClip.EditInSamples);            // sample position
                    // Each name character is written as one byte holding its low 8 bits, so a
                    // 64-character name fills the 64-byte field exactly.
                    char[] arr1 = tmpClip.Name.PadRight(64, '\0').ToCharArray();
                    for (int q = 0; q < arr1.Length; q++) {
                        aBinaryWriter.Write((byte)arr1[q]);
                    }             // name
                    aBinaryWriter.Write(tmpClip.Flags);
                    aBinaryWriter.Write(tmpClip.TrackNr);
                    aBinaryWriter.Write(tmpClip.FadeInType);
                    aBinaryWriter.Write(tmpClip.FadeInShape);
                    aBinaryWriter.Write(tmpClip.FadeOutType);
                    aBinaryWriter.Write(tmpClip.FadeOutShape);
                    aBinaryWriter.Write(tmpClip.LevelLeft);
                    aBinaryWriter.Write(tmpClip.LevelRight);
                    aBinaryWriter.Write(tmpClip.FileId);                   // file nr
                    aBinaryWriter.Write(tmpClip.SourceInSamples);          // source start samples
                    aBinaryWriter.Write(tmpClip.DurationSamples);
                    aBinaryWriter.Write(tmpClip.PartType);
                    aBinaryWriter.Write(tmpClip.ChannelMode);
                    aBinaryWriter.Write(tmpClip.MixMode);
                    aBinaryWriter.Write(tmpClip.Layer);
                    aBinaryWriter.Write(tmpClip.FadeInLink);
                    aBinaryWriter.Write(tmpClip.FadeInCutMillis);
                    aBinaryWriter.Write(tmpClip.FadeInFrames);
                    aBinaryWriter.Write(tmpClip.FadeOutLink);
                    aBinaryWriter.Write(tmpClip.FadeOutCutMillis);
                    aBinaryWriter.Write(tmpClip.FadeOutFrames);
                    aBinaryWriter.Write(tmpClip.ExtraA);
                    aBinaryWriter.Write(tmpClip.ExtraB);
                    aBinaryWriter.Write(tmpClip.NextPartIndex);
                }

                // Counts markers by write type: 1 for PQ start, 2 for PQ end, 3 and 4 for others,
                // and anything else for plain markers.
                int pqStartCount = 0;
                int pqEndCount = 0;
                int otherCount = 0;
                int markerTotal = 0;
                for (i50 = 0; i50 < this.MarkerList.Count; i50++) {
                    Marker marker = this.MarkerList[(int)i50];

                    switch (marker.TypeWrite) {
                        case 1:
                            pqStartCount ++;
                            break;
                        case 2:
                            pqEndCount ++;
                            break;
                        case 3:
                            otherCount ++;
                            break;
                        case 4:
                            otherCount ++;
                            break;
                        default:
                            markerTotal ++;
                            break;
                    }
                }

                int markerIndex = 0;
                int pqStartIndex = 0;
                int otherIndex = 0;
                int pqEndIndex = 0;
                // Plain markers start at slot 0, PQ starts at 100, others at 200 and PQ ends at
                // 300. A group moves up when the groups before it run past its start. For example,
                // 3 markers, 2 PQ starts and 2 PQ ends put the starts at 100 and the ends at 300,
                // giving 302 slots.
                if (pqStartCount > 0 && markerTotal > 100) {
                    pqStartIndex = markerTotal;
                    markerTotal = markerTotal + pqStartCount;
                } else if (pqStartCount > 0 && markerTotal <= 100) {
                    pqStartIndex = 100;
                    markerTotal = pqStartCount + 100;
                }
                if (otherCount > 0 && markerTotal > 200) {
                    otherIndex = markerTotal;
                    markerTotal = markerTotal + otherCount;
                } else if (otherCount > 0 && markerTotal <= 200) {
                    otherIndex = 200;
                    markerTotal = otherCount + 200;
                }
                if (pqEndCount > 0 && markerTotal > 300) {
                    pqEndIndex = markerTotal;
                    markerTotal = markerTotal + pqEndCount;
                } else if (pqEndCount > 0 && markerTotal <= 300) {
                    pqEndIndex = 300;
                    markerTotal = pqEndCount + 300;
                }

                aBinaryWriter.Write(markerTotal);                // aantal markers

                List<MarkerRecord> records;
                int prevIndex, curIndex;
                MarkerRecord record;
                if (markerTotal > 0) {
                    // One record per slot, as Load reads them: slots without a marker keep a
                    // negative time, which Load skips.
                    records = new List<MarkerRecord>();
                    for (i2 = 0; i2 < markerTotal; i2++) {
                        records.Add(new MarkerRecord { Name = string.Empty.PadRight(64, '\0'), SampleOffset = -1, NextIndex = -1 });
                    }
                    // Markers are linked in MarkerList order. The first marker's slot is written
                    // right after the slot count, each later marker's slot goes into the previous
                    // record's NextIndex, and the last marker keeps -1.
                    prevIndex = 0;
                    curIndex = 0;
                    for (i50 = 0; i50 < this.MarkerList.Count; i50++) {
                        Marker marker = this.MarkerList[(int)i50];
                        prevIndex = curIndex;
                        // Each marker takes the next free slot of its group.
                        if (marker.TypeWrite < 1 || marker.TypeWrite > 4) {
                            curIndex = markerIndex;
                            markerIndex ++;
                        } else if (marker.TypeWrite == 1) {
                            curIndex = pqStartIndex;
                            pqStartIndex ++;
                        } else if (marker.TypeWrite == 3 || marker.TypeWrite == 4) {
                            curIndex = otherIndex;
                            otherIndex ++;
                        } else if (marker.TypeWrite == 2) {
                            curIndex = pqEndIndex;
                            pqEndIndex ++;
                        }

                        record = new MarkerRecord();
                        record.Type = Convert.ToInt32(marker.TypeWrite);                    // 0 = marker, 1 = pq start, 2 = pq end
                        record.Name = marker.Name.PadRight(64, '\0');
                        record.SampleOffset = Convert.ToInt32(marker.TimeWrite);
                        record.StartValue = 0;
                        record.EndValue = 0;
                        record.Flags = 0;
                        record.NextIndex = -1;                                                  // end of list
                        if (i50 == 0) {
                            tmpInt = curIndex;
                            aBinaryWriter.Write(curIndex);                                      // offset eerste entry
                        }
                        else {
                            records[prevIndex].NextIndex = curIndex;
                        }
                        records[curIndex] = record;
                    }
                    // Each record is 88 bytes, the size Load steps through.
                    for (i2 = 0; i2 < records.Count; i2++) {
                        MarkerRecord rec = records[i2];
                        // Load reads the time first, then the name.
                        aBinaryWriter.Write(rec.SampleOffset);
                        aBinaryWriter.Write(rec.Name.ToCharArray());
                        aBinaryWriter.Write(rec.Type);
                        aBinaryWriter.Write(rec.StartValue);
                        aBinaryWriter.Write(rec.EndValue);
                        aBinaryWriter.Write(rec.Flags);
                        aBinaryWriter.Write(rec.NextIndex);
                    }
                }
                else {
                    // With no markers, -1 is written in place of the first-slot index and no
                    // records follow.
                    tmpInt = -1;
                    aBinaryWriter.Write(tmpInt);
                }

                // The stamp count comes first, then the stamps: audio files in list order,
                // followed by generated files, so a part's FileId is its stamp's position.
                int tmpInt4 = this.generatedFiles.Count + AudioFileCount;
                aBinaryWriter.Write(tmpInt4);

                i2 = 0;
                for (; i2 < this.AudioFileCount; i2++) {
                    AudioFile tmpFile = this.AudioFileList[i2];
                    aBinaryWriter.Write(tmpFile.SSCFileStamp.day);
                    aBinaryWriter.Write(tmpFile.SSCFileStamp.month);
                    aBinaryWriter.Write(tmpFile.SSCFileStamp.year);
                    aBinaryWriter.Write(tmpFile.SSCFileStamp.hour);
                    aBinaryWriter.Write(tmpFile.SSCFileStamp.min);
                    aBinaryWriter.Write(tmpFile.SSCFileStamp.sec);
                    aBinaryWriter.Write(tmpFile.SSCFileStamp.tick);
                    aBinaryWriter.Write(tmpFile.SSCFileStamp.xtra);
                }
                i2 = 0;
                for (; i2 < this.generatedFiles.Count; i2++) {
                    GeneratedFileEntry entry = this.generatedFiles[i2];
                    aBinaryWriter.Write(entry.Stamp.day);
                    aBinaryWriter.Write(entry.Stamp.month);
                    aBinaryWriter.Write(entry.Stamp.year);
                    aBinaryWriter.Write(entry.Stamp.hour);
                    aBinaryWriter.Write(entry.Stamp.min);
                    aBinaryWriter.Write(entry.Stamp.sec);
                    aBinaryWriter.Write(entry.Stamp.tick);
                    aBinaryWriter.Write(entry.Stamp.xtra);
                }

                // The global block is 22 integers plus 80 zero bytes, 168 bytes in all, and Load
                // reads it back in this order from the file end. The ninth value is the session
                // start in samples, so 2000 ms at 48000 Hz gives 96000.
                tmpInt = (int)this.SampleRate;
                aBinaryWriter.Write(tmpInt);

                tmpInt = MapInternalIdToFrameRate();
                aBinaryWriter.Write(tmpInt);

                tmpInt = 4;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 4;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 12000;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 0;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 0;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 1;
                aBinaryWriter.Write(tmpInt);

                //  SessionStart
                if (this.SessionStart > 0 && this.SampleRate > 0) {
                    tmpInt = (int)Math.Round((this.SessionStart / 1000.0) * this.SampleRate);
                } else {     
                    tmpInt = 0;
                }
                aBinaryWriter.Write(tmpInt);

                tmpInt = 0;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 0;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 0;
                aBinaryWriter.Write(tmpInt);

                // The first and last edit points are turned from milliseconds into samples, so 500
                // ms at 48000 Hz gives 24000.
                tmpInt = Convert.ToInt32(Math.Round(EditInFirst / 1000 * this.SampleRate));
                aBinaryWriter.Write(tmpInt);

                tmpInt = Convert.ToInt32(Math.Round(EditOutLast / 1000 * this.SampleRate));
                aBinaryWriter.Write(tmpInt);

                tmpInt = 1000;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 1000;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 0;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 0;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 44100;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 0;
                aBinaryWriter.Write(tmpInt);

                tmpInt = 0;
                aBinaryWriter.Write(tmpInt);
                
                tmpInt = 0;
                aBinaryWriter.Write(tmpInt);

                emptyByte = 0;
                for (i2 = 0; i2 < 0x50; i2++) aBinaryWriter.Write(emptyByte);
            }
            catch (Exception e) {
                throw e;
            }
        }

        /// <summary>
        /// Writes the volume and pan curves of one track in the layout LoadAutomationFile reads. It
        /// returns one more than the last point position as the length, and throws if writing
        /// fails, so Save returns false.
        /// </summary>
        private int WriteAutomationFile(string aFilePath, string aName, Track aTrack, GeneratedFileEntry aEntry, bool withVolumePoints, bool withPanPoints) {
            //  Schrijft het bestand met volume- en panpunten weg

            DateTime now = System.DateTime.Now.ToLocalTime();
            long fileTime = now.ToFileTime();
            string text = string.Empty;
            byte emptyByte;
            int tmpInt;
            short tmpShort;
            long lengthPosition = 0;
            long endPosition = 0;
            long dataSizePosition = 0;

            int volumeIndex = 0;
            int panIndex = 0;
            int curveCount = 0;
            int length = 0;
            int pointCount = 0;
            int lastPosition = 0;

            MemoryStream mem_stream = null;
            BinaryWriter writer = null;
            Stream output = null;

            try {
                mem_stream = new MemoryStream();
                writer = new BinaryWriter(mem_stream);

                // The stamp must land at offset 216 and the file type at 250, where LoadWaveFiles
                // and LoadAutomationFile read them. That holds only when this version text takes 8
                // bytes.
                writer.Write(BraviBex.Model.FormatInfo.TakeFileFormatVersion.ToCharArray());

                text = aName;
                writer.Write(text.PadRight(64, '\0').ToCharArray());

                text = string.Empty;
                writer.Write(text.PadRight(128, '\0').ToCharArray());

                // The creation time is written twice as a Windows file time, and the reader skips
                // both copies.
                writer.Write(fileTime);
                writer.Write(fileTime);

                writer.Write(aEntry.Stamp.day);
                writer.Write(aEntry.Stamp.month);
                writer.Write(aEntry.Stamp.year);
                writer.Write(aEntry.Stamp.hour);
                writer.Write(aEntry.Stamp.min);
                writer.Write(aEntry.Stamp.sec);
                writer.Write(aEntry.Stamp.tick);
                writer.Write(aEntry.Stamp.xtra);

                emptyByte = 0;
                writer.Write(emptyByte);
                writer.Write(emptyByte);
                writer.Write(emptyByte);
                writer.Write(emptyByte);
                writer.Write(emptyByte);
                writer.Write(emptyByte);
                writer.Write(emptyByte);
                writer.Write(emptyByte);

                tmpInt = 0x64;
                writer.Write(tmpInt);
                writer.Write((int)SampleRate);
                writer.Write(MapInternalIdToFrameRate());
                writer.Write(emptyByte);
                writer.Write(emptyByte);
                writer.Write(emptyByte);
                writer.Write(emptyByte);

                tmpShort = 0;
                writer.Write(tmpShort);

                // This value, at offset 250, is file type 20, which LoadWaveFiles records and Load
                // requires for automation files.
                tmpInt = 0x14;
                writer.Write(tmpInt);

                // The length slot first gets a value from EditOutLast and is overwritten once the
                // points have been written.
                lengthPosition = writer.BaseStream.Position;

                tmpInt = Convert.ToInt32(EditOutLast / 1000 * SampleRate);
                writer.Write(tmpInt);
                tmpInt = 0;
                writer.Write(tmpInt);

                // With both kinds, volume is curve 0 and pan is curve 1. With one kind, that kind
                // is curve 0 and the other index is -1, so no point refers to it.
                if (withVolumePoints && withPanPoints) {
                    volumeIndex = 0;
                    panIndex = 1;
                    curveCount = 2;
                }
                else if (withVolumePoints && !withPanPoints) {
                    volumeIndex = 0;
                    panIndex = -1;
                    curveCount = 1;
                }
                else if (!withVolumePoints && withPanPoints) {
                    volumeIndex = -1;
                    panIndex = 0;
                    curveCount = 1;
                }
                writer.Write(curveCount);

                if (withVolumePoints) pointCount = pointCount + aTrack.VolumePointCount;
                if (withPanPoints) pointCount = pointCount + aTrack.PanPointCount;
                writer.Write(pointCount);

                emptyByte = 0;
                // Padding up to offset 518. The data-size integer follows, and the curve records
                // start at 522.
                for (int n = 0; n < 248; n++)
                    writer.Write(emptyByte);

                dataSizePosition = writer.BaseStream.Position;
                tmpInt = 0;
                writer.Write(tmpInt);

                // Each curve record is 256 bytes. Type 901 and the _START or _STOP second name let
                // LoadAutomationFile find the volume and pan curves.
                for (int impr = 0; impr < curveCount; impr++) {
                    tmpInt = 0;
                    writer.Write(tmpInt);
                    writer.Write(tmpInt);

                    tmpInt = 2;
                    writer.Write(tmpInt);

                    tmpInt = 901;
                    writer.Write(tmpInt);

                    tmpInt = 0;
                    writer.Write(tmpInt);

                    text = "PT0C-0x20";
                    text = text.PadRight(64, '\0');
                    writer.Write(text.ToCharArray());

                    if (volumeIndex == impr) tmpInt = 2;
                    else if (panIndex == impr) tmpInt = 0;
                    writer.Write(tmpInt);

                    tmpInt = 120;
                    writer.Write(tmpInt);

                    tmpInt = 0;
                    writer.Write(tmpInt);

                    if (volumeIndex == impr) text = "PT0C-0x20_START";
                    else if (panIndex == impr) text = "PT0C-0x20_STOP";
                    else text = string.Empty;
                    text = text.PadRight(64, '\0');
                    writer.Write(text.ToCharArray());

                    tmpInt = 0;
                    writer.Write(tmpInt);

                    tmpInt = 0;
                    writer.Write(tmpInt);

                    if (volumeIndex == impr) tmpInt = 0x10000;
                    else if (panIndex == impr) tmpInt = 0x80;
                    writer.Write(tmpInt);

                    emptyByte = 0;
                    for (int n = 0; n < 84; n++)
                        writer.Write(emptyByte);
                }

                lastPosition = 0;

                if (withVolumePoints) {
                    for (int pi = 0; pi < aTrack.VolumePointCount; pi++) {
                        BraviBex.Model.VolumePoint volumePoint = aTrack.VolumePointList[pi];
                        // Volume points are written first, then pan points, each tagged with its
                        // curve index.
                        writer.Write(volumeIndex);

                        tmpInt = Convert.ToInt32(volumePoint.MixPositionInSamples);
                        // lastPosition tracks the largest position over both kinds, for the length
                        // written later.
                        if (tmpInt > lastPosition) lastPosition = tmpInt;
                        writer.Write(tmpInt);

                        // Volume is written with 32768 as unity, so 0.5 gives 16384.
                        tmpInt = Convert.ToInt32(32768 * volumePoint.Value);
                        writer.Write(tmpInt);

                        tmpInt = 0;
                        writer.Write(tmpInt);
                    }
                }

                if (withPanPoints) {
                    for (int pi = 0; pi < aTrack.PanPointCount; pi++) {
                        BraviBex.Model.PanPoint panPoint = aTrack.PanPointList[pi];

                        writer.Write(panIndex);

                        tmpInt = Convert.ToInt32(panPoint.MixPositionInSamples);
                        if (tmpInt > lastPosition) lastPosition = tmpInt;
                        writer.Write(tmpInt);

                        tmpInt = MapInternalPanIdToPan(panPoint.Value);
                        writer.Write(tmpInt);

                        tmpInt = 0;
                        writer.Write(tmpInt);
                    }
                }

                endPosition = writer.BaseStream.Position;

                // The two placeholders are filled by seeking back in the memory stream before
                // anything reaches the disk.
                writer.BaseStream.Position = dataSizePosition;
                // The data size counts every byte after offset 522, covering the curve records and
                // the points.
                tmpInt = Convert.ToInt32(endPosition - 522);
                writer.Write(tmpInt);

                writer.BaseStream.Position = lengthPosition;
                // The length is one past the last point position, so a last point at 95999 gives
                // 96000.
                length = Convert.ToInt32(lastPosition + 1);
                writer.Write(length);

                if (File.Exists(this.Folder + Path.DirectorySeparatorChar + aFilePath)) File.Delete(this.Folder + Path.DirectorySeparatorChar + aFilePath);

                // Creates the track's PT0C folder if needed, and File.Create replaces any old file
                // there.
                Directory.CreateDirectory(Path.GetDirectoryName(aFilePath));
                output = System.IO.File.Create(aFilePath);
                mem_stream.WriteTo(output);

            }
            catch (Exception) {
                throw;
            }
            finally {
                if (mem_stream != null) mem_stream.Close();
                if (writer != null) writer.Close();
                if (output != null) output.Close();
            }

            return length;
        }

        #endregion

        public override void ConvertFade(Fade aFade){
        }
		
        /// <summary>
        /// Not used in this module
        /// </summary>
        public override bool LoadNewProject(Project aProject)
        {
            return false;
        }

        public override string DetectTimeSignature(string aFileName) {
			return string.Empty;
        }

        /// <summary>
        /// Clears the counters and all model lists. Layouting, UnitSize and the ignore options are
        /// kept, so settings made before Load still apply.
        /// </summary>
        public void Reset() {
            this.nrMutedParts = 0;
            this.nrUnassignedParts = 0;
            this.CrossingMidnight = 0;
            this.OverlapCount = 0;
            this.EditInFirst = 0;
            this.EditOutLast = 0;
            this.ProjectLength = 0;
            this.ProjectSize = 0;
            this.SessionStart = 0;
            this.PQCount = 0;
            this.MarkerCount = 0;
            if (this.MarkerList != null) {
				this.MarkerList.Clear();
            }

            foreach (Track aTrack in TrackList) {
                if (aTrack.ClipList != null) {
                    aTrack.ClipList.Clear();
                }
                if (aTrack.VolumePointList != null) {
                    aTrack.VolumePointList.Clear();
                }
                if (aTrack.PanPointList != null) {
                    aTrack.PanPointList.Clear();
                }
            }
            // Points held by clips are cleared before the clip list itself is cleared.
            foreach (Clip c in ClipList) {
                if (c.VolumePointList != null) {
                    c.VolumePointList.Clear();
                }
                if (c.PanPointList != null) {
                    c.PanPointList.Clear();
                }
            }
            if (this.TrackList != null) {
                this.TrackList.Clear();
            }
            if (this.ClipList != null) {
                this.ClipList.Clear();
            }
            if (this.AudioFileList != null) {
                this.AudioFileList.Clear();
            }
            if (this.VideoClipList != null) {
                this.VideoClipList.Clear();
            }
            if (this.VideoFileList != null) {
                this.VideoFileList.Clear();
            }
        }
        
        /// <summary>
        /// A class, so changes made through an element taken from sourceFiles reach the stored
        /// entry.
        /// </summary>
        private class SourceFileEntry {
            public int FileId;
            public SSCStamp FileStamp;
            public int FileType;
            public SourceFileInfo Info;
            public int ChannelNr;
        }

        /// <summary>
        /// One 88-byte marker slot, written as time, name, type, start value, end value, flags and
        /// next index.
        /// </summary>
        private class MarkerRecord {
            public int Type;          // 0 = marker, 1 = pq start, 2 = pq end
            public string Name;
            public int SampleOffset;
            public int StartValue;
            public int EndValue;
            public int Flags;
            public int NextIndex;
        }

        /// <summary>
        /// Orders parts by timeline position, then by track slot. Parts with equal time and slot
        /// compare as equal, and List.Sort does not keep their earlier order.
        /// </summary>
        private class SortedPart : IComparable<SortedPart> {
            public short SortIndex;
            public short TrackIndex;
            /// <summary>
            /// Timeline position in samples, used only for sorting.
            /// </summary>
            public double TimeSamples;
            public SoundPart Part;
            public int CompareTo(SortedPart a) {
                //  Sorteer op tijd, daarna op track
                int result = 0;
                if (TimeSamples == a.TimeSamples) result = TrackIndex.CompareTo(a.TrackIndex);
                else result = TimeSamples.CompareTo(a.TimeSamples);
                return result;
            }
        }

        private class GeneratedFileEntry {
            public int TrackNr;
            public SSCStamp Stamp;
        }

        /// <summary>
        /// Kind 1 is a single fader, and kind 2 is one side of a pair.
        /// </summary>
        private struct TrackInfo {
            //  Fader informatie
            public int TrackNr;
            public int TimeStamp;
            public string Name;
            public byte Kind;
        }

        /// <summary>
        /// One 128-byte part record, with fields in the order Load reads and WriteSSCTrack writes.
        /// It is a struct, so a part taken out of a list is a copy.
        /// </summary>
        private struct SoundPart {
            public int EditInSamples;
            public string Name;
            public int Flags;
            public int TrackNr;
            public byte FadeInType;
            public byte FadeInShape;
            public byte FadeOutType;
            public byte FadeOutShape;
            public int LevelLeft;
            public int LevelRight;
            public int FileId;
            public int SourceInSamples;
            public int DurationSamples;
            public short PartType;
            public short ChannelMode;
            public short MixMode;
            public short Layer;
            public short FadeInLink;
            public byte FadeInCutMillis;
            public byte FadeInFrames;
            public short FadeOutLink;
            public byte FadeOutCutMillis;
            public byte FadeOutFrames;
            public int ExtraA;
            public int ExtraB;
            public int NextPartIndex;
        }


        private struct RawChunk {
            public char[] Text;
            public long CreationTime;
            public byte FlagA;
            public byte FlagB;
            public byte FlagC;
            public long Reserved;
            public byte[] Payload;
        }

        /// <summary>
        /// MixType 1 is volume and 2 is pan. PositionSamples is already on the timeline, and Value
        /// uses 1 as unity for volume and 0 to 2 with 1 as centre for pan.
        /// </summary>
        private struct AutomationPoint {
            public int TrackNr;
            public int MixType;
            public long PositionSamples;
            public double Value;
        }

        private struct SourceFileInfo {
            public long Size;
            public string Title;
            public string Comment;
            public string FullPath;
        }
    }
}
