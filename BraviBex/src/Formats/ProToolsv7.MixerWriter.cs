/*
 * Writes the project's audio and video tracks as a tree of nested binary chunks, starting at a
 * given stream offset, and records index entries for the chunks it writes. WriteProjectChunks
 * writes one root chunk holding one chunk per audio track and then one chunk per clip on each
 * video track. Each chunk header is a marker byte, a 16-bit value, a 32-bit size and a 16-bit
 * event code. Most sizes start as placeholders and are back-patched by seeking to the saved size
 * position once the chunk's end is known, so the writer's stream must be seekable. Index entries
 * go into the blocks and ExtraChunkHeaders collections and the blockCount field shared with the
 * rest of the class, and any exception is logged through Fire_WriteLog instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using BraviBex.Model;

namespace BraviBex.Formats
{
    public partial class ProToolsv7 : Project
    {
        #region v7 Chunk generator

        /// <summary>
        /// Writes the root chunk at offset and everything nested in it, leaving the stream at the
        /// end of the root chunk on success. When bigEndian is set, every multi-byte field passes
        /// through an IPAddress byte-order call before BinaryWriter writes it. Index entries store
        /// the absolute stream position of each chunk's marker byte.
        /// </summary>
        private void WriteProjectChunks(BinaryWriter writer, long offset, bool bigEndian)
        {
            // The following byte is the marker that starts every chunk
            // of the file format.
            byte chunkMarker = 0x5A;

            // dummyInt and pos are scratch values reused for every 32-bit and 16-bit field. Each
            // is reassigned before it is converted, so an already swapped value is never swapped a
            // second time.
            int dummyInt = 0;
            short pos;
            byte byteValue = 0x00;
            string s7 = string.Empty;
            // Each ...SizePos holds the stream position of a chunk's 32-bit size field, saved just
            // before its placeholder is written. The matching ...End holds the position after the
            // chunk's last byte. The patched size is End - SizePos - 4, the bytes that follow the
            // size field, which covers the event code and the payload.
            long rootSizePos = 0;
            long endPos = 0;
            long trackSizePos = 0;
            long trackEnd = 0;
            long trackInfoSizePos = 0;
            long trackInfoEnd = 0;
            long flagsSizePos = 0;
            long flagsEnd = 0;
            long nameSizePos = 0;
            long nameEnd = 0;
            long mixSizePos = 0;
            long mixEnd = 0;
            long volSizePos = 0;
            long volEnd = 0;
            // volCountPos and panCountPos point at the 4-byte point count written right after an
            // envelope's event code; it is patched with the number of points actually written.
            long volCountPos = 0;
            long panGroupSizePos = 0;
            long panSizePos = 0;
            long panEnd = 0;
            long panCountPos = 0;
            // Collects one trailing byte per envelope point while the points are written, then is
            // appended after them. Its Count doubles as the point count patched into the header.
            // It is cleared and reused for the pan envelope.
            List<byte> volBuffer = new List<byte>();

            try
            {
                // Setting Position needs a seekable stream; all output starts at offset.
                writer.BaseStream.Position = offset;
                ChunkEntry rootEntry = new ChunkEntry();
                rootEntry.EventType = 0x0014;
                rootEntry.EventCode = 0x2009;
                rootEntry.Name = StringTable.Strings.Lookup(51606);
                rootEntry.Position = offset;
                rootEntry.ChildCount = 1;
                rootEntry.Description = string.Empty;
                // The root entry's Position is offset itself, the position of the marker byte
                // written next.
                blocks.Add(rootEntry);
                // blockCount is raised here and once for each track's 0x101A chunk, but not for
                // track, sub-chunk or video clip entries.
                this.blockCount++;

                // 1st chunk...
                writer.Write(chunkMarker);
                pos = (short)1;
                // On a little-endian host HostToNetworkOrder reverses the bytes, so BinaryWriter's
                // little-endian output comes out big-endian. The same pattern repeats for every
                // multi-byte field below.
                if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                writer.Write(pos);
                rootSizePos = writer.BaseStream.Position;
                // Placeholder root size, overwritten at the end of the method once the full length
                // is known.
                dummyInt = 6;
                if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                writer.Write(dummyInt);
                // The event code in the file is taken from rootEntry, so the index entry and the
                // header agree.
                pos = rootEntry.EventCode;
                if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                writer.Write(pos);
                // The child count written into the file is the audio track count plus the number
                // of clips on all video tracks, one per chunk emitted below.
                dummyInt = TrackList.Count;
                // Example: three audio tracks plus two video tracks holding 2 and 0 clips give a
                // written count of 5.
                if (this.VideoTrackCount > 0)
                    for (int i = 0; i < VideoTrackList.Count; i++)
                        dummyInt += VideoTrackList[i].ClipList.Count;
                if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                writer.Write(dummyInt);

                // Each audio track becomes one track chunk holding a track info chunk, which in
                // turn holds the flags and name chunks, the 0x101A group, the mix chunk and
                // trailing fixed fields.
                for (int i = 0; i < TrackList.Count; i++)
                {
                    BraviBex.Model.Track t = TrackList[i];
                    ChunkEntry trackEntry = new ChunkEntry();
                    trackEntry.EventType = 0x0014;
                    trackEntry.EventCode = 0x2009;
                    // The sanitized name goes only into the index entry; the name written into the
                    // file below comes from t.Name.
                    trackEntry.Name = SanitizeFileName(t.Name);
                    trackEntry.Position = writer.BaseStream.Position;
                    trackEntry.ChildCount = 1;
                    trackEntry.Description = string.Empty;
                    blocks.Add(trackEntry);
                    // Only the in-memory entry changes; the child count in the file was already
                    // written. Starting from 1, it reaches 4 after three tracks.
                    rootEntry.ChildCount++;

                    // 2nd chunk...
                    writer.Write(chunkMarker);
                    pos = (short)5;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    trackSizePos = writer.BaseStream.Position;
                    // 4475 is a placeholder, replaced after the track's trailing fields are
                    // written at the end of the iteration.
                    dummyInt = 4475;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 4125;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    // 3rd chunk...
                    writer.Write(chunkMarker);
                    pos = (short)7;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    trackInfoSizePos = writer.BaseStream.Position;
                    // Placeholder track info size, patched after the zero byte that closes the
                    // track info fields.
                    dummyInt = 4212;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 4124;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    // 4th chunk...
                    writer.Write(chunkMarker);
                    pos = (short)2;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    flagsSizePos = writer.BaseStream.Position;
                    // Placeholder flags size, patched after the solo byte and the two bytes that
                    // follow it.
                    dummyInt = 84;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 4141;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    // 5th chunk...
                    writer.Write(chunkMarker);
                    pos = (short)3;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    nameSizePos = writer.BaseStream.Position;
                    // Placeholder name size, patched after the 0x2102 data chunk, which is
                    // therefore nested inside the name chunk.
                    dummyInt = 72;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 4123;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    // An unnamed track gets a looked-up string followed by its track number
                    // instead of an empty name.
                    if (t.Name == string.Empty)
                        s7 = StringTable.Strings.Lookup(51622) + t.Nr;
                    else s7 = t.Name;
                    // The length prefix is s7.Length, the count of UTF-16 characters in the name.
                    dummyInt = s7.Length;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    // BinaryWriter encodes the character array with its own configured encoding.
                    writer.Write(s7.ToCharArray());

                    byteValue = 0x01;
                    writer.Write(byteValue);
                    writer.Write(byteValue);

                    // 6th chunk...
                    writer.Write(chunkMarker);
                    pos = (short)1;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    // This size is fixed, not patched: 50 covers the 2-byte code plus 48 data
                    // bytes, so it matches only when the looked-up string decodes to 48 bytes.
                    dummyInt = 50;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 0x2102;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    // data...
                    s7 = StringTable.Strings.Lookup(51638);
                    string dataHex;
                    // The looked-up string is read as hex pairs, one byte per two characters, so
                    // it must have an even length. An odd length throws in Substring, and a
                    // non-hex pair is written as 0.
                    for (int j = 0; j < s7.Length; j += 2)
                    {
                        dataHex = s7.Substring(j, 2);
                        byte.TryParse(dataHex, System.Globalization.NumberStyles.HexNumber, null, out byteValue);
                        writer.Write(byteValue);
                    }

                    // Patching the name size here, after the 0x2102 chunk, puts that chunk inside
                    // the name chunk. The seek back to nameEnd then resumes writing where it
                    // stopped.
                    nameEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = nameSizePos;
                    dummyInt = Convert.ToInt32(nameEnd - nameSizePos - 4);
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    writer.BaseStream.Position = nameEnd;

                    // Solo flag byte, 1 when soloed and 0 otherwise; it and the next two bytes are
                    // the last bytes of the flags chunk.
                    if (t.Solo)
                        byteValue = 0x01;
                    else
                        byteValue = 0x00;
                    writer.Write(byteValue);

                    byteValue = 0x01;
                    writer.Write(byteValue);

                    byteValue = 0x00;
                    writer.Write(byteValue);

                    // The flags size is patched now, so the flags chunk spans the name chunk plus
                    // these three bytes.
                    flagsEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = flagsSizePos;
                    dummyInt = Convert.ToInt32(flagsEnd - flagsSizePos - 4);
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    writer.BaseStream.Position = flagsEnd;

                    // These four bytes (a byte, a 16-bit 1 and a byte) follow the flags chunk
                    // inside the track info chunk.
                    byteValue = 0x00;
                    writer.Write(byteValue);

                    pos = 1;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    byteValue = 0x01;
                    writer.Write(byteValue);

                    // 101A Chunk Marker...
                    ChunkEntry chunk101AEntry = new ChunkEntry();
                    chunk101AEntry.EventType = 0x0014;
                    chunk101AEntry.EventCode = 0x101a;
                    chunk101AEntry.Name = StringTable.Strings.Lookup(51834);
                    // This entry goes into ExtraChunkHeaders rather than blocks; its Position is
                    // the marker byte about to be written.
                    chunk101AEntry.Position = writer.BaseStream.Position;
                    chunk101AEntry.ChildCount = 1;
                    chunk101AEntry.Description = string.Empty;
                    ExtraChunkHeaders.Add(chunk101AEntry);
                    this.blockCount++;

                    // chunk
                    writer.Write(chunkMarker);
                    pos = (short)2;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    // Fixed size 96 needs no patch: 2-byte code, 4-byte count and five 18-byte
                    // sub-chunks (2 + 4 + 5 × 18 = 96).
                    dummyInt = 96;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 0x101a;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    // Sub-chunk count; it has to stay equal to the loop bound below, or the count
                    // and the fixed size 96 no longer match the bytes written.
                    dummyInt = 5;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    // Each pass adds an index entry without raising blockCount and writes a 0x1036
                    // chunk of size 11: its 2-byte code plus a nested 9-byte 0x1019 chunk whose
                    // size 2 covers only its own code.
                    for (int k = 0; k < 5; k++)
                    {
                        ChunkEntry subChunkEntry = new ChunkEntry();
                        subChunkEntry.EventType = 0x0014;
                        subChunkEntry.EventCode = 0x101a;
                        subChunkEntry.Name = StringTable.Strings.Lookup(51852);
                        subChunkEntry.Position = writer.BaseStream.Position;
                        subChunkEntry.ChildCount = 1;
                        subChunkEntry.Description = string.Empty;
                        ExtraChunkHeaders.Add(subChunkEntry);
                        // chunk
                        writer.Write(chunkMarker);
                        pos = (short)1;
                        if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                        writer.Write(pos);
                        dummyInt = 11;
                        if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                        writer.Write(dummyInt);
                        pos = 0x1036;
                        if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                        writer.Write(pos);
                        writer.Write(chunkMarker);

                        pos = 1;
                        if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                        writer.Write(pos);
                        dummyInt = 2;
                        if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                        writer.Write(dummyInt);
                        pos = 0x1019;
                        if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                        writer.Write(pos);
                    }

                    // Mix chunk. Placeholder 410 is the exact size when each envelope has one
                    // point: 96 (code, 87-byte 0x1029 chunk, 7 trailing bytes) + 33 + 33 + 14 +
                    // 126 + 107 + 1. The patch after the mix data corrects it for other point
                    // counts.
                    writer.Write(chunkMarker);
                    pos = (short)2;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    mixSizePos = writer.BaseStream.Position;
                    dummyInt = 410;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 0x1023;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    writer.Write(chunkMarker);
                    pos = (short)4;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    // Fixed size 80: 2-byte code, one byte, two 4-byte ints and 69 zero bytes (2 +
                    // 1 + 8 + 69).
                    dummyInt = 80;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 0x1029;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    byteValue = 0x01;
                    writer.Write(byteValue);

                    dummyInt = 0x00;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    // Mute is stored as a full 32-bit 0 or 1, unlike the one-byte solo flag.
                    if (t.Mute)
                        dummyInt = 0x01;
                    else
                        dummyInt = 0x00;

                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    byteValue = 0x00;
                    for (int j = 0; j < 69; j++)
                        writer.Write(byteValue);

                    // These seven bytes (int 1, short 3, byte 1) follow the 0x1029 chunk inside
                    // the mix chunk.
                    dummyInt = 0x01;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 3;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    byteValue = 0x01;
                    writer.Write(byteValue);

                    // volume envelope
                    writer.Write(chunkMarker);
                    pos = (short)4;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    // Saved so the envelope size can be patched once the number of points is
                    // known.
                    volSizePos = writer.BaseStream.Position;

                    // Placeholder 26 is the size for one point: code 2 + count 4 + one 18-byte
                    // point + the zero separator + one buffer byte.
                    dummyInt = 26;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 0x1025;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    // Position of the point count, patched with volBuffer.Count after the points
                    // are written.
                    volCountPos = writer.BaseStream.Position;

                    dummyInt = 0x0001;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    volBuffer.Clear();
                    // Each point is written as a 4-byte 1, an 8-byte sample position, a 2-byte 0
                    // and a 4-byte value, 18 bytes in all, and adds one byte to volBuffer.
                    if (t.VolumePointList.Count > 0)
                        for (int j = 0; j < t.VolumePointList.Count; j++)
                        {
                            VolumePoint vp = t.VolumePointList[j];
                            // When the first point lies after sample 0, an extra point at position
                            // 0 with value 0 is written first, and its buffer byte keeps the count
                            // equal to the points written. Example: points at samples 1000 and
                            // 5000 produce three points and a count of 3.
                            if ((j == 0) && (vp.MixPositionInSamples > 0))
                            {
                                dummyInt = 1;
                                if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                                writer.Write(dummyInt);
                                dummyInt = 0;
                                if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                                writer.Write(dummyInt);
                                writer.Write(dummyInt);
                                pos = 0;
                                if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                                writer.Write(pos);
                                dummyInt = 0;
                                if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                                writer.Write(dummyInt);

                                volBuffer.Add(0x0);
                            }

                            dummyInt = 1;
                            if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                            writer.Write(dummyInt);
                            // The position is a 64-bit value whose upper half is zero: in
                            // little-endian order the low word comes first, in big-endian order
                            // the zero word comes first. Convert.ToInt32 throws OverflowException
                            // for positions above Int32.MaxValue, which ends in the catch block.
                            if (bigEndian)
                            {
                                dummyInt = 0;
                                dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                                writer.Write(dummyInt);
                                dummyInt = Convert.ToInt32(vp.MixPositionInSamples);
                                dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                                writer.Write(dummyInt);
                            }
                            else
                            {
                                dummyInt = Convert.ToInt32(vp.MixPositionInSamples);
                                writer.Write(dummyInt);
                                dummyInt = 0;
                                writer.Write(dummyInt);
                            }

                            pos = 0;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);

                            // Gain in tenths of a dB, rounded by Convert.ToInt32 to the nearest
                            // integer with ties to even.
                            double gain = AudioCalculations.GetGaindB(vp.Value) * 10;
                            dummyInt = Convert.ToInt32(gain);

                            // Only values above 60 leave a non-zero buffer byte, equal to the
                            // excess. 8.5 dB gives 85 and a byte of 25, while 6 dB gives 60 and a
                            // byte of 0. Convert.ToByte throws for values above 315. The point's
                            // 4-byte field still gets the full tenths value.
                            if (dummyInt > 60)
                            {
                                byteValue = Convert.ToByte(dummyInt - 60);
                                volBuffer.Add(byteValue);
                            }
                            else
                            {
                                volBuffer.Add(0x0);
                            }

                            if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                            writer.Write(dummyInt);
                        }
                    else
                    {
                        // An empty list writes one point at position 0 with value 0, so the
                        // envelope always has at least one point and a count of at least 1.
                        dummyInt = 1;
                        if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                        writer.Write(dummyInt);
                        dummyInt = 0;
                        if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                        writer.Write(dummyInt);
                        writer.Write(dummyInt);
                        pos = 0;
                        if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                        writer.Write(pos);
                        dummyInt = 0;
                        if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                        writer.Write(dummyInt);
                        volBuffer.Add(0x0);
                    }

                    // A zero separator byte comes before the per-point buffer bytes.
                    byteValue = 0x00;
                    writer.Write(byteValue);

                    for (int j = 0; j < volBuffer.Count; j++)
                    {
                        writer.Write(volBuffer[j]);
                    }

                    // Two patches follow: the chunk size (bytes after the size field), then the
                    // point count 4 bytes further on. Example with two points: 2 + 4 + 2 × 18 + 1
                    // + 2 = 45.
                    volEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = volSizePos;
                    dummyInt = Convert.ToInt32(volEnd - volSizePos - 4);
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    writer.BaseStream.Position = volCountPos;

                    dummyInt = volBuffer.Count;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    writer.BaseStream.Position = volEnd;

                    // new chunk - 2

                    writer.Write(chunkMarker);
                    pos = (short)4;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    // Fixed size 26: the 2-byte code followed by six 4-byte ints (two 1s, then
                    // four 0s).
                    dummyInt = 26;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 0x1025;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    dummyInt = 1;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    writer.Write(dummyInt);
                    dummyInt = 0;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    writer.Write(dummyInt);
                    writer.Write(dummyInt);
                    writer.Write(dummyInt);

                    // new chunk - 3
                    writer.Write(chunkMarker);
                    pos = (short)4;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    // Fixed size 7: 2-byte code, a 4-byte 0 and one 0 byte. This 14-byte empty
                    // 0x1025 chunk is repeated in the loops below.
                    dummyInt = 7;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 0x1025;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    dummyInt = 0;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    byteValue = 0x00;
                    writer.Write(byteValue);

                    // new chunk - 4 stuff
                    writer.Write(chunkMarker);
                    pos = (short)1;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    // Start of the first 0x1026 group. Its size is patched after the pan envelope
                    // and six empty chunks that follow.
                    panGroupSizePos = writer.BaseStream.Position;
                    // Placeholder 119 fits one pan point: 2 + 33 for the pan envelope chunk + 6 ×
                    // 14 for the empty chunks.
                    dummyInt = 119;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 0x1026;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    // pan envelope
                    writer.Write(chunkMarker);
                    pos = (short)4;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    // The pan envelope uses the same layout, placeholder and count patching as the
                    // volume envelope.
                    panSizePos = writer.BaseStream.Position;
                    dummyInt = 26;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 0x1025;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    panCountPos = writer.BaseStream.Position;

                    dummyInt = 0x0001;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    volBuffer.Clear();
                    if (t.PanPointList.Count > 0)
                        for (int j = 0; j < t.PanPointList.Count; j++)
                        {
                            PanPoint pp = t.PanPointList[j];
                            // As with volume, a first point after sample 0 gets a zero point at
                            // position 0 inserted before it.
                            if ((j == 0) && (pp.MixPositionInSamples > 0))
                            {
                                dummyInt = 1;
                                if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                                writer.Write(dummyInt);
                                dummyInt = 0;
                                if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                                writer.Write(dummyInt);
                                writer.Write(dummyInt);
                                pos = 0;
                                if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                                writer.Write(pos);
                                dummyInt = 0;
                                if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                                writer.Write(dummyInt);

                                volBuffer.Add(0x0);
                            }

                            dummyInt = 1;
                            if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                            writer.Write(dummyInt);
                            if (bigEndian)
                            {
                                dummyInt = 0;
                                dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                                writer.Write(dummyInt);
                                dummyInt = Convert.ToInt32(pp.MixPositionInSamples);
                                dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                                writer.Write(dummyInt);
                            }
                            else
                            {
                                dummyInt = Convert.ToInt32(pp.MixPositionInSamples);
                                writer.Write(dummyInt);
                                dummyInt = 0;
                                writer.Write(dummyInt);
                            }

                            pos = 0;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);

                            // ToPercent's result is written as the point's 4-byte value. The
                            // buffer byte for a pan point is always 0.
                            dummyInt = ToPercent(pp.Value);
                            if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                            writer.Write(dummyInt);
                            volBuffer.Add(0x0);
                        }
                    else
                    {
                        dummyInt = 1;
                        if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                        writer.Write(dummyInt);
                        dummyInt = 0;
                        if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                        writer.Write(dummyInt);
                        writer.Write(dummyInt);
                        pos = 0;
                        if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                        writer.Write(pos);
                        dummyInt = 0;
                        if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                        writer.Write(dummyInt);
                        volBuffer.Add(0x0);
                    }

                    byteValue = 0x00;
                    writer.Write(byteValue);

                    for (int j = 0; j < volBuffer.Count; j++)
                    {
                        writer.Write(volBuffer[j]);
                    }

                    // Patched like the volume envelope; the count again includes any point
                    // inserted at position 0.
                    panEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = panSizePos;
                    dummyInt = Convert.ToInt32(panEnd - panSizePos - 4);
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    writer.BaseStream.Position = panCountPos;

                    dummyInt = volBuffer.Count;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    writer.BaseStream.Position = panEnd;

                    // Six empty 14-byte 0x1025 chunks close the first 0x1026 group.
                    for (int j = 0; j < 6; j++)
                    {
                        writer.Write(chunkMarker);
                        pos = (short)4;
                        if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                        writer.Write(pos);
                        dummyInt = 7;
                        if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                        writer.Write(dummyInt);
                        pos = 0x1025;
                        if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                        writer.Write(pos);
                        dummyInt = 0;
                        if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                        writer.Write(dummyInt);
                        byteValue = 0x00;
                        writer.Write(byteValue);
                    }

                    // Patching here makes the first group span the pan envelope and the six empty
                    // chunks.
                    panEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = panGroupSizePos;
                    dummyInt = Convert.ToInt32(panEnd - panGroupSizePos - 4);
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    writer.BaseStream.Position = panEnd;
                    // Second 0x1026 group, fixed size 100: its 2-byte code plus seven 14-byte
                    // empty chunks (2 + 98).
                    writer.Write(chunkMarker);
                    pos = (short)1;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);
                    dummyInt = 100;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    pos = 0x1026;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    for (int j = 0; j < 7; j++)
                    {
                        writer.Write(chunkMarker);
                        pos = (short)4;
                        if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                        writer.Write(pos);
                        dummyInt = 7;
                        if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                        writer.Write(dummyInt);
                        pos = 0x1025;
                        if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                        writer.Write(pos);
                        dummyInt = 0;
                        if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                        writer.Write(dummyInt);
                        byteValue = 0x00;
                        writer.Write(byteValue);
                    }

                    // Final byte of the mix chunk; the mix size is patched right after it.
                    byteValue = 0x01;
                    writer.Write(byteValue);

                    mixEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = mixSizePos;
                    dummyInt = Convert.ToInt32(mixEnd - mixSizePos - 4);
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    writer.BaseStream.Position = mixEnd;

                    // Count 10, followed by ten copies of the same hex-decoded string; the count
                    // and the loop bound must agree.
                    dummyInt = 10;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    for (int j = 0; j < 10; j++)
                    {
                        s7 = StringTable.Strings.Lookup(51874);
                        // Same hex-pair decoding as the 0x2102 data: an even length is required
                        // and non-hex pairs become 0.
                        for (int k = 0; k < s7.Length; k += 2)
                        {
                            dataHex = s7.Substring(k, 2);
                            byte.TryParse(dataHex, System.Globalization.NumberStyles.HexNumber, null, out byteValue);
                            writer.Write(byteValue);
                        }
                    }

                    // Remaining fixed fields of the track info chunk: two 1 bytes, the ints 2
                    // through 6, two zero ints and a zero byte.
                    byteValue = 0x01;
                    writer.Write(byteValue);
                    writer.Write(byteValue);

                    dummyInt = 0x02;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    dummyInt = 0x03;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    dummyInt = 0x04;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    dummyInt = 0x05;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    dummyInt = 0x06;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    dummyInt = 0;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    dummyInt = 0;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    byteValue = 0x00;
                    writer.Write(byteValue);

                    // The track info size is patched after its last byte, so it spans the flags
                    // chunk, the 0x101A group, the mix chunk and these fields.
                    trackInfoEnd = writer.BaseStream.Position;

                    writer.BaseStream.Position = trackInfoSizePos;

                    dummyInt = Convert.ToInt32(trackInfoEnd - trackInfoSizePos - 4);
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    writer.BaseStream.Position = trackInfoEnd;

                    // After the track info chunk, the track chunk ends with the track index i, a
                    // 1, i again, a 16-bit -1 and a hex-decoded string.
                    dummyInt = i;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    dummyInt = 0x01;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);
                    dummyInt = i;
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    pos = -1;
                    if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                    writer.Write(pos);

                    s7 = StringTable.Strings.Lookup(53302);
                    for (int j = 0; j < s7.Length; j += 2)
                    {
                        dataHex = s7.Substring(j, 2);
                        byte.TryParse(dataHex, System.Globalization.NumberStyles.HexNumber, null, out byteValue);
                        writer.Write(byteValue);
                    }

                    // The track size is patched last, because the track chunk encloses every other
                    // chunk written for this track.
                    trackEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = trackSizePos;
                    dummyInt = Convert.ToInt32(trackEnd - trackSizePos - 4);
                    if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                    writer.Write(dummyInt);

                    writer.BaseStream.Position = trackEnd;
                }

                // One chunk per clip of each video track; all clips of a track carry that track's
                // name. A video track with no clips writes nothing and adds nothing to the root
                // count.
                if (this.VideoTrackCount > 0)
                {
                    for (int i = 0; i < VideoTrackList.Count; i++)
                    {
                        BraviBex.Model.Track t = VideoTrackList[i];
                        for (int j = 0; j < t.ClipList.Count; j++)
                        {
                            ChunkEntry videoClipEntry = new ChunkEntry();
                            videoClipEntry.EventType = 0x0014;
                            videoClipEntry.EventCode = 0x2009;
                            // The sanitized track name is used both for this index entry and, as
                            // UTF-8 bytes, for the name written into the file.
                            videoClipEntry.Name = SanitizeFileName(t.Name);
                            videoClipEntry.Position = writer.BaseStream.Position;
                            videoClipEntry.ChildCount = 1;
                            videoClipEntry.Description = string.Empty;
                            // Appended to blocks without raising blockCount or
                            // rootEntry.ChildCount.
                            blocks.Add(videoClipEntry);
                            // chunk

                            writer.Write(chunkMarker);
                            pos = (short)2;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);
                            // CHUNK_START_POSITION marks this clip chunk's size field; 0xB8 is a
                            // placeholder overwritten at the end of the iteration.
                            long CHUNK_START_POSITION = writer.BaseStream.Position;
                            dummyInt = 0xB8;
                            if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                            writer.Write(dummyInt);
                            pos = 0x1020;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);

                            // track name chunk
                            writer.Write(chunkMarker);
                            pos = 3;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);
                            // 0x4B is a placeholder. The size is patched after the 0x2102 chunk,
                            // so that chunk sits inside the name chunk.
                            long CHUNK_START_POSITION2 = writer.BaseStream.Position;
                            dummyInt = 0x4B;
                            if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                            writer.Write(dummyInt);
                            pos = 0x101B;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);
                            byte[] UTF8BytesTrackName = System.Text.Encoding.UTF8.GetBytes(SanitizeFileName(t.Name));
                            // Unlike the audio track name, the length prefix here is the UTF-8
                            // byte count, and those exact bytes are written.
                            dummyInt = UTF8BytesTrackName.Length;
                            if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                            writer.Write(dummyInt);
                            writer.Write(UTF8BytesTrackName);

                            byteValue = 0x01;
                            writer.Write(byteValue);
                            writer.Write(byteValue);

                            writer.Write(chunkMarker);
                            pos = (short)1;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);
                            dummyInt = 50;
                            if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                            writer.Write(dummyInt);
                            pos = 0x2102;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);

                            // Here the looked-up string is written as its UTF-8 bytes, not decoded
                            // from hex pairs, under the same fixed size 50.
                            string s21 = StringTable.Strings.Lookup(54266);
                            byte[] Loc99 = System.Text.Encoding.UTF8.GetBytes(s21);
                            writer.Write(Loc99);

                            endPos = writer.BaseStream.Position;
                            writer.BaseStream.Position = CHUNK_START_POSITION2;
                            dummyInt = (int)(endPos - CHUNK_START_POSITION2 - 4);

                            // NetworkToHostOrder reverses the bytes exactly as HostToNetworkOrder
                            // does, so this size is encoded like the others.
                            if (bigEndian) dummyInt = IPAddress.NetworkToHostOrder(dummyInt);
                            writer.Write(dummyInt);
                            writer.BaseStream.Position = endPos;

                            // chunk
                            dummyInt = 0;
                            // A 4-byte zero after the name chunk, still inside the clip chunk.
                            if (bigEndian) dummyInt = IPAddress.NetworkToHostOrder(dummyInt);
                            writer.Write(dummyInt);

                            // unknown chunk
                            writer.Write(chunkMarker);
                            pos = (short)2;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);
                            dummyInt = 0x59;
                            if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                            writer.Write(dummyInt);
                            pos = 0x200E;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);

                            writer.Write(chunkMarker);
                            pos = (short)9;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);
                            dummyInt = 0x48;
                            if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                            writer.Write(dummyInt);
                            pos = 0x2015;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);
                            writer.Write(chunkMarker);
                            pos = (short)1;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);
                            dummyInt = 0x0C;
                            if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                            writer.Write(dummyInt);
                            // 0x2039 has size 12: its 2-byte code, the 9-byte 0x2037 chunk and the
                            // reverse byte written after it.
                            pos = 0x2039;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);
                            writer.Write(chunkMarker);
                            pos = (short)1;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);
                            dummyInt = 0x02;
                            if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                            writer.Write(dummyInt);
                            // The 0x2037 chunk's size 2 covers only its own code.
                            pos = 0x2037;
                            if (bigEndian) pos = IPAddress.HostToNetworkOrder(pos);
                            writer.Write(pos);
                            byte reverse = 0x00;
                            writer.Write(reverse);

                            // The clip size is patched from CHUNK_START_POSITION, so it spans
                            // everything written for this clip.
                            endPos = writer.BaseStream.Position;
                            writer.BaseStream.Position = CHUNK_START_POSITION;
                            dummyInt = (int)(endPos - CHUNK_START_POSITION - 4);
                            if (bigEndian) dummyInt = IPAddress.NetworkToHostOrder(dummyInt);
                            writer.Write(dummyInt);

                            writer.BaseStream.Position = endPos;
                        }
                    }
                }

                // block size at the beginning of the file...
                endPos = writer.BaseStream.Position;
                // The root size is patched last. It covers the child count and every track and
                // clip chunk, after each inner size was already patched, innermost first.
                writer.BaseStream.Position = rootSizePos;
                dummyInt = Convert.ToInt32(endPos - rootSizePos - 4);
                if (bigEndian) dummyInt = IPAddress.HostToNetworkOrder(dummyInt);
                writer.Write(dummyInt);

                // Leaves the stream at the end of the root chunk for whatever the caller writes
                // next.
                writer.BaseStream.Position = endPos;
            }
            catch (Exception ex)
            {
                // Any exception stops writing at that point, for example a failed seek, Substring
                // on an odd-length hex string, or a Convert overflow. The bytes already written
                // stay in the stream, and the failure is reported only through these two log
                // calls.
                Fire_WriteLog(this, StringTable.Strings.Lookup(54702), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
        #endregion
    }
}
