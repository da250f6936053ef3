/*
 * Serializes the project's clip fades into the fade block of a PTF file, writing through a
 * seekable BinaryWriter from a given offset. Three passes over ClipList each append a record for
 * one kind of fade: crossfaded fade-ins (overlap above zero), fade-outs without overlap, and
 * fade-ins without overlap, and each record is also added to fadeRecords. Every section starts
 * with a placeholder length, and that length is patched by seeking back once the section body has
 * been written. The fade file index in each record is looked up in fadeFileEntries, so entries
 * missing from that list come out as -1. When converse is set, multi-byte values pass through
 * IPAddress.HostToNetworkOrder before BinaryWriter writes them.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using BraviBex.Model;

namespace BraviBex.Formats {
  public partial class ProToolsv5 : Project {
    /// <summary>
    /// Writes the fade section to the PTF file
    /// </summary>
    /// <param name="stream">writer being written to</param>
    /// <param name="loc">starting point of the fade block</param>
    /// <param name="converse">Whether to write in BigEndian format (true) or in the machine's byte order (false)</param>
    private void WriteFadeSection(BinaryWriter stream, long loc, bool converse) {
      // Every section header in this method has the same layout: this marker byte, a 2-byte value,
      // a 4-byte length and a 2-byte block type.
      byte section = 0x5a;//Z
      int length = 0;
      short val;
      // pos, original, trackpos, writepos and settingspos keep the offsets of length or count
      // fields that are overwritten later. pos_end remembers where writing resumes after such a
      // patch, and pos_orig is scratch space for splitting a number into bytes.
      long pos = 0, original = 0, trackpos = 0, writepos = 0, settingspos = 0, pos_orig = 0, pos_end = 0, samples = 0;
      double start_sec = 0, end_sec = 0;
      byte b = 0;
      byte startFlag = 0, endFlag = 0;
      // These hold a value split into base-256 digits, with index 0 the least significant byte.
      byte start0, start1, start2, start3;
      byte end0, end1, end2, end3;
      byte len0, len1, len2, len3;
      // Starts at -1 so that the pre-increment before each record's index field gives the first
      // record index 0.
      int toc_pos = -1;
      ChunkEntry ptoc;
      try {
        // Positions are read and set all through this method, so the writer's BaseStream must
        // support seeking.
        stream.BaseStream.Position = loc;

        #region total track length
        // The block is registered in blocks and counted before any of its bytes are written, so it
        // stays registered even if a later step ends in the catch block.
        ptoc = new ChunkEntry();
        ptoc.Level = 6;
        ptoc.BlockType = 0x100d;
        ptoc.Name = "";
        ptoc.StartPosition = loc;
        ptoc.ChildCount = 0x1;
        ptoc.Description = string.Empty;
        blocks.Add(ptoc);
        blockCount++;

        // Block header: marker, value 1, a total-length placeholder at pos, the block type, then
        // the fade count at original.
        stream.Write(section);
        val = 0x1;
        if (converse) val = IPAddress.HostToNetworkOrder(val);
        stream.Write(val);
        // pos points at the 4-byte total length that is rewritten at the end to cover everything
        // written after it.
        pos = stream.BaseStream.Position;
        // Placeholder only. The end of the method overwrites it, so only its 4-byte width matters
        // here.
        length = 6;
        if (converse) length = IPAddress.HostToNetworkOrder(length);
        stream.Write(length);	//store total length of blocks
        val = ptoc.BlockType;
        if (converse) val = IPAddress.HostToNetworkOrder(val);
        stream.Write(val);
        // original points at the fade-count field. It is patched at the end with fadeRecords.Count.
        original = stream.BaseStream.Position;
        length = 0;	//number of fades, updated at the end
        if (converse) length = IPAddress.HostToNetworkOrder(length);
        stream.Write(length);
        #endregion

        // i is shared by the three passes, and each pass resets it to 0.
        int i = 0;
        Clip clip, prev_clip, next_clip;
        FadeFile fade, fadeRef;

        #region Write Fade-ins
        // First pass: fade-ins that overlap the previous clip, written together with that clip's
        // fade-out data.
        for (; i < ClipCount; i++) {
          clip = ClipList[i];
          // The neighbours are reset on every iteration, so prev_clip is null for the first clip
          // and next_clip is null for the last one.
          prev_clip = null;
          next_clip = null;
          if (i > 0)
            prev_clip = ClipList[i - 1];
          if (i < ClipCount - 1)
            next_clip = ClipList[i + 1];

          // The third pass uses the same FadeIn and Samples tests but requires OverlapInMillis <=
          // 0, so a qualifying fade-in goes into exactly one of these two passes.
          if (clip.FadeIn != default(Fade) && clip.FadeIn.Samples > 0 && clip.OverlapInMillis > 0) {
            fade = new FadeFile();
            // FadeKind stores the record kind: 1 here, 2 for fade-outs, 3 for standalone
            // fade-ins. The fadeFileEntries lookups below match on the same kind.
            fade.FadeKind = 1;
            // ClipId stores the position i in ClipList.
            fade.ClipId = i;
            fadeRecords.Add(fade);
            #region General track header data
            // Outer record section, type 0x100a. Its length at trackpos is patched last, after
            // everything in the record, including the nested sections, has been written.
            stream.Write(section);
            val = 0x5;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            trackpos = stream.BaseStream.Position; //store this to write the position of the track header
            length = 0x71; //first section length (113)
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            val = 0x100a;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            #endregion

            #region Fade In
            // Nested section, type 0x1008. It holds the settings section and the fade file index,
            // and its length at writepos is patched after both.
            stream.Write(section);
            val = 0x1;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            // Holds the offset of the inner section length. It is patched once the fadeFileEntries
            // index has been written.
            writepos = stream.BaseStream.Position; //store this to write the position of the fade section
            length = 0x2a; //second section length (42)
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            val = 0x1008;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            #endregion

            #region General fade settings
            // Innermost settings section, type 0x1007. Its length at settingspos is patched once
            // the start, end and length bytes and the filler have been written.
            stream.Write(section);
            val = 0x5; //new section
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            settingspos = stream.BaseStream.Position; //store this to write the position of the fade settings
            length = 0x2a; //new section length (42)
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            val = 0x1007;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            length = 0; //unknown, always 0 as far as I know
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            b = 1;	//unknown, always 1 as far as I know
            stream.Write(b);
            #endregion

            #region Set Start & End
            // The window reaches from the earlier of the clip start and the start of the previous
            // fade-out to the later of the fade-in end and the previous clip end.
            double max, min, prev_end, clip_start;
            // Without a previous FadeOut, min falls back to the previous clip's edit-out point, so
            // the window starts no later than where the previous clip ends.
            if (prev_clip != default(Clip) && prev_clip.FadeOut != default(Fade))
              min = prev_clip.EditOutSamples - prev_clip.FadeOut.Samples;
            else
              min = prev_clip.EditOutSamples;
            prev_end = prev_clip.EditOutSamples;
            clip_start = clip.EditInSamples;
            if (clip.FadeIn != default(Fade))
              max = clip.EditInSamples + clip.FadeIn.Samples;
            else
              max = 0;
            // Example: a previous EditOutSamples of 48000 with a 4800-sample fade-out gives min
            // 43200. EditInSamples 44000 with a 4800-sample fade-in gives max 48800. So start_sec
            // is 43200 and end_sec is 48800.
            if (clip_start < min)
              start_sec = clip_start;
            else
              start_sec = min;
            if (max > prev_end)
              end_sec = max;
            else
              end_sec = prev_end;

            // pos_orig is 0 here, so every start byte comes out 0, startFlag stays 0, and no start
            // bytes are written below.
            startFlag = 0;
            pos_orig = 0;
            // The cascade peels off base-256 digits from the highest down. For example 300 gives
            // start1 = 1, leaves 44, and then start0 = 44.
            if (pos_orig >= 16777216) {
              start3 = (byte)Math.Floor((double)pos_orig / 16777216);
              pos_orig -= 16777216 * start3;
            } else {
              start3 = 0;
            }
            if (pos_orig >= 65536) {
              start2 = (byte)Math.Floor((double)pos_orig / 65536);
              pos_orig -= 65536 * start2;
            } else {
              start2 = 0;
            }
            if (pos_orig >= 256) {
              start1 = (byte)Math.Floor((double)pos_orig / 256);
              pos_orig -= 256 * start1;
            } else {
              start1 = 0;
            }
            start0 = Convert.ToByte(pos_orig);
            // startFlag puts the count of significant start bytes in its high nibble: 0x10 for one
            // byte up to 0x40 for four.
            if (start3 > 0)
              startFlag = 0x40;
            else if (start2 > 0)
              startFlag = 0x30;
            else if (start1 > 0)
              startFlag = 0x20;
            else if (start0 > 0)
              startFlag = 0x10;

            // The end value is also 0 in this pass. The low nibble of endFlag holds the count of
            // end bytes, so it stays 0 here.
            endFlag = 0;
            pos_orig = 0;
            if (pos_orig >= 16777216) {
              end3 = (byte)Math.Floor((double)pos_orig / 16777216);
              pos_orig -= 16777216 * end3;
            } else {
              end3 = 0;
            }
            if (pos_orig >= 65536) {
              end2 = (byte)Math.Floor((double)pos_orig / 65536);
              pos_orig -= 65536 * end2;
            } else {
              end2 = 0;
            }
            if (pos_orig >= 256) {
              end1 = (byte)Math.Floor((double)pos_orig / 256);
              pos_orig -= 256 * end1;
            } else {
              end1 = 0;
            }
            end0 = Convert.ToByte(pos_orig);
            // Unlike startFlag, the end byte count goes into the low nibble (1 to 4). The length
            // byte count is added to the high nibble below.
            if (end3 > 0)
              endFlag = 4;
            else if (end2 > 0)
              endFlag = 3;
            else if (end1 > 0)
              endFlag = 2;
            else if (end0 > 0)
              endFlag = 1;

            // The encoded length is the window width. For the 43200 to 48800 example that is 5600
            // = 21 * 256 + 224, so len1 = 21, len0 = 224 and endFlag becomes 0x20.
            pos_orig = Convert.ToInt64(end_sec - start_sec);
            if (pos_orig >= 16777216) {
              len3 = (byte)Math.Floor((double)pos_orig / 16777216);
              pos_orig -= 16777216 * len3;
            } else {
              len3 = 0;
            }
            if (pos_orig >= 65536) {
              len2 = (byte)Math.Floor((double)pos_orig / 65536);
              pos_orig -= 65536 * len2;
            } else {
              len2 = 0;
            }
            if (pos_orig >= 256) {
              len1 = (byte)Math.Floor((double)pos_orig / 256);
              pos_orig -= 256 * len1;
            } else {
              len1 = 0;
            }
            len0 = Convert.ToByte(pos_orig);
            // Adding to endFlag packs two counts into one byte. For example 0x22 means two end
            // bytes followed by two length bytes.
            if (len3 > 0)
              endFlag += 0x40;
            else if (len2 > 0)
              endFlag += 0x30;
            else if (len1 > 0)
              endFlag += 0x20;
            else if (len0 > 0)
              endFlag += 0x10;

            // The fixed bytes 8 and 0 come first, then endFlag before startFlag. A reader needs
            // both flags before it can size the variable-length fields that follow.
            b = 8; //unknown, appears every time
            stream.Write(b);
            b = 0;
            stream.Write(b);
            stream.Write(endFlag);
            stream.Write(startFlag);

            // Only the significant start bytes are written, least significant first, and their
            // count comes from the high nibble of startFlag.
            if (startFlag >= 16 && startFlag < 32) {
              stream.Write(start0);
            } else if (startFlag >= 32 && startFlag < 48) {
              stream.Write(start0);
              stream.Write(start1);
            } else if (startFlag >= 48 && startFlag < 64) {
              stream.Write(start0);
              stream.Write(start1);
              stream.Write(start2);
            } else if (startFlag >= 64) {
              stream.Write(start0);
              stream.Write(start1);
              stream.Write(start2);
              stream.Write(start3);
            }

            // End bytes are chosen by an exact low nibble of 1 to 4 combined with any of the high
            // nibbles 0x10 to 0x40. A low nibble of 0, as in this pass, matches no branch, so no
            // end bytes are written.
            if (endFlag == 17 || endFlag == 33 || endFlag == 49 || endFlag == 65) {
              stream.Write(end0);
            } else if (endFlag == 18 || endFlag == 34 || endFlag == 50 || endFlag == 66) {
              stream.Write(end0);
              stream.Write(end1);
            } else if (endFlag == 19 || endFlag == 35 || endFlag == 51 || endFlag == 67) {
              stream.Write(end0);
              stream.Write(end1);
              stream.Write(end2);
            } else if (endFlag == 20 || endFlag == 36 || endFlag == 52 || endFlag == 68) {
              stream.Write(end0);
              stream.Write(end1);
              stream.Write(end2);
              stream.Write(end3);
            }

            // Length bytes follow the high nibble of endFlag. With 0x20 from the example, 224 and
            // then 21 are written.
            if (endFlag >= 16 && endFlag < 32) {
              stream.Write(len0);
            } else if (endFlag >= 32 && endFlag < 48) {
              stream.Write(len0);
              stream.Write(len1);
            } else if (endFlag >= 48 && endFlag < 64) {
              stream.Write(len0);
              stream.Write(len1);
              stream.Write(len2);
            } else if (endFlag >= 64) {
              stream.Write(len0);
              stream.Write(len1);
              stream.Write(len2);
              stream.Write(len3);
            }
            #endregion

            #region Empty data
            // Filler that closes the settings section: eight 0xff bytes, the shorts -2, -1 and 0,
            // and a zero byte. All three passes write the same values here.
            b = 0xff;
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);

            val = -2;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            val = -1;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            val = 0;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            b = 0;
            stream.Write(b);
            #endregion
            #region Update fade settings length
            // The patch pattern is: remember the end, seek to the length field, write the distance
            // minus the 4 bytes of the field itself, then seek back. For example, settingspos 1000
            // and pos_end 1040 store 36. Skipping the return to pos_end would let the next writes
            // overwrite the bytes just patched.
            pos_end = stream.BaseStream.Position;
            stream.BaseStream.Position = settingspos;
            length = Convert.ToInt32(pos_end - settingspos - 0x4);
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            stream.BaseStream.Position = pos_end;
            #endregion

            // Writes -1 when fadeFileEntries holds no entry of kind 1 for this clip. Otherwise it
            // writes that entry's FileNr minus 1.
            length = -1;
            // The search is linear in list order, and the break means the first entry matching
            // both kind and clip decides the value.
            foreach (FadeFile fadeObj in fadeFileEntries) {
              fadeRef = fadeObj;
              if (fadeRef.FadeKind == 1 && fadeRef.ClipId == clip.Nr) {
                length = fadeRef.FileNr - 1;
                break;
              }
            }
            // The index is written after the settings section is closed, so it counts toward the
            // 0x1008 length but not toward the 0x1007 length.
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);

            #region Update this section length
            pos_end = stream.BaseStream.Position;
            stream.BaseStream.Position = writepos;
            // This length covers everything from the inner section onward, including the settings
            // and the fadeFileEntries index. That is why it is patched only after both are written.
            length = Convert.ToInt32(pos_end - writepos - 0x4);
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            stream.BaseStream.Position = pos_end;
            #endregion

            // This byte and everything after it are written after the 0x1008 length was patched,
            // so they count only toward the outer track header length.
            b = 1;
            stream.Write(b); //unknown

            #region Set fade-in data
            // Crossfade data has two halves. First come two 8-byte offsets, the alpha byte, three
            // flag shorts and the power for the previous clip's fade-out. Then come two offsets,
            // the alpha and the power for this clip's fade-in.
            b = 0x3;
            stream.Write(b);	//fade type name

            // The distance from the window start to where the previous fade-out begins is divided
            // by the window width. Convert.ToInt64 rounds that quotient to the nearest whole
            // number (midpoints to even), and the result is written as 8 bytes. If min is not
            // after start_sec, 0 is written.
            if (min > start_sec) {
              samples = Convert.ToInt64((min - start_sec) / (end_sec - start_sec));
              if (converse) samples = IPAddress.HostToNetworkOrder(samples);
              stream.Write(samples);
            } else {
              samples = 0;
              if (converse) samples = IPAddress.HostToNetworkOrder(samples);
              stream.Write(samples);
            }

            // Same rule for the distance from the previous clip's end to the window end. It is 0
            // when the previous clip reaches the end of the window.
            if (prev_end < end_sec) {
              samples = Convert.ToInt64((end_sec - prev_end) / (end_sec - start_sec));
              if (converse) samples = IPAddress.HostToNetworkOrder(samples);
              stream.Write(samples);
            } else {
              samples = 0;
              if (converse) samples = IPAddress.HostToNetworkOrder(samples);
              stream.Write(samples);
            }

            // Convert.ToByte throws an OverflowException for an alpha outside 0 to 255, and that
            // exception ends the write in the catch block.
            b = Convert.ToByte(prev_clip.FadeOut.Alpha);
            stream.Write(b);
            // The flag short is -1 when alpha is 0 and the Id is 21 to 27, or when alpha is
            // nonzero and the Id is 41 to 47. Otherwise it is 0.
            if (prev_clip != default(Clip) && prev_clip.FadeOut.Alpha == 0) {
              if (prev_clip.FadeOut.Id >= 21 && prev_clip.FadeOut.Id <= 27)
                val = -1;
              else
                val = 0;
            } else {
              b = Convert.ToByte(prev_clip.FadeOut.Alpha);
              if (prev_clip.FadeOut.Id >= 41 && prev_clip.FadeOut.Id <= 47)
                val = -1;
              else
                val = 0;
            }
            // The byte order is converted once, and the same short is then written three times in
            // a row.
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            stream.Write(val);
            stream.Write(val);

            // Power is negated for Ids 11 to 17 and 21 to 27. For example, Power 3 with Id 12 is
            // written as -3. Without a previous clip the power is 0.
            if (prev_clip != default(Clip)) {
              if (prev_clip.FadeOut.Id >= 11 && prev_clip.FadeOut.Id <= 17)
                val = Convert.ToInt16((prev_clip.FadeOut.Power * -1));
              else if (prev_clip.FadeOut.Id >= 21 && prev_clip.FadeOut.Id <= 27)
                val = Convert.ToInt16((prev_clip.FadeOut.Power * -1));
              else
                val = Convert.ToInt16(prev_clip.FadeOut.Power);
            } else {
              val = 0;
            }
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);

            // This clip's two offsets use the same divide-and-round rule: clip start measured from
            // the window start, and fade-in end measured to the window end.
            if (clip_start > start_sec) {
              samples = Convert.ToInt64((clip_start - start_sec) / (end_sec - start_sec));
              if (converse) samples = IPAddress.HostToNetworkOrder(samples);
              stream.Write(samples);
            } else {
              samples = 0;
              if (converse) samples = IPAddress.HostToNetworkOrder(samples);
              stream.Write(samples);
            }

            if (max < end_sec) {
              samples = Convert.ToInt64((end_sec - max) / (end_sec - start_sec));
              if (converse) samples = IPAddress.HostToNetworkOrder(samples);
              stream.Write(samples);
            } else {
              samples = 0;
              if (converse) samples = IPAddress.HostToNetworkOrder(samples);
              stream.Write(samples);
            }

            // The fade-in power is written as is for every Id, because all three branches compute
            // the same value.
            b = Convert.ToByte(clip.FadeIn.Alpha);
            stream.Write(b);
            if (clip.FadeIn.Id >= 11 && clip.FadeIn.Id <= 17)
              val = Convert.ToInt16(clip.FadeIn.Power);
            else if (clip.FadeIn.Id >= 21 && clip.FadeIn.Id <= 27)
              val = Convert.ToInt16(clip.FadeIn.Power);
            else
              val = Convert.ToInt16(clip.FadeIn.Power);
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);

            // Three bytes of 1 end the crossfade data. The fade-out and standalone fade-in passes
            // end theirs with 1,1,0 and 1,0,1.
            b = 0x1;
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            #endregion

            // toc_pos counts records in write order across all three passes. With two crossfades
            // and one fade-out, the fade-out record gets index 2. After the index come the int -1,
            // the int 0 and a byte 1.
            toc_pos++;
            length = toc_pos;
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            length = -1;
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            length = 0;
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            b = 1;
            stream.Write(b);

            #region Update track header section length
            // The outer length is patched last so that it covers the whole record, including the
            // nested sections that were already closed.
            pos_end = stream.BaseStream.Position;
            stream.BaseStream.Position = trackpos;
            length = Convert.ToInt32(pos_end - trackpos - 0x4);
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            stream.BaseStream.Position = pos_end;
            #endregion
          } //if fade in
        } //for
        #endregion

        #region write fade-outs
        // Second pass: fade-outs with OverlapOutMillis of zero or less. Fade-outs with a positive
        // overlap get no record of their own. The first pass reads the previous clip's FadeOut
        // when it builds a crossfade.
        for (i = 0; i < ClipCount; i++) {
          clip = ClipList[i];
          prev_clip = null;
          next_clip = null;
          if (i > 0)
            prev_clip = ClipList[i - 1];
          if (i < ClipCount - 1)
            next_clip = ClipList[i + 1];

          if (clip.FadeOut != default(Fade) && clip.FadeOut.Samples > 0 && clip.OverlapOutMillis <= 0) {
            fade = new FadeFile();
            // Kind 2 marks a fade-out record and is the kind searched for in fadeFileEntries
            // below.
            fade.FadeKind = 2;
            fade.ClipId = i;
            fadeRecords.Add(fade);
            #region General track header data
            stream.Write(section);
            val = 0x5;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            trackpos = stream.BaseStream.Position; //store this to write the position of the track header
            length = 0x71; //first section length (113)
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            val = 0x100a;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            #endregion

            #region Fade section
            stream.Write(section);
            val = 0x1;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            writepos = stream.BaseStream.Position; //store this to write the position of the fade section
            length = 0x2A; //second section length (42)
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            val = 0x1008;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            #endregion

            #region General fade settings
            stream.Write(section);
            val = 0x5; //new section
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            settingspos = stream.BaseStream.Position; //store this to write the position of the fade settings
            // This placeholder differs from the 0x2a used for the crossfade settings, but the
            // patch below overwrites it either way.
            length = 0x1d; //new section length (29)
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            val = 0x1007;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            length = 0; //unknown, always 0 as far as I know
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            b = 1;	//unknown, always 1 as far as I know
            stream.Write(b);
            #endregion

            #region Set Start & End
            // The start value is again 0, so startFlag is 0 and no start bytes are written.
            startFlag = 0;
            pos_orig = 0;
            if (pos_orig >= 16777216) {
              start3 = (byte)Math.Floor((double)pos_orig / 16777216);
              pos_orig -= 16777216 * start3;
            } else {
              start3 = 0;
            }
            if (pos_orig >= 65536) {
              start2 = (byte)Math.Floor((double)pos_orig / 65536);
              pos_orig -= 65536 * start2;
            } else {
              start2 = 0;
            }
            if (pos_orig >= 256) {
              start1 = (byte)Math.Floor((double)pos_orig / 256);
              pos_orig -= 256 * start1;
            } else {
              start1 = 0;
            }
            start0 = Convert.ToByte(pos_orig);
            if (start3 > 0)
              startFlag = 0x40;
            else if (start2 > 0)
              startFlag = 0x30;
            else if (start1 > 0)
              startFlag = 0x20;
            else if (start0 > 0)
              startFlag = 0x10;

            // Both the end value and the length are FadeOut.Samples, so both nibbles of endFlag
            // carry the same byte count. For example, 1000 = 3 * 256 + 232 gives endFlag 2, then 2
            // + 0x20 = 34, and the bytes 232, 3 are written twice.
            pos_orig = Convert.ToInt64(clip.FadeOut.Samples);
            if (pos_orig >= 16777216) {
              end3 = (byte)Math.Floor((double)pos_orig / 16777216);
              pos_orig -= 16777216 * end3;
            } else {
              end3 = 0;
            }
            if (pos_orig >= 65536) {
              end2 = (byte)Math.Floor((double)pos_orig / 65536);
              pos_orig -= 65536 * end2;
            } else {
              end2 = 0;
            }
            if (pos_orig >= 256) {
              end1 = (byte)Math.Floor((double)pos_orig / 256);
              pos_orig -= 256 * end1;
            } else {
              end1 = 0;
            }
            end0 = Convert.ToByte(pos_orig);
            if (end3 > 0)
              endFlag = 4;
            else if (end2 > 0)
              endFlag = 3;
            else if (end1 > 0)
              endFlag = 2;
            else if (end0 > 0)
              endFlag = 1;

            // The same sample count is split again for the length bytes and then added to the high
            // nibble of endFlag.
            pos_orig = Convert.ToInt64(clip.FadeOut.Samples);
            if (pos_orig >= 16777216) {
              len3 = (byte)Math.Floor((double)pos_orig / 16777216);
              pos_orig -= 16777216 * len3;
            } else {
              len3 = 0;
            }
            if (pos_orig >= 65536) {
              len2 = (byte)Math.Floor((double)pos_orig / 65536);
              pos_orig -= 65536 * len2;
            } else {
              len2 = 0;
            }
            if (pos_orig >= 256) {
              len1 = (byte)Math.Floor((double)pos_orig / 256);
              pos_orig -= 256 * len1;
            } else {
              len1 = 0;
            }
            len0 = Convert.ToByte(pos_orig);
            if (len3 > 0)
              endFlag += 0x40;
            else if (len2 > 0)
              endFlag += 0x30;
            else if (len1 > 0)
              endFlag += 0x20;
            else if (len0 > 0)
              endFlag += 0x10;

            // The header bytes and the variable-length fields below follow the same rules as in
            // the crossfade pass.
            b = 8; //unknown, appears every time
            stream.Write(b);
            b = 0;
            stream.Write(b);
            stream.Write(endFlag);
            stream.Write(startFlag);

            if (startFlag >= 16 && startFlag < 32) {
              stream.Write(start0);
            } else if (startFlag >= 32 && startFlag < 48) {
              stream.Write(start0);
              stream.Write(start1);
            } else if (startFlag >= 48 && startFlag < 64) {
              stream.Write(start0);
              stream.Write(start1);
              stream.Write(start2);
            } else if (startFlag >= 64) {
              stream.Write(start0);
              stream.Write(start1);
              stream.Write(start2);
              stream.Write(start3);
            }

            if (endFlag == 17 || endFlag == 33 || endFlag == 49 || endFlag == 65) {
              stream.Write(end0);
            } else if (endFlag == 18 || endFlag == 34 || endFlag == 50 || endFlag == 66) {
              stream.Write(end0);
              stream.Write(end1);
            } else if (endFlag == 19 || endFlag == 35 || endFlag == 51 || endFlag == 67) {
              stream.Write(end0);
              stream.Write(end1);
              stream.Write(end2);
            } else if (endFlag == 20 || endFlag == 36 || endFlag == 52 || endFlag == 68) {
              stream.Write(end0);
              stream.Write(end1);
              stream.Write(end2);
              stream.Write(end3);
            }

            if (endFlag >= 16 && endFlag < 32) {
              stream.Write(len0);
            } else if (endFlag >= 32 && endFlag < 48) {
              stream.Write(len0);
              stream.Write(len1);
            } else if (endFlag >= 48 && endFlag < 64) {
              stream.Write(len0);
              stream.Write(len1);
              stream.Write(len2);
            } else if (endFlag >= 64) {
              stream.Write(len0);
              stream.Write(len1);
              stream.Write(len2);
              stream.Write(len3);
            }
            #endregion

            #region Empty data
            // The filler is identical to the one in the crossfade pass.
            b = 0xff;
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);

            val = -2;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            val = -1;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            val = 0;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            b = 0;
            stream.Write(b);
            #endregion
            #region Update fade settings length
            // The settings length is patched the same way: the distance from settingspos to the
            // current end, minus the 4-byte field.
            pos_end = stream.BaseStream.Position;
            stream.BaseStream.Position = settingspos;
            length = Convert.ToInt32(pos_end - settingspos - 0x4);
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            stream.BaseStream.Position = pos_end;
            #endregion

            // The lookup uses kind 2 and the clip's Nr, and -1 is written when there is no match.
            length = -1;
            foreach (FadeFile fadeObj in fadeFileEntries) {
              fadeRef = fadeObj;
              if (fadeRef.FadeKind == 2 && fadeRef.ClipId == clip.Nr) {
                length = fadeRef.FileNr - 1;
                break;
              }
            }
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);

            #region Update this section length
            pos_end = stream.BaseStream.Position;
            stream.BaseStream.Position = writepos;
            // The 0x1008 length covers the settings section and the 4-byte index written just
            // before it.
            length = Convert.ToInt32(pos_end - writepos - 0x4);
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            stream.BaseStream.Position = pos_end;
            #endregion

            #region Set fade-out data
            // Fade-out data starts with type byte 2 and a second byte 2. Both 8-byte offsets are
            // 0, because no window relative to a neighbouring clip is used here.
            b = 0x2;
            stream.Write(b);	//fade type name
            b = 0x02;
            stream.Write(b);

            samples = 0;
            if (converse) samples = IPAddress.HostToNetworkOrder(samples);
            stream.Write(samples);
            samples = 0;
            if (converse) samples = IPAddress.HostToNetworkOrder(samples);
            stream.Write(samples);

            // The alpha is written first. The flag rule below matches the crossfade pass: -1 for
            // alpha 0 with Id 21 to 27 or for nonzero alpha with Id 41 to 47.
            b = Convert.ToByte(clip.FadeOut.Alpha);
            stream.Write(b);

            if (clip.FadeOut.Alpha == 0) {
              if (clip.FadeOut.Id >= 21 && clip.FadeOut.Id <= 27)
                val = -1;
              else
                val = 0;
            } else {
              b = Convert.ToByte(clip.FadeOut.Alpha);
              if (clip.FadeOut.Id >= 41 && clip.FadeOut.Id <= 47)
                val = -1;
              else
                val = 0;
            }
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            stream.Write(val);
            stream.Write(val);

            // Power is negated for Ids 11 to 17 and 21 to 27 and written unchanged for all other
            // Ids.
            if (clip.FadeOut.Id >= 11 && clip.FadeOut.Id <= 17)
              val = Convert.ToInt16((clip.FadeOut.Power * -1));
            else if (clip.FadeOut.Id >= 21 && clip.FadeOut.Id <= 27)
              val = Convert.ToInt16((clip.FadeOut.Power * -1));
            else
              val = Convert.ToInt16(clip.FadeOut.Power);

            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);

            // Two more zero offsets follow, then the same alpha and power a second time. The
            // second half repeats the fade's own values instead of describing another clip.
            samples = 0;
            if (converse) samples = IPAddress.HostToNetworkOrder(samples);
            stream.Write(samples);
            stream.Write(samples);

            b = Convert.ToByte(clip.FadeOut.Alpha);
            stream.Write(b);

            if (clip.FadeOut.Id >= 11 && clip.FadeOut.Id <= 17)
              val = Convert.ToInt16((clip.FadeOut.Power * -1));
            else if (clip.FadeOut.Id >= 21 && clip.FadeOut.Id <= 27)
              val = Convert.ToInt16((clip.FadeOut.Power * -1));
            else
              val = Convert.ToInt16(clip.FadeOut.Power);
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);

            // Trailing bytes 1, 1, 0, followed by the same index, -1, 0 and 1 layout as in the
            // crossfade record.
            b = 0x1;
            stream.Write(b);
            stream.Write(b);

            b = 0;
            stream.Write(b);

            // Continues the record count from the previous passes, so indices stay sequential
            // across the whole fade block.
            toc_pos++;
            length = toc_pos;
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            length = -1;
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            length = 0;
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            b = 1;
            stream.Write(b);


            #region Update track header section length
            // The outer record length covers everything from trackpos to the current end.
            pos_end = stream.BaseStream.Position;
            stream.BaseStream.Position = trackpos;
            length = Convert.ToInt32(pos_end - trackpos - 0x4);
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            stream.BaseStream.Position = pos_end;
            #endregion

            #endregion
          } //if fade out
        } //for
        #endregion

        #region Fade Section (to be written over)
        // Third pass: fade-ins without overlap, that is, the fade-ins the first pass skipped.
        for (i = 0; i < ClipCount; i++) {
          clip = ClipList[i];
          prev_clip = null;
          next_clip = null;
          if (i > 0)
            prev_clip = ClipList[i - 1];
          if (i < ClipCount - 1)
            next_clip = ClipList[i + 1];
          if (clip.FadeIn != default(Fade) && clip.FadeIn.Samples > 0 && clip.OverlapInMillis <= 0) {
            fade = new FadeFile();
            // Kind 3 marks a standalone fade-in record.
            fade.FadeKind = 3;
            fade.ClipId = i;
            fadeRecords.Add(fade);
            #region General track header data
            stream.Write(section);
            val = 0x5;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            trackpos = stream.BaseStream.Position; //store this to write the position of the track header
            length = 0x71; //first section length (113)
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            val = 0x100a;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            #endregion

            #region Fade section
            stream.Write(section);
            val = 0x1;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            writepos = stream.BaseStream.Position; //store this to write the position of the fade section
            length = 0x2a; //second section length (42)
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            val = 0x1008;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            #endregion

            #region General fade settings
            stream.Write(section);
            val = 0x5; //new section
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            settingspos = stream.BaseStream.Position; //store this to write the position of the fade settings
            // This placeholder is overwritten by the patch after the filler.
            length = 0x1d; //new section length (29)
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            val = 0x1007;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            length = 0; //unknown, always 0 as far as I know
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            b = 1;	//unknown, always 1 as far as I know
            stream.Write(b);
            #endregion

            #region Set Start & End
            // The start value is 0 here as well, so no start bytes are written.
            startFlag = 0;
            pos_orig = 0;
            if (pos_orig >= 16777216) {
              start3 = (byte)Math.Floor((double)pos_orig / 16777216);
              pos_orig -= 16777216 * start3;
            } else {
              start3 = 0;
            }
            if (pos_orig >= 65536) {
              start2 = (byte)Math.Floor((double)pos_orig / 65536);
              pos_orig -= 65536 * start2;
            } else {
              start2 = 0;
            }
            if (pos_orig >= 256) {
              start1 = (byte)Math.Floor((double)pos_orig / 256);
              pos_orig -= 256 * start1;
            } else {
              start1 = 0;
            }
            start0 = Convert.ToByte(pos_orig);
            if (start3 > 0)
              startFlag = 0x40;
            else if (start2 > 0)
              startFlag = 0x30;
            else if (start1 > 0)
              startFlag = 0x20;
            else if (start0 > 0)
              startFlag = 0x10;

            // With the end value 0, the low nibble of endFlag stays 0, so no end bytes are written
            // and only the length bytes follow the flags.
            pos_orig = 0;
            endFlag = 0;
            if (pos_orig >= 16777216) {
              end3 = (byte)Math.Floor((double)pos_orig / 16777216);
              pos_orig -= 16777216 * end3;
            } else {
              end3 = 0;
            }
            if (pos_orig >= 65536) {
              end2 = (byte)Math.Floor((double)pos_orig / 65536);
              pos_orig -= 65536 * end2;
            } else {
              end2 = 0;
            }
            if (pos_orig >= 256) {
              end1 = (byte)Math.Floor((double)pos_orig / 256);
              pos_orig -= 256 * end1;
            } else {
              end1 = 0;
            }
            end0 = Convert.ToByte(pos_orig);
            if (end3 > 0)
              endFlag = 4;
            else if (end2 > 0)
              endFlag = 3;
            else if (end1 > 0)
              endFlag = 2;
            else if (end0 > 0)
              endFlag = 1;

            // The length is FadeIn.Samples. For example, 4800 = 18 * 256 + 192 gives endFlag 0x20
            // and the bytes 192, 18.
            pos_orig = Convert.ToInt64(clip.FadeIn.Samples);
            if (pos_orig >= 16777216) {
              len3 = (byte)Math.Floor((double)pos_orig / 16777216);
              pos_orig -= 16777216 * len3;
            } else {
              len3 = 0;
            }
            if (pos_orig >= 65536) {
              len2 = (byte)Math.Floor((double)pos_orig / 65536);
              pos_orig -= 65536 * len2;
            } else {
              len2 = 0;
            }
            if (pos_orig >= 256) {
              len1 = (byte)Math.Floor((double)pos_orig / 256);
              pos_orig -= 256 * len1;
            } else {
              len1 = 0;
            }
            len0 = Convert.ToByte(pos_orig);
            if (len3 > 0)
              endFlag += 0x40;
            else if (len2 > 0)
              endFlag += 0x30;
            else if (len1 > 0)
              endFlag += 0x20;
            else if (len0 > 0)
              endFlag += 0x10;

            b = 8; //unknown, appears every time
            stream.Write(b);
            b = 0;
            stream.Write(b);
            stream.Write(endFlag);
            stream.Write(startFlag);

            if (startFlag >= 16 && startFlag < 32) {
              stream.Write(start0);
            } else if (startFlag >= 32 && startFlag < 48) {
              stream.Write(start0);
              stream.Write(start1);
            } else if (startFlag >= 48 && startFlag < 64) {
              stream.Write(start0);
              stream.Write(start1);
              stream.Write(start2);
            } else if (startFlag >= 64) {
              stream.Write(start0);
              stream.Write(start1);
              stream.Write(start2);
              stream.Write(start3);
            }

            if (endFlag == 17 || endFlag == 33 || endFlag == 49 || endFlag == 65) {
              stream.Write(end0);
            } else if (endFlag == 18 || endFlag == 34 || endFlag == 50 || endFlag == 66) {
              stream.Write(end0);
              stream.Write(end1);
            } else if (endFlag == 19 || endFlag == 35 || endFlag == 51 || endFlag == 67) {
              stream.Write(end0);
              stream.Write(end1);
              stream.Write(end2);
            } else if (endFlag == 20 || endFlag == 36 || endFlag == 52 || endFlag == 68) {
              stream.Write(end0);
              stream.Write(end1);
              stream.Write(end2);
              stream.Write(end3);
            }

            if (endFlag >= 16 && endFlag < 32) {
              stream.Write(len0);
            } else if (endFlag >= 32 && endFlag < 48) {
              stream.Write(len0);
              stream.Write(len1);
            } else if (endFlag >= 48 && endFlag < 64) {
              stream.Write(len0);
              stream.Write(len1);
              stream.Write(len2);
            } else if (endFlag >= 64) {
              stream.Write(len0);
              stream.Write(len1);
              stream.Write(len2);
              stream.Write(len3);
            }
            #endregion

            #region Empty data
            // 255 is the same 0xff filler used in the other passes.
            b = 255;
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);
            stream.Write(b);

            val = -2;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            val = -1;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            val = 0;
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            b = 0;
            stream.Write(b);
            #endregion
            #region Update fade settings length
            pos_end = stream.BaseStream.Position;
            stream.BaseStream.Position = settingspos;
            length = Convert.ToInt32(pos_end - settingspos - 0x4);
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            stream.BaseStream.Position = pos_end;
            #endregion

            // The lookup uses kind 3 for this clip, and -1 is written when there is no match.
            length = -1;
            foreach (FadeFile fadeObj in fadeFileEntries) {
              fadeRef = fadeObj;
              if (fadeRef.FadeKind == 3 && fadeRef.ClipId == clip.Nr) {
                length = fadeRef.FileNr - 1;
                break;
              }
            }
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);

            #region Update this section length
            pos_end = stream.BaseStream.Position;
            stream.BaseStream.Position = writepos;
            // The 0x1008 length covers the settings section and the index.
            length = Convert.ToInt32(pos_end - writepos - 0x4);
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            stream.BaseStream.Position = pos_end;
            #endregion

            #region Set fade-in data
            // Type byte 3 matches the crossfade record, but here a second byte 2 follows and both
            // offsets are 0.
            b = 0x3;
            stream.Write(b);	//fade type name
            b = 0x02;
            stream.Write(b);

            samples = 0;
            if (converse) samples = IPAddress.HostToNetworkOrder(samples);
            stream.Write(samples);
            stream.Write(samples);

            b = Convert.ToByte(clip.FadeIn.Alpha);
            stream.Write(b);
            // With alpha 0 the flag is -1 for any Id from 11 to 27. With nonzero alpha it is -1
            // for Ids 41 to 47. Otherwise it is 0.
            if (clip.FadeIn.Alpha == 0) {
              if (clip.FadeIn.Id >= 11 && clip.FadeIn.Id <= 27)
                val = -1;
              else
                val = 0;
            } else {
              if (clip.FadeIn.Id >= 41 && clip.FadeIn.Id <= 47)
                val = -1;
              else
                val = 0;
            }
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);
            stream.Write(val);
            stream.Write(val);

            // Fade-in power is written without negation, twice in this record.
            val = Convert.ToInt16(clip.FadeIn.Power);
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);

            samples = 0;
            if (converse) samples = IPAddress.HostToNetworkOrder(samples);
            stream.Write(samples);
            stream.Write(samples);

            b = Convert.ToByte(clip.FadeIn.Alpha);
            stream.Write(b);

            val = Convert.ToInt16(clip.FadeIn.Power);
            if (converse) val = IPAddress.HostToNetworkOrder(val);
            stream.Write(val);

            // Trailing bytes 1, 0, 1 precede the record index.
            b = 0x1;
            stream.Write(b);
            b = 0;
            stream.Write(b);
            b = 0x1;
            stream.Write(b);

            // The index continues after the last fade-out record.
            toc_pos++;
            length = toc_pos;
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            length = -1;
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            length = 0;
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            b = 1;
            stream.Write(b);


            #region Update track header section length
            // The outer record length is patched as the final step of the record.
            pos_end = stream.BaseStream.Position;
            stream.BaseStream.Position = trackpos;
            length = Convert.ToInt32(pos_end - trackpos - 0x4);
            if (converse) length = IPAddress.HostToNetworkOrder(length);
            stream.Write(length);
            stream.BaseStream.Position = pos_end;
            #endregion

            #endregion
          } //if fade in
        } //for
        #endregion

        #region Update total length of blocks
        // The block header is finished only after all three passes, because both its fields depend
        // on everything written above.
        pos_end = stream.BaseStream.Position;
        stream.BaseStream.Position = original;
        // The count is taken from fadeRecords, so it includes any entries the list held before this
        // call.
        length = fadeRecords.Count;
        if (converse) length = IPAddress.HostToNetworkOrder(length);
        stream.Write(length);
        // The total length runs from just after its own 4-byte field to the current end, so it
        // covers the block type, the count and every record. The position is then restored so the
        // caller continues after the block.
        stream.BaseStream.Position = pos;
        length = Convert.ToInt32(pos_end - pos - 0x4);
        if (converse) length = IPAddress.HostToNetworkOrder(length);
        stream.Write(length); //update total length indicator
        stream.BaseStream.Position = pos_end;
        #endregion
      } catch (Exception Exc) {
        // Any exception is logged in two messages and not rethrown, so the caller returns
        // normally. The stream stays at the point of failure with later lengths unpatched, and the
        // entries already added to fadeRecords and blocks remain.
        Fire_WriteLog(this, "ProT v5 - Error writing clip section", true);
        Fire_WriteLog(this, Exc.Message, true);
      }
    } //WriteFadeSection
  } //ProToolsv5
} //BraviBex.Formats
