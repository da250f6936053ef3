/*
 * Serializes the project into a binary session file. Save resets the per-save lists and creates
 * one BinaryWriter over a MemoryStream. It then calls a fixed chain of Write helpers, giving each
 * the stream's current position, so the blocks follow one another in call order. After the header,
 * each shown helper records a ChunkEntry in blocks, increments blockCount, and writes a block that
 * opens with the byte 0x5A, a 16-bit value, a 32-bit length and a 16-bit event code. The length is
 * either a constant or patched in once the block's size is known. Helpers log and swallow their
 * own exceptions, so a failing block leaves partial bytes and the chain carries on. At the end the
 * stream goes through XorTransformStream and the result is saved to disk.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using BraviBex.Model;

namespace BraviBex.Formats
{
    /// <summary>
    /// Summary description for ProTools.
    /// </summary>
    public partial class ProToolsv7 : Project
    {
        /// <summary>
        /// Saves Pro Tools v7 Session
        /// </summary>
        /// <param name="aFolder">Target folder</param>
        /// <param name="aFileName">Session file name</param>
        /// <returns>True when the session was written</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Save(string aFolder, string aFileName)
        {
            // Failures inside the individual Write helpers are logged and caught there, except in
            // WriteProject, which hands them on. This outer catch sees those and the exceptions
            // raised here, in the stream transform or while saving the file, and returns false.
            try
            {
                // Folder is set first because WriteFolderPaths reads it to build the path block,
                // and the final file path is combined from it.
                Folder = aFolder;

                // If the name lacks the looked-up suffix, a second looked-up text is appended. A
                // null aFileName throws here, and Save returns false through the outer catch.
                if (!aFileName.EndsWith(StringTable.Strings.Lookup(34070))) { aFileName += StringTable.Strings.Lookup(34082); }

                // The chunk lists, blockCount and the rendered fade lists are replaced on every
                // save so entries from an earlier save are not written again.
                blocks = new List<ChunkEntry>();
                ExtraChunkHeaders = new List<ChunkEntry>();
                blockCount = 0;
                renderedFadeFiles = new List<FadeFile>();
                fadeFiles = new List<FadeFile>();

                Fire_WriteLog(this, StringTable.Strings.Lookup(34094) + Folder + aFileName, false);
                // reversedBytes is always true in this method, so every helper swaps its 16- and
                // 32-bit values with IPAddress.HostToNetworkOrder, which on a little-endian host
                // makes them big-endian in the file. The string chosen in WriteProjectInfo and the
                // six extra strings in WriteAudioFormat also depend on this flag.
                bool reversedBytes = true;

                // Every block is built in memory first, and nothing reaches disk until the whole
                // chain has run and the stream has been transformed. An exception that escapes
                // before SaveStreamToFile therefore leaves no file behind from this call.
                MemoryStream ms = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(ms);

                // WriteHeader starts at 0, and each later call gets BaseStream.Position at the
                // moment of the call. The order of these calls is the order of blocks in the file,
                // and moving one call moves its block. Bytes left by a helper that failed part way
                // stay in place and the next block follows them.
                WriteHeader(binWriter, 0, reversedBytes);
                WriteProjectInfo(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteFolderPaths(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteAudioFormat(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteSeparatorBlock2(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteFooterBlock(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteProject(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteFixedBlock(binWriter, binWriter.BaseStream.Position, reversedBytes);

                WriteProjectBody(binWriter, binWriter.BaseStream.Position, reversedBytes, false);

                WritePT_MARKERSMarkers(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteFooterBlock2(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteSettingsBlock(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexBlock11(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexBlock13(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexBlock72(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexBlock46(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexBlock47(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexBlock48(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexBlock53(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexPayloadOne(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteVersionInfo(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexPayloadTwo(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexPayloadThree(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteImportedSessionCaption(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteClipList(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteSeparatorBlock(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteTrailerBlock(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteClipData(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteClips(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteTracks(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteTrackHeaders(binWriter, binWriter.BaseStream.Position, reversedBytes, false);
                WriteVideoClips(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteTrackHeaderType8(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexPayloadType9(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexPayloadType45(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteTrackHeaderType17(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteTrackHeaderType18(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteTrackHeaderType16(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteTrackHeaderType19(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexPayloadType37(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexPayloadType38(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteProjectChunks(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord52(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord57(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord32(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord39(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord21(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord51(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord49(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord70(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord22(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord23(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord25(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord24(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteConditionalHexRecord26(binWriter, binWriter.BaseStream.Position, reversedBytes, false);
                WriteHexRecord27(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord28(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord29(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord30(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord31(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord55(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord56(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord63(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord64(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord77(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord66(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord65(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord61(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord62(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord59(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord68(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord69(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHeaderRecord40(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHeaderRecord41(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteMarkerList(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord67(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord73(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord74(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHexRecord76(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteHeaderBlock(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteTrailerBlock2(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteVersionBlock(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteInfoBlock(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteStatusBlock(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteTimelineBlock(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteFirstTrackBlock(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteSecondTrackBlock(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteClipTable(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteRegionEntry(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteVideoEntry(binWriter, binWriter.BaseStream.Position, reversedBytes);
                WriteAudioEntry(binWriter, binWriter.BaseStream.Position, reversedBytes);

                WriteSessionData(binWriter, binWriter.BaseStream.Position, reversedBytes, false);

                // The stream returned by XorTransformStream, not ms itself, is the one handed to
                // SaveStreamToFile.
                MemoryStream returnMemoryStream = XorTransformStream(ms);

                // Path.Combine adds a directory separator between Folder and the name when Folder
                // does not already end with one.
                string finalLocpath = Path.Combine(Folder, aFileName);
                SaveStreamToFile(returnMemoryStream, finalLocpath);
                return true;
            }
            catch (Exception exc)
            {
                // Two error entries are logged: a looked-up message, then the exception's own
                // text.
                Fire_WriteLog(this, StringTable.Strings.Lookup(34166), true);
                Fire_WriteLog(this, exc.Message, true);
                return false;
            }

        }

        /// <summary>
        /// Writes the fixed file header.
        /// </summary>
        /// <param name="binWriter">Target writer</param>
        /// <param name="positoon">Start position</param>
        /// <param name="reversedBytes">Write big-endian values</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHeader(BinaryWriter binWriter, long positoon, bool reversedBytes)
        {
            int i = 0;
            byte bitype = 0;
            short shorttype = 0;
            byte v90 = 0x5A;
            string stringType = string.Empty;
            try
            {
                // Writes 31 bytes at the given position: five 32-bit constants, the byte 0x5A, a
                // 16-bit 1, then the 32-bit values 4 and 0x31F2. No ChunkEntry is recorded here,
                // so the header is not counted in blockCount.
                binWriter.BaseStream.Position = positoon;
                i = 0x03137658;
                // Example: with reversedBytes on a little-endian host, 0x03137658 goes out as the
                // bytes 03 13 76 58; without the swap, BinaryWriter writes 58 76 13 03.
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                // unchecked is needed because 0xBC9EE3C4 is above int.MaxValue. The cast keeps the
                // same 32 bits as a negative int, so the bytes written are unchanged.
                i = unchecked((int)0xBC9EE3C4);
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                i = 0x290B6EB0;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                i = unchecked((int)0x94F6DA3C);
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                i = 0x015277A6;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                // A single byte needs no swap. The same 0x5A value opens each block written by the
                // later helpers.
                binWriter.Write(v90);
                shorttype = 0x0001;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
                i = 0x00000004;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                i = 0x000031F2;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
            }
            catch (System.Exception ex)
            {
                // The exception is logged and not rethrown, so Save goes on with the next block
                // from wherever the stream position was left.
                Fire_WriteLog(this, StringTable.Strings.Lookup(34216), true);
                Fire_WriteLog(this, ex.Message, true);
            }


        }

        /// <summary>
        /// Writes the session info block and the user interface language code.
        /// </summary>
        /// <param name="binWriter">Target writer</param>
        /// <param name="positoon">Start position</param>
        /// <param name="reversedBytes">Write big-endian values</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteProjectInfo(BinaryWriter binWriter, long positoon, bool reversedBytes)
        {
            byte v90 = 0x5A;
            byte byteType = 0x01;
            int i = 0;
            short shorttype = 0;
            string stringType = string.Empty;

            try
            {
                // This helper does not seek to positoon first; it uses the current position, which
                // is the same value when it is called from Save. The entry stores that start
                // position, and blockCount grows by one per recorded block.
                ChunkEntry qcqy = new ChunkEntry();

                qcqy.EventType = 1;
                qcqy.EventCode = 3;
                qcqy.Name = StringTable.Strings.Lookup(34284);
                qcqy.Position = binWriter.BaseStream.Position;
                qcqy.ChildCount = 1;
                qcqy.Description = string.Empty;
                blocks.Add(qcqy);

                blockCount++;

                // Block header: marker, 16-bit 2, a 32-bit length and the event code 3 taken from
                // the entry. The length is the fixed 0x63 (99) and is not measured. It matches the
                // bytes that follow only while the strings and fields below keep their present
                // sizes.
                binWriter.Write(v90);
                shorttype = 2;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
                i = 0x00000063;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                shorttype = qcqy.EventCode;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
                byteType = 0x01;
                binWriter.Write(byteType);
                stringType = StringTable.Strings.Lookup(34314);
                // Strings are written as a 32-bit length followed by the chars. A BinaryWriter
                // built without an encoding writes chars as UTF-8, so string.Length equals the
                // bytes written only when the looked-up text is ASCII.
                char[] chars = stringType.ToCharArray();
                i = stringType.Length;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                binWriter.Write(chars);
                i = 3;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 7;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 1;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 0;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                stringType = StringTable.Strings.Lookup(34342);
                i = stringType.Length;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                binWriter.Write(stringType.ToCharArray());

                byteType = 0x01;
                binWriter.Write(byteType);

                stringType = StringTable.Strings.Lookup(34358);
                i = stringType.Length;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                binWriter.Write(stringType.ToCharArray());

                byteType = 0x00;
                binWriter.Write(byteType);

                stringType = StringTable.Strings.Lookup(34376);
                i = stringType.Length;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                binWriter.Write(stringType.ToCharArray());

                byteType = 0x02;
                binWriter.Write(byteType);

                byteType = 0x00;
                binWriter.Write(byteType);

                // The text written here is picked by byte order: one looked-up string when
                // reversedBytes is set, another otherwise.
                if (reversedBytes) stringType = StringTable.Strings.Lookup(34424);
                else stringType = StringTable.Strings.Lookup(34438);
                i = stringType.Length;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                binWriter.Write(stringType.ToCharArray());

                // Only the part of the UI culture name before the first hyphen is used; for
                // example, "de-AT" gives "de". The invariant culture has an empty name, so Split
                // yields one empty string and no case matches.
                string[] temp = System.Globalization.CultureInfo.CurrentUICulture.Name.Split('-');

                // The culture part is lowercased and compared with four looked-up names, giving
                // codes 5, 6, 7 or 8 in case order. Any other language, including an empty name,
                // falls to the default and writes 0.
                switch (temp[0])
                {
                    case var s when s.ToLower().Equals(StringTable.Strings.Lookup(34446)):
                        i = 0x00000005;
                        break;
                    case var s when s.ToLower().Equals(StringTable.Strings.Lookup(34454)):
                        i = 0x00000006;
                        break;
                    case var s when s.ToLower().Equals(StringTable.Strings.Lookup(34462)):
                        i = 0x00000007;
                        break;
                    case var s when s.ToLower().Equals(StringTable.Strings.Lookup(34470)):
                        i = 0x00000008;
                        break;
                    default:
                        i = 0x00000000;
                        break;
                }

                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

            }
            catch (System.Exception ex)
            {
                // As in every helper here, the error is only logged. The block keeps whatever was
                // written before the throw, and Save continues from the current position.
                Fire_WriteLog(this, StringTable.Strings.Lookup(34478), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Writes the block holding the session folder path.
        /// </summary>
        /// <param name="binWriter">Target writer</param>
        /// <param name="positoon">Start position</param>
        /// <param name="reversedBytes">Write big-endian values</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteFolderPaths(BinaryWriter binWriter, long positoon, bool reversedBytes)
        {
            byte v90 = 0x5A;
            int i = 0;
            short shorttype;
            byte byteType = 0x00;
            string stringType = string.Empty;
            long lStart = 0;
            long lEnd = 0;

            try
            {
                // Seeking to positoon makes the recorded entry position, read just below, equal to
                // the start of this block.
                binWriter.BaseStream.Position = positoon;

                ChunkEntry qcqy = new ChunkEntry();
                qcqy.EventType = 0x3C;
                qcqy.EventCode = 0x2067;
                qcqy.Name = StringTable.Strings.Lookup(34548);
                qcqy.Position = binWriter.BaseStream.Position;
                qcqy.ChildCount = 1;
                qcqy.Description = string.Empty;
                blocks.Add(qcqy);
                blockCount++;

                binWriter.Write(v90);

                // This header uses the 16-bit value 5. lStart marks the 32-bit length field so it
                // can be back-patched once the block's size is known. The 0xE7 written now is only
                // a placeholder and is always overwritten if the method gets to the end.
                shorttype = 0x05;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
                lStart = binWriter.BaseStream.Position;
                i = 0xE7;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                shorttype = 0x2067;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);

                shorttype = 0x0000;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);

                i = 0x00000000;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 0x002AC12A;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 0x4E870A08;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = unchecked((int)0xC9360000);
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 0x0A;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                // Five strings are written, each made from a looked-up prefix with the numbers 1
                // to 5 appended, so their lengths differ only by the digit. Then come five 32-bit
                // zeros and one more zero.
                for (int i2 = 1; i2 <= 5; i2++)
                {
                    stringType = StringTable.Strings.Lookup(34576) + i2;
                    i = stringType.Length;
                    if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                    binWriter.Write(i);
                    binWriter.Write(stringType.ToCharArray());
                }
                for (int i3 = 1; i3 <= 5; i3++)
                {
                    i = 0;
                    if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                    binWriter.Write(i);
                }
                i = 0x00000000;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);


                string[] pathParts;
                // If Folder contains the looked-up text, it is split on backslashes, otherwise on
                // forward slashes. A null Folder throws here; the error is logged and the block is
                // left partly written with the placeholder length.
                if (Folder.Contains(StringTable.Strings.Lookup(34592))) pathParts = Folder.Split('\\');
                else pathParts = Folder.Split('/');


                // The count is the volume label slot plus every non-empty part after the first,
                // one per string written below. For example, "C:\Audio\Song\" splits into "C:",
                // "Audio", "Song" and "", so the count written is 3.
                i = 1;
                for (int i5 = 1; i5 < pathParts.Length; i5++)
                    if (pathParts[i5] != string.Empty) i++;

                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                // When there is more than one part and the first part is not empty, the first part
                // is treated as a drive, and the volume label of that drive is written. DriveInfo
                // throws when the drive root is not a valid drive, and the block is then left unfinished.
                if (pathParts.Length > 1 && pathParts[0] != string.Empty)
                {

                    DriveInfo di = new DriveInfo(pathParts[0]);
                    stringType = di.VolumeLabel;
                    // Here the length prefix is the UTF-8 byte count, which matches what
                    // BinaryWriter emits for these chars. Volume labels and folder names with
                    // non-ASCII characters therefore keep their length and content in step.
                    i = System.Text.Encoding.UTF8.GetByteCount(stringType);
                    if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                    binWriter.Write(i);
                    binWriter.Write(stringType.ToCharArray());
                }
                else
                {
                    // Otherwise, an empty volume label is written instead, which is
                    // just a zero length.
                    stringType = "";
                    i = stringType.Length;
                    if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                    binWriter.Write(i);
                    binWriter.Write(stringType.ToCharArray());
                }
                // The remaining non-empty parts follow the label in order, matching the count
                // written above. Empty parts from doubled or trailing separators are skipped.
                // Example: "/home/audio" splits into "", "home" and "audio"; the empty first part
                // gives an empty label, then "home" and "audio" follow, and the count is 3.
                for (int i4 = 1; i4 < pathParts.Length; i4++)
                {
                    if (pathParts[i4] != string.Empty)
                    {
                        stringType = pathParts[i4];
                        i = System.Text.Encoding.UTF8.GetByteCount(stringType);
                        if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                        binWriter.Write(i);
                        binWriter.Write(stringType.ToCharArray());
                    }
                }

                // The session name is Title followed by a looked-up suffix. Its length is again
                // the UTF-8 byte count; a null Title concatenates as an empty string.
                string stringSessionType = Title + StringTable.Strings.Lookup(34598);
                stringType = stringSessionType;
                i = System.Text.Encoding.UTF8.GetByteCount(stringType);
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                binWriter.Write(stringType.ToCharArray());

                i = 0x00000000;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 0x00000000;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 0x00000000;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 0x00000000;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 0x00000000;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                shorttype = 0;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);

                i = 0x00000000;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                // The same three 32-bit constants written near the start of the block are repeated
                // here, followed by a 32-bit 1, a 16-bit zero and a zero byte.
                i = 0x002AC12A;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 0x4E870A08;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = unchecked((int)0xC9360000);
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 0x00000001;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                shorttype = 0x000;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
                byteType = 0x00;
                binWriter.Write(byteType);

                lEnd = binWriter.BaseStream.Position;

                binWriter.BaseStream.Position = lStart;
                // The patched length counts only the bytes after the four-byte length field.
                // Example: with lStart at 40 and lEnd at 300, 300 - 40 - 4 = 256 is written at
                // offset 40.
                i = Convert.ToInt32(lEnd - lStart - 4);
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                // Returning to lEnd is required because Save reads BaseStream.Position to place
                // the next block. Left at lStart + 4, the next block would overwrite this one.
                binWriter.BaseStream.Position = lEnd;
            }
            catch (System.Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(34610), true);
                Fire_WriteLog(this, ex.Message, true);
            }


        }


        /// <summary>
        /// Writes the audio format block (file type, bit depth and sample rate).
        /// </summary>
        /// <param name="binWriter">Target writer</param>
        /// <param name="positoon">Start position</param>
        /// <param name="reversedBytes">Write big-endian values</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteAudioFormat(BinaryWriter binWriter, long positoon, bool reversedBytes)
        {
            byte v90 = 0x5A;
            int i = 0;
            short shorttype;
            byte byteType = 0x00;
            string stringType = string.Empty;
            long lStart = 0;
            long lEnd = 0;

            try
            {
                binWriter.BaseStream.Position = positoon;

                ChunkEntry qcqy = new ChunkEntry();
                qcqy.EventType = 0x0A;
                qcqy.EventCode = 0x1028;
                qcqy.Name = StringTable.Strings.Lookup(34678);
                // The entry position is positoon, which equals the stream position after the seek
                // above.
                qcqy.Position = positoon;
                qcqy.ChildCount = 1;
                qcqy.Description = string.Empty;
                blocks.Add(qcqy);
                blockCount++;

                binWriter.Write(v90);

                shorttype = 0x05;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
                // This block uses the same back-patch scheme as the folder block; 0x73 is a
                // placeholder replaced once the end is known.
                lStart = binWriter.BaseStream.Position;
                i = 0x73;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                shorttype = qcqy.EventCode;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);

                // The file-type byte comes from the first audio file only. TypeId 4 gives 4 and
                // TypeId 8 gives 2. Any other TypeId, a null first entry, a null list or an empty
                // list gives 3.
                if ((AudioFileList != null) && (AudioFileList.Count > 0))
                {
                    AudioFile aFile = AudioFileList[0];

                    if (aFile != null)
                    {
                        switch (aFile.TypeId)
                        {
                            case 4:
                                byteType = 4;
                                break;
                            case 8:
                                byteType = 2;
                                break;
                            default:
                                byteType = 3;
                                break;
                        }
                    }
                    else byteType = 3;
                }
                else byteType = 3;

                binWriter.Write(byteType);

                // A negative BitRate writes 0x10 (16); otherwise the value is cast to a byte, so
                // 24 writes 0x18.
                if (BitRate < 0)
                    byteType = 0x10;
                else
                    byteType = (byte)BitRate;
                binWriter.Write(byteType);

                // SampleRate is cast to int. For example, 48000 is written as the bytes 00 00 BB
                // 80 when reversedBytes is set on a little-endian host.
                i = (int)SampleRate;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                i = 0;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                shorttype = 0x0001;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
                // The two 16-bit values and the six looked-up strings are written only when
                // reversedBytes is set, so the block is longer then. Because the length is
                // measured and patched, it is right for either size.
                if (reversedBytes)
                {
                    shorttype = 0x0000;
                    shorttype = IPAddress.HostToNetworkOrder(shorttype);
                    binWriter.Write(shorttype);

                    shorttype = 0x0006;
                    shorttype = IPAddress.HostToNetworkOrder(shorttype);
                    binWriter.Write(shorttype);

                    stringType = StringTable.Strings.Lookup(34724);
                    i = stringType.Length;
                    i = IPAddress.HostToNetworkOrder(i);
                    binWriter.Write(i);
                    binWriter.Write(stringType.ToCharArray());

                    stringType = StringTable.Strings.Lookup(34752);
                    i = stringType.Length;
                    i = IPAddress.HostToNetworkOrder(i);
                    binWriter.Write(i);
                    binWriter.Write(stringType.ToCharArray());

                    stringType = StringTable.Strings.Lookup(34780);
                    i = stringType.Length;
                    i = IPAddress.HostToNetworkOrder(i);
                    binWriter.Write(i);
                    binWriter.Write(stringType.ToCharArray());

                    stringType = StringTable.Strings.Lookup(34804);
                    i = stringType.Length;
                    i = IPAddress.HostToNetworkOrder(i);
                    binWriter.Write(i);
                    binWriter.Write(stringType.ToCharArray());

                    stringType = StringTable.Strings.Lookup(34826);
                    i = stringType.Length;
                    i = IPAddress.HostToNetworkOrder(i);
                    binWriter.Write(i);
                    binWriter.Write(stringType.ToCharArray());

                    stringType = StringTable.Strings.Lookup(34852);
                    i = stringType.Length;
                    i = IPAddress.HostToNetworkOrder(i);
                    binWriter.Write(i);
                    binWriter.Write(stringType.ToCharArray());
                }

                i = 0x0000;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                shorttype = 0x0002;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);

                // lEnd is taken before seeking back, so the length again covers just the bytes
                // after the length field.
                lEnd = binWriter.BaseStream.Position;
                i = Convert.ToInt32(lEnd - lStart - 4);
                binWriter.BaseStream.Position = lStart;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                // Restores the end position so the next helper appends after this block instead of
                // inside it.
                binWriter.BaseStream.Position = lEnd;
            }
            catch (System.Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(34882), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Writes a fixed block following the audio format.
        /// </summary>
        /// <param name="binWriter">Target writer</param>
        /// <param name="positoon">Start position</param>
        /// <param name="reversedBytes">Write big-endian values</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteSeparatorBlock2(BinaryWriter binWriter, long positoon, bool reversedBytes)
        {
            byte v90 = 0x5A;
            int i = 0;
            short shorttype;
            byte byteType = 0x00;
            string stringType = string.Empty;

            try
            {
                binWriter.BaseStream.Position = positoon;

                ChunkEntry qcqy = new ChunkEntry();
                qcqy.EventType = 0x23;
                qcqy.EventCode = 0x2026;
                qcqy.Name = StringTable.Strings.Lookup(34966);
                qcqy.Position = positoon;
                qcqy.ChildCount = 1;
                qcqy.Description = string.Empty;
                blocks.Add(qcqy);
                blockCount++;

                // The fixed length 0x11 (17) matches the bytes after the length field: the code
                // (2), a byte (1), a 32-bit 6 (4), a short (2), two bytes (2) and three shorts
                // (6). Adding or removing a field here means that constant must change too.
                binWriter.Write(v90);

                shorttype = 0x0002;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
                i = 0x00000011;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                shorttype = qcqy.EventCode;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
                byteType = 0x00;
                binWriter.Write(byteType);

                i = 0x00000006;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                shorttype = 0x0000;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
                byteType = 0x00;
                binWriter.Write(byteType);
                byteType = 0x5c;
                binWriter.Write(byteType);
                shorttype = 0x0000;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);

                shorttype = 0x0020;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);

                shorttype = 0x0020;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
            }
            catch (System.Exception ex)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(34994), true);
                Fire_WriteLog(this, ex.Message, true);
            }


        }

        /// <summary>
        /// Writes a fixed block holding a nested sub-block.
        /// </summary>
        /// <param name="binWriter">Target writer</param>
        /// <param name="positoon">Start position</param>
        /// <param name="reversedBytes">Write big-endian values</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteFooterBlock(BinaryWriter binWriter, long positoon, bool reversedBytes)
        {
            byte v90 = 0x5A;
            int i = 0;
            short shorttype;
            byte byteType = 0x00;
            string stringType = string.Empty;

            try
            {
                binWriter.BaseStream.Position = positoon;

                ChunkEntry qcqy = new ChunkEntry();
                qcqy.EventType = 0x2C;
                qcqy.EventCode = 0x2032;
                qcqy.Name = StringTable.Strings.Lookup(35062);
                qcqy.Position = positoon;
                qcqy.ChildCount = 1;
                qcqy.Description = string.Empty;
                blocks.Add(qcqy);
                blockCount++;

                // The outer length 0x12 (18) covers the outer code (2) plus the nested block that
                // follows (16 bytes).
                binWriter.Write(v90);

                shorttype = 0x0002;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
                i = 0x00000012;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                shorttype = qcqy.EventCode;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);

                // The nested block carries its own marker, a 16-bit 4, a length of 9 and the code
                // 0x2042. Its 9 covers that code (2), the 32-bit 1 (4) and the three trailing
                // bytes (3), and its 16 bytes in all are 1 + 2 + 4 + 9. Any change inside must
                // keep both lengths in step.
                binWriter.Write(v90);

                shorttype = 0x0004;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);

                i = 0x00000009;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);
                shorttype = 0x2042;
                if (reversedBytes) shorttype = IPAddress.HostToNetworkOrder(shorttype);
                binWriter.Write(shorttype);
                i = 0x00000001;
                if (reversedBytes) i = IPAddress.HostToNetworkOrder(i);
                binWriter.Write(i);

                byteType = 0x01;
                binWriter.Write(byteType);
                binWriter.Write(byteType);

                byteType = 0x00;
                binWriter.Write(byteType);
            }
            catch (System.Exception ex)
            {
                // The failure is only logged, as in the other helpers, and the save goes on with
                // whatever bytes were written.
                Fire_WriteLog(this, StringTable.Strings.Lookup(35094), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
    }
}
