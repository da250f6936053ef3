/*
 * Writes a run of records in the ProToolsv5 project layout through a BinaryWriter. Each method
 * seeks to the absolute offset passed as size, appends a ChunkEntry with its level and block type
 * to the shared blocks list, increments blockCount, and then emits its bytes. Most records are
 * fixed byte runs read from string table entries, where each pair of characters is parsed as one
 * base-16 byte. WriteHeaderRecord40 and WriteHeaderRecord41 build a 13-byte header, and
 * WriteMarkerRecords builds the marker block from MarkerList, going back to fill in length and
 * count fields once the variable-size content is known. When isConvert is true, every multi-byte
 * integer passes through HostToNetworkOrder, so a little-endian host writes it big-endian; each
 * method catches its own exceptions and reports them through Fire_WriteLog instead of rethrowing.
 */
using System;
using System.IO;
using BraviBex.Model;
using System.Collections.Generic;
namespace BraviBex.Formats
{
    public partial class ProToolsv5 : BraviBex.Model.Project
    {
        #region List of Chunks

        /// <summary>
        /// Writes the fixed record for level 61, block type 0x2068. Its bytes come only from one
        /// string table entry and do not depend on project data. The offset, entry registration and
        /// byte loop here are the same in every fixed-record method below; only the level, block
        /// type and table entries change.
        /// </summary>
        void WriteRecord61(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                // Seeking to size makes the write position absolute and independent of where the
                // previous record ended. Any bytes already at that offset are overwritten.
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 61;
                at2.BlockType = 0x2068;
                at2.Name = StringTable.Strings.Lookup(118068);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                // The entry goes into blocks, and blockCount is raised, before any byte is
                // written. A failure part way through therefore still leaves the record listed
                // even though its bytes are incomplete.
                blocks.Add(at2);
                blockCount++;


                Buffer = StringTable.Strings.Lookup(118132);

                // Reads the string two characters at a time and writes each pair as one byte, so a
                // 2n-character string yields n bytes. An odd length makes Substring throw on the
                // last pair, and a non-hex pair makes ToByte throw; in both cases the bytes
                // already written stay in the stream.
                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                // After logging, the method returns normally, so the caller goes on to the next
                // record rather than stopping the whole write.
                Fire_WriteLog(this, StringTable.Strings.Lookup(118280), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }


        /// <summary>
        /// Fixed record for level 62, block type 0x2069. It uses the same seek, register and
        /// pair-parsing steps as WriteRecord61, with its own name, byte and log entries.
        /// </summary>
        void WriteRecord62(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 62;
                at2.BlockType = 0x2069;
                at2.Name = StringTable.Strings.Lookup(118382);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                Buffer = StringTable.Strings.Lookup(118444);

                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(118592), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Fixed record for level 59, block type 0x2066. It follows the same steps as the other
        /// fixed records, so changing its bytes means changing only the table entry read into
        /// Buffer.
        /// </summary>
        void WriteRecord59(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 59;
                at2.BlockType = 0x2066;
                at2.Name = StringTable.Strings.Lookup(118694);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                Buffer = StringTable.Strings.Lookup(118736);

                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(119924), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Fixed record for level 68, block type 0x2071. It uses the same seek, register and
        /// pair-parsing steps as WriteRecord61.
        /// </summary>
        void WriteRecord68(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 68;
                at2.BlockType = 0x2071;
                at2.Name = StringTable.Strings.Lookup(120008);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;


                Buffer = StringTable.Strings.Lookup(120064);

                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(120792), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Fixed record for level 69, block type 0x2072. It uses the same steps as the other fixed
        /// records, with its own table entries.
        /// </summary>
        void WriteRecord69(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 69;
                at2.BlockType = 0x2072;
                at2.Name = StringTable.Strings.Lookup(120888);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                Buffer = StringTable.Strings.Lookup(120942);

                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(121670), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Writes a 13-byte header: the 0x5A byte (1), a type short of 1 (2), a length int of 6
        /// (4), an identifier short equal to the block type (2) and a version int of 0 (4). The
        /// length 6 counts only the identifier and version that follow it, which is how the marker
        /// block and per-marker lengths below are counted too.
        /// </summary>
        void WriteHeaderRecord40(BinaryWriter f, long size, bool isConvert)
        {
            byte b1 = 0x5A;
            int b = 0;
            short b2;

            string Buffer = String.Empty;

            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 40;
                at2.BlockType = 0x202D;
                at2.Name = StringTable.Strings.Lookup(121764);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                //signa
                f.Write(b1);

                //Type
                b2 = 1;
                // With isConvert set, the short is byte-swapped before BinaryWriter writes it
                // little-endian, so on a little-endian host the value 1 goes out as 00 01 instead
                // of 01 00. The single 0x5A byte needs no swap.
                if (isConvert) b2 = System.Net.IPAddress.HostToNetworkOrder(b2);
                f.Write(b2);

                //Lenght
                b = 6;
                if (isConvert) b = System.Net.IPAddress.HostToNetworkOrder(b);
                f.Write(b);

                //identfier
                b2 = at2.BlockType;
                if (isConvert) b2 = System.Net.IPAddress.HostToNetworkOrder(b2);
                // The identifier repeats the BlockType already stored in the ChunkEntry, 0x202D
                // here, so the on-disk value and the block list entry stay the same.
                f.Write(b2);

                // Version
                b = 0;
                if (isConvert) b = System.Net.IPAddress.HostToNetworkOrder(b);
                f.Write(b);

            }
            catch (Exception e)
            {

                // An exception here can leave the header only partly written, with no entry
                // removed from blocks.
                Fire_WriteLog(this, StringTable.Strings.Lookup(121800), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Same 13-byte layout as WriteHeaderRecord40. Only the level, BlockType and log strings
        /// differ.
        /// </summary>
        void WriteHeaderRecord41(BinaryWriter f, long size, bool isConvert)
        {
            byte b1 = 0x5A;
            int b = 0;
            short b2;

            string Buffer = String.Empty;

            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                // Level 41 and block type 0x202E are the only values, apart from the table
                // entries, that differ from WriteHeaderRecord40.
                at2.Level = 41;
                at2.BlockType = 0x202E;
                at2.Name = StringTable.Strings.Lookup(121876);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                //signa
                f.Write(b1);

                //Type
                b2 = 1;
                if (isConvert) b2 = System.Net.IPAddress.HostToNetworkOrder(b2);
                f.Write(b2);

                //Lenght
                b = 6;
                if (isConvert) b = System.Net.IPAddress.HostToNetworkOrder(b);
                f.Write(b);

                //identfier
                b2 = at2.BlockType;
                if (isConvert) b2 = System.Net.IPAddress.HostToNetworkOrder(b2);
                f.Write(b2);

                // Version
                b = 0;
                if (isConvert) b = System.Net.IPAddress.HostToNetworkOrder(b);
                f.Write(b);

            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(121910), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Writes the marker block at level 42, block type 0x2030. Each marker in MarkerList, other
        /// than those of types 6, 8 and 11, becomes a variable-length record. The block length and
        /// the marker count are written first as placeholders and then overwritten once the real
        /// sizes are known, so the writer's stream must allow seeking back.
        /// </summary>
        void WriteMarkerRecords(BinaryWriter f, long size, bool isConvert)
        {
            byte newHeader = 0x5A;
            int nBytes = 0;
            short b2;

            string Buffer = String.Empty;

            int nMarkerWritten = 0;

                      
            long b3 = 0;
            byte b = 0x00;

            // These hold stream offsets of placeholder fields, patchON for the block length,
            // patchNrOfMarkers for the count and PatchLenght for the current marker's length, plus
            // posmi and posmin for the end positions to return to after patching.
            long patchON = 0;
            long patchNrOfMarkers = 0;
            long PatchLenght = 0;

            long posmi = 0;
            long posmin = 0;


            try
            {
                
                
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 42;
                at2.BlockType = 0x2030;
                at2.Name = StringTable.Strings.Lookup(121982);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                //signa
                f.Write(newHeader);

                //type
                b2 = 3;
                if (isConvert) b2 = System.Net.IPAddress.HostToNetworkOrder(b2);
                f.Write(b2);


                //lenght
                patchON = f.BaseStream.Position;
                // The 6 is only a placeholder. patchON was taken just before it, so the real
                // length of everything after this field can be written over it at the end.
                nBytes = 6;
                if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                f.Write(nBytes);

                //identfier
                b2 = at2.BlockType;
                if (isConvert) b2 = System.Net.IPAddress.HostToNetworkOrder(b2);
                f.Write(b2);

                // Number 
                nBytes = 0;
                // A zero int written before the marker count in both branches. Its bytes are part
                // of the block length computed later.
                if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                f.Write(nBytes);


                //**********************************************************************************************************
                
                // Number of Markers
                if (MarkerList.Count > 0)
                {

                    // MarkerList.Count goes out as a placeholder. It is replaced after the loop
                    // with nMarkerWritten, the number of records actually written after skips and
                    // the MaxNrOfMarkers limit.
                    patchNrOfMarkers = f.BaseStream.Position;
                    nBytes = MarkerList.Count;
                    if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                    f.Write(nBytes);


                    //sinaa,lenght,identifier,unidentifier(6)
                    for(int i=0;i<MarkerList.Count && nMarkerWritten<MaxNrOfMarkers;i++)
                    {
                        Marker m = MarkerList[i];
                        // Markers of types 6, 8 and 11 never get records of their own; their times
                        // are only used as the second position of a preceding type 5, 7 or 10
                        // marker. They also do not count toward MaxNrOfMarkers.
                        if (m.TypeWrite == 6ul || m.TypeWrite == 8ul || m.TypeWrite == 11ul) continue;

                        // The count rises only for markers actually written, so the loop stops
                        // once MaxNrOfMarkers records exist, even if MarkerList has more.
                        nMarkerWritten++;
                        // ON 0x5A
                        f.Write(newHeader);

                        //unidentifier 6
                        b2 = 6;
                        if (isConvert) b2 = System.Net.IPAddress.HostToNetworkOrder(b2);
                        f.Write(b2);

                        // Remembers where this marker's length field starts, so the 6 written next
                        // can be replaced by the real size of the record once its strings and
                        // trailing fields are out.
                        PatchLenght = f.BaseStream.Position;

                        //Lenght
                        nBytes = 6;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);


                        //identifier 8311 -> Marer
                        b2 = 8311;
                        if (isConvert) b2 = System.Net.IPAddress.HostToNetworkOrder(b2);
                        f.Write(b2);

                        //Marker number
                        b2 = (short)(i + 1);
                        // The number is the list index plus one, not the written count. For a list
                        // of type 5, type 6 and type 1 markers, two records are written and
                        // numbered 1 and 3.
                        if (isConvert) b2 = System.Net.IPAddress.HostToNetworkOrder(b2);
                        f.Write(b2);

                        //Lenght Name 259
                        nBytes = 259;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);



                        //De contat pentru stringul de aici
                        string name = SanitizeName(m.Name);
                        // The name is written as an int length followed by its characters. The
                        // length is name.Length in characters as returned by SanitizeName, and it
                        // is byte-swapped with isConvert like the other ints.
                        nBytes = name.Length;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);
                        f.Write(name.ToCharArray());

                        //POSITION mN = 8 length
                        b3 = System.Convert.ToInt64(m.TimeWrite);
                        // The first position is the marker's own TimeWrite as a 64-bit value. It
                        // is swapped as a long when isConvert is set.
                        if (isConvert) b3 = System.Net.IPAddress.HostToNetworkOrder(b3);
                        f.Write(b3);


                        //POSITION mNE = 8 length
                        b3 = System.Convert.ToInt64(m.TimeWrite);

                        // The second position starts equal to the first. Types 5, 7 and 10 replace
                        // it with the time of their partner type 6, 8 or 11 marker; every other
                        // type keeps the same value for both positions.
                        switch (m.TypeWrite)
                        {
                            case 5:
                                // The search runs forward from the current index and takes the
                                // first partner found. For a type 5 marker at 1000 followed later
                                // by a type 6 marker at 3000, the second position is 3000. If no
                                // partner follows, it stays 1000.
                                for (int j = i; j < MarkerList.Count; j++)
                                {
                                    Marker m2 = MarkerList[j];
                                    if (m2.TypeWrite == 6)
                                    {
                                        b3 = System.Convert.ToInt64(m2.TimeWrite);
                                        break;
                                    }
                                }
                                break;
                            case 7:
                                for (int j = i; j < MarkerList.Count; j++)
                                {
                                    Marker m2 = MarkerList[j];
                                    if (m2.TypeWrite == 8)
                                    {
                                        b3 = System.Convert.ToInt64(m2.TimeWrite);
                                        break;
                                    }
                                }
                                break;

                            case 10:
                                for (int j = i; j < MarkerList.Count; j++)
                                {
                                    Marker m2 = MarkerList[j];
                                    if (m2.TypeWrite == 11)
                                    {
                                        b3 = System.Convert.ToInt64(m2.TimeWrite);
                                        break;
                                    }
                                }
                                break;
                        }

                        if (isConvert) b3 = System.Net.IPAddress.HostToNetworkOrder(b3);
                        f.Write(b3);

                        // FIXED BYTE ARRAY
                        string Buffer2 = StringTable.Strings.Lookup(122026);
                        // The same table entry is parsed into the same bytes for every marker,
                        // using the pair-per-byte rule of the fixed records. A bad pair throws
                        // from inside the loop and leaves this marker's length unpatched.
                        for (int ib = 0; ib < Buffer2.Length; ib = ib + 2)
                        {
                            string tmp = Buffer2.Substring(ib, 2);
                            b = System.Convert.ToByte(tmp, 16);
                            f.Write(b);

                        }

                        //COMMENTS String
                        name = SanitizeName(m.Description); 
                        // The description is written after the fixed bytes with the same
                        // length-prefixed layout as the name.
                        nBytes = name.Length;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);
                        f.Write(name.ToCharArray());


                        //END V1
                        b = 0X00;
                        // From here to the second header, every marker gets the same constant
                        // fields: four zero bytes, then zero, -1 and zero ints, and further zero
                        // and -1 ints. These are written the same way regardless of marker data.
                        f.Write(b);
                        f.Write(b);
                        f.Write(b);
                        f.Write(b);

                        // END V2 00->00->00->00
                        nBytes = 0;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);

                        // END V3 FFFF FFFF
                        nBytes = -1;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);

                        //END V4  00->00->00->00
                        nBytes = 0;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);

                        // EXTRA ZERO HANDLER

                        nBytes = 0x00;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);


                        // Bytes before FFFF LENGHT

                        nBytes = 0;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);

                        // FFFF FFFF
                        nBytes = -1;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);

                        nBytes = 0;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);

                        nBytes = 0;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);

