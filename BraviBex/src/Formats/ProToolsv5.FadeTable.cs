/*
 * Writes a series of chunks into a project file stream. Each method seeks to an offset given by
 * the caller, records a ChunkEntry in the shared blocks list, and then writes bytes. Two methods
 * copy a hex string from the string table as raw bytes. The others build headers from a 0x5a
 * marker byte, a 16-bit value, a 32-bit length and a 16-bit block type, and each multi-byte value
 * is swapped to network order when bigEndian is set. WriteFadeClips is the only writer whose size
 * varies: it writes one entry per fadeRecords item, finds neighbouring clips in ClipList through
 * FadeClipFinder predicates, and patches two length fields once the end is known. Every method
 * catches its own exceptions and reports them through Fire_WriteLog, so a failure leaves the
 * stream partly written and the caller carries on.
 */
using System;
using System.IO;
using System.Media;
using System.Windows.Forms;
using BraviBex.Model;
using BraviBex;

namespace BraviBex.Formats
{
    public partial class ProToolsv5 : Model.Project
    {
        /// <summary>
        /// Registers a chunk entry at pos, then converts the string-table hex text into bytes, two
        /// hex digits per byte. A text of 2n characters gives n bytes. An odd length makes
        /// Substring throw on the last single character, after the earlier bytes are already
        /// written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void WriteHexSectionA(System.IO.BinaryWriter writer, long pos, bool bigEndian)
        {
            string hex = string.Empty;
            byte value = 0;
            try
            {
                // Every writer seeks to the absolute offset it is given and does not continue from
                // wherever the stream was left.
                writer.BaseStream.Position = pos;
                ChunkEntry block = new ChunkEntry();
                block.Level = 79;
                block.BlockType = 8354;
                block.Name = StringTable.Strings.Lookup(129180);
                block.StartPosition = pos;
                block.ChildCount = 1;
                block.Description = string.Empty;
                // blocks and blockCount live on the instance and collect the entries from each
                // writer. StartPosition records where this chunk's first byte sits.
                blocks.Add(block);
                blockCount++;
                hex = StringTable.Strings.Lookup(129242);
                string pair; int index = 0;
                // Example: the text "0A1F" writes byte 0x0A and then byte 0x1F. Convert.ToByte
                // with base 16 throws FormatException on a pair that is not hex, and the catch
                // below logs it.
                for (; index < hex.Length; index += 2) { pair = hex.Substring(index, 2); value = System.Convert.ToByte(pair, 16); writer.Write(value); }
            }
            catch (Exception ex)
            {
                // The exception is logged as a fixed string-table message followed by its text,
                // and is not rethrown, so the caller cannot tell that the write failed.
                Fire_WriteLog(this, StringTable.Strings.Lookup(129410), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Uses the same hex-to-bytes copy as WriteHexSectionA, with its own level, block type,
        /// entry name and hex string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void WriteHexSectionB(System.IO.BinaryWriter writer, long pos, bool bigEndian)
        {
            string hex = string.Empty;
            byte value = 0;
            try
            {
                writer.BaseStream.Position = pos;
                ChunkEntry block = new ChunkEntry();
                block.Level = 93;
                block.BlockType = 9473;
                block.Name = StringTable.Strings.Lookup(129512);
                block.StartPosition = pos;
                block.ChildCount = 1;
                block.Description = string.Empty;
                blocks.Add(block);
                blockCount++;
                hex = StringTable.Strings.Lookup(129538);
                string pair; int index = 0;
                for (; index < hex.Length; index += 2) { pair = hex.Substring(index, 2); value = System.Convert.ToByte(pair, 16); writer.Write(value); }
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(130074), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Writes two fixed headers back to back. The outer header is marker, 16-bit 1, length 0x0f
        /// and block type, which is 9 bytes. The list header is marker, 16-bit 1, length 6, block
        /// type and a 32-bit zero count, which is 13 bytes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void WriteTrackHeaders(System.IO.BinaryWriter writer, long pos, bool bigEndian)
        {
            byte marker = 0x5a;
            int intValue = 0;
            short shortValue;
            try
            {
                writer.BaseStream.Position = pos;
                ChunkEntry trackBlock = new ChunkEntry();
                trackBlock.Level = 86;
                trackBlock.BlockType = 9256;
                trackBlock.Name = StringTable.Strings.Lookup(130140);
                trackBlock.StartPosition = pos;
                trackBlock.ChildCount = 1;
                trackBlock.Description = string.Empty;
                blocks.Add(trackBlock);
                blockCount++;
                writer.Write(marker);
                shortValue = 1;
                // HostToNetworkOrder swaps bytes on a little-endian host. With bigEndian set, the
                // value 1 is written as 00 01. Without it, BinaryWriter writes the little-endian
                // form 01 00.
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // 0x0f = 15 counts the bytes after this length field: the 2-byte block type plus
                // the 13-byte list header that follows (1 + 2 + 4 + 2 + 4).
                intValue = 0x0f;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                // The block type is read back from the entry so that the chunk table and the
                // written bytes carry the same number.
                shortValue = trackBlock.BlockType;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                ChunkEntry listBlock = new ChunkEntry();
                listBlock.Level = 87;
                listBlock.BlockType = 4180;
                listBlock.Name = StringTable.Strings.Lookup(130200);
                // The list header starts right after the 9-byte outer header, at pos + 9.
                listBlock.StartPosition = writer.BaseStream.Position;
                listBlock.ChildCount = 1;
                listBlock.Description = string.Empty;
                blocks.Add(listBlock);
                blockCount++;
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // 6 covers the 2-byte block type and the 4-byte count that follow this field.
                intValue = 0x06;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = listBlock.BlockType;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // The count is zero, so this list carries no entries.
                intValue = 0x0;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(130234), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Uses the same two-header layout and lengths (15 and 6) as WriteTrackHeaders, with
        /// different levels, block types and entry names.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void WriteSecondaryTrackHeaders(System.IO.BinaryWriter writer, long pos, bool bigEndian)
        {
            byte marker = 0x5a;
            int intValue = 0;
            short shortValue;
            try
            {
                writer.BaseStream.Position = pos;
                ChunkEntry trackBlock = new ChunkEntry();
                trackBlock.Level = 91;
                trackBlock.BlockType = 9262;
                trackBlock.Name = StringTable.Strings.Lookup(130334);
                trackBlock.StartPosition = pos;
                trackBlock.ChildCount = 1;
                trackBlock.Description = string.Empty;
                blocks.Add(trackBlock);
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 0x0f;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = trackBlock.BlockType;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                ChunkEntry listBlock = new ChunkEntry();
                listBlock.Level = 92;
                listBlock.BlockType = 4184;
                listBlock.Name = StringTable.Strings.Lookup(130392);
                listBlock.StartPosition = writer.BaseStream.Position;
                listBlock.ChildCount = 1;
                listBlock.Description = string.Empty;
                blocks.Add(listBlock);
                blockCount++;
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 0x06;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = listBlock.BlockType;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 0x0;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(130424), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// This writes the fade-clip chunk: an outer header, a list header with the entry count,
        /// then one entry per fade file. Each entry holds two sub-records, or three for
        /// FadeKind 1. Both lengths are patched at the end.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void WriteFadeClips(System.IO.BinaryWriter writer, long pos, bool bigEndian)
        {
            byte marker = 0x5a;
            int intValue = 0;
            double samples = 0;
            short shortValue;
            byte flag = 0;
            string label = string.Empty;
            // The two positions mark where the placeholder lengths were written, so that they can
            // be overwritten after the loop once the end offset is known.
            long firstLengthPos = 0; // offset for data set length
            long endPos = 0;
            long secondLengthPos = 0; // offset for data set length
            // clip and fadeClip are reused across loop iterations and switch branches, so each
            // branch must assign them before reading.
            BraviBex.Model.Clip clip = null;
            BraviBex.Model.Clip fadeClip = null;
            try
            {
                writer.BaseStream.Position = pos;
                ChunkEntry trackBlock = new ChunkEntry();
                trackBlock.Level = 88;
                trackBlock.BlockType = 9257;
                trackBlock.Name = StringTable.Strings.Lookup(130522);
                trackBlock.StartPosition = pos;
                trackBlock.ChildCount = 1;
                trackBlock.Description = string.Empty;
                blocks.Add(trackBlock);
                blockCount++;
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // The outer length is written as 0x0f for now and replaced with the real size
                // after the loop.
                firstLengthPos = writer.BaseStream.Position;
                intValue = 0x0f;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = trackBlock.BlockType;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                ChunkEntry listBlock = new ChunkEntry();
                listBlock.Level = 89;
                listBlock.BlockType = 9257;
                listBlock.Name = StringTable.Strings.Lookup(130578);
                listBlock.StartPosition = writer.BaseStream.Position;
                listBlock.ChildCount = 1;
                listBlock.Description = string.Empty;
                blocks.Add(listBlock);
                blockCount++;
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // The list length starts at 6 and is patched after the loop in the same way as the
                // outer one.
                secondLengthPos = writer.BaseStream.Position;
                intValue = 0x06;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                // The list header writes the constant 4180 here instead of listBlock.BlockType,
                // which holds 9257.
                shortValue = 4180;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // The entry count is written before the loop. An empty fadeRecords list writes a
                // count of 0 and no entries, and the lengths are still patched.
                intValue = fadeRecords.Count;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                for (int index = 0; index < fadeRecords.Count; index++)
                {
                    // A fresh FadeClipFinder holds the current record, so that its predicate
                    // methods can be passed straight to ClipList.Find.
                    FadeClipFinder finder = new FadeClipFinder();
                    finder.fadeFile = fadeRecords[index];
                    ChunkEntry fadeBlock = new ChunkEntry();
                    fadeBlock.Level = 89;
                    fadeBlock.BlockType = 4180;
                    fadeBlock.Name = StringTable.Strings.Lookup(130612);
                    // Each entry records its own start offset in the stream, not the offset of the
                    // list.
                    fadeBlock.StartPosition = writer.BaseStream.Position;
                    fadeBlock.ChildCount = 1;
                    fadeBlock.Description = string.Empty;
                    // The list's child count grows by one per fade entry, so it ends at 1 plus
                    // fadeRecords.Count.
                    listBlock.ChildCount += 1;
                    blocks.Add(fadeBlock);
                    writer.Write(marker);
                    shortValue = 2;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    // The declared entry size depends on whether the entry has two or three
                    // sub-records. FadeKind 1 writes the extra record inside the if block
                    // further down.
                    if (finder.fadeFile.FadeKind == 1) intValue = 135;
                    else intValue = 94;
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 4178;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    label = fadeBlock.Name;
                    // label.Length counts characters, while Write(char[]) writes them in the
                    // writer's encoding. The prefix equals the byte count only when each character
                    // takes one byte.
                    intValue = label.Length;
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    writer.Write(fadeBlock.Name.ToCharArray());
                    // The sub-record count matches the branch taken below: 3 for FadeKind 1,
                    // otherwise 2.
                    if (finder.fadeFile.FadeKind == 1) intValue = 3;
                    else intValue = 2;
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    // Each sub-record is a 7-byte header (marker, 16-bit 1, length 0x22) plus 34
                    // bytes, 41 bytes in all. That is the gap between the declared entry sizes 135
                    // and 94.
                    writer.Write(marker);
                    shortValue = 1;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    intValue = 0x22;
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 4176;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    writer.Write(marker);
                    shortValue = 3;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    intValue = 0x18;
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 4175;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    shortValue = 0;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    // Only FadeKind 1, 2 and 3 set a value here. Any other value writes
                    // whatever intValue held from the previous field.
                    switch (finder.fadeFile.FadeKind)
                    {
                        // Example: ClipId 5 writes 4 for FadeKind 1 or 2 and writes 5 for FadeKind
                        // 3.
                        case 1: intValue = finder.fadeFile.ClipId - 1; break;
                        case 2: intValue = finder.fadeFile.ClipId - 1; break;
                        case 3: intValue = finder.fadeFile.ClipId; break;
                    }
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    flag = 0;
                    writer.Write(flag);
                    intValue = 0X0;
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    // intValue was just set to 0. When Find returns null, or FadeKind is not 1, 2
                    // or 3, that 0 is written as the position.
                    switch (finder.fadeFile.FadeKind)
                    {
                        case 1:
                            fadeClip = ClipList.Find(finder.IsFadeClip);

                            // Writes the earlier of two positions. One is the fade clip's
                            // EditInSamples. The other applies when the clip overlaps and a
                            // preceding clip is found, and is that clip's EditOutSamples minus its
                            // fade-out length. Example: EditOut 48000 with fade-out 4800 gives
                            // 43200, which wins over an EditIn of 44100.
                            if (fadeClip != null && fadeClip.OverlapInMillis > 0)
                            {
                                BraviBex.Model.Clip nextClip = ClipList.Find(finder.IsPrecedingFadeClip);
                                if (nextClip != null) samples = nextClip.EditOutSamples - nextClip.FadeOut.Samples;
                                // Convert.ToInt32 on a double rounds to the nearest integer and
                                // throws OverflowException beyond the int range. The outer catch
                                // logs that, and the chunk is left unpatched.
                                if (nextClip != null && samples < fadeClip.EditInSamples) intValue = System.Convert.ToInt32(samples);
                                else intValue = System.Convert.ToInt32(fadeClip.EditInSamples);
                            }
                            else if (fadeClip != null) intValue = System.Convert.ToInt32(fadeClip.EditInSamples);
                            // Per kind, the first record's flag is 3, 3 or 1 for kinds 1, 2 and 3.
                            // The second record writes 1, 1 and 3, so the two flags always differ
                            // for these kinds.
                            flag = 0x3;
                            break;
                        case 2:
                            clip = ClipList.Find(finder.IsFadeClipSecond);
                            if (clip != null) intValue = System.Convert.ToInt32(clip.EditOutSamples);
                            flag = 0x3;
                            break;
                        case 3:
                            clip = ClipList.Find(finder.IsFadeClipThird);
                            if (clip != null) intValue = System.Convert.ToInt32(clip.EditInSamples);
                            flag = 0x1;
                            break;
                    }
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    writer.Write(flag);
                    // Fixed trailer: 16-bit -2 (FF FE in big-endian), 16-bit 0, then bytes 1 and
                    // 0, then the per-kind flag below.
                    shortValue = -2;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    shortValue = 0;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    flag = 1;
                    writer.Write(flag);
                    flag = 0;
                    writer.Write(flag);
                    // In the first record only kind 3 ends with 1. Kinds 1 and 2, and any other
                    // kind, keep the 0 written just above.
                    switch (finder.fadeFile.FadeKind)
                    {
                        case 1: flag = 0; break;
                        case 2: flag = 0; break;
                        case 3: flag = 1; break;
                    }
                    writer.Write(flag);
                    // The second sub-record has the same 41-byte layout and differs only in the
                    // id, the looked-up position and the flags.
                    writer.Write(marker);
                    shortValue = 1;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    intValue = 0x22;
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 4176;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    writer.Write(marker);
                    shortValue = 3;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    intValue = 0x18;
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    shortValue = 4175;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    shortValue = 0;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    // For FadeKind 1 the loop index is written in place of a clip id. The clip
                    // id instead goes into the extra third record.
                    switch (finder.fadeFile.FadeKind)
                    {
                        case 1: intValue = index; break;
                        case 2: intValue = finder.fadeFile.ClipId; break;
                        case 3: intValue = finder.fadeFile.ClipId; break;
                    }
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    flag = 0;
                    writer.Write(flag);
                    intValue = 0x0;
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    switch (finder.fadeFile.FadeKind)
                    {
                        case 1:
                            // Uses the same clamp as the first record. It takes the smaller of
                            // clip.EditInSamples and the neighbour's EditOutSamples minus its
                            // fade-out, and falls back to EditInSamples when the neighbour is
                            // missing.
                            clip = ClipList.Find(finder.IsFadeClipFourth);
                            fadeClip = ClipList.Find(finder.IsFadeClipFifth);

                            if (fadeClip != null && clip != null)
                            {
                                samples = fadeClip.EditOutSamples - fadeClip.FadeOut.Samples;
                                if (samples < clip.EditInSamples) intValue = System.Convert.ToInt32(samples);
                                else intValue = System.Convert.ToInt32(clip.EditInSamples);
                            }
                            else if (clip != null) intValue = System.Convert.ToInt32(clip.EditInSamples);
                            flag = 0x1;
                            break;
                        case 2:
                            clip = ClipList.Find(finder.IsFadeClipSixth);
                            if (clip != null) intValue = System.Convert.ToInt32(clip.EditOutSamples);
                            flag = 0x1;
                            break;
                        case 3:
                            clip = ClipList.Find(finder.IsFadeClipSeventh);
                            if (clip != null) intValue = System.Convert.ToInt32(clip.EditInSamples);
                            flag = 0x3;
                            break;
                    }
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    writer.Write(flag);
                    shortValue = -2;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    shortValue = 0;
                    if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    writer.Write(shortValue);
                    flag = 1;
                    writer.Write(flag);
                    flag = 0;
                    writer.Write(flag);
                    switch (finder.fadeFile.FadeKind)
                    {
                        // This flips the first record's ending: kinds 1 and 2 end with 1, kind 3
                        // ends with 0, and any other kind keeps 0.
                        case 1: flag = 1; break;
                        case 2: flag = 1; break;
                        case 3: flag = 0; break;
                    }
                    writer.Write(flag);
                    // The third record appears only for kind 1. That is why kind 1 declares 3
                    // sub-records and an entry size 41 bytes larger.
                    if (finder.fadeFile.FadeKind == 1)
                    {
                        writer.Write(marker);
                        shortValue = 1;
                        if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        writer.Write(shortValue);
                        intValue = 0x22;
                        if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                        shortValue = 4176;
                        if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        writer.Write(shortValue);
                        writer.Write(marker);
                        shortValue = 3;
                        if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        writer.Write(shortValue);
                        intValue = 0x18;
                        if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                        shortValue = 4175;
                        if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        writer.Write(shortValue);
                        shortValue = 0;
                        if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        writer.Write(shortValue);
                        // Kind 1 writes the plain ClipId here, whereas its first record wrote
                        // ClipId - 1 and its second wrote the loop index.
                        intValue = finder.fadeFile.ClipId;
                        if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                        flag = 0;
                        writer.Write(flag);
                        intValue = 0x0;
                        if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                        fadeClip = ClipList.Find(finder.IsPrecedingFadeClipAlt);
                        clip = ClipList.Find(finder.IsFadeClipEighth);
                        if (fadeClip != null && clip != null)
                        {
                            // This uses the same clamp again for the third entry, which only
                            // FadeKind 1 writes. The neighbour here comes from
                            // IsPrecedingFadeClipAlt.
                            samples = fadeClip.EditOutSamples - fadeClip.FadeOut.Samples;
                            if (samples < clip.EditInSamples) intValue = System.Convert.ToInt32(samples);
                            else intValue = System.Convert.ToInt32(clip.EditInSamples);
                        }
                        else if (clip != null) intValue = System.Convert.ToInt32(clip.EditInSamples);
                        flag = 0x3;
                        if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        writer.Write(intValue);
                        writer.Write(flag);
                        shortValue = -2;
                        if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        writer.Write(shortValue);
                        shortValue = 0;
                        if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        writer.Write(shortValue);
                        flag = 1;
                        writer.Write(flag);
                        flag = 0;
                        writer.Write(flag);
                        // Writing the 0 flag twice ends this record with bytes 1, 0, 0. That keeps
                        // its length equal to the other records, which end with a per-kind flag.
                        writer.Write(flag);
                    }
                    // A closing byte 1 ends each entry after its last sub-record.
                    flag = 1;
                    writer.Write(flag);
                }
                // Both lengths are patched to the byte count from just past their own 4-byte field
                // to the end. Example: with an empty fadeRecords, the list length is 2 + 4 = 6 and
                // the outer length is 2 + 13 = 15, the same as the placeholders.
                endPos = writer.BaseStream.Position;
                writer.BaseStream.Position = firstLengthPos;
                intValue = System.Convert.ToInt32(endPos - firstLengthPos - 4);
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                writer.BaseStream.Position = secondLengthPos;
                intValue = System.Convert.ToInt32(endPos - secondLengthPos - 4);
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                // The position returns to the chunk's end so that a caller continuing from the
                // stream position lands after this chunk.
                writer.BaseStream.Position = endPos;
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(130618), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Writes one fixed 13-byte header: marker, 16-bit 1, length 6 (the block type plus the
        /// count that follow), block type 9252 and a zero count. The size never varies, so nothing
        /// is patched.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void WriteFooterChunk(System.IO.BinaryWriter writer, long pos, bool bigEndian)
        {
            byte marker = 0x5a;
            int intValue = 0;
            short shortValue;
            try
            {
                writer.BaseStream.Position = pos;
                ChunkEntry block = new ChunkEntry();
                block.Level = 84;
                block.BlockType = 9252;
                block.Name = StringTable.Strings.Lookup(130714);
                block.StartPosition = pos;
                block.ChildCount = 1;
                block.Description = string.Empty;
                blocks.Add(block);
                blockCount++;
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 0x06;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = block.BlockType;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 0x0;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(130766), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Uses the same fixed 13-byte layout as WriteFooterChunk, with level 85 and block type
        /// 9254.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void WriteFooterChunkAlt(System.IO.BinaryWriter writer, long pos, bool bigEndian)
        {
            byte marker = 0x5a;
            int intValue = 0;
            short shortValue;
            try
            {
                writer.BaseStream.Position = pos;
                ChunkEntry block = new ChunkEntry();
                block.Level = 85;
                block.BlockType = 9254;
                block.Name = StringTable.Strings.Lookup(130858);
                block.StartPosition = pos;
                block.ChildCount = 1;
                block.Description = string.Empty;
                blocks.Add(block);
                blockCount++;
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 0x06;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = block.BlockType;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 0x0;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(130906), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Uses the same fixed 13-byte layout again, with level 90 and block type 9258.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void WriteEndChunk(System.IO.BinaryWriter writer, long pos, bool bigEndian)
        {
            byte marker = 0x5a;
            int intValue = 0;
            short shortValue;
            try
            {
                writer.BaseStream.Position = pos;
                ChunkEntry block = new ChunkEntry();
                block.Level = 90;
                block.BlockType = 9258;
                block.Name = StringTable.Strings.Lookup(130994);
                block.StartPosition = pos;
                block.ChildCount = 1;
                block.Description = string.Empty;
                blocks.Add(block);
                blockCount++;
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 0x06;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = block.BlockType;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 0x0;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(131044), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
    }
}
