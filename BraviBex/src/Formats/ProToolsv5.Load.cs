using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Net;
using BraviBex.FormatAAF;
using BraviBex.Misc;
using BraviBex.Model;
using BraviBex.Utils;
using BraviBex.FormatAAF.Sdk.AAFTypes;
using BraviBex.FormatAAF.AAFObjectModel;
using BraviBex.FormatAAF.Sdk.AAFIface;

namespace BraviBex.Formats
{
    public partial class ProToolsv5 : Project
    {

        /// <summary>
        /// Parses a session file in stages. It reads the header for byte order and version, then
        /// the block directory, then dispatches each block to a reader by its type code. Last, it
        /// turns the collected automation entries into clips on tracks. It returns false and writes
        /// to the log on any exception, so a truncated or malformed file never throws to the
        /// caller.
        /// </summary>
        public override bool Load(string aFileName, string aSequence)
        {
            bool bigEngian = false;
            List<ChunkEntry> aoDataList = new List<ChunkEntry>();
            // PointRef is set back to 1 on every call. Each Load therefore starts from the same
            // reference point, whatever an earlier load left behind.
            PointRef = 1;
            int j = 0;

            try
            {
                Fire_WriteLog(this, AOUI.PTProject + aFileName, false);
                FileName = aFileName;
                // Everything below reads from this decoded in-memory copy, not from the file on
                // disk. Absolute positions such as 20 and VarL0 are offsets into this stream.
                MemoryStream ReadMemoryStream = DecodeProjectFile(aFileName);

                Fire_ProjectProgress(this, 5);

                BinaryReader RddBr = new BinaryReader(ReadMemoryStream);
                int endSepPos = aFileName.LastIndexOf(Path.DirectorySeparatorChar);
                if (endSepPos > -1)
                    Title = aFileName.Substring(endSepPos + 1);
                // Title is cut at the last session extension. If the name has no such extension,
                // LastIndexOf returns -1 and Substring throws. The outer catch then turns that
                // into a failed load.
                Title = Title.Substring(0, Title.LastIndexOf(AOUI.PTSessionExt));

                // The header fields start at byte 20. The first value read there decides the byte
                // order for every later multi-byte value.
                RddBr.BaseStream.Position = 20;
                byte uk1 = RddBr.ReadByte();
                int VarL7b2 = RddBr.ReadInt16();
                // A 16-bit value of 256 read little-endian means the bytes on disk were 00 01. The
                // file is then taken as big-endian, and every later integer that matters is
                // swapped with NetworkToHostOrder.
                if (VarL7b2 == 256) bigEngian = true;
                else bigEngian = false;
                int uk2 = RddBr.ReadInt32();
                // VarL0 is the absolute offset of the block directory. The reader jumps to it once
                // the header strings have been read.
                int VarL0 = RddBr.ReadInt32();
                // Only values whose sizes or offsets are used get swapped. Fields that are read
                // and thrown away are left in file order, because they only advance the position.
                if (bigEngian) VarL0 = IPAddress.NetworkToHostOrder(VarL0);
                uk1 = RddBr.ReadByte();
                RddBr.ReadInt16();
                RddBr.ReadInt32();
                RddBr.ReadInt16();
                RddBr.ReadByte();
                // Each string in the header has an Int32 length prefix in file byte order,
                // followed by that many bytes. Each prefix must be swapped before ReadBytes, or a
                // big-endian file would make the reader skip a wrong and usually huge count.
                int VarD1 = RddBr.ReadInt32();
                if (bigEngian) VarD1 = IPAddress.NetworkToHostOrder(VarD1);
                RddBr.ReadBytes(VarD1);					// Product name
                // This count of 32-bit values has to be consumed, even though the values are
                // unused, so that the version string after it is read from the right place. A zero
                // or negative count skips nothing.
                long noVAB = RddBr.ReadInt32();
                if (bigEngian) noVAB = IPAddress.NetworkToHostOrder((Int32)noVAB);
                if (noVAB > 0)
                {
                    for (int x = 0; x < noVAB; x++)
                    {
                        RddBr.ReadInt32();
                    }
                }
                VarD1 = RddBr.ReadInt32();						// Version length
                if (bigEngian) VarD1 = IPAddress.NetworkToHostOrder(VarD1);
                // The version text is decoded as UTF-8. It is kept in Version only until the
                // version byte below replaces it with a fixed label.
                Version = Encoding.UTF8.GetString(RddBr.ReadBytes(VarD1));		// Version
                RddBr.ReadByte();
                Fire_WriteLog(this, AOUI.PTVersion + Version, false);
                VarD1 = RddBr.ReadInt32();
                if (bigEngian) VarD1 = IPAddress.NetworkToHostOrder(VarD1);
                RddBr.ReadBytes(VarD1);

                RddBr.ReadByte();
                VarD1 = RddBr.ReadInt32();
                if (bigEngian) VarD1 = IPAddress.NetworkToHostOrder(VarD1);
                RddBr.ReadBytes(VarD1);
                // This byte selects the format family. Values above 1 mean the 9 or 10 layout,
                // told apart by the prefix of the version string read above. Values of 0 or 1 fall
                // back to the 6 layout.
                byte VarXXX = RddBr.ReadByte();

                if (VarXXX > 1)
                {
                    if (Version.StartsWith(AOUI.PTVer9))
                    {
                        Version = AOUI.PTV9;
                        Format = AOUI.PTF9;
                        FormatID = AOUI.PTF9V1;
                    }
                    else
                    {
                        Version = AOUI.PTV10;
                        Format = AOUI.PTF10;
                        FormatID = AOUI.PTF10V1;
                    }
                }
                else // Version 6.x and above?
                {
                    Version = AOUI.PTV6;
                    Format = AOUI.PTF60;
                    FormatID = AOUI.PTF601;
                }

                RddBr.ReadByte();
                VarD1 = RddBr.ReadInt32();
                if (bigEngian) VarD1 = IPAddress.NetworkToHostOrder(VarD1);
                RddBr.ReadBytes(VarD1);

                Fire_ProjectProgress(this, 10);
                // The header is done, so the reader jumps to the block directory. Everything from
                // here on is read relative to VarL0, not to the current position.
                RddBr.BaseStream.Position = VarL0;
                byte VarO2 = RddBr.ReadByte();
                int VarO3 = RddBr.ReadInt16();
                int Var01 = RddBr.ReadInt32();
                int Var02 = RddBr.ReadInt16();
                // str is the number of directory groups. Each group holds two lists: entries of 11
                // bytes each, carrying the block type code, and then named entries.
                int str = RddBr.ReadInt32();
                if (bigEngian) str = IPAddress.NetworkToHostOrder(str);
                // Var01 is cleared before the groups are walked. A named entry with no offset
                // values then records position 0, not a leftover field value.
                Var01 = 0x00;
                short VarC1 = 0;
                for (int x = 0; x < str; x++)
                {
                    int OB1 = RddBr.ReadInt32();
                    if (bigEngian) OB1 = IPAddress.NetworkToHostOrder(OB1);
                    for (j = 0; j < OB1; j++)
                    {
                        // VarC1 keeps the type code of the last 11-byte entry in the group. That
                        // value is used as the block type for the named entry saved below. If a
                        // group has no such entries, the code carried over from the previous group
                        // is used.
                        VarC1 = RddBr.ReadInt16();
                        if (bigEngian) VarC1 = IPAddress.NetworkToHostOrder(VarC1);
                        int VarC2 = RddBr.ReadInt32();
                        byte VarC3 = RddBr.ReadByte();
                        int VarC4 = RddBr.ReadInt32();
                    }
                    OB1 = RddBr.ReadInt32();
                    if (bigEngian) OB1 = IPAddress.NetworkToHostOrder(OB1);
                    for (j = 0; j < OB1; j++)
                    {
                        RddBr.ReadByte();
                        int VarC2 = RddBr.ReadInt16();
                        if (bigEngian) VarC2 = IPAddress.NetworkToHostOrder((Int16)VarC2);
                        int VarC3 = RddBr.ReadInt16();
                        if (bigEngian) VarC3 = IPAddress.NetworkToHostOrder((Int16)VarC3);

                        // Only the first of the VarC3 offsets is kept as the block start. The rest
                        // are read just to move the stream past them.
                        for (int y = 0; y < VarC3; y++)
                        {
                            int VarC4 = RddBr.ReadInt32();
                            if (bigEngian) VarC4 = IPAddress.NetworkToHostOrder(VarC4);
                            if (y == 0)
                            {
                                Var01 = VarC4;
                            }
                        }

                        byte VarC5 = RddBr.ReadByte();
                        RddBr.ReadInt16();
                        string Varname = "";
                        // Format 7.0 entries carry no name field. For that format Varname stays
                        // empty, and such blocks can never match the name check used below.
                        if (!FormatID.Equals(AOUI.PTF70))
                        {
                            int w = RddBr.ReadInt32();
                            if (bigEngian) w = IPAddress.NetworkToHostOrder(w);
                            byte[] wname = RddBr.ReadBytes(w);

                            Varname = Encoding.UTF8.GetString(wname);
                        }
                        RddBr.ReadByte();
                        RddBr.ReadByte();
                        RddBr.ReadByte();
                        // Only the first named entry of each group becomes a ChunkEntry. Level is
                        // the position in the list, so entries stay numbered 0, 1, 2 in the order
                        // they were found.
                        if (j == 0)
                        {
                            ChunkEntry odl = new ChunkEntry();
                            odl.Level = aoDataList.Count;
                            odl.StartPosition = Var01;
                            odl.Name = Varname;
                            odl.TrackType = VarC1;
                            aoDataList.Add(odl);
                        }
                    }
                }
                Fire_ProjectProgress(this, 15);

                int Count = 0;
                bool OnlyOneHeader = false;

                // Blocks are handled in directory order, and some readers fill lists that later
                // readers and the clip builder use. Count rises by 5 for every entry, skipped ones
                // included. Progress can therefore pass 100 when there are more than about 17
                // entries.
                foreach (ChunkEntry block in aoDataList)
                {
                    Count += 5;
                    // Type 0x0003 blocks, and blocks named like the selection constant, are
                    // skipped without being read.
                    if (block.TrackType == 0x0003)
                    {
                        continue;
                    }
                    else if (block.Name.Equals(AOUI.PTSel))
                    {
                        continue;
                    }
                    else if (block.TrackType == 0x204D)
                    {
                        ReadFrameRate(RddBr, block.StartPosition, bigEngian);
                        Fire_ProjectProgress(this, Count);
                    }
                    else if (block.TrackType == 0x1028)
                    {
                        ReadAudioHeader(RddBr, block.StartPosition, bigEngian);
                        Fire_ProjectProgress(this, Count);
                    }
                    else if (block.TrackType == 0x1004)
                    {
                        ReadFileTable(RddBr, block.StartPosition, bigEngian);
                        Fire_ProjectProgress(this, Count);
                    }
                    else if (block.TrackType == 0x100B)
                    {
                        ReadMemoryLocations(RddBr, block.StartPosition, bigEngian);
                        Fire_ProjectProgress(this, Count);
                    }
                    else if (block.TrackType == 0x100D)
                    {
                        ReadRegions(RddBr, block.StartPosition, bigEngian);
                        Fire_ProjectProgress(this, Count);
                    }
                    else if (block.TrackType == 0x1054)
                    {
                        // Only the first 0x1054 block is read. Later blocks of the same type are
                        // ignored, so the track regions are filled once.
                        if (!OnlyOneHeader)
                        {
                            ReadTrackRegions(RddBr, block.StartPosition, bigEngian);
                            Fire_ProjectProgress(this, Count);
                            OnlyOneHeader = true;
                        }
                    }
                    else if (block.TrackType == 0x2009)
                    {
                        ReadTrackAutomation(RddBr, block.StartPosition, bigEngian);
                        Fire_ProjectProgress(this, Count);
                    }
                    else if (block.TrackType == 0x2030)
                    {
                        ReadMarkers(RddBr, block.StartPosition, bigEngian);
                        Fire_ProjectProgress(this, Count);
                    }
                    else if (block.TrackType == 0x2032)
                    {
                        // Some block types are read without a progress update. This block is
                        // passed over by its own reader.
                        SkipUnknownBlock(RddBr, block.StartPosition, bigEngian);
                    }
                    else if (block.TrackType == 0x1006)
                    {
                        ReadFileEntries(RddBr, block.StartPosition, bigEngian);
                    }
                    else if (block.TrackType == 0x100C)
                    {
                        ReadRegions2(RddBr, block.StartPosition, bigEngian);
                    }
                    else if (block.TrackType == 0x1055)
                    {
                        ReadTracks(RddBr, block.StartPosition, bigEngian);
                    }
                }

                Fire_WriteLog(this, AOUI.PTProCount, false);
                int VcX1 = 0;

                // Tracks are renumbered 1..n in the order of TrackOrder. A track whose TmpNr is
                // still 0 got no marking while the blocks were read, so it is muted. TmpNr is then
                // cleared for later use.
                for (int v = 0; v < TrackOrder.Count; v++)
                {
                    Track track1 = TrackOrder[v];
                    VcX1++;

                    track1.Nr = VcX1;
                    track1.Checked = true;
                    if (track1.TmpNr == 0) track1.Mute = true;
                    track1.TmpNr = 0;

                    // Only type 0 (audio) and type 1 (video) are added to the project. Other track
                    // types are numbered but never added.
                    if (track1.TrackType == 0)
                        AddAudioTrack(track1);
                    else if (track1.TrackType == 1)
                        AddVideoTrack(track1);
                }


                // The automation list is walked in order. Entries of kind 0 become clips. Entries
                // of kind 1 are fade records that belong to the clip next to them: the entry just
                // before a clip gives its fade-in, and the entry just after gives its fade-out.
                // Reordering this list would attach fades to the wrong clips.
                for (int v = 0; v < automations.Count; v++)
                {
                    AudioClipSettings ATN1 = automations[v];
                    if (ATN1.ClipKind == 0)
                    {
                        // The track is looked up by its new number first, then by its original
                        // number, because ClipIndex may hold either one. If both lookups fail, no
                        // clip is made.
                        Track track1 = FindTrackByNr(ATN1.ClipIndex);
                        if (track1 == null)
                        {
                            track1 = FindTrackByNrOrig(ATN1.ClipIndex);
                        }
                        if (track1 != null)
                        {
                            Clip editClip1 = new Clip();
                            editClip1.Nr = ClipCount + 1;
                            editClip1.TrackNr = track1.Nr;
                            editClip1.TrackNrOld = track1.NrOld;
                            editClip1.TrackRight = track1.Nr;
                            editClip1.TrackLeft = track1.Nr;
                            editClip1.TrackName = track1.Name;

                            // The audio file is found by its original id first, then by its
                            // expected path in the session files folder. A new AudioFile is made
                            // only if neither finds one, so clips share one entry for the same
                            // source.
                            AudioFile af1 = FindAudioFileByIdOldInList(ATN1.AudioFileId);
                            if (af1 == null)
                            {
                                af1 = FindAudioFileByPathInList(Folder + Path.DirectorySeparatorChar + AOUI.PTFiles + Path.DirectorySeparatorChar + ATN1.ClipName);
                            }
                            if (af1 == null)
                            {
                                af1 = new AudioFile();
                                string file = "";
                                // The file table is used only when the id is a valid index into
                                // clips2. Otherwise the path is built from the session folder and
                                // the clip name.
                                if (ATN1.AudioFileId >= 0 && clips2.Count > 0 && ATN1.AudioFileId < clips2.Count)
                                {
                                    file = clips2[ATN1.AudioFileId].TrackPath + clips2[ATN1.AudioFileId].TrackName;
                                }
                                else
                                {
                                    file = Folder + Path.DirectorySeparatorChar + ATN1.ClipName;
                                }
                                if (file != string.Empty)
                                {
                                    string x = AOUI.PTFiles + Path.DirectorySeparatorChar;
                                    int endPos = file.IndexOf(x);
                                    // When the stored path contains the files folder, everything
                                    // before it is replaced by the current session folder. The
                                    // stored path then points into the folder the session was
                                    // loaded from. Because Remove starts at endPos - 1, the
                                    // character just before the folder name is kept to serve as
                                    // the separator after Folder.
                                    if (endPos > 0)
                                    {
                                        file = file.Remove(0, endPos - 1);
                                        file = file.Insert(0, Folder);
                                    }
                                }
                                // Nr and FileId are both 1-based and follow the list order.
                                // FileIdOld keeps the id from the session, so later clips can find
                                // this file again through FindAudioFileByIdOldInList.
                                af1.Nr = AudioFileList.Count + 1;
                                af1.FileId = AudioFileList.Count + 1;
                                af1.FileIdOld = ATN1.AudioFileId;
                                af1.FileRealName = AOUI.No;
                                if (ATN1.AudioFileId >= 0 && clips2.Count > 0 && ATN1.AudioFileId < clips2.Count)
                                {
                                    af1.GetHeader(file);
                                    af1.FilePathOriginal = clips2[ATN1.AudioFileId].TrackPath;
                                    // A StatusId of -1 is taken to mean the header read gave
                                    // nothing useful. The values then come from the session's file
                                    // table, and the project sample rate is used when the table
                                    // holds none.
                                    if (af1.StatusId == -1)
                                    {
                                        af1.SampleRate = clips2[ATN1.AudioFileId].DataOffset;
                                        if (af1.SampleRate < 1) af1.SampleRate = SampleRate;
                                        af1.BitRate = clips2[ATN1.AudioFileId].BitDepth;
                                        af1.Channels = clips2[ATN1.AudioFileId].ChannelCount;
                                        af1.DataSize = clips2[ATN1.AudioFileId].Pan;
                                        af1.FileName = clips2[ATN1.AudioFileId].TrackName;
                                        af1.FilePath = clips2[ATN1.AudioFileId].TrackPath;
                                    }
                                    // The file type is taken from the table's flags only when the
                                    // header left it unset. Flag 2 becomes type 8, 3 becomes 1,
                                    // and 4 becomes 4; any other flag leaves it unset.
                                    if (af1.TypeId < 0)
                                    {
                                        if (clips2[ATN1.AudioFileId].TrackFlags == 2)
                                        {
                                            af1.TypeId = 8;
                                        }
                                        else if (clips2[ATN1.AudioFileId].TrackFlags == 3)
                                        {
                                            af1.TypeId = 1;
                                        }
                                        else if (clips2[ATN1.AudioFileId].TrackFlags == 4)
                                        {
                                            af1.TypeId = 4;
                                        }
                                    }
                                }
                                else
                                {
                                    af1.GetHeader(file);
                                    af1.FilePathOriginal = file;
                                }
                                // These flags record each bit depth found among the files. A
                                // project can set several of them at once.
                                if (af1.BitRate == 8) Bit8 = true;
                                else if (af1.BitRate == 16) Bit16 = true;
                                else if (af1.BitRate == 24) Bit24 = true;
                                else if (af1.BitRate == 32) Bit32 = true;
                                if (af1.DataSize > 0) ProjectSize += af1.DataSize;
                                AudioFileList.Add(af1);
                            }
                            editClip1.File = af1;
                            if (af1.Channels == 2)
                            {
                                editClip1.FileChannel = 'S';
                                editClip1.TrackChannel = 2;
                            }
                            else if (af1.Channels == 1)
                            {
                                editClip1.FileChannel = 'M';
                                editClip1.TrackChannel = 1;
                            }
                            else
                            {
                                editClip1.FileChannel = '?';
                                editClip1.TrackChannel = -1;
                            }
                            editClip1.Name = ATN1.ClipName;
                            editClip1.TempNr = 0;
                            // Clips with the same name get sequence numbers. The first existing
                            // clip with that name is given 1 and the new one 2. After that, the
                            // new clip takes the largest TempNr it finds. For example, if two
                            // earlier clips already hold 1 and 2, the new clip ends with 2,
                            // because there is no increment here.
                            List<Clip> hits = FindClipsWithName(editClip1.Name);
                            if (hits != null && hits.Count > 0)
                            {
                                foreach (Clip clip in hits)
                                {
                                    if (clip.TempNr == 0)
                                    {
                                        clip.TempNr = 1;
                                        editClip1.TempNr = 2;
                                    }
                                    else
                                    {
                                        if (clip.TempNr <= editClip1.TempNr) continue;
                                        editClip1.TempNr = clip.TempNr;
                                    }
                                }
                            }

                            editClip1.Mute = ATN1.IsMuted;
                            editClip1.Locked = ATN1.IsLocked;

                            // Clip gain is fixed at unity: a factor of 1 and 0 dB on both sides.
                            editClip1.LevelFcL = 1;
                            editClip1.LevelFcR = 1;
                            editClip1.LeveldbL = 0;
                            editClip1.LeveldbR = 0;
                            if (editClip1.LeveldbL > MaxClipGain) MaxClipGain = editClip1.LeveldbL;

                            editClip1.OverlapInMillis = 0;
                            editClip1.OverlapOutMillis = 0;

                            // Both branches use the same source field, so TimeBase does not change
                            // the result here. The automation fields are reused as raw sample
                            // positions: Gain is the edit start, FadeIn the edit end, StretchRatio
                            // the source start, and Pan the source end.
                            if (track1.TimeBase == 2)
                            {
                                editClip1.EditInSamples = (long)ATN1.Gain;
                            }
                            else
                            {
                                editClip1.EditInSamples = (long)ATN1.Gain;
                            }
                            editClip1.EditInTime = AudioCalculations.GetTimeMsecFromSamples(editClip1.EditInSamples, SampleRate);
                            // The milliseconds are worked out in the operand types. If they are
                            // integers, the division truncates before the multiply. For example,
                            // 22050 samples at 44100 gives 0 ms, not 500.
                            editClip1.EditInMillis = editClip1.EditInSamples / SampleRate * 1000;
                            editClip1.EditInFrames = AOUI.PT0;

                            // EditInFirstSamples starts at the first clip's edit-in, and after
                            // that keeps the smallest edit-in seen.
                            if (ClipCount == 0) EditInFirstSamples = editClip1.EditInSamples;
                            else if (EditInFirstSamples > editClip1.EditInSamples) EditInFirstSamples = editClip1.EditInSamples;
                            if (editClip1.EditInMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                            if (track1.TimeBase == 2)
                            {
                                editClip1.EditOutSamples = (long)ATN1.FadeIn;
                            }
                            else
                            {
                                editClip1.EditOutSamples = (long)ATN1.FadeIn;
                            }
                            editClip1.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(editClip1.EditOutSamples, SampleRate);
                            editClip1.EditOutMillis = editClip1.EditOutSamples / SampleRate * 1000;
                            editClip1.EditOutFrames = AOUI.PT0;
                            if (editClip1.EditOutSamples > EditOutLastSamples) EditOutLastSamples = editClip1.EditOutSamples;
                            // This test uses EditInMillis, not EditOutMillis. For this clip the
                            // edit-in is counted twice.
                            if (editClip1.EditInMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                            if (track1.TimeBase == 2)
                            {
                                editClip1.SourceInSamples = (long)ATN1.StretchRatio;
                            }
                            else
                            {
                                editClip1.SourceInSamples = (long)ATN1.StretchRatio;
                            }
                            editClip1.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(editClip1.SourceInSamples, SampleRate);
                            // The source-side milliseconds are divided by the clip's
                            // FileSampleRate, not the project rate. On this path there is no check
                            // for zero, unlike the fade paths below.
                            editClip1.SourceInMillis = editClip1.SourceInSamples / editClip1.FileSampleRate * 1000;
                            editClip1.SourceInFrames = AOUI.PT0;
                            editClip1.SourceInOMillis = editClip1.SourceInMillis;
                            if (editClip1.SourceInMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                            if (track1.TimeBase == 2)
                            {
                                editClip1.SourceOutSamples = (long)ATN1.Pan;
                            }
                            else
                            {
                                editClip1.SourceOutSamples = (long)ATN1.Pan;
                            }
                            editClip1.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(editClip1.SourceOutSamples, SampleRate);
                            editClip1.SourceOutMillis = editClip1.SourceOutSamples / editClip1.FileSampleRate * 1000;
                            editClip1.SourceOutFrames = AOUI.PT0;
                            if (editClip1.SourceOutMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                            // The duration is edit-out minus edit-in. If the edit-in moves in the
                            // fade-in code below, the duration is computed again.
                            editClip1.DurationSamples = editClip1.EditOutSamples - editClip1.EditInSamples;
                            editClip1.DurationTime = AudioCalculations.GetTimeMsecFromSamples(editClip1.DurationSamples, SampleRate);
                            editClip1.DurationMillis = editClip1.DurationSamples / SampleRate * 1000;
                            editClip1.DurationFrames = AOUI.PT0;

                            // The entry before this clip gives its fade-in, but only if that entry
                            // is kind 1. Its SourceLength is used as an index into clips, and
                            // Width selects the fade style: 3 is a plain fade-in, 1 is a
                            // crossfade.
                            if (v > 0)
                            {
                                if (automations[v - 1].ClipKind == 1) // Get FadeIn
                                {
                                    if (clips[automations[v - 1].SourceLength].Width == 3)
                                    {
                                        Fade fd = new Fade();
                                        // A plain fade-in is used only when the fade record starts
                                        // where the clip starts. Otherwise the Fade stays empty
                                        // but is still assigned.
                                        if (automations[v].Gain == automations[v - 1].Gain)
                                        {
                                            if (track1.TimeBase == 2)
                                                fd.Samples = (long)clips[automations[v - 1].SourceLength].Rotation;
                                            else
                                                fd.Samples = (long)clips[automations[v - 1].SourceLength].Rotation;

                                            if (fd.Samples > 0)
                                            {
                                                fd.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fd.Samples, SampleRate);
                                                fd.Millis = fd.Samples / SampleRate * 1000;
                                                fd.TimeInFrames = AOUI.PT0;
                                                fd.MixGaindb = 0;
                                                fd.Alpha = 0;
                                                fd.Power = 1;
                                                fd.CutMillis = 0;
                                                fd.Id = clips[automations[v - 1].SourceLength].Height;
                                            }
                                        }
                                        editClip1.FadeIn = fd;
                                    }
                                    else if (clips[automations[v - 1].SourceLength].Width == 1)
                                    {
                                        double x1 = 0;
                                        double x2 = 0;
                                        double x3 = 0;
                                        double xcf = 0;

                                        Fade fd = new Fade();
                                        // In the crossfade case, the fade record's end minus its
                                        // Pitch must equal this clip's start. The fade length is
                                        // then Rotation, adjusted by the FadeInValue and CropRight
                                        // fractions. For example, Rotation 1000, FadeInValue 0.25
                                        // and CropRight 0.1 give x2 = -250, x3 = 100 and Samples =
                                        // 650.
                                        if (automations[v].Gain == automations[v - 1].FadeIn - automations[v - 1].Pitch)
                                        {
                                            x1 = clips[automations[v - 1].SourceLength].Rotation;
                                            if (clips[automations[v - 1].SourceLength].FadeInValue != 0)
                                            {
                                                x2 = System.Math.Round(x1 * clips[automations[v - 1].SourceLength].FadeInValue);
                                                x2 *= -1;
                                            }
                                            else x2 = 0;
                                            if (clips[automations[v - 1].SourceLength].CropRight != 0)
                                                x3 = System.Math.Round(x1 * clips[automations[v - 1].SourceLength].CropRight);
                                            else x3 = 0;
                                        }
                                        fd.Samples = (long)(x1 + x2 - x3);

                                        // xcf is how far the clip's start is pulled earlier so
                                        // that it takes in its part of the crossfade. The edit-in
                                        // and source-in both move back by it, and the duration is
                                        // computed again.
                                        xcf = (clips[automations[v - 1].SourceLength].Rotation - automations[v - 1].Pitch) + x2;
                                        if (fd.Samples > 0)
                                        {
                                            fd.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fd.Samples, SampleRate);
                                            fd.Millis = fd.Samples / SampleRate * 1000;
                                            fd.TimeInFrames = AOUI.PT0;
                                            fd.MixGaindb = 0;
                                            fd.Alpha = 0;
                                            fd.Power = 1;
                                            fd.CutMillis = 0;
                                            fd.Id = clips[automations[v - 1].SourceLength].Height;

                                            editClip1.EditInSamples = (long)(editClip1.EditInSamples - xcf);
                                            editClip1.EditInTime = AudioCalculations.GetTimeMsecFromSamples(editClip1.EditInSamples, SampleRate);
                                            editClip1.EditInMillis = editClip1.EditInSamples / SampleRate * 1000;
                                            editClip1.EditInFrames = AOUI.PT0;
                                            if (editClip1.EditInSamples < EditInFirstSamples)
                                                EditInFirstSamples = editClip1.EditInSamples;
                                            if (editClip1.EditInMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                                            editClip1.SourceInSamples = (long)(editClip1.SourceInSamples - xcf);
                                            editClip1.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(editClip1.SourceInSamples, SampleRate);
                                            // On the fade paths, a FileSampleRate of zero or less
                                            // falls back to the project sample rate, so the
                                            // division cannot hit zero.
                                            if (editClip1.FileSampleRate > 0)
                                                editClip1.SourceInMillis = editClip1.SourceInSamples / editClip1.FileSampleRate * 1000;
                                            else
                                                editClip1.SourceInMillis = editClip1.SourceInSamples / SampleRate * 1000;

                                            editClip1.SourceInFrames = AOUI.PT0;
                                            editClip1.SourceInOMillis = editClip1.SourceInMillis;
                                            if (editClip1.SourceInMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                                            editClip1.DurationSamples = editClip1.EditOutSamples - editClip1.EditInSamples;
                                            editClip1.DurationTime = AudioCalculations.GetTimeMsecFromSamples(editClip1.DurationSamples, SampleRate);
                                            editClip1.DurationMillis = editClip1.DurationSamples / SampleRate * 1000;
                                            editClip1.DurationFrames = AOUI.PT0;
                                        }
                                        editClip1.FadeIn = fd;
                                    }
                                }
                            }

                            // The entry after this clip gives its fade-out, but only if that entry
                            // is kind 1. Width 2 is a plain fade-out, 1 is a crossfade, and the
                            // fade Id comes from Layer rather than Height.
                            if (v < automations.Count - 1)
                            {
                                if (automations[v + 1].ClipKind == 1) // Get FadeOut
                                {
                                    if (clips[automations[v + 1].SourceLength].Width == 2)
                                    {
                                        Fade fd = new Fade();
                                        if (automations[v].FadeIn == automations[v + 1].FadeIn)
                                        {
                                            if (track1.TimeBase == 2)
                                                fd.Samples = (long)clips[automations[v + 1].SourceLength].Rotation;
                                            else
                                                fd.Samples = (long)clips[automations[v + 1].SourceLength].Rotation;

                                            if (fd.Samples > 0)
                                            {
                                                fd.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fd.Samples, SampleRate);
                                                fd.Millis = fd.Samples / SampleRate * 1000;
                                                fd.TimeInFrames = AOUI.PT0;
                                                fd.MixGaindb = 0;
                                                fd.Alpha = 0;
                                                fd.Power = 1;
                                                fd.CutMillis = 0;
                                                fd.Id = clips[automations[v + 1].SourceLength].Layer;
                                            }
                                        }
                                        editClip1.FadeOut = fd;
                                    }
                                    else if (clips[automations[v + 1].SourceLength].Width == 1)
                                    {
                                        double x1 = 0;
                                        double x2 = 0;
                                        double x3 = 0;
                                        double xcf = 0;

                                        Fade fd = new Fade();
                                        // In the crossfade-out case, the clip's end must equal the
                                        // next record's end minus its Pitch. The length is
                                        // Rotation minus the AnchorX and AnchorY fractions. For
                                        // example, Rotation 1000, AnchorX 0.2 and AnchorY 0.1 give
                                        // 1000 - 200 - 100 = 700.
                                        if (automations[v].FadeIn == automations[v + 1].FadeIn - automations[v + 1].Pitch)
                                        {
                                            x1 = clips[automations[v + 1].SourceLength].Rotation;
                                            if (clips[automations[v + 1].SourceLength].AnchorX != 0)
                                                x2 = System.Math.Round(x1 * clips[automations[v + 1].SourceLength].AnchorX);
                                            else
                                                x2 = 0;
                                            if (clips[automations[v + 1].SourceLength].AnchorY != 0)
                                                x3 = System.Math.Round(x1 * clips[automations[v + 1].SourceLength].AnchorY);
                                            else
                                                x3 = 0;
                                        }
                                        fd.Samples = (long)(x1 - x2 - x3);

                                        // The clip's end is pushed later by Pitch minus x3, so
                                        // that it covers its part of the crossfade. The edit-out
                                        // and source-out both move, and the duration is computed
                                        // again.
                                        xcf = automations[v + 1].Pitch - x3;
                                        if (fd.Samples > 0)
                                        {
                                            fd.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fd.Samples, SampleRate);
                                            fd.Millis = fd.Samples / SampleRate * 1000;
                                            fd.TimeInFrames = AOUI.PT0;
                                            fd.MixGaindb = 0;
                                            fd.Alpha = 0;
                                            // Power is 0 here, while every other fade sets it to
                                            // 1.
                                            fd.Power = 0;
                                            fd.CutMillis = 0;
                                            fd.Id = clips[automations[v + 1].SourceLength].Layer;

                                            editClip1.EditOutSamples = (long)(editClip1.EditOutSamples + xcf);
                                            editClip1.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(editClip1.EditOutSamples, SampleRate);
                                            editClip1.EditOutMillis = editClip1.EditOutSamples / SampleRate * 1000;
                                            editClip1.EditOutFrames = AOUI.PT0;
                                            if (editClip1.EditOutSamples > EditOutLastSamples)
                                                EditOutLastSamples = editClip1.EditOutSamples;
                                            if (editClip1.EditOutMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                                            editClip1.SourceOutSamples = (long)(editClip1.SourceOutSamples + xcf);
                                            editClip1.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(editClip1.SourceOutSamples, SampleRate);
                                            if (editClip1.FileSampleRate > 0)
                                                editClip1.SourceOutMillis = editClip1.SourceOutSamples / editClip1.FileSampleRate * 1000;
                                            else
                                                editClip1.SourceOutMillis = editClip1.SourceOutSamples / SampleRate * 1000;
                                            editClip1.SourceOutFrames = AOUI.PT0;
                                            if (editClip1.SourceInMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                                            editClip1.DurationSamples = editClip1.EditOutSamples - editClip1.EditInSamples;
                                            editClip1.DurationTime = AudioCalculations.GetTimeMsecFromSamples(editClip1.DurationSamples, SampleRate);
                                            editClip1.DurationMillis = editClip1.DurationSamples / SampleRate * 1000;
                                            editClip1.DurationFrames = AOUI.PT0;
                                        }
                                        editClip1.FadeOut = fd;
                                    }
                                }
                            }
                            track1.AddClip(editClip1);
                        }
                    }
                }
                // The project's first and last events are worked out only after every clip is on
                // its track. The readers are then closed. On the error paths they are left to the
                // garbage collector.
                CalculateFirstAndLastEvent();
                RddBr.Close();
                ReadMemoryStream.Close();
                Fire_WriteLog(this, AOUI.PTPro + ProjectLength + AOUI.PTSamples + EditInFirst + AOUI.PTSamples + EditOutLast, false);

                return true;
            }
            catch (FileNotFoundException exc)
            {
                Fire_WriteLog(this, AOUI.PTNotFound + aFileName, true);
                Fire_WriteLog(this, exc.Message, true);
                return false;
            }
            catch (Exception exc)
            {
                Fire_WriteLog(this, AOUI.PTLoading + aFileName, true);
                Fire_WriteLog(this, exc.Message, true);
                return false;
            }
        }
    }
}
