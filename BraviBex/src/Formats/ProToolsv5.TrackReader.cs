/*
 * Parses three sections of a binary session file into the project model: a marker list, the audio
 * tracks with their region placements, and per-track mixer state with volume and pan automation.
 * Each method takes a reader, the offset where its section starts, and a flag that selects
 * big-endian decoding. Each method seeks to its offset, reads a count, then walks length-prefixed
 * blocks, and seeks to each block's recorded end so that fields it does not understand are
 * skipped. ReadTrackRegions fills audioTracks and trackRegions from SourceRegions, clips and
 * FormatID. ReadTrackAutomation then indexes audioTracks and videoTracks, fills TrackOrder, and
 * raises MaxVolGain, so it relies on those lists and on SampleRate being set first. Each method
 * catches every exception, logs its message, and keeps whatever it had already added.
 */
using BraviBex.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;

namespace BraviBex.Formats
{
    public partial class ProToolsv5 : Project
    {
        /// <summary>
        /// Reads the marker list that starts at offset c: a header that ends in the marker count,
        /// then one block per marker holding a name, two 32-bit times and an optional description.
        /// Each marker goes to AddMarker. When a marker's two times differ, it is split into a type
        /// 7 marker and a type 8 marker placed at its second time. An exception stops the loop and
        /// is logged, and the markers already added stay.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadMarkers(BinaryReader a, long c, bool e)
        {
            // Starts true and nothing here sets it false, so the block that fills in defaults and
            // adds the marker runs for every marker read.
            bool f = true;
            int i;
            int m = 0;
            long o = 0L;
            long p = 0L;
            long t = 0L;
            try
            {
                // Header: a byte, an int16, an int32 and an int16 that are read but not used,
                // followed by the marker count.
                a.BaseStream.Position = c;
                byte num = a.ReadByte();
                short num2 = a.ReadInt16();
                int num3 = a.ReadInt32();
                short num4 = a.ReadInt16();
                i = a.ReadInt32();
                // BinaryReader reads little-endian, so when e is set each multi-byte value goes
                // through IPAddress.NetworkToHostOrder, which reverses its bytes on a
                // little-endian host and turns big-endian file values into host order.
                if (e)
                {
                    i = IPAddress.NetworkToHostOrder(i);
                }
                Fire_WriteLog(this, StringTable.Strings.Lookup(84026) + i, false);
                // With a zero or negative count the body never runs and only the closing log line
                // is written.
                for (int j = 0; j < i; j++)
                {
                    Marker marker = new Marker();
                    num = a.ReadByte();
                    num2 = a.ReadInt16();
                    // m is the byte length of this marker's block, counted from the end of this
                    // length field.
                    m = a.ReadInt32();
                    if (e)
                    {
                        m = IPAddress.NetworkToHostOrder(m);
                    }
                    // A negative length would point before the current block; the exception goes
                    // to the catch below, which abandons the remaining markers.
                    if (m < 0)
                    {
                        throw new InvalidDataException();
                    }
                    // End of this marker's block. The seek at the bottom of the loop jumps here
                    // however many bytes the fields below used; e.g. Position 1004 after the
                    // length and m 120 put the next block at 1124.
                    o = a.BaseStream.Position + m;
                    num2 = a.ReadInt16();
                    num2 = a.ReadInt16();
                    int num5 = a.ReadInt32();
                    if (e)
                    {
                        num5 = IPAddress.NetworkToHostOrder(num5);
                    }
                    if ((num5 & 0x2) == 1)
                    {
                        f = true;
                    }
                    num3 = a.ReadInt32();
                    if (e)
                    {
                        num3 = IPAddress.NetworkToHostOrder(num3);
                    }
                    // The name is length-prefixed UTF-8. ReadBoundedBytes caps the length at the
                    // bytes left in the stream, so an oversized length gives a shorter name.
                    byte[] bytes = ReadBoundedBytes(a, num3);
                    char[] chars = Encoding.UTF8.GetChars(bytes);
                    marker.Name = new string(chars);
                    Fire_WriteLog(this, StringTable.Strings.Lookup(84096) + marker.Name, false);
                    // Each time is an 8-byte field read as two 32-bit halves. Big-endian files
                    // hold the low half second and little-endian files hold it first, so the low
                    // 32 bits are kept either way and the other half is dropped.
                    if (e)
                    {
                        a.ReadInt32();
                        p = a.ReadUInt32();
                        // The cast to int lets NetworkToHostOrder swap the bytes, and the cast
                        // back to uint before widening keeps values up to 4294967295 positive.
                        p = (long)(uint)IPAddress.NetworkToHostOrder((int)p);
                    }
                    else
                    {
                        p = a.ReadUInt32();
                        a.ReadInt32();
                    }
                    marker.TimeRead = p;
                    if (e)
                    {
                        a.ReadInt32();
                        t = a.ReadUInt32();
                        t = (long)(uint)IPAddress.NetworkToHostOrder((int)t);
                    }
                    else
                    {
                        t = a.ReadUInt32();
                        a.ReadInt32();
                    }
                    marker.TimeWrite = t;
                    // 59 bytes whose content is not used.
                    a.ReadBytes(59);
                    num3 = a.ReadInt32();
                    if (e)
                    {
                        num3 = IPAddress.NetworkToHostOrder(num3);
                    }
                    // A description is read only for lengths 1 to 511; otherwise its bytes are
                    // left unread and it stays empty, and the seek to o still reaches the next
                    // marker correctly.
                    if (num3 > 0 && num3 < 512)
                    {
                        bytes = a.ReadBytes(num3);
                        chars = Encoding.UTF8.GetChars(bytes);
                        marker.Description = new string(chars);
                    }
                    else
                    {
                        marker.Description = string.Empty;
                    }
                    // Every marker gets the same defaults: marker data on, no PQ data, unlocked,
                    // CopyPermit and Preemphasis -1, and an empty ISRC.
                    if (f)
                    {
                        marker.TypeRead = 0;
                        marker.TypeWrite = 0;
                        marker.MarkerData = true;
                        marker.PQData = false;
                        marker.Locked = false;
                        marker.CopyPermit = -1;
                        marker.Preemphasis = -1;
                        marker.ISRC = string.Empty;
                        // Differing times mark a span. The marker becomes type 7 and a second
                        // marker of type 8 is added with both times set to the first marker's
                        // TimeWrite; e.g. times 1000 and 5000 give a type 7 marker and a type 8
                        // marker at 5000.
                        if (marker.TimeRead != marker.TimeWrite)
                        {
                            marker.TypeRead = 7;
                            marker.TypeWrite = 0;
                            AddMarker(marker);
                            Marker marker2 = new Marker();
                            marker2.TypeRead = 8;
                            marker2.TypeWrite = 0;
                            marker2.TimeRead = marker.TimeWrite;
                            marker2.TimeWrite = marker2.TimeRead;
                            // The closing marker copies the name into both Name and Description;
                            // the first marker's own description is not carried over.
                            marker2.Name = marker.Name;
                            marker2.Description = marker.Name;
                            marker2.MarkerData = true;
                            marker2.PQData = false;
                            marker2.Locked = false;
                            marker2.CopyPermit = -1;
                            marker2.Preemphasis = -1;
                            marker2.ISRC = string.Empty;
                            AddMarker(marker2);
                        }
                        else
                        {
                            // Equal times give one marker with TypeRead 0.
                            AddMarker(marker);
                        }
                    }
                    a.BaseStream.Position = o;
                }
                Fire_WriteLog(this, StringTable.Strings.Lookup(84140), false);
            }
            catch (Exception ex)
            {
                // Markers added before the failure stay; only the log shows that the section was
                // cut short.
                Fire_WriteLog(this, StringTable.Strings.Lookup(84202), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads per-track mixer data starting at offset c and applies it to the known tracks in
        /// list order, audio first and then video: mute, solo, the mono or stereo byte, volume
        /// automation turned into gain, and pan automation. Each block is tagged: 4125 carries this
        /// data, 4128 only adds the track to TrackOrder, and any other tag is skipped. For a track
        /// marked stereo, when the next audio track has the same name it is treated as the partner:
        /// it gets the same number, its own pan points and clones of the volume points.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadTrackAutomation(BinaryReader a, long c, bool e)
        {
            byte f = 0;
            int i = 0;
            int m = 0;
            int o = 0;
            int p = 0;
            int t = 0;
            int v = 0;
            long @as = 0L;
            long by = 0L;
            long @do = 0L;
            long fd = 0L;
            long gc = 0L;
            int gd = 0;
            double ge = 0.0;
            try
            {
                // Header: a byte, an int16, an int32 and an int16 that are read but not used, then
                // the block count.
                a.BaseStream.Position = c;
                f = a.ReadByte();
                a.ReadInt16();
                a.ReadInt32();
                a.ReadInt16();
                i = a.ReadInt32();
                if (e)
                {
                    i = IPAddress.NetworkToHostOrder(i);
                }
                Fire_WriteLog(this, StringTable.Strings.Lookup(84278) + i, false);
                int gf;
                // Block n applies to entry n of this list, so audioTracks must already be filled
                // (ReadTrackRegions does that) for blocks to meet their tracks.
                List<Track> gg = new List<Track>();
                gg.AddRange(audioTracks);
                gg.AddRange(videoTracks);
                for (int gh = 0; gh < i; gh++)
                {
                    // i does not change inside the loop, so a count larger than the number of
                    // known tracks stops the loop at once and no automation is applied.
                    if (i > gg.Count)
                    {
                        break;
                    }
                    Track gi = gg[gh];
                    f = a.ReadByte();
                    a.ReadInt16();
                    // m is the track block length and @as the position just after it; every
                    // iteration ends by seeking to @as + m.
                    m = a.ReadInt32();
                    if (e)
                    {
                        m = IPAddress.NetworkToHostOrder(m);
                    }
                    @as = a.BaseStream.Position;
                    short gj = a.ReadInt16();
                    if (e)
                    {
                        gj = IPAddress.NetworkToHostOrder(gj);
                    }
                    if (gj == 4125)
                    {
                        Fire_WriteLog(this, StringTable.Strings.Lookup(84342) + (gh + 1), false);
                        f = a.ReadByte();
                        a.ReadInt16();
                        // TmpNr is 1-based in block order. Mute starts false and is then set from
                        // two separate flags below.
                        gi.TmpNr = gh + 1;
                        gi.Mute = false;
                        int gk = a.ReadInt32();
                        if (e)
                        {
                            gk = IPAddress.NetworkToHostOrder(gk);
                        }
                        by = a.BaseStream.Position;
                        a.ReadInt16();
                        f = a.ReadByte();
                        a.ReadInt16();
                        // p is the length of the sub-block that starts at @do; after the solo byte
                        // is read, the reader jumps to @do + p to reach the mono or stereo byte.
                        p = a.ReadInt32();
                        if (e)
                        {
                            p = IPAddress.NetworkToHostOrder(p);
                        }
                        @do = a.BaseStream.Position;
                        a.ReadInt16();
                        f = a.ReadByte();
                        a.ReadInt16();
                        t = a.ReadInt32();
                        if (e)
                        {
                            t = IPAddress.NetworkToHostOrder(t);
                        }
                        a.ReadInt16();
                        int gl = a.ReadInt32();
                        if (e)
                        {
                            gl = IPAddress.NetworkToHostOrder(gl);
                        }
                        // Variable-length field, read only to get past it.
                        byte[] gm = ReadBoundedBytes(a, gl);
                        a.ReadInt16();
                        f = a.ReadByte();
                        a.ReadInt16();
                        v = a.ReadInt32();
                        if (e)
                        {
                            v = IPAddress.NetworkToHostOrder(v);
                        }
                        gc = a.BaseStream.Position;
                        // The solo flag is the first byte after the v-byte sub-block that starts
                        // at gc; only a value of 1 means soloed.
                        a.BaseStream.Position = (gc + v);
                        f = a.ReadByte();
                        gi.Solo = (f == 1);
                        a.BaseStream.Position = (@do + p);
                        // A value of 1 triggers the stereo-pair handling further below.
                        gi.MonoOrStereo = a.ReadByte();
                        a.ReadInt16();
                        f = a.ReadByte();
                        // A zero byte means muted and any other value means not muted.
                        gi.Mute = f != 0 ? false : true;
                        f = a.ReadByte();
                        a.ReadInt16();
                        int gn = a.ReadInt32();
                        if (e)
                        {
                            gn = IPAddress.NetworkToHostOrder(gn);
                        }
                        a.BaseStream.Position += gn;
                        f = a.ReadByte();
                        a.ReadInt16();
                        t = a.ReadInt32();
                        if (e)
                        {
                            t = IPAddress.NetworkToHostOrder(t);
                        }
                        fd = a.BaseStream.Position;
                        a.ReadInt16();
                        f = a.ReadByte();
                        a.ReadInt16();
                        v = a.ReadInt32();
                        if (e)
                        {
                            v = IPAddress.NetworkToHostOrder(v);
                        }
                        gc = a.BaseStream.Position;
                        a.ReadByte();
                        a.ReadInt32();
                        // A second flag: a value of 1 also mutes the track. It can only set Mute,
                        // never clear it.
                        int go = a.ReadInt32();
                        if (e)
                        {
                            go = IPAddress.NetworkToHostOrder(go);
                        }
                        if (go == 1)
                        {
                            gi.Mute = true;
                        }
                        a.BaseStream.Position = (gc + v);
                        int gp = a.ReadInt32();
                        if (e)
                        {
                            gp = IPAddress.NetworkToHostOrder(gp);
                        }
                        // A positive value means three more bytes come before the volume section.
                        if (gp > 0)
                        {
                            a.ReadInt16();
                            a.ReadByte();
                        }
                        // Skips forward one byte at a time until the next byte is 0x5A, which
                        // starts the volume section. PeekChar returns -1 at the end of the stream,
                        // so when no such byte exists ReadByte eventually throws and the catch
                        // ends the whole method.
                        while (a.PeekChar() != 0x5A)
                        {
                            a.ReadByte();
                        }

                        int gq2 = a.PeekChar();
                        f = a.ReadByte();
                        a.ReadInt16();
                        v = a.ReadInt32();
                        if (e)
                        {
                            v = IPAddress.NetworkToHostOrder(v);
                        }
                        // gc + v is the end of the volume sub-block, used again after the extra
                        // per-point bytes are read.
                        gc = a.BaseStream.Position;
                        a.ReadInt16();
                        // gr is the total number of volume points. Points come in runs, each led
                        // by its own count, and gs rises once per point: inside the loop for each
                        // point after the first, and after the loop for the first.
                        int gr = a.ReadInt32();
                        if (e)
                        {
                            gr = IPAddress.NetworkToHostOrder(gr);
                        }
                        Fire_WriteLog(this, StringTable.Strings.Lookup(84396) + gr, false);
                        int gs = 0;
                        while (gs < gr)
                        {
                            int gt = a.ReadInt32();
                            if (e)
                            {
                                gt = IPAddress.NetworkToHostOrder(gt);
                            }
                            int gu = 0;
                            while (gu < gt)
                            {
                                int gv;
                                // The first point of a run holds an absolute position as an 8-byte
                                // field, of which the low 32 bits are kept as in ReadMarkers,
                                // followed by two unused bytes and the value.
                                if (gu == 0)
                                {
                                    if (e)
                                    {
                                        a.ReadInt32();
                                        gd = a.ReadInt32();
                                        gd = IPAddress.NetworkToHostOrder(gd);
                                    }
                                    else
                                    {
                                        gd = a.ReadInt32();
                                        a.ReadInt32();
                                    }
                                    a.ReadInt16();
                                    gf = a.ReadInt32();
                                    if (e)
                                    {
                                        gf = IPAddress.NetworkToHostOrder(gf);
                                    }
                                    ge = (double)gd;
                                }
                                else
                                {
                                    gs++;
                                    // Later points hold an unsigned 16-bit offset from the run's
                                    // first point, not from the previous point; e.g. a run start
                                    // of 48000 and an offset of 1200 place the point at 49200.
                                    gv = (int)a.ReadUInt16();
                                    if (e)
                                    {
                                        // The cast through short lets NetworkToHostOrder swap the
                                        // two bytes, and the cast to ushort restores the 0 to
                                        // 65535 range.
                                        gv = (ushort)IPAddress.NetworkToHostOrder((short)gv);
                                    }
                                    ge = (double)(gd + gv);
                                    gf = a.ReadInt32();
                                    if (e)
                                    {
                                        gf = IPAddress.NetworkToHostOrder(gf);
                                    }
                                }
                                VolumePoint volumePoint = new VolumePoint();
                                volumePoint.MixPositionInSamples = ge;
                                // Samples to milliseconds: 44100 samples at a SampleRate of 44100
                                // give 1000 ms. The left operand is a double, so a zero SampleRate
                                // gives Infinity or NaN rather than an exception.
                                volumePoint.MixPositionInMsec = volumePoint.MixPositionInSamples / SampleRate * 1000.0;
                                volumePoint.Value = gf;
                                gi.VolumePointList.Add(volumePoint);
                                gu++;
                            }
                            gs++;
                        }
                        // One byte separates the point records from a table with one byte per
                        // point.
                        a.ReadByte();

                        // The last gr entries are the points just added, in the same order as the
                        // table. The stored value plus the table byte is divided by 10 and turned
                        // into gain; e.g. 120 and 5 give 12.5 for GetGainFc. MaxVolGain keeps the
                        // largest gain seen across all tracks.
                        for (int gx = gi.VolumePointCount - gr; gx < gi.VolumePointCount; gx++)
                        {
                            byte gy = a.ReadByte();
                            double gz = (gi.VolumePointList[gx].Value + gy) / 10.0;
                            gi.VolumePointList[gx].Value = AudioCalculations.GetGainFc(gz);
                            if (gi.VolumePointList[gx].Value > MaxVolGain)
                            {
                                MaxVolGain = gi.VolumePointList[gx].Value;
                            }
                        }
                        // Jumps to the end of the volume sub-block, then skips two length-prefixed
                        // chunks to reach the pan sub-block.
                        a.BaseStream.Position = gc + v;
                        a.ReadByte();
                        a.ReadInt16();
                        t = a.ReadInt32();
                        if (e)
                        {
                            t = IPAddress.NetworkToHostOrder(t);
                        }
                        a.BaseStream.Position += t;
                        a.ReadByte();
                        a.ReadInt16();
                        t = a.ReadInt32();
                        if (e)
                        {
                            t = IPAddress.NetworkToHostOrder(t);
                        }
                        a.BaseStream.Position += t;
                        a.ReadByte();
                        a.ReadInt16();
                        t = a.ReadInt32();
                        if (e)
                        {
                            t = IPAddress.NetworkToHostOrder(t);
                        }
                        fd = a.BaseStream.Position;
                        a.ReadInt16();
                        f = a.ReadByte();
                        a.ReadInt16();
                        v = a.ReadInt32();
                        if (e)
                        {
                            v = IPAddress.NetworkToHostOrder(v);
                        }
                        // gc + v is the end of the pan sub-block; the stereo partner's data is
                        // found from there.
                        gc = a.BaseStream.Position;
                        a.ReadInt16();
                        // ha is the total number of pan points, counted the same way as gr is for
                        // volume.
                        int ha = a.ReadInt32();
                        if (e)
                        {
                            ha = IPAddress.NetworkToHostOrder(ha);
                        }
                        Fire_WriteLog(this, StringTable.Strings.Lookup(84460) + ha, false);
                        gs = 0;
                        while (gs < ha)
                        {
                            int gt = a.ReadInt32();
                            if (e)
                            {
                                gt = IPAddress.NetworkToHostOrder(gt);
                            }
                            int gu = 0;
                            while (gu < gt)
                            {
                                short hb;
                                if (gu == 0)
                                {
                                    if (e)
                                    {
                                        a.ReadInt32();
                                        gd = a.ReadInt32();
                                        gd = IPAddress.NetworkToHostOrder(gd);
                                        ge = Convert.ToDouble(gd);
                                    }
                                    else
                                    {
                                        gd = a.ReadInt32();
                                        a.ReadInt32();
                                        ge = Convert.ToDouble(gd);
                                    }
                                    a.ReadInt16();
                                    gf = a.ReadInt32();
                                    if (e)
                                    {
                                        gf = IPAddress.NetworkToHostOrder(gf);
                                    }
                                }
                                else
                                {
                                    gs++;
                                    // Pan offsets are signed 16-bit, so a point can lie before its
                                    // run's first point; e.g. a start of 48000 and an offset of
                                    // -200 give 47800.
                                    hb = a.ReadInt16();
                                    if (e)
                                    {
                                        hb = IPAddress.NetworkToHostOrder(hb);
                                    }
                                    ge = (double)(gd + hb);
                                    gf = a.ReadInt32();
                                    if (e)
                                    {
                                        gf = IPAddress.NetworkToHostOrder(gf);
                                    }
                                }
                                PanPoint panPoint = new PanPoint();
                                panPoint.MixPositionInSamples = ge;
                                panPoint.MixPositionInMsec = panPoint.MixPositionInSamples / SampleRate * 1000.0;
                                panPoint.Value = PercentToFactor(gf);
                                gi.PanPointList.Add(panPoint);
                                gu++;
                            }
                            gs++;
                        }
                        // Stereo: the track gets a name suffix and is added to TrackOrder. The
                        // next entry of audioTracks (not the combined list), if it has the same
                        // original name, is taken as the other side; if the name differs, that
                        // track is not consumed and is handled by its own block.
                        if (gi.MonoOrStereo == 1)
                        {
                            string hd = gi.Name;
                            gi.Name = hd + StringTable.Strings.Lookup(84518);
                            TrackOrder.Add(gi);
                            Track he = audioTracks[gh + 1];
                            if (he.Name == hd)
                            {
                                // Advancing gh makes the for loop skip the partner's own block.
                                // After the increment gh equals the first side's TmpNr, so both
                                // sides share one number; e.g. gh 2 gives TmpNr 3 to both.
                                gh++;
                                he.TmpNr = gh;
                                he.Name = hd + StringTable.Strings.Lookup(84530);
                                // Returns to the end of the first side's pan sub-block, then skips
                                // six length-prefixed chunks and nine more bytes to reach the
                                // partner's pan sub-block.
                                a.BaseStream.Position = v + gc;
                                a.ReadByte();
                                a.ReadInt16();
                                t = a.ReadInt32();
                                if (e)
                                {
                                    t = IPAddress.NetworkToHostOrder(t);
                                }
                                a.BaseStream.Position += t;
                                a.ReadByte();
                                a.ReadInt16();
                                t = a.ReadInt32();
                                if (e)
                                {
                                    t = IPAddress.NetworkToHostOrder(t);
                                }
                                a.BaseStream.Position += t;
                                a.ReadByte();
                                a.ReadInt16();
                                t = a.ReadInt32();
                                if (e)
                                {
                                    t = IPAddress.NetworkToHostOrder(t);
                                }
                                a.BaseStream.Position += t;
                                a.ReadByte();
                                a.ReadInt16();
                                t = a.ReadInt32();
                                if (e)
                                {
                                    t = IPAddress.NetworkToHostOrder(t);
                                }
                                a.BaseStream.Position += t;
                                a.ReadByte();
                                a.ReadInt16();
                                t = a.ReadInt32();
                                if (e)
                                {
                                    t = IPAddress.NetworkToHostOrder(t);
                                }
                                a.BaseStream.Position += t;
                                a.ReadByte();
                                a.ReadInt16();
                                t = a.ReadInt32();
                                if (e)
                                {
                                    t = IPAddress.NetworkToHostOrder(t);
                                }
                                a.BaseStream.Position += t;
                                a.ReadByte();
                                a.ReadBytes(8);
                                a.ReadByte();
                                a.ReadInt16();
                                v = a.ReadInt32();
                                if (e)
                                {
                                    v = IPAddress.NetworkToHostOrder(v);
                                }
                                gc = a.BaseStream.Position;
                                a.ReadInt16();
                                ha = a.ReadInt32();
                                if (e)
                                {
                                    ha = IPAddress.NetworkToHostOrder(ha);
                                }
                                Fire_WriteLog(this, StringTable.Strings.Lookup(84542) + ha, false);
                                gs = 0;
                                while (gs < ha)
                                {
                                    int gt = a.ReadInt32();
                                    if (e)
                                    {
                                        gt = IPAddress.NetworkToHostOrder(gt);
                                    }
                                    int gu = 0;
                                    while (gu < gt)
                                    {
                                        short hb;
                                        if (gu == 0)
                                        {
                                            if (e)
                                            {
                                                a.ReadInt32();
                                                gd = a.ReadInt32();
                                                gd = IPAddress.NetworkToHostOrder(gd);
                                                ge = Convert.ToDouble(gd);
                                            }
                                            else
                                            {
                                                gd = a.ReadInt32();
                                                a.ReadInt32();
                                                ge = Convert.ToDouble(gd);
                                            }
                                            a.ReadInt16();
                                            gf = a.ReadInt32();
                                            if (e)
                                            {
                                                gf = IPAddress.NetworkToHostOrder(gf);
                                            }
                                        }
                                        else
                                        {
                                            gs++;
                                            hb = a.ReadInt16();
                                            if (e)
                                            {
                                                hb = IPAddress.NetworkToHostOrder(hb);
                                            }
                                            ge = (double)(gd + hb);
                                            gf = a.ReadInt32();
                                            if (e)
                                            {
                                                gf = IPAddress.NetworkToHostOrder(gf);
                                            }
                                        }
                                        PanPoint panPoint = new PanPoint();
                                        panPoint.MixPositionInSamples = ge;
                                        panPoint.MixPositionInMsec = panPoint.MixPositionInSamples / SampleRate * 1000.0;
                                        panPoint.Value = PercentToFactor(gf);
                                        he.PanPointList.Add(panPoint);
                                        gu++;
                                    }
                                    gs++;
                                }
                                // The partner reads no volume data of its own here; it gets a
                                // Clone of each point in the first side's volume list.
                                for (int hf = 0; hf < gi.VolumePointCount; hf++)
                                {
                                    VolumePoint hg = (VolumePoint)gi.VolumePointList[hf].Clone();
                                    he.VolumePointList.Add(hg);
                                }
                                TrackOrder.Add(he);
                            }
                        }
                        else
                        {
                            TrackOrder.Add(gi);
                        }
                        // Both paths end at the block end, so anything left unread inside the
                        // block is skipped.
                        a.BaseStream.Position = m + @as;
                    }
                    else if (gj == 4128)
                    {
                        // Tag 4128: the track is added to TrackOrder with no mixer data.
                        Fire_WriteLog(this, StringTable.Strings.Lookup(84636) + (gh + 1), false);
                        TrackOrder.Add(gi);
                    }
                    // Blocks with any other tag are skipped, and their track is not added to
                    // TrackOrder.
                    a.BaseStream.Position = m + @as;
                }
                Fire_WriteLog(this, StringTable.Strings.Lookup(84692), false);
            }
            catch (Exception ex)
            {
                // Tracks handled before the failure keep their settings and TrackOrder entries;
                // the rest stay as they were.
                Fire_WriteLog(this, StringTable.Strings.Lookup(84734), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads the track list starting at offset c. Each track block holds a name, a list of
        /// region placements and an optional time-base byte. Each placement becomes an
        /// AudioClipSettings added to trackRegions and filled from SourceRegions or clips by its
        /// region index. A track is added to audioTracks only after all its placements are read. m,
        /// o and p count down the bytes left in the track, the placement and an inner sub-block, so
        /// that the unread remainder of each can be skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadTrackRegions(BinaryReader a, long c, bool e)
        {
            int f = 0;
            int i = 0;
            int m = 0;
            int o = 0;
            int p = 0;
            int t = 0;
            byte v = 0;
            byte @as = 0;
            byte by = 0;
            byte @do = 0;
            byte fd = 0;
            double gc = 0.0;
            int gd = 0;
            int ge = 0;
            int gf = 0;
            int gg = 0;
            try
            {
                a.BaseStream.Position = c;
                byte num = a.ReadByte();
                short num2 = a.ReadInt16();
                int num3 = a.ReadInt32();
                short num4 = a.ReadInt16();
                f = a.ReadInt32();
                if (e)
                {
                    f = IPAddress.NetworkToHostOrder(f);
                }
                Fire_WriteLog(this, StringTable.Strings.Lookup(84790) + f, false);
                for (int gh = 0; gh < f; gh++)
                {
                    Track gi = new Track();
                    // Numbers are 1-based and continue after the tracks already in audioTracks;
                    // because each track is added at the end of its iteration, tracks read here
                    // get consecutive numbers.
                    gi.Nr = this.audioTracks.Count + 1;
                    gi.NrOld = gi.Nr;
                    gi.NrOrig = gi.Nr;
                    byte gj = a.ReadByte();
                    num2 = a.ReadInt16();
                    // m is the track block length after its length field; it is reduced by every
                    // byte read so that the rest can be skipped at the end.
                    m = a.ReadInt32();
                    if (e)
                    {
                        m = IPAddress.NetworkToHostOrder(m);
                    }
                    num2 = a.ReadInt16();
                    int gk = a.ReadInt32();
                    if (e)
                    {
                        gk = IPAddress.NetworkToHostOrder(gk);
                    }
                    byte[] gl = ReadBoundedBytes(a, gk);
                    string gm;
                    if (e)
                    {
                        gm = Encoding.UTF8.GetString(gl);
                    }
                    else
                    {
                        gm = Encoding.UTF8.GetString(gl);
                    }
                    gi.Name = gm;
                    Fire_WriteLog(this, string.Concat(new object[]
					{
						StringTable.Strings.Lookup(84872),
						gh + 1,
						StringTable.Strings.Lookup(84914),
						gm
					}), false);
                    // Takes off the name bytes plus 6 for the int16 and the int32 length read
                    // before them; e.g. m 500 with an 11-byte name leaves 483.
                    m = m - gk - 6;
                    i = a.ReadInt32();
                    if (e)
                    {
                        i = IPAddress.NetworkToHostOrder(i);
                    }
                    // Four bytes for the placement count just read.
                    m -= 4;
                    for (int gn = 0; gn < i; gn++)
                    {
                        Fire_WriteLog(this, StringTable.Strings.Lookup(84924) + (gn + 1), false);
                        a.ReadByte();
                        a.ReadInt16();
                        // o is the placement block length, counted from after its own field, so
                        // only the int16 that follows is taken from it, while m loses all 9 header
                        // bytes.
                        o = a.ReadInt32();
                        if (e)
                        {
                            o = IPAddress.NetworkToHostOrder(o);
                        }
                        a.ReadInt16();
                        m -= 9;
                        o -= 2;
                        a.ReadByte();
                        a.ReadInt16();
                        // p is the length of an inner sub-block, counted from after its field; m
                        // and o both lose these 7 header bytes.
                        p = a.ReadInt32();
                        if (e)
                        {
                            p = IPAddress.NetworkToHostOrder(p);
                        }
                        m -= 7;
                        o -= 7;
                        a.ReadInt16();
                        byte gp = a.ReadByte();
                        // The next 9 bytes are an int16, the mute byte, the lock byte, the 4-byte
                        // region index and one more byte, and they are taken from all three
                        // counters.
                        AudioClipSettings go = default(AudioClipSettings);
                        go.IsMuted = (gp != 0);
                        gp = a.ReadByte();
                        go.IsLocked = (gp != 0);
                        go.TrackNr = gi.Nr;
                        int gq = a.ReadInt32();
                        if (e)
                        {
                            gq = IPAddress.NetworkToHostOrder(gq);
                        }
                        go.RegionIndex = gq;
                        a.ReadByte();
                        m -= 9;
                        o -= 9;
                        p -= 9;
                        // For these four format ids the edit position is an 8-byte field of which
                        // the low 32 bits are kept; every other format uses the packed encoding
                        // below.
                        if (FormatID.Equals(StringTable.Strings.Lookup(84974)) || FormatID.Equals(StringTable.Strings.Lookup(84986)) || FormatID.Equals(StringTable.Strings.Lookup(84998)) || FormatID.Equals(StringTable.Strings.Lookup(85010)))
                        {
                            if (e)
                            {
                                a.ReadInt32();
                                t = a.ReadInt32();
                                t = IPAddress.NetworkToHostOrder(t);
                                go.EditInSamples = (double)t;
                            }
                            else
                            {
                                t = a.ReadInt32();
                                go.EditInSamples = (double)t;
                                a.ReadInt32();
                            }
                            m -= 8;
                            o -= 8;
                            p -= 8;
                        }
                        else
                        {
                            // Packed encoding: four descriptor bytes, read in reverse for
                            // big-endian input so that v always holds the first little-endian
                            // byte. v sizes the edit position, while @as and by size fields that
                            // are skipped.
                            if (e)
                            {
                                @do = a.ReadByte();
                                by = a.ReadByte();
                                @as = a.ReadByte();
                                v = a.ReadByte();
                            }
                            else
                            {
                                v = a.ReadByte();
                                @as = a.ReadByte();
                                by = a.ReadByte();
                                @do = a.ReadByte();
                            }
                            m -= 4;
                            o -= 4;
                            p -= 4;
                            // The band of v gives the byte count of the edit position: 0x00 to
                            // 0x0F gives 0 bytes, 0x10 to 0x1F gives 1, and so on up to 0x40 to
                            // 0x50, which gives 4; any other value gives 0.
                            if (v >= 0 && v <= 15)
                            {
                                gd = 0;
                            }
                            else if (v >= 16 && v <= 31)
                            {
                                v -= 16;
                                gd = 1;
                            }
                            else if (v >= 32 && v <= 47)
                            {
                                v -= 32;
                                gd = 2;
                            }
                            else if (v >= 48 && v <= 63)
                            {
                                v -= 48;
                                gd = 3;
                            }
                            else if (v >= 64 && v <= 80)
                            {
                                v -= 64;
                                gd = 4;
                            }
                            else
                            {
                                gd = 0;
                            }
                            // The position bytes are little-endian, with byte k weighted by 256 to
                            // the power k; e.g. bytes 0x10 and 0x27 give 16 + 39 × 256 = 10000.
                            // With zero bytes, EditInSamples is 0.
                            gc = 0.0;
                            int gr;
                            for (gr = 0; gr < gd; gr++)
                            {
                                fd = a.ReadByte();
                                m--;
                                o--;
                                p--;
                                if (gr == 0)
                                {
                                    gc += fd;
                                }
                                else if (gr == 1)
                                {
                                    gc += fd * 256;
                                }
                                else if (gr == 2)
                                {
                                    gc += fd * 65536;
                                }
                                else if (gr == 3)
                                {
                                    gc += fd * 16777216;
                                }
                            }
                            go.EditInSamples = gc;
                            // @as sizes two skipped fields: ge is @as minus 16, 32, 48 or 64, and
                            // gf is the band number 1 to 4; e.g. 0x23 skips 3 + 2 = 5 bytes.
                            // Values below 0x10 or above 0x50 skip nothing.
                            if (@as >= 0 && @as <= 15)
                            {
                                ge = 0;
                                gf = 0;
                            }
                            else if (@as >= 16 && @as <= 31)
                            {
                                ge = (int)((short)(@as - 16));
                                gf = 1;
                            }
                            else if (@as >= 32 && @as <= 47)
                            {
                                ge = (int)((short)(@as - 32));
                                gf = 2;
                            }
                            else if (@as >= 48 && @as <= 63)
                            {
                                ge = (int)((short)(@as - 48));
                                gf = 3;
                            }
                            else if (@as >= 64 && @as <= 80)
                            {
                                ge = (int)((short)(@as - 64));
                                gf = 4;
                            }
                            else
                            {
                                ge = 0;
                                gf = 0;
                            }
                            gc = 0.0;
                            for (gr = 0; gr < ge; gr++)
                            {
                                fd = a.ReadByte();
                                m--;
                                o--;
                                p--;
                            }
                            for (gr = 0; gr < gf; gr++)
                            {
                                fd = a.ReadByte();
                                m--;
                                o--;
                                p--;
                            }
                            // by gives a count of 0 to 4 bytes to skip directly; larger values
                            // skip nothing.
                            switch (by)
                            {
                                case 0:
                                    gg = 0;
                                    break;
                                case 1:
                                    gg = 1;
                                    break;
                                case 2:
                                    gg = 2;
                                    break;
                                case 3:
                                    gg = 3;
                                    break;
                                case 4:
                                    gg = 4;
                                    break;
                                default:
                                    gg = 0;
                                    break;
                            }
                            gr = 0;
                            while (gr < gg)
                            {
                                fd = a.ReadByte();
                                m--;
                                o--;
                                p--;
                                gr++;
                            }
                        }
                        // The fades byte comes next. The rest of the p sub-block, whatever the
                        // fields above did not use, is then skipped and also taken off m and o.
                        fd = a.ReadByte();
                        go.Fades = fd;
                        m--;
                        o--;
                        p--;
                        ReadBoundedBytes(a, p);
                        m -= p;
                        o -= p;
                        p = 0;
                        go.ClipKind = a.ReadByte();
                        m--;
                        o--;
                        // ClipKind 0 with an index inside SourceRegions takes the name, file and
                        // source range from SourceRegions. Otherwise an index inside clips takes
                        // the file and source range from clips and leaves ClipName unset. If
                        // neither holds, the placement keeps only the fields read from the file.
                        if (go.ClipKind == 0 && go.RegionIndex < this.SourceRegions.Count)
                        {
                            go.ClipName = this.SourceRegions[go.RegionIndex].Name;
                            go.AudioFileId = this.SourceRegions[go.RegionIndex].FileId;
                            go.SourceInSamples = this.SourceRegions[go.RegionIndex].SourceInSamples;
                            go.SourceOutSamples = this.SourceRegions[go.RegionIndex].SourceOutSamples;
                            // Length and edit end follow from the source range; e.g. source 1000
                            // to 5000 with EditIn 20000 gives a length of 4000 and an EditOut of
                            // 24000.
                            go.LengthSamples = go.SourceOutSamples - go.SourceInSamples;
                            go.EditOutSamples = go.EditInSamples + go.LengthSamples;
                        }
                        else if (go.RegionIndex < this.clips.Count)
                        {
                            go.AudioFileId = this.clips[go.RegionIndex].AudioFileId;
                            go.SourceInSamples = this.clips[go.RegionIndex].SourceInSamples;
                            go.SourceOutSamples = this.clips[go.RegionIndex].SourceOutSamples;
                            go.LengthSamples = go.SourceOutSamples - go.SourceInSamples;
                            // For these three format ids, Pitch is the clip's LengthSamples minus
                            // FadeStart, and the edit position moves back by FadeStart with a
                            // floor of 0; e.g. EditIn 500 with FadeStart 800 becomes 0.
                            if (FormatID.Equals(StringTable.Strings.Lookup(85022)) || FormatID.Equals(StringTable.Strings.Lookup(85034)) || FormatID.Equals(StringTable.Strings.Lookup(85046)))
                            {
                                go.Pitch = this.clips[go.RegionIndex].LengthSamples - this.clips[go.RegionIndex].FadeStart;
                                go.EditInSamples -= this.clips[go.RegionIndex].FadeStart;
                                if (go.EditInSamples < 0.0)
                                {
                                    go.EditInSamples = 0.0;
                                }
                            }
                            else
                            {
                                // Other formats set Pitch only when FadeMode is 1, and they use
                                // the placement length instead of the clip's LengthSamples.
                                if (this.clips[go.RegionIndex].FadeMode == 1)
                                {
                                    go.Pitch = go.LengthSamples - this.clips[go.RegionIndex].FadeStart;
                                }
                            }
                            // EditOut is computed after any FadeStart shift, so the shift moves
                            // the whole placement.
                            go.EditOutSamples = go.EditInSamples + go.LengthSamples;
                        }
                        // The placement is added even when no region or clip matched its index.
                        trackRegions.Add(go);
                        // Skips what is left of the placement block and takes it off the track
                        // counter.
                        ReadBoundedBytes(a, o);
                        m -= o;
                        o = 0;
                    }
                    // A byte still left in the track block is the time base; with nothing left,
                    // the time base is 1.
                    if (m > 0)
                    {
                        gi.TimeBase = a.ReadByte();
                        m--;
                    }
                    else
                    {
                        gi.TimeBase = 1;
                    }
                    // Skips the unread rest of the track block, then adds the track. An exception
                    // before this point leaves the track out of audioTracks, while its placements
                    // already read stay in trackRegions.
                    ReadBoundedBytes(a, m);
                    m = 0;
                    audioTracks.Add(gi);
                }
                Fire_WriteLog(this, StringTable.Strings.Lookup(85058), false);
            }
            catch (Exception ex)
            {
                // Tracks and placements added before the failure stay; the log shows that the list
                // was cut short.
                Fire_WriteLog(this, StringTable.Strings.Lookup(85136), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads count bytes but never asks for more than the stream holds after the current
        /// position. A negative count passes through unchanged, and BinaryReader.ReadBytes throws
        /// ArgumentOutOfRangeException for it, which the callers' catch blocks log.
        /// </summary>
        private static byte[] ReadBoundedBytes(BinaryReader reader, int count)
        {
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            if (count > remaining)
            {
                // Max keeps the count at 0 when Position is already past Length; e.g. Length 100
                // and Position 120 read nothing.
                count = (int)Math.Max(remaining, 0L);
            }
            return reader.ReadBytes(count);
        }
    }
}
