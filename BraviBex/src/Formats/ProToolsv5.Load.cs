/*
 * Loads a session file into the project model. The file is first decoded into memory, and its
 * header gives the byte order, the block directory offset and the format labels. The directory
 * then gives one start position and type code per group, and each block is passed by type code to
 * a reader, in directory order. After the readers run, tracks in TrackOrder are numbered and
 * added, and each clip record in trackRegions becomes a Clip with an audio file, edit and source
 * positions, and fades taken from the fade records next to it. This method reads TrackOrder,
 * trackRegions, clips and fileTable but does not fill them itself, so the block readers must run
 * before the clip pass.
 */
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
        /// turns the collected track regions into clips on tracks. It returns false and writes
        /// to the log on any exception, so a truncated or malformed file never throws to the
        /// caller.
        /// </summary>
        public override bool Load(string aFileName, string aSequence)
        {
            // bigEndian starts false and is set from the header mark. Every count, length and
            // offset read later is byte-swapped only when it is true, because BinaryReader always
            // reads little-endian.
            bool bigEndian = false;
            // blockDirectory gets at most one entry per directory group, in file order, and that
            // order is the order in which the blocks are processed below.
            List<ChunkEntry> blockDirectory = new List<ChunkEntry>();
            PointRef = 1;
            // j is declared outside the loops because both entry loops in each group reuse it. The
            // named-entry loop tests j == 0 to pick the first named entry of the group.
            int j = 0;

            try
            {
                Fire_WriteLog(this, ProToolsv5Texts.LogStartLoading + aFileName, false);
                FileName = aFileName;
                // Everything below reads from this decoded in-memory copy, not from the file on
                // disk. Absolute positions such as 20 and directoryOffset are offsets into this
                // stream.
                MemoryStream ReadMemoryStream = DecodeProjectFile(aFileName);

                // Progress is reported as 5, 10 and 15 through the decode, header and directory
                // stages, and then rises per directory entry.
                Fire_ProjectProgress(this, 5);

                BinaryReader reader = new BinaryReader(ReadMemoryStream);
                // The title is the file name after the last separator. If the path has no
                // separator, Title keeps whatever value it already had.
                int endSepPos = aFileName.LastIndexOf(Path.DirectorySeparatorChar);
                if (endSepPos > -1)
                    Title = aFileName.Substring(endSepPos + 1);
                // The session extension and anything after it are cut off. If the name lacks the
                // extension, LastIndexOf returns -1, Substring throws, and the general catch below
                // returns false.
                Title = Title.Substring(0, Title.LastIndexOf(ProToolsv5Texts.SessionExtension));

                // Header fields start at offset 20. The byte there is read only to move on.
                reader.BaseStream.Position = 20;
                byte uk1 = reader.ReadByte();
                // Read as little-endian, the bytes 00 01 give 256 and mark a big-endian file. Any
                // other value, such as 1 from bytes 01 00, leaves the file treated as
                // little-endian.
                int byteOrderMark = reader.ReadInt16();
                if (byteOrderMark == 256) bigEndian = true;
                else bigEndian = false;
                // uk2 is read only to advance the stream and is not used.
                int uk2 = reader.ReadInt32();
                // directoryOffset is the absolute offset of the block directory. The reader jumps
                // to it once the header strings have been read.
                int directoryOffset = reader.ReadInt32();
                // NetworkToHostOrder reverses the bytes on a little-endian host. For example, the
                // bytes 00 00 10 00 read as 0x00100000 and become 0x1000, which is 4096.
                if (bigEndian) directoryOffset = IPAddress.NetworkToHostOrder(directoryOffset);
                // These five reads skip 10 bytes (1 + 2 + 4 + 2 + 1) without checking them, so the
                // product name length that follows must start exactly after them.
                uk1 = reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();
                reader.ReadByte();
                // Each string here is a 4-byte length followed by that many bytes. A negative
                // length makes ReadBytes throw, which ends the load in the catch below.
                int stringLength = reader.ReadInt32();
                if (bigEndian) stringLength = IPAddress.NetworkToHostOrder(stringLength);
                reader.ReadBytes(stringLength);					// Product name
                // skipCount is read into a long, so it is cast back to Int32 for the 4-byte swap.
                // A zero or negative count skips nothing, and a count of 3 skips 12 bytes.
                long skipCount = reader.ReadInt32();
                if (bigEndian) skipCount = IPAddress.NetworkToHostOrder((Int32)skipCount);
                if (skipCount > 0)
                {
                    for (int x = 0; x < skipCount; x++)
                    {
                        reader.ReadInt32();
                    }
                }
                // Version first holds the raw UTF-8 version text from the file.
                stringLength = reader.ReadInt32();						// Version length
                if (bigEndian) stringLength = IPAddress.NetworkToHostOrder(stringLength);
                Version = Encoding.UTF8.GetString(reader.ReadBytes(stringLength));		// Version
                reader.ReadByte();
                // The log records the version string exactly as read, before the format check
                // below overwrites Version with a fixed label.
                Fire_WriteLog(this, ProToolsv5Texts.LogVersion + Version, false);
                // This string and the next one, each after a single skipped byte, are read only to
                // reach the formatFamily byte.
                stringLength = reader.ReadInt32();
                if (bigEndian) stringLength = IPAddress.NetworkToHostOrder(stringLength);
                reader.ReadBytes(stringLength);

                reader.ReadByte();
                stringLength = reader.ReadInt32();
                if (bigEndian) stringLength = IPAddress.NetworkToHostOrder(stringLength);
                reader.ReadBytes(stringLength);
                // formatFamily picks the label set. Values above 1 select the newer labels, told
                // apart by the version prefix, while 0 or 1 select the older labels.
                byte formatFamily = reader.ReadByte();

                if (formatFamily > 1)
                {
                    // With formatFamily above 1, a version text starting with Version9Prefix gets
                    // the Version9 labels, and any other text is given the Version10 labels.
                    if (Version.StartsWith(ProToolsv5Texts.Version9Prefix))
                    {
                        Version = ProToolsv5Texts.Version9;
                        Format = ProToolsv5Texts.Format9;
                        FormatID = ProToolsv5Texts.FormatId9;
                    }
                    else
                    {
                        Version = ProToolsv5Texts.Version10;
                        Format = ProToolsv5Texts.Format10;
                        FormatID = ProToolsv5Texts.FormatId10;
                    }
                }
                else // Version 6.x and above?
                {
                    // Version, Format and FormatID are all set in each branch. FormatID must be
                    // set before the directory is read, because the named-entry loop checks it to
                    // decide whether a name field follows.
                    Version = ProToolsv5Texts.Version5And6;
                    Format = ProToolsv5Texts.Format51;
                    FormatID = ProToolsv5Texts.FormatId51;
                }

                // One more skipped byte and length-prefixed string end the header part that is
                // read.
                reader.ReadByte();
                stringLength = reader.ReadInt32();
                if (bigEndian) stringLength = IPAddress.NetworkToHostOrder(stringLength);
                reader.ReadBytes(stringLength);

                Fire_ProjectProgress(this, 10);
                // The header is done, so the reader jumps to the block directory. Everything from
                // here on is read relative to directoryOffset, not to the current position.
                reader.BaseStream.Position = directoryOffset;
                // These first 9 bytes of the directory are read only to advance. The value read
                // into blockStart is discarded when it is cleared below.
                byte VarO2 = reader.ReadByte();
                int VarO3 = reader.ReadInt16();
                int blockStart = reader.ReadInt32();
                int Var02 = reader.ReadInt16();
                // groupCount is the number of directory groups. Each group holds two lists: entries
                // of 11 bytes each, carrying the block type code, and then named entries.
                int groupCount = reader.ReadInt32();
                if (bigEndian) groupCount = IPAddress.NetworkToHostOrder(groupCount);
                // blockStart is cleared before the groups are walked. A named entry with no offset
                // values then records position 0, not a leftover field value.
                blockStart = 0x00;
                // blockType starts at 0. A named entry seen before any 11-byte entry is therefore
                // stored with type 0, which matches no dispatch case below and is ignored.
                short blockType = 0;
                for (int x = 0; x < groupCount; x++)
                {
                    // A count of zero or less, such as one read with the wrong byte order, makes
                    // the loop run no times.
                    int entryCount = reader.ReadInt32();
                    if (bigEndian) entryCount = IPAddress.NetworkToHostOrder(entryCount);
                    for (j = 0; j < entryCount; j++)
                    {
                        // blockType keeps the type code of the last 11-byte entry in the group.
                        // That value is used as the block type for the named entry saved below. If
                        // a group has no such entries, the code carried over from the previous
                        // group is used.
                        blockType = reader.ReadInt16();
                        if (bigEndian) blockType = IPAddress.NetworkToHostOrder(blockType);
                        // Only the type code of each 11-byte entry is used. The other three fields
                        // (4, 1 and 4 bytes) are read and dropped.
                        int VarC2 = reader.ReadInt32();
                        byte VarC3 = reader.ReadByte();
                        int VarC4 = reader.ReadInt32();
                    }
                    entryCount = reader.ReadInt32();
                    if (bigEndian) entryCount = IPAddress.NetworkToHostOrder(entryCount);
                    for (j = 0; j < entryCount; j++)
                    {
                        // Each named entry starts with a skipped byte and a 2-byte field, then
                        // gives a 2-byte count of 4-byte offsets. For example, offsetCount 3 means
                        // 12 bytes of offsets follow.
                        reader.ReadByte();
                        int VarC2 = reader.ReadInt16();
                        if (bigEndian) VarC2 = IPAddress.NetworkToHostOrder((Int16)VarC2);
                        int offsetCount = reader.ReadInt16();
                        if (bigEndian) offsetCount = IPAddress.NetworkToHostOrder((Int16)offsetCount);

                        // Of the offsetCount offsets, only the first is kept as the block start.
                        // The rest are read just to move the stream past them.
                        for (int y = 0; y < offsetCount; y++)
                        {
                            int offset = reader.ReadInt32();
                            if (bigEndian) offset = IPAddress.NetworkToHostOrder(offset);
                            if (y == 0)
                            {
                                blockStart = offset;
                            }
                        }

                        // After the offsets come 3 skipped bytes, then the optional
                        // length-prefixed name, then 3 more skipped bytes. Each of these reads
                        // must match the layout, or every later entry is misread.
                        byte VarC5 = reader.ReadByte();
                        reader.ReadInt16();
                        string blockName = "";
                        // Format 7.0 entries carry no name field. For that format blockName stays
                        // empty, and such blocks can never match the name check used below.
                        if (!FormatID.Equals(ProToolsv5Texts.FormatId70))
                        {
                            int nameLength = reader.ReadInt32();
                            if (bigEndian) nameLength = IPAddress.NetworkToHostOrder(nameLength);
                            byte[] nameBytes = reader.ReadBytes(nameLength);

                            // The name is decoded as UTF-8 and is used only for the
                            // SkippedBlockName check in the dispatch loop.
                            blockName = Encoding.UTF8.GetString(nameBytes);
                        }
                        reader.ReadByte();
                        reader.ReadByte();
                        reader.ReadByte();
                        // Only the first named entry of each group becomes a directory entry, and
                        // later named entries are read just to keep the stream in step. A group
                        // with no named entries adds nothing.
                        if (j == 0)
                        {
                            ChunkEntry entry = new ChunkEntry();
                            // Level is the entry's index in blockDirectory: 0 for the first stored
                            // entry, 1 for the next, and so on.
                            entry.Level = blockDirectory.Count;
                            entry.StartPosition = blockStart;
                            entry.Name = blockName;
                            entry.BlockType = blockType;
                            blockDirectory.Add(entry);
                        }
                    }
                }
                Fire_ProjectProgress(this, 15);

                int progress = 0;
                // trackRegionsRead lets only the first block of type 0x1054 be read. Later blocks
                // of that type still raise the progress counter but are not read and report
                // nothing.
                bool trackRegionsRead = false;

                // Blocks are handled in directory order, and some readers fill lists that later
                // readers and the clip builder use. progress rises by 5 for every entry, skipped
                // ones included. Progress can therefore pass 100 when there are more than about 17
                // entries.
                foreach (ChunkEntry block in blockDirectory)
                {
                    progress += 5;
                    // Type 0x0003 entries and entries named SkippedBlockName are passed over. Any
                    // type code not listed below is ignored the same way, apart from the progress
                    // step.
                    if (block.BlockType == 0x0003)
                    {
                        continue;
                    }
                    else if (block.Name.Equals(ProToolsv5Texts.SkippedBlockName))
                    {
                        continue;
                    }
                    else if (block.BlockType == 0x204D)
                    {
                        // Each reader gets the shared reader, the block's absolute start position
                        // in the decoded stream, and the byte order flag found in the header.
                        ReadFrameRate(reader, block.StartPosition, bigEndian);
                        Fire_ProjectProgress(this, progress);
                    }
                    else if (block.BlockType == 0x1028)
                    {
                        ReadAudioHeader(reader, block.StartPosition, bigEndian);
                        Fire_ProjectProgress(this, progress);
                    }
                    else if (block.BlockType == 0x1004)
                    {
                        ReadFileTable(reader, block.StartPosition, bigEndian);
                        Fire_ProjectProgress(this, progress);
                    }
                    else if (block.BlockType == 0x100B)
                    {
                        ReadMemoryLocations(reader, block.StartPosition, bigEndian);
                        Fire_ProjectProgress(this, progress);
                    }
                    else if (block.BlockType == 0x100D)
                    {
                        ReadRegions(reader, block.StartPosition, bigEndian);
                        Fire_ProjectProgress(this, progress);
                    }
                    else if (block.BlockType == 0x1054)
                    {
                        if (!trackRegionsRead)
                        {
                            ReadTrackRegions(reader, block.StartPosition, bigEndian);
                            Fire_ProjectProgress(this, progress);
                            trackRegionsRead = true;
                        }
                    }
                    else if (block.BlockType == 0x2009)
                    {
                        ReadTrackAutomation(reader, block.StartPosition, bigEndian);
                        Fire_ProjectProgress(this, progress);
                    }
                    else if (block.BlockType == 0x2030)
                    {
                        ReadMarkers(reader, block.StartPosition, bigEndian);
                        Fire_ProjectProgress(this, progress);
                    }
                    else if (block.BlockType == 0x2032)
                    {
                        // The last four types are handled without a progress report. Their steps
                        // only show up in the next report from one of the reporting types.
                        SkipUnknownBlock(reader, block.StartPosition, bigEndian);
                    }
                    else if (block.BlockType == 0x1006)
                    {
                        ReadFileEntries(reader, block.StartPosition, bigEndian);
                    }
                    else if (block.BlockType == 0x100C)
                    {
                        ReadRegions2(reader, block.StartPosition, bigEndian);
                    }
                    else if (block.BlockType == 0x1055)
                    {
                        ReadTracks(reader, block.StartPosition, bigEndian);
                    }
                }

                Fire_WriteLog(this, ProToolsv5Texts.LogProcessingTracks, false);
                int trackNr = 0;

                // Tracks are numbered 1, 2, 3 and so on in TrackOrder order, replacing any number
                // they had. Clips below look up their track by this number first and then by the
                // original one.
                for (int v = 0; v < TrackOrder.Count; v++)
                {
                    Track track1 = TrackOrder[v];
                    trackNr++;

                    track1.Nr = trackNr;
                    track1.Checked = true;
                    // A track whose TmpNr is 0 is muted. TmpNr is then cleared for every track, so
                    // afterwards it no longer tells which tracks were muted.
                    if (track1.TmpNr == 0) track1.Mute = true;
                    track1.TmpNr = 0;

                    // Type 0 goes to AddAudioTrack and type 1 to AddVideoTrack. A track of any
                    // other type is still numbered and checked, but neither add method is called
                    // for it.
                    if (track1.TrackType == 0)
                        AddAudioTrack(track1);
                    else if (track1.TrackType == 1)
                        AddVideoTrack(track1);
                }


                // The trackRegions list is walked in order. Entries of kind 0 become clips. Entries
                // of kind 1 are fade records that belong to the clip next to them: the entry just
                // before a clip gives its fade-in, and the entry just after gives its fade-out.
                // Reordering this list would attach fades to the wrong clips.
                for (int v = 0; v < trackRegions.Count; v++)
                {
                    AudioClipSettings region = trackRegions[v];
                    // Entries whose ClipKind is not 0 make no clip themselves. Kind 1 entries are
                    // read only as neighbours when fades are built below.
                    if (region.ClipKind == 0)
                    {
                        // The track is looked up by its new number first, then by its original
                        // number, because TrackNr may hold either one. If both lookups fail, no
                        // clip is made.
                        Track track1 = FindTrackByNr(region.TrackNr);
                        if (track1 == null)
                        {
                            track1 = FindTrackByNrOrig(region.TrackNr);
                        }
                        if (track1 != null)
                        {
                            // The clip's Nr is ClipCount + 1, so the first clip gets 1. Its track,
                            // left track and right track all point at the same renumbered track.
                            Clip newClip = new Clip();
                            newClip.Nr = ClipCount + 1;
                            newClip.TrackNr = track1.Nr;
                            newClip.TrackNrOld = track1.NrOld;
                            newClip.TrackRight = track1.Nr;
                            newClip.TrackLeft = track1.Nr;
                            newClip.TrackName = track1.Name;

                            // The audio file is found in up to three steps: by the region's file
                            // id, then by a path under the session folder's audio folder, and only
                            // if both fail is a new AudioFile built and added.
                            AudioFile audioFile = FindAudioFileByIdOldInList(region.AudioFileId);
                            if (audioFile == null)
                            {
                                audioFile = FindAudioFileByPathInList(Folder + Path.DirectorySeparatorChar + ProToolsv5Texts.AudioFilesFolder + Path.DirectorySeparatorChar + region.ClipName);
                            }
                            if (audioFile == null)
                            {
                                audioFile = new AudioFile();
                                string file = "";
                                // The file table is used only when the id is a valid index into
                                // fileTable. Otherwise the path is built from the session folder
                                // and the clip name.
                                if (region.AudioFileId >= 0 && fileTable.Count > 0 && region.AudioFileId < fileTable.Count)
                                {
                                    file = fileTable[region.AudioFileId].FolderPath + fileTable[region.AudioFileId].FileName;
                                }
                                else
                                {
                                    file = Folder + Path.DirectorySeparatorChar + region.ClipName;
                                }
                                if (file != string.Empty)
                                {
                                    // If the built path contains the audio folder name plus a
                                    // separator at an index above 0, everything before the
                                    // character just ahead of that name is cut and Folder is put
                                    // in its place. For example, with the name at index 10, the
                                    // path is kept from index 9 onward.
                                    string x = ProToolsv5Texts.AudioFilesFolder + Path.DirectorySeparatorChar;
                                    int endPos = file.IndexOf(x);
                                    if (endPos > 0)
                                    {
                                        file = file.Remove(0, endPos - 1);
                                        file = file.Insert(0, Folder);
                                    }
                                }
                                // Nr and FileId are both the list count plus 1, so the first new
                                // file gets 1 and the second gets 2. FileIdOld keeps the region's
                                // id, which is the key the first lookup above is given.
                                audioFile.Nr = AudioFileList.Count + 1;
                                audioFile.FileId = AudioFileList.Count + 1;
                                audioFile.FileIdOld = region.AudioFileId;
                                audioFile.FileRealName = ProToolsv5Texts.NoRealName;
                                // With a valid table index, the header is read from the built path
                                // and the original path is the table's folder path. When StatusId
                                // is -1 after GetHeader, the table's fields are used instead, and
                                // a sample rate below 1 falls back to the project SampleRate.
                                if (region.AudioFileId >= 0 && fileTable.Count > 0 && region.AudioFileId < fileTable.Count)
                                {
                                    audioFile.GetHeader(file);
                                    audioFile.FilePathOriginal = fileTable[region.AudioFileId].FolderPath;
                                    if (audioFile.StatusId == -1)
                                    {
                                        audioFile.SampleRate = fileTable[region.AudioFileId].DataOffset;
                                        if (audioFile.SampleRate < 1) audioFile.SampleRate = SampleRate;
                                        audioFile.BitRate = fileTable[region.AudioFileId].BitDepth;
                                        audioFile.Channels = fileTable[region.AudioFileId].ChannelCount;
                                        audioFile.DataSize = fileTable[region.AudioFileId].Pan;
                                        audioFile.FileName = fileTable[region.AudioFileId].FileName;
                                        audioFile.FilePath = fileTable[region.AudioFileId].FolderPath;
                                    }
                                    // The file type is taken from the table's format code only
                                    // when the header left it unset. Code 2 becomes type 8, 3
                                    // becomes 1, and 4 becomes 4; any other code leaves it unset.
                                    if (audioFile.TypeId < 0)
                                    {
                                        if (fileTable[region.AudioFileId].FormatCode == 2)
                                        {
                                            audioFile.TypeId = 8;
                                        }
                                        else if (fileTable[region.AudioFileId].FormatCode == 3)
                                        {
                                            audioFile.TypeId = 1;
                                        }
                                        else if (fileTable[region.AudioFileId].FormatCode == 4)
                                        {
                                            audioFile.TypeId = 4;
                                        }
                                    }
                                }
                                else
                                {
                                    // Without a table entry, only the header of the built path is
                                    // read, and the original path is that full file path rather
                                    // than a folder.
                                    audioFile.GetHeader(file);
                                    audioFile.FilePathOriginal = file;
                                }
                                // Only bit depths of 8, 16, 24 and 32 set a project flag, and any
                                // other value sets none. The flags are only ever set, never
                                // cleared.
                                if (audioFile.BitRate == 8) Bit8 = true;
                                else if (audioFile.BitRate == 16) Bit16 = true;
                                else if (audioFile.BitRate == 24) Bit24 = true;
                                else if (audioFile.BitRate == 32) Bit32 = true;
                                // Only newly added files add to ProjectSize, and only when their
                                // size is positive. A file found by one of the lookups above adds
                                // nothing again.
                                if (audioFile.DataSize > 0) ProjectSize += audioFile.DataSize;
                                AudioFileList.Add(audioFile);
                            }
                            newClip.File = audioFile;
                            // Stereo files give channel 'S' and track channel 2, and mono files
                            // give 'M' and 1. Any other channel count, including 0 from an unread
                            // header, gives '?' and -1.
                            if (audioFile.Channels == 2)
                            {
                                newClip.FileChannel = 'S';
                                newClip.TrackChannel = 2;
                            }
                            else if (audioFile.Channels == 1)
                            {
                                newClip.FileChannel = 'M';
                                newClip.TrackChannel = 1;
                            }
                            else
                            {
                                newClip.FileChannel = '?';
                                newClip.TrackChannel = -1;
                            }
                            newClip.Name = region.ClipName;
                            newClip.TempNr = 0;
                            // Clips sharing a name get TempNr values as the hits are walked in
                            // order. A hit still at 0 becomes 1 and sets the new clip to 2.
                            // Otherwise the new clip takes any larger TempNr it meets, and a clip
                            // with a unique name keeps 0.
                            List<Clip> hits = FindClipsWithName(newClip.Name);
                            if (hits != null && hits.Count > 0)
                            {
                                foreach (Clip clip in hits)
                                {
                                    if (clip.TempNr == 0)
                                    {
                                        clip.TempNr = 1;
                                        newClip.TempNr = 2;
                                    }
                                    else
                                    {
                                        if (clip.TempNr <= newClip.TempNr) continue;
                                        newClip.TempNr = clip.TempNr;
                                    }
                                }
                            }

                            newClip.Mute = region.IsMuted;
                            newClip.Locked = region.IsLocked;

                            // Every clip gets factor 1 and 0 dB, so the MaxClipGain check can only
                            // raise MaxClipGain when it is below 0.
                            newClip.LevelFcL = 1;
                            newClip.LevelFcR = 1;
                            newClip.LeveldbL = 0;
                            newClip.LeveldbR = 0;
                            if (newClip.LeveldbL > MaxClipGain) MaxClipGain = newClip.LeveldbL;

                            newClip.OverlapInMillis = 0;
                            newClip.OverlapOutMillis = 0;

                            // Both branches use the same source field, so TimeBase does not change
                            // the result here. The region's edit and source fields hold raw sample
                            // positions.
                            if (track1.TimeBase == 2)
                            {
                                newClip.EditInSamples = (long)region.EditInSamples;
                            }
                            else
                            {
                                newClip.EditInSamples = (long)region.EditInSamples;
                            }
                            // Edit times use the project SampleRate. For example, at 48000 an
                            // edit-in of 96000 samples gives 96000 / 48000 * 1000 = 2000
                            // milliseconds.
                            newClip.EditInTime = AudioCalculations.GetTimeMsecFromSamples(newClip.EditInSamples, SampleRate);
                            newClip.EditInMillis = newClip.EditInSamples / SampleRate * 1000;
                            newClip.EditInFrames = ProToolsv5Texts.ZeroFrames;

                            // EditInFirstSamples tracks the smallest edit-in across clips. The
                            // first clip sets it outright because ClipCount is still 0 before any
                            // clip is added.
                            if (ClipCount == 0) EditInFirstSamples = newClip.EditInSamples;
                            else if (EditInFirstSamples > newClip.EditInSamples) EditInFirstSamples = newClip.EditInSamples;
                            // CrossingMidnight counts each time a position passes
                            // CrossingMidnightCheck, so one clip can raise it several times.
                            if (newClip.EditInMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                            if (track1.TimeBase == 2)
                            {
                                newClip.EditOutSamples = (long)region.EditOutSamples;
                            }
                            else
                            {
                                newClip.EditOutSamples = (long)region.EditOutSamples;
                            }
                            newClip.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(newClip.EditOutSamples, SampleRate);
                            newClip.EditOutMillis = newClip.EditOutSamples / SampleRate * 1000;
                            newClip.EditOutFrames = ProToolsv5Texts.ZeroFrames;
                            // EditOutLastSamples only grows, so it holds the largest edit-out seen
                            // so far.
                            if (newClip.EditOutSamples > EditOutLastSamples) EditOutLastSamples = newClip.EditOutSamples;
                            if (newClip.EditInMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                            if (track1.TimeBase == 2)
                            {
                                newClip.SourceInSamples = (long)region.SourceInSamples;
                            }
                            else
                            {
                                newClip.SourceInSamples = (long)region.SourceInSamples;
                            }
                            newClip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(newClip.SourceInSamples, SampleRate);
                            // Source milliseconds divide by the clip's FileSampleRate, while edit
                            // milliseconds divide by the project rate.
                            newClip.SourceInMillis = newClip.SourceInSamples / newClip.FileSampleRate * 1000;
                            newClip.SourceInFrames = ProToolsv5Texts.ZeroFrames;
                            // SourceInOMillis keeps a copy of the source-in milliseconds, and the
                            // crossfade-in branch below updates both together.
                            newClip.SourceInOMillis = newClip.SourceInMillis;
                            if (newClip.SourceInMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                            if (track1.TimeBase == 2)
                            {
                                newClip.SourceOutSamples = (long)region.SourceOutSamples;
                            }
                            else
                            {
                                newClip.SourceOutSamples = (long)region.SourceOutSamples;
                            }
                            newClip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(newClip.SourceOutSamples, SampleRate);
                            newClip.SourceOutMillis = newClip.SourceOutSamples / newClip.FileSampleRate * 1000;
                            newClip.SourceOutFrames = ProToolsv5Texts.ZeroFrames;
                            if (newClip.SourceOutMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                            // Duration is the edit span. For example, edit-out 144000 minus
                            // edit-in 96000 gives 48000 samples, which is one second at 48000.
                            newClip.DurationSamples = newClip.EditOutSamples - newClip.EditInSamples;
                            newClip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(newClip.DurationSamples, SampleRate);
                            newClip.DurationMillis = newClip.DurationSamples / SampleRate * 1000;
                            newClip.DurationFrames = ProToolsv5Texts.ZeroFrames;

                            // The entry before this clip gives its fade-in, but only if that entry
                            // is kind 1. Its RegionIndex is used as an index into clips, and
                            // FadeMode selects the fade style: 3 is a plain fade-in, 1 is a
                            // crossfade.
                            if (v > 0)
                            {
                                // The fade record's RegionIndex indexes clips. An index outside
                                // clips throws, and the general catch then returns false for the
                                // whole load.
                                if (trackRegions[v - 1].ClipKind == 1) // Get FadeIn
                                {
                                    if (clips[trackRegions[v - 1].RegionIndex].FadeMode == 3)
                                    {
                                        Fade fd = new Fade();
                                        // A plain fade-in gets a length only when the fade record
                                        // and the clip share the same edit-in. Otherwise the Fade
                                        // is still attached, but none of its fields are set here.
                                        if (trackRegions[v].EditInSamples == trackRegions[v - 1].EditInSamples)
                                        {
                                            if (track1.TimeBase == 2)
                                                fd.Samples = (long)clips[trackRegions[v - 1].RegionIndex].LengthSamples;
                                            else
                                                fd.Samples = (long)clips[trackRegions[v - 1].RegionIndex].LengthSamples;

                                            if (fd.Samples > 0)
                                            {
                                                fd.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fd.Samples, SampleRate);
                                                fd.Millis = fd.Samples / SampleRate * 1000;
                                                fd.TimeInFrames = ProToolsv5Texts.ZeroFrames;
                                                fd.MixGaindb = 0;
                                                fd.Alpha = 0;
                                                fd.Power = 1;
                                                fd.CutMillis = 0;
                                                fd.Id = clips[trackRegions[v - 1].RegionIndex].FadeInId;
                                            }
                                        }
                                        newClip.FadeIn = fd;
                                    }
                                    else if (clips[trackRegions[v - 1].RegionIndex].FadeMode == 1)
                                    {
                                        double x1 = 0;
                                        double x2 = 0;
                                        double x3 = 0;
                                        double xcf = 0;

                                        Fade fd = new Fade();
                                        // In the crossfade case, the fade record's end minus its
                                        // Pitch must equal this clip's start. The fade length is
                                        // then LengthSamples, adjusted by the FadeInValue and
                                        // CropRight fractions. For example, LengthSamples 1000,
                                        // FadeInValue 0.25 and CropRight 0.1 give x2 = -250, x3 =
                                        // 100 and Samples = 650.
                                        if (trackRegions[v].EditInSamples == trackRegions[v - 1].EditOutSamples - trackRegions[v - 1].Pitch)
                                        {
                                            x1 = clips[trackRegions[v - 1].RegionIndex].LengthSamples;
                                            if (clips[trackRegions[v - 1].RegionIndex].FadeInValue != 0)
                                            {
                                                x2 = System.Math.Round(x1 * clips[trackRegions[v - 1].RegionIndex].FadeInValue);
                                                x2 *= -1;
                                            }
                                            else x2 = 0;
                                            if (clips[trackRegions[v - 1].RegionIndex].CropRight != 0)
                                                x3 = System.Math.Round(x1 * clips[trackRegions[v - 1].RegionIndex].CropRight);
                                            else x3 = 0;
                                        }
                                        // If the position check above fails, x1, x2 and x3 stay 0,
                                        // so fd.Samples is 0. The clip then keeps its positions,
                                        // and an unset Fade is still attached.
                                        fd.Samples = (long)(x1 + x2 - x3);

                                        // xcf is how far the clip's start is pulled back into the
                                        // crossfade, found as (LengthSamples - Pitch) + x2. With
                                        // LengthSamples 1000, Pitch 400 and x2 -250, xcf is 350,
                                        // so edit-in and source-in both move 350 samples earlier.
                                        xcf = (clips[trackRegions[v - 1].RegionIndex].LengthSamples - trackRegions[v - 1].Pitch) + x2;
                                        if (fd.Samples > 0)
                                        {
                                            fd.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fd.Samples, SampleRate);
                                            fd.Millis = fd.Samples / SampleRate * 1000;
                                            fd.TimeInFrames = ProToolsv5Texts.ZeroFrames;
                                            fd.MixGaindb = 0;
                                            fd.Alpha = 0;
                                            fd.Power = 1;
                                            fd.CutMillis = 0;
                                            fd.Id = clips[trackRegions[v - 1].RegionIndex].FadeInId;

                                            newClip.EditInSamples = (long)(newClip.EditInSamples - xcf);
                                            newClip.EditInTime = AudioCalculations.GetTimeMsecFromSamples(newClip.EditInSamples, SampleRate);
                                            newClip.EditInMillis = newClip.EditInSamples / SampleRate * 1000;
                                            newClip.EditInFrames = ProToolsv5Texts.ZeroFrames;
                                            // Moving edit-in earlier can lower the project's first
                                            // edit-in, so EditInFirstSamples is checked again.
                                            if (newClip.EditInSamples < EditInFirstSamples)
                                                EditInFirstSamples = newClip.EditInSamples;
                                            if (newClip.EditInMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                                            newClip.SourceInSamples = (long)(newClip.SourceInSamples - xcf);
                                            newClip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(newClip.SourceInSamples, SampleRate);
                                            // In this branch, a FileSampleRate of 0 or less falls
                                            // back to the project SampleRate for the milliseconds.
                                            if (newClip.FileSampleRate > 0)
                                                newClip.SourceInMillis = newClip.SourceInSamples / newClip.FileSampleRate * 1000;
                                            else
                                                newClip.SourceInMillis = newClip.SourceInSamples / SampleRate * 1000;

                                            newClip.SourceInFrames = ProToolsv5Texts.ZeroFrames;
                                            newClip.SourceInOMillis = newClip.SourceInMillis;
                                            if (newClip.SourceInMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                                            // Duration is recomputed because edit-in moved while
                                            // edit-out did not, so the clip grows by xcf samples.
                                            newClip.DurationSamples = newClip.EditOutSamples - newClip.EditInSamples;
                                            newClip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(newClip.DurationSamples, SampleRate);
                                            newClip.DurationMillis = newClip.DurationSamples / SampleRate * 1000;
                                            newClip.DurationFrames = ProToolsv5Texts.ZeroFrames;
                                        }
                                        newClip.FadeIn = fd;
                                    }
                                }
                            }

                            // The entry after this clip gives its fade-out, but only if that entry
                            // is kind 1. FadeMode 2 is a plain fade-out, 1 is a crossfade, and the
                            // fade Id comes from FadeOutId rather than FadeInId.
                            if (v < trackRegions.Count - 1)
                            {
                                if (trackRegions[v + 1].ClipKind == 1) // Get FadeOut
                                {
                                    if (clips[trackRegions[v + 1].RegionIndex].FadeMode == 2)
                                    {
                                        Fade fd = new Fade();
                                        // A plain fade-out needs the clip and the fade record to
                                        // end at the same edit-out. Otherwise the Fade is attached
                                        // with none of its fields set here.
                                        if (trackRegions[v].EditOutSamples == trackRegions[v + 1].EditOutSamples)
                                        {
                                            if (track1.TimeBase == 2)
                                                fd.Samples = (long)clips[trackRegions[v + 1].RegionIndex].LengthSamples;
                                            else
                                                fd.Samples = (long)clips[trackRegions[v + 1].RegionIndex].LengthSamples;

                                            if (fd.Samples > 0)
                                            {
                                                fd.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fd.Samples, SampleRate);
                                                fd.Millis = fd.Samples / SampleRate * 1000;
                                                fd.TimeInFrames = ProToolsv5Texts.ZeroFrames;
                                                fd.MixGaindb = 0;
                                                fd.Alpha = 0;
                                                fd.Power = 1;
                                                fd.CutMillis = 0;
                                                fd.Id = clips[trackRegions[v + 1].RegionIndex].FadeOutId;
                                            }
                                        }
                                        newClip.FadeOut = fd;
                                    }
                                    else if (clips[trackRegions[v + 1].RegionIndex].FadeMode == 1)
                                    {
                                        double x1 = 0;
                                        double x2 = 0;
                                        double x3 = 0;
                                        double xcf = 0;

                                        Fade fd = new Fade();
                                        // In the crossfade-out case, the clip's end must equal the
                                        // next record's end minus its Pitch. The length is
                                        // LengthSamples minus the AnchorX and AnchorY fractions.
                                        // For example, LengthSamples 1000, AnchorX 0.2 and AnchorY
                                        // 0.1 give 1000 - 200 - 100 = 700.
                                        if (trackRegions[v].EditOutSamples == trackRegions[v + 1].EditOutSamples - trackRegions[v + 1].Pitch)
                                        {
                                            x1 = clips[trackRegions[v + 1].RegionIndex].LengthSamples;
                                            if (clips[trackRegions[v + 1].RegionIndex].AnchorX != 0)
                                                x2 = System.Math.Round(x1 * clips[trackRegions[v + 1].RegionIndex].AnchorX);
                                            else
                                                x2 = 0;
                                            if (clips[trackRegions[v + 1].RegionIndex].AnchorY != 0)
                                                x3 = System.Math.Round(x1 * clips[trackRegions[v + 1].RegionIndex].AnchorY);
                                            else
                                                x3 = 0;
                                        }
                                        // As with the crossfade-in, a failed position check leaves
                                        // x1, x2 and x3 at 0, giving 0 samples and no change to
                                        // the clip.
                                        fd.Samples = (long)(x1 - x2 - x3);

                                        // xcf extends the clip's end and is found as Pitch minus
                                        // x3. With Pitch 300 and x3 100, edit-out and source-out
                                        // both move 200 samples later.
                                        xcf = trackRegions[v + 1].Pitch - x3;
                                        if (fd.Samples > 0)
                                        {
                                            fd.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fd.Samples, SampleRate);
                                            fd.Millis = fd.Samples / SampleRate * 1000;
                                            fd.TimeInFrames = ProToolsv5Texts.ZeroFrames;
                                            fd.MixGaindb = 0;
                                            fd.Alpha = 0;
                                            // This crossfade-out is the only fade built here with
                                            // Power 0. The other fades get Power 1.
                                            fd.Power = 0;
                                            fd.CutMillis = 0;
                                            fd.Id = clips[trackRegions[v + 1].RegionIndex].FadeOutId;

                                            newClip.EditOutSamples = (long)(newClip.EditOutSamples + xcf);
                                            newClip.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(newClip.EditOutSamples, SampleRate);
                                            newClip.EditOutMillis = newClip.EditOutSamples / SampleRate * 1000;
                                            newClip.EditOutFrames = ProToolsv5Texts.ZeroFrames;
                                            // Extending the end can raise EditOutLastSamples, so
                                            // it is checked again here.
                                            if (newClip.EditOutSamples > EditOutLastSamples)
                                                EditOutLastSamples = newClip.EditOutSamples;
                                            if (newClip.EditOutMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                                            newClip.SourceOutSamples = (long)(newClip.SourceOutSamples + xcf);
                                            newClip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(newClip.SourceOutSamples, SampleRate);
                                            if (newClip.FileSampleRate > 0)
                                                newClip.SourceOutMillis = newClip.SourceOutSamples / newClip.FileSampleRate * 1000;
                                            else
                                                newClip.SourceOutMillis = newClip.SourceOutSamples / SampleRate * 1000;
                                            newClip.SourceOutFrames = ProToolsv5Texts.ZeroFrames;
                                            if (newClip.SourceInMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight += 1;

                                            // Duration is recomputed with the later edit-out, so
                                            // the clip grows by xcf samples.
                                            newClip.DurationSamples = newClip.EditOutSamples - newClip.EditInSamples;
                                            newClip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(newClip.DurationSamples, SampleRate);
                                            newClip.DurationMillis = newClip.DurationSamples / SampleRate * 1000;
                                            newClip.DurationFrames = ProToolsv5Texts.ZeroFrames;
                                        }
                                        newClip.FadeOut = fd;
                                    }
                                }
                            }
                            // The clip is added only after both fades are settled, so the track
                            // receives its final positions and durations.
                            track1.AddClip(newClip);
                        }
                    }
                }
                // CalculateFirstAndLastEvent runs after every clip has been added. The log line
                // after it reports ProjectLength, EditInFirst and EditOutLast.
                CalculateFirstAndLastEvent();
                // BinaryReader.Close also closes the memory stream it wraps.
                reader.Close();
                ReadMemoryStream.Close();
                Fire_WriteLog(this, ProToolsv5Texts.LogProjectLength + ProjectLength + ProToolsv5Texts.LogSamplesSeparator + EditInFirst + ProToolsv5Texts.LogSamplesSeparator + EditOutLast, false);

                return true;
            }
            catch (FileNotFoundException exc)
            {
                // A missing file gets its own message first. This handler has to come before the
                // general one, because C# rejects a catch clause placed after one that already
                // catches its type.
                Fire_WriteLog(this, ProToolsv5Texts.LogFileNotFound + aFileName, true);
                Fire_WriteLog(this, exc.Message, true);
                return false;
            }
            catch (Exception exc)
            {
                // Any other failure is logged with the file name and the exception message, and
                // false is returned. This includes a bad length, a read past the end, or an index
                // error in the clip pass. Tracks and clips added before the failure are not
                // removed here.
                Fire_WriteLog(this, ProToolsv5Texts.LogLoadError + aFileName, true);
                Fire_WriteLog(this, exc.Message, true);
                return false;
            }
        }
    }
}
