/*
 * Serializes the project's video clip list, its tracks with their clip and fade entries, and its
 * track headers into a nested binary record format, each writer starting at a stream offset given
 * by the caller. All three writers follow one pattern. Each seeks to the offset and appends a
 * ChunkEntry describing the section to the shared blocks list. It then writes a 0x5A marker, a
 * short and an initial 4-byte length, followed by the records. Finally it seeks back and
 * overwrites each initial length with the measured size. Integers are byte-swapped through
 * HostToNetworkOrder when convertToMotorola is set, and exceptions are logged through
 * Fire_WriteLog instead of propagating.
 */
using System;
using StringTable;

using System.Text;

namespace BraviBex.Formats
{
    public partial class ProToolsv7 : Model.Project
    {
        /// <summary>
        /// Write clips list
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter to use</param>
        /// <param name="index">Position where to write</param>
        /// <param name="convertToMotorola">Should convert to motorola</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteClips(System.IO.BinaryWriter binaryWriter, long index, bool convertToMotorola)
        {
            // Each record this method writes opens with this marker byte, followed by a short and
            // a 4-byte length field.
            byte sectionPrefix = 0x5A;
            byte byteValue;
            // The upper nibble of this flag gives how many duration bytes follow, from 0x10 for
            // one byte up to 0x40 for four.
            byte sizeFlag=0;
            Int32 intValue = 0;
            Int16 shortValue;
            // Holds the part of the duration not yet split into bytes. Because it is a double, the
            // divisions below give fractional quotients that the byte casts truncate.
            double remainder=0;
            byte byte0, byte1, byte2,byte3;
            // Offsets of the length fields for the section, the current clip record and its nested
            // name record. Each is kept so the initial value written there can be overwritten once
            // the real size is known.
            long sectionStart = 0;
            long clipStart = 0;
            long nameStart = 0;
            long currentPosition = 0;
            int blockLength = 0;

            try
            {
                // The writer seeks instead of appending, so the section lands at index and
                // overwrites whatever bytes are already there; nothing is shifted.
                binaryWriter.BaseStream.Position = index;
                
                // Registers the section in the shared blocks list before anything is written, with
                // its start offset and a name looked up by number in Strings, and bumps blockCount
                // to match.
                ChunkEntry chunk = new ChunkEntry();
                chunk.EventType = 5;
                chunk.EventCode = 0x100C;
                chunk.Name = Strings.Lookup(42108);
                chunk.Position = index;
                chunk.ChildCount = 1;
                chunk.Description = string.Empty;
                blocks.Add(chunk);
                blockCount++;

                // Section prefix
                binaryWriter.Write(sectionPrefix);

                // With convertToMotorola set, HostToNetworkOrder reverses the bytes on a
                // little-endian host. BinaryWriter always writes little-endian, so the value then
                // reaches the stream big-endian. The same two-step pattern wraps every Int16 and
                // Int32 written below.
                shortValue = 1;
                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                binaryWriter.Write(shortValue);

                // Section suffix
                sectionStart = binaryWriter.BaseStream.Position;
                // Initial section length: 2 bytes of event code plus 4 bytes of clip count make 6.
                // It is overwritten after each clip.
                intValue = 6;
                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                binaryWriter.Write(intValue);

                shortValue = chunk.EventCode;
                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                binaryWriter.Write(shortValue);

                // With no video clips, the else branch writes a zero count and the section ends
                // there, so the initial length of 6 is already the true size.
                if (VideoClipCount > 0)
                {
                    // Each clip becomes a record of kind 0x1009 that holds a nested name record of
                    // kind 0x1007 followed by a 4-byte clip number. Both records get their lengths
                    // patched at the end of the iteration.
                    for (int clipIndex = 0; clipIndex < VideoClipList.Count; clipIndex++)
                    {
                        Model.Clip clip = VideoClipList[clipIndex];

                        // The total clip count is written once for the section, in front of the
                        // first clip record.
                        if (clipIndex == 0)
                        {
                            intValue = VideoClipCount;
                            if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                            binaryWriter.Write(intValue);
                        }

                        // Section prefix
                        binaryWriter.Write(sectionPrefix);

                        shortValue = 1;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);

                        // Section suffix
                        clipStart = binaryWriter.BaseStream.Position;
                        // Initial clip record length. It is replaced below by the size of
                        // everything from the kind short through the clip number.
                        intValue = 54;
                        if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        binaryWriter.Write(intValue);

                        shortValue = 0x1009;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);

                        // Section prefix
                        binaryWriter.Write(sectionPrefix);

                        // The nested name record uses 5 as its short after the marker, where the
                        // section and clip headers use 1.
                        shortValue = 5;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);

                        // Section suffix
                        nameStart = binaryWriter.BaseStream.Position;
                        // Initial length of the name record. It is replaced once the duration and
                        // the fixed trailing fields have been written.
                        intValue = 41;
                        if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        binaryWriter.Write(intValue);

                        shortValue = 0x1007;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);

