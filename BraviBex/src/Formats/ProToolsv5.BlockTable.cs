/*
 * Writes a nested block table into a session stream, replaces listed bytes in names, decodes a
 * session stream with a running XOR key, and saves a memory stream to disk, alongside the small
 * record and predicate types the class uses. WriteClipBlock reads the class's blocks, blockCount,
 * SubRecords and VideoClipCount. It writes the table at a caller-given offset, then seeks back
 * twice to fill in header fields. The matcher and finder classes carry search state (folder name,
 * parent index, directory index, fade record) into predicate methods. Both WriteClipBlock and
 * DecryptStream report failures through Fire_WriteLog instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using BraviBex.Database.ProTools;
using BraviBex.Interfaces;
using System.Net;
using BraviBex.Model;
using System.Windows.Forms;

namespace BraviBex.Formats
{
    public partial class ProToolsv5 : Project
    {
        /// <summary>
        /// Every int and short goes through IPAddress.HostToNetworkOrder when swabApplied is set,
        /// which reverses its byte order on a little-endian host. Single bytes and name characters
        /// are written unchanged. The writer is left positioned at the end of the table on success.
        /// On failure it is left wherever the exception happened.
        /// </summary>
        private void WriteClipBlock(BinaryWriter bw, long startOffset, bool swabApplied, bool removeLastVideoClip)
        {
            byte version = 0x5a;
            int tmpLength = 0x00;
            short blockType;
            byte isFullPath = 0x00;

            string fName = string.Empty;

            long pt = 0;
            long pt2 = 0;

            try
            {
                //Goto block length marker
                bw.BaseStream.Position = 27;
                // The int at offset 27 receives startOffset itself, so a reader can find the
                // table. Convert.ToInt32 throws for offsets above int.MaxValue, and that exception
                // is logged by the catch below.
                tmpLength = Convert.ToInt32(startOffset);
                if (swabApplied)
                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                bw.Write(tmpLength);

                bw.BaseStream.Position = startOffset;

                //Write Header
                bw.Write(version);
                blockType = 2;
                if (swabApplied)
                    blockType = IPAddress.HostToNetworkOrder(blockType);
                bw.Write(blockType);

                // pt is the offset of the table's length field. The placeholder written next is
                // overwritten once the whole table is known, by seeking back to pt.
                pt = bw.BaseStream.Position;
                tmpLength = 0xe7;       //value must be corrected after writing blockTypes
                if (swabApplied)
                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                bw.Write(tmpLength);
                blockType = 2;
                if (swabApplied)
                    blockType = IPAddress.HostToNetworkOrder(blockType);
                bw.Write(blockType);
                // blockCount is a class field written as-is; nothing here checks it against
                // blocks.Count.
                tmpLength = blockCount;
                if (swabApplied)
                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                bw.Write(tmpLength);

                // maxn becomes the highest Level in blocks. With an empty list it stays 0, the
                // level loop below finds nothing, and the header is closed with no entries.
                int maxn = 0;
                for (int i = 0; i < blocks.Count; i++)
                {
                    if (blocks[i].Level > maxn)
                        maxn = blocks[i].Level;
                }

                // Blocks are emitted grouped by Level in ascending order, keeping list order
                // within a level. Blocks with a negative Level are never written.
                for (int j = 0; j <= maxn; ++j)
                {
                    for (int i = 0; i < blocks.Count; i++)
                    {
                        ChunkEntry bk = blocks[i];
                        // A block's own ChildCount entries are written right after its header. The
                        // loops below advance i past them, so each block is written once per level
                        // pass.
                        if (bk.Level == j)
                        {
                            // A block with Level 0x59 and BlockType 0x2429 gets a two-entry header
                            // with an extra 4180 record that points at the block's own start
                            // position; all other blocks get the one-entry form below.
                            if (bk.Level == 0x59 && bk.BlockType == 0x2429)
                            {
                                //New-Style Block Header
                                tmpLength = 2;
                                if (swabApplied)
                                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                bw.Write(tmpLength);
                                blockType = bk.BlockType;
                                if (swabApplied)
                                    blockType = IPAddress.HostToNetworkOrder(blockType);
                                bw.Write(blockType);
                                tmpLength = -1;
                                if (swabApplied)
                                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                bw.Write(tmpLength);

                                isFullPath = 0x00;
                                bw.Write(isFullPath);
                                tmpLength = 0x00;
                                if (swabApplied)
                                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                bw.Write(tmpLength);

                                //Write header block
                                blockType = 4180;
                                if (swabApplied)
                                    blockType = IPAddress.HostToNetworkOrder(blockType);
                                bw.Write(blockType);
                                tmpLength = Convert.ToInt32(bk.StartPosition);
                                if (swabApplied)
                                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                bw.Write(tmpLength);
                                isFullPath = 0x01;
                                bw.Write(isFullPath);
                                tmpLength = 0x00;
                                if (swabApplied)
                                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                bw.Write(tmpLength);
                            }
                            else
                            {
                                //New-Style Block Header
                                tmpLength = 1;
                                if (swabApplied)
                                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                bw.Write(tmpLength);
                                blockType = bk.BlockType;
                                if (swabApplied)
                                    blockType = IPAddress.HostToNetworkOrder(blockType);
                                bw.Write(blockType);
                                tmpLength = -1;
                                if (swabApplied)
                                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                bw.Write(tmpLength);
                                if (bk.BlockType == 0x1015 || bk.BlockType == 0x1054 || bk.BlockType == 0x1055 || bk.BlockType == 0x1058 ||
                                    bk.BlockType == 0x2009 || bk.BlockType == 0x2424 || bk.BlockType == 0x2426 || bk.BlockType == 0x242a)
                                {
                                    isFullPath = 0x01;
                                }
                                else
                                {
                                    isFullPath = 0x00;
                                }
                                bw.Write(isFullPath);
                                tmpLength = 0x00;
                                if (swabApplied)
                                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                bw.Write(tmpLength);
                            }

                            // ChildCount counts the block itself plus the entries that follow it
                            // in blocks. For example, ChildCount 3 at index k covers blocks[k],
                            // blocks[k+1] and blocks[k+2], whatever their Level.
                            tmpLength = bk.ChildCount;
                            if (swabApplied)
                                tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                            bw.Write(tmpLength);

                            // k keeps the parent's index because i is reused as the cursor. When
                            // the child loop ends, i is k+m-1, so the outer for resumes at k+m.
                            int m = bk.ChildCount;
                            int k = i;

                            // With ChildCount 0 this loop writes nothing and i stays k. Index k+l
                            // must stay inside blocks, or the exception ends the whole table
                            // write.
                            for (int l = 0; l < m; l++)
                            {
                                i = k + l;
                                bk = blocks[i];

                                //New-Style Block Header
                                isFullPath = 0x01;
                                bw.Write(isFullPath);
                                blockType = 4;
                                if (swabApplied)
                                    blockType = IPAddress.HostToNetworkOrder(blockType);
                                bw.Write(blockType);
                                blockType = 1;
                                if (swabApplied)
                                    blockType = IPAddress.HostToNetworkOrder(blockType);
                                bw.Write(blockType);

                                // Each child entry is a byte 1, shorts 4 and 1, and the child's
                                // StartPosition as an int. It is followed by the name record and a
                                // closing short 0.
                                tmpLength = Convert.ToInt32(bk.StartPosition);
                                if (swabApplied)
                                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                bw.Write(tmpLength);
                                isFullPath = 0x01;
                                bw.Write(isFullPath);
                                fName = bk.Name;
                                // The short carries the name length plus one and the int carries
                                // the plain length, both counted in characters. Convert.ToInt16
                                // throws for names of 32767 characters or more.
                                blockType = Convert.ToInt16(fName.Length + 1);
                                if (swabApplied)
                                    blockType = IPAddress.HostToNetworkOrder(blockType);
                                bw.Write(blockType);
                                tmpLength = fName.Length;
                                if (swabApplied)
                                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                bw.Write(tmpLength);
                                // The characters go through the BinaryWriter's own encoding. No
                                // terminator is written here; the byte 0 that follows ends the
                                // name record.
                                bw.Write(fName.ToCharArray());
                                isFullPath = 0x00;
                                bw.Write(isFullPath);
                                //End New-Style Block Header

                                blockType = 0x00;
                                if (swabApplied)
                                    blockType = IPAddress.HostToNetworkOrder(blockType);
                                bw.Write(blockType);
                            }

                            // bk is reset to the parent because the child loop left it pointing at
                            // the last child.
                            bk = blocks[k];
                            if (bk.BlockType == 0x2009)
                            {
                                // Only a 0x2009 parent with more than one child gets the extra
                                // per-clip records. The first child, l = 0, is never repeated
                                // here.
                                if (m > 1)
                                {
                                    for (int l = 1; l < m; l++)
                                    {
                                        // With removeLastVideoClip set and VideoClipCount above
                                        // zero, the record for the last child is not written. i is
                                        // still moved to k+m-1 so the outer loop skips that child
                                        // as well.
                                        if (removeLastVideoClip && VideoClipCount > 0 && l == m - 1)
                                        {
                                            i = k + m - 1;
                                            break;
                                        }
                                        i = k + l;
                                        bk = blocks[i];
                                        // Each per-clip record starts with an int 4, the short
                                        // 0x2009, an int -1 and a byte 1, followed by the clip's
                                        // ordinal l.
                                        tmpLength = 4;           // block size 0x04000000
                                        if (swabApplied)
                                            tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                        bw.Write(tmpLength);
                                        blockType = 0x2009;      // Blocktype in "New-Style" Block
                                        if (swabApplied)
                                            blockType = IPAddress.HostToNetworkOrder(blockType);
                                        bw.Write(blockType);
                                        tmpLength = -1;
                                        if (swabApplied)
                                            tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                        bw.Write(tmpLength);
                                        isFullPath = 0x01;
                                        bw.Write(isFullPath);
                                        tmpLength = l;              // 0x01|02|03|04|05 00 00 00 ( = 1|2|3|4|5 )
                                        if (swabApplied)
                                            tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                        bw.Write(tmpLength);
                                        blockType = 0x101d;      // Blocktype in "New-Style" Block
                                        if (swabApplied)
                                            blockType = IPAddress.HostToNetworkOrder(blockType);
                                        bw.Write(blockType);
                                        tmpLength = Convert.ToInt32(bk.StartPosition);
                                        if (swabApplied)
                                            tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                        bw.Write(tmpLength);
                                        isFullPath = 0x00;
                                        bw.Write(isFullPath);
                                        tmpLength = 0x00;
                                        if (swabApplied)
                                            tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                        bw.Write(tmpLength);

                                        // The 0x101d and 0x101c entries both point at the child's
                                        // StartPosition, each followed by a byte 0 and an int 0.
                                        blockType = 0x101c;      // Blocktype in "New-Style" Block
                                        if (swabApplied)
                                            blockType = IPAddress.HostToNetworkOrder(blockType);
                                        bw.Write(blockType);
                                        tmpLength = Convert.ToInt32(bk.StartPosition);
                                        if (swabApplied)
                                            tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                        bw.Write(tmpLength);
                                        isFullPath = 0x00;
                                        bw.Write(isFullPath);
                                        tmpLength = 0x00;
                                        if (swabApplied)
                                            tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                        bw.Write(tmpLength);

                                        blockType = 0x101a;         // Blocktype in "New-Style" Block
                                        if (swabApplied)
                                            blockType = IPAddress.HostToNetworkOrder(blockType);
                                        bw.Write(blockType);
                                        // The 0x101a entry points seven bytes past the child's
                                        // start. For a child at 1000 the written value is 1007.
                                        tmpLength = Convert.ToInt32(bk.StartPosition + 7);
                                        if (swabApplied)
                                            tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                        bw.Write(tmpLength);
                                        isFullPath = 0x01;
                                        bw.Write(isFullPath);
                                        tmpLength = 0x00;
                                        if (swabApplied)
                                            tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                        bw.Write(tmpLength);
                                        // The int 6 tells the reader that six type-4 entries
                                        // follow, and the loop below writes exactly six.
                                        tmpLength = 6;         // 0x06000000 ( = 6 )
                                        if (swabApplied)
                                            tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                        bw.Write(tmpLength);

                                        //6x New-Style Blöcke type=4
                                        int n = (l - 1) * 6 - 1;
                                        for (int o = 1; o <= 6; ++o)
                                        {
                                            ++n;
                                            //New-Style Block Header
                                            isFullPath = 0x01;
                                            bw.Write(isFullPath);
                                            blockType = 4;
                                            if (swabApplied)
                                                blockType = IPAddress.HostToNetworkOrder(blockType);
                                            bw.Write(blockType);
                                            blockType = 1;
                                            if (swabApplied)
                                                blockType = IPAddress.HostToNetworkOrder(blockType);
                                            bw.Write(blockType);
                                            // Sub-record entries use the same layout as the child
                                            // entries above, taking position and name from
                                            // SubRecords[n].
                                            tmpLength = Convert.ToInt32(SubRecords[n].StartPosition);
                                            if (swabApplied)
                                                tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                            bw.Write(tmpLength);
                                            isFullPath = 0x01;
                                            bw.Write(isFullPath);
                                            fName = SubRecords[n].Name;
                                            blockType = Convert.ToInt16(fName.Length + 1);
                                            if (swabApplied)
                                                blockType = IPAddress.HostToNetworkOrder(blockType);
                                            bw.Write(blockType);
                                            tmpLength = fName.Length;
                                            if (swabApplied)
                                                tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                                            bw.Write(tmpLength);
                                            bw.Write(fName.ToCharArray());
                                            isFullPath = 0x00;
                                            bw.Write(isFullPath);
                                            //End New-Style Block Header

                                            blockType = 0x00;
                                            if (swabApplied)
                                                blockType = IPAddress.HostToNetworkOrder(blockType);
                                            bw.Write(blockType);
                                        }
                                    }
                                    //End 6x New-Style Blöcke type=4
                                    //End New-Style Block Header
                                }
                            }
                        }
                    }
                }

                //Get end position of item block
                pt2 = bw.BaseStream.Position;

                //Write length of item block
                bw.BaseStream.Position = pt;
                // The stored length counts the bytes after the length field itself. If pt is 100
                // and the table ends at 400, the value written is 296.
                tmpLength = Convert.ToInt32(pt2 - pt - 4);
                if (swabApplied)
                    tmpLength = IPAddress.HostToNetworkOrder(tmpLength);
                bw.Write(tmpLength);

                // The position is restored to the end of the table, so later writes continue after
                // it rather than over the length field.
                bw.BaseStream.Position = pt2;
            }
            catch (Exception e)
            {
                // Any exception is logged as two entries and swallowed. The caller gets no signal,
                // and the stream keeps whatever was written before the failure.
                Fire_WriteLog(this, Descriptions.GetUiText(Descriptions.TextID.WriteProSessionBlock), true);
                Fire_WriteLog(this, e.Message, true);
            }
        } //End writeBlock

        //Remove forbidden Chars with the help of ANSI-Codes
        private string SanitizeName(string str)
        {
            // The name is turned into bytes using the system ANSI code page, and each listed byte
            // value becomes an underscore; the result is then read back with the same code page.
            Byte[] byteString = Encoding.Default.GetBytes(str);
            // Bytes are replaced one for one, so the byte count never changes. Only single bytes
            // from the listed set are touched.
            for (int l = 0; l < byteString.Length; ++l)
            {
                if (byteString[l] == 127 || byteString[l] == 164 || byteString[l] == 173 ||
                    byteString[l] == 175 || byteString[l] == 178 || byteString[l] == 179 ||
                    byteString[l] == 180 || byteString[l] == 181 || byteString[l] == 184 ||
                    byteString[l] == 185 || byteString[l] == 188 || byteString[l] == 189 ||
                    byteString[l] == 190 || byteString[l] == 208 || byteString[l] == 215 ||
                    byteString[l] == 221 || byteString[l] == 222 || byteString[l] == 240 ||
                    byteString[l] == 247 || byteString[l] == 253 || byteString[l] == 254)
                {
                    // Every matching byte becomes 95, which reads back as an underscore.
                    byteString[l] = 95; //underscore
                }
            }
            //End Remove forbidden Chars with the help of ANSI-Codes
            return Encoding.Default.GetString(byteString);
        }

        //Decode a ProTools session
        private MemoryStream DecryptStream(MemoryStream data)
        {
            // The input is read from its start and its bytes are XOR-ed, in order, with a key that
            // begins at 0 and grows by 35 per byte.
            try
            {
                byte[] buf = new byte[256];
                // sum_sn is a byte, so the additions wrap modulo 256. Bytes 0, 1, 2 and 8 are
                // XOR-ed with 0, 35, 70 and 24, since 280 wraps to 24.
                byte speed_sn = 35;
                byte sum_sn = 0;

                data.Position = 0;
                BinaryReader br = new BinaryReader(data);

                MemoryStream resulting = new MemoryStream();

                // ReadBytes returns an empty array at end of stream, which ends the loop. The last
                // chunk may be shorter than 256 bytes, and an empty input gives an empty result.
                buf = br.ReadBytes(256);
                while (buf.Length > 0)
                {
                    for (int i = 0; i < buf.Length; i++)
                    {
                        // The key is not reset between chunks, so the same running key continues
                        // across the whole stream, chunk boundaries included.
                        buf[i] ^= sum_sn;
                        sum_sn += speed_sn;
                    }

                    // After the loop, the result's Position sits at its end. SaveStreamToFile
                    // relies on exactly that position.
                    resulting.Write(buf, 0, buf.Length);
                    buf = br.ReadBytes(256);
                }

                // Closing the BinaryReader also closes the input stream, so data cannot be read
                // again after this call.
                br.Close();
                return resulting;
            }
            catch (Exception e)
            {
                Fire_WriteLog(this, Descriptions.GetUiText(Descriptions.TextID.ReadProSession), true);
                Fire_WriteLog(this, e.Message, true);
                // Failure is logged and reported to the caller only as null.
                return null;
            }
        }

        /// <summary>
        /// FileMode.Create replaces any existing file of that name.
        /// </summary>
        private void SaveStreamToFile(MemoryStream data, string filename)
        {
            FileStream file = new FileStream(filename, FileMode.Create);
            // GetBuffer returns the whole internal buffer, which can be larger than the written
            // data. Only the first Position bytes are saved, so data must be positioned at its
            // end, as DecryptStream leaves it.
            file.Write(data.GetBuffer(), 0, (int)data.Position);
            file.Close();
        }

        //Inner data structs
        private struct FolderEntry
        {
            public byte Kind;
            public int MarkerTime;
            public int ParentIndex;
            public string Name;
            public string FolderPath;
        }

        /// <summary>
        /// Entries for the block table that WriteClipBlock walks.
        /// </summary>
        class ChunkEntry : IComparable<ChunkEntry>
        {
            /// <summary>
            /// Written as the entry's short type code. The values 0x2009 and 0x2429 trigger the
            /// special layouts in WriteClipBlock.
            /// </summary>
            public short BlockType;
            /// <summary>
            /// Selects the pass of WriteClipBlock's level loop in which the entry is written.
            /// </summary>
            public int Level;
            /// <summary>
            /// Written as an int offset, so values above int.MaxValue fail the whole table write.
            /// </summary>
            public long StartPosition;
            public string Name;
            /// <summary>
            /// Counts the entry itself plus the entries that follow it in the list.
            /// </summary>
            public int ChildCount;
            public string Description;

            /// <summary>
            /// Orders by Level only. Entries with equal Level compare as equal, so an unstable sort
            /// such as List.Sort does not keep their relative order.
            /// </summary>
            public int CompareTo(ChunkEntry b)
            {
                return this.Level.CompareTo(b.Level);
            }
        }

        class FolderEntry2
        {
            public string FullPath;
            public string Folder;
            /// <summary>
            /// The match contexts below treat a ParentIndex of -1 or -2 as matching any parent.
            /// </summary>
            public int ParentIndex;
            public byte Flags;
            public int Depth;
        }

        struct DirEntry
        {
            public string DirectoryName;
            public string FileDirectory;
        }

        struct AudioClipSettings
        {
            public int TrackNr;
            public byte ClipKind;
            public string ClipName;
            public int AudioFileId;
            public int RegionIndex;
            public double EditInSamples;
            public double EditOutSamples;
            public double LengthSamples;
            public double Pitch;
            public double SourceInSamples;
            public double SourceOutSamples;
            public bool IsMuted;
            public bool IsLocked;
            public byte Fades;
        }

        struct AudioFile2
        {
            public int Index;
            public int FileId;
            public string Name;
            public double StartSeconds;
            public double SourceInSamples;
            public double SourceOutSamples;
        }

        class FadeFile
        {
            public string FolderPath;
            public string FileName;
            public byte TypeId;
            public int StartTime;
            public int ClipId;
            public int FadeKind;
            public int FileNr;
        }

        struct FileEntry
        {
            public int FileIndex;
            public int FolderIndex;
            public string FileName;
            public string FolderPath;
            public long DataOffset;
            public byte ChannelCount;
            public byte BitDepth;
            public double Volume;
            public double Pan;
            public byte FormatCode;
        }

        struct ClipGeometry
        {
            public int X;
            public int AudioFileId;
            public int FadeMode;
            public int FadeInId;
            public int FadeOutId;
            public double SourceInSamples;
            public double SourceOutSamples;
            public double LengthSamples;
            public double FadeStart;
            public double AnchorX;
            public double AnchorY;
            public double FadeInValue;
            public double CropRight;
        }

        // Distinct audio file directories of WriteProjectFile.
        private class AudioDirectoryList
        {
            /// <summary>
            /// Holds one entry per directory. AudioFileMatcher.Index indexes into this list.
            /// </summary>
            public System.Collections.Generic.List<DirEntry> dirList;
        }

        private class AudioFolderMatchContext
        {
            public AudioDirectoryList DirectoryList;
            public int parentIndex;
            public string folder;

            // Parents -1 and -2 match any parent, so only the name has to agree for those entries.
            public bool MatchesAudioFolder(FolderEntry2 entry)
            {
                // Folder names are compared with ==, which is ordinal and case-sensitive.
                return entry.Folder == folder && (entry.ParentIndex == parentIndex || entry.ParentIndex == -2 || entry.ParentIndex == -1);
            }
        }

        private class AudioFileMatcher
        {
            public AudioFolderMatchContext FolderContext;
            public AudioDirectoryList DirectoryContext;
            public int Index;

            // Reads Index on every call, so one predicate follows the current directory.
            public bool MatchesAudioDirectory(AudioFile file)
            {
                // Index must lie within dirList, otherwise the list indexer throws. The comparison
                // is ordinal and case-sensitive.
                return file.FileDirectory == DirectoryContext.dirList[Index].FileDirectory;
            }
        }

        // Distinct video file directories of WritePool.
        private class VideoDirectoryList
        {
            public System.Collections.Generic.List<DirEntry> dirList;
        }

        private class VideoFolderMatchContext
        {
            public VideoDirectoryList DirectoryList;
            public int parentIndex;
            public string folder;

            // Parents -1 and -2 match any parent, so only the name has to agree for those entries.
            public bool MatchesVideoFolder(FolderEntry2 entry)
            {
                return entry.Folder == folder && (entry.ParentIndex == parentIndex || entry.ParentIndex == -2 || entry.ParentIndex == -1);
            }
        }

        private class VideoFileMatcher
        {
            public VideoFolderMatchContext FolderContext;
            public VideoDirectoryList DirectoryContext;
            public int Index;

            public bool MatchesVideoDirectory(VideoFile file)
            {
                // Same rule as the audio matcher: Index must lie within dirList, and directories
                // must match exactly.
                return file.FileDirectory == DirectoryContext.dirList[Index].FileDirectory;
            }
        }

        // Clip predicates of WriteFadeClips for one entry of fadeRecords: the clip with the fade is
        // the one whose Id is ClipId, the neighbour whose fade-out it overlaps is the one before.
        private class FadeClipFinder
        {
            /// <summary>
            /// Must be set before any predicate runs; every method reads ClipId from it.
            /// </summary>
            public FadeFile fadeFile;

            /// <summary>
            /// All predicates that match ClipId find the same clip. The separate names only keep
            /// each lookup distinct.
            /// </summary>
            public bool IsFadeClip(Clip c) { return c.Id == fadeFile.ClipId; }
            /// <summary>
            /// Finds the clip whose Id is exactly one below ClipId. If no such Id exists, nothing
            /// matches, even when an earlier clip is present.
            /// </summary>
            public bool IsPrecedingFadeClip(Clip c) { return c.Id == fadeFile.ClipId - 1; }
            public bool IsFadeClipSecond(Clip c) { return c.Id == fadeFile.ClipId; }
            public bool IsFadeClipThird(Clip c) { return c.Id == fadeFile.ClipId; }
            public bool IsFadeClipFourth(Clip c) { return c.Id == fadeFile.ClipId; }
            // The neighbour of the second sub-record: its fade-out is clamped against the edit-in
            // of the clip IsFadeClipFourth finds.
            public bool IsFadeClipFifth(Clip c) { return c.Id == fadeFile.ClipId - 1; }
            public bool IsFadeClipSixth(Clip c) { return c.Id == fadeFile.ClipId; }
            public bool IsFadeClipSeventh(Clip c) { return c.Id == fadeFile.ClipId; }
            public bool IsPrecedingFadeClipAlt(Clip c) { return c.Id == fadeFile.ClipId - 1; }
            public bool IsFadeClipEighth(Clip c) { return c.Id == fadeFile.ClipId; }
        }

        /// <summary>
        /// Not used in this module
        /// </summary>
        public override bool LoadNewProject(Project aProject)
        {
            // Always returns false and never reads aProject.
            return false;
        }

        public override string DetectTimeSignature(string aFileName)
        {
            // Detects nothing and does not open the file; any file name gives an empty string.
            return string.Empty;
        }
    }
}
