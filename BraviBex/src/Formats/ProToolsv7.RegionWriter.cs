/*
 * Writes binary session blocks through a BinaryWriter. Each method seeks to the offset its caller
 * passes, appends a ChunkEntry describing the block to the shared blocks list, increments
 * blockCount, and then writes its bytes, so after a call the stream position marks the block's
 * end. Every method that does not copy a hex string starts with the same header: the marker byte
 * 90, a 16-bit value, a 32-bit length counting the bytes after it, and the 16-bit event code.
 * WriteClipList builds one nested record per clip of every track and backpatches lengths and the
 * count once sizes are known. Failures are logged through Fire_WriteLog rather than thrown.
 */
namespace BraviBex.Formats {
    public partial class ProToolsv7 : BraviBex.Model.Project {
        /// <summary>
        /// Copies a fixed hex string into the stream byte for byte at offset, after registering a
        /// ChunkEntry for it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void WriteHexPayloadOne(System.IO.BinaryWriter writer, long offset, bool bigEndian) {
            string hex = string.Empty;
            byte value = 0;
            try {
                // Seeking first means the caller alone decides where the block lands; any bytes
                // already there are overwritten, not shifted.
                writer.BaseStream.Position = offset;
                ProToolsv7.ChunkEntry entry = new ProToolsv7.ChunkEntry();
                entry.EventType = 33;
                entry.EventCode = 8228;
                entry.Name = "Footer Pointer";
                entry.Position = offset;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                // The entry is recorded before any byte is written, so a block that later fails
                // part way still appears in blocks and counts toward blockCount.
                blocks.Add(entry);
                blockCount++;
                // The string holds two hex digits per byte, in either letter case, and the bytes
                // go out in string order with no endian handling.
                hex = "0E000000030061706D73008060000000028003CB000000850F11F39F3AD245943F427F9B0F146378BF55F772E0250B41A044B599A52D3BB5587BC6869D818CB59624A2AE93E80D91DE4ED11BDBF2F69FA9A2C24CA607B890754B97CCF67C1F8AA8F09569408716C3BD5F20F9AA3AC0EC4A43881716BE6C118836AAD9D4801627DC419FA2A98FC49BD9AD189CEDC7B3D9216AC3AD78C5B9A5CD1D7CA3464945384898E1CFE5ADF21B7212CF457823E4EC796C080AD9127278908E338EFA7DBE8C734638A445FC06E84D6F98E45E1A2B22EC4242DA9340522373560ACDE266364299C0F8de175311e6e74e36033957a8a347d9701a83a69540d41ff0bd9e7fec39079728e50910b2f3c8379c49e2a0bdbc0298534bd7b3bce1a746425691f5b4c916355d0e715aa3156c892ca9d407c5ec5c5c36ab8beb97373db8b7b2db05cad1077b258014cacd3892b2ec6e1304a85040164f3cdb98996505b25ab5e9692194ddad1a382d87d3a27c8fd88b3b9dd357f5784a5499a35790d8ddba9557e72bce8b7ddf36bcc2613c0707d8442161facf0beca995b3fd234b4ba69f4275ec9474dac95f93fe7f0a8be4ef56368d05de54e36c38c5299f2f1b9280b9cb2327aea464d411a065c2b2a0bb57a0b462bfcd5cbbe5a6c9c0000000000079ffdaf4b441b35e000100e03003000061706d7300000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000046a4108bf18be133fb49cdc40c0980a6c801ad2429959ae3b8c7bcc6c1fde099c2add4235042871015f1363d3c3bfeef9c38eac14de8e70c72467997f6ba81ac8ddac8d611d98091fa20617e8b6b0b1e16118000000000000000000000000000000010900017f";
                string pair;
                int pos = 0;
                // Each pass consumes two characters, so the loop relies on an even-length string;
                // an odd length would make Substring throw on the last pair, after every earlier
                // byte had already been written.
                for (; pos<hex.Length; pos+=2) {
                    pair = hex.Substring(pos,2);
                    // Convert.ToByte with base 16 accepts both upper- and lower-case digits, and
                    // any non-hex pair throws into the catch below.
                    value = System.Convert.ToByte(pair, 16);
                    writer.Write(value);
                }
            } catch (System.Exception ex) {
                // The catch logs two lines and returns normally, leaving the stream wherever
                // writing stopped, so the caller cannot tell that the block is incomplete.
                Fire_WriteLog(this, "WriteProToolsTrackTime Error!", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
        /// <summary>
        /// Writes a block whose 28-byte body is entirely constant except for the event code taken
        /// from the entry.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void WriteVersionInfo(System.IO.BinaryWriter writer, long offset, bool bigEndian) {
            byte marker = 90;
            int intValue = 0;
            short shortValue;
            byte byteValue = 0;
            try {
                writer.BaseStream.Position = offset;
                ProToolsv7.ChunkEntry entry = new ProToolsv7.ChunkEntry();
                entry.EventType = 58;
                entry.EventCode = 8291;
                entry.Name = "Version Info";
                entry.Position = offset;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                blocks.Add(entry);
                blockCount++;
                // The header starts here: marker byte, a 16-bit value of 1, then the 32-bit body
                // length.
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // The length counts everything after this int: event code 2 + int 4 + nine bytes +
                // int 4 + nine bytes = 28. Adding or removing a write below means changing this
                // value to match.
                intValue = 28;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                // EventCode is copied as a short; 8291 fits in 16 bits, and the byte swap is
                // applied only when bigEndian is set.
                shortValue = entry.EventCode;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // This 9 equals the number of single bytes written after it, before the next int.
                intValue = 9;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                byteValue = 1;
                writer.Write(byteValue);
                byteValue = 0;
                writer.Write(byteValue);
                writer.Write(byteValue);
                writer.Write(byteValue);
                byteValue = 1;
                writer.Write(byteValue);
                writer.Write(byteValue);
                writer.Write(byteValue);
                writer.Write(byteValue);
                byteValue = 0;
                writer.Write(byteValue);
                // This second 9 likewise matches the nine single bytes that follow it.
                intValue = 9;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                byteValue = 0;
                writer.Write(byteValue);
                byteValue = 1;
                writer.Write(byteValue);
                byteValue = 2;
                writer.Write(byteValue);
                byteValue = 3;
                writer.Write(byteValue);
                byteValue = 4;
                writer.Write(byteValue);
                byteValue = 6;
                writer.Write(byteValue);
                byteValue = 8;
                writer.Write(byteValue);
                byteValue = 5;
                writer.Write(byteValue);
                byteValue = 0;
                writer.Write(byteValue);
            } catch (System.Exception ex) {
                Fire_WriteLog(this, "WriteProToolsVersionInfo Error!", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
        /// <summary>
        /// Same scheme as WriteHexPayloadOne: register the entry, then copy the fixed hex bytes
        /// verbatim at offset.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void WriteHexPayloadTwo(System.IO.BinaryWriter writer, long offset, bool bigEndian) {
            string hex = string.Empty;
            byte value = 0;
            try {
                writer.BaseStream.Position = offset;
                ProToolsv7.ChunkEntry entry = new ProToolsv7.ChunkEntry();
                entry.EventType = 43;
                entry.EventCode = 8241;
                entry.Name = "GU_SessionSampleFormat";
                entry.Position = offset;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                blocks.Add(entry);
                blockCount++;
                // Fixed bytes, two hex digits each, written exactly in string order.
                hex = "5A010000010000450000F1200000000000506F727441756449206953657373696F6E2046696C652020202020202020202020202000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000034002B000E00000001170001075C0000000F18000018000002000000EC2FDB9F3026827E918A2A4147BFD825081C4DE2BAC233269E3B08C908D8A65C4326095096C4A1A780818726FD60DF5A61802100FF4ABD135276B7A3DA94350A7350204D1740C8039F6CE1F3137745310E112AD76DA5502D15E18F8BD7C5AA3C808BD9C01FE08C600090D000A00000000010100FDFF9295979294929629873E4E0E3A8F2D25EC4D0B335997F481C16FB1DF67047F950000F0BFD60D7BBFA30D90878126BB70A1A79DCA7C8E4196542020D23B";
                string pair;
                int pos = 0;
                // The loop walks the string two characters at a time, so every earlier byte is
                // already in the stream when a bad pair throws.
                for (; pos<hex.Length; pos+=2) {
                    pair = hex.Substring(pos,2);
                    value = System.Convert.ToByte(pair, 16);
                    writer.Write(value);
                }
            } catch (System.Exception ex) {
                Fire_WriteLog(this, "WriteProToolsSessionSampleFormat Error!", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
        /// <summary>
        /// Same scheme again: an entry is registered and the fixed hex bytes are copied at offset.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void WriteHexPayloadThree(System.IO.BinaryWriter writer, long offset, bool bigEndian) {
            string hex = string.Empty;
            byte value = 0;
            try {
                writer.BaseStream.Position = offset;
                ProToolsv7.ChunkEntry entry = new ProToolsv7.ChunkEntry();
                entry.EventType = 71;
                entry.EventCode = 8317;
                entry.Name = "SR_EditToSourceRamp";
                entry.Position = offset;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                blocks.Add(entry);
                blockCount++;
                // Fixed bytes, two hex digits each, written in string order with no dependence on
                // bigEndian.
                hex = "5A010000010000477F3EF1200000000000506F727441756449206953657373696F6E2046696C652020202020202020202020202000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000042002B00000000000001000000000000002C0100000D0000002F0C00000F0000002F0C0000";
                string pair;
                int pos = 0;
                for (; pos<hex.Length; pos+=2) {
                    pair = hex.Substring(pos,2);
                    value = System.Convert.ToByte(pair, 16);
                    writer.Write(value);
                }
            } catch (System.Exception ex) {
                Fire_WriteLog(this, "WriteProToolsSREditToSourceRamp Error!", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
        /// <summary>
        /// Writes a fixed-size block whose body carries a value chosen from FrameRateId and the
        /// session start converted to frames.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void WriteImportedSessionCaption(System.IO.BinaryWriter writer, long offset, bool bigEndian) {
            byte marker = 90;
            int intValue = 0;
            short shortValue;
            byte byteValue = 0;
            try {
                writer.BaseStream.Position = offset;
                ProToolsv7.ChunkEntry entry = new ProToolsv7.ChunkEntry();
                entry.EventType = 50;
                entry.EventCode = 8269;
                entry.Name = "VImportedSessionSRCaption";
                entry.Position = offset;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                blocks.Add(entry);
                blockCount++;
                // Unlike the other headers in this file, the 16-bit value after the marker is 2
                // here.
                writer.Write(marker);
                shortValue = 2;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // Body length: event code 2 + int 4 + byte 1 + four ints of 4 each = 23 bytes.
                intValue = 23;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = entry.EventCode;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // Maps FrameRateId to the value written. For example, an id of 0 writes 9 and an
                // id of 6 writes 7; there is no case 2, so 2 and every other unlisted id fall to
                // the default and write 2.
                switch (FrameRateId) {
                    case 1:
                        intValue = 1;
                        break;
                    case 3:
                        intValue = 2;
                        break;
                    case 4:
                        intValue = 3;
                        break;
                    case 5:
                        intValue = 5;
                        break;
                    case 6:
                        intValue = 7;
                        break;
                    case 7:
                        intValue = 8;
                        break;
                    case 0:
                        intValue = 9;
                        break;
                    default:
                        intValue = 2;
                        break;
                }
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                byteValue = 1;
                writer.Write(byteValue);
                intValue = 0;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                // SessionStart is converted to frames at the session's frame rate and cast to int
                // before the optional byte swap.
                intValue = (int)BraviBex.Model.AudioCalculations.GetFramesFromMillis((double)SessionStart, FrameRateId);
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                intValue = 4;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                intValue = 1;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
            } catch (System.Exception ex) {
                Fire_WriteLog(this, "WriteProToolsVIMPortedSessionSRCaption Error!", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
        /// <summary>
        /// Writes the region list: a header plus a clip count, followed by one record per clip of
        /// every track in TrackList order. The list length, each record's length and the inner name
        /// block's length are written as placeholders and backpatched. A clip whose record throws
        /// is rewound and left out of the count.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void WriteClipList(System.IO.BinaryWriter writer, long offset, bool bigEndian) {
            byte marker = 90;
            int intValue = 0;
            short shortValue;
            double samples = 0d;
            double fadeStart = 0d;
            byte padByte = 0;
            string clipName = string.Empty;
            long listLengthPos = 0L;
            long listEnd = 0L;
            long regionLengthPos = 0L;
            long nameBlockLengthPos = 0L;
            long regionEnd = 0L;
            long nameBlockEnd = 0L;
            int clipTotal = 0;
            byte startFlag = 0;
            byte lengthFlag = 0;
            byte reserved1 = 0;
            byte reserved0 = 0;
            byte start0,start1,start2,start3,length0,length1,length2,length3;
            ProToolsv7.ChunkEntry entry;
            int trackIndex;
            BraviBex.Model.Track track;
            int clipIndex;
            BraviBex.Model.Clip clip,previous,next;
            System.Exception error;
            try {
                writer.BaseStream.Position = offset;
                entry = new ProToolsv7.ChunkEntry();
                entry.EventType = 4;
                entry.EventCode = 4107;
                entry.Name = "Audio Region List";
                entry.Position = offset;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                blocks.Add(entry);
                blockCount++;
                // Standard header; listLengthPos keeps the place of the length int so it can be
                // overwritten once the list is finished.
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                listLengthPos = writer.BaseStream.Position;
                // The 6 equals event code 2 + count 4, the correct length of an empty list.
                // Because the backpatch runs only when clipTotal > 0, an empty project keeps
                // exactly this value.
                intValue = 6;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = entry.EventCode;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // The count comes from ClipCount and is written before any region. A region that
                // fails is taken out again, and the count is rewritten after the loop below.
                clipTotal = ClipCount;
                intValue = clipTotal;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                // With a count of zero nothing more is written, so the block is just header plus
                // the zero count.
                if (clipTotal > 0) {
                    trackIndex = 0;
                    for (; trackIndex<TrackList.Count; trackIndex++) {
                        track = TrackList[trackIndex];
                        clipIndex = 0;
                        // Clips are visited per track in list order, and the neighbours of a clip
                        // are looked up in the same track only, never across tracks.
                        for (; clipIndex<track.ClipCount; clipIndex++) {
                            // The flags are reset for every clip, because a zero value means no
                            // bytes get written for that field.
                            startFlag = 0;
                            lengthFlag = 0;
                            reserved1 = 0;
                            reserved0 = 0;
                            clip = track.ClipList[clipIndex];
                            // Each clip has its own try block, so a failing clip is logged by name
                            // and later clips are still written over its bytes.
                            long regionStart = writer.BaseStream.Position;
                            try {
                                previous = null;
                                next = null;
                                if (clipIndex>0) {
                                    previous = track.ClipList[clipIndex-1];
                                }
                                if (clipIndex<track.ClipCount-1) {
                                    next = track.ClipList[clipIndex+1];
                                }
                                // Record header with the fixed code 4104. The 52 below is only a
                                // placeholder, replaced once regionEnd is known.
                                writer.Write(marker);
                                shortValue = 1;
                                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                writer.Write(shortValue);
                                regionLengthPos = writer.BaseStream.Position;
                                intValue = 52;
                                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                writer.Write(intValue);
                                shortValue = 4104;
                                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                writer.Write(shortValue);
                                // An inner name block opens here with its own header (value 5,
                                // code 4103); its placeholder length of 39 is replaced at
                                // nameBlockEnd.
                                writer.Write(marker);
                                shortValue = 5;
                                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                writer.Write(shortValue);
                                nameBlockLengthPos = writer.BaseStream.Position;
                                intValue = 39;
                                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                writer.Write(intValue);
                                shortValue = 4103;
                                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                writer.Write(shortValue);
                                // The name is written as its length in characters followed by the
                                // characters themselves. BinaryWriter encodes the characters with
                                // the writer's encoding, so the prefix equals the byte count only
                                // for names whose characters take one byte each.
                                clipName = SanitizeFileName(clip.Name);
                                intValue = clipName.Length;
                                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                writer.Write(intValue);
                                writer.Write(clipName.ToCharArray());
                                padByte = 0;
                                writer.Write(padByte);
                                // When the clip overlaps the previous clip and the previous
                                // fade-out begins before this clip's edit-in, the source start is
                                // moved back by that gap. Example: SourceIn 10000, EditIn 50000,
                                // previous EditOut 52000 with a 4000-sample fade gives fadeStart
                                // 48000, so start = 10000 - 50000 + 48000 = 8000.
                                if (clip.OverlapInMillis>0d && previous != null) {
                                    fadeStart = previous.EditOutSamples-previous.FadeOut.Samples;
                                    if (fadeStart<clip.EditInSamples) {
                                        samples = clip.SourceInSamples-clip.EditInSamples+fadeStart;
                                        // A start moved back past the beginning of the source is
                                        // clamped to 0.
                                        if (samples<0d) samples = 0d;
                                    } else {
                                        samples = clip.SourceInSamples;
                                    }
                                } else {
                                    samples = clip.SourceInSamples;
                                }
                                // The start is split into base-256 digits, from the high byte
                                // down. Example: 70000 gives start2 = 1 (remainder 4464), start1 =
                                // 17 (remainder 112) and start0 = 112, since 65536 + 17*256 + 112
                                // = 70000.
                                if (samples>=1.6777216E+07) {
                                    start3 = (byte)(samples/1.6777216E+07);
                                    samples -= 1.6777216E+07*start3;
                                } else {
                                    start3 = 0;
                                }
                                if (samples>=65536) {
                                    start2 = (byte)(samples/65536);
                                    samples -= 65536*start2;
                                } else {
                                    start2 = 0;
                                }
                                if (samples>=256) {
                                    start1 = (byte)(samples/256);
                                    samples -= 256*start1;
                                } else {
                                    start1 = 0;
                                }
                                // Convert.ToByte rounds the fractional remainder to the nearest
                                // integer and throws if it rounds above 255, which sends the clip
                                // to its catch.
                                start0 = System.Convert.ToByte(samples);
                                // The flag is 16 times the number of bytes needed, based on the
                                // highest nonzero byte: 70000 needs three bytes, so the flag is
                                // 48. A start of 0 gives flag 0 and no start bytes at all.
                                if (start3>0) {
                                    startFlag = 64;
                                } else if (start2>0) {
                                    startFlag = 48;
                                } else if (start1>0) {
                                    startFlag = 32;
                                } else if (start0>0) {
                                    startFlag = 16;
                                }
                                // The length starts as DurationSamples and is widened by the same
                                // incoming-overlap gap that moved the start back. In the example
                                // above it grows by 50000 - 48000 = 2000, so the region still ends
                                // where it did.
                                samples = clip.DurationSamples;
                                if (clip.OverlapInMillis>0d && previous != null && previous.FadeOut != null) {
                                    fadeStart = previous.EditOutSamples-previous.FadeOut.Samples;
                                    if (fadeStart<clip.EditInSamples) {
                                        samples += clip.EditInSamples-fadeStart;
                                    }
                                }
                                // For an outgoing overlap with a real fade (Id not -1) and a
                                // following clip, the length is adjusted. If the fade starts
                                // before the next edit-in, the fade length is subtracted.
                                // Otherwise next.EditIn - EditOut is added, which is zero or
                                // negative there: EditOut 100000, fade 3000 and next EditIn 95000
                                // give -5000. With no next clip the length is left unchanged.
                                if (clip.OverlapOutMillis>0d && clip.FadeOut != null && clip.FadeOut.Id != -1) {
                                    fadeStart = clip.EditOutSamples-clip.FadeOut.Samples;
                                    if (next != null && clip.FadeOut != null && fadeStart<next.EditInSamples) {
                                        samples -= clip.FadeOut.Samples;
                                    } else if (next != null) {
                                        samples += next.EditInSamples-clip.EditOutSamples;
                                    }
                                }
                                // Same base-256 split and flag rule as for the start, applied to
                                // the adjusted length.
                                if (samples>=1.6777216E+07) {
                                    length3 = (byte)(samples/1.6777216E+07);
                                    samples -= 1.6777216E+07*length3;
                                } else {
                                    length3 = 0;
                                }
                                if (samples>=65536) {
                                    length2 = (byte)(samples/65536);
                                    samples -= 65536*length2;
                                } else {
                                    length2 = 0;
                                }
                                if (samples>=256) {
                                    length1 = (byte)(samples/256);
                                    samples -= 256*length1;
                                } else {
                                    length1 = 0;
                                }
                                length0 = System.Convert.ToByte(samples);
                                if (length3>0) {
                                    lengthFlag = 64;
                                } else if (length2>0) {
                                    lengthFlag = 48;
                                } else if (length1>0) {
                                    lengthFlag = 32;
                                } else if (length0>0) {
                                    lengthFlag = 16;
                                }
                                reserved1 = 0;
                                reserved0 = 0;
                                // Field order: two zero bytes, the length flag, the start flag,
                                // then the start bytes and the length bytes. A reader needs the
                                // flags first to know how many bytes follow each.
                                writer.Write(reserved0);
                                writer.Write(reserved1);
                                writer.Write(lengthFlag);
                                writer.Write(startFlag);
                                // Digit bytes go out least significant first, and their number is
                                // fixed by the flag range: 16-31 gives 1 byte, 32-47 gives 2,
                                // 48-63 gives 3, 64 and up gives 4.
                                if (startFlag>=16 && startFlag<32) {
                                    writer.Write(start0);
                                } else if (startFlag>=32 && startFlag<48) {
                                    writer.Write(start0);
                                    writer.Write(start1);
                                } else if (startFlag>=48 && startFlag<64) {
                                    writer.Write(start0);
                                    writer.Write(start1);
                                    writer.Write(start2);
                                } else if (startFlag >= 64) {
                                    writer.Write(start0);
                                    writer.Write(start1);
                                    writer.Write(start2);
                                    writer.Write(start3);
                                }
                                if (lengthFlag>=16 && lengthFlag<32) {
                                    writer.Write(length0);
                                } else if (lengthFlag>=32 && lengthFlag<48) {
                                    writer.Write(length0);
                                    writer.Write(length1);
                                } else if (lengthFlag>=48 && lengthFlag<64) {
                                    writer.Write(length0);
                                    writer.Write(length1);
                                    writer.Write(length2);
                                } else if (lengthFlag >= 64) {
                                    writer.Write(length0);
                                    writer.Write(length1);
                                    writer.Write(length2);
                                    writer.Write(length3);
                                }
                                // The values -2, -1 and 0 and a pad byte close the name block;
                                // each short is swapped when bigEndian is set.
                                shortValue = -2;
                                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                writer.Write(shortValue);
                                shortValue = -1;
                                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                writer.Write(shortValue);
                                shortValue = 0;
                                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                                writer.Write(shortValue);
                                padByte = 0;
                                writer.Write(padByte);
                                // Backpatch: the name block length is the number of bytes after
                                // its own length int, hence the subtraction of 4. The stream then
                                // returns to nameBlockEnd to keep writing.
                                nameBlockEnd = writer.BaseStream.Position;
                                writer.BaseStream.Position = nameBlockLengthPos;
                                intValue = System.Convert.ToInt32(nameBlockEnd-nameBlockLengthPos-4);
                                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                writer.Write(intValue);
                                writer.BaseStream.Position = nameBlockEnd;
                                // The file reference is FileId minus one, so FileId 1 is written
                                // as 0. A clip with no file also writes 0, and the two cases are
                                // indistinguishable in the output.
                                if (clip.File != null) {
                                    intValue = clip.File.FileId-1;
                                } else {
                                    intValue = 0;
                                }
                                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                writer.Write(intValue);
                                // The record length is backpatched the same way and covers the
                                // whole name block plus the file reference.
                                regionEnd = writer.BaseStream.Position;
                                writer.BaseStream.Position = regionLengthPos;
                                intValue = System.Convert.ToInt32(regionEnd-regionLengthPos-4);
                                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                                writer.Write(intValue);
                                writer.BaseStream.Position = regionEnd;
                            } catch (System.Exception clipEx) {
                                error = clipEx;
                                Fire_WriteLog(this, "WriteProToolsAudioRegion Error!: "+clip.Name, true);
                                Fire_WriteLog(this, error.Message, true);
                                // Rewinding makes the next record start at regionStart, and
                                // clipTotal drops by one so the stored count matches the records
                                // that stay.
                                writer.BaseStream.Position = regionStart;
                                clipTotal--;
                            }
                        }
                    }
                    // listEnd is the position after the last kept record; the list length is
                    // measured from just past listLengthPos to there.
                    listEnd = writer.BaseStream.Position;
                    writer.BaseStream.Position = listLengthPos;
                    intValue = System.Convert.ToInt32(listEnd-listLengthPos-4);
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    // The count follows the 4-byte length and the 2-byte event code.
                    writer.BaseStream.Position = listLengthPos + 6;
                    intValue = clipTotal;
                    if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                    writer.Write(intValue);
                    // The stream is left at the end of the list so the caller can continue from
                    // the current position.
                    writer.BaseStream.Position = listEnd;
                }
            } catch (System.Exception ex) {
                // A failure outside a single clip skips the backpatches, so the placeholder length
                // and the original count stay in the stream.
                error = ex;
                Fire_WriteLog(this, "WriteProToolsAudioRegionList", true);
                Fire_WriteLog(this, error.Message, true);
            }
        }
        /// <summary>
        /// Writes a minimal block: a header whose 6-byte body is the event code followed by a
        /// single zero int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void WriteSeparatorBlock(System.IO.BinaryWriter writer, long offset, bool bigEndian) {
            byte marker = 90;
            int intValue = 0;
            short shortValue;
            try {
                writer.BaseStream.Position = offset;
                ProToolsv7.ChunkEntry entry = new ProToolsv7.ChunkEntry();
                entry.EventType = 94;
                entry.EventCode = 9476;
                entry.Name = "VSessionFilesShareMode";
                entry.Position = offset;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                blocks.Add(entry);
                blockCount++;
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // 6 = event code 2 + int 4.
                intValue = 6;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = entry.EventCode;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // The body's only value is zero, swapped or not, which produces the same four
                // bytes either way.
                intValue = 0;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
            } catch (System.Exception ex) {
                Fire_WriteLog(this, "WriteProToolsVSessionFilesShareMode Error!", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
        /// <summary>
        /// Same layout as WriteSeparatorBlock, differing only in the entry's type, code and name,
        /// and in the event code written.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void WriteTrailerBlock(System.IO.BinaryWriter writer, long offset, bool bigEndian) {
            byte marker = 90;
            int intValue = 0;
            short shortValue;
            try {
                writer.BaseStream.Position = offset;
                ProToolsv7.ChunkEntry entry = new ProToolsv7.ChunkEntry();
                entry.EventType = 83;
                entry.EventCode = 9250;
                entry.Name = "VSessionProtect";
                entry.Position = offset;
                entry.ChildCount = 1;
                entry.Description = string.Empty;
                blocks.Add(entry);
                blockCount++;
                writer.Write(marker);
                shortValue = 1;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                // 6 = event code 2 + trailing int 4, matching the two writes below.
                intValue = 6;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
                shortValue = entry.EventCode;
                if (bigEndian) shortValue = System.Net.IPAddress.HostToNetworkOrder(shortValue);
                writer.Write(shortValue);
                intValue = 0;
                if (bigEndian) intValue = System.Net.IPAddress.HostToNetworkOrder(intValue);
                writer.Write(intValue);
            } catch (System.Exception ex) {
                // As in the other methods, the error is logged and the stream position is left
                // wherever writing stopped.
                Fire_WriteLog(this, "WriteProToolsVSessionProtect Error!", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
    }
}
