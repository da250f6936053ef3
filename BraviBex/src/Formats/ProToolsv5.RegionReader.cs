/*
 * Parses several fixed-layout blocks of a session file through a BinaryReader and fills this
 * project's lists and base properties from them. Each method seeks to a block position supplied by
 * its caller, so the methods do not depend on where an earlier read left the stream. The bigEndian
 * flag decides whether 16- and 32-bit integers are swapped with IPAddress.NetworkToHostOrder and
 * whether doubles are byte-reversed before conversion. The region and location readers walk nested
 * length-prefixed blocks, decode variable-width sample values whose byte counts come from packed
 * code bytes, and append results to clips and SourceRegions. The file-table reader builds folder
 * paths from parent indices before adding one entry per file to fileTable. Each method catches
 * every exception and logs it, so items added before a failure stay in their lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using BraviBex.Model;

namespace BraviBex.Formats
{
    public partial class ProToolsv5 : Project
    {
        /// <summary>
        /// Reads count clip records starting at position and appends each to clips. Each record is
        /// an outer block that holds an inner block, which holds a sub-block. blockLength,
        /// innerLength and subLength count how many bytes of each are still unread, so the unparsed
        /// tails of the sub, inner and outer block can be skipped in that order. The next record
        /// then starts exactly where this one ends. An exception stops the loop and is logged, and
        /// records added before it stay in clips.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadRegions(BinaryReader reader, long position, bool bigEndian)
        {
            // The three counters start as the length fields read below and drop by every byte
            // consumed inside their block. They are declared here rather than per record because
            // each record overwrites them before use.
            int blockLength = 0;
            int innerLength = 0;
            int subLength = 0;
            // code0 to code3 are one 32-bit value split into bytes, and code0 is its lowest byte
            // in either byte order; each of code0, code1 and code2 sets the width of the
            // variable-length fields that follow.
            byte code0 = 0;
            byte code1 = 0;
            byte code2 = 0;
            byte code3 = 0;
            byte lowCount = 0;
            byte highCount = 0;
            double value = 0.0;
            try
            {
                // The block header is a byte, an Int16, an Int32 and an Int16, 9 bytes in all,
                // none of which is kept. The record count follows it.
                reader.BaseStream.Position = position;
                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();
                int count = reader.ReadInt32();
                if (bigEndian)
                {
                    count = IPAddress.NetworkToHostOrder(count);
                }
                Fire_WriteLog(this, "Number of Memory Location Entries: " + count, false);
                // Records are read back to back, so a miscounted counter in one record shifts the
                // start of every later record.
                for (int i = 0; i < count; i++)
                {
                    ClipGeometry item = default(ClipGeometry);
                    Fire_WriteLog(this, "Getting memory location info #" + (i + 1), false);
                    reader.ReadByte();
                    reader.ReadInt16();
                    // A length field counts the bytes that follow it, so the Int16 read next is
                    // already part of blockLength. That is why blockLength drops by 2 right after
                    // it.
                    blockLength = reader.ReadInt32();
                    if (bigEndian)
                    {
                        blockLength = IPAddress.NetworkToHostOrder(blockLength);
                    }
                    reader.ReadInt16();
                    blockLength -= 2;
                    reader.ReadByte();
                    reader.ReadInt16();
                    innerLength = reader.ReadInt32();
                    if (bigEndian)
                    {
                        innerLength = IPAddress.NetworkToHostOrder(innerLength);
                    }
                    reader.ReadInt16();
                    // The inner header (byte, Int16, Int32 length, Int16) is 9 bytes of the outer
                    // block. Only its trailing Int16 lies inside the inner block itself, hence the
                    // 2 taken from innerLength.
                    blockLength -= 9;
                    innerLength -= 2;
                    reader.ReadByte();
                    reader.ReadInt16();
                    subLength = reader.ReadInt32();
                    if (bigEndian)
                    {
                        subLength = IPAddress.NetworkToHostOrder(subLength);
                    }
                    reader.ReadInt16();
                    // The sub-block header follows the same layout, so all enclosing counters lose
                    // its 9 bytes and subLength loses only the trailing Int16.
                    blockLength -= 9;
                    innerLength -= 9;
                    subLength -= 2;
                    // These 5 bytes (an Int32 and a byte) lie inside all three blocks, so each
                    // counter is reduced by 5.
                    reader.ReadInt32();
                    reader.ReadByte();
                    blockLength -= 5;
                    innerLength -= 5;
                    subLength -= 5;
                    // Reading the four code bytes in reverse for big-endian files keeps code0 as
                    // the low-order byte, so the width checks below work the same for both byte
                    // orders.
                    if (bigEndian)
                    {
                        code3 = reader.ReadByte();
                        code2 = reader.ReadByte();
                        code1 = reader.ReadByte();
                        code0 = reader.ReadByte();
                    }
                    else
                    {
                        code0 = reader.ReadByte();
                        code1 = reader.ReadByte();
                        code2 = reader.ReadByte();
                        code3 = reader.ReadByte();
                    }
                    blockLength -= 4;
                    innerLength -= 4;
                    subLength -= 4;
                    // code0 is bucketed in steps of 16, so its upper nibble gives the byte count
                    // for SourceInSamples. For example, 0 to 15 reads none, 48 reads 3, and 64 to
                    // 80 reads 4. Values above 80 read no bytes and leave the value at 0.
                    if (code0 >= 0 && code0 <= 15)
                    {
                        lowCount = 0;
                    }
                    else if (code0 >= 16 && code0 <= 31)
                    {
                        lowCount = 1;
                    }
                    else if (code0 >= 32 && code0 <= 47)
                    {
                        lowCount = 2;
                    }
                    else if (code0 >= 48 && code0 <= 63)
                    {
                        lowCount = 3;
                    }
                    else if (code0 >= 64 && code0 <= 80)
                    {
                        lowCount = 4;
                    }
                    else
                    {
                        lowCount = 0;
                    }
                    value = 0.0;
                    // Reads lowCount bytes, so a code0 of 32 (lowCount 2) consumes two bytes.
                    for (int j = 0; j < lowCount; j++)
                    {
                        byte octet = reader.ReadByte();
                        blockLength--;
                        innerLength--;
                        subLength--;
                        // The bytes are little-endian, with byte j weighted by 256 to the power j.
                        // For example, the bytes 0x40 then 0x1F give 64 + 31 × 256 = 8000.
                        switch (j)
                        {
                            case 0:
                                value += octet;
                                break;
                            case 1:
                                value += octet * 256;
                                break;
                            case 2:
                                value += octet * 65536;
                                break;
                            case 3:
                                value += octet * 16777216;
                                break;
                        }
                    }
                    // When code0 selects no bytes, SourceInSamples is stored as 0 rather than
                    // keeping a value from the previous record, because value was reset above.
                    item.SourceInSamples = value;
                    // For code1, the tens range gives highCount, the number of bytes in the second
                    // value, and the remainder gives lowCount, the bytes in the first. For
                    // example, code1 = 35 means 3 bytes for FadeStart followed by 2 for
                    // LengthSamples.
                    if (code1 >= 0 && code1 <= 15)
                    {
                        lowCount = 0;
                        highCount = 0;
                    }
                    else if (code1 >= 16 && code1 <= 31)
                    {
                        lowCount = (byte)(code1 - 16);
                        highCount = 1;
                    }
                    else if (code1 >= 32 && code1 <= 47)
                    {
                        lowCount = (byte)(code1 - 32);
                        highCount = 2;
                    }
                    else if (code1 >= 48 && code1 <= 63)
                    {
                        lowCount = (byte)(code1 - 48);
                        highCount = 3;
                    }
                    else if (code1 >= 64 && code1 <= 80)
                    {
                        lowCount = (byte)(code1 - 64);
                        highCount = 4;
                    }
                    else
                    {
                        lowCount = 0;
                        highCount = 0;
                    }
                    value = 0.0;
                    // FadeStart takes the first lowCount bytes after the code bytes, using the
                    // same 256-based weighting as SourceInSamples.
                    for (int j = 0; j < lowCount; j++)
                    {
                        byte octet = reader.ReadByte();
                        blockLength--;
                        innerLength--;
                        subLength--;
                        switch (j)
                        {
                            case 0:
                                value += octet;
                                break;
                            case 1:
                                value += octet * 256;
                                break;
                            case 2:
                                value += octet * 65536;
                                break;
                            case 3:
                                value += octet * 16777216;
                                break;
                        }
                    }
                    item.FadeStart = value;
                    value = 0.0;
                    // LengthSamples takes the next highCount bytes, which directly follow the
                    // FadeStart bytes; reading them out of order would mix the two values.
                    for (int j = 0; j < highCount; j++)
                    {
                        byte octet = reader.ReadByte();
                        blockLength--;
                        innerLength--;
                        subLength--;
                        switch (j)
                        {
                            case 0:
                                value += octet;
                                break;
                            case 1:
                                value += octet * 256;
                                break;
                            case 2:
                                value += octet * 65536;
                                break;
                            case 3:
                                value += octet * 16777216;
                                break;
                        }
                    }
                    item.LengthSamples = value;
                    // SourceOutSamples is the sum of the first value and the code1 high-part
                    // value, so it depends on both loops having run.
                    item.SourceOutSamples = item.SourceInSamples + item.LengthSamples;
                    // code2 uses the same 16-wide buckets as code0 to pick how many bytes to step
                    // over.
                    if (code2 >= 0 && code2 <= 15)
                    {
                        lowCount = 0;
                    }
                    else if (code2 >= 16 && code2 <= 31)
                    {
                        lowCount = 1;
                    }
                    else if (code2 >= 32 && code2 <= 47)
                    {
                        lowCount = 2;
                    }
                    else if (code2 >= 48 && code2 <= 63)
                    {
                        lowCount = 3;
                    }
                    else if (code2 >= 64 && code2 <= 80)
                    {
                        lowCount = 4;
                    }
                    else
                    {
                        lowCount = 0;
                    }
                    value = 0.0;
                    // The code2 bytes are skipped without being decoded, and blockLength,
                    // innerLength and subLength are all reduced, because they lie inside the sub-block.
                    for (int j = 0; j < lowCount; j++)
                    {
                        reader.ReadByte();
                        blockLength--;
                        innerLength--;
                        subLength--;
                    }
                    // Any bytes of the sub-block not yet consumed are skipped here, and its
                    // remaining count is also taken from the inner and outer counters, which
                    // enclose it. BinaryReader.ReadBytes throws ArgumentOutOfRangeException for a
                    // negative count, which the catch below turns into a log entry.
                    reader.ReadBytes(subLength);
                    blockLength -= subLength;
                    innerLength -= subLength;
                    subLength = 0;
                    // The 4-byte audio file id sits right after the sub-block, inside both the
                    // inner and outer blocks, so only those two counters drop by 4.
                    int audioFileId = reader.ReadInt32();
                    if (bigEndian)
                    {
                        audioFileId = IPAddress.NetworkToHostOrder(audioFileId);
                    }
                    item.AudioFileId = audioFileId;
                    blockLength -= 4;
                    innerLength -= 4;
                    // Skips the rest of the inner block after the 4-byte file id, which places the
                    // reader at the mode byte.
                    reader.ReadBytes(innerLength);
                    blockLength -= innerLength;
                    innerLength = 0;
                    // From here on the fields belong only to the outer block. The mode byte and
                    // the unread byte after it cost blockLength 2.
                    byte mode = reader.ReadByte();
                    item.FadeMode = mode;
                    reader.ReadByte();
                    blockLength -= 2;
                    byte[] buffer = new byte[8];
                    if (bigEndian)
                    {
                        buffer = reader.ReadBytes(8);
                        item.AnchorX = BitConverter.ToDouble(HelperMethods.ReverseByteOrder(buffer), 0);
                    }
                    else
                    {
                        item.AnchorX = reader.ReadDouble();
                    }
                    blockLength -= 8;
                    if (bigEndian)
                    {
                        buffer = reader.ReadBytes(8);
                        item.AnchorY = BitConverter.ToDouble(HelperMethods.ReverseByteOrder(buffer), 0);
                    }
                    else
                    {
                        item.AnchorY = reader.ReadDouble();
                    }
                    blockLength -= 8;
                    // The first shape byte and its Int16 length feed the fade-out id at the end of
                    // the record, and together take 3 bytes from blockLength.
                    byte firstShape = reader.ReadByte();
                    short firstLength = reader.ReadInt16();
                    if (bigEndian)
                    {
                        firstLength = IPAddress.NetworkToHostOrder(firstLength);
                    }
                    blockLength -= 3;
                    // Three Int16 values follow, 6 bytes in all. In big-endian files the third one
                    // is the length used for the fade-out id. In little-endian files that third
                    // value is read and then replaced by firstLength, so the fade-out id uses the
                    // earlier field.
                    reader.ReadInt16();
                    reader.ReadInt16();
                    short firstLengthValue = reader.ReadInt16();
                    if (bigEndian)
                    {
                        firstLengthValue = IPAddress.NetworkToHostOrder(firstLengthValue);
                    }
                    else
                    {
                        firstLengthValue = firstLength;
                    }
                    blockLength -= 6;
                    if (bigEndian)
                    {
                        buffer = reader.ReadBytes(8);
                        item.FadeInValue = BitConverter.ToDouble(HelperMethods.ReverseByteOrder(buffer), 0);
                    }
                    else
                    {
                        item.FadeInValue = reader.ReadDouble();
                    }
                    blockLength -= 8;
                    if (bigEndian)
                    {
                        buffer = reader.ReadBytes(8);
                        item.CropRight = BitConverter.ToDouble(HelperMethods.ReverseByteOrder(buffer), 0);
                    }
                    else
                    {
                        item.CropRight = reader.ReadDouble();
                    }
                    blockLength -= 8;
                    // The second shape byte and Int16 length feed the fade-in id and take another
                    // 3 bytes.
                    byte secondShape = reader.ReadByte();
                    short secondLength = reader.ReadInt16();
                    if (bigEndian)
                    {
                        secondLength = IPAddress.NetworkToHostOrder(secondLength);
                    }
                    blockLength -= 3;
                    // Three more bytes are consumed unread, and whatever remains of the outer
                    // block is then skipped. This leaves the stream at the start of the next
                    // record.
                    reader.ReadByte();
                    reader.ReadByte();
                    reader.ReadByte();
                    blockLength -= 3;
                    reader.ReadBytes(blockLength);
                    blockLength = 0;
                    // FadeMode picks which ids are derived: 3 sets only FadeInId, 2 sets only
                    // FadeOutId, and 1 sets both. Any other mode leaves both ids at their default
                    // values.
                    if (item.FadeMode == 3)
                    {
                        // The key is the text "1" followed by the decimal shape byte. For example,
                        // a secondShape of 4 gives "14", which is passed to MapFadeToInternalId
                        // with the length.
                        item.FadeInId = MapFadeToInternalId("1" + secondShape, secondLength);
                    }
                    else if (item.FadeMode == 2)
                    {
                        item.FadeOutId = MapFadeToInternalId("1" + firstShape, firstLengthValue);
                    }
                    else if (item.FadeMode == 1)
                    {
                        item.FadeInId = MapFadeToInternalId("1" + secondShape, secondLength);
                        item.FadeOutId = MapFadeToInternalId("1" + firstShape, firstLengthValue);
                    }
                    // item is a struct built from default and filled field by field, so the list
                    // receives the finished copy.
                    clips.Add(item);
                }
                Fire_WriteLog(this, "End of memory location info", false);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error getting memory location info", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads count location records starting at position into SourceRegions, each taking a
        /// name, a start sample, an end sample and a file id. It keeps only an outer and an inner
        /// byte counter, because the variable fields and the name sit directly inside the inner
        /// block. Exceptions end the loop and are logged, and regions added before the failure stay
        /// in SourceRegions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadMemoryLocations(BinaryReader reader, long position, bool bigEndian)
        {
            int blockLength = 0;
            int innerLength = 0;
            byte code0 = 0;
            byte code1 = 0;
            byte code2 = 0;
            byte code3 = 0;
            byte lowCount = 0;
            byte highCount = 0;
            double value = 0.0;
            try
            {
                // The same 9-byte header as in ReadRegions comes before the Int32 record count.
                reader.BaseStream.Position = position;
                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();
                int count = reader.ReadInt32();
                if (bigEndian)
                {
                    count = IPAddress.NetworkToHostOrder(count);
                }
                Fire_WriteLog(this, "Number of Memory Locations: " + count, false);
                for (int i = 0; i < count; i++)
                {
                    AudioFile2 region = default(AudioFile2);
                    // Index is a 1-based running number counted across all regions already in
                    // SourceRegions, not just the ones in this block.
                    region.Index = SourceRegions.Count + 1;
                    reader.ReadByte();
                    reader.ReadInt16();
                    // blockLength counts the bytes after its own field, and it is reduced below as
                    // each field is consumed.
                    blockLength = reader.ReadInt32();
                    if (bigEndian)
                    {
                        blockLength = IPAddress.NetworkToHostOrder(blockLength);
                    }
                    reader.ReadInt16();
                    reader.ReadByte();
                    reader.ReadInt16();
                    innerLength = reader.ReadInt32();
                    if (bigEndian)
                    {
                        innerLength = IPAddress.NetworkToHostOrder(innerLength);
                    }
                    // The 9 bytes are the Int16 after blockLength plus the inner block's byte,
                    // Int16 and Int32 length prefix.
                    blockLength -= 9;
                    reader.ReadInt16();
                    // The name is length-prefixed. The Int32 gives the exact number of bytes to
                    // read, and those bytes are decoded as UTF-8.
                    int nameLength = reader.ReadInt32();
                    if (bigEndian)
                    {
                        nameLength = IPAddress.NetworkToHostOrder(nameLength);
                    }
                    byte[] bytes = reader.ReadBytes(nameLength);
                    string name = Encoding.UTF8.GetString(bytes);
                    Fire_WriteLog(this, string.Concat(new object[]
                    {
                        "Memory Location #",
                        i + 1,
                        ", UTF8 Name = ",
                        name
                    }), false);
                    region.Name = name;
                    // One byte is skipped before the four code bytes, which are read in reverse
                    // for big-endian files so code0 stays the low-order byte.
                    reader.ReadByte();
                    if (bigEndian)
                    {
                        code3 = reader.ReadByte();
                        code2 = reader.ReadByte();
                        code1 = reader.ReadByte();
                        code0 = reader.ReadByte();
                    }
                    else
                    {
                        code0 = reader.ReadByte();
                        code1 = reader.ReadByte();
                        code2 = reader.ReadByte();
                        code3 = reader.ReadByte();
                    }
                    // The 11 bytes are the Int16 after innerLength, the Int32 name length, the
                    // skipped byte and the four code bytes. For example, a 5-byte name "Intro"
                    // takes 16 bytes from both counters.
                    blockLength -= nameLength + 11;
                    innerLength -= nameLength + 11;
                    // Only the exact values 0, 16, 32, 48 and 64 select a width here. For example,
                    // a code0 of 33 reads no bytes in this method, while ReadRegions would read 2.
                    switch (code0)
                    {
                        case 0:
                            lowCount = 0;
                            break;
                        case 16:
                            lowCount = 1;
                            break;
                        case 32:
                            lowCount = 2;
                            break;
                        case 48:
                            lowCount = 3;
                            break;
                        case 64:
                            lowCount = 4;
                            break;
                        default:
                            lowCount = 0;
                            break;
                    }
                    value = 0.0;
                    // Bytes are accumulated little-endian with weights 1, 256, 65536 and 16777216,
                    // as in ReadRegions.
                    for (int j = 0; j < lowCount; j++)
                    {
                        byte octet = reader.ReadByte();
                        blockLength--;
                        innerLength--;
                        switch (j)
                        {
                            case 0:
                                value += octet;
                                break;
                            case 1:
                                value += octet * 256;
                                break;
                            case 2:
                                value += octet * 65536;
                                break;
                            case 3:
                                value += octet * 16777216;
                                break;
                        }
                    }
                    region.SourceInSamples = value;
                    // Unlike ReadRegions, codes from 0 to 15 put the whole code into lowCount, so
                    // a code1 of 5 skips five bytes and gives a high part of 0.
                    if (code1 >= 0 && code1 <= 15)
                    {
                        lowCount = code1;
                        highCount = 0;
                    }
                    else if (code1 >= 16 && code1 <= 31)
                    {
                        lowCount = (byte)(code1 - 16);
                        highCount = 1;
                    }
                    else if (code1 >= 32 && code1 <= 47)
                    {
                        lowCount = (byte)(code1 - 32);
                        highCount = 2;
                    }
                    else if (code1 >= 48 && code1 <= 63)
                    {
                        lowCount = (byte)(code1 - 48);
                        highCount = 3;
                    }
                    else if (code1 >= 64 && code1 <= 80)
                    {
                        lowCount = (byte)(code1 - 64);
                        highCount = 4;
                    }
                    value = 0.0;
                    // The low-part bytes are skipped, and only the high-part bytes make up the
                    // value that is added to SourceInSamples to give SourceOutSamples.
                    for (int j = 0; j < lowCount; j++)
                    {
                        reader.ReadByte();
                        blockLength--;
                        innerLength--;
                    }
                    // For example, a code1 of 33 skips one byte and then reads two, and the bytes
                    // 0x88 and 0x13 give 136 + 19 × 256 = 5000.
                    for (int j = 0; j < highCount; j++)
                    {
                        byte octet = reader.ReadByte();
                        blockLength--;
                        innerLength--;
                        switch (j)
                        {
                            case 0:
                                value += octet;
                                break;
                            case 1:
                                value += octet * 256;
                                break;
                            case 2:
                                value += octet * 65536;
                                break;
                            case 3:
                                value += octet * 16777216;
                                break;
                        }
                    }
                    // Continuing the example, a region whose SourceInSamples is 1000 gets a
                    // SourceOutSamples of 6000.
                    region.SourceOutSamples = region.SourceInSamples + value;
                    // code2 is split the same way, and its bytes are read only so that the stream
                    // and both counters move past them.
                    if (code2 >= 0 && code2 <= 15)
                    {
                        lowCount = code2;
                        highCount = 0;
                    }
                    else if (code2 >= 16 && code2 <= 31)
                    {
                        lowCount = (byte)(code2 - 16);
                        highCount = 1;
                    }
                    else if (code2 >= 32 && code2 <= 47)
                    {
                        lowCount = (byte)(code2 - 32);
                        highCount = 2;
                    }
                    else if (code2 >= 48 && code2 <= 63)
                    {
                        lowCount = (byte)(code2 - 48);
                        highCount = 3;
                    }
                    else if (code2 >= 64 && code2 <= 80)
                    {
                        lowCount = (byte)(code2 - 64);
                        highCount = 4;
                    }
                    value = 0.0;
                    for (int j = 0; j < lowCount; j++)
                    {
                        reader.ReadByte();
                        blockLength--;
                        innerLength--;
                    }
                    for (int j = 0; j < highCount; j++)
                    {
                        byte octet = reader.ReadByte();
                        blockLength--;
                        innerLength--;
                        switch (j)
                        {
                            case 0:
                                value += octet;
                                break;
                            case 1:
                                value += octet * 256;
                                break;
                            case 2:
                                value += octet * 65536;
                                break;
                            case 3:
                                value += octet * 16777216;
                                break;
                        }
                    }
                    // What is left of the inner block is skipped here, so the file id is read from
                    // the bytes that follow it.
                    reader.ReadBytes(innerLength);
                    blockLength -= innerLength;
                    innerLength = 0;
                    // The file id lies after the inner block, so only blockLength loses its 4
                    // bytes.
                    int fileId = reader.ReadInt32();
                    if (bigEndian)
                    {
                        fileId = IPAddress.NetworkToHostOrder(fileId);
                    }
                    region.FileId = fileId;
                    blockLength -= 4;
                    // The tail of the outer block is consumed one byte at a time. A zero or
                    // negative remainder skips nothing, rather than failing as ReadBytes would
                    // with a negative count.
                    while (blockLength > 0)
                    {
                        reader.ReadByte();
                        blockLength--;
                    }
                    SourceRegions.Add(region);
                }
                Fire_WriteLog(this, "End of memory locations", false);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error getting memory location info", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads the file table at position. First it reads a flat list of folder records, then it
        /// turns parent indices into folder paths, and then it reads fileCount file blocks. Each
        /// file block names one folder record by index, and the file's name and path are taken from
        /// that record. Files are appended to fileTable. A failure, such as a folder cycle or a bad
        /// index, is logged and stops the reading, and files already added stay in fileTable.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadFileTable(BinaryReader reader, long position, bool bigEndian)
        {
            try
            {
                // folders is local and is needed only while this method runs: file blocks refer to
                // its entries by position, so its order must match the file.
                List<FolderEntry> folders = new List<FolderEntry>();
                reader.BaseStream.Position = position;
                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();
                // The file count is read here but used only after the folder records, which come
                // next in the stream.
                int fileCount = reader.ReadInt32();
                if (bigEndian)
                {
                    fileCount = IPAddress.NetworkToHostOrder(fileCount);
                }
                Fire_WriteLog(this, "File Count: " + fileCount, false);
                // A second 9-byte header comes before the folder count.
                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();
                int folderCount = reader.ReadInt32();
                if (bigEndian)
                {
                    folderCount = IPAddress.NetworkToHostOrder(folderCount);
                }
                // Folder records have no length prefix: a kind byte, an Int32 parent index, an
                // Int32 name length, the UTF-8 name and one unread Int32.
                for (int i = 0; i < folderCount; i++)
                {
                    FolderEntry item = default(FolderEntry);
                    byte kind = reader.ReadByte();
                    int parentIndex = reader.ReadInt32();
                    if (bigEndian)
                    {
                        parentIndex = IPAddress.NetworkToHostOrder(parentIndex);
                    }
                    item.ParentIndex = parentIndex;
                    int nameLength = reader.ReadInt32();
                    if (bigEndian)
                    {
                        nameLength = IPAddress.NetworkToHostOrder(nameLength);
                    }
                    byte[] bytes = reader.ReadBytes(nameLength);
                    string name = Encoding.UTF8.GetString(bytes);
                    item.Name = name;
                    reader.ReadInt32();
                    // A parent index of -1 marks a root, whose path is just its own name and whose
                    // Kind is 0 whatever the kind byte says.
                    if (parentIndex == -1)
                    {
                        item.FolderPath = item.Name;
                        item.Kind = 0;
                    }
                    else if (kind == 1)
                    {
                        item.Kind = 1;
                    }
                    else if (kind == 2)
                    {
                        item.Kind = 2;
                    }
                    folders.Add(item);
                }
                // Only Kind 2 entries get a path built here. Kind 1 entries keep a path left
                // unset, unless they are roots.
                for (int i = 0; i < folders.Count; i++)
                {
                    FolderEntry entry = folders[i];
                    if (entry.Kind == 2)
                    {
                        int parent = entry.ParentIndex;
                        int depth = 0;
                        // Each step puts the parent's name and a directory separator in front of
                        // the path built so far, and then moves to that parent's own parent. The
                        // entry's own name is not part of its path.
                        while (parent != -1)
                        {
                            // A valid chain has fewer steps than there are entries, so more steps
                            // than that means the parent links loop. The exception leaves through
                            // the outer catch.
                            if (++depth > folders.Count)
                            {
                                throw new InvalidDataException("Folder hierarchy contains a cycle");
                            }
                            // For example, root "Session" at index 0, "Audio Files" at index 1
                            // with parent 0, and a kind-2 entry at index 2 with parent 1. The
                            // first step gives "Audio Files/", the second gives "Session/Audio
                            // Files/", and the separator is the platform's own.
                            entry.FolderPath = folders[parent].Name + Path.DirectorySeparatorChar + entry.FolderPath;
                            parent = folders[parent].ParentIndex;
                        }
                    }
                    // FolderEntry is a struct, so the list indexer returns a copy, and the updated
                    // path has to be stored back.
                    folders[i] = entry;
                }
                // Each file block starts with a byte, an Int16, an Int32 length, an Int16 and an
                // Int32 folder index.
                for (int i = 0; i < fileCount; i++)
                {
                    reader.ReadByte();
                    reader.ReadInt16();
                    int blockLength = reader.ReadInt32();
                    if (bigEndian)
                    {
                        blockLength = IPAddress.NetworkToHostOrder(blockLength);
                    }
                    reader.ReadInt16();
                    // folderIndex points into folders. An index out of range throws, which ends
                    // the file table at this point.
                    int folderIndex = reader.ReadInt32();
                    if (bigEndian)
                    {
                        folderIndex = IPAddress.NetworkToHostOrder(folderIndex);
                    }
                    // The 6 bytes are the Int16 and the folder index that follow the length field.
                    blockLength -= 6;
                    FileEntry file = default(FileEntry);
                    file.FileIndex = i;
                    file.FileName = folders[folderIndex].Name;
                    file.FolderPath = folders[folderIndex].FolderPath;
                    file.FolderIndex = folderIndex;
                    // This 7 covers the byte, Int16 and Int32 prefix of the header chunk read
                    // next.
                    blockLength -= 7;
                    Fire_WriteLog(this, "File Element Tag = " + file.FileName, false);
                    reader.ReadByte();
                    reader.ReadInt16();
                    // headerLength counts the bytes after its own field, which start with the
                    // Int16 read next.
                    int headerLength = reader.ReadInt32();
                    if (bigEndian)
                    {
                        headerLength = IPAddress.NetworkToHostOrder(headerLength);
                    }
                    reader.ReadInt16();
                    int dataOffset = reader.ReadInt32();
                    if (bigEndian)
                    {
                        dataOffset = IPAddress.NetworkToHostOrder(dataOffset);
                    }
                    file.DataOffset = dataOffset;
                    // Channel count and bit depth are single bytes that follow the data offset.
                    file.ChannelCount = reader.ReadByte();
                    file.BitDepth = reader.ReadByte();
                    // The field order depends on byte order. Big-endian files have an unread Int32
                    // before the rate, and little-endian files have an unread UInt32 after it. The
                    // rate is stored in Volume.
                    int rate;
                    if (bigEndian)
                    {
                        reader.ReadInt32();
                        rate = reader.ReadInt32();
                        rate = IPAddress.NetworkToHostOrder(rate);
                        file.Volume = rate;
                    }
                    else
                    {
                        rate = reader.ReadInt32();
                        file.Volume = rate;
                        reader.ReadUInt32();
                    }
                    // Volume × BitDepth / 8 × ChannelCount. For example, 44100 at 16 bits in 2
                    // channels gives 44100 × 16 / 8 × 2 = 176400.
                    file.Pan = file.Volume * file.BitDepth / 8d * file.ChannelCount;
                    file.FormatCode = reader.ReadByte();
                    // The fields read after headerLength add up to 17 bytes: Int16, Int32, two
                    // bytes, two Int32 values and the format byte. A headerLength of 25 therefore
                    // skips 8 more bytes, and 17 or less skips none.
                    if (headerLength > 17)
                    {
                        reader.ReadBytes(headerLength - 17);
                    }
                    // The header chunk's body and the 7-byte prefix of the next chunk are taken
                    // from blockLength together.
                    blockLength = blockLength - headerLength - 7;
                    reader.ReadByte();
                    reader.ReadInt16();
                    int chunkLength = reader.ReadInt32();
                    if (bigEndian)
                    {
                        chunkLength = IPAddress.NetworkToHostOrder(chunkLength);
                    }
                    reader.ReadInt16();
                    // The chunk length includes the Int16 just read, so only the remaining bytes
                    // are skipped. A length below 2 skips nothing.
                    if (chunkLength >= 2)
                    {
                        reader.ReadBytes(chunkLength - 2);
                    }
                    blockLength = blockLength - chunkLength - 7;
                    // A third chunk with the same layout follows, and its body is skipped in full.
                    reader.ReadByte();
                    reader.ReadInt16();
                    chunkLength = reader.ReadInt32();
                    if (bigEndian)
                    {
                        chunkLength = IPAddress.NetworkToHostOrder(chunkLength);
                    }
                    reader.ReadInt16();
                    reader.ReadBytes(chunkLength - 2);
                    blockLength -= chunkLength;
                    // Any bytes left in the file block are skipped, so the next file block starts
                    // at its tag byte.
                    if (blockLength > 0)
                    {
                        reader.ReadBytes(blockLength);
                    }
                    // FileEntry is a struct filled field by field, so the finished copy goes into
                    // fileTable.
                    fileTable.Add(file);
                }
                Fire_WriteLog(this, "End of file elements", false);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error getting file element location info", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads a short audio block at position and sets BitRate, SampleRate and
        /// SampleRateOriginal on the base project. SampleRate and SampleRateOriginal get the same
        /// value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadAudioHeader(BinaryReader reader, long position, bool bigEndian)
        {
            try
            {
                Fire_WriteLog(this, "Getting audio params", false);
                reader.BaseStream.Position = position;
                // The 9-byte header and one more byte are skipped. The next byte holds the BitRate
                // value, which ranges from 0 to 255.
                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();
                reader.ReadByte();
                base.BitRate = Convert.ToInt32(reader.ReadByte());
                int rate = reader.ReadInt32();
                if (bigEndian)
                {
                    rate = IPAddress.NetworkToHostOrder(rate);
                }
                // The rate is stored in both properties, so any later change to SampleRate still
                // leaves the value as read in SampleRateOriginal.
                base.SampleRate = rate;
                base.SampleRateOriginal = rate;
                Fire_WriteLog(this, "End of audio params", false);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error getting audio params", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads the frame-rate block at position. It maps its rate code to FrameRateId and derives
        /// SessionStart from a start frame count. In total it consumes 30 bytes after the position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadFrameRate(BinaryReader reader, long position, bool bigEndian)
        {
            try
            {
                Fire_WriteLog(this, "Getting frame rate params", false);
                reader.BaseStream.Position = position;
                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();
                // The rate code is the first Int32 after the 9-byte header.
                int rateCode = reader.ReadInt32();
                if (bigEndian)
                {
                    rateCode = IPAddress.NetworkToHostOrder(rateCode);
                }
                // Code 4, code 6 and any code not listed give -1, and -1 also keeps SessionStart
                // at zero below.
                switch (rateCode)
                {
                    case 1:
                        base.FrameRateId = 1;
                        break;
                    case 2:
                        base.FrameRateId = 3;
                        break;
                    case 3:
                        base.FrameRateId = 4;
                        break;
                    case 4:
                        base.FrameRateId = -1;
                        break;
                    case 5:
                        base.FrameRateId = 5;
                        break;
                    case 7:
                        base.FrameRateId = 6;
                        break;
                    case 8:
                        base.FrameRateId = 7;
                        break;
                    case 9:
                        base.FrameRateId = 0;
                        break;
                    default:
                        base.FrameRateId = -1;
                        break;
                }
                // One byte and one Int32 sit between the rate code and the start frame, and both
                // are skipped.
                reader.ReadByte();
                reader.ReadInt32();
                int startFrame = reader.ReadInt32();
                if (bigEndian)
                {
                    startFrame = IPAddress.NetworkToHostOrder(startFrame);
                }
                // SessionStart is converted only for a positive start frame with a known
                // FrameRateId. Otherwise it is set to 0, so a value from an earlier read does not
                // carry over.
                if (startFrame > 0 && base.FrameRateId >= 0)
                {
                    // The frame count is passed to GetTimeMsecFromFrame as its decimal text, and
                    // the result is stored as a long.
                    base.SessionStart = (long)AudioCalculations.GetTimeMsecFromFrame(startFrame.ToString(), base.FrameRateId);
                }
                else
                {
                    base.SessionStart = 0L;
                }
                // Two more Int32 values are consumed and not kept.
                reader.ReadInt32();
                reader.ReadInt32();
                Fire_WriteLog(this, "End of frame rate info", false);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error getting frame rate info", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Moves through a block at position without keeping any of its values. Its only effects
        /// are the two log lines and the stream position left behind.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SkipUnknownBlock(BinaryReader reader, long position, bool bigEndian)
        {
            try
            {
                Fire_WriteLog(this, "Skipping time data", false);
                reader.BaseStream.Position = position;
                // The fields read here total 25 bytes: two 9-byte header layouts, an Int32 and
                // three single bytes. A block shorter than that throws, and the exception is
                // logged.
                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();
                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadByte();
                reader.ReadByte();
                reader.ReadByte();
                Fire_WriteLog(this, "End of time data", false);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Error reading time data", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }
    }
}
