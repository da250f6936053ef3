/*
 * Writes fixed-content blocks of a project file at caller-chosen offsets. Each method moves the
 * writer's stream to its offset and adds a ChunkEntry to the shared blocks list, incrementing
 * blockCount with it. The entry holds the level, the block type, a looked-up name, the start
 * position and one child. The method then emits a hex string fetched from StringTable as raw
 * bytes. Placement depends only on the offset, while call order decides the order of entries in
 * blocks. Only WriteBlockType26 varies its bytes, choosing between two patterns by isStereo, and
 * every method reports failures through Fire_WriteLog instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using System.Runtime.CompilerServices;
using BraviBex.Model;

namespace BraviBex.Formats
{
    public partial class ProToolsv5 : Project
    {
        #region helper methods
        /// <summary>
        /// Seeks to offset, records an index entry for Level 21 / BlockType 8211, then writes a
        /// stored hex pattern as raw bytes starting at offset. It returns nothing, and on any
        /// exception it logs and returns, leaving the stream wherever the last successful write put
        /// it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType21(BinaryWriter bw, long offset, bool changed)
        {

            // b is reused for every byte the loop decodes, and s starts empty so it is never
            // unassigned if the lookup throws.
            string s = string.Empty; byte b;
            try
            {
                // Seeking first puts the bytes at offset no matter where earlier writes left the
                // stream; they overwrite existing bytes there and do not insert.
                bw.BaseStream.Position = offset;

                // The entry records where the block starts, and StartPosition equals the offset
                // the bytes begin at.
                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 21;
                cRow.BlockType = 8211;
                cRow.Name = StringTable.Strings.Lookup(110326);
                cRow.StartPosition = offset;
                // ChildCount is fixed at 1 for these blocks, and Description stays empty.
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                // The entry is added before any byte is written, so it remains in blocks even if
                // decoding the pattern later throws.
                blocks.Add(cRow);
                // blockCount moves in step with blocks; each method here adds exactly one entry
                // and one count.
                blockCount++;

                // The pattern is a string of hex digit pairs, and each pair becomes one byte, so
                // an N-character string writes N/2 bytes.
                s = StringTable.Strings.Lookup(110384);
                string st;
                // Example: for a string "0A1F", i=0 takes "0A" and writes 10, then i=2 takes "1F"
                // and writes 31. Two bytes are written and the stream ends at offset+2.
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    // With an odd-length string the final Substring asks for two characters past
                    // the end and throws, after the earlier pairs are already written.
                    st = s.Substring(i, 2);
                    // Base 16 parsing accepts upper- and lower-case digits, and a pair with a
                    // non-hex character throws FormatException, which ends the loop.
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // Two log lines are written, a fixed looked-up message and then the exception
                // text. The exception is not rethrown, so the caller carries on with the next
                // block.
                Fire_WriteLog(this, StringTable.Strings.Lookup(110580), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps as WriteBlockType21, with Level 51 and BlockType 8272.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType51(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty;byte b ;
            try
            {
                // The seek is the only positioning step, and the byte loop then advances the
                // stream by one byte per write.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 51;
                cRow.BlockType = 8272;
                // The name and the pattern come from separate lookup keys, so changing one never
                // affects the other.
                cRow.Name = StringTable.Strings.Lookup(110676);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // Block size comes entirely from this string's length, so a longer stored pattern
                // shifts nothing else here. Any following block is placed by its own offset.
                s = StringTable.Strings.Lookup(110722);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // Each method logs its own looked-up message, so the log line shows which block
                // failed even though the exception text may be generic.
                Fire_WriteLog(this, StringTable.Strings.Lookup(111018), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 49 and BlockType 8267.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType49(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // If offset is past the current end of a seekable stream, writing there extends
                // the stream to fit.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 49;
                cRow.BlockType = 8267;
                cRow.Name = StringTable.Strings.Lookup(111104);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                // As in every sibling, a failed byte write still leaves this Level 49 entry and
                // its count in place.
                blocks.Add(cRow);
                blockCount++;

                // An empty pattern makes the loop run zero times, so the block gets an index entry
                // but no bytes.
                s = StringTable.Strings.Lookup(111138);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // Logging happens inside the catch, so a failure to seek (for example, a negative
                // offset) is reported the same way as a bad pattern.
                Fire_WriteLog(this, StringTable.Strings.Lookup(111234), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 70 and BlockType 8315.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType70(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // The writer is used only through its BaseStream position and single-byte writes,
                // so the stream must support seeking.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 70;
                cRow.BlockType = 8315;
                cRow.Name = StringTable.Strings.Lookup(111308);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                // The entry's fields are all set before Add, so nothing in blocks ever sees a
                // half-filled ChunkEntry.
                blocks.Add(cRow);
                blockCount++;

                s = StringTable.Strings.Lookup(111354);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    // Substring takes characters i and i+1 only, so the pair boundaries depend on
                    // the string starting on an even character.
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // The true flag is passed to both log calls alike, as in every method here.
                Fire_WriteLog(this, StringTable.Strings.Lookup(111426), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 22 and BlockType 8214.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType22(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // Placement is absolute: this method does not read the stream's prior position or
                // return a new one.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 22;
                cRow.BlockType = 8214;
                cRow.Name = StringTable.Strings.Lookup(111512);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // The pattern is read once per call, so the same bytes are written each time the
                // method runs with the same table.
                s = StringTable.Strings.Lookup(111556);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // Bytes written before the failure are not rolled back, so the region at offset
                // may hold a partial pattern.
                Fire_WriteLog(this, StringTable.Strings.Lookup(112296), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 23 and BlockType 8215.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType23(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // The caller supplies the offset, and this method does not check it against the
                // ranges of other blocks, so overlapping offsets overwrite earlier bytes.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 23;
                cRow.BlockType = 8215;
                cRow.Name = StringTable.Strings.Lookup(112380);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // Only whole pairs are used: the loop condition i < s.Length admits a last index
                // that has no partner when the length is odd.
                s = StringTable.Strings.Lookup(112422);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // After logging, control falls through to the method's end without touching blocks
                // again.
                Fire_WriteLog(this, StringTable.Strings.Lookup(112678), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 25 and BlockType 8217.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType25(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // Each call starts with the same seek, so writing this block twice at one offset
                // gives identical bytes but two index entries.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 25;
                cRow.BlockType = 8217;
                cRow.Name = StringTable.Strings.Lookup(112760);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                // Calling this method twice adds two Level 25 entries; blocks does not check for
                // duplicates here.
                blocks.Add(cRow);
                blockCount++;

                s = StringTable.Strings.Lookup(112814);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    // A two-character pair always fits in a byte, since "FF" decodes to 255, so
                    // Convert.ToByte cannot overflow here.
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // The exception message is logged as its own line, after the method's fixed
                // message.
                Fire_WriteLog(this, StringTable.Strings.Lookup(112966), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 24 and BlockType 8216.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType24(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty;byte b ;
            try
            {
                // Seeking here also discards any earlier position the caller may rely on, so
                // callers must seek again before writing past this block.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 24;
                cRow.BlockType = 8216;
                cRow.Name = StringTable.Strings.Lookup(113060);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // The decoded bytes are written in string order, so the first pair ends up at
                // offset and the last pair at the highest address.
                s = StringTable.Strings.Lookup(113104);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // No cleanup is needed on failure because the method holds no resources beyond the
                // caller's writer.
                Fire_WriteLog(this, StringTable.Strings.Lookup(113180), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This is the only method here with a choice of contents. isStereo picks which of two
        /// stored hex patterns is written, while the index entry (Level 26, BlockType 8218) is the
        /// same either way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType26(BinaryWriter bw, long offset, bool changed, bool isStereo)
        {

            string s = string.Empty; byte b;
            try
            {
                // The seek happens before the stereo choice, so both variants start at the same
                // offset.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 26;
                cRow.BlockType = 8218;
                cRow.Name = StringTable.Strings.Lookup(113264);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                // The count is bumped before the Add here, unlike in most siblings, but both
                // happen before any byte is written, so the outcome is the same.
                blockCount++;
                blocks.Add(cRow);

                // Both patterns go through the same loop, so if their lengths differ, the block's
                // size follows whichever one isStereo selects.
                if (isStereo) s = StringTable.Strings.Lookup(113310);
                else s = StringTable.Strings.Lookup(113462);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // The same failure message is logged for either variant, so the log does not say
                // which pattern was being written.
                Fire_WriteLog(this, StringTable.Strings.Lookup(113614), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 27 and BlockType 8219.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType27(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 27;
                cRow.BlockType = 8219;
                cRow.Name = StringTable.Strings.Lookup(113700);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                // As in WriteBlockType26, the count is incremented before the Add, and the result
                // matches the other methods.
                blockCount++;
                blocks.Add(cRow);

                // This pattern is the only content of the block; the method writes no length or
                // header bytes of its own around it.
                s = StringTable.Strings.Lookup(113752);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // A caught failure leaves blockCount already incremented, so counts and bytes on
                // disk can differ after an error.
                Fire_WriteLog(this, StringTable.Strings.Lookup(113908), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 28 and BlockType 8220.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType28(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // The stream position after a successful call is offset plus half the pattern
                // length.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 28;
                cRow.BlockType = 8220;
                cRow.Name = StringTable.Strings.Lookup(114000);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // Blank or separator characters inside the stored string would be read as part of
                // a pair and fail the hex parse.
                s = StringTable.Strings.Lookup(114044);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // Both log calls run even if the exception message is empty.
                Fire_WriteLog(this, StringTable.Strings.Lookup(114192), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 29 and BlockType 8221.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType29(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // Seeking on a stream that cannot seek throws here, before any entry is recorded,
                // so no Level 29 entry is added in that case.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 29;
                cRow.BlockType = 8221;
                cRow.Name = StringTable.Strings.Lookup(114276);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // The bytes come straight from the table, so this block's content changes only
                // when that stored string changes.
                s = StringTable.Strings.Lookup(114346);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // The two log lines are separate calls, so other log output may not fall between
                // them only if Fire_WriteLog is called from one thread.
                Fire_WriteLog(this, StringTable.Strings.Lookup(114494), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 30 and BlockType 8222.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType30(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // The offset is stored unchanged in StartPosition, so the index entry and the
                // write agree on the block's start.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 30;
                cRow.BlockType = 8222;
                cRow.Name = StringTable.Strings.Lookup(114604);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // For an N-character pattern the loop runs N/2 times: a 148-character string would
                // give 74 iterations and 74 bytes.
                s = StringTable.Strings.Lookup(114662);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // Because nothing is thrown, the caller cannot tell from the return value that
                // this block failed; only the log shows it.
                Fire_WriteLog(this, StringTable.Strings.Lookup(114810), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 31 and BlockType 8223.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType31(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // Like every sibling, this method uses offset only for the seek and StartPosition.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 31;
                cRow.BlockType = 8223;
                cRow.Name = StringTable.Strings.Lookup(114908);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // Decoding and writing are interleaved pair by pair, so a bad pair halfway through
                // leaves the earlier half written.
                s = StringTable.Strings.Lookup(114976);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // The log message key differs from the name and pattern keys, keeping the three
                // lookups independent.
                Fire_WriteLog(this, StringTable.Strings.Lookup(115180), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 55 and BlockType 8286.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType55(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // A negative offset makes the Position setter throw before anything else happens,
                // and the catch logs it.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 55;
                cRow.BlockType = 8286;
                cRow.Name = StringTable.Strings.Lookup(115288);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                // The entry is listed in blocks in call order, not offset order, so the order of
                // calls decides the index order.
                blocks.Add(cRow);
                blockCount++;

                s = StringTable.Strings.Lookup(115340);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // Failure logging follows the same two-step pattern as every other block writer
                // here.
                Fire_WriteLog(this, StringTable.Strings.Lookup(115488), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 56 and BlockType 8287.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType56(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // Writes begin exactly at offset; there is no alignment or padding before the
                // block.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 56;
                cRow.BlockType = 8287;
                cRow.Name = StringTable.Strings.Lookup(115580);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // Each pair maps to one byte: "00" becomes 0 and "7F" becomes 127.
                s = StringTable.Strings.Lookup(115644);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // The stream is not flushed here, so on success or failure any buffering is left
                // to the caller's writer and stream.
                Fire_WriteLog(this, StringTable.Strings.Lookup(115792), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 63 and BlockType 8298.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType63(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // Re-seeking on every call lets this block be rewritten in place later with the
                // same offset.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 63;
                cRow.BlockType = 8298;
                cRow.Name = StringTable.Strings.Lookup(115896);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                // Level and BlockType are fixed per method, so each method always records the same
                // pair for its block.
                blocks.Add(cRow);
                blockCount++;

                s = StringTable.Strings.Lookup(115962);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    // Each Write(byte) advances the position by one, so the next pair lands
                    // directly after the previous byte.
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // The catch covers the lookups too, so a lookup failure is logged the same way as
                // a write failure.
                Fire_WriteLog(this, StringTable.Strings.Lookup(116146), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 64 and BlockType 8308.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType64(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // The method relies on the caller to pass an offset that leaves room for the full
                // pattern without overwriting a following block.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 64;
                cRow.BlockType = 8308;
                cRow.Name = StringTable.Strings.Lookup(116252);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // Only the string length and its hex digits matter; no byte values in it are
                // interpreted here.
                s = StringTable.Strings.Lookup(116318);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // The exception object is used only for its message; its type and stack trace are
                // not logged.
                Fire_WriteLog(this, StringTable.Strings.Lookup(117046), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 77 and BlockType 8351.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType77(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // This seek is the only place the offset affects the stream; StartPosition merely
                // records it.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 77;
                cRow.BlockType = 8351;
                cRow.Name = StringTable.Strings.Lookup(117152);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // The pattern is decoded fresh on each call rather than cached, so the table is
                // read every time the block is written.
                s = StringTable.Strings.Lookup(117202);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // Control returns normally after the log, exactly as in every other block writer
                // here.
                Fire_WriteLog(this, StringTable.Strings.Lookup(117358), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 66 and BlockType 8300.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType66(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // As elsewhere, the bytes start at offset whatever the stream position was on
                // entry.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 66;
                cRow.BlockType = 8300;
                cRow.Name = StringTable.Strings.Lookup(117448);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // An odd trailing character in this pattern would be reported through the catch
                // after the whole pairs are written.
                s = StringTable.Strings.Lookup(117510);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // Logging a failure does not undo the Level 66 entry already added to blocks.
                Fire_WriteLog(this, StringTable.Strings.Lookup(117658), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// This method has the same steps, with Level 65 and BlockType 8299.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockType65(BinaryWriter bw, long offset, bool changed)
        {

            string s = string.Empty; byte b;
            try
            {
                // This method follows the shared steps in the same order: seek, record the entry,
                // then write the bytes.
                bw.BaseStream.Position = offset;

                ChunkEntry cRow = new ChunkEntry();
                cRow.Level = 65;
                cRow.BlockType = 8299;
                cRow.Name = StringTable.Strings.Lookup(117760);
                cRow.StartPosition = offset;
                cRow.ChildCount = 1;
                cRow.Description = string.Empty;
                blocks.Add(cRow);
                blockCount++;

                // The block's length on disk is half this string's length, and nothing else in the
                // method sets it.
                s = StringTable.Strings.Lookup(117820);
                string st;
                for (int i = 0; i < s.Length; i = i + 2)
                {
                    st = s.Substring(i, 2);
                    b = Convert.ToByte(st, 16);
                    bw.Write(b);
                }
            }
            catch (Exception ex)
            {
                // The failure message is looked up at log time, so a missing key there would throw
                // out of the catch block itself.
                Fire_WriteLog(this, StringTable.Strings.Lookup(117968), true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }
        #endregion
    }
}
