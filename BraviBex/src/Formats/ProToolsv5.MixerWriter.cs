/*
 * Writes the mixer part of a session file through a BinaryWriter, starting at offsets the caller
 * supplies. Chunks built field by field share one layout: a marker byte, a short, a 4-byte size
 * that counts the bytes after that size field, then a 2-byte type. When bigEndian is set, every
 * multi-byte value passes through HostToNetworkOrder first. The track writer nests chunks for each
 * track and fills in each size afterwards: it remembers where the size field sits, writes a
 * placeholder, seeks back once the chunk's end is known, then returns to the end. The four other
 * writers emit fixed byte runs decoded from hex strings. Every method records ChunkEntry items in
 * the shared blocks or SubRecords lists, bumps blockCount, and catches any exception, logging it
 * and returning with the stream partly written.
 */
namespace BraviBex.Formats
{
    using BraviBex.Model;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Runtime.CompilerServices;

    public partial class ProToolsv5 : Project
    {
        /// <summary>
        /// Writes one header chunk followed by one nested chunk tree for each entry in TrackList,
        /// starting at position. The track's name, solo and mute flags, its volume envelope and its
        /// pan envelope come from the Track; the rest are fixed values. When bigEndian is set, each
        /// short and int is swapped with HostToNetworkOrder before BinaryWriter writes it.
        /// BinaryWriter itself always writes little-endian, so this gives big-endian bytes on a
        /// little-endian host. Sizes are patched innermost first, and each patch seeks back to the
        /// stored chunk end, so later writes continue in the right place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteSessionTracks(BinaryWriter writer, long position, bool bigEndian, bool includeVideo, bool option)
        {
            // This byte opens every chunk this method writes; each one is followed by a short, a
            // 4-byte size and a 2-byte type.
            byte marker = 90;
            int intValue = 0;
            short shortValue;
            byte byteValue = 0;
            string text = string.Empty;
            long sizePosition = 0L;
            long endPosition = 0L;
            long trackSizePosition = 0L;
            long channelEnd = 0L;
            long channelSizePosition = 0L;
            long panEnd = 0L;
            long nameBlockEnd = 0L;
            long nameSizePosition = 0L;
            long nameBlockSizePosition = 0L;
            long mixSizePosition = 0L;
            long trackEnd = 0L;
            long nameEnd = 0L;
            long mixEnd = 0L;
            long volumeSizePosition = 0L;
            long panCountPosition = 0L;
            long panGroupSizePosition = 0L;
            long volumeEnd = 0L;
            long volumeCountPosition = 0L;
            long panSizePosition = 0L;
            // One byte per envelope point is collected here while the point records are written.
            // The list is cleared before the volume envelope and again before the pan envelope,
            // and its count is written back as that envelope's point count.
            List<byte> levels = new List<byte>();
            try
            {
                // Everything below is relative to the caller's offset; the header entry's
                // StartPosition uses the same value.
                writer.BaseStream.Position = position;
                // The header is registered in blocks before any bytes are written, so even a
                // failed write leaves an entry behind. Its ChildCount grows by one for each track.
                ChunkEntry header = new ChunkEntry();
                header.Level = 20;
                header.BlockType = 0x2009;
                header.Name = StringTable.Strings.Lookup(0x19BF8);
                header.StartPosition = position;
                header.ChildCount = 1;
                header.Description = string.Empty;
                this.blocks.Add(header);
                this.blockCount++;
                // Header chunk: marker, short 1, size, type 0x2009, then the track count.
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian)
                {
                    shortValue = IPAddress.HostToNetworkOrder(shortValue);
                }
                writer.Write(shortValue);
                // The header size covers all track chunks, so only its position is kept here; it
                // is patched after the loop.
                sizePosition = writer.BaseStream.Position;
                // The placeholder 6 is the type (2 bytes) plus the count (4 bytes), which is the
                // size when TrackList is empty. Otherwise the patch at the end replaces it.
                intValue = 6;
                if (bigEndian)
                {
                    intValue = IPAddress.HostToNetworkOrder(intValue);
                }
                writer.Write(intValue);
                shortValue = header.BlockType;
                if (bigEndian)
                {
                    shortValue = IPAddress.HostToNetworkOrder(shortValue);
                }
                writer.Write(shortValue);
                // The count written is TrackList.Count plus one when includeVideo is set and
                // VideoTrackCount is positive. For example, 3 tracks plus video writes 4.
                intValue = base.TrackList.Count;
                if (includeVideo && (base.VideoTrackCount > 0))
                {
                    intValue++;
                }
                if (bigEndian)
                {
                    intValue = IPAddress.HostToNetworkOrder(intValue);
                }
                writer.Write(intValue);
                // Each pass writes one complete track chunk. Its size is patched at trackEnd
                // before the next pass starts.
                for (int trackIndex = 0; trackIndex < base.TrackList.Count; trackIndex++)
                {
                    Track track = base.TrackList[trackIndex];
                    // The per-track entry takes its name from SanitizeName, while the bytes
                    // written below use the raw track name or a fallback name.
                    ChunkEntry trackEntry = new ChunkEntry();
                    trackEntry.Level = 20;
                    trackEntry.BlockType = 0x2009;
                    trackEntry.Name = this.SanitizeName(track.Name);
                    trackEntry.StartPosition = writer.BaseStream.Position;
                    trackEntry.ChildCount = 1;
                    trackEntry.Description = string.Empty;
                    this.blocks.Add(trackEntry);
                    header.ChildCount++;
                    // Track chunk, type 0x101d. Its placeholder size 0x117b is replaced at
                    // trackEnd with the real length, which covers the channel chunk and the
                    // trailer written after it.
                    writer.Write(marker);
                    shortValue = 5;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // trackSizePosition points at the 4-byte size, so the patch is trackEnd minus
                    // this position minus 4.
                    trackSizePosition = writer.BaseStream.Position;
                    intValue = 0x117b;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x101d;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // Channel chunk, type 0x101c, nested inside the track chunk. Its size is
                    // patched at channelEnd once the mix chunk and the fixed runs after it are
                    // written.
                    writer.Write(marker);
                    shortValue = 7;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    channelSizePosition = writer.BaseStream.Position;
                    intValue = 0x1074;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x101c;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // Name-block chunk, type 0x102d. It wraps the name chunk plus the solo byte
                    // and two fixed bytes, and its size is patched at nameBlockEnd.
                    writer.Write(marker);
                    shortValue = 2;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    nameBlockSizePosition = writer.BaseStream.Position;
                    intValue = 0x54;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x102d;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // Name chunk, type 0x101b. It holds the length-prefixed name, two bytes of 1
                    // and a fixed sub-chunk; its size is patched at nameEnd.
                    writer.Write(marker);
                    shortValue = 3;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    nameSizePosition = writer.BaseStream.Position;
                    intValue = 0x48;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x101b;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // An empty name is replaced by a looked-up prefix followed by the track
                    // number, so every track gets a non-empty name in the file.
                    if (track.Name == string.Empty)
                    {
                        text = StringTable.Strings.Lookup(0x19C08) + track.Nr.ToString();
                    }
                    else
                    {
                        text = track.Name;
                    }
                    // The prefix is the character count. Write(char[]) uses the writer's encoding,
                    // so the prefix equals the number of bytes that follow only when each
                    // character encodes to one byte.
                    intValue = text.Length;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    writer.Write(text.ToCharArray());
                    // The same byte value 1 is written twice right after the name characters.
                    byteValue = 1;
                    writer.Write(byteValue);
                    writer.Write(byteValue);
                    // A sub-chunk of type 0x2102 whose size is written as a fixed 50 and never
                    // patched. Its body is the byte run decoded just below.
                    writer.Write(marker);
                    shortValue = 1;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    intValue = 50;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x2102;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // The looked-up string is read as consecutive pairs of hex digits, and each
                    // pair is written as one byte. An odd-length string makes Substring throw on
                    // its last character, and a non-hex pair makes Convert.ToByte throw. Either
                    // error lands in the catch after earlier bytes are already written.
                    text = StringTable.Strings.Lookup(0x19C18);
                    string hex = null;
                    int k;
                    for (k = 0; k < text.Length; k += 2)
                    {
                        hex = text.Substring(k, 2);
                        byteValue = Convert.ToByte(hex, 0x10);
                        writer.Write(byteValue);
                    }
                    // Patches the name chunk size. For example, with the size field at offset 200
                    // and nameEnd at 290, the value written is 290 - 200 - 4 = 86. Convert.ToInt32
                    // throws if the difference exceeds the int range.
                    nameEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = nameSizePosition;
                    intValue = Convert.ToInt32(((nameEnd - nameSizePosition) - 4L));
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    // Returning to nameEnd is needed because the patch left the position just
                    // after the size field.
                    writer.BaseStream.Position = nameEnd;
                    // One solo byte, 1 when the track is soloed and 0 otherwise, followed by fixed
                    // bytes 1 and 0. All three sit inside the name-block chunk but after the name
                    // chunk.
                    if (track.Solo)
                    {
                        byteValue = 1;
                    }
                    else
                    {
                        byteValue = 0;
                    }
                    writer.Write(byteValue);
                    byteValue = 1;
                    writer.Write(byteValue);
                    byteValue = 0;
                    writer.Write(byteValue);
                    // Name-block size covers the type, the whole name chunk and the three bytes
                    // above. It is patched only after the inner name chunk is complete.
                    nameBlockEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = nameBlockSizePosition;
                    intValue = Convert.ToInt32(((nameBlockEnd - nameBlockSizePosition) - 4L));
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    writer.BaseStream.Position = nameBlockEnd;
                    // A byte 0, a short 1 and a byte 1 sit directly in the channel chunk, between
                    // the name block and the group chunk.
                    byteValue = 0;
                    writer.Write(byteValue);
                    shortValue = 1;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    byteValue = 1;
                    writer.Write(byteValue);
                    // The group chunk and its slots are recorded in SubRecords rather than blocks.
                    ChunkEntry groupEntry = new ChunkEntry();
                    groupEntry.Level = 20;
                    groupEntry.BlockType = 0x101a;
                    groupEntry.Name = StringTable.Strings.Lookup(0x19CDC);
                    groupEntry.StartPosition = writer.BaseStream.Position;
                    groupEntry.ChildCount = 1;
                    groupEntry.Description = string.Empty;
                    this.SubRecords.Add(groupEntry);
                    this.blockCount++;
                    writer.Write(marker);
                    shortValue = 2;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // The fixed size 0x60 = 96 matches the body: type 2 + count 4 + 5 slots of 18
                    // bytes each (two 9-byte chunk headers), giving 2 + 4 + 90 = 96. It is not
                    // patched, so changing the slot layout requires changing this value.
                    intValue = 0x60;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x101a;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // Slot count, which must stay equal to the number of passes in the loop below
                    // for the fixed size above to hold.
                    intValue = 5;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    k = 0;
                    // Writes exactly five slots. Each slot is a 0x1036 chunk of fixed size 11: its
                    // type (2) plus one nested 9-byte chunk (marker 1 + short 2 + size 4 + type
                    // 2).
                    while (k < 5)
                    {
                        ChunkEntry slotEntry = new ChunkEntry();
                        slotEntry.Level = 20;
                        slotEntry.BlockType = 0x101a;
                        slotEntry.Name = StringTable.Strings.Lookup(0x19CEE);
                        slotEntry.StartPosition = writer.BaseStream.Position;
                        slotEntry.ChildCount = 1;
                        slotEntry.Description = string.Empty;
                        this.SubRecords.Add(slotEntry);
                        writer.Write(marker);
                        shortValue = 1;
                        if (bigEndian)
                        {
                            shortValue = IPAddress.HostToNetworkOrder(shortValue);
                        }
                        writer.Write(shortValue);
                        intValue = 11;
                        if (bigEndian)
                        {
                            intValue = IPAddress.HostToNetworkOrder(intValue);
                        }
                        writer.Write(intValue);
                        shortValue = 0x1036;
                        if (bigEndian)
                        {
                            shortValue = IPAddress.HostToNetworkOrder(shortValue);
                        }
                        writer.Write(shortValue);
                        // The nested chunk has type 0x1019 and size 2, so it consists of its type
                        // field alone.
                        writer.Write(marker);
                        shortValue = 1;
                        if (bigEndian)
                        {
                            shortValue = IPAddress.HostToNetworkOrder(shortValue);
                        }
                        writer.Write(shortValue);
                        intValue = 2;
                        if (bigEndian)
                        {
                            intValue = IPAddress.HostToNetworkOrder(intValue);
                        }
                        writer.Write(intValue);
                        shortValue = 0x1019;
                        if (bigEndian)
                        {
                            shortValue = IPAddress.HostToNetworkOrder(shortValue);
                        }
                        writer.Write(shortValue);
                        k++;
                    }
                    // Mix chunk, type 0x1023. The placeholder 0x19a is replaced at mixEnd. The
                    // chunk holds the 0x1029 chunk, the volume and pan chunks, the two 0x1026
                    // groups and a final byte.
                    writer.Write(marker);
                    shortValue = 2;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    mixSizePosition = writer.BaseStream.Position;
                    intValue = 0x19a;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x1023;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // A 0x1029 chunk with fixed size 80, which equals its body: type 2 + byte 1 +
                    // int 4 + mute int 4 + 69 zero bytes = 80.
                    writer.Write(marker);
                    shortValue = 4;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    intValue = 80;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x1029;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    byteValue = 1;
                    writer.Write(byteValue);
                    intValue = 0;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    // The mute flag is written as a full 4-byte int, 1 for muted and 0 otherwise.
                    if (track.Mute)
                    {
                        intValue = 1;
                    }
                    else
                    {
                        intValue = 0;
                    }
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    byteValue = 0;
                    // The loop runs 0x45 = 69 times, one zero byte per pass, to fill out the fixed
                    // 80-byte body.
                    for (k = 0; k < 0x45; k++)
                    {
                        writer.Write(byteValue);
                    }
                    // An int 1, a short 3 and a byte 1 follow the 0x1029 chunk directly inside the
                    // mix chunk.
                    intValue = 1;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 3;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    byteValue = 1;
                    writer.Write(byteValue);
                    // Volume envelope chunk, type 0x1025. Both its size and its point count are
                    // placeholders, patched once the points and level bytes are known.
                    writer.Write(marker);
                    shortValue = 4;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // The placeholder 0x1a = 26 is the exact size of the no-points case: type 2 +
                    // count 4 + one 18-byte point + byte 1 + one level byte.
                    volumeSizePosition = writer.BaseStream.Position;
                    intValue = 0x1a;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x1025;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // The point count is written as 1 here and overwritten later with
                    // levels.Count.
                    volumeCountPosition = writer.BaseStream.Position;
                    intValue = 1;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    // The list must be emptied here, because it still holds the previous track's
                    // pan levels.
                    levels.Clear();
                    // Either the track's own points are written, or a single point at position 0
                    // with value 0 stands in for an empty list.
                    if (track.VolumePointList.Count > 0)
                    {
                        k = 0;
                        while (k < track.VolumePointList.Count)
                        {
                            VolumePoint point = track.VolumePointList[k];
                            // When the first point starts after sample 0, an extra point at
                            // position 0 with value 0 is written first, along with a level byte of
                            // 0. For example, points at 1000 and 5000 produce three records and a
                            // count of 3.
                            if ((k == 0) && (point.MixPositionInSamples > 0.0))
                            {
                                intValue = 1;
                                if (bigEndian)
                                {
                                    intValue = IPAddress.HostToNetworkOrder(intValue);
                                }
                                writer.Write(intValue);
                                intValue = 0;
                                if (bigEndian)
                                {
                                    intValue = IPAddress.HostToNetworkOrder(intValue);
                                }
                                writer.Write(intValue);
                                writer.Write(intValue);
                                shortValue = 0;
                                if (bigEndian)
                                {
                                    shortValue = IPAddress.HostToNetworkOrder(shortValue);
                                }
                                writer.Write(shortValue);
                                intValue = 0;
                                if (bigEndian)
                                {
                                    intValue = IPAddress.HostToNetworkOrder(intValue);
                                }
                                writer.Write(intValue);
                                levels.Add(0);
                            }
                            // Each point record is 18 bytes: an int 1, an 8-byte position, a short
                            // 0, and an int value.
                            intValue = 1;
                            if (bigEndian)
                            {
                                intValue = IPAddress.HostToNetworkOrder(intValue);
                            }
                            writer.Write(intValue);
                            // The position is written as two ints that together form an 8-byte
                            // value with a zero upper half in the chosen byte order. Big-endian
                            // puts the zero int first, little-endian puts it second.
                            if (bigEndian)
                            {
                                intValue = 0;
                                intValue = IPAddress.HostToNetworkOrder(intValue);
                                writer.Write(intValue);
                                // Convert.ToInt32 rounds to the nearest integer, with halves going
                                // to the even neighbour. Positions beyond the int range throw and
                                // end the whole write in the catch.
                                intValue = Convert.ToInt32(point.MixPositionInSamples);
                                intValue = IPAddress.HostToNetworkOrder(intValue);
                                writer.Write(intValue);
                            }
                            else
                            {
                                intValue = Convert.ToInt32(point.MixPositionInSamples);
                                writer.Write(intValue);
                                intValue = 0;
                                writer.Write(intValue);
                            }
                            shortValue = 0;
                            if (bigEndian)
                            {
                                shortValue = IPAddress.HostToNetworkOrder(shortValue);
                            }
                            writer.Write(shortValue);
                            // The stored value is the gain in dB times ten, rounded. For example,
                            // 9.0 dB gives 90, and -3.0 dB gives -30.
                            double gainTimesTen = AudioCalculations.GetGaindB(point.Value) * 10.0;
                            intValue = Convert.ToInt32(gainTimesTen);
                            // The level byte is the tenth-dB value minus 60, clamped at 0. For
                            // example, 90 gives 30 and -30 gives 0. A value above 315 makes
                            // Convert.ToByte throw, which ends the write in the catch.
                            if (intValue > 60)
                            {
                                byteValue = Convert.ToByte(intValue - 60);
                                levels.Add(byteValue);
                            }
                            else
                            {
                                levels.Add(0);
                            }
                            if (bigEndian)
                            {
                                intValue = IPAddress.HostToNetworkOrder(intValue);
                            }
                            writer.Write(intValue);
                            k++;
                        }
                    }
                    else
                    {
                        // Empty volume list: one 18-byte point at position 0 with value 0, plus
                        // one level byte 0, so the count becomes 1.
                        intValue = 1;
                        if (bigEndian)
                        {
                            intValue = IPAddress.HostToNetworkOrder(intValue);
                        }
                        writer.Write(intValue);
                        intValue = 0;
                        if (bigEndian)
                        {
                            intValue = IPAddress.HostToNetworkOrder(intValue);
                        }
                        writer.Write(intValue);
                        writer.Write(intValue);
                        shortValue = 0;
                        if (bigEndian)
                        {
                            shortValue = IPAddress.HostToNetworkOrder(shortValue);
                        }
                        writer.Write(shortValue);
                        intValue = 0;
                        if (bigEndian)
                        {
                            intValue = IPAddress.HostToNetworkOrder(intValue);
                        }
                        writer.Write(intValue);
                        levels.Add(0);
                    }
                    // A zero byte, then one level byte per point record in the order they were
                    // added, so the level bytes line up with the records.
                    byteValue = 0;
                    writer.Write(byteValue);
                    k = 0;
                    while (k < levels.Count)
                    {
                        writer.Write(levels[k]);
                        k++;
                    }
                    // Patches both placeholders. For two points with the first at 0, the size is 2
                    // + 4 + 2 * 18 + 1 + 2 = 45 and the count is 2. The stream then returns to
                    // volumeEnd.
                    volumeEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = volumeSizePosition;
                    intValue = Convert.ToInt32(((volumeEnd - volumeSizePosition) - 4L));
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    writer.BaseStream.Position = volumeCountPosition;
                    intValue = levels.Count;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    writer.BaseStream.Position = volumeEnd;
                    // A second 0x1025 chunk with fixed size 26: type 2 + int 1 + int 1 + four zero
                    // ints 16 = 26. The int 1 is written twice by reusing the already swapped
                    // value.
                    writer.Write(marker);
                    shortValue = 4;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    intValue = 0x1a;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x1025;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    intValue = 1;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    writer.Write(intValue);
                    intValue = 0;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    writer.Write(intValue);
                    writer.Write(intValue);
                    writer.Write(intValue);
                    // An empty 0x1025 chunk of size 7: type 2 + int 0 + byte 0.
                    writer.Write(marker);
                    shortValue = 4;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    intValue = 7;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x1025;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    intValue = 0;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    byteValue = 0;
                    writer.Write(byteValue);
                    // First 0x1026 group. Its placeholder 0x77 = 119 is the single-pan-point case:
                    // type 2 + a 33-byte pan chunk + six empty 14-byte chunks (84). It is patched
                    // after those six chunks.
                    writer.Write(marker);
                    shortValue = 1;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    panGroupSizePosition = writer.BaseStream.Position;
                    intValue = 0x77;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x1026;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // Pan envelope chunk, type 0x1025, with the same layout and patching as the
                    // volume chunk above.
                    writer.Write(marker);
                    shortValue = 4;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    panSizePosition = writer.BaseStream.Position;
                    intValue = 0x1a;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x1025;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    panCountPosition = writer.BaseStream.Position;
                    intValue = 1;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    // The level list is reused for pan. Every pan point adds a 0 byte, so here the
                    // list only supplies the count and the trailing zero bytes.
                    levels.Clear();
                    if (track.PanPointList.Count > 0)
                    {
                        k = 0;
                        while (k < track.PanPointList.Count)
                        {
                            PanPoint panPoint = track.PanPointList[k];
                            // The same leading zero point as for volume is written when the first
                            // pan point starts after sample 0.
                            if ((k == 0) && (panPoint.MixPositionInSamples > 0.0))
                            {
                                intValue = 1;
                                if (bigEndian)
                                {
                                    intValue = IPAddress.HostToNetworkOrder(intValue);
                                }
                                writer.Write(intValue);
                                intValue = 0;
                                if (bigEndian)
                                {
                                    intValue = IPAddress.HostToNetworkOrder(intValue);
                                }
                                writer.Write(intValue);
                                writer.Write(intValue);
                                shortValue = 0;
                                if (bigEndian)
                                {
                                    shortValue = IPAddress.HostToNetworkOrder(shortValue);
                                }
                                writer.Write(shortValue);
                                intValue = 0;
                                if (bigEndian)
                                {
                                    intValue = IPAddress.HostToNetworkOrder(intValue);
                                }
                                writer.Write(intValue);
                                levels.Add(0);
                            }
                            intValue = 1;
                            if (bigEndian)
                            {
                                intValue = IPAddress.HostToNetworkOrder(intValue);
                            }
                            writer.Write(intValue);
                            if (bigEndian)
                            {
                                intValue = 0;
                                intValue = IPAddress.HostToNetworkOrder(intValue);
                                writer.Write(intValue);
                                intValue = Convert.ToInt32(panPoint.MixPositionInSamples);
                                intValue = IPAddress.HostToNetworkOrder(intValue);
                                writer.Write(intValue);
                            }
                            else
                            {
                                intValue = Convert.ToInt32(panPoint.MixPositionInSamples);
                                writer.Write(intValue);
                                intValue = 0;
                                writer.Write(intValue);
                            }
                            shortValue = 0;
                            if (bigEndian)
                            {
                                shortValue = IPAddress.HostToNetworkOrder(shortValue);
                            }
                            writer.Write(shortValue);
                            // The value field is whatever FactorToPercent returns for the point.
                            intValue = this.FactorToPercent(panPoint.Value);
                            if (bigEndian)
                            {
                                intValue = IPAddress.HostToNetworkOrder(intValue);
                            }
                            writer.Write(intValue);
                            levels.Add(0);
                            k++;
                        }
                    }
                    else
                    {
                        // Empty pan list: one zero point at position 0 and one level byte, giving
                        // a count of 1.
                        intValue = 1;
                        if (bigEndian)
                        {
                            intValue = IPAddress.HostToNetworkOrder(intValue);
                        }
                        writer.Write(intValue);
                        intValue = 0;
                        if (bigEndian)
                        {
                            intValue = IPAddress.HostToNetworkOrder(intValue);
                        }
                        writer.Write(intValue);
                        writer.Write(intValue);
                        shortValue = 0;
                        if (bigEndian)
                        {
                            shortValue = IPAddress.HostToNetworkOrder(shortValue);
                        }
                        writer.Write(shortValue);
                        intValue = 0;
                        if (bigEndian)
                        {
                            intValue = IPAddress.HostToNetworkOrder(intValue);
                        }
                        writer.Write(intValue);
                        levels.Add(0);
                    }
                    byteValue = 0;
                    writer.Write(byteValue);
                    k = 0;
                    while (k < levels.Count)
                    {
                        writer.Write(levels[k]);
                        k++;
                    }
                    // Patches the pan size and count in the same way as the volume chunk, then
                    // returns to panEnd before appending the empty chunks.
                    panEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = panSizePosition;
                    intValue = Convert.ToInt32(((panEnd - panSizePosition) - 4L));
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    writer.BaseStream.Position = panCountPosition;
                    intValue = levels.Count;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    writer.BaseStream.Position = panEnd;
                    // Six empty 0x1025 chunks. Each occupies 14 bytes in the stream: marker 1 +
                    // short 2 + size 4 + type 2 + int 4 + byte 1.
                    for (k = 0; k < 6; k++)
                    {
                        writer.Write(marker);
                        shortValue = 4;
                        if (bigEndian)
                        {
                            shortValue = IPAddress.HostToNetworkOrder(shortValue);
                        }
                        writer.Write(shortValue);
                        intValue = 7;
                        if (bigEndian)
                        {
                            intValue = IPAddress.HostToNetworkOrder(intValue);
                        }
                        writer.Write(intValue);
                        shortValue = 0x1025;
                        if (bigEndian)
                        {
                            shortValue = IPAddress.HostToNetworkOrder(shortValue);
                        }
                        writer.Write(shortValue);
                        intValue = 0;
                        if (bigEndian)
                        {
                            intValue = IPAddress.HostToNetworkOrder(intValue);
                        }
                        writer.Write(intValue);
                        byteValue = 0;
                        writer.Write(byteValue);
                    }
                    // panEnd is reused to mark the end of the first 0x1026 group. The group size
                    // covers its type, the pan chunk and the six empty chunks.
                    panEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = panGroupSizePosition;
                    intValue = Convert.ToInt32(((panEnd - panGroupSizePosition) - 4L));
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    writer.BaseStream.Position = panEnd;
                    // Second 0x1026 group, whose size of 100 is fixed: type 2 + seven empty chunks
                    // of 14 bytes (98) = 100. It is not patched, so the loop count below must stay
                    // 7.
                    writer.Write(marker);
                    shortValue = 1;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    intValue = 100;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = 0x1026;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    for (k = 0; k < 7; k++)
                    {
                        writer.Write(marker);
                        shortValue = 4;
                        if (bigEndian)
                        {
                            shortValue = IPAddress.HostToNetworkOrder(shortValue);
                        }
                        writer.Write(shortValue);
                        intValue = 7;
                        if (bigEndian)
                        {
                            intValue = IPAddress.HostToNetworkOrder(intValue);
                        }
                        writer.Write(intValue);
                        shortValue = 0x1025;
                        if (bigEndian)
                        {
                            shortValue = IPAddress.HostToNetworkOrder(shortValue);
                        }
                        writer.Write(shortValue);
                        intValue = 0;
                        if (bigEndian)
                        {
                            intValue = IPAddress.HostToNetworkOrder(intValue);
                        }
                        writer.Write(intValue);
                        byteValue = 0;
                        writer.Write(byteValue);
                    }
                    // A final byte 1 closes the mix chunk's body. The mix size is patched from
                    // mixEnd so that it covers everything since the 0x1023 size field.
                    byteValue = 1;
                    writer.Write(byteValue);
                    mixEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = mixSizePosition;
                    intValue = Convert.ToInt32(((mixEnd - mixSizePosition) - 4L));
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    writer.BaseStream.Position = mixEnd;
                    // A count of 10, then ten copies of the same decoded byte run. These sit in
                    // the channel chunk after the mix chunk.
                    intValue = 10;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    for (k = 0; k < 10; k++)
                    {
                        text = StringTable.Strings.Lookup(0x19D04);
                        // Same hex-pair decoding as the name sub-chunk. The string is looked up
                        // again on each of the ten passes.
                        for (int hexIndex = 0; hexIndex < text.Length; hexIndex += 2)
                        {
                            hex = text.Substring(hexIndex, 2);
                            byteValue = Convert.ToByte(hex, 0x10);
                            writer.Write(byteValue);
                        }
                    }
                    // Two bytes of 1, the ints 2 through 6, two zero ints and a zero byte complete
                    // the channel chunk's body.
                    byteValue = 1;
                    writer.Write(byteValue);
                    writer.Write(byteValue);
                    intValue = 2;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    intValue = 3;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    intValue = 4;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    intValue = 5;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    intValue = 6;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    intValue = 0;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    intValue = 0;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    byteValue = 0;
                    writer.Write(byteValue);
                    // Patches the channel size. It covers the name block, the group, the mix chunk
                    // and the fixed runs, because every inner size is already final at this point.
                    channelEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = channelSizePosition;
                    intValue = Convert.ToInt32(((channelEnd - channelSizePosition) - 4L));
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    writer.BaseStream.Position = channelEnd;
                    // Track trailer inside the track chunk: trackIndex, 1, trackIndex again, a
                    // short -1, then a decoded byte run. The index is zero-based, so the first
                    // track writes 0.
                    intValue = trackIndex;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    intValue = 1;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    intValue = trackIndex;
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    shortValue = -1;
                    if (bigEndian)
                    {
                        shortValue = IPAddress.HostToNetworkOrder(shortValue);
                    }
                    writer.Write(shortValue);
                    // A third looked-up hex string, decoded two digits per byte like the others.
                    text = StringTable.Strings.Lookup(0x1A298);
                    for (int n = 0; n < text.Length; n += 2)
                    {
                        hex = text.Substring(n, 2);
                        byteValue = Convert.ToByte(hex, 0x10);
                        writer.Write(byteValue);
                    }
                    // The track size is patched last for this track, because it encloses
                    // everything written in this pass.
                    trackEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = trackSizePosition;
                    intValue = Convert.ToInt32(((trackEnd - trackSizePosition) - 4L));
                    if (bigEndian)
                    {
                        intValue = IPAddress.HostToNetworkOrder(intValue);
                    }
                    writer.Write(intValue);
                    writer.BaseStream.Position = trackEnd;
                }
                // After the loop, the header size is patched to cover the type, the count and
                // every track chunk. With no tracks it stays 6.
                endPosition = writer.BaseStream.Position;
                writer.BaseStream.Position = sizePosition;
                intValue = Convert.ToInt32(((endPosition - sizePosition) - 4L));
                if (bigEndian)
                {
                    intValue = IPAddress.HostToNetworkOrder(intValue);
                }
                writer.Write(intValue);
                writer.BaseStream.Position = endPosition;
            }
            catch (Exception exception)
            {
                // Any exception from any step stops the write. The stream keeps whatever was
                // written up to that point, unpatched sizes included, and the caller receives no
                // exception, only two log messages.
                base.Fire_WriteLog(this, StringTable.Strings.Lookup(0x1A65C), true);
                base.Fire_WriteLog(this, exception.Message, true);
            }
        }

