/*
 * Writes a fixed run of project blocks into a BinaryWriter, each at an offset the caller supplies.
 * There are three kinds: a video clip list whose size depends on the clips, several header-only
 * blocks with an empty body, and several blocks copied byte for byte from hex strings. Every
 * method seeks to its offset, then adds a ChunkEntry with that position to the shared blocks list
 * and bumps blockCount before writing anything. When isNetwork is set, multi-byte fields pass
 * through IPAddress.HostToNetworkOrder; since BinaryWriter emits little-endian, this gives
 * big-endian values on little-endian hosts. Errors are caught and reported through Fire_WriteLog
 * rather than thrown, so callers carry on with whatever was written.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;

namespace BraviBex.Formats
{
    public partial class ProToolsv7 : Model.Project
    {
        /// <summary>
        /// Writes the clip-list block: a 9-byte header, a 32-bit clip count, then one nested record
        /// per entry of VideoClipList, and back-patches the header length once all clips are out.
        /// With no clips only a zero count follows, and the placeholder length 6 already equals the
        /// 2-byte code plus the 4-byte count. Worked size: one clip whose name is 5 UTF-8 bytes
        /// takes 61 + 5 = 66 bytes, so the final header length is 6 + 66 = 72.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteVideoClips(BinaryWriter writer, long offset, bool isNetwork)
        {
            // Marker byte written first in this block and in each nested record below.
            byte byteValue = 0x5a;
            byte temp = 0; int length = 0;
            string tempStr = string.Empty;
            short offs = 1; 
            long startpos = 0;
            long endpos = 0, currpos = 0;
            int tm;
      
            try
            {

                // Moving to the caller's offset makes the block land exactly there, regardless of
                // where the previous write stopped.
                writer.BaseStream.Position = offset;
                ChunkEntry se = new ChunkEntry();
                se.EventType = 15;
                se.EventCode = 4181;
                se.Name = "Audio - 48000 Hz - 16 bit";
                se.Position = offset;
                // ChildCount takes offs, which still holds its initial 1 at this point.
                se.ChildCount = offs;
                se.Description = string.Empty;
                // The entry is added before any bytes are written, so it stays in blocks even when
                // a write below throws.
                this.blocks.Add(se);
                this.blockCount++;

                // Block header: marker byte, a 16-bit 1, the 32-bit length, then the 16-bit event
                // code.
                writer.Write(byteValue);
                offs = 1;
                // HostToNetworkOrder is applied to each multi-byte field just before it is written
                // and never to single bytes, which have no byte order.
                if (isNetwork)
                    offs = IPAddress.HostToNetworkOrder(offs);
                writer.Write(offs);
                // startpos marks the 32-bit length field, which is patched after the loop with the
                // count of bytes that follow it.
                startpos = writer.BaseStream.Position;
                // Placeholder: 6 is the size of the code and count fields behind it, which is
                // already correct when there are no clips.
                length = 6;
                if (isNetwork)
                    length = IPAddress.HostToNetworkOrder(length);
                writer.Write(length);
                offs = se.EventCode;
                if (isNetwork)
                    offs = IPAddress.HostToNetworkOrder(offs);
                writer.Write(offs);

                // The count written comes from VideoClipCount, while the loop runs over
                // VideoClipList.Count entries.
                if (VideoClipCount > 0)
                {
                    length = VideoClipCount;
                    if (isNetwork)
                        length = System.Net.IPAddress.HostToNetworkOrder(length);
                    writer.Write(length);

                    for (int i = 0; i < VideoClipList.Count; i++)
                    {
                        Model.Clip tempClip = VideoClipList[i];

                        // Each clip gets its own index entry positioned at its marker byte and
                        // named by the sanitized clip name.
                        ChunkEntry se2 = new ChunkEntry();
                        se2.EventType = 15;
                        se2.EventCode = 4181;
                        se2.Name = SanitizeFileName(tempClip.Name);
                        se2.Position = writer.BaseStream.Position;
                        se2.ChildCount = 1;
                        se2.Description = string.Empty;
                        this.blocks.Add(se2);
                        this.blockCount++;

                        writer.Write(byteValue);
                        offs = 1;
                        if (isNetwork)
                            offs = IPAddress.HostToNetworkOrder(offs);
                        writer.Write(offs);
                        // endpos is the clip record's length field, patched at the end of the
                        // iteration.
                        endpos = writer.BaseStream.Position;

                        // Placeholder 59 (88 - 29) matches the patched value only for a 5-byte
                        // name; the back-patch below writes the real size.
                        length = 88-29;
                        if (isNetwork)
                            length = IPAddress.HostToNetworkOrder(length);
                        writer.Write(length);
                        offs = 4179;
                        if (isNetwork)
                            offs = IPAddress.HostToNetworkOrder(offs);
                        writer.Write(offs);

                        // The prefix is the UTF-8 byte count, not the character count, so a
                        // character such as é adds 2 to it.
                        byte[] strbytes = System.Text.Encoding.UTF8.GetBytes(SanitizeFileName(tempClip.Name));
                        length = strbytes.Length;
                        if (isNetwork)
                            length = IPAddress.HostToNetworkOrder(length);
                        writer.Write(length);
                        writer.Write(strbytes);

                        // The total clip count is repeated inside every clip record.
                        length = VideoClipCount;
                        if (isNetwork)
                            length = IPAddress.HostToNetworkOrder(length);
                        writer.Write(length);

                        // Nested record with a fixed length of 33. That length counts the bytes
                        // after its length field through the two single bytes before the
                        // back-patch. None of these fields vary in size, so no patch is needed.
                        writer.Write(byteValue);
                        offs = 1;
                        if (isNetwork)
                            offs = IPAddress.HostToNetworkOrder(offs);
                        writer.Write(offs);

                        length = 33;
                        if (isNetwork)
                            length = IPAddress.HostToNetworkOrder(length);
                        writer.Write(length);
                        offs = 4177;
                        if (isNetwork)
                            offs = IPAddress.HostToNetworkOrder(offs);
                        writer.Write(offs);

                        // Innermost record; its length 24 covers the 2-byte code plus the 22 bytes
                        // of fields written up to the patch point.
                        writer.Write(byteValue);
                        offs = 3;
                        if (isNetwork)
                            offs = IPAddress.HostToNetworkOrder(offs);
                        writer.Write(offs);
                        length = 24;
                        if (isNetwork)
                            length = IPAddress.HostToNetworkOrder(length);
                        writer.Write(length);
                        offs = 4175;
                        if (isNetwork)
                            offs = IPAddress.HostToNetworkOrder(offs);
                        writer.Write(offs);

                        temp = 0;
                        writer.Write(temp);
                        temp = 0;
                        writer.Write(temp);
                        // The zero-based loop index is stored as a 32-bit value.
                        tm = i;
                        if (isNetwork)
                            tm = System.Net.IPAddress.HostToNetworkOrder(tm);
                        writer.Write(tm);

                        temp = 0;
                        writer.Write(temp);
                        tm = 0;
                        if (isNetwork)
                            tm = System.Net.IPAddress.HostToNetworkOrder(tm);
                        writer.Write(tm);
                        // The edit-in value is narrowed to a 32-bit int by the cast, so values
                        // outside int range do not come through intact.
                        tm = (int)tempClip.EditInSamples;
                        if (isNetwork)
                            tm = System.Net.IPAddress.HostToNetworkOrder(tm);
                        writer.Write(tm);

                        temp = 0;
                        writer.Write(temp);

                        // The 16-bit value -2 becomes the bytes FF FE in big-endian order.
                        offs = -2;
                        if (isNetwork)
                            offs = IPAddress.HostToNetworkOrder(offs);
                        writer.Write(offs);

                        offs = 0;
                        if (isNetwork)
                            offs = IPAddress.HostToNetworkOrder(offs);
                        writer.Write(offs);

                        temp = 1;
                        writer.Write(temp);

                        temp = 0;
                        writer.Write(temp);

                        // First back-patch of the clip length: current position minus endpos minus
                        // the 4-byte field itself, which gives 50 + 5 = 55 for a 5-byte name.
                        currpos = writer.BaseStream.Position;
                        writer.BaseStream.Position = endpos;
                        length = (int)(currpos - endpos - 4);
                        if (isNetwork)
                            length = IPAddress.HostToNetworkOrder(length);
                        writer.Write(length);

                        // Returning to currpos lets the next write continue after the record
                        // rather than over it.
                        writer.BaseStream.Position = currpos;

                        // The loop index is written again after the nested records, and the clip
                        // length is then patched a second time.
                        tm = i;
                        if (isNetwork)
                            tm = IPAddress.HostToNetworkOrder(tm);
                        writer.Write(tm);

                        // This patch overwrites the first one and includes the trailing index, so
                        // the stored value is 54 plus the name bytes, for example 59 for a 5-byte
                        // name.
                        currpos = writer.BaseStream.Position;
                        writer.BaseStream.Position = endpos;
                        length = (int)(currpos - endpos - 4);
                        if (isNetwork)
                            length = IPAddress.HostToNetworkOrder(length);
                        writer.Write(length);

                        writer.BaseStream.Position = currpos;

                    }

                    // After all clips, the header length becomes everything after its own field:
                    // the 2-byte code, the 4-byte count and all clip records.
                    currpos = writer.BaseStream.Position;
                    writer.BaseStream.Position = startpos;
                    length = (int)(currpos - startpos - 4);
                    if (isNetwork)
                        length = IPAddress.HostToNetworkOrder(length);
                    writer.Write(length);

                    // The position is set back to the block's end so the writer is ready after the
                    // last clip.
                    writer.BaseStream.Position = currpos;
                }
                else
                {
                    // Empty list: only a zero count follows the header, and the placeholder length
                    // of 6 already fits it.
                    length = 0;
                    if (isNetwork)
                        length = IPAddress.HostToNetworkOrder(length);
                    writer.Write(length);
                }



            }
            catch (Exception ex)
            {
                // Exceptions are logged as two messages and swallowed. Bytes already written and
                // entries already added to blocks remain, and the stream position is left wherever
                // the failure occurred.
                Fire_WriteLog(this, "Error in WriteVideoClipList", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Writes a 13-byte header-only block: marker, a 16-bit 1, a length of 6, the 16-bit code
        /// 4120 and a 32-bit zero. The length 6 counts the code and the zero after the length
        /// field, the same rule the clip writer uses when back-patching.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTrackHeaderType8(BinaryWriter writer, long offset, bool isNetwork)
        {
            byte byteValue = 0x5a;
            string tempStr = string.Empty;
            short offs = 1; 
            long startpos = 0;
        

            int length = 0;
            try
            {

                writer.BaseStream.Position = offset;
                ChunkEntry se = new ChunkEntry();
                se.EventType = 8;
                se.EventCode = 4120;
                se.Name = "Audio / Video Sequences";
                se.Position = offset;
                se.ChildCount = offs;
                se.Description = string.Empty;
                this.blocks.Add(se);
                this.blockCount++;

                writer.Write(byteValue);
                offs = 1;
                if (isNetwork)
                    offs = IPAddress.HostToNetworkOrder(offs);
                writer.Write(offs);
                // startpos is recorded but nothing is patched here, because the body size is
                // fixed.
                startpos = writer.BaseStream.Position;
                length = 6;
                if (isNetwork)
                    length = IPAddress.HostToNetworkOrder(length);
                writer.Write(length);
                offs = se.EventCode;
                if (isNetwork)
                    offs = IPAddress.HostToNetworkOrder(offs);
                writer.Write(offs);

                length = 0;
                if (isNetwork)
                    length = IPAddress.HostToNetworkOrder(length);
                writer.Write(length);

            }
            catch (Exception ex)
            {
                // A failure is logged and swallowed, as in the other writers.
                Fire_WriteLog(this, "Error in WriteAudioVideoSequences", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Copies a fixed 40-character hex string, 20 bytes in all, after registering the index
        /// entry. isNetwork is not consulted because the bytes are already in their final order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHexPayloadType9(BinaryWriter writer, long offset, bool isNetwork)
        {
            string tempStr = string.Empty;
            byte temp = 0; 
         

            try
            {

                writer.BaseStream.Position = offset;
                ChunkEntry se = new ChunkEntry();

                se.EventType = 9;
                se.EventCode = 4130;
                se.Name = "Special Paste Events";
                se.Position = offset;
                se.ChildCount = 1;
                se.Description = string.Empty;
                this.blocks.Add(se);
                this.blockCount++;

                tempStr = "005A000100000011102200000000000000000000";

                // Each pair of hex digits is parsed base 16 into one byte, so the string must have
                // an even length. A malformed pair makes Convert.ToByte throw a FormatException,
                // which the catch below logs.
                for (int c = 0; c < tempStr.Length; c += 2)
                {
                    string eval = tempStr.Substring(c, 2);
                    temp = Convert.ToByte(eval, 16);
                    writer.Write(temp);
                }

            }
            catch (Exception ex)
            {
                // On failure, the bytes parsed before the bad pair are already in the stream.
                Fire_WriteLog(this, "Error in WriteSpectialPasteEvents", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Uses the same hex-copy scheme with an 18-character string, writing 9 bytes; isNetwork is
        /// ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHexPayloadType45(BinaryWriter writer, long offset, bool isNetwork)
        {
            string tempStr = string.Empty;
            byte temp = 0;
        

            try
            {

                writer.BaseStream.Position = offset;
                ChunkEntry se = new ChunkEntry();

                se.EventType = 45;
                se.EventCode = 8243;
                se.Name = "Stretch Auditions";
                se.Position = offset;
                se.ChildCount = 1;
                se.Description = string.Empty;
                this.blocks.Add(se);
                this.blockCount++;

                tempStr = "005A001102A0FEFF00";

                for (int c = 0; c < tempStr.Length; c += 2)
                {
                    string eval = tempStr.Substring(c, 2);
                    temp = Convert.ToByte(eval, 16);
                    writer.Write(temp);
                }

            
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error in WriteStretchAuditions", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Header-only block with the same 13-byte layout as WriteTrackHeaderType8, differing only
        /// in event type 17, code 8192 and index name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTrackHeaderType17(BinaryWriter writer, long offset, bool isNetwork)
        {
            byte byteValue = 0x5a;
            int length = 0;
            string tempStr = string.Empty;
            short offs = 1; 
            long startpos = 0;

            try
            {
                writer.BaseStream.Position = offset;
                ChunkEntry se = new ChunkEntry();
                se.EventType = 17;
                se.EventCode = 8192;
                se.Name = "Fade Window";
                se.Position = offset;
                se.ChildCount = offs;
                se.Description = string.Empty;
                this.blocks.Add(se);
                this.blockCount++;

                writer.Write(byteValue);
                offs = 1;
                if (isNetwork)
                    offs = IPAddress.HostToNetworkOrder(offs);
                writer.Write(offs);
                startpos = writer.BaseStream.Position;
                length = 6;
                if (isNetwork)
                    length = IPAddress.HostToNetworkOrder(length);
                writer.Write(length);
                offs = se.EventCode;
                if (isNetwork)
                    offs = IPAddress.HostToNetworkOrder(offs);
                writer.Write(offs);
                length = 0;
                if (isNetwork)
                    length = IPAddress.HostToNetworkOrder(length);
                writer.Write(length);



            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error in WriteFadeWindow", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Same 13-byte header-only layout, with event type 18 and code 8194.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTrackHeaderType18(BinaryWriter writer, long offset, bool isNetwork)
        {
            byte byteValue = 0x5a;
            int length = 0;
            string tempStr = string.Empty;
            short offs = 1; 
            long startpos = 0;

            try
            {

                writer.BaseStream.Position = offset;
                ChunkEntry se = new ChunkEntry();
                se.EventType = 18;
                se.EventCode = 8194;
                se.Name = "Fade Window Settings";
                se.Position = offset;
                se.ChildCount = offs;
                se.Description = string.Empty;
                this.blocks.Add(se);
                this.blockCount++;

                writer.Write(byteValue);
                offs = 1;
                if (isNetwork)
                    offs = IPAddress.HostToNetworkOrder(offs);
                writer.Write(offs);
                startpos = writer.BaseStream.Position;
                length = 6;
                if (isNetwork)
                    length = IPAddress.HostToNetworkOrder(length);
                writer.Write(length);
                offs = se.EventCode;
                if (isNetwork)
                    offs = IPAddress.HostToNetworkOrder(offs);
                writer.Write(offs);
                length = 0;
                if (isNetwork)
                    length = IPAddress.HostToNetworkOrder(length);
                writer.Write(length);



            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error in WriteFadeWindowSettings", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Same 13-byte header-only layout, with event type 16 and code 4184.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTrackHeaderType16(BinaryWriter writer, long offset, bool isNetwork)
        {
            byte byteValue = 0x5a;
            int length = 0;
            string tempStr = string.Empty;
            short offs = 1; 
            long startpos = 0;

            try
            {

                writer.BaseStream.Position = offset;
                ChunkEntry se = new ChunkEntry();
                se.EventType = 16;
                se.EventCode = 4184;
                se.Name = "Sync Lock Settings";
                se.Position = offset;
                se.ChildCount = offs;
                se.Description = string.Empty;
                this.blocks.Add(se);
                this.blockCount++;

                writer.Write(byteValue);
                offs = 1;
                if (isNetwork)
                    offs = IPAddress.HostToNetworkOrder(offs);
                writer.Write(offs);
                startpos = writer.BaseStream.Position;
                length = 6;
                if (isNetwork)
                    length = IPAddress.HostToNetworkOrder(length);
                writer.Write(length);
                offs = se.EventCode;
                if (isNetwork)
                    offs = IPAddress.HostToNetworkOrder(offs);
                writer.Write(offs);
                length = 0;
                if (isNetwork)
                    length = IPAddress.HostToNetworkOrder(length);
                writer.Write(length);



            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error in WriteSyncLockSettings", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Same 13-byte header-only layout, with event type 19 and code 8196; the body holds only a
        /// 32-bit zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTrackHeaderType19(BinaryWriter writer, long offset, bool isNetwork)
        {
            byte byteValue = 0x5a;
            int length = 0;
            string tempStr = string.Empty;
            short offs = 1; 
            long startpos = 0;

            try
            {

                writer.BaseStream.Position = offset;
                ChunkEntry se = new ChunkEntry();
                se.EventType = 19;
                se.EventCode = 8196;
                se.Name = "Session Clips";
                se.Position = offset;
                se.ChildCount = offs;
                se.Description = string.Empty;
                this.blocks.Add(se);
                this.blockCount++;

                writer.Write(byteValue);
                offs = 1;
                if (isNetwork)
                    offs = IPAddress.HostToNetworkOrder(offs);
                writer.Write(offs);
                startpos = writer.BaseStream.Position;
                length = 6;
                if (isNetwork)
                    length = IPAddress.HostToNetworkOrder(length);
                writer.Write(length);
                offs = se.EventCode;
                if (isNetwork)
                    offs = IPAddress.HostToNetworkOrder(offs);
                writer.Write(offs);
                length = 0;
                if (isNetwork)
                    length = IPAddress.HostToNetworkOrder(length);
                writer.Write(length);



            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error in WriteSessionClips", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Hex-copy writer for a 24-character string, writing 12 bytes; byte order comes from the
        /// string, not from isNetwork.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHexPayloadType37(BinaryWriter writer, long offset, bool isNetwork)
        {
            string tempStr = string.Empty;
            byte temp = 0;

          

            try
            {

                writer.BaseStream.Position = offset;
                ChunkEntry se = new ChunkEntry();

                se.EventType = 37;
                se.EventCode = 8232;
                se.Name = "Audio Clip Balance Group";
                se.Position = offset;
                se.ChildCount = 1;
                se.Description = string.Empty;
                this.blocks.Add(se);
                this.blockCount++;

                tempStr = "005A001102A8FEFF00020200";

                for (int c = 0; c < tempStr.Length; c += 2)
                {
                    string eval = tempStr.Substring(c, 2);
                    temp = Convert.ToByte(eval, 16);
                    writer.Write(temp);
                }

           
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error in WriteAudioClipBalanceGroup", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Hex-copy writer for an 18-character string, writing 9 bytes under event type 38 and code
        /// 8233.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHexPayloadType38(BinaryWriter writer, long offset, bool isNetwork)
        {
            string tempStr = string.Empty;
            byte temp = 0;
         

            try
            {

                writer.BaseStream.Position = offset;
                ChunkEntry se = new ChunkEntry();

                se.EventType = 38;
                se.EventCode = 8233;
                se.Name = "Audio Clip Trim Group";
                se.Position = offset;
                se.ChildCount = 1;
                se.Description = string.Empty;
                this.blocks.Add(se);
                this.blockCount++;

                tempStr = "005A001102A9FEFF00";

                for (int c = 0; c < tempStr.Length; c += 2)
                {
                    string eval = tempStr.Substring(c, 2);
                    temp = Convert.ToByte(eval, 16);
                    writer.Write(temp);
                }

             
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error in WriteAudioClipTrimGroup", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
    }
}