                        // The name is sanitized and then UTF-8 encoded, and the length field holds
                        // the byte count. A name with multi-byte characters therefore gets a
                        // length larger than its string Length.
                        byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(SanitizeFileName(clip.Name));
                        intValue = nameBytes.Length;
                        if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        binaryWriter.Write(intValue);
                        binaryWriter.Write(nameBytes);

                        byteValue = 1;
                        binaryWriter.Write(byteValue);
                        // Splits DurationSamples into four base-256 digits, highest first: byte3
                        // takes multiples of 0x1000000, byte2 multiples of 0x10000, byte1
                        // multiples of 0x100, and byte0 the rest. For 74565 samples (0x12345),
                        // byte3 is 0 and byte2 is 1, leaving 9029. Then byte1 is 35 (0x23),
                        // leaving 69, so byte0 is 69 (0x45).
                        if (clip.DurationSamples < 0x1000000L)
                        {
                            byte3 = 0x00;
                            remainder = clip.DurationSamples;
                        }
                        else
                        {
                            byte3 = (byte)(clip.DurationSamples / 0x1000000L);
                            remainder = clip.DurationSamples - (0x1000000 * byte3);
                        }
                        if (remainder >= 0x10000)
                        {
                            // Since remainder is a double, the quotient can be fractional; the
                            // byte cast truncates it toward zero to get the whole digit.
                            byte2 = (byte)(remainder / 0x10000);
                            remainder = remainder - (0x10000 * byte2);
                        }
                        else
                        {
                            byte2 = 0x00;
                        }
                        if (remainder >= 0x100)
                        {
                            byte1 = (byte)(remainder / 0x100);
                            remainder = remainder - (0x100 * byte1);
                        }
                        else
                        {
                            byte1 = 0x00;    
                        }
                        byte0 = (byte)(remainder);
                        // The flag is picked from the highest nonzero duration byte. For 0x12345,
                        // byte2 is the highest nonzero byte, which gives 0x30 and three bytes
                        // written.
                        if (byte3 > 0) sizeFlag = 0x40;
                        else if (byte2 > 0) sizeFlag = 0x30;
                        else if (byte1 > 0) sizeFlag = 0x20;
                        else if (byte0 > 0) sizeFlag = 0x10;
                        // The duration block header is byte 8, byte 0, the size flag, then byte 0
                        // again. Only the significant duration bytes follow it.
                        byteValue = 8;
                        binaryWriter.Write(byteValue);
                        byteValue = 0;
                        binaryWriter.Write(byteValue);
                        binaryWriter.Write(sizeFlag);
                        binaryWriter.Write(byteValue);
                        // These bytes go out lowest first whether or not convertToMotorola is set,
                        // because they are written one at a time rather than as an integer. For
                        // example, 0x12345 becomes 45 23 01.
                        if (sizeFlag >= 0x10 && sizeFlag <= 0x1F)
                        {
                            binaryWriter.Write(byte0);
                        }
                        else if (sizeFlag >= 0x20 && sizeFlag <= 0x2F)
                        {
                            binaryWriter.Write(byte0);
                            binaryWriter.Write(byte1);
                        }
                        else if (sizeFlag >= 0x30 && sizeFlag <= 0x3F)
                        {
                            binaryWriter.Write(byte0);
                            binaryWriter.Write(byte1);
                            binaryWriter.Write(byte2);
                        }
                        else if (sizeFlag >= 0x40)
                        {
                            binaryWriter.Write(byte0);
                            binaryWriter.Write(byte1);
                            binaryWriter.Write(byte2);
                            binaryWriter.Write(byte3);
                        }