        /// <summary>
        /// Seeks to position, registers one ChunkEntry in blocks with level 0x34 and type 0x2055,
        /// and writes the bytes decoded from a looked-up hex string, two digits per byte. No size
        /// or header is computed here; the chunk is exactly the decoded run. An odd-length or
        /// non-hex string throws partway through the run, and the catch logs it after the bytes
        /// before the failing pair are already written.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteCodecBlock(BinaryWriter writer, long position, bool bigEndian)
        {
            string text = string.Empty;
            byte num = 0;
            try
            {
                // The entry's StartPosition equals this offset, so the recorded position matches
                // the first decoded byte.
                writer.BaseStream.Position = position;
                ChunkEntry item = new ChunkEntry();
                item.Level = 0x34;
                item.BlockType = 0x2055;
                item.Name = StringTable.Strings.Lookup(0x1A694);
                item.StartPosition = position;
                item.ChildCount = 1;
                item.Description = string.Empty;
                this.blocks.Add(item);
                this.blockCount++;
                // The whole block body comes from this one string, so its length in hex digits is
                // twice the number of bytes written.
                text = StringTable.Strings.Lookup(0x1A6C6);
                for (int i = 0; i < text.Length; i += 2)
                {
                    string s = text.Substring(i, 2);
                    num = Convert.ToByte(s, 0x10);
                    writer.Write(num);
                }
            }
            catch (Exception exception)
            {
                // The block's failure message is logged first, then the exception text; nothing is
                // rethrown.
                base.Fire_WriteLog(this, StringTable.Strings.Lookup(0x1A762), true);
                base.Fire_WriteLog(this, exception.Message, true);
            }
        }

