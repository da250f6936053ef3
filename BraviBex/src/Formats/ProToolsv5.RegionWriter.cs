/*
 * Writes binary session records into a BinaryWriter's stream, each starting at an offset the
 * caller gives. Most records share one layout: the marker byte 0x5A, a 16-bit value, a 32-bit
 * length counting the bytes after it, a 16-bit block type and then a payload. The four hex-chunk
 * records instead copy bytes from hex strings held in StringTable. Every method first appends a
 * ChunkEntry to the shared blocks list and increments blockCount, then writes, converting
 * multi-byte integers with IPAddress.HostToNetworkOrder when msb is true. WriteClipList writes
 * nested per-clip records with variable-width numbers and patches lengths and the clip count
 * afterwards; failures are logged through Fire_WriteLog, not rethrown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Runtime.CompilerServices;
using BraviBex.Model;

namespace BraviBex.Formats
{
    public partial class ProToolsv5 : Project
    {
        /// <param name="bw">The binary writer object containing the stream</param>
        /// <param name="start">The position of the current write head in the stream</param>
        /// <param name="msb">Is the binary media Most Significant Byte aware?</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHexChunkFirst(BinaryWriter bw, long start, bool msb)
        {
            // Writes one record whose bytes come entirely from a hex string looked up in the
            // string table, after listing it as a ChunkEntry. The bytes go out in string order, so
            // msb has no effect here. The stream is left just past the last byte written, and
            // nothing is returned.
            string sTag = string.Empty;
            byte val = 0x00;

            try
            {
                // Seeking to start means the record overwrites whatever bytes are already at that
                // offset rather than inserting before them.
                bw.BaseStream.Position = start;

                ChunkEntry pt5i = new ChunkEntry();

                pt5i.Level = 0x35;
                pt5i.BlockType = 0x2056;
                pt5i.Name = StringTable.Strings.Lookup(94280);
                pt5i.StartPosition = start;
                pt5i.ChildCount = 0x01;
                pt5i.Description = string.Empty;
                // The entry is added before any byte is written, so it stays in blocks and counted
                // in blockCount even if parsing the hex string later throws.
                this.blocks.Add(pt5i);
                this.blockCount++;

                sTag = StringTable.Strings.Lookup(94310);

                // Each pass takes two characters and parses them as one base-16 byte, so a string
                // such as "A0FF" writes 0xA0 then 0xFF. An odd-length string makes Substring throw
                // on the last character, and a non-hex pair makes Convert.ToByte throw. In either
                // case the bytes already written stay in the stream and the catch below runs.
                for (int i = 0; i < sTag.Length; i += 2)
                {
                    string t = sTag.Substring(i, 2);
                    val = Convert.ToByte(t, 16);
                    bw.Write(val);
                }
            }
            catch (Exception t)
            {
                // The error is logged twice, first as a fixed message and then as the exception
                // text. It is not rethrown, so the caller goes on to its next record.
                Fire_WriteLog(this, StringTable.Strings.Lookup(94490), true);
                Fire_WriteLog(this, t.Message, true);
            }
        }

        /// <param name="bw">The binary writer object containing the stream</param>
        /// <param name="start">The position of the current write head in the stream</param>
        /// <param name="msb">Is the binary media Most Significant Byte aware?</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHexChunkSecond(BinaryWriter bw, long start, bool msb)
        {
            // Follows the same steps as WriteHexChunkFirst, with its own level, block type, name
            // and hex string; the msb flag again changes nothing.
            string sTag = string.Empty;
            byte val = 0x00;

            try
            {
                bw.BaseStream.Position = start;

                ChunkEntry pt5i = new ChunkEntry();

                pt5i.Level = 0x21;
                pt5i.BlockType = 0x2024;
                pt5i.Name = StringTable.Strings.Lookup(94560);
                pt5i.StartPosition = start;
                pt5i.ChildCount = 0x01;
                pt5i.Description = string.Empty;
                this.blocks.Add(pt5i);
                this.blockCount++;

                sTag = StringTable.Strings.Lookup(94594);

                for (int i = 0; i < sTag.Length; i += 2)
                {
                    string t = sTag.Substring(i, 2);
                    val = Convert.ToByte(t, 16);
                    bw.Write(val);
                }
            }
            catch (Exception t)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(94646), true);
                Fire_WriteLog(this, t.Message, true);
            }
        }

        /// <param name="bw">The binary writer object containing the stream</param>
        /// <param name="start">The position of the current write head in the stream</param>
        /// <param name="msb">Is the binary media Most Significant Byte aware?</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteSessionHeader(BinaryWriter bw, long start, bool msb)
        {
            // Writes a fixed session record in the shared layout. Its payload is the block type,
            // then two runs of nine single bytes, each run preceded by its 32-bit count.
            byte header = 0x5A;
            int i32 = 0;
            short i16 = 0;
            byte val = 0x00;
            ChunkEntry pt5i;

            try
            {
                bw.BaseStream.Position = start;
                pt5i = new ChunkEntry();
                pt5i.Level = 0x3A;
                pt5i.BlockType = 0x2063;
                pt5i.Name = StringTable.Strings.Lookup(94720);
                pt5i.StartPosition = start;
                pt5i.ChildCount = 0x01;
                pt5i.Description = string.Empty;
                this.blocks.Add(pt5i);
                this.blockCount++;

                // The 0x5A marker opens the record, as it does in every record written with the
                // shared layout.
                bw.Write(header);

                i16 = 1;
                // HostToNetworkOrder reverses the bytes on a little-endian host. BinaryWriter
                // always writes little-endian, so with msb set the value lands in the stream
                // big-endian.
                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                bw.Write(i16);

                // The length counts every byte after this field: 2 (type) + 4 (count) + 9 bytes +
                // 4 (count) + 9 bytes = 28. It must change if the payload below changes.
                i32 = 28;
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);

                // The block type in the stream is read back from the ChunkEntry, so the listed
                // entry and the written bytes always agree.
                i16 = pt5i.BlockType;
                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                bw.Write(i16);

                // This 9 is the number of single bytes that follow, matching the nine writes below
                // it.
                i32 = 9;
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);

                val = 0x01;
                bw.Write(val);
                val = 0x00;
                bw.Write(val);
                bw.Write(val);
                bw.Write(val);
                val = 0x01;
                bw.Write(val);
                bw.Write(val);
                bw.Write(val);
                bw.Write(val);
                val = 0x00;
                bw.Write(val);

                // This second count of 9 again matches the nine single-byte writes that follow.
                i32 = 9;
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);

                val = 0x00;
                bw.Write(val);
                val = 0x01;
                bw.Write(val);
                val = 0x02;
                bw.Write(val);
                val = 0x03;
                bw.Write(val);
                val = 0x04;
                bw.Write(val);
                val = 0x06;
                bw.Write(val);
                val = 0x08;
                bw.Write(val);
                val = 0x05;
                bw.Write(val);
                val = 0x00;
                bw.Write(val);
            }
            catch (Exception t)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(94752), true);
                Fire_WriteLog(this, t.Message, true);
            }
        }

        /// <param name="bw">The binary writer object containing the stream</param>
        /// <param name="start">The position of the current write head in the stream</param>
        /// <param name="msb">Is the binary media Most Significant Byte aware?</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHexChunkThird(BinaryWriter bw, long start, bool msb)
        {
            // Follows the same hex-string procedure as WriteHexChunkFirst, with its own level,
            // block type and lookup keys.
            string sTag = string.Empty;
            byte val = 0x00;

            try
            {
                bw.BaseStream.Position = start;

                ChunkEntry pt5i = new ChunkEntry();

                pt5i.Level = 0x2B;
                pt5i.BlockType = 0x2031;
                pt5i.Name = StringTable.Strings.Lookup(94824);
                pt5i.StartPosition = start;
                pt5i.ChildCount = 0x01;
                pt5i.Description = string.Empty;
                this.blocks.Add(pt5i);
                this.blockCount++;

                sTag = StringTable.Strings.Lookup(94864);

                for (int i = 0; i < sTag.Length; i += 2)
                {
                    string t = sTag.Substring(i, 2);
                    val = Convert.ToByte(t, 16);
                    bw.Write(val);
                }
            }
            catch (Exception t)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(95044), true);
                Fire_WriteLog(this, t.Message, true);
            }
        }

        /// <param name="bw">The binary writer object containing the stream</param>
        /// <param name="start">The position of the current write head in the stream</param>
        /// <param name="msb">Is the binary media Most Significant Byte aware?</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHexChunkFourth(BinaryWriter bw, long start, bool msb)
        {
            // Follows the same hex-string procedure as WriteHexChunkFirst. The level is given in
            // decimal here (71, which is 0x47).
            string sTag = string.Empty;
            byte val = 0x00;

            try
            {
                bw.BaseStream.Position = start;

                ChunkEntry pt5i = new ChunkEntry();

                pt5i.Level = 71;
                pt5i.BlockType = 0x207D;
                pt5i.Name = StringTable.Strings.Lookup(95122);
                pt5i.StartPosition = start;
                pt5i.ChildCount = 0x01;
                pt5i.Description = string.Empty;
                this.blocks.Add(pt5i);
                this.blockCount++;

                sTag = StringTable.Strings.Lookup(95166);

                for (int i = 0; i < sTag.Length; i += 2)
                {
                    string t = sTag.Substring(i, 2);
                    val = Convert.ToByte(t, 16);
                    bw.Write(val);
                }
            }
            catch (Exception t)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(95222), true);
                Fire_WriteLog(this, t.Message, true);
            }
        }

        /// <param name="bw">The binary writer object containing the stream</param>
        /// <param name="start">The position of the current write head in the stream</param>
        /// <param name="msb">Is the binary media Most Significant Byte aware?</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteFrameRateHeader(BinaryWriter bw, long start, bool msb)
        {
            // Writes the frame-rate record in the shared layout. Its payload is a rate code taken
            // from FrameRateId, a flag byte, and four 32-bit values, one of which is the session
            // start converted to frames.
            byte header = 0x5A;
            int i32 = 0;
            short i16 = 0;
            byte val = 0x00;
            ChunkEntry pt5i;

            try
            {
                bw.BaseStream.Position = start;
                pt5i = new ChunkEntry();
                pt5i.Level = 0x32;
                pt5i.BlockType = 0x204D;
                pt5i.Name = StringTable.Strings.Lookup(95308);
                pt5i.StartPosition = start;
                pt5i.ChildCount = 0x01;
                pt5i.Description = string.Empty;
                this.blocks.Add(pt5i);
                this.blockCount++;

                bw.Write(header);

                i16 = 2;
                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                bw.Write(i16);

                // The length is 23 bytes: 2 (type) + 4 (rate code) + 1 (flag byte) + 4 × 4 (the
                // trailing integers).
                i32 = 23;
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);

                i16 = pt5i.BlockType;
                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                bw.Write(i16);

                // Ids 0–5 and 10 map to the listed codes. Any other id, including 6–9 and
                // negatives, falls to the default of 2, the same code as id 1.
                switch (FrameRateId)
                {
                    case 0: i32 = 1; break;
                    case 1: i32 = 2; break;
                    case 2: i32 = 3; break;
                    case 3: i32 = 5; break;
                    case 4: i32 = 7; break;
                    case 5: i32 = 8; break;
                    case 10: i32 = 9; break;
                    default: i32 = 2; break;
                }
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);

                val = 0x01;
                bw.Write(val);

                i32 = 0;
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);

                // GetFramesFromMillis receives the raw FrameRateId, not the code mapped above. The
                // (int) cast drops any fractional frame toward zero.
                i32 = (int)AudioCalculations.GetFramesFromMillis((double)SessionStart, FrameRateId);
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);

                i32 = 4;
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);

                i32 = 1;
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);
            }
            catch (Exception t)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(95346), true);
                Fire_WriteLog(this, t.Message, true);
            }
        }

        /// <param name="bw">the binary stream writer object</param>
        /// <param name="start">the offset of the stream to begin writing</param>
        /// <param name="msb">true if binary media is most significant byte first, false if least</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteClipList(BinaryWriter bw, long start, bool msb)
        {
            // Writes the clip list: an outer record holding a clip count, followed by one pair of
            // nested records per clip. Names and variable-width numbers make each clip's size
            // vary, so every length is written as a placeholder and patched once the real end
            // position is known.
            byte header = 0x5A;
            int i32 = 0;
            double dubC = 0.0;
            double dubOver = 0.0;
            short i16 = 0;
            byte val = 0x00;
            string sTrackType = string.Empty;
            long pos0 = 0;
            long pos1 = 0;
            long pos2 = 0;
            long pos3 = 0;
            long pos4 = 0;
            long pos5 = 0;
            int clipItemCount = 0;
            byte inFlag = 0, lenFlag = 0, pad1 = 0, pad2 = 0;
            byte bb1 = 0, bb2 = 0, bb3 = 0, bb4 = 0, bb5 = 0, bb6 = 0, bb7 = 0, bb8 = 0;

            ChunkEntry pt5i;
            int i;
            Track tt;
            Clip cc, cp, cn;

            try
            {
                bw.BaseStream.Position = start;

                pt5i = new ChunkEntry();
                pt5i.Level = 0x04;
                pt5i.BlockType = 0x100B;
                pt5i.Name = StringTable.Strings.Lookup(95424);
                pt5i.StartPosition = start;
                pt5i.ChildCount = 0x01;
                pt5i.Description = string.Empty;
                this.blocks.Add(pt5i);
                this.blockCount++;

                bw.Write(header);
                i16 = 1;
                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                bw.Write(i16);

                // pos0 holds the position of the list's length field so it can be patched after
                // all clips are written. The initial 6 (type + count) is only right when no clip
                // bytes follow.
                pos0 = bw.BaseStream.Position;
                i32 = 6;
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);

                i16 = pt5i.BlockType;
                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                bw.Write(i16);

                // The count written here is provisional and is overwritten later with the number
                // of clips that did not fail. When ClipCount is 0 the block below is skipped, and
                // the record stays at length 6 with a count of 0.
                clipItemCount = ClipCount;
                i32 = clipItemCount;
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);

                if (clipItemCount > 0)
                {
                    // Clips are visited track by track, in list order. The neighbours cp and cn
                    // are looked up only within the same track, so a track's first clip has no
                    // previous clip and its last clip has no next one.
                    for (i = 0; i < TrackList.Count; i++)
                    {
                        tt = TrackList[i];

                        for (int k = 0; k < tt.ClipCount; k++)
                        {
                            inFlag = 0x00; lenFlag = 0x00; pad1 = 0x00; pad2 = 0x00;
                            cc = tt.ClipList[k];
                            pos5 = bw.BaseStream.Position;   // Start of this clip record
                            // A failing clip is logged with its name and the loop moves on to the
                            // next clip. The write head returns to the clip's start so the next
                            // clip overwrites its bytes, and the clip count is reduced.
                            try
                            {
                                cp = null;
                                cn = null;
                                if (k > 0) cp = tt.ClipList[k - 1];
                                if (k < tt.ClipCount - 1) cn = tt.ClipList[k + 1];

                                bw.Write(header); // 5A
                                i16 = 1;
                                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                                bw.Write(i16);  // 0100

                                // pos1 is the outer record's length field (type 0x1008). The 52
                                // written here is overwritten with the measured size further down.
                                pos1 = bw.BaseStream.Position;   // Remember position of the last byte
                                i32 = 52;
                                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                                bw.Write(i32);  // 34000000 placeholder

                                i16 = 0x1008;
                                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                                bw.Write(i16);  // 08 10

                                bw.Write(header); // 5A
                                i16 = 5;
                                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                                bw.Write(i16);  // 0500

                                // pos2 is the length field of the inner record (type 0x1007),
                                // which sits nested inside the outer one. The 39 is likewise
                                // replaced by the measured size.
                                pos2 = bw.BaseStream.Position;   // Remember position of the last byte
                                i32 = 39;
                                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                                bw.Write(i32);

                                i16 = 0x1007;
                                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                                bw.Write(i16);  // 07 10

                                // Write clip name
                                sTrackType = SanitizeName(cc.Name);
                                // The prefix is the character count of the sanitized name, and the
                                // characters themselves go out through the writer's encoding.
                                i32 = sTrackType.Length;
                                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                                bw.Write(i32);
                                bw.Write(sTrackType.ToCharArray());

                                val = 0x00;
                                bw.Write(val);

                                // This picks the source start. With an incoming overlap and a
                                // previous clip that has a fade-out, dubOver is the previous
                                // clip's EditOutSamples minus its fade samples. If that lies
                                // before this clip's EditInSamples, the start moves back by the
                                // difference. Example: SourceIn 1000, EditIn 5000, previous
                                // EditOut 5200, fade 400 gives dubOver 4800 and dubC = 1000 − 5000
                                // + 4800 = 800.
                                if (cc.OverlapInMillis > 0.0 && cp != null && cp.FadeOut != null)
                                {
                                    dubOver = cp.EditOutSamples - cp.FadeOut.Samples;
                                    if (dubOver < cc.EditInSamples)
                                    {
                                        dubC = (cc.SourceInSamples - cc.EditInSamples) + dubOver;
                                    }
                                    else
                                    {
                                        dubC = cc.SourceInSamples;
                                    }
                                }
                                else
                                {
                                    dubC = cc.SourceInSamples;
                                }

                                // This splits the value into base-256 digits, bb4 highest and bb1
                                // lowest. For 70000: bb3 = 1 (leaving 4464), bb2 = 17 (leaving
                                // 112), bb1 = 112. Convert.ToByte rounds to nearest and throws
                                // past 255, so a value of 2^32 or more throws into the per-clip
                                // catch.
                                if (dubC >= 16777216.0)
                                {
                                    bb4 = Convert.ToByte(Math.Floor(dubC / 16777216.0));
                                    dubC -= 16777216 * bb4;
                                }
                                else
                                {
                                    bb4 = 0x00;
                                }

                                if (dubC >= 65536.0)
                                {
                                    bb3 = Convert.ToByte(Math.Floor(dubC / 65536.0));
                                    dubC -= 65536 * bb3;
                                }
                                else
                                {
                                    bb3 = 0x00;
                                }

                                if (dubC >= 256.0)
                                {
                                    bb2 = Convert.ToByte(Math.Floor(dubC / 256.0));
                                    dubC -= 256 * bb2;
                                }
                                else
                                {
                                    bb2 = 0x00;
                                }

                                bb1 = Convert.ToByte(dubC);

                                // The flag is 16 times the number of significant bytes: 70000
                                // gives 48, meaning three bytes. A start of zero gives flag 0, and
                                // no bytes are written for that field.
                                if (bb4 > 0x00) inFlag = 64;
                                else if (bb3 > 0x00) inFlag = 48;
                                else if (bb2 > 0x00) inFlag = 32;
                                else if (bb1 > 0x00) inFlag = 16;

                                // The length starts from DurationSamples and is widened by the
                                // same incoming gap that moved the start back. That is 200 in the
                                // example above, so the start and the end stay consistent.
                                dubC = cc.DurationSamples;

                                if (cc.OverlapInMillis > 0.0 && cp != null && cp.FadeOut != null)
                                {
                                    dubOver = cp.EditOutSamples - cp.FadeOut.Samples;
                                    if (dubOver < cc.EditInSamples) dubC += cc.EditInSamples - dubOver;
                                }

                                // Outgoing overlap with a next clip: if EditOut minus the fade
                                // lies before the next clip's EditIn, the fade samples are
                                // subtracted from the length. Otherwise the gap next EditIn −
                                // EditOut is added, which can be negative. Example: EditOut 9000,
                                // fade 300, next EditIn 8800 gives 8700 < 8800, so the length
                                // drops by 300. With no next clip the length is unchanged.
                                if (cc.OverlapOutMillis > 0.0 && cc.FadeOut != null)
                                {
                                    dubOver = cc.EditOutSamples - cc.FadeOut.Samples;
                                    if (cn != null && cc.FadeOut != null && dubOver < cn.EditInSamples)
                                        dubC -= cc.FadeOut.Samples;
                                    else if (cn != null) dubC += (cn.EditInSamples - cc.EditOutSamples);
                                }

                                // Same base-256 split as for the start, applied to the length,
                                // with bb8 highest and bb5 lowest.
                                if (dubC >= 16777216.0)
                                {
                                    bb8 = Convert.ToByte(Math.Floor(dubC / 16777216.0));
                                    dubC -= 16777216 * bb8;
                                }
                                else
                                {
                                    bb8 = 0x00;
                                }

                                if (dubC >= 65536.0)
                                {
                                    bb7 = Convert.ToByte(Math.Floor(dubC / 65536.0));
                                    dubC -= 65536 * bb7;
                                }
                                else
                                {
                                    bb7 = 0x00;
                                }

                                if (dubC >= 256.0)
                                {
                                    bb6 = Convert.ToByte(Math.Floor(dubC / 256.0));
                                    dubC -= 256 * bb6;
                                }
                                else
                                {
                                    bb6 = 0x00;
                                }

                                bb5 = Convert.ToByte(dubC);

                                if (bb8 > 0x00) lenFlag = 64;
                                else if (bb7 > 0x00) lenFlag = 48;
                                else if (bb6 > 0x00) lenFlag = 32;
                                else if (bb5 > 0x00) lenFlag = 16;

                                pad1 = 0x00;
                                pad2 = 0x00;

                                // Two zero pad bytes come first, then the length flag, then the
                                // start flag. Each flag tells how many digit bytes follow for its
                                // field.
                                bw.Write(pad2);
                                bw.Write(pad1);
                                bw.Write(lenFlag);
                                bw.Write(inFlag);

                                // Digits are written lowest first, in the number given by the
                                // flag, so 70000 goes out as 0x70, 0x11, 0x01. All start digits
                                // precede all length digits.
                                if (inFlag >= 0x10 && inFlag < 0x20) { bw.Write(bb1); }
                                else if (inFlag >= 0x20 && inFlag < 0x30) { bw.Write(bb1); bw.Write(bb2); }
                                else if (inFlag >= 0x30 && inFlag < 0x40) { bw.Write(bb1); bw.Write(bb2); bw.Write(bb3); }
                                else if (inFlag >= 0x40) { bw.Write(bb1); bw.Write(bb2); bw.Write(bb3); bw.Write(bb4); }

                                if (lenFlag >= 0x10 && lenFlag < 0x20) { bw.Write(bb5); }
                                else if (lenFlag >= 0x20 && lenFlag < 0x30) { bw.Write(bb5); bw.Write(bb6); }
                                else if (lenFlag >= 0x30 && lenFlag < 0x40) { bw.Write(bb5); bw.Write(bb6); bw.Write(bb7); }
                                else if (lenFlag >= 0x40) { bw.Write(bb5); bw.Write(bb6); bw.Write(bb7); bw.Write(bb8); }

                                // A fixed trailer closes the inner record: the 16-bit values −2,
                                // −1 and 0, then one zero byte.
                                i16 = -2;
                                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                                bw.Write(i16);
                                i16 = -1;
                                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                                bw.Write(i16);
                                i16 = 0;
                                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                                bw.Write(i16);
                                val = 0x00;
                                bw.Write(val);

                                pos3 = bw.BaseStream.Position;  // Remember position of the last byte
                                bw.BaseStream.Position = pos2;

                                // The inner length counts the bytes from just after its own length
                                // field up to pos3. The head then returns to pos3 to continue
                                // writing.
                                i32 = Convert.ToInt32(pos3 - pos2 - 4);
                                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                                bw.Write(i32);

                                bw.BaseStream.Position = pos3;

                                // The file reference is FileId minus one, so FileId 1 is written
                                // as 0. A clip with no file also writes 0, the same value as the
                                // first file.
                                if (cc.File != null) i32 = cc.File.FileId - 1;
                                else i32 = 0;

                                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                                bw.Write(i32); // Write reference ID to the audio file - starts at 0

                                pos4 = bw.BaseStream.Position;   // Remember position of the last byte
                                bw.BaseStream.Position = pos1;   // Seek to the first data point of the first header

                                // The outer length covers the inner record plus the 4-byte file
                                // reference, measured from just after the field at pos1 up to
                                // pos4.
                                i32 = Convert.ToInt32(pos4 - pos1 - 4);
                                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                                bw.Write(i32);

                                bw.BaseStream.Position = pos4; // Get back to the last byte
                            }
                            catch (Exception e2)
                            {
                                Fire_WriteLog(this, StringTable.Strings.Lookup(95462) + cc.Name, true);
                                Fire_WriteLog(this, e2.Message, true);
                                bw.BaseStream.Position = pos5;
                                clipItemCount--;
                            }
                        }
                    }

                    // Bookmark this write position
                    pos2 = bw.BaseStream.Position;

                    // Go back and write in the Next Item value;
                    bw.BaseStream.Position = pos0;
                    // pos2 is reused here as the end-of-list bookmark. Failed clips were rewound
                    // to their pos5, so the bytes of a failed last clip lie beyond this point and
                    // are not counted in the length.
                    i32 = Convert.ToInt32(pos2 - pos0 - 4);
                    if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                    bw.Write(i32);

                    // The clip count follows the 4-byte length and the 2-byte type code.
                    bw.BaseStream.Position = pos0 + 6;
                    // This is the final count: ClipCount minus one for each clip whose write
                    // threw.
                    i32 = clipItemCount;
                    if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                    bw.Write(i32);

                    // Returning to the end leaves the stream positioned after the whole list for
                    // whatever writes next.
                    bw.BaseStream.Position = pos2;
                }
            }
            catch (Exception e)
            {
                // Anything thrown outside the per-clip try, such as the header writes or the final
                // patching, lands here. In that case the list's length and count may still hold
                // their provisional values.
                Fire_WriteLog(this, StringTable.Strings.Lookup(95532), true);
                Fire_WriteLog(this, e.Message, true);
            }
        }

        /// <param name="bw">The binary writer object containing the stream</param>
        /// <param name="start">The position of the current write head in the stream</param>
        /// <param name="msb">Is the binary media Most Significant Byte aware?</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteSummaryRecordA(BinaryWriter bw, long start, bool msb)
        {
            // Writes a header-only record in the shared layout. Its length is 6: the 2-byte type
            // plus a single 32-bit zero.
            byte header = 0x5A;
            int i32 = 0;
            short i16 = 0;
            ChunkEntry pt5i;

            try
            {
                bw.BaseStream.Position = start;
                pt5i = new ChunkEntry();
                pt5i.Level = 0x5E;
                pt5i.BlockType = 0x2504;
                pt5i.Name = StringTable.Strings.Lookup(95610);
                pt5i.StartPosition = start;
                pt5i.ChildCount = 0x01;
                pt5i.Description = string.Empty;
                this.blocks.Add(pt5i);
                this.blockCount++;

                bw.Write(header);

                i16 = 1;
                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                bw.Write(i16);

                i32 = 6;
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);

                i16 = pt5i.BlockType;
                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                bw.Write(i16);

                i32 = 0;
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);
            }
            catch (Exception t)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(95654), true);
                Fire_WriteLog(this, t.Message, true);
            }
        }

        /// <param name="bw">The binary writer object containing the stream</param>
        /// <param name="start">The position of the current write head in the stream</param>
        /// <param name="msb">Is the binary media Most Significant Byte aware?</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteSummaryRecordB(BinaryWriter bw, long start, bool msb)
        {
            // Has the same shape as WriteSummaryRecordA, with a different level, block type and
            // name.
            byte header = 0x5A;
            int i32 = 0;
            short i16 = 0;
            ChunkEntry pt5i;

            try
            {
                bw.BaseStream.Position = start;
                pt5i = new ChunkEntry();
                pt5i.Level = 0x53;
                pt5i.BlockType = 0x2422;
                pt5i.Name = StringTable.Strings.Lookup(95738);
                pt5i.StartPosition = start;
                pt5i.ChildCount = 0x01;
                pt5i.Description = string.Empty;
                this.blocks.Add(pt5i);
                this.blockCount++;

                bw.Write(header);

                i16 = 1;
                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                bw.Write(i16);

                // The 6 counts the 2-byte block type plus the 4-byte zero written below.
                i32 = 6;   //length
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);

                i16 = pt5i.BlockType;
                if (msb) i16 = IPAddress.HostToNetworkOrder(i16);
                bw.Write(i16);

                i32 = 0;
                if (msb) i32 = IPAddress.HostToNetworkOrder(i32);
                bw.Write(i32);
            }
            catch (Exception t)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(95776), true);
                Fire_WriteLog(this, t.Message, true);
            }
        }
    }
}