                        // Eight 0xFF bytes, then shorts -2, -1 and 0 and a zero byte, close the
                        // name record with the same fixed values for every clip.
                        byteValue = 0xFF;
                        binaryWriter.Write(byteValue);
                        binaryWriter.Write(byteValue);
                        binaryWriter.Write(byteValue);
                        binaryWriter.Write(byteValue);
                        binaryWriter.Write(byteValue);
                        binaryWriter.Write(byteValue);
                        binaryWriter.Write(byteValue);
                        binaryWriter.Write(byteValue);

                        shortValue = -2;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);
                        shortValue = -1;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);
                        shortValue = 0;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);
                        byteValue = 0;
                        binaryWriter.Write(byteValue);

                        // Rewrite block length
                        currentPosition = binaryWriter.BaseStream.Position;
                        binaryWriter.BaseStream.Position = nameStart;
                        blockLength = (int)(currentPosition - nameStart - 4);
                        if (convertToMotorola) blockLength = System.Net.IPAddress.HostToNetworkOrder(blockLength);
                        binaryWriter.Write(blockLength);
                        binaryWriter.BaseStream.Position = currentPosition;

                        // Rewrite numerator (optional)
                        int clipNumber = clipIndex;
                        if (convertToMotorola) clipNumber = System.Net.IPAddress.HostToNetworkOrder(clipNumber);
                        binaryWriter.Write(clipNumber);

                        // Rewrite block length
                        currentPosition = binaryWriter.BaseStream.Position;
                        binaryWriter.BaseStream.Position = clipStart;
                        blockLength = (int)(currentPosition - clipStart - 4);
                        if (convertToMotorola) blockLength = System.Net.IPAddress.HostToNetworkOrder(blockLength);
                        binaryWriter.Write(blockLength);
                        binaryWriter.BaseStream.Position = currentPosition;

                        // Rewrite block length
                        currentPosition = binaryWriter.BaseStream.Position;
                        binaryWriter.BaseStream.Position = sectionStart;
                        blockLength = (int)(currentPosition - sectionStart - 4);
                        if (convertToMotorola) blockLength = System.Net.IPAddress.HostToNetworkOrder(blockLength);
                        binaryWriter.Write(blockLength);
                        binaryWriter.BaseStream.Position = currentPosition;
                    }
                }
                else
                {
                    intValue = 0;
                    if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    binaryWriter.Write(intValue);
                }
            }
            catch (Exception ex)
            {
                // The method logs instead of rethrowing: first a message from the string table,
                // then the exception text. The method then returns normally, with the stream left
                // wherever the failing write stopped.
                Fire_WriteLog(this, Strings.Lookup(42146), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Write tracks list
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter to use</param>
        /// <param name="index">Position where to write</param>
        /// <param name="convertToMotorola">Should convert to motorola</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteTracks(System.IO.BinaryWriter binaryWriter, long index, bool convertToMotorola)
        {
            // Same 0x5A marker as the clip writer; every track, clip and fade record here starts
            // with it.
            byte sectionPrefix = 0x5A;
            Int32 intValue = 0;
            Int16 shortValue;
            byte byteValue = 0;
            string trackName= string.Empty;
            long sectionStart = 0;
            long sectionEnd = 0;
            // Offset of the per-track entry count. The ClipCount written there first is later
            // overwritten with clipEntryCount.
            long clipCountPosition = 0;
            long clipStart = 0;
            long currentPosition = 0;
            long trackStart = 0;
            long trackEnd = 0;
            // Number of entries actually written for the current track: one per clip, plus one for
            // each fade-in or fade-out whose fade file is found.
            int clipEntryCount = 0;

            try
            {
                // After this seek, chunk.Position is read back from the stream, so it equals
                // index.
                binaryWriter.BaseStream.Position = index;
                // The section entry is added to blocks and blockCount grows by one. The per-track
                // entries added later also go into blocks but leave blockCount unchanged.
                ChunkEntry chunk = new ChunkEntry();
                chunk.EventType = 14;
                chunk.EventCode = 0x1054;
                chunk.Name = Strings.Lookup(42224);
                chunk.Position = binaryWriter.BaseStream.Position;
                chunk.ChildCount = 1;
                chunk.Description = string.Empty;
                blocks.Add(chunk);
                blockCount++;

                // Section prefix
                binaryWriter.Write(sectionPrefix);

                shortValue = 1;
                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                binaryWriter.Write(shortValue);

                sectionStart = binaryWriter.BaseStream.Position;
                // Initial section length. After all tracks are written it is replaced by the size
                // from the event code through the last track.
                intValue = 6;
                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                binaryWriter.Write(intValue);

                shortValue = chunk.EventCode;
                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                binaryWriter.Write(shortValue);

                // The track count is written once up front and never patched, unlike the per-track
                // entry count.
                intValue = TrackList.Count;
                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                binaryWriter.Write(intValue);

                for (int trackIndex = 0; trackIndex < TrackList.Count;trackIndex++)
                {
                    Model.Track track = TrackList[trackIndex];

                    // Each track gets its own ChunkEntry with the section's event type and code,
                    // its sanitized name and the offset of its 0x5A marker. chunk.ChildCount
                    // starts at 1 and gains one per track, so three tracks leave it at 4.
                    ChunkEntry trackChunk = new ChunkEntry();
                    trackChunk.EventType = 14;
                    trackChunk.EventCode = 0x1054;
                    trackChunk.Name = SanitizeFileName(track.Name);
                    trackChunk.Position = binaryWriter.BaseStream.Position;
                    trackChunk.ChildCount = 1;
                    trackChunk.Description = string.Empty;
                    blocks.Add(trackChunk);
                    chunk.ChildCount++;

                    // Section prefix
                    binaryWriter.Write(sectionPrefix);

                    shortValue = 2;
                    if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    binaryWriter.Write(shortValue);

                    //Section suffix
                    trackStart = binaryWriter.BaseStream.Position;
                    // Initial track length. It is patched once all the clip entries and the
                    // closing byte are written.
                    intValue = 59;
                    if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    binaryWriter.Write(intValue);

                    shortValue = 0x1052;
                    if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    binaryWriter.Write(shortValue);

                    // The length field is the character count of the sanitized name. The
                    // characters themselves go out through BinaryWriter.Write(char[]), which
                    // encodes them with the writer's own encoding.
                    trackName = SanitizeFileName(track.Name);
                    intValue = trackName.Length;
                    if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    binaryWriter.Write(intValue);
                    binaryWriter.Write(trackName.ToCharArray());

                    // Remembers where the entry count sits so it can be overwritten after the clip
                    // loop, once the number of fade entries is known.
                    clipCountPosition = binaryWriter.BaseStream.Position;
                    intValue = track.ClipCount;
                    if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    binaryWriter.Write(intValue);

                    clipEntryCount = 0;
                    // For each clip, entries are written in this order: an optional fade-in entry,
                    // the clip's own entry, then an optional fade-out entry. All three use one
                    // layout, a kind 0x1050 record wrapping a kind 0x104F block, and differ only
                    // in the index field, the position value and two flag bytes.
                    for (int clipIndex = 0; clipIndex < track.ClipCount;clipIndex++)
                    {
                        Model.Clip clip = track.ClipList[clipIndex];
                        // previousClip is null for the first clip of a track. The position logic
                        // below checks for that before reading its edit points.
                        Model.Clip previousClip = null;
                        if (clipIndex > 0) previousClip = track.ClipList[clipIndex - 1];
                        int fadeIndex, fadeSearch;

                        // Add a fade-in if need be
                        if(clip.FadeIn.Samples > 0 && clip.OverlapInMillis > 0)
                        {
                            fadeIndex = -1;
                            for(fadeSearch=0;fadeSearch < fadeFiles.Count;fadeSearch++)
                            {
                                if (fadeFiles[fadeSearch].ClipId == clip.Id && fadeFiles[fadeSearch].FadeKind == 1)
                                {
                                    fadeIndex = fadeSearch;
                                    break;
                                }
                            }
                            if (fadeIndex >= 0)
                            {
                                clipEntryCount++;

                                // Section prefix
                                binaryWriter.Write(sectionPrefix);
                                shortValue = 1;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);

                                //Section suffix
                                clipStart = binaryWriter.BaseStream.Position;
                                // The value patched below comes to this same 34: 2 (kind) + 1
                                // (marker) + 2 (short) + 4 (inner length) + 25 bytes of fields
                                // from the 0x104F short to the last flag byte.
                                intValue = 34;
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);
                                shortValue = 0x1050;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);

                                // Section prefix
                                binaryWriter.Write(sectionPrefix);

                                shortValue = 3;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);

                                // This inner length stays at 24 and is never patched, unlike the
                                // outer length.
                                intValue = 24;
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);

                                shortValue = 0x104F;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);

                                if (clip.Mute) byteValue = 1; else byteValue = 0;
                                binaryWriter.Write(byteValue);
                                if (clip.Locked) byteValue = 1; else byteValue = 0;
                                binaryWriter.Write(byteValue);
                                // For fade entries, the index field holds the position of the
                                // matching entry in fadeFiles.
                                intValue = fadeIndex;
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);
                                byteValue = 0;
                                binaryWriter.Write(byteValue);
                                intValue = 0;
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);
                                // If the previous clip's edit-out minus its fade-out falls before
                                // the previous clip's own edit-in, that difference is used;
                                // otherwise this clip's edit-in is used. For example, previous
                                // EditIn 1000, EditOut 5000 and FadeOut 4500 give 500 < 1000, so
                                // 500 is written.
                                if (previousClip != null)
                                {
                                    if (previousClip.EditOutSamples - previousClip.FadeOut.Samples < previousClip.EditInSamples)
                                    {
                                        intValue = Convert.ToInt32(previousClip.EditOutSamples - previousClip.FadeOut.Samples);
                                    }
                                    else
                                    {
                                        intValue = Convert.ToInt32(clip.EditInSamples);
                                    }
                                }
                                // With no previous clip, intValue still holds the 0 written just
                                // above, so a crossfade-in entry on a track's first clip gets
                                // position 0.
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);

                                byteValue = 1;
                                binaryWriter.Write(byteValue);
                                shortValue = -2;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);
                                shortValue = 0;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);
                                byteValue = 1;
                                binaryWriter.Write(byteValue);
                                byteValue = 0;
                                binaryWriter.Write(byteValue);
                                byteValue = 1;
                                binaryWriter.Write(byteValue);

                                // Rewrite block length
                                currentPosition = binaryWriter.BaseStream.Position;
                                // Patches the outer entry length and returns to the end, so the
                                // next entry follows this one.
                                binaryWriter.BaseStream.Position = clipStart;
                                intValue = Convert.ToInt32(currentPosition - clipStart - 4);
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);
                                binaryWriter.BaseStream.Position = currentPosition;
                            }
                        }
                        // Add a fade-in but NO cross fade if need be
                        else if (clip.FadeIn.Samples > 0 && clip.OverlapInMillis <= 0)
                        {
                            // A plain fade-in with no in-overlap uses the fadeFiles entry with
                            // FadeKind 3. When one is found, it writes an entry laid out like the
                            // crossfade one.
                            fadeIndex = -1;
                            for (fadeSearch = 0; fadeSearch < fadeFiles.Count; fadeSearch++)
                            {
                                if (fadeFiles[fadeSearch].ClipId == clip.Id && fadeFiles[fadeSearch].FadeKind == 3)
                                {
                                    fadeIndex = fadeSearch;
                                    break;
                                }
                            }
                            if (fadeIndex >= 0)
                            {
                                clipEntryCount++;

                                // Section prefix
                                binaryWriter.Write(sectionPrefix);
                                shortValue = 1;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);

                                //Section suffix
                                clipStart = binaryWriter.BaseStream.Position;
                                intValue = 34;
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);
                                shortValue = 0x1050;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);

                                // Section prefix
                                binaryWriter.Write(sectionPrefix);

                                shortValue = 3;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);

                                intValue = 24;
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);

                                shortValue = 0x104F;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);

                                if (clip.Mute) byteValue = 1; else byteValue = 0;
                                binaryWriter.Write(byteValue);
                                if (clip.Locked) byteValue = 1; else byteValue = 0;
                                binaryWriter.Write(byteValue);
                                intValue = fadeIndex;
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);
                                byteValue = 0;
                                binaryWriter.Write(byteValue);
                                intValue = 0;
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);
                                // The position is simply this clip's edit-in. Convert.ToInt32
                                // throws OverflowException for sample values outside the Int32
                                // range, and the catch below turns that into a log message.
                                intValue = Convert.ToInt32(clip.EditInSamples);
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);

                                byteValue = 1;
                                binaryWriter.Write(byteValue);
                                shortValue = -2;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);
                                shortValue = 0;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);
                                byteValue = 1;
                                binaryWriter.Write(byteValue);
                                byteValue = 0;
                                binaryWriter.Write(byteValue);
                                byteValue = 1;
                                binaryWriter.Write(byteValue);

                                // Rewrite block length
                                currentPosition = binaryWriter.BaseStream.Position;
                                binaryWriter.BaseStream.Position = clipStart;
                                intValue = Convert.ToInt32(currentPosition - clipStart - 4);
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);
                                binaryWriter.BaseStream.Position = currentPosition;
                            }
                        }

                        // The clip's own entry is written for every clip whether or not any fade
                        // entry was found. So after the loop, clipEntryCount is at least the
                        // track's ClipCount.
                        clipEntryCount++;
                        // Section prefix
                        binaryWriter.Write(sectionPrefix);
                        shortValue = 1;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);

                        //Section suffix
                        clipStart = binaryWriter.BaseStream.Position;
                        intValue = 34;
                        if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        binaryWriter.Write(intValue);
                        shortValue = 0x1050;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);

                        // Section prefix
                        binaryWriter.Write(sectionPrefix);

                        shortValue = 3;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);

                        intValue = 24;
                        if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        binaryWriter.Write(intValue);

                        shortValue = 0x104F;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);

                        if (clip.Mute) byteValue = 1; else byteValue = 0;
                        binaryWriter.Write(byteValue);
                        if (clip.Locked) byteValue = 1; else byteValue = 0;
                        binaryWriter.Write(byteValue);
                        // Here the index field is clip.Nr minus one, so Nr 1 writes 0.
                        intValue = clip.Nr-1;
                        if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        binaryWriter.Write(intValue);
                        byteValue = 0;
                        binaryWriter.Write(byteValue);
                        intValue = 0;
                        if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        binaryWriter.Write(intValue);

                        // With a positive overlap, this uses the same previous-clip rule as the
                        // crossfade-in entry, except that a missing previous clip falls back to
                        // this clip's EditInSamples instead of 0. Without an overlap, the position
                        // is always EditInSamples.
                        if (clip.OverlapInMillis > 0)
                        {
                            if (previousClip != null && previousClip.EditOutSamples - previousClip.FadeOut.Samples < previousClip.EditInSamples)
                            {
                                intValue = Convert.ToInt32(previousClip.EditOutSamples - previousClip.FadeOut.Samples);
                            }
                            else
                            {
                                intValue = Convert.ToInt32(clip.EditInSamples);
                            }
                        }
                        else
                        {
                            intValue = Convert.ToInt32(clip.EditInSamples);
                        }
                        if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        binaryWriter.Write(intValue);

                        // Flag byte 3 and a trailing 0 set the clip's own entry apart from fade
                        // entries, which write 1 in both places.
                        byteValue = 3;
                        binaryWriter.Write(byteValue);
                        shortValue = -2;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);
                        shortValue = 0;
                        if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                        binaryWriter.Write(shortValue);
                        byteValue = 1;
                        binaryWriter.Write(byteValue);
                        byteValue = 0;
                        binaryWriter.Write(byteValue);
                        byteValue = 0;
                        binaryWriter.Write(byteValue);

                        // Rewrite block length
                        currentPosition = binaryWriter.BaseStream.Position;
                        binaryWriter.BaseStream.Position = clipStart;
                        intValue = Convert.ToInt32(currentPosition - clipStart - 4);
                        if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                        binaryWriter.Write(intValue);
                        binaryWriter.BaseStream.Position = currentPosition;

                        // Add a fade-out if need be
                        if (clip.FadeOut.Samples > 0 && clip.OverlapOutMillis <= 0)
                        {
                            fadeIndex = -1;
                            for (fadeSearch = 0; fadeSearch < fadeFiles.Count; fadeSearch++)
                            {
                                if (fadeFiles[fadeSearch].ClipId == clip.Id && fadeFiles[fadeSearch].FadeKind == 2)
                                {
                                    fadeIndex = fadeSearch;
                                    break;
                                }
                            }
                            if (fadeIndex >= 0)
                            {
                                clipEntryCount++;

                                // Section prefix
                                binaryWriter.Write(sectionPrefix);
                                shortValue = 1;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);

                                //Section suffix
                                clipStart = binaryWriter.BaseStream.Position;
                                intValue = 34;
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);
                                shortValue = 0x1050;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);

                                // Section prefix
                                binaryWriter.Write(sectionPrefix);

                                shortValue = 3;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);

                                intValue = 24;
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);

                                shortValue = 0x104F;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);

                                if (clip.Mute) byteValue = 1; else byteValue = 0;
                                binaryWriter.Write(byteValue);
                                if (clip.Locked) byteValue = 1; else byteValue = 0;
                                binaryWriter.Write(byteValue);
                                intValue = fadeIndex;
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);
                                byteValue = 0;
                                binaryWriter.Write(byteValue);
                                intValue = 0;
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);
                                // A fade-out entry is positioned at the clip's EditOutSamples
                                // rather than its edit-in.
                                intValue = Convert.ToInt32(clip.EditOutSamples);
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);

                                byteValue = 1;
                                binaryWriter.Write(byteValue);
                                shortValue = -2;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);
                                shortValue = 0;
                                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                binaryWriter.Write(shortValue);
                                byteValue = 1;
                                binaryWriter.Write(byteValue);
                                byteValue = 0;
                                binaryWriter.Write(byteValue);
                                byteValue = 1;
                                binaryWriter.Write(byteValue);

                                // Rewrite block length
                                currentPosition = binaryWriter.BaseStream.Position;
                                binaryWriter.BaseStream.Position = clipStart;
                                intValue = Convert.ToInt32(currentPosition - clipStart - 4);
                                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                binaryWriter.Write(intValue);
                                binaryWriter.BaseStream.Position = currentPosition;
                            }
                        }
                    }
                    // A closing 0x01 byte ends the track's entry list and counts toward the track
                    // length.
                    byteValue = 0x01;
                    binaryWriter.Write(byteValue);

                    // Rewrite block length
                    trackEnd = binaryWriter.BaseStream.Position;
                    binaryWriter.BaseStream.Position = trackStart;
                    intValue = Convert.ToInt32(trackEnd - trackStart - 4);
                    if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    binaryWriter.Write(intValue);
                    binaryWriter.BaseStream.Position = clipCountPosition;
                    intValue = clipEntryCount;
                    if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    binaryWriter.Write(intValue);
                    // Returns to trackEnd so the next track record starts right after this one.
                    binaryWriter.BaseStream.Position = trackEnd;
                }
                // The section length is patched once, after all tracks. With no tracks it comes to
                // 6, which is the event code plus the track count.
                sectionEnd = binaryWriter.BaseStream.Position;
                binaryWriter.BaseStream.Position = sectionStart;
                intValue = Convert.ToInt32(sectionEnd - sectionStart-4);
                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                binaryWriter.Write(intValue);

                // Leaves the stream positioned just past the section.
                binaryWriter.BaseStream.Position = sectionEnd;

            }
            catch (Exception ex)
            {
                // Same handling as the clip writer: two log lines and no rethrow. Any length or
                // count not yet patched keeps its initial value.
                Fire_WriteLog(this, Strings.Lookup(42258), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Write track headers list
        /// </summary>
        /// <param name="binaryWriter">BinaryWriter to use</param>
        /// <param name="index">Position where to write</param>
        /// <param name="convertToMotorola">Should convert to motorola</param>
        /// <param name="isBwf">Is a BWF file</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteTrackHeaders(System.IO.BinaryWriter binaryWriter, long index, bool convertToMotorola, bool isBwf)
        {
            byte sectionPrefix = 0x5A;
            Int32 intValue = 0;
            Int16 shortValue; 
            byte byteValue = 0;
            string trackName=string.Empty;
            long sectionStart = 0;
            long sectionEnd = 0;
            long trackStart = 0;
            long trackEnd = 0;

            try
            {
                binaryWriter.BaseStream.Position = index;
                
                // The section entry uses event type 7 and code 0x1015, while the per-track entries
                // below use 0x2009. In WriteTracks, by contrast, the section and its tracks share
                // one code.
                ChunkEntry chunk = new ChunkEntry();
                chunk.EventType = 7;
                chunk.EventCode = 0x1015;
                chunk.Name = Strings.Lookup(42332);
                chunk.Position = index;
                chunk.ChildCount = 1;
                chunk.Description = string.Empty;
                blocks.Add(chunk);
                blockCount++;

                // Section prefix
                binaryWriter.Write(sectionPrefix);

                shortValue = 1;
                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                binaryWriter.Write(shortValue);

                //Section suffix
                sectionStart = binaryWriter.BaseStream.Position;
                // Initial section length. After the loop it becomes 2 (code) + 4 (count) + the
                // size of all track header records.
                intValue = 6;
                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                binaryWriter.Write(intValue);

                shortValue = chunk.EventCode;
                if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                binaryWriter.Write(shortValue);

                intValue = TrackList.Count;
                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                binaryWriter.Write(intValue);

                for (int trackIndex = 0; trackIndex < TrackList.Count;trackIndex++)
                {
                    Model.Track track = TrackList[trackIndex];

                    // Each track entry records the offset of its 0x5A marker, and chunk.ChildCount
                    // grows by one per track, as in WriteTracks.
                    ChunkEntry trackChunk = new ChunkEntry();
                    trackChunk.EventType = 7;
                    trackChunk.EventCode = 0x2009;
                    trackChunk.Name = SanitizeFileName(track.Name);
                    trackChunk.Position = binaryWriter.BaseStream.Position;
                    trackChunk.ChildCount = 1;
                    trackChunk.Description = string.Empty;
                    blocks.Add(trackChunk);
                    chunk.ChildCount++;

                    // Section prefix
                    binaryWriter.Write(sectionPrefix);

                    shortValue = 1;
                    if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    binaryWriter.Write(shortValue);

                    //Section suffix
                    trackStart = binaryWriter.BaseStream.Position;
                    // Initial track length, patched below. If the name takes 4 bytes, the record
                    // after the length field is 2 + 4 + 4 + 1 + 4 + 2 = 17 bytes, so 17 is
                    // written.
                    intValue = 21;
                    if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    binaryWriter.Write(intValue);

                    shortValue = 0x1014;
                    if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    binaryWriter.Write(shortValue);

                    // The name is written as in WriteTracks: the character count of the sanitized
                    // name, then the characters in the writer's encoding.
                    trackName = SanitizeFileName(track.Name);
                    intValue = trackName.Length;
                    if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    binaryWriter.Write(intValue);
                    binaryWriter.Write(trackName.ToCharArray());

                    byteValue = 0;
                    binaryWriter.Write(byteValue);

                    // After a zero byte and the constant 1, the zero-based track index goes out as
                    // a short. Convert.ToInt16 throws OverflowException beyond index 32767, which
                    // ends the write through the catch.
                    intValue = 1;
                    if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    binaryWriter.Write(intValue);
                    shortValue = Convert.ToInt16(trackIndex);
                    if (convertToMotorola) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                    binaryWriter.Write(shortValue);

                    // Rewrite block length
                    trackEnd = binaryWriter.BaseStream.Position;
                    binaryWriter.BaseStream.Position = trackStart;
                    intValue = Convert.ToInt32(trackEnd - trackStart - 4);
                    if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    binaryWriter.Write(intValue);
                    binaryWriter.BaseStream.Position = trackEnd;
                }

                // The section length now spans the event code, the track count and every track
                // header record.
                sectionEnd = binaryWriter.BaseStream.Position;
                binaryWriter.BaseStream.Position = sectionStart;
                intValue = Convert.ToInt32(sectionEnd - sectionStart - 4);
                if (convertToMotorola) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                binaryWriter.Write(intValue);

                binaryWriter.BaseStream.Position = sectionEnd;
            }
            catch (Exception ex)
            {
                // As in the other writers, the error is logged twice and the method returns
                // without rethrowing.
                Fire_WriteLog(this, Strings.Lookup(42374), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
    }
}