        /// <summary>
        /// Same pattern as the codec block, with level 0x39 and type 0x2062. It seeks to position,
        /// adds one ChunkEntry to blocks, bumps blockCount, then writes the looked-up hex string as
        /// one byte per pair of digits. The written length depends only on that string, so callers
        /// placing later blocks must account for it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteSettingsBlock(BinaryWriter writer, long position, bool bigEndian)
        {
            string text = string.Empty;
            byte num = 0;
            try
            {
                writer.BaseStream.Position = position;
                ChunkEntry item = new ChunkEntry();
                item.Level = 0x39;
                item.BlockType = 0x2062;
                item.Name = StringTable.Strings.Lookup(0x1A7BC);
                item.StartPosition = position;
                item.ChildCount = 1;
                item.Description = string.Empty;
                this.blocks.Add(item);
                this.blockCount++;
                // Each pair of hex digits becomes one byte; a malformed pair raises
                // FormatException and the catch below handles it.
                text = StringTable.Strings.Lookup(0x1A7FC);
                for (int i = 0; i < text.Length; i += 2)
                {
                    string s = text.Substring(i, 2);
                    num = Convert.ToByte(s, 0x10);
                    writer.Write(num);
                }
            }
            catch (Exception exception)
            {
                // Errors are logged through Fire_WriteLog with the flag set, and the stream is
                // left at whatever position the failure reached.
                base.Fire_WriteLog(this, StringTable.Strings.Lookup(0x1AB38), true);
                base.Fire_WriteLog(this, exception.Message, true);
            }
        }

