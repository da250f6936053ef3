/*
 * Parses binary project data that has already been read into memory. Three readers take a
 * BinaryReader, the offset of a block and an endianness flag. They fill pendingEnvelopes,
 * pendingRegionClips and midiTracks from length-prefixed records whose sizes are tracked as bytes
 * are consumed. DecryptFile runs first: it turns the file on disk into the MemoryStream those
 * readers parse, XOR-ing every byte with a key that grows by a fixed step. The fade helpers
 * convert between numeric fade parameters, internal fade ids and Alpha/Power pairs, and parameters
 * in the mapped bands round-trip to a matching Power.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using BraviBex.Model;

#endregion

namespace BraviBex.Formats {
    public partial class ProToolsv7 : Project {

        #region Parsers

        /// <summary>
        /// Reads a block of envelope records starting at offset and adds one EnvelopeEntry per
        /// record to pendingEnvelopes. Numbers inside a record are stored as variable-width
        /// little-endian byte groups, whose widths come from four code bytes. Any exception is
        /// logged and ends parsing, and entries added before the failure stay in the list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadEnvelopes(BinaryReader reader, long offset, bool bigEndian) {
            int remaining = 0;
            int clipRemaining = 0;

            byte startCode = 0;
            byte endCode = 0;
            byte lengthCode = 0;

            byte spareCode = 0;
            byte lowCount = 0;
            byte highCount = 0;
            double value = 0;

            try {
                reader.BaseStream.Position = offset;

                // Every block opens with a 9-byte header: a byte, a 16-bit value, a 32-bit value
                // and another 16-bit value. Only the record count that follows is used here.
                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();

                int count = reader.ReadInt32();

                // Multi-byte integers in big-endian files are converted to host order before use.
                // Every integer read below that matters follows this same pattern.
                if (bigEndian)
                    count = IPAddress.NetworkToHostOrder(count);

                for (int index = 0; index < count; index++) {
                    EnvelopeEntry entry = new EnvelopeEntry();
                    // Numbered one past the current size of envelopes, not pendingEnvelopes.
                    entry.Index = envelopes.Count + 1;

                    reader.ReadByte();
                    reader.ReadInt16();

                    // remaining is the size of the whole record. It counts down as bytes are
                    // consumed, so the trailing bytes can be skipped at the end.
                    remaining = reader.ReadInt32();
                    if (bigEndian)
                        remaining = IPAddress.NetworkToHostOrder(remaining);

                    reader.ReadInt16();
                    reader.ReadByte();
                    reader.ReadInt16();

                    // clipRemaining is the size of the inner sub-record. It is used to jump past
                    // the unread tail of that sub-record before the reference id is read.
                    clipRemaining = reader.ReadInt32();
                    if (bigEndian)
                        clipRemaining = IPAddress.NetworkToHostOrder(clipRemaining);

                    // 9 is the 16-bit value, the byte, the 16-bit value and the 32-bit size just
                    // read after remaining itself.
                    remaining -= 9;

                    reader.ReadInt16();

                    int nameLength = reader.ReadInt32();
                    if (bigEndian)
                        nameLength = IPAddress.NetworkToHostOrder(nameLength);

                    // The name has no terminator; nameLength bytes are taken and decoded as UTF-8,
                    // so a length of 0 gives an empty title.
                    byte[] nameBytes = reader.ReadBytes(nameLength);
                    string name = Encoding.UTF8.GetString(nameBytes);

                    entry.Title = name;

                    reader.ReadByte();

                    // Big-endian files store the four code bytes in reverse order, so each
                    // variable still receives the same logical code in both layouts.
                    if (bigEndian) {
                        spareCode = reader.ReadByte();
                        lengthCode = reader.ReadByte();
                        endCode = reader.ReadByte();
                        startCode = reader.ReadByte();
                    } else {
                        startCode = reader.ReadByte();
                        endCode = reader.ReadByte();
                        lengthCode = reader.ReadByte();
                        spareCode = reader.ReadByte();
                    }

                    // 11 is the 16-bit value, the 32-bit name length, the single byte and the four
                    // code bytes; the name bytes are added on top.
                    remaining -= nameLength + 11;
                    clipRemaining -= nameLength + 11;

                    // startCode gives the byte width of the Release value directly: 0x10 means 1
                    // byte up to 0x40 meaning 4 bytes. Any other code, including 0, reads no
                    // bytes.
                    switch (startCode) {
                        case 0:
                            lowCount = 0;
                            break;
                        case 0x10:
                            lowCount = 1;
                            break;
                        case 0x20:
                            lowCount = 2;
                            break;
                        case 0x30:
                            lowCount = 3;
                            break;
                        case 0x40:
                            lowCount = 4;
                            break;
                        default:
                            lowCount = 0;
                            break;
                    }

                    value = 0;

                    // Bytes are little-endian and weighted by position. For example, with lowCount
                    // 2 and bytes 0x34, 0x12, value becomes 0x34 + 0x12 * 0x100 = 4660.
                    for (int byteIndex = 0; byteIndex < lowCount; byteIndex++) {
                        byte b = reader.ReadByte();

                        remaining--;
                        clipRemaining--;

                        switch (byteIndex) {
                            case 0:
                                value += b;
                                break;
                            case 1:
                                value += (b * 0x100);
                                break;
                            case 2:
                                value += (b * 0x10000);
                                break;
                            case 3:
                                value += (b * 0x1000000);
                                break;
                        }
                    }

                    entry.Release = value;

                    // endCode packs two widths. The low nibble is the byte count of a first group
                    // and the high nibble the byte count of a second group. For example, 0x21
                    // reads 1 byte and then 2 bytes. Codes above 0x50 match no branch, so the
                    // counts keep the values they already hold.
                    if (endCode >= 0 && endCode <= 0x0f) {
                        lowCount = endCode;
                        highCount = 0;
                    } else if (endCode >= 0x10 && endCode <= 0x1f) {
                        lowCount = (byte) (endCode - 0x10);
                        highCount = 1;
                    } else if (endCode >= 0x20 && endCode <= 0x2f) {
                        lowCount = (byte) (endCode - 0x20);
                        highCount = 2;
                    } else if (endCode >= 0x30 && endCode <= 0x3f) {
                        lowCount = (byte) (endCode - 0x30);
                        highCount = 3;
                    } else if (endCode >= 0x40 && endCode <= 0x50) {
                        lowCount = (byte) (endCode - 0x40);
                        highCount = 4;
                    }

                    value = 0;

                    // Weights cover only the first four bytes. With a count above 4 (possible for
                    // 0x40 to 0x50), the extra bytes are still read and counted but add nothing.
                    for (int byteIndex = 0; byteIndex < lowCount; byteIndex++) {
                        byte b = reader.ReadByte();

                        remaining--;
                        clipRemaining--;

                        switch (byteIndex) {
                            case 0:
                                value += b;
                                break;
                            case 1:
                                value += (b * 0x100);
                                break;
                            case 2:
                                value += (b * 0x10000);
                                break;
                            case 3:
                                value += (b * 0x1000000);
                                break;
                        }

                    }

                    // value restarts at zero, so only the high-nibble group below contributes to
                    // Threshold.
                    value = 0;

                    for (int byteIndex = 0; byteIndex < highCount; byteIndex++) {
                        byte b = reader.ReadByte();

                        remaining--;
                        clipRemaining--;

                        switch (byteIndex) {
                            case 0:
                                value += b;
                                break;
                            case 1:
                                value += (b * 0x100);
                                break;
                            case 2:
                                value += (b * 0x10000);
                                break;
                            case 3:
                                value += (b * 0x1000000);
                                break;
                        }

                    }

                    // Threshold is stored relative to Release in the file and is made absolute
                    // here by adding the two.
                    entry.Threshold = entry.Release + value;


                    // lengthCode uses the same nibble packing as endCode, here for the two byte
                    // groups read for Attack.
                    if (lengthCode >= 0 && lengthCode <= 0x0f) {
                        lowCount = lengthCode;
                        highCount = 0;
                    } else if (lengthCode >= 0x10 && lengthCode <= 0x1f) {
                        lowCount = (byte) (lengthCode - 0x10);
                        highCount = 1;
                    } else if (lengthCode >= 0x20 && lengthCode <= 0x2f) {
                        lowCount = (byte) (lengthCode - 0x20);
                        highCount = 2;
                    } else if (lengthCode >= 0x30 && lengthCode <= 0x3f) {
                        lowCount = (byte) (lengthCode - 0x30);
                        highCount = 3;
                    } else if (lengthCode >= 0x40 && lengthCode <= 0x50) {
                        lowCount = (byte) (lengthCode - 0x40);
                        highCount = 4;
                    }

                    value = 0;

                    for (int byteIndex = 0; byteIndex < lowCount; byteIndex++) {
                        byte b = reader.ReadByte();

                        remaining--;
                        clipRemaining--;

                        switch (byteIndex) {
                            case 0:
                                value += b;
                                break;
                            case 1:
                                value += (b * 0x100);
                                break;
                            case 2:
                                value += (b * 0x10000);
                                break;
                            case 3:
                                value += (b * 0x1000000);
                                break;
                        }

                    }

                    entry.Attack = value;

                    // value restarts at zero for the high-nibble bytes, and the assignment after
                    // this loop leaves Attack holding that second group's value.
                    value = 0;

                    for (int byteIndex = 0; byteIndex < highCount; byteIndex++) {
                        byte b = reader.ReadByte();

                        remaining--;
                        clipRemaining--;

                        switch (byteIndex) {
                            case 0:
                                value += b;
                                break;
                            case 1:
                                value += (b * 0x100);
                                break;
                            case 2:
                                value += (b * 0x10000);
                                break;
                            case 3:
                                value += (b * 0x1000000);
                                break;
                        }

                    }

                    entry.Attack = value;

                    // Whatever the variable-width fields did not consume is skipped. remaining is
                    // reduced by the same amount so the outer count stays in step.
                    reader.ReadBytes(clipRemaining); // Skip to next clip
                    remaining -= clipRemaining;
                    clipRemaining = 0;

                    // A 4-byte reference id follows the sub-record and is stored in Count.
                    int referenceId = reader.ReadInt32();
                    if (bigEndian)
                        referenceId = IPAddress.NetworkToHostOrder(referenceId);

                    entry.Count = referenceId;

                    remaining -= 4;

                    // Bytes left in the outer record after the reference id are skipped one at a
                    // time, which lands the reader on the next record header.
                    while (remaining > 0) {
                        reader.ReadByte();
                        remaining--;
                    }

                    pendingEnvelopes.Add(entry);
                }

            } catch (Exception ex) {
                // The first message is a log key and the second the exception text; the method
                // then returns with whatever entries it had already added.
                Fire_WriteLog(this, "unknownbinfile", true);
                Fire_WriteLog(this, ex.Message, true);
            }

        }

        /// <summary>
        /// Reads a folder table and then a list of region records from one block, adding one
        /// AudioFile2 per region to pendingRegionClips. Folder names and paths are resolved first,
        /// because each region refers to a folder by its index in that table. An invalid hierarchy,
        /// an out-of-range folder index or a read past the end of the stream throws, and the
        /// exception is caught and logged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadRegions(BinaryReader reader, long offset, bool bigEndian) {
            int value = 0;

            try {
                List<FolderEntry2> folders = new List<FolderEntry2>();

                reader.BaseStream.Position = offset;

                // Two 9-byte headers follow each other. The count after the first is the number of
                // regions and the count after the second is the number of folder entries.
                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();

                int regionCount = reader.ReadInt32();
                if (bigEndian)
                    regionCount = IPAddress.NetworkToHostOrder(regionCount);

                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();

                int folderCount = reader.ReadInt32();
                if (bigEndian)
                    folderCount = IPAddress.NetworkToHostOrder(folderCount);

                for (int index = 0; index < folderCount; index++) {
                    FolderEntry2 folder = new FolderEntry2();

                    // kind is 1 for a track and 2 for a folder. The parent index, -1 for a root,
                    // is stored in ParentIndex for the hierarchy walk below.
                    byte kind = reader.ReadByte();
                    int parent = reader.ReadInt32();
                    if (bigEndian)
                        parent = IPAddress.NetworkToHostOrder(parent);

                    folder.ParentIndex = parent;

                    // Folder names, like the other strings, are UTF-8 bytes preceded by a 32-bit
                    // length.
                    int nameLength = reader.ReadInt32();
                    if (bigEndian)
                        nameLength = IPAddress.NetworkToHostOrder(nameLength);

                    byte[] nameBytes = reader.ReadBytes(nameLength);
                    string name = Encoding.UTF8.GetString(nameBytes);

                    folder.Name = name;

                    // A 32-bit value after the name is read past and not kept.
                    reader.ReadInt32();

                    // Root entries take their own name as the full path. Entries with a parent get
                    // their path built in the walk below, and only if their kind is 2.
                    if (parent == -1) {
                        // Name is made up of only one segment
                        folder.FolderPath = folder.Name;
                        folder.Type = 0; // We dont know what type this is.
                    } else {
                        if (kind == 1)
                            folder.Type = 1; // This is a Track
                        else if (kind == 2)
                            folder.Type = 2; // This is a Folder
                    }

                    folders.Add(folder);
                }

                // For folders of type 2, walks the parent chain and puts each ancestor's name in
                // front of FolderPath, separated by the platform directory separator.
                for (int index = 0; index < folders.Count; index++) {
                    FolderEntry2 entry = folders[index];

                    if (entry.Type == 2) {
                        int parentIndex = entry.ParentIndex;
                        int depth = 0;

                        while (parentIndex != -1) {
                            // The guard rejects parent indexes outside the table and stops a
                            // cycle: a valid chain can have at most folders.Count steps, so more
                            // steps than that means the chain loops.
                            if (parentIndex < 0 || parentIndex >= folders.Count || ++depth > folders.Count)
                                throw new InvalidDataException("Invalid folder hierarchy.");

                            // Names are prepended nearest-first. For example, an entry under
                            // folder B whose parent is root A ends up with path A, separator, B,
                            // separator, then its own earlier FolderPath.
                            entry.FolderPath = folders[parentIndex].Name + Path.DirectorySeparatorChar + entry.FolderPath;
                            parentIndex = folders[parentIndex].ParentIndex;
                        }
                    }

                    // The entry is written back after its FolderPath has been extended.
                    folders[index] = entry;
                }

                // Region records come after the folder table in the stream; each is again a 9-byte
                // header whose 32-bit size defines where the record ends.
                for (int index = 0; index < regionCount; index++) {
                    reader.ReadByte();
                    reader.ReadInt16();

                    int blockSize = reader.ReadInt32();
                    if (bigEndian)
                        blockSize = IPAddress.NetworkToHostOrder(blockSize);

                    // The end of the record is computed right after the size field, so the seek at
                    // the bottom lands on the next record however much of this one was read.
                    long nextPosition = reader.BaseStream.Position + blockSize;

                    reader.ReadInt16();

                    // folderIndex selects the folder entry whose name and path the region takes;
                    // an index outside the folder list throws and ends parsing.
                    int folderIndex = reader.ReadInt32();
                    if (bigEndian)
                        folderIndex = IPAddress.NetworkToHostOrder(folderIndex);

                    // blockSize counts down the bytes read after the size field, so it can test
                    // whether optional fields remain below.
                    blockSize -= 6;

                    AudioFile2 region = new AudioFile2();

                    // Channel is the region's position in the file, and Number keeps the folder
                    // index it points to.
                    region.Channel = index;
                    region.FileName = folders[folderIndex].Name;
                    region.FolderPath = folders[folderIndex].FolderPath;
                    region.Number = folderIndex;
                    region.Color = 0;
                    region.Duration = 0;

                    reader.ReadByte();
                    reader.ReadInt16();

                    // The nested header's size covers its own 16-bit value, which is why
                    // skipLength - 2 bytes remain to skip after reading that value.
                    int skipLength = reader.ReadInt32();
                    if (bigEndian)
                        skipLength = IPAddress.NetworkToHostOrder(skipLength);

                    reader.ReadInt16();
                    reader.ReadBytes(skipLength - 2);

                    // 7 is the byte, the 16-bit value and the 32-bit size of the nested header.
                    blockSize -= (7 + skipLength);

                    // Duration and colour are present only when bytes remain in the record and
                    // FormatID is one of the three listed; otherwise both stay 0.
                    if (blockSize > 0 &&
                            (FormatID == "SGEN_MF" ||
                                FormatID == "1_3_3" ||
                                FormatID.Equals("SGEN4_MF"))) {
                        // The double is byte-swapped for big-endian files, like the integers.
                        long durationBits = reader.ReadInt64();
                        if (bigEndian)
                            durationBits = IPAddress.NetworkToHostOrder(durationBits);
                        region.Duration = BitConverter.Int64BitsToDouble(durationBits);
                        value = reader.ReadInt32();
                        if (bigEndian)
                            value = IPAddress.NetworkToHostOrder(value);

                        region.Color = value;

                        // Three further 32-bit values are read past and not kept.
                        value = reader.ReadInt32();
                        if (bigEndian)
                            value = IPAddress.NetworkToHostOrder(value);

                        value = reader.ReadInt32();
                        if (bigEndian)
                            value = IPAddress.NetworkToHostOrder(value);

                        value = reader.ReadInt32();
                        if (bigEndian)
                            value = IPAddress.NetworkToHostOrder(value);
                    }

                    // A trailing 9-byte header is read past before the position is reset to the
                    // computed end of the record.
                    reader.ReadByte();
                    reader.ReadInt16();
                    reader.ReadInt32();
                    reader.ReadInt16();

                    pendingRegionClips.Add(region);
                    reader.BaseStream.Position = nextPosition;
                }

            } catch (Exception ex) {
                // The method logs and returns, and regions added before the failure stay in
                // pendingRegionClips.
                Fire_WriteLog(this, "unknownbinfile", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads one block of tracks, each holding its own clip records, and adds a Track with its
        /// clips to midiTracks. Clip timing comes in one of two encodings: for the FormatID values
        /// listed below, a fixed 8-byte edit-in position; for every other value, four code bytes
        /// followed by variable-width byte groups that give a sample length. Any exception is
        /// logged under its own key and stops the read.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadTracks2(BinaryReader reader, long offset, bool bigEndian) {
            int trackCount = 0;
            int trackRemaining = 0;
            int clipRemaining = 0;
            int consumed = 0;

            long clipStart = 0;

            byte startCode = 0;
            byte offsetCode = 0;
            byte lengthCode = 0;
            byte spareCode = 0;
            byte b = 0;

            double value = 0;

            int startBytes = 0;
            int offsetLowBytes = 0;
            int offsetHighBytes = 0;
            int lengthBytes = 0;

            try {
                reader.BaseStream.Position = offset;

                reader.ReadByte();
                reader.ReadInt16();
                reader.ReadInt32();
                reader.ReadInt16();

                trackCount = reader.ReadInt32();
                if (bigEndian)
                    trackCount = IPAddress.NetworkToHostOrder(trackCount);

                for (int trackIndex = 0; trackIndex < trackCount; trackIndex++) {
                    Track track = new Track();
                    // Tracks are numbered one past the current size of auxTracks; NrOld and NrOrig
                    // start equal to Nr.
                    track.Nr = (auxTracks.Count + 1);
                    track.NrOld = track.Nr;
                    track.NrOrig = track.Nr;
                    track.TrackType = 1;

                    // The track header's marker and the 16-bit values read into flags are not used
                    // further.
                    byte marker = reader.ReadByte();
                    short flags = reader.ReadInt16();

                    trackRemaining = reader.ReadInt32();
                    if (bigEndian)
                        trackRemaining = IPAddress.NetworkToHostOrder(trackRemaining);

                    flags = reader.ReadInt16();

                    int nameLength = reader.ReadInt32();
                    if (bigEndian)
                        nameLength = IPAddress.NetworkToHostOrder(nameLength);

                    byte[] nameBytes = reader.ReadBytes(nameLength);
                    string name;

                    // Both branches decode the name as UTF-8; byte order does not change string
                    // decoding.
                    if (bigEndian)
                        name = Encoding.UTF8.GetString(nameBytes);
                    else
                        name = Encoding.UTF8.GetString(nameBytes);

                    track.Name = name;

                    int clipCount = reader.ReadInt32();
                    if (bigEndian)
                        clipCount = IPAddress.NetworkToHostOrder(clipCount);

                    // 10 is the 16-bit value, the 32-bit name length and the 32-bit clip count
                    // read after the track size.
                    trackRemaining -= 10;

                    trackRemaining -= nameLength;

                    for (int clipIndex = 0; clipIndex < clipCount; clipIndex++) {
                        Clip clip = new Clip();
                        // Every clip inherits the name of the track it belongs to.
                        clip.Name = track.Name;

                        reader.ReadByte();
                        reader.ReadInt16();

                        // clipRemaining is the clip record's size. After the fields below are
                        // subtracted, the remainder is skipped so the reader stops at the next
                        // clip.
                        clipRemaining = reader.ReadInt32();
                        if (bigEndian)
                            clipRemaining = IPAddress.NetworkToHostOrder(clipRemaining);

                        reader.ReadInt16();

                        trackRemaining -= 9;

                        // The 2 covers the 16-bit value just read after the size field.
                        clipRemaining -= 2;

                        // A nested 9-byte header inside the clip is read past.
                        reader.ReadByte();
                        reader.ReadInt16();
                        reader.ReadInt32();
                        reader.ReadInt16();

                        trackRemaining -= 9;

                        clipRemaining -= 9;
                        
                        // clipStart records where the clip's fields begin but is not used by the
                        // code below.
                        clipStart = reader.BaseStream.Position;
                        reader.ReadByte();
                        // Any non-zero byte marks the clip as locked.
                        byte lockedByte = reader.ReadByte();
                        clip.Locked = (lockedByte != 0) ? true : false;

                        trackRemaining -= 2;
                        clipRemaining -= 2;
                        
                        // The 32-bit clip id is stored as is, after any byte swap.
                        int clipId = reader.ReadInt32();
                        if (bigEndian)
                            clipId = IPAddress.NetworkToHostOrder(clipId);

                        clip.Id = clipId;

                        // A single byte follows the id; 5 is the id plus this byte.
                        reader.ReadByte();

                        trackRemaining -= 5;

                        clipRemaining -= 5;

                        long editIn = 0;

                        // For these FormatID values the edit-in position takes a fixed 8 bytes.
                        if (FormatID.Equals("SGEN_MF") ||
                            FormatID.Equals("1_3_3") ||
                            FormatID.Equals("SGEN4_MF") ||
                            FormatID.Equals("4_1_0_MF")) {

                            // Big-endian files store it as a 64-bit value. Little-endian files are
                            // read as a 32-bit value followed by 4 bytes that are not kept, so
                            // both paths consume 8 bytes.
                            if (bigEndian) {
                                editIn = reader.ReadInt64();
                                editIn = IPAddress.NetworkToHostOrder(editIn);
                                clip.EditInSamples = editIn;                            

                            } else {
                                editIn = reader.ReadInt32();
                                clip.EditInSamples = editIn;                            
                                
                                reader.ReadInt32();
                            }


                            trackRemaining -= 8;

                            clipRemaining -= 8;
                        } else {
                            // For other formats four code bytes describe three byte groups.
                            // Big-endian files store the code bytes reversed.
                            if (bigEndian) {
                                spareCode = reader.ReadByte();
                                lengthCode = reader.ReadByte();
                                offsetCode = reader.ReadByte();
                                startCode = reader.ReadByte();
                            } else {
                                startCode = reader.ReadByte();
                                offsetCode = reader.ReadByte();
                                lengthCode = reader.ReadByte();
                                spareCode = reader.ReadByte();
                            }

                            trackRemaining -= 4;
                            clipRemaining -= 4;

                            // The high nibble of startCode is the byte count of the start group.
                            // Codes from 0x00 to 0x0F, and any code above 0x50, read no start
                            // bytes.
                            if (startCode >= 0 && startCode <= 0x0F) {
                                startBytes = 0;

                            } else if (startCode >= 0x10 && startCode <= 0x1F) {
                                startCode -= 0x10;
                                startBytes = 1;

                            } else if (startCode >= 0x20 && startCode <= 0x2F) {
                                startCode -= 0x20;
                                startBytes = 2;

                            } else if (startCode >= 0x30 && startCode <= 0x3F) {
                                startCode -= 0x30;
                                startBytes = 3;

                            } else if (startCode >= 0x40 && startCode <= 0x50) {
                                startCode -= 0x40;
                                startBytes = 4;

                            } else {
                                startBytes = 0;
                            }

                            value = 0;

                            // Start bytes are accumulated little-endian, but value is reset to
                            // zero before the next group, so they only advance the reader.
                            for (int byteIndex = 0; byteIndex < startBytes; byteIndex++) {
                                b = reader.ReadByte();

                                trackRemaining--;
                                clipRemaining--;
                                consumed--;

                                if (byteIndex == 0)
                                    value += b;
                                else if (byteIndex == 1)
                                    value += (b * 0x100);
                                else if (byteIndex == 2)
                                    value += (b * 0x10000);
                                else if (byteIndex == 3) value += (b * 0x1000000);
                            }


                            // offsetCode packs two widths: the low nibble counts the first group
                            // and the high nibble the second. For example, 0x12 reads 2 bytes and
                            // then 1 byte.
                            if (offsetCode >= 0 && offsetCode <= 0x0F) {
                                offsetLowBytes = 0;
                                offsetHighBytes = 0;
                            } else if (offsetCode >= 0x10 && offsetCode <= 0x1F) {
                                offsetLowBytes = offsetCode - 0x10;
                                offsetHighBytes = 1;
                            } else if (offsetCode >= 0x20 && offsetCode <= 0x2F) {
                                offsetLowBytes = offsetCode - 0x20;
                                offsetHighBytes = 2;
                            } else if (offsetCode >= 0x30 && offsetCode <= 0x3F) {
                                offsetLowBytes = offsetCode - 0x30;
                                offsetHighBytes = 3;
                            } else if (offsetCode >= 0x40 && offsetCode <= 0x50) {
                                offsetLowBytes = offsetCode - 0x40;
                                offsetHighBytes = 4;
                            } else {
                                offsetLowBytes = 0;
                                offsetHighBytes = 0;
                            }


                            value = 0;

                            // Offset bytes are read and counted against the remaining sizes, but
                            // not added to value.
                            for (int byteIndex = 0; byteIndex < offsetLowBytes; byteIndex++) {
                                b = reader.ReadByte();

                                trackRemaining--;
                                clipRemaining--;
                                consumed--;


                            }

                            for (int byteIndex = 0; byteIndex < offsetHighBytes; byteIndex++) {

                                b = reader.ReadByte();

                                trackRemaining--;
                                clipRemaining--;
                                consumed--;
                            }

                            // lengthCode gives the width of the length directly, from 0 to 4
                            // bytes; any other code reads nothing.
                            switch (lengthCode) {
                                case 0:
                                    lengthBytes = 0;
                                    break;
                                case 1:
                                    lengthBytes = 1;
                                    break;
                                case 2:
                                    lengthBytes = 2;
                                    break;
                                case 3:
                                    lengthBytes = 3;
                                    break;
                                case 4:
                                    lengthBytes = 4;
                                    break;
                                default:
                                    lengthBytes = 0;
                                    break;
                            }

                            // value is still zero here, so the length is just these bytes in
                            // little-endian order. For example, with 3 bytes 0x00, 0x10, 0x02: 0 +
                            // 0x10 * 0x100 + 0x02 * 0x10000 = 135168.
                            for (int byteIndex = 0; byteIndex < lengthBytes; byteIndex++) {
                                b = reader.ReadByte();

                                trackRemaining--;
                                clipRemaining--;
                                consumed--;

                                switch (byteIndex) {
                                    case 0:
                                        value += b;
                                        break;

                                    case 1:
                                        value += (b * 0x100);
                                        break;

                                    case 2:
                                        value += (b * 0x10000);
                                        break;

                                    case 3:
                                        value += (b * 0x1000000);
                                        break;
                                }
                            }

                            // Only this encoding sets DurationSamples; the fixed 8-byte path sets
                            // EditInSamples instead.
                            clip.DurationSamples = (long) value; // LengthOfAudio
                        }

                        // Three trailing bytes (a byte and a 16-bit value) close the parsed part
                        // of the clip.
                        reader.ReadByte();
                        reader.ReadInt16(); 

                        trackRemaining -= 3;

                        clipRemaining -= 3;

                        // Skips the unread tail of the clip record. If the subtractions made
                        // clipRemaining negative, ReadBytes throws and the catch below ends the
                        // read.
                        reader.ReadBytes(clipRemaining); // Next Clip

                        track.AddClip(clip);
                    }

                    // Both counters are cleared before the next track; the next track and clip
                    // headers set them again.
                    trackRemaining = 0;
                    clipRemaining = 0;

                    midiTracks.Add(track);
                }

            } catch (Exception ex) {
                // Failures here are logged under a different key from the envelope and region
                // readers, followed by the exception text.
                Fire_WriteLog(this, "errorinaudioclips", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads the file at path into a new MemoryStream, XOR-ing every byte with a running byte
        /// key. Folder is set to the file's directory as a side effect. On any exception the error
        /// is logged and null is returned, so callers must check for null before parsing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private MemoryStream DecryptFile(string path) {
            try {
                byte[] buffer = new byte[0x100];
                byte step;
                byte key = 0;

                FileInfo file = new FileInfo(path);
                Folder = file.DirectoryName;

                BinaryReader reader = new BinaryReader(file.Open(FileMode.Open, FileAccess.Read, FileShare.Read));

                MemoryStream output = new MemoryStream();

                // The file is processed in 256-byte chunks; the last chunk may be shorter, and an
                // empty array marks the end of the stream.
                buffer = reader.ReadBytes(0x100);
                // The key step is the difference of bytes 25 and 24 of the first chunk, wrapping
                // in byte arithmetic. For example, 0x10 and 0x15 give a step of 5. A file shorter
                // than 26 bytes throws here and leads to the null result.
                step = (byte) (buffer[25] - buffer[24]);

                while (buffer.Length > 0) {
                    // With step 0 the key would stay 0 and XOR would change nothing, so chunks are
                    // copied as read.
                    if (step != 0) {
                        // The key starts at 0 and keeps running across chunk boundaries, wrapping
                        // modulo 256. With step 5, byte 52 of the file is XOR-ed with 52 * 5 mod
                        // 256 = 4.
                        for (int index = 0; index < buffer.Length; index++) {
                            buffer[index] ^= key;
                            key += step;
                        }
                    }

                    output.Write(buffer, 0, buffer.Length);
                    buffer = reader.ReadBytes(0x100);
                }

                reader.Close();
                // Writing leaves the stream's Position at the end of the data, so readers must
                // seek before parsing it.
                return output;
            } catch (Exception ex) {
                Fire_WriteLog(this, "errorunscramblingpt7datafiles", true);
                Fire_WriteLog(this, ex.Message, true);
                return null;
            }
        }
        #endregion

        #region Fades
        /// <summary>
        /// Converts a percentage-style value to a ratio: 1 - value / 100. For example, 25 gives
        /// 0.75, 0 gives 1, and 100 gives 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        double ToGainRatio(long value) {
            double result = 0;

            result = (((double) value) * -0.01);
            result = 1 + result;

            return result;
        }

        /// <summary>
        /// Inverse of ToGainRatio: 100 - ratio * 100, rounded by Convert.ToInt32, which rounds
        /// halves to even. For example, 0.75 gives 25.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        int ToPercent(double ratio) {
            int result = 0;

            result = System.Convert.ToInt32(((ratio * -100) + 100));
            return result;
        }

        /// <summary>
        /// Buckets a fade parameter into an internal fade id chosen by the format string. The ids
        /// are the ones ConvertFade understands, and unknown formats or unmatched values map to 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override int MapFadeToInternalId(string aFormat, double aParameter) {
            // The readers pass "f" and the fade byte Save writes (Alpha): f0 is the SA family,
            // f1 the SGEN family that has Alpha +1 in ConvertFade.
            if (aFormat.Equals("SA") || aFormat.Equals("f0")) {
                // In the SA family, negative parameters map to 11 to 17 and positive ones to 21 to
                // 27, with larger magnitudes giving higher ids. For example, -3000 gives 15, and
                // ConvertFade turns 15 back into Power -3000.
                if (aParameter < -9001) return 17;
                else if (aParameter >= -9001 && aParameter <= -4001) return 16;
                else if (aParameter >= -4000 && aParameter <= -2501) return 15;
                else if (aParameter >= -2500 && aParameter <= -1251) return 14;
                else if (aParameter >= -1250 && aParameter <= -901) return 13;
                else if (aParameter >= -900 && aParameter <= -701) return 12;
                else if (aParameter >= -700 && aParameter <= -401) return 11;
                else if (aParameter >= -401 && aParameter <= 400) return 0;
                else if (aParameter >= 401 && aParameter <= 700) return 21;
                else if (aParameter >= 701 && aParameter <= 900) return 22;
                else if (aParameter >= 901 && aParameter <= 1250) return 23;
                else if (aParameter >= 1251 && aParameter <= 2500) return 24;
                else if (aParameter >= 2501 && aParameter <= 4000) return 25;
                else if (aParameter >= 4001 && aParameter <= 9000) return 26;
                else if (aParameter > 9000) return 27;

                else return 0;
            } else if (aFormat.Equals("SGEN") || aFormat.Equals("SGEN4") || aFormat.Equals("f1")) {
                // The SGEN family uses 41 to 47 for negative parameters and 31 to 37 for positive
                // ones, which ConvertFade maps with Alpha +1.
                if (aParameter < -9001) return 47;
                else if (aParameter >= -9001 && aParameter <= -4001) return 46;
                else if (aParameter >= -4000 && aParameter <= -2501) return 45;
                else if (aParameter >= -2500 && aParameter <= -1251) return 44;
                else if (aParameter >= -1250 && aParameter <= -901) return 43;
                else if (aParameter >= -900 && aParameter <= -701) return 42;
                else if (aParameter >= -700 && aParameter <= -401) return 41;
                else if (aParameter >= -401 && aParameter <= 400) return 0;
                else if (aParameter >= 401 && aParameter <= 700) return 31;
                else if (aParameter >= 701 && aParameter <= 900) return 32;
                else if (aParameter >= 901 && aParameter <= 1250) return 33;
                else if (aParameter >= 1251 && aParameter <= 2500) return 34;
                else if (aParameter >= 2501 && aParameter <= 4000) return 35;
                else if (aParameter >= 4001 && aParameter <= 9000) return 36;
                else if (aParameter > 9000) return 37;

                else return 0;
            } else if (aFormat.Equals("2_0_0")) {
                // These formats store discrete steps from -3 to 3 instead of ranges. Steps map
                // onto the odd ids 13, 15, 17 and 23, 25, 27.
                if (aParameter == 0) return 0;
                else if (aParameter == -1) return 13;
                else if (aParameter == -2) return 15;
                else if (aParameter == -3) return 17;
                else if (aParameter == 1) return 23;
                else if (aParameter == 2) return 25;
                else if (aParameter == 3) return 27;

                else return 0;
            } else if (aFormat.Equals("2_0_0_MF")) {
                if (aParameter == 0) return 0;
                else if (aParameter == -1) return 13;
                else if (aParameter == -2) return 15;
                else if (aParameter == -3) return 17;
                else if (aParameter == 1) return 23;
                else if (aParameter == 2) return 25;
                else if (aParameter == 3) return 27;

                else return 0;
            } else if (aFormat.Equals("2_0_3_S_SPNL")) {
                // Here the signs are mirrored relative to SA: negative parameters give 21 to 27
                // and positive ones 11 to 17. For example, -3000 gives 25, which ConvertFade turns
                // into Power +3000.
                if (aParameter < -9001) return 27;
                else if (aParameter >= -9001 && aParameter <= -4001) return 26;
                else if (aParameter >= -4000 && aParameter <= -2501) return 25;
                else if (aParameter >= -2500 && aParameter <= -1251) return 24;
                else if (aParameter >= -1250 && aParameter <= -901) return 23;
                else if (aParameter >= -900 && aParameter <= -701) return 22;
                else if (aParameter >= -700 && aParameter <= -401) return 21;
                else if (aParameter >= -401 && aParameter <= 400) return 0;
                else if (aParameter >= 401 && aParameter <= 700) return 11;
                else if (aParameter >= 701 && aParameter <= 900) return 12;
                else if (aParameter >= 901 && aParameter <= 1250) return 13;
                else if (aParameter >= 1251 && aParameter <= 2500) return 14;
                else if (aParameter >= 2501 && aParameter <= 4000) return 15;
                else if (aParameter >= 4001 && aParameter <= 9000) return 16;
                else if (aParameter > 9000) return 17;

                else return 0;
            } else if (aFormat.Equals("2_0_3_S_HYBD")) {
                // Same discrete step mapping as 2_0_0, with the positive cases tested first.
                if (aParameter == 0) return 0;
                else if (aParameter == 1) return 23;
                else if (aParameter == 2) return 25;
                else if (aParameter == 3) return 27;
                else if (aParameter == -1) return 13;
                else if (aParameter == -2) return 15;
                else if (aParameter == -3) return 17;

                else return 0;
            }

            else return 0;
        }

        /// <summary>
        /// Sets Alpha and Power on the fade from its Id. Ids 11 to 17 and 21 to 27 give Alpha 0,
        /// and ids 31 to 37 and 41 to 47 give Alpha +1. The teens and forties are negative Power,
        /// the twenties and thirties positive. Each Power value falls inside the
        /// MapFadeToInternalId band that produces the same id for the SA and SGEN families.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ConvertFade(Fade aFade) {
            switch (aFade.Id) {
                // Magnitudes rise in the same order in every group: 600, 800, 1000, 1500, 3000,
                // 5000, 10000.
                case 11:
                    aFade.Alpha = 0;
                    aFade.Power = -600;
                    break;
                case 12:
                    aFade.Alpha = 0;
                    aFade.Power = -800;
                    break;
                case 13:
                    aFade.Alpha = 0;
                    aFade.Power = -1000;
                    break;
                case 14:
                    aFade.Alpha = 0;
                    aFade.Power = -1500;
                    break;
                case 15:
                    aFade.Alpha = 0;
                    aFade.Power = -3000;
                    break;
                case 16:
                    aFade.Alpha = 0;
                    aFade.Power = -5000;
                    break;
                case 17:
                    aFade.Alpha = 0;
                    aFade.Power = -10000;
                    break;
                // The single-digit ids 1, 2, 3, 4, 5 and 7 share cases with ids from the twenties
                // and thirties.
                case 5:
                case 21:
                    aFade.Alpha = 0;
                    aFade.Power = +600;
                    break;
                case 22:
                    aFade.Alpha = 0;
                    aFade.Power = +800;
                    break;
                case 23:
                    aFade.Alpha = 0;
                    aFade.Power = +1000;
                    break;
                case 24:
                    aFade.Alpha = 0;
                    aFade.Power = +1500;
                    break;
                case 25:
                    aFade.Alpha = 0;
                    aFade.Power = +3000;
                    break;
                case 26:
                    aFade.Alpha = 0;
                    aFade.Power = +5000;
                    break;
                case 27:
                    aFade.Alpha = 0;
                    aFade.Power = +10000;
                    break;
                case 3:
                case 31:
                    aFade.Alpha = +1;
                    aFade.Power = +600;
                    break;
                case 1:
                case 32:
                    aFade.Alpha = +1;
                    aFade.Power = +800;
                    break;
                case 7:
                case 33:
                    aFade.Alpha = +1;
                    aFade.Power = 1000;
                    break;
                case 4:
                case 34:
                    aFade.Alpha = +1;
                    aFade.Power = +1500;
                    break;
                case 35:
                    aFade.Alpha = +1;
                    aFade.Power = +3000;
                    break;
                case 2:
                case 36:
                    aFade.Alpha = +1;
                    aFade.Power = +5000;
                    break;
                case 37:
                    aFade.Alpha = +1;
                    aFade.Power = +10000;
                    break;
                case 41:
                    aFade.Alpha = +1;
                    aFade.Power = -600;
                    break;
                case 42:
                    aFade.Alpha = +1;
                    aFade.Power = -800;
                    break;
                case 43:
                    aFade.Alpha = +1;
                    aFade.Power = -1000;
                    break;
                case 44:
                    aFade.Alpha = +1;
                    aFade.Power = -1500;
                    break;
                case 45:
                    aFade.Alpha = +1;
                    aFade.Power = -3000;
                    break;
                case 46:
                    aFade.Alpha = +1;
                    aFade.Power = -5000;
                    break;
                case 47:
                    aFade.Alpha = +1;
                    aFade.Power = -10000;
                    break;
                // Any other id, including 0 and 6, is normalised to 0 with neutral Alpha and
                // Power, so the fade ends in a known state.
                default:
                    aFade.Alpha = 0;
                    aFade.Power = 0;
                    aFade.Id = 0;
                    break;
            }
        }
        #endregion
    }
}
