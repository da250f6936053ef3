/*
 * Reads header fields of a big-endian chunked audio file into the inherited AudioFormat
 * properties, and can write a zero-filled file of a requested size. GetInfo scans from a start
 * offset for a recognized four-character chunk identifier and handles that chunk. It then computes
 * where the next chunk begins and calls itself there, so a chain of recursive calls walks the file
 * one chunk at a time. _NumSampleFrames carries the frame count from one call to a later one.
 * Chunk sizes and most numeric fields pass through IPAddress.NetworkToHostOrder to turn big-endian
 * values into host order. CreateDummy sizes silent output from DataSize, BitRate and Channels,
 * writes it in batches and then patches a length field near the start.
 */
using System;
using System.IO;
using System.Text;
using System.Net;

namespace BraviBex.Audio_Formats
{
    /// <summary>
    /// Summary description for AIFF.
    /// </summary>
    public class AIFF : AudioFormat
    {
        public const int FORMAT_TAG = 4;
        /// <summary>
        /// Resolved from the string table once, when the type is first used.
        /// </summary>
        public static string FORMAT_DESCRIPTION = StringTable.Strings.Lookup(78464);

        /// <summary>
        /// Set while parsing one chunk and read while parsing a later chunk in a different
        /// recursive GetInfo call, so it must live on the instance rather than as a local.
        /// </summary>
        private uint _NumSampleFrames;
        private short _Packed;

        /// <summary>
        /// Filled by GetInfo from the first 16-bit value after the size of the chunk handled by the
        /// last branch.
        /// </summary>
        public short Packed { get => _Packed; set => _Packed = value; }