        /// <summary>
        /// Writes the fixed mix block, which is registered with level 0x20 and type 0x2023, as a
        /// byte run decoded two hex digits at a time from a looked-up string. It uses the same
        /// seek, record and decode steps as the codec and settings writers. Any exception is logged
        /// rather than thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteMixBlock(BinaryWriter writer, long position, bool bigEndian)
        {
            string text = string.Empty;
            byte num = 0;
            try
            {
                writer.BaseStream.Position = position;
                ChunkEntry item = new ChunkEntry();
                item.Level = 0x20;
                item.BlockType = 0x2023;
                item.Name = StringTable.Strings.Lookup(0x1AB9E);
                item.StartPosition = position;
                item.ChildCount = 1;
                item.Description = string.Empty;
                this.blocks.Add(item);
                this.blockCount++;
                // Bytes are written in string order, so the first pair of digits becomes the byte
                // at position.
                text = StringTable.Strings.Lookup(0x1ABBC);
                for (int i = 0; i < text.Length; i += 2)
                {
                    string s = text.Substring(i, 2);
                    num = Convert.ToByte(s, 0x10);
                    writer.Write(num);
                }
            }
            catch (Exception exception)
            {
                base.Fire_WriteLog(this, StringTable.Strings.Lookup(0x1AD8C), true);
                base.Fire_WriteLog(this, exception.Message, true);
            }
        }

