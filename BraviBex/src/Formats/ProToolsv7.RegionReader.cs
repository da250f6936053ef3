/*
 * Parses fixed-layout blocks of a binary session stream into the project model: fade records,
 * envelope entries, audio file records with resolved folder paths, bit and sample rate, a format
 * identifier, and frame rate with session start. Each reader seeks to the offset it is given and
 * skips the same 9-byte block header (byte, Int16, Int32, Int16). It then reads fields in file
 * order, passing integers through IPAddress.NetworkToHostOrder when BigEndian is set.
 * Variable-length records are walked with running byte counts that drop by every byte consumed, so
 * that a final skip lands on the next record. Results go into clipFades, envelopes, audioFiles and
 * project properties, and any exception is logged through Fire_WriteLog and swallowed, keeping
 * whatever was added before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using BraviBex.Model;

namespace BraviBex.Formats
{
    public partial class ProToolsv7 : Project
    {
        #region "Read Functions"
        /// <summary>
        /// Reads a counted list of variable-length records at offseta and appends one ClipFadeInfo
        /// per record to clipFades. Each record carries three lengths, dlen, lostart and loend,
        /// each measured from just after itself. Every byte read afterwards is subtracted from all
        /// that are still live. As a result, ReadBytes(loend) lands on the file reference,
        /// ReadBytes(lostart) lands on the fade type byte, and the last ReadBytes(dlen) lands on
        /// the next record.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadRegions2(BinaryReader bt, long offseta, bool BigEndian)
        {
            int dlen = 0;
            int lostart = 0;
            int loend = 0;
            byte lo1 = 0;
            byte hi1 = 0, hi2 = 0, hi3 = 0, hi4 = 0;
            byte offsetlen = 0;
            double offsetvalue = 0;
            try
            {
                // The position is set explicitly, so where earlier reads left the stream does not
                // matter.
                bt.BaseStream.Position = offseta;
                bt.ReadByte();
                bt.ReadInt16();
                bt.ReadInt32();
                bt.ReadInt16();
                
                // Number of records that follow; zero or a negative count skips the loop and adds
                // nothing.
                int cnt = bt.ReadInt32();
                if (BigEndian == true)
                    cnt = IPAddress.NetworkToHostOrder(cnt);
                for (int k = 0; k < cnt; k++)
                {
                    ClipFadeInfo obj = new ClipFadeInfo();
                    bt.ReadByte();
                    bt.ReadInt16();
                    // dlen is the record's remaining byte count; the decrements below keep it
                    // equal to what is still unread.
                    dlen = bt.ReadInt32();
                    
                    if (BigEndian == true)
                        dlen = IPAddress.NetworkToHostOrder(dlen);
                    bt.ReadInt16();
                    // Subtracts the Int16 just read so dlen stays in step with the stream.
                    dlen -= 2;
                    bt.ReadByte();
                    bt.ReadInt16();
                    // lostart counts from its own end to the fade type byte, so it is reduced by
                    // the same consumed bytes as dlen from here on.
                    lostart = bt.ReadInt32();
                    if (BigEndian == true)
                        lostart = IPAddress.NetworkToHostOrder(lostart);
                    bt.ReadInt16();
                    // The 9 bytes are the byte, Int16, lostart Int32 and Int16 read since the last
                    // adjustment; lostart only loses the trailing Int16 because it counts from its
                    // own end.
                    dlen -= 9;
                    lostart -= 2;
                    bt.ReadByte();
                    bt.ReadInt16();
                    // loend counts from its own end to the file reference Int32.
                    loend = bt.ReadInt32();
                    if (BigEndian == true)
                        loend = IPAddress.NetworkToHostOrder(loend);
                    bt.ReadInt16();
                    // Again 9 bytes (byte, Int16, loend Int32, Int16) for dlen and lostart, and
                    // only the trailing Int16 for loend.
                    dlen -= 9;
                    lostart -= 9;
                    loend -= 2;
                    bt.ReadInt32();
                    bt.ReadByte();
                    // The Int32 and byte just read make 5 bytes.
                    dlen -= 5;
                    lostart -= 5;
                    loend -= 5;
                    // hi1 to hi4 form a packed length descriptor; big-endian files store it
                    // reversed, so hi1 names the same logical byte either way.
                    if (BigEndian == true)
                    {
                        hi4 = bt.ReadByte();
                        hi3 = bt.ReadByte();
                        hi2 = bt.ReadByte();
                        hi1 = bt.ReadByte();
                    }
                    else
                    {
                        hi1 = bt.ReadByte();
                        hi2 = bt.ReadByte();
                        hi3 = bt.ReadByte();
                        hi4 = bt.ReadByte();
                    }

                    dlen -= 4;
                    lostart -= 4;
                    loend -= 4;

                    // The first descriptor byte sets how many bytes hold X: 0-15 gives 0, 16-31
                    // gives 1, 32-47 gives 2, 48-63 gives 3, 64-80 gives 4, and any higher value
                    // gives 0.
                    if (hi1 >= 0 && hi1 <= 15)
                    {
                        offsetlen = 0;
                    }
                    else if (hi1 >= 16 && hi1 <= 31)
                    {
                        offsetlen = 1;
                    }
                    else if (hi1 >= 32 && hi1 <= 47)
                    {
                        offsetlen = 2;
                    }
                    else if (hi1 >= 48 && hi1 <= 63)
                    {
                        offsetlen = 3;
                    }
                    else if (hi1 >= 64 && hi1 <= 80)
                    {
                        offsetlen = 4;
                    }
                    else
                    {
                        offsetlen = 0;
                    }
                    offsetvalue = 0;
                    // Bytes are combined least significant first; for example 0x10 then 0x02 gives
                    // 16 + 2 * 256 = 528.
                    for (int t = 0; t < offsetlen; t++)
                    {
                        byte bs = bt.ReadByte();
                        dlen -= 1;
                        lostart -= 1;
                        loend -= 1;
                        switch (t)
                        {
                            case 0:
                                offsetvalue += bs;
                                break;
                            case 1:
                                offsetvalue += bs * 256;
                                break;
                            case 2:
                                offsetvalue += bs * 65536;
                                break;
                            case 3:
                                offsetvalue += bs * 16777216;
                                break;
                        }
                    }
                    obj.X = offsetvalue;
                    // The second descriptor byte encodes two lengths. Its offset within its band
                    // of 16 is the byte count for Rotation, and its band number (1-4) is the byte
                    // count for Scale. For example, 35 (0x23) reads 3 bytes for Rotation and then
                    // 2 for Scale. Values 0-15 and values above 80 read neither.
                    if (hi2 >= 0 && hi2 <= 15)
                    {
                        offsetlen = 0;
                        lo1 = 0;
                    }
                    else if (hi2 >= 16 && hi2 <= 31)
                    {
                        offsetlen = (byte)(hi2 - 16);
                        lo1 = 1;
                    }
                    else if (hi2 >= 32 && hi2 <= 47)
                    {
                        offsetlen = (byte)(hi2 - 32);
                        lo1 = 2;
                    }
                    else if (hi2 >= 48 && hi2 <= 63)
                    {
                        offsetlen = (byte)(hi2 - 48);
                        lo1 = 3;
                    }
                    else if (hi2 >= 64 && hi2 <= 80)
                    {
                        offsetlen = (byte)(hi2 - 64);
                        lo1 = 4;
                    }
                    else
                    {
                        offsetlen = 0;
                        lo1 = 0;
                    }
                    offsetvalue = 0;
                    // Only the first four bytes feed the switch; any further bytes, possible when
                    // hi2 is 80, are read and counted but add nothing.
                    for (int t = 0; t < offsetlen; t++)
                    {
                        byte bs = bt.ReadByte();
                        dlen -= 1;
                        lostart -= 1;
                        loend -= 1;

                        switch (t)
                        {
                            case 0:
                                offsetvalue += bs;
                                break;
                            case 1:
                                offsetvalue += bs * 256;
                                break;
                            case 2:
                                offsetvalue += bs * 65536;
                                break;
                            case 3:
                                offsetvalue += bs * 16777216;
                                break;
                        }
                    }
                    obj.Rotation = offsetvalue;
                    offsetvalue = 0;
                    for (int t = 0; t < lo1; t++)
                    {
                        byte bs = bt.ReadByte();
                        dlen -= 1;
                        lostart -= 1;
                        loend -= 1;
                        switch (t)
                        {
                            case 0:
                                offsetvalue += bs;
                                break;
                            case 1:
                                offsetvalue += bs * 256;
                                break;
                            case 2:
                                offsetvalue += bs * 65536;
                                break;
                            case 3:
                                offsetvalue += bs * 16777216;
                                break;
                        }
                    }
                    obj.Scale = offsetvalue;
                    // Y is X plus Scale; for example, X 528 and Scale 100 give Y 628.
                    obj.Y = obj.X + obj.Scale;

                    // The third descriptor byte uses the same bands as the first; its bytes are
                    // read only to advance the stream and the counters.
                    if (hi3 >= 0 && hi3 <= 15)
                    {
                        offsetlen = 0;
                    }
                    else if (hi3 >= 16 && hi3 <= 31)
                    {
                        offsetlen = 1;
                    }
                    else if (hi3 >= 32 && hi3 <= 47)
                    {
                        offsetlen = 2;
                    }
                    else if (hi3 >= 48 && hi3 <= 63)
                    {
                        offsetlen = 3;
                    }
                    else if (hi3 >= 64 && hi3 <= 80)
                    {
                        offsetlen = 4;
                    }
                    else
                    {
                        offsetlen = 0;
                    }
                    offsetvalue = 0;
                    for (int t = 0; t < offsetlen; t++)
                    {
                        byte bs = bt.ReadByte();
                        dlen -= 1;
                        lostart -= 1;
                        loend -= 1;
                    }
                    // Skipping what is left of loend reaches the file reference; dlen and lostart
                    // drop by the same amount, and loend is spent.
                    bt.ReadBytes(loend);
                    dlen -= loend;
                    lostart -= loend;
                    loend = 0;
                    int filerefid = bt.ReadInt32();
                    if (BigEndian == true)
                        filerefid = IPAddress.NetworkToHostOrder(filerefid);
                    obj.Number = filerefid;
                    dlen -= 4;
                    lostart -= 4;
                    // What remains of lostart ends exactly at the fade type byte.
                    bt.ReadBytes(lostart);
                    dlen -= lostart;
                    lostart = 0;
                    // FadeType decides below which channel pairs are mapped.
                    byte typ = bt.ReadByte();
                    obj.FadeType = typ;
                    bt.ReadByte();
                    // The fade type byte plus the byte after it.
                    dlen -= 2;
                    byte[] by;
                    by = new byte[8];
                    if (BigEndian == true)
                    {
                        by = bt.ReadBytes(8);
                        double d2 = BitConverter.ToDouble(HelperMethods.ReverseByteOrder(by), 0);
                        obj.Opacity = d2;
                    }
                    else
                    {
                        obj.Opacity = bt.ReadDouble();
                    }
                    dlen -= 8;
                    if (BigEndian == true)
                    {
                        by = bt.ReadBytes(8);
                        double d2 = BitConverter.ToDouble(HelperMethods.ReverseByteOrder(by), 0);
                        obj.Brightness = d2;
                    }
                    else
                    {
                        obj.Brightness = bt.ReadDouble();
                    }
                    dlen -= 8;
                    // chn2 and chn0 form the pair used for Height; chn0 comes after two skipped
                    // Int16 values.
                    byte chn2 = bt.ReadByte();
                    short chn1 = bt.ReadInt16();
                    if (BigEndian == true)
                        chn1 = IPAddress.NetworkToHostOrder(chn1);
                    dlen -= 3;
                    bt.ReadInt16();
                    bt.ReadInt16();
                    short chn0 = bt.ReadInt16();
                    if (BigEndian == true)
                        chn0 = IPAddress.NetworkToHostOrder(chn0);
                    dlen -= 6;
                    if (BigEndian == true)
                    {
                        by = bt.ReadBytes(8);
                        double d2 = BitConverter.ToDouble(HelperMethods.ReverseByteOrder(by), 0);
                        obj.Contrast = d2;
                    }
                    else
                    {
                        obj.Contrast = bt.ReadDouble();
                    }
                    dlen -= 8;
                    if (BigEndian == true)
                    {
                        by = bt.ReadBytes(8);
                        double d2 = BitConverter.ToDouble(HelperMethods.ReverseByteOrder(by), 0);
                        obj.Saturation = d2;
                    }
                    else
                    {
                        obj.Saturation = bt.ReadDouble();
                    }
                    dlen -= 8;
                    // chn4 and chn3 form the pair used for Width.
                    byte chn4 = bt.ReadByte();
                    short chn3 = bt.ReadInt16();
                    if (BigEndian == true)
                        chn3 = IPAddress.NetworkToHostOrder(chn3);
                    dlen -= 3;
                    bt.ReadByte();
                    bt.ReadByte();
                    bt.ReadByte();
                    dlen -= 3;
                    // The rest of the record length is skipped so the next iteration starts on its
                    // record header; a negative remainder makes ReadBytes throw and ends the loop
                    // through the catch.
                    bt.ReadBytes(dlen);
                    dlen = 0;
                    // Type 3 maps only Width, type 2 only Height and type 1 both; any other type
                    // leaves both unset. The key is "f" followed by the byte in decimal, so chn4 =
                    // 7 gives "f7" with chn3 as the second argument.
                    if (obj.FadeType == 3)
                    {
                        obj.Width = MapFadeToInternalId("f" + chn4.ToString(), chn3);

                    }
                    else if (obj.FadeType == 2)
                    {
                        obj.Height = MapFadeToInternalId("f" + chn2.ToString(), chn0);

                    }
                    else if (obj.FadeType == 1)
                    {
                        obj.Width = MapFadeToInternalId("f" + chn4.ToString(), chn3);
                        obj.Height = MapFadeToInternalId("f" + chn2.ToString(), chn0);
                    }
                    // The object is added only after every field is read, so a record that throws
                    // is not stored, while earlier records stay in clipFades.
                    clipFades.Add(obj);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as end of stream or a negative skip length, stops the loop;
                // the error is logged, not rethrown.
                Fire_WriteLog(this, "Error reading Audio Clips.", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads a counted list of named records into EnvelopeEntry objects appended to envelopes.
        /// Each record has a length dlen and an inner length lostart, and both are reduced by every
        /// byte read. This makes ReadBytes(lostart) land on the flags Int32 and lets the closing
        /// loop consume the rest of dlen. Descriptor bytes follow a scheme close to ReadRegions2,
        /// with differences noted below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadTracks(BinaryReader bt, long offseta, bool BigEndian)
        {
            int dlen = 0;
            int lostart = 0;
            byte lo1 = 0;
            byte hi1 = 0, hi2 = 0, hi3 = 0, hi4 = 0;
            byte offsetlen = 0;
            double offsetvalue = 0;
            try
            {
                bt.BaseStream.Position = offseta;
                bt.ReadByte();
                bt.ReadInt16();
                bt.ReadInt32();
                bt.ReadInt16();
                int cnt = bt.ReadInt32();

                if (BigEndian == true)
                    cnt = IPAddress.NetworkToHostOrder(cnt);

                for (int k = 0; k < cnt; k++)
                {
                    EnvelopeEntry objEnvelope = new EnvelopeEntry();
                    // Index is 1-based and continues from entries already in envelopes, so a
                    // second call numbers on after the first.
                    objEnvelope.Index = envelopes.Count + 1;
                    bt.ReadByte();
                    bt.ReadInt16();
                    dlen = bt.ReadInt32();
                    
                    if (BigEndian == true)
                        dlen = IPAddress.NetworkToHostOrder(dlen);
                    bt.ReadInt16();
                    bt.ReadByte();
                    bt.ReadInt16();
                    lostart = bt.ReadInt32();
                    if (BigEndian == true)
                        lostart = IPAddress.NetworkToHostOrder(lostart);
                    // 9 is the Int16, byte, Int16 and lostart Int32 read since dlen.
                    dlen -= 9;
                    bt.ReadInt16();
                    // Byte length of the name, which is decoded as UTF-8; a length of 0 gives an
                    // empty title.
                    int nchars = bt.ReadInt32();
                    if (BigEndian == true)
                        nchars = IPAddress.NetworkToHostOrder(nchars);
                    byte[] btarr = bt.ReadBytes(nchars);
                    string nm = System.Text.Encoding.UTF8.GetString(btarr);
                    objEnvelope.Title = nm;
                    bt.ReadByte();
                    if (BigEndian == true)
                    {
                        hi4 = bt.ReadByte();
                        hi3 = bt.ReadByte();
                        hi2 = bt.ReadByte();
                        hi1 = bt.ReadByte();
                    }
                    else
                    {
                        hi1 = bt.ReadByte();
                        hi2 = bt.ReadByte();
                        hi3 = bt.ReadByte();
                        hi4 = bt.ReadByte();
                    }
                    // nchars + 11 covers the Int16, the length Int32, the name bytes, one byte and
                    // the four descriptor bytes; lostart counts from its own end, so it loses the
                    // same amount.
                    dlen -= nchars + 11;
                    lostart -= nchars + 11;
                    // Only the exact values 0x00, 0x10, 0x20, 0x30 and 0x40 select a length; any
                    // other value, such as 0x12, gives zero bytes for Release.
                    switch (hi1)
                    {
                        case 0x00:
                            offsetlen = 0;
                            break;
                        case 0x10:
                            offsetlen = 1;
                            break;
                        case 0x20:
                            offsetlen = 2;
                            break;
                        case 0x30:
                            offsetlen = 3;
                            break;
                        case 0x40:
                            offsetlen = 4;
                            break;
                        default:
                            offsetlen = 0;
                            break;
                    }
                    offsetvalue = 0;
                    for (int t = 0; t < offsetlen; t++)
                    {
                        byte bs = bt.ReadByte();
                        dlen -= 1;
                        lostart -= 1;
                        switch (t)
                        {
                            case 0:
                                offsetvalue += bs;
                                break;
                            case 1:
                                offsetvalue += bs * 256;
                                break;
                            case 2:
                                offsetvalue += bs * 65536;
                                break;
                            case 3:
                                offsetvalue += bs * 16777216;
                                break;
                        }
                    }
                    objEnvelope.Release = offsetvalue;
                    // The offset within a band of 16 and the band number are both byte counts.
                    // Here the first group is only skipped, and the second, read least significant
                    // first, gives the amount added to Release. Values 0-15 skip that many bytes
                    // and read none. Example: 0x12 skips 2 bytes and reads 1, so a byte of 40 with
                    // Release 528 gives Threshold 568.
                    if (hi2 >= 0 && hi2 <= 15)
                    {
                        offsetlen = hi2;
                        lo1 = 0;
                    }
                    else if (hi2 >= 16 && hi2 <= 31)
                    {
                        offsetlen = (byte)(hi2 - 16);
                        lo1 = 1;
                    }
                    else if (hi2 >= 32 && hi2 <= 47)
                    {
                        offsetlen = (byte)(hi2 - 32);
                        lo1 = 2;
                    }
                    else if (hi2 >= 48 && hi2 <= 63)
                    {
                        offsetlen = (byte)(hi2 - 48);
                        lo1 = 3;
                    }
                    else if (hi2 >= 64 && hi2 <= 80)
                    {
                        offsetlen = (byte)(hi2 - 64);
                        lo1 = 4;
                    }
                    offsetvalue = 0;
                    for (int t = 0; t < offsetlen; t++)
                    {
                        byte bs = bt.ReadByte();
                        dlen -= 1;
                        lostart -= 1;
                    }
                    for (int t = 0; t < lo1; t++)
                    {
                        byte bs = bt.ReadByte();
                        dlen -= 1;
                        lostart -= 1;
                        switch (t)
                        {
                            case 0:
                                offsetvalue += bs;
                                break;
                            case 1:
                                offsetvalue += bs * 256;
                                break;
                            case 2:
                                offsetvalue += bs * 65536;
                                break;
                            case 3:
                                offsetvalue += bs * 16777216;
                                break;
                        }
                    }
                    objEnvelope.Threshold = objEnvelope.Release + offsetvalue;
                    // The third descriptor byte uses the same split; its bytes are consumed only
                    // to keep the stream and counters aligned.
                    if (hi3 >= 0 && hi3 <= 15)
                    {
                        offsetlen = hi3;
                        lo1 = 0;
                    }
                    else if (hi3 >= 16 && hi3 <= 31)
                    {
                        offsetlen = (byte)(hi3 - 16);
                        lo1 = 1;
                    }
                    else if (hi3 >= 32 && hi3 <= 47)
                    {
                        offsetlen = (byte)(hi3 - 32);
                        lo1 = 2;
                    }
                    else if (hi3 >= 48 && hi3 <= 63)
                    {
                        offsetlen = (byte)(hi3 - 48);
                        lo1 = 3;
                    }
                    else if (hi3 >= 64 && hi3 <= 80)
                    {
                        offsetlen = (byte)(hi3 - 64);
                        lo1 = 4;
                    }
                    offsetvalue = 0;
                    for (int t = 0; t < offsetlen; t++)
                    {
                        byte bs = bt.ReadByte();
                        dlen -= 1;
                        lostart -= 1;
                    }
                    for (int t = 0; t < lo1; t++)
                    {
                        byte bs = bt.ReadByte();
                        dlen -= 1;
                        lostart -= 1;
                        switch (t)
                        {
                            case 0:
                                offsetvalue += bs;
                                break;
                            case 1:
                                offsetvalue += bs * 256;
                                break;
                            case 2:
                                offsetvalue += bs * 65536;
                                break;
                            case 3:
                                offsetvalue += bs * 16777216;
                                break;
                        }
                    }
                    // What remains of lostart ends at the flags Int32, which becomes Count.
                    bt.ReadBytes(lostart);
                    dlen -= lostart;
                    lostart = 0;
                    int flags = bt.ReadInt32();
                    if (BigEndian == true)
                        flags = IPAddress.NetworkToHostOrder(flags);
                    objEnvelope.Count = flags;
                    dlen -= 4;
                    // Remaining record bytes are consumed one at a time; if dlen is already zero
                    // or negative, nothing is skipped.
                    while (dlen > 0)
                    {
                        bt.ReadByte();
                        dlen -= 1;
                    }
                    envelopes.Add(objEnvelope);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed; entries added before the failure stay in
                // envelopes.
                Fire_WriteLog(this, "Error reading Audio Files.", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Builds a folder tree from one list, resolves paths, then reads a second list whose
        /// records refer to tree entries by index and appends one AudioFile2 per record to
        /// audioFiles. The block opens with two headers: the first gives idCnt for the second list,
        /// and the second gives cnt for the tree. All tree entries are read before any path is
        /// resolved, so a parent index may refer to an entry that comes later in the list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadAudioFiles(BinaryReader bt, long offseta, bool BigEndian)
        {
            try
            {
                // An entry's position in this list is the index that parent ids and afref refer
                // to.
                List<FolderEntry2> folderEntries = new List<FolderEntry2>();
                bt.BaseStream.Position = offseta;
                bt.ReadByte();
                bt.ReadInt16();
                bt.ReadInt32();
                bt.ReadInt16();
                // idCnt is read before the tree but is used only after the tree is built.
                int idCnt = bt.ReadInt32();
                if (BigEndian == true)
                    idCnt = IPAddress.NetworkToHostOrder(idCnt);
                bt.ReadByte();
                bt.ReadInt16();
                bt.ReadInt32();
                bt.ReadInt16();
                int cnt = bt.ReadInt32();
                if (BigEndian == true)
                    cnt = IPAddress.NetworkToHostOrder(cnt);
                int i = 0;

                for (i = 0; i < cnt; i++)
                {
                    // Each tree entry is a type byte, a parent index Int32, a UTF-8 name with an
                    // Int32 byte length, and four more bytes.
                    FolderEntry2 obj = new FolderEntry2();
                    byte type = bt.ReadByte();
                    int parentid = bt.ReadInt32();
                    if (BigEndian == true)
                        parentid = IPAddress.NetworkToHostOrder(parentid);
                    obj.ParentIndex = parentid;
                    int nchars = bt.ReadInt32();
                    if (BigEndian == true)
                        nchars = IPAddress.NetworkToHostOrder(nchars);
                    byte[] ArName = bt.ReadBytes(nchars);
                    string ocmpName = System.Text.Encoding.UTF8.GetString(ArName);
                    obj.Name = ocmpName;
                    bt.ReadInt32();
                    // A parent of -1 marks a root: its path is its own name and its Type is 0,
                    // whatever the type byte said.
                    if (parentid == -1)
                    {
                        obj.FolderPath = obj.Name;
                        obj.Type = 0;
                    }
                    else
                    {
                        // Non-root entries copy type 1 or 2; any other type byte leaves Type
                        // unset.
                        if (type == 1)
                        {
                            obj.Type = 1;
                        }
                        else if (type == 2)
                        {
                            obj.Type = 2;
                        }
                    }
                    folderEntries.Add(obj);
                }
                //Find each region's full folder path
                for (i = 0; i < folderEntries.Count; i++)
                {
                    FolderEntry2 entry = folderEntries[i];
                    // Only type 2 entries get a path. Parents are walked up to a root, and each
                    // name is prepended with the platform separator. Example: entries 0 Root
                    // (parent -1), 1 Audio (parent 0) and 2 Kick (parent 1) give entry 2 the
                    // FolderPath Root, separator, Audio, separator, followed by what FolderPath
                    // held before.
                    if (entry.Type == 2)
                    {
                        int p = entry.ParentIndex;
                        int depth = 0;
                        while (p != -1)
                        {
                            // A walk longer than the number of entries must revisit one, so it is
                            // treated as a cycle. This exception, like a parent index outside the
                            // list, is caught below, and no audio files are read.
                            if (++depth > folderEntries.Count)
                                throw new InvalidDataException("Folder hierarchy contains a cycle.");
                            entry.FolderPath = folderEntries[p].Name + Path.DirectorySeparatorChar + entry.FolderPath;
                            p = folderEntries[p].ParentIndex;
                        }
                    }
                    folderEntries[i] = entry;   // userereferenced struct therefore reassign the modified object back to list at same index
                }
                #region "Start of List of objects to get region details"
                // Each record has a header holding dlen, then the folder entry index afref, then
                // nested length-prefixed blocks.
                for (i = 0; i < idCnt; i++)
                {
                    bt.ReadByte();
                    bt.ReadInt16();
                    int dlen = bt.ReadInt32();
                    if (BigEndian == true)
                        dlen = IPAddress.NetworkToHostOrder(dlen);
                    bt.ReadInt16();
                    int afref = bt.ReadInt32();
                    if (BigEndian == true)
                        afref = IPAddress.NetworkToHostOrder(afref);
                    // 6 covers the Int16 and the afref Int32; the 7 removed below covers the next
                    // block's byte, Int16 and length Int32.
                    dlen -= 6;
                    AudioFile2 rObj = new AudioFile2();
                    // Channel records the record's position in this list, starting at 0.
                    rObj.Channel = i;
                    // afref indexes the tree list directly; an index outside it throws and ends
                    // reading through the catch.
                    rObj.FileName = folderEntries[afref].Name;
                    rObj.FolderPath = folderEntries[afref].FolderPath;
                    rObj.Number = afref;
                    dlen = dlen - 7;
                    bt.ReadByte();
                    bt.ReadInt16();
                    // len counts the inner block after its own Int32. Its fixed part is 17 bytes
                    // (Int16, blob Int32, Type, Mode, 8 bytes holding Gain, FormatCode), and
                    // anything beyond that is skipped.
                    int len = bt.ReadInt32();
                    if (BigEndian == true)
                        len = IPAddress.NetworkToHostOrder(len);
                    bt.ReadInt16();
                    int blob = bt.ReadInt32();
                    if (BigEndian == true)
                        blob = IPAddress.NetworkToHostOrder(blob);
                    rObj.Offset = blob;
                    rObj.Type = bt.ReadByte();
                    rObj.Mode = bt.ReadByte();
                    int nchars;
                    // Gain comes from the second four of the eight bytes in big-endian files and
                    // from the first four in little-endian files; the other four are discarded.
                    if (BigEndian == true)
                    {
                        bt.ReadInt32();
                        nchars = bt.ReadInt32();
                        nchars = IPAddress.NetworkToHostOrder(nchars);
                        rObj.Gain = nchars;
                    }
                    else
                    {
                        nchars = bt.ReadInt32();
                        rObj.Gain = nchars;
                        bt.ReadUInt32();
                    }
                    // Pan is derived, not read: Gain times Mode divided by 8 as a double, times
                    // Type. For example, Gain 1000, Mode 16 and Type 2 give 1000 * 16 / 8 * 2 =
                    // 4000.
                    rObj.Pan = (rObj.Gain * rObj.Mode / 8d) * rObj.Type;
                    rObj.FormatCode = bt.ReadByte();
                    if (len > 17)
                    {
                        bt.ReadBytes(len - 17);
                    }
                    // Removes the inner block and the next block's 7-byte header from the record
                    // length.
                    dlen = dlen - len - 7;
                    bt.ReadByte();
                    bt.ReadInt16();
                    // hsl includes the Int16 read next, so hsl - 2 bytes follow it; values below 2
                    // skip nothing.
                    int hsl = bt.ReadInt32();
                    if (BigEndian == true)
                        hsl = IPAddress.NetworkToHostOrder(hsl);
                    bt.ReadInt16();
                    if (hsl >= 2)
                        bt.ReadBytes(hsl - 2);

                    dlen = dlen - hsl - 7;
                    bt.ReadByte();
                    bt.ReadInt16();
                    hsl = bt.ReadInt32();
                    if (BigEndian == true)
                        hsl = IPAddress.NetworkToHostOrder(hsl);
                    bt.ReadInt16();
                    bt.ReadBytes(hsl - 2);
                    // Only hsl is taken off here. Any positive remainder of dlen is then skipped
                    // so the next record starts at its header.
                    dlen -= hsl;
                    if (dlen > 0)
                    {
                        bt.ReadBytes(dlen);
                    }
                    audioFiles.Add(rObj);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed; records added before the failure stay in
                // audioFiles.
                Fire_WriteLog(this, "Error reading Audio Region.", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads bit rate and sample rate from one block: after the 9-byte header and one skipped
        /// byte, the next byte becomes BitRate and the following Int32 becomes the sample rate,
        /// stored in both SampleRate and SampleRateOriginal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadAudioInfo(BinaryReader bt, long offseta, bool BigEndian)
        {
            try
            {
                bt.BaseStream.Position = offseta;
                bt.ReadByte();
                bt.ReadInt16();
                bt.ReadInt32();
                bt.ReadInt16();
                bt.ReadByte();
                this.BitRate = Convert.ToInt32(bt.ReadByte());
                int sr = bt.ReadInt32();
                if (BigEndian == true)
                    sr = IPAddress.NetworkToHostOrder(sr);
                this.SampleRate = sr;
                this.SampleRateOriginal = sr;
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error reading Sample Rate.", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads length-prefixed strings and a counted list of Int32 values, setting FormatID when
        /// the second value in the list is 4. The strings are read only to advance the stream.
        /// ReadChars counts characters in the reader's encoding, not bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadFormatId(BinaryReader bt, long offseta, bool BigEndian)
        {
            int dlen = 0;
            int nchars = 0;
            try
            {
                bt.BaseStream.Position = offseta;
                bt.ReadByte();
                bt.ReadInt16();
                bt.ReadInt32();
                bt.ReadInt16();
                bt.ReadByte();
                dlen = bt.ReadInt32();
                if (BigEndian == true)
                    dlen = IPAddress.NetworkToHostOrder(dlen);
                char[] ch2 = bt.ReadChars(dlen);
                string ch6 = new string(ch2);
                nchars = bt.ReadInt32();
                if (BigEndian == true)
                    nchars = IPAddress.NetworkToHostOrder(nchars);

                // The loop counts from 1, so i == 2 is the second Int32. If nchars is 0 or less,
                // or the second value is not 4, FormatID keeps whatever it held.
                if (nchars > 0)
                {
                    for (int i = 1; i <= nchars; i++)
                    {
                        dlen = bt.ReadInt32();
                        if (BigEndian == true)
                            dlen = IPAddress.NetworkToHostOrder(dlen);
                        if (i == 2)
                        {
                            if (dlen == 4)
                            {
                                FormatID = "PRO TOOLS v7";
                            }
                        }
                    }
                }
                // Four more length-prefixed strings follow, each with one or two trailing bytes;
                // all are read and dropped.
                dlen = bt.ReadInt32();
                if (BigEndian == true)
                    dlen = IPAddress.NetworkToHostOrder(dlen);
                ch2 = bt.ReadChars(dlen);
                bt.ReadByte();

                dlen = bt.ReadInt32();
                if (BigEndian == true)
                    dlen = IPAddress.NetworkToHostOrder(dlen);
                ch2 = bt.ReadChars(dlen);
                bt.ReadByte();

                dlen = bt.ReadInt32();
                if (BigEndian == true)
                    dlen = IPAddress.NetworkToHostOrder(dlen);
                ch2 = bt.ReadChars(dlen);
                bt.ReadInt16();

                dlen = bt.ReadInt32();
                if (BigEndian == true)
                    dlen = IPAddress.NetworkToHostOrder(dlen);
                ch2 = bt.ReadChars(dlen);
                bt.ReadByte();
            }
            catch (Exception ex)
            {
                // A failure anywhere leaves FormatID as it was at that point and is logged.
                Fire_WriteLog(this, "Error reading Pasteboard Rooms.", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Maps the frame rate code in one block to FrameRateId and derives SessionStart from a
        /// frame count. Codes 1, 2, 3, 5, 7, 8 and 9 map to 1, 3, 4, 5, 6, 7 and 0. Code 4 and
        /// every code not listed, such as 6, map to -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadFrameRate(BinaryReader bt, long offseta, bool BigEndian)
        {
            try
            {
                bt.BaseStream.Position = offseta;
                bt.ReadByte();
                bt.ReadInt16();
                bt.ReadInt32();
                bt.ReadInt16();
                int fr = bt.ReadInt32();
                if (BigEndian == true)
                    fr = IPAddress.NetworkToHostOrder(fr);


                switch (fr)
                {
                    case 1:
                        {
                            this.FrameRateId = 1;
                            break;
                        }

                    case 2:
                        {
                            this.FrameRateId = 3;
                            break;
                        }

                    case 3:
                        {
                            this.FrameRateId = 4;
                            break;
                        }

                    case 4:
                        {
                            this.FrameRateId = -1;
                            break;
                        }

                    case 5:
                        {
                            this.FrameRateId = 5;
                            break;
                        }

                    case 7:
                        {
                            this.FrameRateId = 6;
                            break;
                        }

                    case 8:
                        {
                            this.FrameRateId = 7;
                            break;
                        }

                    case 9:
                        {
                            this.FrameRateId = 0;
                            break;
                        }

                    default:
                        {
                            this.FrameRateId = -1;
                            break;
                        }
                }

                // After one byte come two Int32 values; the second is the start as a frame count.
                bt.ReadByte();
                var ln = bt.ReadInt32();
                int ss = bt.ReadInt32();
                if (BigEndian == true)
                    ss = IPAddress.NetworkToHostOrder(ss);

                // A start of 0 or less, or a rate of -1, gives SessionStart 0. Otherwise
                // AudioCalculations.GetTimeMsecFromFrame receives the count as decimal text
                // together with FrameRateId, and its result is cast to long.
                if (ss > 0 && FrameRateId >= 0)
                {
                    this.SessionStart = (long)AudioCalculations.GetTimeMsecFromFrame(ss.ToString(), FrameRateId);
                }
                else
                {
                    this.SessionStart = 0;
                }

                // Two trailing Int32 values close the block and are discarded.
                bt.ReadInt32();
                bt.ReadInt32();
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error reading Frame Rate.", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads a fixed run of header fields at offseta and stores nothing, so its only effect is
        /// moving the reader past them. A stream too short for these fields produces a logged error
        /// instead of an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SkipUnusedBlock(BinaryReader bt, long offseta, bool BigEndian)
        {
            try
            {
                bt.BaseStream.Position = offseta;
                bt.ReadByte();
                bt.ReadInt16();
                bt.ReadInt32();
                bt.ReadInt16();
                bt.ReadByte();
                bt.ReadInt16();
                bt.ReadInt32();
                bt.ReadInt16();
                bt.ReadInt32();
                bt.ReadByte();
                bt.ReadByte();
                bt.ReadByte();
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error reading User Reference.", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
        #endregion
    }
}