                        // 4 bytes before -2
                        nBytes = 0;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);



                        // A short of -2 followed by an int of 1. When isConvert is set, the short
                        // is swapped as two bytes, not four.
                        b2 = -2;
                        if (isConvert) b2 = System.Net.IPAddress.HostToNetworkOrder(b2);
                        f.Write(b2);


                        nBytes = 1;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);


                        //ON AGAIN
                        f.Write(newHeader);

                        // After a second 0x5A byte comes a nested header with type 1, length 6,
                        // identifier 9478 and an int of -1. Its bytes are included in the marker's
                        // length patched just below.
                        b2 = 1;
                        if (isConvert) b2 = System.Net.IPAddress.HostToNetworkOrder(b2);
                        f.Write(b2);


                        nBytes = 6;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);

                        b2 = 9478;
                        if (isConvert) b2 = System.Net.IPAddress.HostToNetworkOrder(b2);
                        f.Write(b2);


                        nBytes = -1;
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);

                        // posmin is the end of this marker's record. The stream jumps back to
                        // PatchLenght to write the real length and then returns to posmin.
                        posmin = f.BaseStream.Position;
                        f.BaseStream.Position = PatchLenght;

                        // The length counts the bytes after the four-byte length field itself,
                        // which is why 4 is subtracted. ToInt32 throws if one record ever exceeds
                        // the int range.
                        nBytes = System.Convert.ToInt32(posmin - PatchLenght - 4);
                        if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                        f.Write(nBytes);


                        // Restoring the end position makes the next marker append after this one
                        // instead of overwriting what was just patched.
                        f.BaseStream.Position = posmin;

                    } //END OF FOR
                    
                    //Re-aliniere pointors =>for end
                    posmi = f.BaseStream.Position;

                    f.BaseStream.Position = patchON;

                    // The block length is likewise everything after its own field: identifier 2,
                    // zero int 4, count 4, plus all marker records.
                    nBytes = System.Convert.ToInt32(posmi - patchON - 4);
                    if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                    f.Write(nBytes);

                    f.BaseStream.Position = patchNrOfMarkers;

                    // The count field now holds the number of records actually written. With five
                    // markers of which two are of type 6, it becomes 3.
                    nBytes = nMarkerWritten;
                    if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                    f.Write(nBytes);



                    //revin
                    f.BaseStream.Position = posmi;

                }
                else
                {
                    // With an empty MarkerList, a zero count is written directly and no record
                    // follows.
                    nBytes = 0x00;
                    if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                    f.Write(nBytes);

                    posmi = f.BaseStream.Position;
                    f.BaseStream.Position = patchON;
                    // Here the length is 14 bytes written after patchON (length 4, identifier 2,
                    // zero 4, count 4) minus the 4 of the length field itself, giving 10.
                    nBytes = System.Convert.ToInt32(posmi - patchON - 4);
                    if (isConvert) nBytes = System.Net.IPAddress.HostToNetworkOrder(nBytes);
                    f.Write(nBytes);
                    f.BaseStream.Position = posmi;
                }
                //*************************************************************************************************************



             

            }
            catch (Exception e)
            {

                // An exception can leave any placeholder that was not yet patched holding 6 or
                // MarkerList.Count, and the stream position wherever the failure occurred.
                Fire_WriteLog(this, StringTable.Strings.Lookup(122270), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }


        /// <summary>
        /// Fixed record for level 67, block type 0x206D. It uses the same seek, register and
        /// pair-parsing steps as WriteRecord61.
        /// </summary>
        void WriteRecord67(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 67;
                at2.BlockType = 0x206D;
                at2.Name = StringTable.Strings.Lookup(122354);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                Buffer = StringTable.Strings.Lookup(122384);

                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(122776), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }


        /// <summary>
        /// Fixed record for level 73, block type 0x2083. It uses the same steps as the other fixed
        /// records, with its own table entries.
        /// </summary>
        void WriteRecord73(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 73;
                at2.BlockType = 0x2083;
                at2.Name = StringTable.Strings.Lookup(122846);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                Buffer = StringTable.Strings.Lookup(122896);

                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(123052), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Fixed record for level 74, block type 0x208F. It uses the same seek, register and
        /// pair-parsing steps as WriteRecord61.
        /// </summary>
        void WriteRecord74(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 74;
                at2.BlockType = 0x208F;
                at2.Name = StringTable.Strings.Lookup(123142);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                Buffer = StringTable.Strings.Lookup(123194);

                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(123298), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Fixed record for level 76, block type 0x209E. It uses the same steps as the other fixed
        /// records, with its own table entries.
        /// </summary>
        void WriteRecord76(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 76;
                at2.BlockType = 0x209E;
                at2.Name = StringTable.Strings.Lookup(123390);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                Buffer = StringTable.Strings.Lookup(123442);

                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(123486), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Fixed record for level 80, block type 0x2302. It uses the same seek, register and
        /// pair-parsing steps as WriteRecord61.
        /// </summary>
        void WriteRecord80(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 80;
                at2.BlockType = 0x2302;
                at2.Name = StringTable.Strings.Lookup(123578);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                Buffer = StringTable.Strings.Lookup(123638);

                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(123694), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Fixed record for level 82, block type 0x230A. It uses the same steps as the other fixed
        /// records, with its own table entries.
        /// </summary>
        void WriteRecord82(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 82;
                at2.BlockType = 0x230A;
                at2.Name = StringTable.Strings.Lookup(123794);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                Buffer = StringTable.Strings.Lookup(123846);

                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(128466), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Fixed record for level 81, block type 0x2305. It uses the same seek, register and
        /// pair-parsing steps as WriteRecord61.
        /// </summary>
        void WriteRecord81(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 81;
                at2.BlockType = 0x2305;
                at2.Name = StringTable.Strings.Lookup(128558);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                Buffer = StringTable.Strings.Lookup(128590);

                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(128646), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }

        /// <summary>
        /// Fixed record for level 78, block type 0x20A0. It uses the same steps as the other fixed
        /// records, so its output is only as long as its table entry's character count divided by
        /// two.
        /// </summary>
        void WriteRecord78(BinaryWriter f, long size, bool isConvert)
        {
            string Buffer = String.Empty;
            byte b = 0;
            try
            {
                f.BaseStream.Position = size;

                ChunkEntry at2 = new ChunkEntry();
                at2.Level = 78;
                at2.BlockType = 0x20A0;
                at2.Name = StringTable.Strings.Lookup(128718);
                at2.StartPosition = size;
                at2.ChildCount = 1;
                at2.Description = string.Empty;
                blocks.Add(at2);
                blockCount++;

                Buffer = StringTable.Strings.Lookup(128784);

                for (int i = 0; i < Buffer.Length; i = i + 2)
                {
                    string tmp = Buffer.Substring(i, 2);
                    b = System.Convert.ToByte(tmp, 16);
                    f.Write(b);
                }
            }
            catch (Exception e)
            {

                Fire_WriteLog(this, StringTable.Strings.Lookup(129076), true);
                Fire_WriteLog(this, e.Message, true);
            }

        }
        #endregion




    }
}