        /// <summary>
        /// Writes the tail block, registered with level 0x27 and type 0x202b, following the same
        /// steps: seek to position, add a ChunkEntry to blocks, increment blockCount, and write the
        /// bytes decoded from a looked-up hex string. Its length in the file is half the string's
        /// length.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTailBlock(BinaryWriter writer, long position, bool bigEndian)
        {
            string text = string.Empty;
            byte num = 0;
            try
            {
                writer.BaseStream.Position = position;
                ChunkEntry item = new ChunkEntry();
                item.Level = 0x27;
                item.BlockType = 0x202b;
                item.Name = StringTable.Strings.Lookup(0x1ADD2);
                item.StartPosition = position;
                item.ChildCount = 1;
                item.Description = string.Empty;
                this.blocks.Add(item);
                this.blockCount++;
                // As in the other fixed blocks, Substring(i, 2) needs an even-length string; an
                // odd length throws on the last character and is caught below.
                text = StringTable.Strings.Lookup(0x1ADF6);
                for (int i = 0; i < text.Length; i += 2)
                {
                    string s = text.Substring(i, 2);
                    num = Convert.ToByte(s, 0x10);
                    writer.Write(num);
                }
            }
            catch (Exception exception)
            {
                // Two log lines are emitted on failure, the block's message and the exception
                // text, and the method returns normally.
                base.Fire_WriteLog(this, StringTable.Strings.Lookup(0x1AEAA), true);
                base.Fire_WriteLog(this, exception.Message, true);
            }
        }
    }
}
