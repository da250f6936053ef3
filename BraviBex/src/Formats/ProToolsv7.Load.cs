/*
 * Load parses a session file that DecryptFile hands back as an in-memory stream, and fills the
 * project model from it. It first reads fixed header fields to learn the byte order and the
 * session start offset, and derives version and format labels. It then walks a directory of chunk
 * entries and hands each one to a reader chosen by its code or name; those readers fill shared
 * lists. Afterwards it builds the audio tracks, then clips with fades from the automation lanes,
 * then video tracks and clips. It returns true on success, or logs the exception and returns
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using BraviBex.Model;
using System.Runtime.CompilerServices;
using System.Net;

namespace BraviBex.Formats
{
    public partial class ProToolsv7 : Project
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Load(string aFileName, string aSequence)
        {
            // Reused throughout: first as each length prefix for the variable header blocks, then
            // as the start position of each directory entry.
            int lPos = 0;
            // Decided once from the header and passed to every block reader. Each multi-byte
            // count, length or position read afterwards is byte-swapped when it is set.
            bool lIsBigEndian = false;

            // Directory built while walking the session start area. The block dispatch loop then
            // consumes it in the order the entries were added.
            List<ChunkEntry> lFiles = new List<ChunkEntry>();

            BinaryReader bin = null;
            PointRef = 1;

            try
            {
                Fire_WriteLog(this, "Start loading Pro Tools session: " + aFileName, false);

                FileName = aFileName;

                // The whole session is read from this memory stream. Every later seek, including
                // the absolute jump to sessStart, is relative to its start.
                MemoryStream lStream = DecryptFile(aFileName);

                Fire_ProjectProgress(this, 5);

                bin = new BinaryReader(lStream);

                // The title is the part after the last directory separator. With no separator in
                // aFileName, Title keeps whatever value it had before and is then trimmed below.
                int lIndex = aFileName.LastIndexOf(Path.DirectorySeparatorChar);
                if (lIndex > -1)
                    Title = aFileName.Substring(lIndex + 1);

                // LastIndexOf returns -1 when the title does not contain the session extension,
                // and Substring then throws. The general catch logs that, and Load returns false.
                Title = Title.Substring(0, Title.LastIndexOf(FormatInfo.ProToolsExtension));

                // The fixed header fields start at byte 20 of the decrypted stream.
                bin.BaseStream.Position = 20;

                byte lFrameType = bin.ReadByte();
                // BinaryReader reads little-endian, so 0x100 means the two bytes in the file were
                // 00 then 01. That pattern marks a big-endian session, and it drives every
                // NetworkToHostOrder call below.
                int sato = bin.ReadInt16();

                if (sato == 0x100)
                    lIsBigEndian = true;
                else
                    lIsBigEndian = false;

                
                int formatIndicator = bin.ReadInt32();

                // NetworkToHostOrder swaps the bytes of a big-endian value on a little-endian
                // host. For example, the file bytes 00 00 01 00 read as 65536 and become 256 after
                // the swap.
                int sessStart = bin.ReadInt32();
                if (lIsBigEndian)
                    sessStart = IPAddress.NetworkToHostOrder(sessStart);

                // These five reads take 1, 2, 4, 2 and 1 bytes. The read position goes from 31 to
                // 41, so the length read into lPos comes from bytes 41 to 44.
                lFrameType = bin.ReadByte();
                int empty2 = bin.ReadInt16();
                int sampleSize = bin.ReadInt32();

                int pointLen = bin.ReadInt16();
                byte zero = bin.ReadByte();

                // A positive length selects the layout with a version string. Zero or a negative
                // value falls to the branch with the oldest labels, which skips all of the reads
                // below.
                lPos = bin.ReadInt32();
                if (lIsBigEndian)
                    lPos = IPAddress.NetworkToHostOrder(lPos);

                if (lPos > 0)
                {
                    // Skips the first variable block, which is exactly lPos bytes long.
                    bin.ReadBytes(lPos);

                    // A count of 4-byte entries to pass over; a count of 3, for example, moves the
                    // position 12 bytes. A count of zero or less reads nothing.
                    int iCount = bin.ReadInt32();
                    if (lIsBigEndian)
                        iCount = IPAddress.NetworkToHostOrder(iCount);

                    if (iCount > 0) for (int i = 0; i < iCount; i++)
                    {
                        bin.ReadInt32();
                    }

                    lPos = bin.ReadInt32();
                    if (lIsBigEndian)
                        lPos = IPAddress.NetworkToHostOrder(lPos);

                    // The version text is a length-prefixed UTF-8 string, so a length of 4
                    // consumes exactly the next 4 bytes.
                    Version = Encoding.UTF8.GetString(bin.ReadBytes(lPos));
                    lFrameType = bin.ReadByte();

                    Fire_WriteLog(this, "Version Info: " + Version, false);

                    // Two more length-prefixed blocks follow, each with a single byte between
                    // them. They are skipped whole so that the read position lands on lByte.
                    lPos = bin.ReadInt32();
                    if (lIsBigEndian)
                        lPos = IPAddress.NetworkToHostOrder(lPos);

                    bin.ReadBytes(lPos);

                    lFrameType = bin.ReadByte();

                    lPos = bin.ReadInt32();
                    if (lIsBigEndian)
                        lPos = IPAddress.NetworkToHostOrder(lPos);
                    bin.ReadBytes(lPos);

                    // This byte picks the version family: above 2 uses the version string's
                    // prefix, exactly 2 gives the 7.x labels, and 0 or 1 gives the 5.x/6.x labels.
                    byte lByte = bin.ReadByte();

                    if (lByte > 2)
                    {
                        // Only prefixes are compared. A version string of "10.3" matches neither
                        // "10.0" nor "11.", so it takes the generic labels in the last branch.
                        // FormatID values are compared later with case-sensitive equality, so
                        // their exact spelling, such as the uppercase X, matters.
                        if (Version.StartsWith("9.0") || Version.StartsWith("8.0"))
                        {
                            Version = "8.x/9.x";
                            Format = "Pro Tools 8.x/9.x";
                            FormatID = "Pro Tools 9.x";
                        }
                        else if (Version.StartsWith("10.0") || Version.StartsWith("11."))
                        {
                            Version = "10.x/11.x";
                            Format = "Pro Tools 10.x/11.x";
                            FormatID = "Pro Tools 11.x";
                        }
                        else if (Version.StartsWith("12.") || Version.StartsWith("13."))
                        {
                            Version = "12.x/13.x";
                            Format = "Pro Tools 12.x/13.x";
                            FormatID = "Pro Tools 12.x";
                        }
                        else
                        {
                            // None of the later FormatID comparisons match these generic labels,
                            // so sessions labelled this way take the default paths in the video
                            // clip timing and the block dispatch.
                            Version = "Pro Tools";  
                            Format = "Pro Tools";
                            FormatID = "Pro Tools";
                        }
                    }
    
                    else if (lByte == 2)
                    {
                        Version = "7.x";
                        Format = "Pro Tools 7.x";
                        FormatID = "Pro Tools 7.X";
                    }
                    else
                    {
                        Version = "5.x/6.x";
                        Format = "Pro Tools 5.x/6.x";
                        FormatID = "Pro Tools 6.X";
                    }

                    // One last frame byte and one length-prefixed block come before the progress
                    // report. Their contents are not kept.
                    lFrameType = bin.ReadByte();
                    lPos = bin.ReadInt32();
                    if (lIsBigEndian)
                        lPos = IPAddress.NetworkToHostOrder(lPos);
                    bin.ReadBytes(lPos);

                    Fire_ProjectProgress(this, 1);
                }
                else
                {
                    // This identifier later makes the directory walk skip the length-prefixed
                    // entry names.
                    Version = "2.x/3.x/4.x";
                    Format = "Pro Tools 2.x/3.x/4.x";
                    FormatID = "Pro Tools 3.X";
                }


                // The directory area is reached by an absolute seek. Where the header parsing
                // above stopped has no effect on the reads from here on.
                bin.BaseStream.Position = sessStart;

                // The bytes before the group count take 1, 2, 4 and 2 bytes, which is 9 in total.
                byte fileRef = bin.ReadByte();
                int xx = bin.ReadInt16();
        
                int xx2 = bin.ReadInt32();
                int xx3 = bin.ReadInt16();
                int iMemoryLocationCount = bin.ReadInt32();
                if (lIsBigEndian)
                    iMemoryLocationCount = IPAddress.NetworkToHostOrder(iMemoryLocationCount);

                // Declared outside the loops, so each directory entry takes the last value read in
                // its group's first list. If a group's first list is empty, the value from an
                // earlier group, or 0, is used instead.
                short trackWithoutNameNr = 0;
                for (int mLoc = 0; mLoc < iMemoryLocationCount; mLoc++)
                {
                    int trackCount = bin.ReadInt32();
                    if (lIsBigEndian)
                        trackCount = IPAddress.NetworkToHostOrder(trackCount);

                    // Each record is 11 bytes: an Int16, an Int32, a byte and an Int32. Only the
                    // Int16 is kept.
                    for (int i = 0; i < trackCount; i++)
                    {
                        trackWithoutNameNr = bin.ReadInt16();
                        if (lIsBigEndian)
                            trackWithoutNameNr = IPAddress.NetworkToHostOrder(trackWithoutNameNr);

                        int empty = bin.ReadInt32();
                        byte frameType = bin.ReadByte();
                        int lenT = bin.ReadInt32();
                    
                    }

                    // The second list of the group. Each entry holds a variable number of 4-byte
                    // values followed by an optional name.
                    trackCount = bin.ReadInt32();
                    if (lIsBigEndian)
                        trackCount = IPAddress.NetworkToHostOrder(trackCount);

                    for (int i = 0; i < trackCount; i++)
                    {
                        byte frameType = bin.ReadByte();

                        short trackUpdateNr = bin.ReadInt16();
                        if (lIsBigEndian)
                            trackUpdateNr = IPAddress.NetworkToHostOrder(trackUpdateNr);

                        short count = bin.ReadInt16();
                        if (lIsBigEndian)
                            count = IPAddress.NetworkToHostOrder(count);

                        // Only the first value is kept, as the block position. When count is 0,
                        // lPos still holds the value from the previous entry, or from the header.
                        for (int j = 0; j < count; j++)
                        {
                            int volNr = bin.ReadInt32();
                            if (lIsBigEndian)
                                volNr = IPAddress.NetworkToHostOrder(volNr);

                            if (j == 0)
                            {
                                lPos = volNr;
                            }

                        }


                        frameType = bin.ReadByte();
                        bin.ReadInt16();

                        String sTemp = String.Empty;

                        // Entries carry a length-prefixed name only for formats other than these
                        // identifiers. Otherwise the name stays empty. lPos keeps the value from
                        // the loop above either way.
                        if (FormatID != "Pro Tools 3.X" && FormatID != "Pro Tools 4.X")
                        {
                            int lLen = bin.ReadInt32();
                            if (lIsBigEndian)
                                lLen = IPAddress.NetworkToHostOrder(lLen);
                            byte[] bTemp = bin.ReadBytes(lLen);
                            sTemp = Encoding.UTF8.GetString(bTemp);
                        }
                        // Three single-byte fields close each entry. Reading them keeps the
                        // position aligned for the next entry.
                        frameType = bin.ReadByte();

                        int empty = bin.ReadByte();
                        int empty3 = bin.ReadByte();

                        // Only the first entry of each group is recorded; the rest are read only
                        // to advance the stream. EventType is the entry's index in lFiles, so the
                        // entries get 0, 1, 2 and so on in the order they are read.
                        if (i == 0)
                        {
                            ChunkEntry wv = new ChunkEntry();
                            wv.EventType = lFiles.Count;
                            wv.Position = lPos;
                            wv.Name = sTemp;
                            wv.EventCode = trackWithoutNameNr;
                            lFiles.Add(wv);
                        }
                    }
                }
                Fire_ProjectProgress(this, 1);

                
                // Progress rises by 5 for each directory entry, so ten entries end at 50.
                int p = 0;
                // Ensures that ReadRegions3 runs at most once. Either the 7.X test just below or
                // code 4180 in the chain can trigger it, whichever block comes first.
                bool bNamedFilesRead = false;

                // Blocks are read in directory order. The readers fill shared lists (auxTracks,
                // automationLanes, clipFades, audioFiles, videoTracks and others), and the code
                // after this loop only uses them once they are all filled.
                foreach (ChunkEntry block in lFiles)
                {
                    p += 5;

                    // This check sits outside the else-if chain. A block it matches by name still
                    // goes through the chain below and may reach a second reader.
                    if (FormatID == "Pro Tools 7.X")
                    {
                        if (block.EventCode == 4114 || block.Name.Equals("Audio Files"))
                        {
                            if (!bNamedFilesRead)
                            {
                                ReadRegions3(bin, block.Position, lIsBigEndian);
                                Fire_ProjectProgress(this, p);
                                bNamedFilesRead = true;
                            }
                        }
                    }

                    // Each block reaches at most one reader in this chain, and the first matching
                    // test wins. Code 3 is tested before the "Mtrx" name, and codes not listed
                    // here are passed over. Each reader is given the block's start position from
                    // the directory and the byte order.
                    if (block.EventCode == 3)
                    {
                        ReadFormatId(bin, block.Position, lIsBigEndian);
                    }
                    else if (block.Name.Equals("Mtrx"))
                    {
                        continue;
                    }
                    else if (block.EventCode == 8269)
                    {
                        ReadFrameRate(bin, block.Position, lIsBigEndian);
                        Fire_ProjectProgress(this, p);
                    }
                    else if (block.EventCode == 4136)
                    {
                        ReadAudioInfo(bin, block.Position, lIsBigEndian);
                        Fire_ProjectProgress(this, p);
                    }
                    else if (block.EventCode == 4100)
                    {
                        ReadAudioFiles(bin, block.Position, lIsBigEndian);
                        Fire_ProjectProgress(this, p);
                    }
                    else if (block.EventCode == 4107)
                    {
                        ReadTracks(bin, block.Position, lIsBigEndian);
                        Fire_ProjectProgress(this, p);
                    }
                    else if (block.EventCode == 4109)
                    {
                        ReadRegions2(bin, block.Position, lIsBigEndian);
                        Fire_ProjectProgress(this, p);
                    }

                    else if (block.EventCode == 4180)
                    {
                        if (!bNamedFilesRead)
                        {
                            ReadRegions3(bin, block.Position, lIsBigEndian);
                            Fire_ProjectProgress(this, p);
                            bNamedFilesRead = true;
                        }
                    }
                    else if (block.EventCode == 8201)
                    {
                        ReadTracks3(bin, block.Position, lIsBigEndian);
                        Fire_ProjectProgress(this, p);
                    }
      
                    else if (block.EventCode == 8240)
                    {
                        ReadMarkers(bin, block.Position, lIsBigEndian);
                        Fire_ProjectProgress(this, p);
                    }
                    else if (block.EventCode == 8242)
                    {
                        SkipUnusedBlock(bin, block.Position, lIsBigEndian);
                    }
                    else if (block.EventCode == 4102)
                    {
                        ReadRegions(bin, block.Position, lIsBigEndian);
                    }
                    else if (block.EventCode == 4108)
                    {
                        ReadEnvelopes(bin, block.Position, lIsBigEndian);
                    }
                    else if (block.EventCode == 4181)
                    {
                        ReadTracks2(bin, block.Position, lIsBigEndian);
                    }
                }

                Fire_WriteLog(this, "Readvideo tracks...", false);
                // Counts every auxiliary track, alternative ones included, so regular tracks can
                // end up with gaps in their numbers.
                int lTrackNr = 0;
                List<Track> altTracks = new List<Track>();

                for (int i = 0; i < auxTracks.Count; i++)
                {
                    Track tempLWTrack = auxTracks[i];

                    lTrackNr++;

                    // A TmpNr of 0 marks an alternative track. Both kinds are checked; alternative
                    // ones are also muted and added after the regular ones.
                    if (tempLWTrack.TmpNr == 0)
                    {
                        tempLWTrack.IsAlternativeTrack = true;
                        tempLWTrack.Checked = true;
                    }
                    else
                    {
                        tempLWTrack.IsAlternativeTrack = false;
                        tempLWTrack.Checked = true;
                    }

                    // Numbering follows list order. For TmpNr values 5, 0 and 7, the tracks get Nr
                    // 1, 2 and 3, and the second one is later renumbered as an alternative.
                    tempLWTrack.Nr = lTrackNr;

                    if (tempLWTrack.IsAlternativeTrack)
                    {

                        tempLWTrack.Mute = true;
                        altTracks.Add(tempLWTrack);
                    }
                    else
                    {
                        // Regular tracks have TmpNr cleared. Only audio and video types are added
                        // here; a track of any other type is numbered but never added.
                        tempLWTrack.TmpNr = 0;

                        if (tempLWTrack.TrackType == (int)TrackType.Audio)
                            AddAudioTrack(tempLWTrack);

                        else if (tempLWTrack.TrackType == (int)TrackType.Video)
                            AddVideoTrack(tempLWTrack);
                    }
                }

                foreach (Track aTrack in altTracks)
                {
                    // Alternative tracks are numbered from TrackList's count at the moment each
                    // one is added. They are always added as audio tracks, whatever their
                    // TrackType.
                    aTrack.Nr = TrackList.Count + 1;

                    AddAudioTrack(aTrack);
                }



                // Lanes of kind 0 become audio clips. A kind-1 lane right before or after one
                // describes its fade-in or fade-out through clipFades, indexed by that lane's
                // Length. Lanes of any other kind add nothing.
                for (int i = 0; i < automationLanes.Count; i++)
                {
                    AutomationLane cInfo = automationLanes[i];

                    if (cInfo.Kind == 0)
                    {
                        // Looks the track up by its current number first, then by its original
                        // number. A lane that matches neither produces no clip.
                        Track tempLWTrack = FindTrackByNr(cInfo.Id);
                        if (tempLWTrack == null)
                        {
                            tempLWTrack = FindTrackByNrOrig(cInfo.Id);
                        }

                        if (tempLWTrack != null)
                        {
                        
                            Clip newClip = new Clip();
                            newClip.Nr = ClipCount + 1;

                            newClip.TrackNr = tempLWTrack.Nr;
                            newClip.TrackNrOld = tempLWTrack.NrOld;

                            newClip.TrackRight = tempLWTrack.Nr;
                            newClip.TrackLeft = tempLWTrack.Nr;

                            // The file is looked up by its old id first, then by a path under the
                            // "Audio Files" folder. Only when both fail is a new AudioFile built,
                            // so lanes that share a Start share one file.
                            AudioFile tempWavF = FindAudioFileByIdOldInList(cInfo.Start);

                            if (tempWavF == null)
                            {
                                tempWavF = FindAudioFileByPathInList(Folder + Path.DirectorySeparatorChar + "Audio Files" + Path.DirectorySeparatorChar + cInfo.Label);
                            }


                            if (tempWavF == null)
                            {
                                tempWavF = new AudioFile();

                                String af = String.Empty;

                                // Start doubles as an index into audioFiles. When it is negative
                                // or past the end, the path is built directly under Folder from
                                // the lane's label, without the "Audio Files" folder.
                                if (cInfo.Start >= 0 && audioFiles.Count > 0 && cInfo.Start < audioFiles.Count)
                                {
                                    af = audioFiles[cInfo.Start].FolderPath + audioFiles[cInfo.Start].FileName;
                                }
                                else
                                {
                                    af = Folder + Path.DirectorySeparatorChar + cInfo.Label;
                                }

                                // Replace drops each "0/" in the path, not just the leading one.
                                if (af.StartsWith("0/"))
                                    af = af.Replace("0/", "");

                                // New files are numbered after those already listed. FileIdOld
                                // keeps Start, the same value the first lookup above searches by.
                                tempWavF.Nr = AudioFileList.Count + 1;
                                tempWavF.FileId = AudioFileList.Count + 1;
                                tempWavF.FileIdOld = cInfo.Start;

                                tempWavF.FileRealName = "Using PTX-Header";

                                // The same guard as above: a Start past the end of audioFiles
                                // reads the header from the path built above.
                                if (cInfo.Start >= 0 && audioFiles.Count > 0 && cInfo.Start < audioFiles.Count)
                                {
                                    tempWavF.GetHeader(af);

                                    tempWavF.FilePathOriginal = audioFiles[cInfo.Start].FolderPath;

                                    // When the header read fails, the format values come from the
                                    // matching audioFiles entry: Offset gives the sample rate,
                                    // Mode the bit depth, Type the channel count and Pan the data
                                    // size. A sample rate below 1 falls back to the project rate.
                                    if (tempWavF.StatusId == (int)WaveFileStatus.Error)
                                    {
                                        tempWavF.SampleRate = audioFiles[cInfo.Start].Offset;

                                        if (tempWavF.SampleRate < 1)
                                            tempWavF.SampleRate = SampleRate;

                                        tempWavF.BitRate = audioFiles[cInfo.Start].Mode;
                                        tempWavF.Channels = audioFiles[cInfo.Start].Type;
                                        tempWavF.DataSize = audioFiles[cInfo.Start].Pan;
                                        tempWavF.FileName = audioFiles[cInfo.Start].FileName;
                                        tempWavF.FilePath = audioFiles[cInfo.Start].FolderPath;
                                    }

                                    // Only a negative TypeId is filled in, from FormatCode 2, 3 or
                                    // 4. Any other code leaves TypeId as GetHeader set it.
                                    if (tempWavF.TypeId < 0)
                                    {
                                        if (audioFiles[cInfo.Start].FormatCode == 2)
                                        {
                                            tempWavF.TypeId = (int)FileType.BWF;
                                        }
                                        else if (audioFiles[cInfo.Start].FormatCode == 3)
                                        {
                                            tempWavF.TypeId = (int)FileType.Wave;
                                        }
                                        else if (audioFiles[cInfo.Start].FormatCode == 4)
                                        {
                                            tempWavF.TypeId = (int)FileType.OMF;
                                        }
                                    }
                                }
                                else
                                {
                                    tempWavF.GetHeader(af);
                                    tempWavF.FilePathOriginal = af;
                                }

                                // Project-wide bit-depth flags are only ever set here, never
                                // cleared, so a session that mixes depths ends with several flags
                                // set.
                                if (tempWavF.BitRate == 8)
                                    Bit8 = true;
                                else if (tempWavF.BitRate == 16)
                                    Bit16 = true;
                                else if (tempWavF.BitRate == 24)
                                    Bit24 = true;
                                else if (tempWavF.BitRate == 32)
                                    Bit32 = true;

                                // Only newly created files add to ProjectSize, so a file shared by
                                // several clips is counted once.
                                if (tempWavF.DataSize > 0)
                                    ProjectSize += tempWavF.DataSize;

                                AudioFileList.Add(tempWavF);
                            }

                            newClip.File = tempWavF;

                            // Two channels give a stereo clip on track channel 2, and one channel
                            // gives mono on channel 1. Any other count is marked '?' with channel
                            // -1.
                            if (tempWavF.Channels == 2)
                            {
                                newClip.FileChannel = 'S';
                                newClip.TrackChannel = 2;
                            }
                            else if (tempWavF.Channels == 1)
                            {
                                newClip.FileChannel = 'M';
                                newClip.TrackChannel = 1;
                            }
                            else
                            {
                                newClip.FileChannel = '?';
                                newClip.TrackChannel = -1;
                            }

                            newClip.Name = cInfo.Label;

                            newClip.TempNr = 0;

                            // Same-name numbering: when an existing clip still has 0, it becomes 1
                            // and the new clip 2. Otherwise the new clip takes any existing number
                            // at least as large as its own, so it ends at the largest number
                            // found.
                            List<Clip> lClips = FindClipsWithName(newClip.Name);

                            if (lClips != null && lClips.Count > 0)
                            {
                                foreach (Clip sameNameClip in lClips)
                                {
                                    if (sameNameClip.TempNr == 0)
                                    {
                                        sameNameClip.TempNr = 1;
                                        newClip.TempNr = 2;
                                    }
                                    else
                                    {
                                        if (!(sameNameClip.TempNr < newClip.TempNr))
                                            newClip.TempNr = sameNameClip.TempNr;
                                    }
                                }
                            }

                            newClip.Mute = cInfo.IsMuted;
                            newClip.Locked = cInfo.IsLocked;

                            // Clips start at unity level factor and 0 dB on both sides, so the
                            // MaxClipGain check below compares against 0 dB.
                            newClip.LevelFcL = 1;
                            newClip.LevelFcR = 1;

                            newClip.LeveldbL = 0;
                            newClip.LeveldbR = 0;

                            if (newClip.LeveldbL > MaxClipGain)
                                MaxClipGain = newClip.LeveldbL;

                            newClip.OverlapInMillis = 0;
                            newClip.OverlapOutMillis = 0;


                            // The lane's Gain holds the edit-in sample position. Pan, Fade and
                            // Offset hold edit-out, source-in and source-out in the same way.
                            // Either time base takes the raw value unchanged.
                            if (tempLWTrack.TimeBase == (int)TimeBaseType.Samples)
                            {
                                newClip.EditInSamples = (long)cInfo.Gain;
                            }
                            else
                            {
                                newClip.EditInSamples = (long)cInfo.Gain;
                            }

                            newClip.EditInTime = AudioCalculations.GetTimeMsecFromSamples(newClip.EditInSamples, SampleRate);
                            // Samples are converted to milliseconds through the project rate. For
                            // example, 88200 samples at 44100 Hz give 2000 ms.
                            newClip.EditInMillis = newClip.EditInSamples / SampleRate * 1000;
                            newClip.EditInFrames = "0";

                            // The first clip of the project sets the earliest edit-in, and later
                            // clips can only lower it.
                            if (ClipCount == 0)
                                EditInFirstSamples = newClip.EditInSamples;
                            else
                                if (EditInFirstSamples > newClip.EditInSamples)
                                    EditInFirstSamples = newClip.EditInSamples;


                            if (newClip.EditInMillis > AudioCalculations.CrossingMidnightCheck)
                                CrossingMidnight++;


                            if (tempLWTrack.TimeBase == (int)TimeBaseType.Samples)
                            {
                                newClip.EditOutSamples = (long)cInfo.Pan;
                            }
                            else
                            {
                                newClip.EditOutSamples = (long)cInfo.Pan;
                            }

                            newClip.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(newClip.EditOutSamples, SampleRate);
                            newClip.EditOutMillis = newClip.EditOutSamples / SampleRate * 1000;
                            newClip.EditOutFrames = "0";

                            // EditOutLastSamples only ever grows, so after the loop it holds the
                            // latest edit-out of all clips.
                            if (newClip.EditOutSamples > EditOutLastSamples)
                                EditOutLastSamples = newClip.EditOutSamples;

                            if (newClip.EditInMillis > AudioCalculations.CrossingMidnightCheck)
                                CrossingMidnight++;


                            if (tempLWTrack.TimeBase == (int)TimeBaseType.Samples)
                            {
                                newClip.SourceInSamples = (long)cInfo.Fade;

                            }
                            else
                            {
                                newClip.SourceInSamples = (long)cInfo.Fade;
                            }

                            newClip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(newClip.SourceInSamples, SampleRate);
                            // Source times divide by the clip's FileSampleRate, while edit times
                            // use the project SampleRate.
                            newClip.SourceInMillis = newClip.SourceInSamples / newClip.FileSampleRate * 1000;
                            newClip.SourceInFrames = "0";
                            newClip.SourceInOMillis = newClip.SourceInMillis;

                            if (newClip.SourceInMillis > AudioCalculations.CrossingMidnightCheck)
                                CrossingMidnight++;


                            if (tempLWTrack.TimeBase == (int)TimeBaseType.Samples)
                            {
                                newClip.SourceOutSamples = (long)cInfo.Offset;

                            }
                            else
                            {
                                newClip.SourceOutSamples = (long)cInfo.Offset;
                            }

                            newClip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(newClip.SourceOutSamples, SampleRate);
                            newClip.SourceOutMillis = newClip.SourceOutSamples / newClip.FileSampleRate * 1000;
                            newClip.SourceOutFrames = "0";

                            if (newClip.SourceOutMillis > AudioCalculations.CrossingMidnightCheck) CrossingMidnight++;

                            // For example, edit-in 44100 and edit-out 132300 give 88200 samples,
                            // which is 2000 ms at 44100 Hz.
                            newClip.DurationSamples = newClip.EditOutSamples - newClip.EditInSamples;
                            newClip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(newClip.DurationSamples, SampleRate);
                            newClip.DurationMillis = newClip.DurationSamples / SampleRate * 1000;
                            newClip.DurationFrames = "0";


                            // A fade-in comes from the lane just before this one. With FadeType 3,
                            // the fade's length is the descriptor's Scale, used only when both
                            // lanes share the same edit-in. A Fade is assigned even when that
                            // check fails or the length is 0, just without the timing values.
                            if (i > 0)
                            {
                                if (automationLanes[i - 1].Kind == 1)
                                {
                                    if ((clipFades[automationLanes[i - 1].Length].FadeType == 3))
                                    {
                                        Fade fd = new Fade();

                                        if ((automationLanes[i].Gain == automationLanes[i - 1].Gain))
                                        {
                                            if (tempLWTrack.TimeBase == (int)TimeBaseType.Samples)
                                            {
                                                fd.Samples = (long)clipFades[automationLanes[i - 1].Length].Scale;
                                            }
                                            else
                                            {
                                                fd.Samples = (long)clipFades[automationLanes[i - 1].Length].Scale;
                                            }

                                            if (fd.Samples > 0)
                                            {
                                                fd.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fd.Samples, SampleRate);
                                                fd.Millis = fd.Samples / SampleRate * 1000;
                                                fd.TimeInFrames = "0";
                                                fd.MixGaindb = 0;

                                                fd.Alpha = 0;
                                                fd.Power = 1;
                                                fd.CutMillis = 0;

                                                fd.Id = clipFades[automationLanes[i - 1].Length].Width;
                                            }
                                        }

                                        newClip.FadeIn = fd;
                                    }
                                    else if (clipFades[automationLanes[i - 1].Length].FadeType == 1)
                                    {
                                        // FadeType 1 applies when this clip's edit-in equals the
                                        // previous lane's Pan minus its Tempo. The length is Scale
                                        // minus Scale times Contrast and minus Scale times
                                        // Saturation, each rounded. For example, Scale 1000 with
                                        // Contrast and Saturation of 0.25 gives 500 samples.
                                        double tWL = 0;
                                        double ofs1 = 0;
                                        double of2 = 0;
                                        double of3 = 0;

                                        Fade fd = new Fade();

                                        if ((automationLanes[i].Gain == (automationLanes[i - 1].Pan - automationLanes[i - 1].Tempo)))
                                        {
                                            tWL = clipFades[automationLanes[i - 1].Length].Scale;

                                            if (clipFades[automationLanes[i - 1].Length].Contrast != 0)
                                            {
                                                ofs1 = Math.Round(tWL * clipFades[automationLanes[i - 1].Length].Contrast, 0);
                                                ofs1 = ofs1 * -1;
                                            }
                                            else
                                            {
                                                ofs1 = 0;
                                            }

                                            if (clipFades[automationLanes[i - 1].Length].Saturation != 0)
                                            {
                                                of2 = Math.Round(tWL * clipFades[automationLanes[i - 1].Length].Saturation, 0);
                                            }
                                            else
                                            {
                                                of2 = 0;
                                            }
                                        }

                                        fd.Samples = (long)(tWL + ofs1 - of2);

                                        // of3 is Scale minus the previous lane's Tempo plus ofs1.
                                        // With the numbers above and a Tempo of 100, of3 = 1000 -
                                        // 100 - 250 = 650.
                                        of3 = clipFades[automationLanes[i - 1].Length].Scale - automationLanes[i - 1].Tempo + ofs1;

                                        if (fd.Samples > 0)
                                        {
                                            fd.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fd.Samples, SampleRate);
                                            fd.Millis = fd.Samples / SampleRate * 1000;
                                            fd.TimeInFrames = "0";
                                            fd.MixGaindb = 0;

                                            fd.Alpha = 0;
                                            fd.Power = 1;
                                            fd.CutMillis = 0;

                                            fd.Id = clipFades[automationLanes[i - 1].Length].Width;

                                            // Edit-in and source-in both move earlier by of3, and
                                            // the duration is recomputed. With of3 = 650, an
                                            // edit-in of 44100 becomes 43450, and the earliest
                                            // edit-in is lowered again if needed.
                                            newClip.EditInSamples = (long)(newClip.EditInSamples - of3);

                                            newClip.EditInTime = AudioCalculations.GetTimeMsecFromSamples(newClip.EditInSamples, SampleRate);
                                            newClip.EditInMillis = newClip.EditInSamples / SampleRate * 1000;
                                            newClip.EditInFrames = "0";

                                            if (newClip.EditInSamples < EditInFirstSamples)
                                                EditInFirstSamples = newClip.EditInSamples;

                                            if (newClip.EditInMillis > AudioCalculations.CrossingMidnightCheck)
                                                CrossingMidnight++;

                                            newClip.SourceInSamples = (long)(newClip.SourceInSamples - of3);

                                            newClip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(newClip.SourceInSamples, SampleRate);
                                            // When the clip has no sample rate of its own, the
                                            // project rate is used.
                                            if (newClip.FileSampleRate > 0)
                                                newClip.SourceInMillis = newClip.SourceInSamples / newClip.FileSampleRate * 1000;
                                            else
                                                newClip.SourceInMillis = newClip.SourceInSamples / SampleRate * 1000;

                                            newClip.SourceInFrames = "0";
                                            newClip.SourceInOMillis = newClip.SourceInMillis;

                                            if (newClip.SourceInMillis > AudioCalculations.CrossingMidnightCheck)
                                                CrossingMidnight++;

                                            newClip.DurationSamples = newClip.EditOutSamples - newClip.EditInSamples;
                                            newClip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(newClip.DurationSamples, SampleRate);
                                            newClip.DurationMillis = newClip.DurationSamples / SampleRate * 1000;
                                            newClip.DurationFrames = "0";

                                        }

                                        newClip.FadeIn = fd;
                                    }
                                }
                            }


                            // A fade-out comes from the lane just after this one. FadeType 2 takes
                            // Scale as its length when both lanes share the same edit-out, and
                            // takes its Id from Height rather than Width.
                            if (i < automationLanes.Count - 1)
                            {
                                if (automationLanes[i + 1].Kind == 1)
                                {
                                    if ((clipFades[automationLanes[i + 1].Length].FadeType == 2))
                                    {
                                        Fade fd = new Fade();

                                        if ((automationLanes[i].Pan == automationLanes[i + 1].Pan))
                                        {
                                            if (tempLWTrack.TimeBase == (int)TimeBaseType.Samples)
                                            {
                                                fd.Samples = (long)clipFades[automationLanes[i + 1].Length].Scale;
                                            }
                                            else
                                            {
                                                fd.Samples = (long)clipFades[automationLanes[i + 1].Length].Scale;
                                            }

                                            if (fd.Samples > 0)
                                            {
                                                fd.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fd.Samples, SampleRate);
                                                fd.Millis = fd.Samples / SampleRate * 1000;
                                                fd.TimeInFrames = "0";
                                                fd.MixGaindb = 0;

                                                fd.Alpha = 0;
                                                fd.Power = 1;
                                                fd.CutMillis = 0;

                                                fd.Id = clipFades[automationLanes[i + 1].Length].Height;
                                            }
                                        }

                                        newClip.FadeOut = fd;
                                    }
                                    else if (clipFades[automationLanes[i + 1].Length].FadeType == 1)
                                    {
                                        double tWL = 0;
                                        double ofs1 = 0;
                                        double ofs2 = 0;
                                        double ofs3 = 0;

                                        Fade fd = new Fade();

                                        // FadeType 1 applies when this clip's edit-out equals the
                                        // next lane's Pan minus its Tempo. The length is Scale
                                        // minus Scale times Opacity and minus Scale times
                                        // Brightness, each rounded. For example, Scale 1000 with
                                        // 0.25 for each gives 500 samples.
                                        if ((automationLanes[i].Pan == (automationLanes[i + 1].Pan - automationLanes[i + 1].Tempo)))
                                        {
                                            tWL = clipFades[automationLanes[i + 1].Length].Scale;

                                            if (clipFades[automationLanes[i + 1].Length].Opacity != 0)
                                            {
                                                ofs1 = Math.Round(tWL * clipFades[automationLanes[i + 1].Length].Opacity, 0);
                                            }
                                            else
                                            {
                                                ofs1 = 0;
                                            }

                                            if (clipFades[automationLanes[i + 1].Length].Brightness != 0)
                                            {
                                                ofs2 = Math.Round(tWL * clipFades[automationLanes[i + 1].Length].Brightness, 0);
                                            }
                                            else
                                            {
                                                ofs2 = 0;
                                            }
                                        }

                                        fd.Samples = (long)(tWL - ofs1 - ofs2);
                                        // With Brightness giving ofs2 = 250 and a next-lane Tempo
                                        // of 300, ofs3 is 50. This amount is added to both
                                        // edit-out and source-out.
                                        ofs3 = automationLanes[i + 1].Tempo - ofs2;

                                        if (fd.Samples > 0)
                                        {
                                            fd.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fd.Samples, SampleRate);
                                            fd.Millis = fd.Samples / SampleRate * 1000;
                                            fd.TimeInFrames = "0";
                                            fd.MixGaindb = 0;

                                            fd.Alpha = 0;
                                            // Power is 0 for this fade shape and 1 for the other
                                            // three.
                                            fd.Power = 0;
                                            fd.CutMillis = 0;

                                            fd.Id = clipFades[automationLanes[i + 1].Length].Height;

                                            newClip.EditOutSamples = (long)(newClip.EditOutSamples + ofs3);

                                            newClip.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(newClip.EditOutSamples, SampleRate);
                                            newClip.EditOutMillis = newClip.EditOutSamples / SampleRate * 1000;
                                            newClip.EditOutFrames = "0";

                                            if (newClip.EditOutSamples > EditOutLastSamples)
                                                EditOutLastSamples = newClip.EditOutSamples;

                                            if (newClip.EditOutMillis > AudioCalculations.CrossingMidnightCheck)
                                                CrossingMidnight++;

                                            newClip.SourceOutSamples = (long)(newClip.SourceOutSamples + ofs3);

                                            newClip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(newClip.SourceOutSamples, SampleRate);
                                            if (newClip.FileSampleRate > 0)
                                                newClip.SourceOutMillis = newClip.SourceOutSamples / newClip.FileSampleRate * 1000;
                                            else
                                                newClip.SourceOutMillis = newClip.SourceOutSamples / SampleRate * 1000;
                                            newClip.SourceOutFrames = "0";

                                            if (newClip.SourceInMillis > AudioCalculations.CrossingMidnightCheck)
                                                CrossingMidnight++;

                                            newClip.DurationSamples = newClip.EditOutSamples - newClip.EditInSamples;
                                            newClip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(newClip.DurationSamples, SampleRate);
                                            newClip.DurationMillis = newClip.DurationSamples / SampleRate * 1000;
                                            newClip.DurationFrames = "0";
                                        }

                                        newClip.FadeOut = fd;
                                    }
                                }
                            }

                    
                            // The clip gets the track's name after the track takes it. The
                            // project-wide AddClip comes last, and newClip.Nr was taken from
                            // ClipCount before this add.
                            tempLWTrack.AddClip(newClip);
                            newClip.TrackName = tempLWTrack.Name;


                            AddClip(newClip);

                        }
                    }

                }


                String fp = String.Empty;

                // A video track is only added when another track in videoTracks has a TmpNr equal
                // to this one's TmpNrOld. A TmpNr of 4128 is passed over for the 7.X, 11.x and 9.x
                // identifiers.
                foreach (Track videoTrack in videoTracks)
                {
                    if (videoTrack.TmpNr == 4128 && (FormatID == "Pro Tools 7.X" || FormatID == "Pro Tools 11.x" || FormatID.Equals("Pro Tools 9.x")))
                        continue;

                    Track lTr = videoTracks.Find(t => t.TmpNr == videoTrack.TmpNrOld);

                    if (lTr != null)
                    {
                        videoTrack.NrOld = lTr.Nr;
                        // NrOld records the partner track's number, and Nr continues the project's
                        // video track count. The clip search below matches clips by this new Nr.
                        videoTrack.Nr = VideoTrackCount + 1;

                        VideoTrackList.Add(videoTrack);



                        List<Clip> lVClips = VideoClipList.FindAll(c => c.TrackNr == videoTrack.Nr);

                        foreach (Clip vc in lVClips)
                        {
                            // The clip's Id picks its envelope entry. That entry's Count then
                            // indexes pendingRegionClips, whose Number is the old video file id
                            // searched for here.
                            EnvelopeEntry lTemp = pendingEnvelopes[vc.Id];
                            VideoFile lVF = FindVideoFileByIdOldInList(pendingRegionClips[pendingEnvelopes[vc.Id].Count].Number);

                            if (lVF == null)
                            {
                                lVF = new VideoFile();

                                // A missing video file takes its path from the clip's own region.
                                if (pendingRegionClips[pendingEnvelopes[vc.Id].Count].FileName.StartsWith("0/"))
                                    fp = pendingRegionClips[pendingEnvelopes[vc.Id].Count].FileName.Replace("0/", "");
                                else
                                    fp = pendingRegionClips[pendingEnvelopes[vc.Id].Count].FileName;

                                lVF.GetHeader(fp);

                                // New video files are numbered after those already listed, and
                                // FileIdOld keeps the region's Number for later lookups.
                                lVF.Nr = VideoFileList.Count + 1;
                                lVF.FileId = VideoFileList.Count + 1;
                                lVF.FileIdOld = pendingRegionClips[pendingEnvelopes[vc.Id].Count].Number;
                                VideoFileList.Add(lVF);
                            }

                            vc.File = lVF;

                            // When the header read fails, the path is rebuilt from the region's
                            // folder (FolderPath) and file name, with any "0/" removed.
                            if (lVF.StatusId == (int)WaveFileStatus.Error)
                            {
                                lVF.FilePath = pendingRegionClips[pendingEnvelopes[vc.Id].Count].FolderPath + Path.DirectorySeparatorChar + pendingRegionClips[pendingEnvelopes[vc.Id].Count].FileName;

                                if (lVF.FilePath.StartsWith("0/"))
                                    lVF.FilePath = lVF.FilePath.Replace("0/", "");
                            }

                            // For the 11.x, 12.x and 9.x identifiers, Release and Threshold are
                            // frame counts. Milliseconds are frames times 1000 divided by the
                            // region's Duration. For example, 50 frames with a Duration of 25 give
                            // 2000 ms, which is 96000 samples at 48000 Hz.
                            if (
                                FormatID == "Pro Tools 11.x" ||
                                FormatID == "Pro Tools 12.x"  ||
                                FormatID.Equals("Pro Tools 9.x")
                                )
                            {
                                vc.SourceInFrames = HelperMethods.ConvertDoubleToString(lTemp.Release);
                                vc.SourceInMillis = lTemp.Release * 1000 / pendingRegionClips[lTemp.Count].Duration;
                                vc.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(vc.SourceInMillis, 0);
                                vc.SourceInSamples = (long)(Math.Round(((vc.SourceInMillis / 1000) * SampleRate)));

                                vc.SourceOutFrames = HelperMethods.ConvertDoubleToString(lTemp.Threshold);
                                vc.SourceOutMillis = lTemp.Threshold * 1000 / pendingRegionClips[lTemp.Count].Duration;
                                vc.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(vc.SourceOutMillis, 0);
                                vc.SourceOutSamples = (long)(Math.Round(((vc.SourceOutMillis / 1000) * SampleRate)));

                                vc.DurationFrames = HelperMethods.ConvertDoubleToString(HelperMethods.ConvertStringToDouble(vc.SourceOutFrames) -
                                                                              HelperMethods.ConvertStringToDouble(vc.SourceInFrames));

                                vc.DurationMillis = (HelperMethods.ConvertStringToDouble(vc.DurationFrames)) * 1000 / pendingRegionClips[lTemp.Count].Duration;
                                vc.DurationTime = AudioCalculations.GetTimeMsecFromSamples(vc.DurationMillis, 0);
                                vc.DurationSamples = (long)(Math.Round(((vc.DurationMillis / 1000) * SampleRate)));

                                // EditInSamples is read as a frame count before it is overwritten
                                // with real samples two lines down, so this order must stay.
                                // Edit-out is then edit-in frames plus duration frames.
                                vc.EditInFrames = HelperMethods.ConvertDoubleToString(vc.EditInSamples);
                                vc.EditInMillis = HelperMethods.ConvertStringToDouble(vc.EditInFrames) * 1000 / pendingRegionClips[lTemp.Count].Duration;
                                vc.EditInTime = AudioCalculations.GetTimeMsecFromSamples(vc.EditInMillis, 0);
                                vc.EditInSamples = (long)(Math.Round(((vc.EditInMillis / 1000) * SampleRate)));

                                vc.EditOutFrames = HelperMethods.ConvertDoubleToString(HelperMethods.ConvertStringToDouble(vc.EditInFrames) +
                                                                              HelperMethods.ConvertStringToDouble(vc.DurationFrames));

                                vc.EditOutMillis = (HelperMethods.ConvertStringToDouble(vc.EditOutFrames)) * 1000 / pendingRegionClips[lTemp.Count].Duration;
                                vc.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(vc.EditOutMillis, 0);
                                vc.EditOutSamples = (long)(Math.Round(((vc.EditOutMillis / 1000) * SampleRate)));
                            }
                            else 
                            {
                                // For other identifiers, Release and Threshold are sample
                                // positions, timed by the clip's own rate when it has one and by
                                // the project rate otherwise.
                                vc.SourceInSamples = (long)lTemp.Release;

                                if (vc.FileSampleRate > 0)
                                {
                                    vc.SourceInMillis = vc.SourceInSamples / vc.FileSampleRate * 1000;
                                    vc.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(vc.SourceInSamples, vc.FileSampleRate);
                                    vc.SourceInFrames = "0";
                                }
                                else
                                {
                                    vc.SourceInMillis = vc.SourceInSamples / SampleRate * 1000;
                                    vc.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(vc.SourceInSamples, SampleRate);
                                    vc.SourceInFrames = "0";
                                }

                                vc.SourceOutSamples = (long)lTemp.Threshold;

                                if (vc.FileSampleRate > 0)
                                {
                                    vc.SourceOutMillis = vc.SourceOutSamples / vc.FileSampleRate * 1000;
                                    vc.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(vc.SourceOutSamples, vc.FileSampleRate);
                                    vc.SourceOutFrames = "0";
                                }
                                else
                                {
                                    vc.SourceOutMillis = vc.SourceOutSamples / SampleRate * 1000;
                                    vc.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(vc.SourceOutSamples, SampleRate);
                                    vc.SourceOutFrames = "0";
                                }
            
                                if (vc.FileSampleRate > 0)
                                {
                                    vc.EditInMillis = vc.EditInSamples / vc.FileSampleRate * 1000;
                                    vc.EditInTime = AudioCalculations.GetTimeMsecFromSamples(vc.EditInSamples, vc.FileSampleRate);
                                    vc.EditInFrames = "0";
                                }
                                else
                                {
                                    vc.EditInMillis = vc.EditInSamples / SampleRate * 1000;
                                    vc.EditInTime = AudioCalculations.GetTimeMsecFromSamples(vc.EditInSamples, SampleRate);
                                    vc.EditInFrames = "0";
                                }

                                // Duration is Threshold minus Release, and edit-out is edit-in
                                // plus that duration. For example, Release 48000 and Threshold
                                // 144000 give 96000 samples, and an edit-in of 0 gives an edit-out
                                // of 96000.
                                vc.DurationSamples = (long)(lTemp.Threshold - lTemp.Release);
                                if (vc.FileSampleRate > 0)
                                {
                                    vc.DurationMillis = vc.DurationSamples / vc.FileSampleRate * 1000;
                                    vc.DurationTime = AudioCalculations.GetTimeMsecFromSamples(vc.DurationSamples, vc.FileSampleRate);
                                }
                                else
                                {
                                    vc.DurationMillis = vc.DurationSamples / SampleRate * 1000;
                                    vc.DurationTime = AudioCalculations.GetTimeMsecFromSamples(vc.DurationSamples, SampleRate);
                                }


                                vc.EditOutSamples = vc.EditInSamples + vc.DurationSamples;

                                if (vc.FileSampleRate > 0)
                                {
                                    vc.EditOutMillis = vc.EditOutSamples / vc.FileSampleRate * 1000;
                                    vc.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(vc.EditOutSamples, vc.FileSampleRate);
                                }
                                else
                                {
                                    vc.EditOutMillis = vc.EditOutSamples / SampleRate * 1000;
                                    vc.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(vc.EditOutSamples, SampleRate);
                                }

                                vc.EditOutFrames = "0";
                            }
                        }
                    }
                }

                // Runs only after every audio and video clip has been added, so it sees the full
                // set.
                CalculateFirstAndLastEvent();

                // The reader and stream are closed only on this success path.
                bin.Close();
                lStream.Close();

                Fire_WriteLog(this, "Start timecode: " + ProjectLength + " / Editin first: " + EditInFirst + " / EditOut last: " + EditOutLast, false);

                return true;
            }
            catch (FileNotFoundException fe)
            {
                Fire_WriteLog(this, "File not found error while loading Pro Tools session: " + aFileName, true);
                Fire_WriteLog(this, fe.Message, true);

                return false;
            }
            catch (Exception ex)
            {
                // Any other failure while parsing, looking up or building is logged in two lines,
                // the file name and then the message.
                Fire_WriteLog(this, "Error while loading Pro Tools session: " + aFileName, true);
                Fire_WriteLog(this, ex.Message, true);

                return false;
            }
        }
    }
}
