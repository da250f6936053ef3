/*
 * Writes a set of project record blocks through a BinaryWriter. Each method seeks to a
 * caller-supplied offset, writes its bytes, and appends a ChunkEntry describing the block to the
 * shared blocks list. When the e flag is set, multi-byte fields go through
 * IPAddress.HostToNetworkOrder, so on a little-endian host they land big-endian, since
 * BinaryWriter itself writes little-endian. Records built field by field open with a marker byte,
 * a short, an int length and a short block type. The two list writers first write each length as a
 * placeholder, then seek back to overwrite it with the measured size and return to the end.
 * Failures are caught per method and reported through Fire_WriteLog instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Net;
using BraviBex.Model;

namespace BraviBex.Formats {
    public partial class ProToolsv5 : Project {

        /// <summary>
        /// Writes a header-only list record at offset c: marker, a short of 1, length 6, the block
        /// type and an item count. The stream is left just past the count. The position saved after
        /// the short is never read, so the length stays 6.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteVideoHeader(BinaryWriter a, long c, bool e, bool f) {
            // Written unchanged as the first byte of the record; single bytes need no byte-order
            // swap.
            byte i = 90;
            int m = 0;
            short o;
            string p = string.Empty;
            long t = 0;

            try {
                // All writes start at c, so the caller picks the offset and also owns whatever
                // bytes are already there.
                a.BaseStream.Position = c;
                //List element
                ChunkEntry v = new ChunkEntry();
                v.Level = 5;
                v.BlockType = 0x100c;
                v.Name = "Input/OutputRouting";
                v.StartPosition = c;
                v.ChildCount = 1;
                v.Description = string.Empty;
                // The entry is registered before any bytes are written, so it stays in blocks even
                // if a later write throws into the catch.
                this.blocks.Add(v);
                this.blockCount++;

                //Actual data
                a.Write(i);
                // Each multi-byte value is swapped only when e is set; the same variable is reused
                // for every field, so it must be reassigned before each swap.
                o = 1; if (e) o = IPAddress.HostToNetworkOrder(o);
                a.Write(o);
                t = a.BaseStream.Position;
                // A length of 6 covers exactly what follows the length field here: the 2-byte
                // block type plus the 4-byte count.
                m = 6; if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);
                o = v.BlockType; if (e) o = IPAddress.HostToNetworkOrder(o);
                a.Write(o);
                // The count is VideoClipCount only when f is set and the count is positive;
                // otherwise a 0 is written, so a negative count is never emitted.
                if (f && this.VideoClipCount > 0) {
                    m = this.VideoClipCount; if (e) m = IPAddress.HostToNetworkOrder(m);
                    a.Write(m);
                } else {
                    m = 0; if (e) m = IPAddress.HostToNetworkOrder(m);
                    a.Write(m);
                }
            } catch (Exception ex) {
                // Two log lines are raised and the method returns; the stream position is left
                // wherever the failing write stopped.
                this.Fire_WriteLog(this, "Error writing IO routing tlv: ", true);
                this.Fire_WriteLog(this, ex.Message, true);
            }
        }


        /// <summary>
        /// Writes the audio track list at c: a list header, then for each track an entry holding
        /// its name and its clip entries. Each track entry has up to three sub-entries per clip, in
        /// the order fade-in or crossfade, main, fade-out. Every variable-size length is
        /// backpatched after its contents are written, and the method ends with the stream
        /// positioned after the whole list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTrackList(BinaryWriter a, long c, bool e) {
            // The marker byte opens the list header, each track entry, and both the outer and
            // nested headers of every clip entry.
            byte f = 90;
            int i = 0;
            short m;
            byte o = 0;
            long p = 0;
            string t = string.Empty;
            long v = 0;
            long s = 0;
            long by = 0;
            long l = 0;
            long fd = 0;
            long gc = 0;
            long gd = 0;
            int ge = 0;

            try {
                a.BaseStream.Position = c;
                //List element
                ChunkEntry gf = new ChunkEntry();
                gf.Level = 14;
                gf.BlockType = 0x1054;
                gf.Name = "AudioTrackList";
                // This is the same as c because the stream was just seeked there.
                gf.StartPosition = a.BaseStream.Position;
                gf.ChildCount = 1;
                gf.Description = string.Empty;
                this.blocks.Add(gf);
                this.blockCount++;

                //pre header
                a.Write(f);
                m = 1; if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);
                // v remembers where the list length sits so it can be overwritten after all tracks
                // are written.
                v = a.BaseStream.Position;
                // Placeholder only; the final value is the whole list size measured from after
                // this field.
                i = 6; if (e) i = IPAddress.HostToNetworkOrder(i);
                a.Write(i);
                m = gf.BlockType; if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);
                i = TrackList.Count; if (e) i = IPAddress.HostToNetworkOrder(i);
                a.Write(i);

                // Tracks are written in TrackList order.
                for (int gg = 0; gg < TrackList.Count; gg++) {
                    Track gh = TrackList[gg];

                    //List element
                    ChunkEntry gi = new ChunkEntry();
                    // Per-track entries go into blocks and raise the list's ChildCount, but they
                    // do not increment blockCount, which counts only the list itself.
                    gi.Level = 14;
                    gi.BlockType = 0x1054;
                    gi.Name = SanitizeName(gh.Name);
                    gi.StartPosition = a.BaseStream.Position;
                    gi.ChildCount = 1;
                    gi.Description = string.Empty;
                    this.blocks.Add(gi);
                    gf.ChildCount++;

                    //start of single audio track
                    a.Write(f);
                    m = 2; if (e) m = IPAddress.HostToNetworkOrder(m);
                    a.Write(m);
                    // gc marks this track's length field for the backpatch after the trailing
                    // byte.
                    gc = a.BaseStream.Position;
                    // A placeholder that is replaced once the track's clips are known.
                    i = 0x3b; if (e) i = IPAddress.HostToNetworkOrder(i);
                    a.Write(i);
                    m = 0x1052; if (e) m = IPAddress.HostToNetworkOrder(m);
                    a.Write(m);
                    t = SanitizeName(gh.Name);
                    // The length written is the character count of the sanitized name. The bytes
                    // that follow are whatever the writer's encoding produces for those
                    // characters.
                    i = t.Length; if (e) i = IPAddress.HostToNetworkOrder(i);
                    a.Write(i);
                    a.Write(t.ToCharArray());
                    by = a.BaseStream.Position;
                    // This clip count is provisional; it is overwritten with ge, the number of
                    // entries actually written, which can be higher because of fade entries.
                    i = gh.ClipCount; if (e) i = IPAddress.HostToNetworkOrder(i);
                    a.Write(i);

                    // ge counts main, fade-in and fade-out entries for this track only.
                    ge = 0;
                    for (int gj = 0; gj < gh.ClipCount; gj++) {
                        Clip gk = gh.ClipList[gj];
                        Clip gl = null;
                        // gl stays null for the first clip, which changes how a crossfade start is
                        // picked.
                        if (gj > 0) gl = gh.ClipList[gj - 1];

                        int gm, gn;

                        //Crossfade
                        if (gk.FadeIn.Samples > 0 && gk.OverlapInMillis > 0) {
                            // This branch is the crossfade case: a fade-in that overlaps the
                            // previous clip. It looks for the first fadeRecords item for this clip
                            // with FadeKind 1, and the index found becomes the entry's reference.
                            gm = -1;
                            for (gn = 0; gn < this.fadeRecords.Count; gn++) {
                                if (this.fadeRecords[gn].ClipId == gk.Id && this.fadeRecords[gn].FadeKind == 1) {
                                    gm = gn;
                                    break;
                                }
                            }
                            // If no matching fade record exists, nothing is written and ge is not
                            // incremented; the main entry is still written below.
                            if (gm >= 0) {
                                ge++;
                                a.Write(f);
                                m = 1; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                // l marks the entry's length field; the same pattern is used for
                                // the main and fade-out entries.
                                l = a.BaseStream.Position;
                                // Placeholder of 34 (0x22). Counting the fields that follow gives
                                // 2+1+2+4+2+1+1+4+1+8+1+2+2+1+1+1 = 34, so the backpatched value
                                // matches it.
                                i = 0x22; if (e) i = IPAddress.HostToNetworkOrder(i);
                                a.Write(i);
                                m = 0x1050; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                // A nested header follows immediately inside the entry; its length
                                // of 24 is written as a constant and never backpatched.
                                a.Write(f);
                                m = 3; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                i = 24; if (e) i = IPAddress.HostToNetworkOrder(i);
                                a.Write(i);
                                m = 0x104f; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                // Mute and Locked are written as single bytes, 1 or 0, in every
                                // entry kind.
                                if (gk.Mute) o = 1; else o = 0;
                                a.Write(o);
                                if (gk.Locked) o = 1; else o = 0;
                                a.Write(o);
                                // For a fade entry the clip reference is the index into
                                // fadeRecords. The main entry uses the clip's Nr minus one instead.
                                i = gm; if (e) i = IPAddress.HostToNetworkOrder(i);
                                a.Write(i);
                                o = 0; // index16
                                a.Write(o);
                                // we need to make sure that the previous clip does not overlap with the current clip
                                if (gl != null) {
                                    // Example: if the previous clip has EditIn 1000, EditOut 1500
                                    // and FadeOut 600, then 900 < 1000 and the start is 900. With
                                    // a FadeOut of 200, 1300 is not below 1000, so the current
                                    // clip's EditInSamples is used.
                                    if (gl.EditOutSamples - gl.FadeOut.Samples < gl.EditInSamples) {
                                        p = Convert.ToInt64(gl.EditOutSamples - gl.FadeOut.Samples);
                                    } else {
                                        p = Convert.ToInt64(gk.EditInSamples);
                                    }
                                }
                                // The start is a full 64-bit value here, unlike the main entry,
                                // which assembles it from two ints.
                                if (e) p = IPAddress.HostToNetworkOrder(p);
                                a.Write(p);
                                o = 1;  // index28
                                a.Write(o);
                                m = -2; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                m = 0; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                o = 1;
                                a.Write(o);
                                o = 0; // index38
                                a.Write(o);
                                o = 1;
                                a.Write(o);
                                fd = a.BaseStream.Position;
                                // Seek back, write the measured length (bytes after the length
                                // field), then return to the entry's end so the next entry follows
                                // it.
                                a.BaseStream.Position = l;
                                i = Convert.ToInt32(fd - l - 4);
                                if (e) i = IPAddress.HostToNetworkOrder(i);
                                a.Write(i);
                                a.BaseStream.Position = fd;
                            }

                        } else if (gk.FadeIn.Samples > 0 && gk.OverlapInMillis <= 0) {
                            // This branch is a plain fade-in with no overlap: it matches FadeKind
                            // 3, and the start is the clip's own EditInSamples.
                            gm = -1;
                            for (gn = 0; gn < this.fadeRecords.Count; gn++) {
                                if (this.fadeRecords[gn].ClipId == gk.Id && this.fadeRecords[gn].FadeKind == 3) {
                                    gm = gn;
                                    break;
                                }
                            }
                            if (gm >= 0) {
                                ge++;
                                a.Write(f);
                                m = 1; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                l = a.BaseStream.Position;
                                i = 0x22; if (e) i = IPAddress.HostToNetworkOrder(i);
                                a.Write(i);
                                m = 0x1050; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                a.Write(f);
                                m = 3; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                i = 24; if (e) i = IPAddress.HostToNetworkOrder(i);
                                a.Write(i);
                                m = 0x104f; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                if (gk.Mute) o = 1; else o = 0;
                                a.Write(o);
                                if (gk.Locked) o = 1; else o = 0;
                                a.Write(o);
                                i = gm; if (e) i = IPAddress.HostToNetworkOrder(i);
                                a.Write(i);
                                o = 0; // index16
                                a.Write(o);
                                // Convert.ToInt64 throws OverflowException for out-of-range input,
                                // which ends this track list in the catch.
                                p = Convert.ToInt64(gk.EditInSamples); if (e) p = IPAddress.HostToNetworkOrder(p);
                                a.Write(p);
                                o = 1;  // index28
                                a.Write(o);
                                m = -2; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                m = 0; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                o = 1;
                                a.Write(o);
                                o = 0; // index38
                                a.Write(o);
                                o = 1;
                                a.Write(o);
                                fd = a.BaseStream.Position;
                                a.BaseStream.Position = l;
                                i = Convert.ToInt32(fd - l - 4);
                                if (e) i = IPAddress.HostToNetworkOrder(i);
                                a.Write(i);
                                a.BaseStream.Position = fd;
                            }
                        }

                        // normal clip/main clip
                        ge++;
                        // The main entry is always written for each clip, whether or not any fade
                        // entry was found, and ge was raised for it just above.
                        a.Write(f);
                        m = 1; if (e) m = IPAddress.HostToNetworkOrder(m);
                        a.Write(m);
                        l = a.BaseStream.Position;
                        i = 0x22; if (e) i = IPAddress.HostToNetworkOrder(i);
                        a.Write(i);
                        m = 0x1050; if (e) m = IPAddress.HostToNetworkOrder(m);
                        a.Write(m);
                        a.Write(f);
                        m = 3; if (e) m = IPAddress.HostToNetworkOrder(m);
                        a.Write(m);
                        i = 24; if (e) i = IPAddress.HostToNetworkOrder(i);
                        a.Write(i);
                        m = 0x104f; if (e) m = IPAddress.HostToNetworkOrder(m);
                        a.Write(m);
                        if (gk.Mute) o = 1; else o = 0;
                        a.Write(o);
                        if (gk.Locked) o = 1; else o = 0;
                        a.Write(o);
                        // The reference is the clip's Nr minus one; Nr 1 gives 0.
                        i = gk.Nr - 1; if (e) i = IPAddress.HostToNetworkOrder(i);
                        a.Write(i);
                        o = 0; // index16
                        a.Write(o);

                        // The start position here is written as a zero int and an int start,
                        // ordered to match the byte order so they form the same 64-bit start as
                        // the fade entries, keeping the entry length at 34.
                        i = 0;
                        // Swapping a zero leaves it zero; in big-endian mode this zero forms the
                        // high half of the 64-bit start.
                        if (e) i = IPAddress.HostToNetworkOrder(i);
                        if (e) a.Write(i);

                        // With an overlap, the start comes from the previous clip's EditOut minus
                        // FadeOut when that is below the previous clip's EditIn; otherwise, and
                        // without an overlap, it is this clip's EditInSamples. Convert.ToInt32
                        // throws for values outside the Int32 range.
                        if (gk.OverlapInMillis > 0) {
                            if (gl != null && gl.EditOutSamples - gl.FadeOut.Samples < gl.EditInSamples) {
                                i = Convert.ToInt32(gl.EditOutSamples - gl.FadeOut.Samples);
                            } else {
                                i = Convert.ToInt32(gk.EditInSamples);
                            }
                        } else {
                            i = Convert.ToInt32(gk.EditInSamples);
                        }
                        if (e) i = IPAddress.HostToNetworkOrder(i);
                        a.Write(i);
                        // In little-endian mode the int start comes first and this Int32 zero
                        // follows. For example, a start of 48000 produces the same 8 bytes as
                        // writing the long 48000.
                        if (!e) a.Write(0);

                        // The main entry writes 3 in this slot where the fade entries write 1.
                        o = 3;  // index28
                        a.Write(o);

                        m = -2; if (e) m = IPAddress.HostToNetworkOrder(m);
                        a.Write(m);
                        m = 0; if (e) m = IPAddress.HostToNetworkOrder(m);
                        a.Write(m);
                        o = 1;
                        a.Write(o);
                        o = 0; // index38
                        a.Write(o);
                        // The last byte is 0 for the main entry, while the fade entries end with
                        // 1.
                        o = 0;
                        a.Write(o);
                        fd = a.BaseStream.Position;
                        a.BaseStream.Position = l;
                        // With the fixed layout above this evaluates to 34 again, matching the
                        // placeholder.
                        i = Convert.ToInt32(fd - l - 4);
                        if (e) i = IPAddress.HostToNetworkOrder(i);
                        a.Write(i);
                        a.BaseStream.Position = fd;

                        // fading and crossfading go after main clip
                        //fade out only
                        if (gk.FadeOut.Samples > 0 && gk.OverlapOutMillis <= 0) {
                            // A fade-out with no outgoing overlap is written after the main entry
                            // and matches FadeKind 2. A fade-out with an overlap gets no entry in
                            // this pass.
                            gm = -1;
                            for (gn = 0; gn < this.fadeRecords.Count; gn++) {
                                if (this.fadeRecords[gn].ClipId == gk.Id && this.fadeRecords[gn].FadeKind == 2) {
                                    gm = gn;
                                    break;
                                }
                            }
                            if (gm >= 0) {
                                ge++;
                                a.Write(f);
                                m = 1; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                l = a.BaseStream.Position;
                                i = 0x22; if (e) i = IPAddress.HostToNetworkOrder(i);
                                a.Write(i);
                                m = 0x1050; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                a.Write(f);
                                m = 3; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                i = 24; if (e) i = IPAddress.HostToNetworkOrder(i);
                                a.Write(i);
                                m = 0x104f; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                if (gk.Mute) o = 1; else o = 0;
                                a.Write(o);
                                if (gk.Locked) o = 1; else o = 0;
                                a.Write(o);
                                i = gm; if (e) i = IPAddress.HostToNetworkOrder(i);
                                a.Write(i);
                                o = 0; // index16
                                a.Write(o);
                                // The fade-out entry's start is the clip's EditOutSamples rather
                                // than its EditIn.
                                p = Convert.ToInt64(gk.EditOutSamples); if (e) p = IPAddress.HostToNetworkOrder(p);
                                a.Write(p);
                                o = 1;  // index28
                                a.Write(o);
                                m = -2; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                m = 0; if (e) m = IPAddress.HostToNetworkOrder(m);
                                a.Write(m);
                                // o still holds 1 from the index28 slot, so this byte is 1, the
                                // same as in the other fade entries.
                                a.Write(o);
                                o = 0; // index38
                                a.Write(o);
                                o = 1;
                                a.Write(o);
                                fd = a.BaseStream.Position;
                                a.BaseStream.Position = l;
                                i = Convert.ToInt32(fd - l - 4);
                                if (e) i = IPAddress.HostToNetworkOrder(i);
                                a.Write(i);
                                a.BaseStream.Position = fd;
                            }
                        }
                    }

                    //trailing byte after all audio clips
                    o = 1;
                    // Each track's entry list is closed by a single byte of 1, and that byte is
                    // counted in the track length.
                    a.Write(o);
                    //first track lenght (to back track and update)
                    gd = a.BaseStream.Position;
                    a.BaseStream.Position = gc;
                    // For an ASCII name of N characters and k clip entries of 38 bytes each
                    // (4-byte length plus 34), this gives 2+4+N+4+38k+1. For example, N = 5 and k
                    // = 3 gives 130.
                    i = Convert.ToInt32(gd - gc - 4);
                    if (e) i = IPAddress.HostToNetworkOrder(i);
                    a.Write(i);
                    //update clip count
                    a.BaseStream.Position = by;
                    // Example: three clips where one has a matching crossfade record and another a
                    // matching fade-out record produce 1+3+1 = 5 entries, so 5 replaces the
                    // provisional 3.
                    i = ge;
                    if (e) i = IPAddress.HostToNetworkOrder(i);
                    a.Write(i);
                    //back track to end
                    a.BaseStream.Position = gd;
                }

                //back chunk and update the on-disk length
                s = a.BaseStream.Position;
                // After the last track, v's placeholder 6 is replaced by the size of everything
                // written after the list's length field.
                a.BaseStream.Position = v;
                i = Convert.ToInt32(s - v - 4);
                if (e) i = IPAddress.HostToNetworkOrder(i);
                a.Write(i);
                //move the pointer to the end
                a.BaseStream.Position = s;
            } catch (Exception ex) {
                // On failure, track lengths and clip counts already backpatched stay written, and
                // later placeholders keep their initial values.
                this.Fire_WriteLog(this, "Error writing Disk Track list record: ", true);
                this.Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Writes the audio track group list at c: a list header with the track count, then one
        /// small entry per track holding the sanitized name, a zero byte, an element count of 1 and
        /// the track's index as a short. Each entry length is backpatched before the next track,
        /// and the list length after the last. The f argument is not read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTrackIndex(BinaryWriter a, long c, bool e, bool f) {
            // The same marker byte opens the list header and each track entry.
            byte i = 90;
            int m = 0;
            short o;
            byte p = 0;
            string t = string.Empty;
            long v = 0;
            long s = 0;
            long by = 0;
            long l = 0;

            try {
                a.BaseStream.Position = c;
                //List element
                ChunkEntry fd = new ChunkEntry();
                fd.Level = 7;
                fd.BlockType = 0x1015;
                fd.Name = "AudioTrackGroupList";
                fd.StartPosition = c;
                fd.ChildCount = 1;
                fd.Description = string.Empty;
                this.blocks.Add(fd);
                this.blockCount++;

                //pre header
                a.Write(i);
                o = 1; if (e) o = IPAddress.HostToNetworkOrder(o);
                a.Write(o);
                v = a.BaseStream.Position;
                m = 6; if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);
                o = fd.BlockType; if (e) o = IPAddress.HostToNetworkOrder(o);
                a.Write(o);
                // The count is TrackList.Count, so each track gets exactly one entry below, in the
                // same order.
                m = TrackList.Count; if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);

                for (int gc = 0; gc < TrackList.Count; gc++) {
                    Track gd = TrackList[gc];

                    //List element
                    ChunkEntry ge = new ChunkEntry();
                    ge.Level = 7;
                    // Each per-track entry is added to blocks and raises the list's ChildCount;
                    // blockCount is raised only once for the list.
                    ge.BlockType = 0x2009;
                    ge.Name = SanitizeName(gd.Name);
                    ge.StartPosition = a.BaseStream.Position;
                    ge.ChildCount = 1;
                    ge.Description = string.Empty;
                    this.blocks.Add(ge);
                    fd.ChildCount++;

                    //atg track
                    a.Write(i);
                    o = 1; if (e) o = IPAddress.HostToNetworkOrder(o);
                    a.Write(o);
                    by = a.BaseStream.Position;
                    // Placeholder; the real size is 2+4+N+1+4+2 = 13+N for an ASCII name of N
                    // characters, so 21 is exact only for an 8-character name.
                    m = 21; if (e) m = IPAddress.HostToNetworkOrder(m);
                    a.Write(m);
                    o = 0x1014; if (e) o = IPAddress.HostToNetworkOrder(o);
                    a.Write(o);
                    t = SanitizeName(gd.Name);
                    m = t.Length; if (e) m = IPAddress.HostToNetworkOrder(m);
                    a.Write(m);
                    a.Write(t.ToCharArray());
                    //is mono - always written as 0
                    p = 0;
                    // A single zero byte occupies this flag slot for every track.
                    a.Write(p);
                    //number of elements in the ATG
                    m = 1;
                    // One element follows, and it is the track's own position in TrackList.
                    if (e) m = IPAddress.HostToNetworkOrder(m);
                    a.Write(m);
                    // Convert.ToInt16 throws OverflowException past index 32767, which ends the
                    // method in the catch.
                    o = Convert.ToInt16(gc);
                    if (e) o = IPAddress.HostToNetworkOrder(o);
                    a.Write(o);
                    //back track to end
                    l = a.BaseStream.Position;
                    //go to the length and repair it
                    a.BaseStream.Position = by;
                    // The length excludes the 4-byte length field itself; the stream then returns
                    // to the entry's end.
                    m = Convert.ToInt32(l - by - 4);
                    if (e) m = IPAddress.HostToNetworkOrder(m);
                    a.Write(m);
                    //restore normal pointer
                    a.BaseStream.Position = l;
                }

                //back chunk and update the on-disk length
                s = a.BaseStream.Position;
                a.BaseStream.Position = v;
                // Same backpatch as in WriteTrackList: the list size measured after its length
                // field replaces the placeholder 6.
                m = Convert.ToInt32(s - v - 4);
                if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);
                //move the pointer to the end
                a.BaseStream.Position = s;
            } catch (Exception ex) {
                this.Fire_WriteLog(this, "Error writing ATG list record: ", true);
                this.Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Writes the same header-only layout as WriteVideoHeader (marker, short 1, length 6, block
        /// type, count), but with its own block type, level and entry name. The count is
        /// VideoClipCount only when f is set and the count is positive; otherwise 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteVideoInfo(BinaryWriter a, long c, bool e, bool f) {
            byte i = 90;
            int m = 0;
            short o;
            string p = string.Empty;
            long t = 0;

            try {
                a.BaseStream.Position = c;
                //List element
                ChunkEntry v = new ChunkEntry();
                v.Level = 15;
                v.BlockType = 0x1055;
                v.Name = "DiskAudioTrackSourceList";
                v.StartPosition = c;
                v.ChildCount = 1;
                v.Description = string.Empty;
                this.blocks.Add(v);
                this.blockCount++;

                //Actual data
                a.Write(i);
                o = 1; if (e) o = IPAddress.HostToNetworkOrder(o);
                a.Write(o);
                t = a.BaseStream.Position;
                m = 6; if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);
                o = v.BlockType; if (e) o = IPAddress.HostToNetworkOrder(o);
                a.Write(o);
                // f gates the count, so passing false always yields an empty list header
                // regardless of VideoClipCount.
                if (f && this.VideoClipCount > 0) {
                    m = this.VideoClipCount; if (e) m = IPAddress.HostToNetworkOrder(m);
                    a.Write(m);
                } else {
                    m = 0; if (e) m = IPAddress.HostToNetworkOrder(m);
                    a.Write(m);
                }
            } catch (Exception ex) {
                this.Fire_WriteLog(this, "Error writing DiskAudioTrackSourceList tlv: ", true);
                this.Fire_WriteLog(this, ex.Message, true);
            }
        }


        /// <summary>
        /// Writes an empty header-only record at c: marker, short 1, length 6, block type, then a
        /// count of 0. The saved length position is not used afterwards, so 6 stays.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteMarkerBlock(BinaryWriter a, long c, bool e) {
            byte f = 90;
            int i = 0;
            short m;
            string o = string.Empty;
            long p = 0;

            try {
                //stream into position
                a.BaseStream.Position = c;
                //List element
                ChunkEntry t = new ChunkEntry();
                t.Level = 8;
                t.BlockType = 0x1018;
                t.Name = "StaticRecorderSettingsBlock";
                t.StartPosition = c;
                t.ChildCount = 1;
                t.Description = string.Empty;
                this.blocks.Add(t);
                this.blockCount++;

                //Actual data
                a.Write(f);
                m = 1; if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);
                p = a.BaseStream.Position;
                i = 6; if (e) i = IPAddress.HostToNetworkOrder(i);
                a.Write(i);
                m = t.BlockType; if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);
                // A zero count means no child records follow; the 6-byte length still covers block
                // type plus this count.
                i = 0; if (e) i = IPAddress.HostToNetworkOrder(i);
                a.Write(i);
            } catch (Exception ex) {
                this.Fire_WriteLog(this, "Error writing RecorderSettings tlv: ", true);
                this.Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Registers a ChunkEntry for offset c, then writes a fixed byte sequence taken from a hex
        /// string, with no computed fields. The e flag is not read, because the bytes are emitted
        /// exactly as listed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHexPayload3(BinaryWriter a, long c, bool e) {
            string f = string.Empty;
            byte i = 0;

            try {
                //stream into position
                a.BaseStream.Position = c;
                //List element
                ChunkEntry m = new ChunkEntry();
                m.Level = 9;
                m.BlockType = 0x1022;
                m.Name = "RecentMediaSourcesBlock";
                m.StartPosition = c;
                m.ChildCount = 1;
                m.Description = string.Empty;
                this.blocks.Add(m);
                this.blockCount++;


                // The string is copied to the stream as-is; changing any character changes the
                // written bytes directly.
                f = "5a0100015c01000000f10a332c8b02000200000600000000000008000300000000000000000000000000000000000000000000000000000000000000000001000500000000000000000000000000000000000000000000000000000000000000";
                //always check to make sure f is a proper length and padded to even # of characters
                string o;
                // Two hex digits make one byte. An odd-length string makes the last Substring
                // throw, and a non-hex pair makes Convert.ToByte throw; both end in the catch
                // after the earlier bytes are already written.
                for (int p = 0; p < f.Length; p = p + 2) {
                    o = f.Substring(p, 2); // pull out two bytes at a time (so one byte)
                    i = Convert.ToByte(o, 16); // enforce that this is a byte
                    a.Write(i);
                }
            } catch (Exception ex) {
                this.Fire_WriteLog(this, "Error writing RecentMediaSources tlv: ", true);
                this.Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Works like WriteHexPayload3: it registers a ChunkEntry at c and streams a different
        /// fixed hex string byte by byte. The e flag is not read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHexTrailer(BinaryWriter a, long c, bool e) {
            string f = string.Empty;
            byte i = 0;

            try {
                //stream into position
                a.BaseStream.Position = c;
                //List element
                ChunkEntry m = new ChunkEntry();
                m.Level = 45;
                m.BlockType = 0x2033;
                m.Name = "GlobalRecentMediaSourcesBlock";
                m.StartPosition = c;
                m.ChildCount = 1;
                m.Description = string.Empty;
                this.blocks.Add(m);
                this.blockCount++;

                f = "5a010003e601000000e70af29202000100000a000200000000000c000400000000000000000000000000000000000000000000000000000000000000000000000b000900000000000000000000000000000000000000000000000000000000000000000008000a00000000000000000000000000000000000000000000000000000000000000";
                //always check to make sure f is a proper length and padded to even # of characters
                string o;
                // The same two-digits-per-byte parsing applies, so the string length must stay
                // even.
                for (int p = 0; p < f.Length; p = p + 2) {
                    o = f.Substring(p, 2); // pull out two bytes at a time (so one byte)
                    i = Convert.ToByte(o, 16); // enforce that this is a byte
                    a.Write(i);
                }
            } catch (Exception ex) {
                this.Fire_WriteLog(this, "Error writing GlobalRecentMediaSources tlv: ", true);
                this.Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Writes an empty header-only record at c with its own block type and level: marker, short
        /// 1, length 6, block type and a zero count. The layout is byte for byte that of
        /// WriteMarkerBlock apart from the type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteGroupBlock(BinaryWriter a, long c, bool e) {
            byte f = 90;
            int i = 0;
            short m;
            string o = string.Empty;
            long p = 0;

            try {
                //stream into position
                a.BaseStream.Position = c;
                //List element
                ChunkEntry t = new ChunkEntry();
                t.Level = 17;
                t.BlockType = 0x2000;
                t.Name = "LastLocalWorkingFolderBlock";
                t.StartPosition = c;
                t.ChildCount = 1;
                t.Description = string.Empty;
                this.blocks.Add(t);
                this.blockCount++;

                //Actual data
                a.Write(f);
                m = 1; if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);
                p = a.BaseStream.Position;
                i = 6; if (e) i = IPAddress.HostToNetworkOrder(i);
                a.Write(i);
                m = t.BlockType; if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);
                // A zero count means no children follow; the length of 6 is not revised.
                i = 0; if (e) i = IPAddress.HostToNetworkOrder(i);
                a.Write(i);
            } catch (Exception ex) {
                this.Fire_WriteLog(this, "Error writing LastLocalWorkingFolder tlv: ", true);
                this.Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Writes the same empty header-only record layout as WriteGroupBlock, differing only in
        /// block type, level and entry name. The stream ends just past the zero count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteRegionBlock(BinaryWriter a, long c, bool e) {
            byte f = 90;
            int i = 0;
            short m;
            string o = string.Empty;
            long p = 0;

            try {
                //stream into position
                a.BaseStream.Position = c;
                //List element
                ChunkEntry t = new ChunkEntry();
                t.Level = 18;
                t.BlockType = 0x2002;
                t.Name = "CurrentLocalWorkingFolderBlock";
                t.StartPosition = c;
                t.ChildCount = 1;
                t.Description = string.Empty;
                this.blocks.Add(t);
                this.blockCount++;

                //Actual data
                a.Write(f);
                m = 1; if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);
                p = a.BaseStream.Position;
                i = 6; if (e) i = IPAddress.HostToNetworkOrder(i);
                a.Write(i);
                m = t.BlockType; if (e) m = IPAddress.HostToNetworkOrder(m);
                a.Write(m);
                // A zero count means nothing follows inside this record; the next writer is
                // positioned by its own offset argument.
                i = 0; if (e) i = IPAddress.HostToNetworkOrder(i);
                a.Write(i);
            } catch (Exception ex) {
                this.Fire_WriteLog(this, "Error writing CurrentLocalWorkingFolder tlv: ", true);
                this.Fire_WriteLog(this, ex.Message, true);
            }
        }
    }
}