        /// <summary>
        /// Does nothing when aPosition is zero or negative, or when fewer than nine bytes remain
        /// from aPosition. Each recursive call has its own try block, so a failed read, such as
        /// running past the end, ends only that call silently; the caller keeps the properties
        /// already set and goes on with its remaining checks.
        /// </summary>
        public override void GetInfo(BinaryReader aReader, long aPosition)
        {
            int trackInfoSize = 0;
            short noteCode = 0;
            uint value = 0;
            long position = 0;
            long originalPosition = 0;
            int markersCount = 0;
            byte[] bytes;
            string s = string.Empty;

            if (aPosition <= 0)
                return;

            if (aReader.BaseStream.Length <= (aPosition + 8))
                return;

            // Read Chunksize
            aReader.BaseStream.Position = aPosition;
            // originalPosition is the scan cursor: it starts at aPosition and moves forward one
            // byte per pass unless a sized chunk is matched.
            originalPosition = aPosition;
            try
            {
                // Each pass reads four bytes at the cursor. If the end of the stream is reached
                // without a match, s keeps the last bytes read, which may be fewer than four.
                do
                {
                    // Read and make a string from RIFF
                    bytes = aReader.ReadBytes(4);
                    // Upper-casing makes the identifier comparison ignore letter case.
                    s = Encoding.UTF8.GetString(bytes).ToUpper();

                    // For these three identifiers the cursor is set one byte short of the end of
                    // the sized chunk, so the increment below lands exactly on the byte after it.
                    // For example, a size of 100 read with the stream at 12 sets the cursor to
                    // 111, then 112. For the seven identifiers that break, the stream stays just
                    // past the identifier, where each branch below starts by reading the size.
                    if (s == StringTable.Strings.Lookup(78200) || s == StringTable.Strings.Lookup(78212) || s == StringTable.Strings.Lookup(78224))
                    {
                        // Read data's size
                        trackInfoSize = aReader.ReadInt32();
                        // make it right
                        trackInfoSize = IPAddress.NetworkToHostOrder(trackInfoSize);
                        originalPosition = position = (aReader.BaseStream.Position + trackInfoSize) - 1;
                    }
                    else if (s == StringTable.Strings.Lookup(78236) || s == StringTable.Strings.Lookup(78248) ||
                        s == StringTable.Strings.Lookup(78260) || s == StringTable.Strings.Lookup(78272) ||
                        s == StringTable.Strings.Lookup(78284) || s == StringTable.Strings.Lookup(78296) ||
                        s == StringTable.Strings.Lookup(78308))
                        break;
                    // Reached for sized chunks and unrecognized bytes alike, so unknown regions
                    // are scanned one byte at a time; the seek makes the next ReadBytes start at
                    // the cursor.
                    originalPosition++;
                    aReader.BaseStream.Position = originalPosition;
                } while (originalPosition < aReader.BaseStream.Length);

                // Reads this chunk's size and sets the next-chunk offset just past its body. It
                // then reads a four-character sub-identifier that picks one of two layouts, and s
                // holds that sub-identifier for the checks after this block.
                if (s == StringTable.Strings.Lookup(78320))
                {
                    // Read data's size
                    trackInfoSize = aReader.ReadInt32();
                    // make it right
                    trackInfoSize = IPAddress.NetworkToHostOrder(trackInfoSize);
                    // For example, with the stream at 20 after the size field and a size of 50,
                    // the next chunk is taken to start at 70.
                    originalPosition = position = aReader.BaseStream.Position + trackInfoSize;

                    bytes = aReader.ReadBytes(4);
                    s = Encoding.UTF8.GetString(bytes).ToUpper();

                    if (s == StringTable.Strings.Lookup(78332))
                    {
                        // Fixed-width fields follow: text of 64, 192, 32, 32, 10 and 8 bytes, two
                        // 32-bit values, a 63-byte array and 189 skipped bytes, 598 bytes after
                        // the sub-identifier in all. Text is decoded as UTF-8 without trimming, so
                        // any zero padding stays in the strings.
                        bytes = aReader.ReadBytes(64);
                        BWFDescriptionPart1 = Encoding.UTF8.GetString(bytes);
                        bytes = aReader.ReadBytes(192);
                        BWFDescriptionPart2 = Encoding.UTF8.GetString(bytes);
                        bytes = aReader.ReadBytes(32);
                        BWFOriginator = Encoding.UTF8.GetString(bytes);
                        bytes = aReader.ReadBytes(32);
                        BWFOriginatorReference = Encoding.UTF8.GetString(bytes);
                        bytes = aReader.ReadBytes(10);
                        BWFDate = Encoding.UTF8.GetString(bytes);
                        bytes = aReader.ReadBytes(8);
                        BWFTime = Encoding.UTF8.GetString(bytes);
                        BWFTimeRefHig = aReader.ReadInt32();
                        BWFTimeRefLow = aReader.ReadInt32();
                        BWFSMPTE = aReader.ReadBytes(63);
                        // These skipped bytes only move the stream; the recursive call below seeks
                        // to originalPosition either way.
                        aReader.ReadBytes(189);
                    }
                    else if (s == StringTable.Strings.Lookup(78344))
                    {
                        // A further identifier follows. When it matches, the next-chunk offset
                        // moves to the end of that nested sub-chunk instead of the end of the
                        // outer chunk.
                        bytes = aReader.ReadBytes(4);
                        s = Encoding.UTF8.GetString(bytes).ToUpper();
                        if (s == StringTable.Strings.Lookup(78356))
                        {
                            trackInfoSize = aReader.ReadInt32();
                            trackInfoSize = IPAddress.NetworkToHostOrder(trackInfoSize);
                            originalPosition = position = aReader.BaseStream.Position + trackInfoSize;
                        }
                    }
                    // Continues at the next chunk. A zero offset, or one with fewer than nine
                    // bytes left after it, makes that call return at once and ends the chain.
                    GetInfo(aReader, originalPosition);
                }

                if (s == StringTable.Strings.Lookup(78368))
                {
                    // Read data's size
                    trackInfoSize = aReader.ReadInt32();
                    // make it right
                    trackInfoSize = IPAddress.NetworkToHostOrder(trackInfoSize);
                    originalPosition = position = aReader.BaseStream.Position + trackInfoSize;

                    // Same fixed layout as the sub-identifier case above, but it starts right
                    // after the size field, with no sub-identifier before it.
                    bytes = aReader.ReadBytes(64);
                    BWFDescriptionPart1 = Encoding.UTF8.GetString(bytes);
                    bytes = aReader.ReadBytes(192);
                    BWFDescriptionPart2 = Encoding.UTF8.GetString(bytes);
                    bytes = aReader.ReadBytes(32);
                    BWFOriginator = Encoding.UTF8.GetString(bytes);
                    bytes = aReader.ReadBytes(32);
                    BWFOriginatorReference = Encoding.UTF8.GetString(bytes);
                    bytes = aReader.ReadBytes(10);
                    BWFDate = Encoding.UTF8.GetString(bytes);
                    bytes = aReader.ReadBytes(8);
                    BWFTime = Encoding.UTF8.GetString(bytes);
                    BWFTimeRefHig = aReader.ReadInt32();
                    BWFTimeRefLow = aReader.ReadInt32();
                    BWFSMPTE = aReader.ReadBytes(63);
                    aReader.ReadBytes(189);
                    GetInfo(aReader, originalPosition);
                }

                if ((s == StringTable.Strings.Lookup(78380)))
                {
                    // The chunk body is skipped; only the four bytes after its size are read and
                    // discarded.
                    trackInfoSize = aReader.ReadInt32();
                    trackInfoSize = IPAddress.NetworkToHostOrder(trackInfoSize);
                    originalPosition = position = aReader.BaseStream.Position + trackInfoSize;
                    aReader.ReadInt32();
                    GetInfo(aReader, originalPosition);
                }

                if ((s == StringTable.Strings.Lookup(78392)))
                {
                    // SAMPLE DATA
                    // Read data's size
                    int value1 = aReader.ReadInt32();
                    // DataSize briefly holds this chunk's size, used here only to find the next
                    // chunk; the branch further down that sets DataStart replaces it.
                    DataSize = IPAddress.NetworkToHostOrder(value1);	// Chunk size

                    // Position to next chunk
                    originalPosition = position = aReader.BaseStream.Position + DataSize;

                    // The 16-bit channel count is narrowed to a byte, so values above 255 wrap.
                    Int16 value16 = aReader.ReadInt16();
                    value16 = IPAddress.NetworkToHostOrder(value16);
                    Channels = (byte)value16;
                    _NumSampleFrames = aReader.ReadUInt32();
                    // Read as unsigned, swapped through the int overload and cast back, which
                    // keeps all 32 bits.
                    _NumSampleFrames = (uint)IPAddress.NetworkToHostOrder((int)_NumSampleFrames);
                    ushort uvalue16 = aReader.ReadUInt16();
                    uvalue16 = (ushort)IPAddress.NetworkToHostOrder((short)uvalue16);
                    // Bits per sample are stored in BitRate.
                    BitRate = uvalue16;
                    // The next four bytes are read as a skipped byte, a scaling byte and a 16-bit
                    // value. Any later bytes of this chunk are not read; the recursive call seeks
                    // past them.
                    aReader.ReadByte();
                    byte rate = aReader.ReadByte();
                    ushort rate1 = aReader.ReadUInt16();
                    rate1 = (ushort)IPAddress.NetworkToHostOrder((short)rate1);
                    // rate scales rate1 by a power of two: 11 gives one eighth, 12 a quarter, 13 a
                    // half, 15 double and 16 four times, while 14 and any unlisted value keep
                    // rate1. For example, rate 15 with rate1 48000 gives 96000, and rate 12 with
                    // rate1 44100 gives 11025. Convert.ToUInt32 rounds a fractional product to the
                    // nearest integer, with ties going to even.
                    switch (rate)
                    {
                        case 11:
                            SampleRate = Convert.ToUInt32(rate1 * 0.125); break;
                        case 12:
                            SampleRate = Convert.ToUInt32(rate1 * 0.25); break;
                        case 13:
                            SampleRate = Convert.ToUInt32(rate1 * 0.5); break;
                        case 14:
                            SampleRate = Convert.ToUInt32(rate1); break;
                        case 15:
                            SampleRate = Convert.ToUInt32(rate1 * 2); break;
                        case 16:
                            SampleRate = Convert.ToUInt32(rate1 * 4); break;
                        default:
                            SampleRate = Convert.ToUInt32(rate1); break;
                    }
                    GetInfo(aReader, originalPosition);
                }

                if ((s == StringTable.Strings.Lookup(78404)))
                {
                    // SSND CHUNK

                    // Read Chunksize
                    // Read data's size
                    originalPosition = aReader.BaseStream.Position; ;
                    // Three big-endian 32-bit values follow the identifier: the chunk size, an
                    // offset and a block size. DataStart is the position right after these 12
                    // bytes.
                    int value1 = aReader.ReadInt32();
                    int value2 = aReader.ReadInt32();
                    int value3 = aReader.ReadInt32();
                    DataOffset = IPAddress.NetworkToHostOrder(value2);
                    BlockSize = (uint)IPAddress.NetworkToHostOrder(value3);
                    DataStart = aReader.BaseStream.Position;
                    // For example, a chunk size of 1008 with offset 0 gives DataSize 1000; with
                    // offset 4 it gives 996.
                    DataSize = IPAddress.NetworkToHostOrder(value1) - 8; // size of data is minus offset and blocksize
                    if (DataOffset > 0)
                        DataSize = DataSize - DataOffset;
                    // Uses _NumSampleFrames from an earlier recursive call; if the frame-count
                    // chunk has not been handled yet, the field's current value is used. No
                    // recursive call follows, so this call examines no later chunk.
                    SampleCount = _NumSampleFrames * Channels;
                }

                if ((s == StringTable.Strings.Lookup(78416)))
                {
                    // Sound Designer II miscellaneous data field
                    // Read data's size
                    trackInfoSize = aReader.ReadInt32();
                    trackInfoSize = IPAddress.NetworkToHostOrder(trackInfoSize);
                    // The chunk is skipped whole by continuing at the offset just past its body.
                    originalPosition = position = aReader.BaseStream.Position + trackInfoSize;
                    GetInfo(aReader, originalPosition);
                }

                if ((s == StringTable.Strings.Lookup(78428)))
                {
                    // MARKER SIZE
                    // Read data's size
                    trackInfoSize = aReader.ReadInt32();
                    trackInfoSize = IPAddress.NetworkToHostOrder(trackInfoSize);
                    originalPosition = position = aReader.BaseStream.Position + trackInfoSize;

                    // Only the first 16-bit value of the chunk is kept, in Packed; the rest is
                    // passed over by seeking to the next chunk.
                    noteCode = aReader.ReadInt16();
                    Packed = IPAddress.NetworkToHostOrder(noteCode);
                    GetInfo(aReader, originalPosition);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Bit-depth conversion is done by AudioConverter; this format converts no sample data itself.
        /// </summary>
        public override bool BitConvert()
        {
            return false;
        }

        /// <summary>
        /// Creates aFileName and fills it with zero samples sized from DataSize, BitRate and
        /// Channels, and overwrites DataSize with the recomputed size. Returns false before any
        /// file is created when BitRate is not 8, 16, 20, 24 or 32; an unset BitRate first defaults
        /// to 16. Exceptions from creating or writing are rethrown after the writer is closed.
        /// </summary>
        public override bool CreateDummy(string aFileName)
        {
            int buffersize = 512 * 1024;
            int numSamples;
            int sampleSize = 0;
            long writepos;
            bool isBitOdd = false;
            bool isSizeOdd = false;
            int value32 = 0;

            // Default to 16, if not set
            if (BitRate <= 0)
                BitRate = 16;

            BinaryWriter Writer = null;

            try
            {
                // sampleSize is twice the bytes per sample. Because numSamples is then doubled, it
                // counts samples for two channels whatever Channels holds.
                switch (BitRate)
                {
                    case 8:
                        sampleSize = 2; break;
                    case 16:
                        sampleSize = 4; break;
                    case 20:
                    case 24:
                        sampleSize = 6; break;
                    case 32:
                        sampleSize = 8; break;
                    default:
                        return false;
                }
                // For example, 16-bit with DataSize 1000 gives 1000 / 4 = 250, doubled to 500
                // samples of 2 bytes, which is 1000 bytes; the even branch then halves DataSize to
                // 500.
                numSamples = (int)DataSize / sampleSize;
                numSamples = numSamples * 2; // number of samples* channel count
                // With DataSize 1001, 16-bit and two channels: 250, doubled to 500, plus Channels
                // gives 502, and DataSize becomes 502 * 4 / 2 = 1004. This branch divides by
                // Channels, so Channels must be nonzero here.
                if ((DataSize % 2) > 0)
                {
                    isSizeOdd = true;
                    numSamples += Channels;
                    DataSize = (numSamples * sampleSize / Channels);
                }
                else
                {
                    isSizeOdd = false;
                    DataSize = DataSize / 2;
                }

                // When the recomputed DataSize is odd, one extra zero byte is written after the
                // last sample.
                if ((DataSize % 2) > 0)
                    isBitOdd = true;
                else
                    isBitOdd = false;

                FileStream fs = File.Create(aFileName);
                Writer = new BinaryWriter(fs);
                // COMM Chunk
                Writer.Write("");
                Writer.Write(DataSize); // Size of Chunk
                Writer.Write(StringTable.Strings.Lookup(78440));
                Writer.Write(StringTable.Strings.Lookup(78452));
                value32 = Convert.ToInt32(DataSize);
                Writer.Write(value32);
                writepos = Writer.BaseStream.Position;

                byte value8;

                // Each case writes zero bytes, 1, 2, 3 or 4 per sample, in batches of at most
                // buffersize samples; 20-bit samples take three bytes like 24-bit ones.
                switch (BitRate)
                {
                    case 8:
                        while (numSamples > 0)
                        {
                            value8 = 0;
                            // buffersize only ever shrinks, to the remaining count, so the last
                            // batch is exactly what remains and the loop ends at zero.
                            if (buffersize > numSamples)
                                buffersize = numSamples;
                            for (int pos = 0; pos < buffersize; pos++)
                            {
                                Writer.Write(value8);
                            }
                            writepos = Writer.BaseStream.Position;
                            numSamples = numSamples - buffersize;
                            // Once the last batch is written, an odd size adds one more sample and
                            // an odd DataSize adds one padding byte.
                            if ((numSamples == 0) && isSizeOdd)
                            {
                                Writer.Write(value8);
                                writepos = Writer.BaseStream.Position;
                            }
                            if ((numSamples == 0) && isBitOdd)
                            {
                                byte i = 0;
                                Writer.Write(i);
                                writepos = Writer.BaseStream.Position;
                            }
                        }
                        break;
                    case 16:
                        while (numSamples > 0)
                        {
                            Bit16 value16;
                            value16.Byte1 = 0;	//  0x0000
                            value16.Byte2 = 0;
                            if (buffersize > numSamples)
                                buffersize = numSamples;
                            for (int pos = 0; pos < buffersize; pos++)
                            {
                                Writer.Write(value16.Byte1);
                                Writer.Write(value16.Byte2);
                            }
                            writepos = Writer.BaseStream.Position;
                            numSamples = numSamples - buffersize;
                            if ((numSamples == 0) && isSizeOdd)
                            {
                                Writer.Write(value16.Byte1);
                                Writer.Write(value16.Byte2);
                                writepos = Writer.BaseStream.Position;
                            }
                            if ((numSamples == 0) && isBitOdd)
                            {
                                byte i = 0;
                                Writer.Write(i);
                                writepos = Writer.BaseStream.Position;
                            }
                        }
                        break;
                    case 20:
                    case 24:
                        while (numSamples > 0)
                        {
                            Bit24 value24;
                            value24.Byte1 = 0;	//  0x000000
                            value24.Byte2 = 0;
                            value24.Byte3 = 0;
                            if (buffersize > numSamples)
                                buffersize = numSamples;
                            for (int pos = 0; pos < buffersize; pos++)
                            {
                                Writer.Write(value24.Byte1);
                                Writer.Write(value24.Byte2);
                                Writer.Write(value24.Byte3);
                            }
                            writepos = Writer.BaseStream.Position;
                            numSamples = numSamples - buffersize;
                            if ((numSamples == 0) && isSizeOdd)
                            {
                                Writer.Write(value24.Byte1);
                                Writer.Write(value24.Byte2);
                                Writer.Write(value24.Byte3);
                                writepos = Writer.BaseStream.Position;
                            }
                            if ((numSamples == 0) && isBitOdd)
                            {
                                byte i = 0;
                                Writer.Write(i);
                                writepos = Writer.BaseStream.Position;
                            }
                        }
                        break;
                    case 32:
                        while (numSamples > 0)
                        {
                            Bit32 value32Bits;
                            value32Bits.Byte1 = 0;	//  0x00000000
                            value32Bits.Byte2 = 0;
                            value32Bits.Byte3 = 0;
                            value32Bits.Byte4 = 0;
                            if (buffersize > numSamples)
                                buffersize = numSamples;
                            for (int pos = 0; pos < buffersize; pos++)
                            {
                                Writer.Write(value32Bits.Byte1);
                                Writer.Write(value32Bits.Byte2);
                                Writer.Write(value32Bits.Byte3);
                                Writer.Write(value32Bits.Byte4);
                            }
                            writepos = Writer.BaseStream.Position;
                            numSamples = numSamples - buffersize;
                            if ((numSamples == 0) && isSizeOdd)
                            {
                                Writer.Write(value32Bits.Byte1);
                                Writer.Write(value32Bits.Byte2);
                                Writer.Write(value32Bits.Byte3);
                                Writer.Write(value32Bits.Byte4);
                                writepos = Writer.BaseStream.Position;
                            }
                            if ((numSamples == 0) && isBitOdd)
                            {
                                byte i = 0;
                                Writer.Write(i);
                                writepos = Writer.BaseStream.Position;
                            }
                        }
                        break;
                }

                // Overwrites the four bytes starting at offset 5 with the total file length minus
                // 9, as a little-endian int; for a 1030-byte file that value is 1021.
                writepos = Writer.BaseStream.Position;
                writepos -= 9; // place at the end of data size field
                value32 = Convert.ToInt32(writepos);
                Writer.BaseStream.Position = 5;
                Writer.Write(value32);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closing the writer also closes the FileStream it wraps. When File.Create throws,
                // Writer is still null and there is nothing to close.
                if (Writer != null)
                {
                    Writer.Flush();
                    Writer.Close();
                }
            }

            return true;
        }

        public override void SetHeader()
        {
        }
    }
}
