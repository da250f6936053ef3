/*
 * Decodes an XOR-encoded session into memory and parses three of its blocks into the project
 * model: folder and file entries into fileEntries, regions into Regions, and tracks into
 * videoTracks, with one clip per track. Each reader seeks to a BaseOfData offset supplied by the
 * caller. When Reverse is set, each reader swaps big-endian integers with
 * IPAddress.NetworkToHostOrder. ReadTracks pairs track i with Regions[i] and takes every source
 * header from fileEntries[0], so the file and region readers must run before it, and FormatID must
 * already be set. Failures are logged through Fire_WriteLog and swallowed, which keeps whatever
 * was added before the error. Small helpers convert between percentages and factors and map fade
 * parameters to internal ids for each format.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using BraviBex.Model;

namespace BraviBex.Formats
{
    /*
     * Class to read data from a Pro Tools binary file (v5.3 or later).
     */
    public partial class ProToolsv5 : Project
    {
        /*
         * Get a list of the audio regions to use.
         */
        [MethodImplAttribute(MethodImplOptions.NoInlining)] private void ReadRegions2(BinaryReader file, long BaseOfData, bool Reverse)
        {
            // Header and Numitems work as countdowns. Header holds the bytes left in the current
            // region block, counted from just after the Header field. Numitems holds the bytes
            // left in the inner block, counted from just after the Numitems field. Every byte
            // consumed lowers both, so the tail of each block can be skipped at the end.
            int BlockLen = 0;
            int Header = 0;
            int HeaderLen = 0;
            int Size = 0;
            int Numitems = 0;
            int NameLength = 0;
            byte VarType = 0;
            byte VarType1 = 0;
            byte VarType2 = 0;
            byte VarType3 = 0;
            byte NextByte = 0;
            byte gVarType1 = 0;
            double Tmp = 0;

            try
            {
                // The block header is a type byte, a 16-bit field, a 32-bit field and a 16-bit
                // field, followed by the region count. Only the count is byte-swapped; the other
                // fields are read just to move past them.
                file.BaseStream.Position = BaseOfData;
                VarType = file.ReadByte();
                BlockLen = file.ReadInt16();
                Header = file.ReadInt32();
                HeaderLen = file.ReadInt16();
                Size = file.ReadInt32();
                if (Reverse) Size = IPAddress.NetworkToHostOrder(Size);
                Fire_WriteLog(this, "Number of regions is " + Size, false);

                for (int OuterLoop = 0; OuterLoop < Size; OuterLoop++)
                {
                    AudioFile2 RawRegion = new AudioFile2();
                    RawRegion.Index = SourceRegions.Count + 1;
                    VarType = file.ReadByte();
                    BlockLen = file.ReadInt16();
                    Header = file.ReadInt32();
                    if (Reverse) Header = IPAddress.NetworkToHostOrder(Header);
                    HeaderLen = file.ReadInt16();
                    VarType1 = file.ReadByte();
                    BlockLen = file.ReadInt16();
                    Numitems = file.ReadInt32();
                    if (Reverse) Numitems = IPAddress.NetworkToHostOrder(Numitems);

                    // The 9 covers the bytes read since the Header field: the 16-bit HeaderLen,
                    // then a byte, a 16-bit field and the 32-bit Numitems, that is 2 + 1 + 2 + 4.
                    Header -= 9;
                    BlockLen = file.ReadInt16();
                    NameLength = file.ReadInt32();
                    if (Reverse) NameLength = IPAddress.NetworkToHostOrder(NameLength);
                    // The NameLength bytes are decoded as UTF-8. A zero length gives an empty
                    // name. A negative length makes ReadBytes throw, which ends the whole pass in
                    // the catch below.
                    byte[] rgName = file.ReadBytes(NameLength);
                    String RegionName = System.Text.Encoding.UTF8.GetString(rgName);
                    RawRegion.Name = RegionName;
                    Fire_WriteLog(this, "Region Loop " + (OuterLoop + 1) + ": Region name is '" + RegionName, false);
                    // One byte after the name is skipped, then four descriptor bytes follow. Under
                    // Reverse they are assigned in the opposite order, so VarType gets the last of
                    // the four and VarType3 the first.
                    VarType = file.ReadByte();

                    if (Reverse)
                    {
                        VarType3 = file.ReadByte();
                        VarType2 = file.ReadByte();
                        VarType1 = file.ReadByte();
                        VarType = file.ReadByte();
                    }
                    else
                    {
                        VarType = file.ReadByte();
                        VarType1 = file.ReadByte();
                        VarType2 = file.ReadByte();
                        VarType3 = file.ReadByte();
                    }

                    // The 11 covers what followed Numitems: a 16-bit field, the 32-bit NameLength,
                    // the name, the skipped byte and the four descriptors (2 + 4 + 1 + 4). Both
                    // counters now count from the end of the descriptors. Example: a 5-byte name
                    // takes 16 off each.
                    Header = Header - NameLength - 11;
                    Numitems = Numitems - NameLength - 11;
                    // Only the descriptor values 0x00, 0x10, 0x20, 0x30 and 0x40 are accepted,
                    // giving a start offset of 0 to 4 bytes. Any other value, including one with
                    // low-nibble bits set, gives 0 bytes and a start of 0.
                    if (VarType == 0)
                        VarType = 0;
                    else if (VarType == 16)
                        VarType = 1;
                    else if (VarType == 32)
                        VarType = 2;
                    else if (VarType == 48)
                        VarType = 3;
                    else if (VarType == 64)
                        VarType = 4;
                    else
                        VarType = 0;
                    // The bytes are summed little-endian whatever Reverse says. Example:
                    // descriptor 0x30 reads three bytes 0x10, 0x27, 0x00, giving 16 + 39 × 256 =
                    // 10000 samples.
                    Tmp = 0;
                    for (int InnerLoop = 0; InnerLoop < VarType; InnerLoop++)
                    {
                        NextByte = file.ReadByte();
                        Header--;
                        Numitems--;
                        if (InnerLoop == 0)
                            Tmp += NextByte;
                        else if (InnerLoop == 1)
                            Tmp += NextByte * 256;
                        else if (InnerLoop == 2)
                            Tmp += NextByte * 65536;
                        else if (InnerLoop == 3)
                            Tmp += NextByte * 16777216;
                    }
                    // SourceInSamples holds the region start offset in samples. ReadTracks uses
                    // it as the source-in point.
                    RawRegion.SourceInSamples = Tmp;

                    // VarType1 packs two byte counts. Its low nibble sizes a field read first, and
                    // its high nibble (0 to 4) sizes the region length. Example: 0x23 means 3
                    // bytes, then 2 bytes. Values above 80 match no branch, so VarType and
                    // gVarType1 keep their earlier values.
                    if (VarType1 >= 0 && VarType1 <= 15)
                    {
                        VarType = VarType1;
                        gVarType1 = 0;
                    }
                    else if (VarType1 >= 16 && VarType1 <= 31)
                    {
                        VarType = (byte)(VarType1 - 16);
                        gVarType1 = 1;
                    }
                    else if (VarType1 >= 32 && VarType1 <= 47)
                    {
                        VarType = (byte)(VarType1 - 32);
                        gVarType1 = 2;
                    }
                    else if (VarType1 >= 48 && VarType1 <= 63)
                    {
                        VarType = (byte)(VarType1 - 48);
                        gVarType1 = 3;
                    }
                    else if (VarType1 >= 64 && VarType1 <= 80)
                    {
                        VarType = (byte)(VarType1 - 64);
                        gVarType1 = 4;
                    }
                    Tmp = 0;
                    // These bytes are consumed so that the length field after them is read from
                    // the right place, and each one also lowers both counters.
                    for (int InnerLoop = 0; InnerLoop < VarType; InnerLoop++)
                    {
                        NextByte = file.ReadByte();
                        Header--;
                        Numitems--;
                        if (InnerLoop == 0)
                            Tmp += NextByte;
                        else if (InnerLoop == 1)
                            Tmp += NextByte * 256;
                        else if (InnerLoop == 2)
                            Tmp += NextByte * 65536;
                        else if (InnerLoop == 3)
                            Tmp += NextByte * 16777216;
                    }

                    Tmp = 0;
                    // The high-nibble count of bytes forms the region length, again little-endian.
                    // Example: with SourceInSamples 10000 and the bytes 0x80, 0xBB, the length is
                    // 128 + 187 × 256 = 48000, so SourceOutSamples becomes 58000.
                    for (int InnerLoop = 0; InnerLoop < gVarType1; InnerLoop++)
                    {
                        NextByte = file.ReadByte();
                        Header--;
                        Numitems--;
                        if (InnerLoop == 0)
                            Tmp += NextByte;
                        else if (InnerLoop == 1)
                            Tmp += NextByte * 256;
                        else if (InnerLoop == 2)
                            Tmp += NextByte * 65536;
                        else if (InnerLoop == 3)
                            Tmp += NextByte * 16777216;
                    }
                    // SourceOutSamples holds the region end as start plus length, in samples.
                    // The track duration is later taken as SourceOutSamples - SourceInSamples.
                    RawRegion.SourceOutSamples = RawRegion.SourceInSamples + Tmp;

                    // VarType2 is split the same way as VarType1: the low nibble sizes the field
                    // read first and the high nibble sizes the one read second.
                    if (VarType2 >= 0 && VarType2 <= 15)
                    {
                        VarType = VarType2;
                        gVarType1 = 0;
                    }
                    else if (VarType2 >= 16 && VarType2 <= 31)
                    {
                        VarType = (byte)(VarType2 - 16);
                        gVarType1 = 1;
                    }
                    else if (VarType2 >= 32 && VarType2 <= 47)
                    {
                        VarType = (byte)(VarType2 - 32);
                        gVarType1 = 2;
                    }
                    else if (VarType2 >= 48 && VarType2 <= 63)
                    {
                        VarType = (byte)(VarType2 - 48);
                        gVarType1 = 3;
                    }
                    else if (VarType2 >= 64 && VarType2 <= 80)
                    {
                        VarType = (byte)(VarType2 - 64);
                        gVarType1 = 4;
                    }
                    Tmp = 0;
                    for (int InnerLoop = 0; InnerLoop < VarType; InnerLoop++)
                    {
                        NextByte = file.ReadByte();
                        Header--;
                        Numitems--;
                        if (InnerLoop == 0)
                            Tmp += NextByte;
                        else if (InnerLoop == 1)
                            Tmp += NextByte * 256;
                        else if (InnerLoop == 2)
                            Tmp += NextByte * 65536;
                        else if (InnerLoop == 3)
                            Tmp += NextByte * 16777216;
                    }
                    RawRegion.StartSeconds = Tmp;

                    // The field sized by the high nibble of VarType2 is the value StartSeconds
                    // holds when the region is stored.
                    Tmp = 0;
                    for (int InnerLoop = 0; InnerLoop < gVarType1; InnerLoop++)
                    {
                        NextByte = file.ReadByte();
                        Header--;
                        Numitems--;
                        if (InnerLoop == 0)
                            Tmp += NextByte;
                        else if (InnerLoop == 1)
                            Tmp += NextByte * 256;
                        else if (InnerLoop == 2)
                            Tmp += NextByte * 65536;
                        else if (InnerLoop == 3)
                            Tmp += NextByte * 16777216;
                    }
                    RawRegion.StartSeconds = Tmp;

                    // Whatever remains of the inner block is skipped in one read, Header is
                    // lowered by the same amount, and Numitems is cleared. If Numitems has gone
                    // negative, ReadBytes throws and the catch ends the pass.
                    file.ReadBytes(Numitems); Header = Header - Numitems; Numitems = 0;

                    // The key comes right after the inner block, so its position depends on
                    // Numitems having been counted down correctly above.
                    int TrackKey = file.ReadInt32();
                    if (Reverse) TrackKey = IPAddress.NetworkToHostOrder(TrackKey);
                    // The 32-bit key after the variable area is stored in FileId. ReadTracks
                    // does not use it.
                    RawRegion.FileId = TrackKey;
                    // Taking the 4 key bytes off Header leaves only the unread tail of the region
                    // block, which the loop below drops one byte at a time. A Header already at or
                    // below zero skips nothing.
                    Header = Header - 4;

                    // skip remaining bytes
                    while (Header > 0)
                    {
                        file.ReadByte();
                        Header--;
                    }
                    // Regions grows only here and in file order, so ReadTracks can look regions up
                    // by track position.
                    Regions.Add(RawRegion);
                }
                Fire_WriteLog(this, "Done reading regions", false);
            }
            catch (Exception exc)
            {
                // On any exception the method logs and returns. Regions added before the failure
                // stay in Regions, and the stream is left wherever the failure happened.
                Fire_WriteLog(this, "Exception handling regions!", true);
                Fire_WriteLog(this, exc.Message, true);
            }
        }

        /*
         * Get a list of the audio sources (actually, just filenames).
         */
        [MethodImplAttribute(MethodImplOptions.NoInlining)] private void ReadFileEntries(BinaryReader file, long BaseOfData, bool Reverse)
        {
            // Folder entries are gathered first so that parent chains can be resolved before the
            // file records look them up by key.
            List<FolderEntry> TempList = new List<FolderEntry>();

            try
            {
                // The first header gives Len, the number of file records read in the last loop.
                // The second header, read right after it, gives how many folder entries come
                // before those records.
                file.BaseStream.Position = BaseOfData;
                byte VarType = file.ReadByte();
                int BlockLen = file.ReadInt16();
                int Header = file.ReadInt32();
                int HeaderLen = file.ReadInt16();
                int Len = file.ReadInt32();
                if (Reverse) Len = IPAddress.NetworkToHostOrder(Len);
                Fire_WriteLog(this, "Number of files is " + Len, false);

                VarType = file.ReadByte();
                BlockLen = file.ReadInt16();
                Header = file.ReadInt32();
                HeaderLen = file.ReadInt16();
                int NumberOfEntries = file.ReadInt32();
                if (Reverse) NumberOfEntries = IPAddress.NetworkToHostOrder(NumberOfEntries);

                for (int i = 0; i < NumberOfEntries; i++)
                {
                    FolderEntry SourceTemp = new FolderEntry();
                    // Each entry is a kind byte, the parent key, a length-prefixed UTF-8 name and
                    // a trailing 32-bit key that is read only to move past it.
                    byte VarLen = file.ReadByte();
                    int LowLevelKey = file.ReadInt32();
                    if (Reverse) LowLevelKey = IPAddress.NetworkToHostOrder(LowLevelKey);
                    // ParentIndex holds the parent key, and -1 marks a root entry. Name holds the
                    // name, and FolderPath builds up the path of the folders above it.
                    SourceTemp.ParentIndex = LowLevelKey;
                    int FileLength = file.ReadInt32();
                    if (Reverse) FileLength = IPAddress.NetworkToHostOrder(FileLength);
                    byte[] fn = file.ReadBytes(FileLength);
                    String Filename = System.Text.Encoding.UTF8.GetString(fn);
                    SourceTemp.Name = Filename;
                    int HighLevelKey = file.ReadInt32();
                    // A parent key of -1 marks a root, whose path is just its own name. For other
                    // entries, a kind byte of 1 or 2 sets Kind, and any other value leaves Kind as
                    // the new entry had it.
                    if (LowLevelKey == -1)
                    {
                        SourceTemp.FolderPath = SourceTemp.Name;
                        SourceTemp.Kind = 0;
                    }
                    else
                    {
                        if (VarLen == 1)
                            SourceTemp.Kind = 1;
                        else if (VarLen == 2)
                            SourceTemp.Kind = 2;
                    }
                    TempList.Add(SourceTemp);
                }
                // Only Kind 2 entries get full paths. Each one walks its parent keys, used as
                // positions in TempList, up to a root. A key outside the list throws and aborts
                // the whole read.
                for (int i = 0; i < TempList.Count; i++)
                {
                    FolderEntry TempFile = TempList[i];
                    if (TempFile.Kind == 2)
                    {
                        int ParentKey = TempFile.ParentIndex;
                        int Depth = 0;
                        while (ParentKey != -1)
                        {
                            // A chain longer than the number of entries must revisit one, so it is
                            // treated as a cycle. The exception is caught below, and no file
                            // records are added.
                            if (++Depth > TempList.Count)
                                throw new InvalidDataException("Folder entry " + i + " has a circular parent chain");
                            // Each step puts the parent name in front. For example, a chain root,
                            // then sub, then file, ending at a FolderPath of "clip" gives
                            // "root\sub\clip" on Windows.
                            TempFile.FolderPath = TempList[ParentKey].Name + Path.DirectorySeparatorChar + TempFile.FolderPath;
                            ParentKey = TempList[ParentKey].ParentIndex;
                        }
                    }
                    TempList[i] = TempFile; //Yeah..silly right? but I ran into the issue where a structure was not properly updating in a list,
                    //so this was the fastest way to ensure the update.
                }
                // Each file record starts with a type byte, a 16-bit field and its 32-bit size Y.
                // BkMarker is the position just past the size plus Y, which is the end of the
                // record.
                for (int i = 0; i < Len; i++)
                {
                    VarType = file.ReadByte();
                    BlockLen = file.ReadInt16();
                    int Y = file.ReadInt32();
                    if (Reverse) Y = IPAddress.NetworkToHostOrder(Y);
                    long BkMarker = file.BaseStream.Position + Y;
                    BlockLen = file.ReadInt16();
                    // TempKey indexes TempList, so each file takes its name and path from the
                    // folder entry at that position. Example: a TempKey of 3 names the fourth
                    // entry read above.
                    int TempKey = file.ReadInt32();
                    if (Reverse) TempKey = IPAddress.NetworkToHostOrder(TempKey);
                    FileEntry SourceFile = new FileEntry();

                    SourceFile.FileIndex = i;
                    SourceFile.FileName = TempList[TempKey].Name;
                    SourceFile.FolderPath = TempList[TempKey].FolderPath;
                    SourceFile.FolderIndex = TempKey;
                    Fire_WriteLog(this, "Media Source " + SourceFile.FileName, false);

                    // These fields are read and dropped. The seek to BkMarker below skips whatever
                    // else the record holds, so records of any length are stepped over without
                    // parsing them.
                    VarType = file.ReadByte();
                    BlockLen = file.ReadInt16();
                    Y = file.ReadInt32();
                    BlockLen = file.ReadInt16();

                    fileEntries.Add(SourceFile);
                    file.BaseStream.Position = BkMarker;

                }
                Fire_WriteLog(this, "Done reading sources", false);
            }
            catch (Exception exc)
            {
                // On failure, file records added before the error stay in fileEntries. A failure
                // in the folder pass means none are added.
                Fire_WriteLog(this, "Exception handling sources!", true);
                Fire_WriteLog(this, exc.Message, true);
            }

        }

        /*
         * Get the list of tracks to use.
         */
        [MethodImplAttribute(MethodImplOptions.NoInlining)] private void ReadTracks(BinaryReader file, long BaseOfData, bool Reverse)
        {
            // Header, BlockLen and Numitems are counted down only in the variable-length part used
            // for older formats. Header then decides how many bytes are skipped at the end of each
            // track.
            int BlockLen = 0;
            int Header = 0;
            int HeaderLen = 0;
            int Size = 0;
            int Numitems = 0;
            int NameLength = 0;
            int RemoveBytes = 0;
            long BkMarker = 0;
            byte VarType = 0;
            byte VarType1 = 0;
            byte VarType2 = 0;
            byte VarType3 = 0;
            byte NextByte = 0;
            double Tmp = 0;
            int Byte1 = 0;
            int Byte2 = 0;
            int Byte3 = 0;

            try
            {
                // Only the track count Size is byte-swapped in this header.
                file.BaseStream.Position = BaseOfData;
                VarType = file.ReadByte();
                BlockLen = file.ReadInt16();
                Header = file.ReadInt32();
                HeaderLen = file.ReadInt16();
                Size = file.ReadInt32();
                if (Reverse) Size = IPAddress.NetworkToHostOrder(Size);
                Fire_WriteLog(this, "Number of tracks is " + Size, false);

                for (int OuterLoop = 0; OuterLoop < Size; OuterLoop++)
                {
                    // Each track gets exactly one clip. Nr, NrOld and NrOrig all start as one more
                    // than the current TrackOrder count.
                    Track TmpTrack = new Track();
                    Clip TmpClip = new Clip();
                    TmpTrack.Nr = TrackOrder.Count + 1;
                    TmpTrack.NrOld = TmpTrack.Nr;
                    TmpTrack.NrOrig = TmpTrack.Nr;
                    TmpTrack.TrackType = 1;

                    // Header is swapped under Reverse. NameLength sizes the UTF-8 track name,
                    // which also becomes the clip name.
                    VarType = file.ReadByte();
                    BlockLen = file.ReadInt16();
                    Header = file.ReadInt32();
                    if (Reverse) Header = IPAddress.NetworkToHostOrder(Header);
                    HeaderLen = file.ReadInt16();
                    NameLength = file.ReadInt32();
                    if (Reverse) NameLength = IPAddress.NetworkToHostOrder(NameLength);
                    byte[] rgName = file.ReadBytes(NameLength);
                    String TrackName;
                    if (Reverse)
                        TrackName = System.Text.Encoding.UTF8.GetString(rgName);
                    else
                        TrackName = System.Text.Encoding.UTF8.GetString(rgName);
                    TmpTrack.Name = TrackName;
                    Fire_WriteLog(this, "Track Loop " + (OuterLoop + 1) + ": Track name is '" + TrackName, false);
                    TmpClip.Name = TrackName;

                    // The next 22 bytes of fixed fields after the name are skipped: 4 + 1 + 2 + 4
                    // + 2 + 1 + 2 + 4 + 2.
                    file.ReadInt32();
                    file.ReadByte();
                    file.ReadInt16();
                    file.ReadInt32();
                    file.ReadInt16();
                    file.ReadByte();
                    file.ReadInt16();
                    file.ReadInt32();
                    file.ReadInt16();

                    BkMarker = file.BaseStream.Position; // remember the track offset

                    file.ReadByte();
                    // Any nonzero lock byte marks the clip as locked. Id is swapped under Reverse.
                    int Locked = file.ReadByte();
                    TmpClip.Locked = (Locked != 0);
                    int Id = file.ReadInt32();
                    if (Reverse) Id = IPAddress.NetworkToHostOrder(Id);
                    TmpClip.Id = Id;
                    file.ReadByte();


                    // TmpSamples stays 0 unless one of the newer formats below supplies the
                    // edit-in position. It feeds both EditInSamples and FileIdOld.
                    long TmpSamples = 0;

                    // need to get this part before the reading of it since Protools 6 includes an extra 4 bytes that vary between Reverse or not.
                    if ((FormatID.Equals("PTv6i")) || (FormatID.Equals("PTv7i")) ||
                        (FormatID.Equals("PTv8i")) || (FormatID.Equals("PTv9i")))
                    {
                        // Big-endian data holds an 8-byte position. Otherwise only the low 4 bytes
                        // are read as a signed int and the next 4 are skipped. Example: the bytes
                        // 80 BB 00 00 followed by four zero bytes give 48000.
                        if (Reverse)
                        {
                            TmpSamples = file.ReadInt64();
                            TmpSamples = IPAddress.NetworkToHostOrder(TmpSamples);
                            TmpClip.EditInSamples = TmpSamples;
                        }
                        else
                        {
                            TmpSamples = file.ReadInt32();
                            TmpClip.EditInSamples = TmpSamples;
                            file.ReadInt32();
                        }
                    }
                    else
                    {

                        //Get variable based on number of bytes required
                        if (Reverse)
                        {
                            // For the other formats, four descriptor bytes are read, in reversed
                            // order under Reverse as in ReadRegions2, and those 4 bytes come off
                            // each counter.
                            VarType3 = file.ReadByte();
                            VarType2 = file.ReadByte();
                            VarType1 = file.ReadByte();
                            VarType = file.ReadByte();
                        }
                        else
                        {
                            VarType = file.ReadByte();
                            VarType1 = file.ReadByte();
                            VarType2 = file.ReadByte();
                            VarType3 = file.ReadByte();
                        }
                        Header = Header - 4;
                        BlockLen = BlockLen - 4;
                        Numitems = Numitems - 4;

                        // The high nibble of VarType, from 0 to 4, gives how many bytes to
                        // consume. Descriptors above 80 consume none.
                        if (VarType >= 0 && VarType <= 15)
                        {
                            RemoveBytes = 0;
                        }
                        else if (VarType >= 16 && VarType <= 31)
                        {
                            VarType = (byte)(VarType - 16);
                            RemoveBytes = 1;
                        }
                        else if (VarType >= 32 && VarType <= 47)
                        {
                            VarType = (byte)(VarType - 32);
                            RemoveBytes = 2;
                        }
                        else if (VarType >= 48 && VarType <= 63)
                        {
                            VarType = (byte)(VarType - 48);
                            RemoveBytes = 3;
                        }
                        else if (VarType >= 64 && VarType <= 80)
                        {
                            VarType = (byte)(VarType - 64);
                            RemoveBytes = 4;
                        }
                        else
                        {
                            RemoveBytes = 0;
                        }
                        Tmp = 0;

                        // These next bytes are to handle our VARLEN handling
                        for (int TmpLoop = 0; TmpLoop < RemoveBytes; TmpLoop++)
                        {
                            NextByte = file.ReadByte();
                            Header--;
                            BlockLen--;
                            Numitems--;
                            if (TmpLoop == 0)
                                Tmp += NextByte;
                            else if (TmpLoop == 1)
                                Tmp += NextByte * 256;
                            else if (TmpLoop == 2)
                                Tmp += NextByte * 65536;
                            else if (TmpLoop == 3)
                                Tmp += NextByte * 16777216;
                        }

                        // The low and high nibbles of VarType1 give two byte counts, Byte1 then
                        // Byte2, which are consumed in turn. Example: 0x21 consumes 1 byte, then 2
                        // bytes. Values above 80 consume none.
                        if (VarType1 >= 0 && VarType1 <= 15)
                        {
                            Byte1 = 0;
                            Byte2 = 0;
                        }
                        else if (VarType1 >= 16 && VarType1 <= 31)
                        {
                            Byte1 = VarType1 - 16;
                            Byte2 = 1;
                        }
                        else if (VarType1 >= 32 && VarType1 <= 47)
                        {
                            Byte1 = VarType1 - 32;
                            Byte2 = 2;
                        }
                        else if (VarType1 >= 48 && VarType1 <= 63)
                        {
                            Byte1 = VarType1 - 48;
                            Byte2 = 3;
                        }
                        else if (VarType1 >= 64 && VarType1 <= 80)
                        {
                            Byte1 = VarType1 - 64;
                            Byte2 = 4;
                        }
                        else
                        {
                            Byte1 = 0;
                            Byte2 = 0;
                        }
                        Tmp = 0;
                        for (int TmpLoop = 0; TmpLoop < Byte1; TmpLoop++)
                        {
                            NextByte = file.ReadByte();
                            Header--;
                            BlockLen--;
                            Numitems--;
                        }
                        for (int TmpLoop = 0; TmpLoop < Byte2; TmpLoop++)
                        {
                            NextByte = file.ReadByte();
                            Header--;
                            BlockLen--;
                            Numitems--;
                        }
                        // VarType2 is taken as a plain count of 0 to 4 bytes rather than split
                        // into nibbles. Any larger value consumes nothing.
                        if (VarType2 == 0)
                        {
                            Byte3 = 0;
                        }
                        else if (VarType2 == 1)
                        {
                            Byte3 = 1;
                        }
                        else if (VarType2 == 2)
                        {
                            Byte3 = 2;
                        }
                        else if (VarType2 == 3)
                        {
                            Byte3 = 3;
                        }
                        else if (VarType2 == 4)
                        {
                            Byte3 = 4;
                        }
                        else
                        {
                            Byte3 = 0;
                        }
                        for (int TmpLoop = 0; TmpLoop < Byte3; TmpLoop++)
                        {
                            NextByte = file.ReadByte();
                            Header--;
                            BlockLen--;
                            Numitems--;
                        }
                    }

                    // Seven more bytes follow in every format and are skipped: a byte, a 16-bit
                    // field and four single bytes.
                    file.ReadByte();
                    file.ReadInt16();
                    file.ReadByte();
                    file.ReadByte();
                    file.ReadByte();
                    file.ReadByte();

                    // Tracks and regions are paired by position, so Regions needs at least Size
                    // entries. A shorter list throws and ends the pass, keeping the tracks read so
                    // far.
                    AudioFile2 LocalRegion = Regions[OuterLoop];

                    VideoFile AddSource = new VideoFile();

                    // Every track's source header is taken from the first file entry, so
                    // fileEntries must not be empty.
                    AddSource.GetHeader(fileEntries[0].FileName);
                    // Nr and FileId are the 1-based track position. FileIdOld gets the edit-in
                    // sample count; Convert.ToInt32 throws OverflowException for counts above
                    // Int32.MaxValue, which ends the pass.
                    AddSource.Nr = OuterLoop + 1;
                    AddSource.FileId = OuterLoop + 1;
                    AddSource.FileIdOld = Convert.ToInt32(TmpSamples);
                    // The format text joins two string table entries, the second formatted with
                    // the track number.
                    TmpTrack.Format = StringTable.Strings.Lookup(87278) + string.Format(StringTable.Strings.Lookup(87294), TmpTrack.Nr);
                    TmpClip.File = AddSource;
                    // Each conversion uses the clip's own FileSampleRate when it is positive and
                    // the project SampleRate otherwise. The frames marker is "G" in the first case
                    // and "D" in the second. Example: 96000 samples at 48000 give 2 × 1000 = 2000
                    // milliseconds.
                    if (TmpClip.FileSampleRate > 0)
                    {
                        TmpClip.EditInMillis = TmpClip.EditInSamples / TmpClip.FileSampleRate * 1000;
                        TmpClip.EditInTime = AudioCalculations.GetTimeMsecFromSamples(TmpClip.EditInSamples, TmpClip.FileSampleRate);
                        TmpClip.EditInFrames = "G";
                    }
                    else
                    {
                        TmpClip.EditInMillis = TmpClip.EditInSamples / SampleRate * 1000;
                        TmpClip.EditInTime = AudioCalculations.GetTimeMsecFromSamples(TmpClip.EditInSamples, SampleRate);
                        TmpClip.EditInFrames = "D";
                    }

                    // The duration is the region length from ReadRegions2. Example: a region from
                    // 10000 to 58000 gives 48000 samples, and with EditInSamples at 96000 the
                    // edit-out point becomes 144000.
                    TmpClip.DurationSamples = (long)(LocalRegion.SourceOutSamples - LocalRegion.SourceInSamples);
                    if (TmpClip.FileSampleRate > 0)
                    {
                        TmpClip.DurationMillis = TmpClip.DurationSamples / TmpClip.FileSampleRate * 1000;
                        TmpClip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(TmpClip.DurationSamples, TmpClip.FileSampleRate);
                    }
                    else
                    {
                        TmpClip.DurationMillis = TmpClip.DurationSamples / SampleRate * 1000;
                        TmpClip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(TmpClip.DurationSamples, SampleRate);
                    }

                    TmpClip.EditOutSamples = TmpClip.EditInSamples + TmpClip.DurationSamples;
                    if (TmpClip.FileSampleRate > 0)
                    {
                        TmpClip.EditOutMillis = TmpClip.EditOutSamples / TmpClip.FileSampleRate * 1000;
                        TmpClip.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(TmpClip.EditOutSamples, TmpClip.FileSampleRate);
                    }
                    else
                    {
                        TmpClip.EditOutMillis = TmpClip.EditOutSamples / SampleRate * 1000;
                        TmpClip.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(TmpClip.EditOutSamples, SampleRate);
                    }
                    TmpClip.SourceInSamples = (long)LocalRegion.SourceInSamples;
                    if (TmpClip.FileSampleRate > 0)
                    {
                        TmpClip.SourceInMillis = TmpClip.SourceInSamples / TmpClip.FileSampleRate * 1000;
                        TmpClip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(TmpClip.SourceInSamples, TmpClip.FileSampleRate);
                        TmpClip.SourceInFrames = "G";
                    }
                    else
                    {
                        TmpClip.SourceInMillis = TmpClip.SourceInSamples / SampleRate * 1000;
                        TmpClip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(TmpClip.SourceInSamples, SampleRate);
                        TmpClip.SourceInFrames = "D";
                    }
                    // Source-out uses the same choice of rate, but its frames marker is "D" in
                    // both branches. The edit-out marker is set to "G" afterwards whatever rate
                    // was used.
                    TmpClip.SourceOutSamples = (long)LocalRegion.SourceOutSamples;
                    if (TmpClip.FileSampleRate > 0)
                    {
                        TmpClip.SourceOutMillis = TmpClip.SourceOutSamples / TmpClip.FileSampleRate * 1000;
                        TmpClip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(TmpClip.SourceOutSamples, TmpClip.FileSampleRate);
                        TmpClip.SourceOutFrames = "D";
                    }
                    else
                    {
                        TmpClip.SourceOutMillis = TmpClip.SourceOutSamples / SampleRate * 1000;
                        TmpClip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(TmpClip.SourceOutSamples, SampleRate);
                        TmpClip.SourceOutFrames = "D";
                    }
                    TmpClip.EditOutFrames = "G";
                    // After the clip is added, Header bytes are skipped from the current position.
                    // In the newer-format path Header was never reduced, so it is the full value
                    // read from the track header. A negative value makes ReadBytes throw.
                    TmpTrack.AddClip(TmpClip);

                    // skip remaining unknown bytes
                    file.ReadBytes(Header);
                    Header = 0;

                    // Tracks go to videoTracks in file order. After an exception, the tracks
                    // already added stay.
                    videoTracks.Add(TmpTrack);
                }
                Fire_WriteLog(this, "Done reading tracks", false);
            }
            catch (Exception exc)
            {
                Fire_WriteLog(this, "Exception handling tracks!", true);
                Fire_WriteLog(this, exc.Message, true);
            }
        }

        /*
         * Decode the input file into a memory stream.
         */
        [MethodImplAttribute(MethodImplOptions.NoInlining)] private MemoryStream DecodeProjectFile(String file)
        {
            try
            {
                // Opens the file for shared reading, records its directory in Folder, and copies
                // its content, decoded, into a MemoryStream 256 bytes at a time.
                Fire_WriteLog(this, "Entering FixProtoolsFile", false);
                byte[] SourceBinaryFile = new byte[256];
                byte NextByte,
                    Counter = 0;
                FileInfo fileInfo = new FileInfo(file);
                Folder = fileInfo.DirectoryName;
                BinaryReader BinaryIn = new BinaryReader(fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read));
                MemoryStream ms = new MemoryStream();
                SourceBinaryFile = BinaryIn.ReadBytes(256);
                // The key step is the difference of raw bytes 25 and 24, wrapping modulo 256. A
                // source shorter than 26 bytes throws here, and the method returns null.
                NextByte = (byte)(SourceBinaryFile[25] - SourceBinaryFile[24]);
                // Undo the XOR encoding of the file, block by block.
                while (SourceBinaryFile.Length > 0)
                {
                    // Counter starts at 0 and carries across blocks, so byte n is XORed with n
                    // times the step, modulo 256. Example: a step of 3 gives the keys 0, 3, 6 and
                    // so on, and after 255 the next key wraps to 2.
                    for (int i = 0; i < SourceBinaryFile.Length; i++)
                    {
                        SourceBinaryFile[i] ^= Counter;
                        Counter = (byte)(Counter + NextByte);
                    }
                    ms.Write(SourceBinaryFile, 0, SourceBinaryFile.Length);
                    // ReadBytes returns a shorter array near the end and an empty one once the
                    // data is used up, which ends the loop. A final partial block is decoded like
                    // the rest.
                    SourceBinaryFile = BinaryIn.ReadBytes(256);
                }
                BinaryIn.Close();
                Fire_WriteLog(this, "Done with FixProtoolsFile", false);
                // Write leaves the stream positioned at its end, so a reader has to set Position
                // back to 0 first.
                return ms;
            }
            catch (Exception exc)
            {
                // Any failure returns null, so callers must check the result before parsing.
                Fire_WriteLog(this, "Exception handling fixing protools file!", true);
                Fire_WriteLog(this, exc.Message, true);
            }
            return null;
        }

        /// <summary>
        /// Converts a percentage to a multiplier as 1 − p/100. Example: 25 gives 0.75, −50 gives
        /// 1.5 and 100 gives 0.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private double PercentToFactor(long trsParam)
        {
            double value = 0;

            value = trsParam * -0.01;
            value = 1 + value;

            return value;
        }

        /// <summary>
        /// Inverse of PercentToFactor: 100 − factor × 100, rounded by Convert.ToInt32 to the
        /// nearest integer, with halves going to even. Example: 0.75 gives 25, and 0.875 gives
        /// 12.5, which rounds to 12.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private int FactorToPercent(double value)
        {
            int variant = 0;

            variant = Convert.ToInt32((value * -100.0) + 100.0);

            return variant;
        }

        /// <summary>
        /// Buckets a fade parameter into an internal id according to the format string. Unknown
        /// formats and unmatched parameters give 0.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)] protected override int MapFadeToInternalId(String aFormat, double aParameter)
        {
            int Result = 0;

            // Range buckets: more negative values give 11 up to 17, more positive ones give 21 up
            // to 27, and −401 to 400 gives 0. Since the −700 to −401 test comes first, −401 gives
            // 11. The ranges cover whole numbers only, so a fraction in a gap, such as −4000.5,
            // falls through to 0. Example: 1000 gives 23.
            if (aFormat.Equals("PTv5i")) // ProTools 5.3
            {
                if (aParameter < -9001)
                    return 17;
                else if ((aParameter >= -9001) && (aParameter <= -4001))
                    return 16;
                else if ((aParameter >= -4000) && (aParameter <= -2501))
                    return 15;
                else if ((aParameter >= -2500) && (aParameter <= -1251))
                    return 14;
                else if ((aParameter >= -1250) && (aParameter <= -901))
                    return 13;
                else if ((aParameter >= -900) && (aParameter <= -701))
                    return 12;
                else if ((aParameter >= -700) && (aParameter <= -401))
                    return 11;
                else if ((aParameter >= -401) && (aParameter <= 400))
                    return 0;
                else if ((aParameter >= 401) && (aParameter <= 700))
                    return 21;
                else if ((aParameter >= 701) && (aParameter <= 900))
                    return 22;
                else if ((aParameter >= 901) && (aParameter <= 1250))
                    return 23;
                else if ((aParameter >= 1251) && (aParameter <= 2500))
                    return 24;
                else if ((aParameter >= 2501) && (aParameter <= 4000))
                    return 25;
                else if ((aParameter >= 4001) && (aParameter <= 9000))
                    return 26;
                else if (aParameter > 9000)
                    return 27;
                else
                    return 0;
            }
            else if (aFormat.Equals("PTv6i") || // ProTools 6
                     aFormat.Equals("PTv7i")) // ProTools 7
            {
                // Same bucket edges as the first format, but negatives give 41 to 47 and positives
                // 31 to 37. Example: 1000 gives 33.
                if (aParameter < -9001)
                    return 47;
                else if ((aParameter >= -9001) && (aParameter <= -4001))
                    return 46;
                else if ((aParameter >= -4000) && (aParameter <= -2501))
                    return 45;
                else if ((aParameter >= -2500) && (aParameter <= -1251))
                    return 44;
                else if ((aParameter >= -1250) && (aParameter <= -901))
                    return 43;
                else if ((aParameter >= -900) && (aParameter <= -701))
                    return 42;
                else if ((aParameter >= -700) && (aParameter <= -401))
                    return 41;
                else if ((aParameter >= -401) && (aParameter <= 400))
                    return 0;
                else if ((aParameter >= 401) && (aParameter <= 700))
                    return 31;
                else if ((aParameter >= 701) && (aParameter <= 900))
                    return 32;
                else if ((aParameter >= 901) && (aParameter <= 1250))
                    return 33;
                else if ((aParameter >= 1251) && (aParameter <= 2500))
                    return 34;
                else if ((aParameter >= 2501) && (aParameter <= 4000))
                    return 35;
                else if ((aParameter >= 4001) && (aParameter <= 9000))
                    return 36;
                else if (aParameter > 9000)
                    return 37;
                else
                    return 0;
            }
            else if (aFormat.Equals("PTv8i")) // ProTools 8
            {
                // Only the whole steps −3 to 3 map: −1, −2 and −3 give 13, 15 and 17, and 1, 2 and
                // 3 give 23, 25 and 27. Any other value, such as 4 or 1.5, gives 0.
                if (aParameter == 0)
                    return 0;
                else if (aParameter == (-1))
                    return 13;
                else if (aParameter == (-2))
                    return 15;
                else if (aParameter == (-3))
                    return 17;
                else if (aParameter == 1)
                    return 23;
                else if (aParameter == 2)
                    return 25;
                else if (aParameter == 3)
                    return 27;
                else
                    return 0;
            }
            else if (aFormat.Equals(StringTable.Strings.Lookup(87806)))
            {
                // The format matched through string table entry 87806 uses the same discrete
                // mapping.
                if (aParameter == 0)
                    return 0;
                else if (aParameter == (-1))
                    return 13;
                else if (aParameter == (-2))
                    return 15;
                else if (aParameter == (-3))
                    return 17;
                else if (aParameter == 1)
                    return 23;
                else if (aParameter == 2)
                    return 25;
                else if (aParameter == 3)
                    return 27;
                else
                    return 0;
            }
            else if (aFormat.Equals(StringTable.Strings.Lookup(87828)))
            {
                // Same edges again with the sides swapped: negative parameters give 21 to 27 and
                // positive ones 11 to 17, so 1000 gives 13.
                if (aParameter < -9001)
                    return 27;
                else if ((aParameter >= -9001) && (aParameter <= -4001))
                    return 26;
                else if ((aParameter >= -4000) && (aParameter <= -2501))
                    return 25;
                else if ((aParameter >= -2500) && (aParameter <= -1251))
                    return 24;
                else if ((aParameter >= -1250) && (aParameter <= -901))
                    return 23;
                else if ((aParameter >= -900) && (aParameter <= -701))
                    return 22;
                else if ((aParameter >= -700) && (aParameter <= -401))
                    return 21;
                else if ((aParameter >= -401) && (aParameter <= 400))
                    return 0;
                else if ((aParameter >= 401) && (aParameter <= 700))
                    return 11;
                else if ((aParameter >= 701) && (aParameter <= 900))
                    return 12;
                else if ((aParameter >= 901) && (aParameter <= 1250))
                    return 13;
                else if ((aParameter >= 1251) && (aParameter <= 2500))
                    return 14;
                else if ((aParameter >= 2501) && (aParameter <= 4000))
                    return 15;
                else if ((aParameter >= 4001) && (aParameter <= 9000))
                    return 16;
                else if (aParameter > 9000)
                    return 17;
                else
                    return 0;
            }
            else if (aFormat.Equals("PTv9i")) // ProTools 9
            {
                // Same discrete mapping as above, tested in a different order, so the results are
                // identical.
                if (aParameter == 0)
                    return 0;
                else if (aParameter == 1)
                    return 23;
                else if (aParameter == 2)
                    return 25;
                else if (aParameter == 3)
                    return 27;
                else if (aParameter == (-1))
                    return 13;
                else if (aParameter == (-2))
                    return 15;
                else if (aParameter == (-3))
                    return 17;
                else
                    return 0;
            }
            else
                return 0;
        }
    }
}
