/*
 * Reads header metadata from a chunked audio file into the fields of an AudioFormat. GetInfo
 * starts at a byte offset and slides forward until it meets a four-byte chunk ID it knows. It
 * parses that chunk and then calls itself at the offset just past it, so one call walks the file
 * chunk by chunk. Results land in inherited members such as the description strings, SampleRate,
 * DataSize, DataStart, BlockSize, SampleCount and Tag, and in codecFlags. The instance fields
 * carry values between recursive calls.
 */
namespace WaveFileFormats
{
    using BraviBex.Audio_Formats;
    using System;
    using System.IO;
    using System.Net;
    using System.Text;

    internal class BroadcastWaveFormat : AudioFormat
    {
        /// <summary>
        /// 3 is the WAVE format tag for IEEE floating-point samples; GetInfo puts it in Tag when a
        /// DATA chunk ends with the matching four-byte marker.
        /// </summary>
        public const int IeeeFloatFormatTag = 3;
        public static string DefaultChunkId;

        /// <summary>
        /// Stored exactly as read from the DATA chunk, not byte-swapped. The SD2M branch swaps it
        /// when computing SampleCount. On a fresh instance it stays 0 until a DATA chunk is parsed.
        /// </summary>
        private int sampleFrameCount;
        private short codecFlags;

        public short CodecFlags()
        {
            return this.codecFlags;
        }

        public void SetCodecFlags(short temp)
        {
            this.codecFlags = temp;
        }

        public override void GetInfo(BinaryReader br, long Position)
        {
            int Temp = 0;
            short tShort = 0;
            uint tUint = 0;
            long NewPosition = 0;
            long LIST_Position = Position;
            int t = 0;
            byte[] TempID;
            string shortID = string.Empty;

            // An offset of 0 or below ends the walk. So does a start with 8 or fewer bytes left,
            // since a chunk needs a four-byte ID plus a four-byte size.
            if (Position <= 0)
            {
                return;
            }
            if (br.BaseStream.Length <= (Position + 8))
            {
                return;
            }

            br.BaseStream.Position = Position;
            // Any exception inside, such as EndOfStreamException from a read past the end, is
            // swallowed, and fields keep whatever was set before it.
            try
            {
                // On an unknown ID the scan moves one byte forward and tries again, so the search
                // is byte by byte. LIST, PEAK and ID3 chunks are skipped whole using their
                // little-endian size, and the IDs in the break test stop the loop with the stream
                // just after the ID.
                do
                {
                    TempID = br.ReadBytes(4);
                    shortID = Encoding.UTF8.GetString(TempID).ToUpper();
                    if (shortID == "LIST" || shortID == "PEAK" || shortID == "ID3 ")
                    {
                        Temp = br.ReadInt32();
                        // A negative size ends the whole call instead of seeking backwards.
                        if (Temp < 0)
                        {
                            return;
                        }
                        // The minus one balances the increment below. Example: a LIST ID at offset
                        // 12 has size 100 in bytes 16 to 19, so the stream is at 20, this gives
                        // 119, and the increment makes the next read start at 120, just past the
                        // chunk body.
                        LIST_Position = (br.BaseStream.Position + (long)Temp) - 1;
                    }
                    else if (shortID == "JUNK" || shortID == "fmt " || shortID == "DATA" || shortID == "bext"
                        || shortID == ".SFC" || shortID == "SD2M" || shortID == "LGWV")
                    {
                        break;
                    }
                    LIST_Position++;
                    br.BaseStream.Position = LIST_Position;
                }
                while (LIST_Position < br.BaseStream.Length);

                byte[] buffer;
                // The blocks below are separate if statements, each testing shortID as it stands,
                // and IDs read inside a block overwrite it, so a sub-ID can steer control into a
                // later block. From here on, sizes go through NetworkToHostOrder, meaning they are
                // read big-endian, unlike the sizes in the scan loop.
                if (shortID == "PEAK")
                {
                    Temp = br.ReadInt32();
                    Temp = IPAddress.NetworkToHostOrder(Temp);
                    LIST_Position = br.BaseStream.Position + Temp;
                    TempID = br.ReadBytes(4);
                    shortID = Encoding.UTF8.GetString(TempID).ToUpper();
                    if (shortID == "SFHD")
                    {
                        // Fixed widths of 64, 192, 32, 32, 10 and 8 bytes, two int32 values, 63
                        // SMPTE bytes and 189 skipped bytes make 598 bytes in all; GetString keeps
                        // zero padding as '\0' characters.
                        buffer = br.ReadBytes(64);
                        this.BWFDescriptionPart1 = Encoding.UTF8.GetString(buffer);
                        buffer = br.ReadBytes(192);
                        this.BWFDescriptionPart2 = Encoding.UTF8.GetString(buffer);
                        buffer = br.ReadBytes(32);
                        this.BWFOriginator = Encoding.UTF8.GetString(buffer);
                        buffer = br.ReadBytes(32);
                        this.BWFOriginatorReference = Encoding.UTF8.GetString(buffer);
                        buffer = br.ReadBytes(10);
                        this.BWFDate = Encoding.UTF8.GetString(buffer);
                        buffer = br.ReadBytes(8);
                        this.BWFTime = Encoding.UTF8.GetString(buffer);
                        this.BWFTimeRefHig = br.ReadInt32();
                        this.BWFTimeRefLow = br.ReadInt32();
                        this.BWFSMPTE = br.ReadBytes(63);
                        br.ReadBytes(189);
                    }
                    else if (shortID == ".SFC")
                    {
                        TempID = br.ReadBytes(4);
                        shortID = Encoding.UTF8.GetString(TempID).ToUpper();
                        if (shortID == "FMTD")
                        {
                            Temp = br.ReadInt32();
                            Temp = IPAddress.NetworkToHostOrder(Temp);
                            LIST_Position = br.BaseStream.Position + Temp;
                        }
                    }
                    // Recursing only to a strictly larger offset puts every nested call further
                    // along than its caller, so the walk never restarts at the same offset.
                    if (LIST_Position > Position)
                        this.GetInfo(br, LIST_Position);
                }
                if (shortID == "PEAK")
                {
                    Temp = br.ReadInt32();
                    Temp = IPAddress.NetworkToHostOrder(Temp);
                    LIST_Position = br.BaseStream.Position + Temp;
                    buffer = br.ReadBytes(64);
                    this.BWFDescriptionPart1 = Encoding.UTF8.GetString(buffer);
                    buffer = br.ReadBytes(192);
                    this.BWFDescriptionPart2 = Encoding.UTF8.GetString(buffer);
                    buffer = br.ReadBytes(32);
                    this.BWFOriginator = Encoding.UTF8.GetString(buffer);
                    buffer = br.ReadBytes(32);
                    this.BWFOriginatorReference = Encoding.UTF8.GetString(buffer);
                    buffer = br.ReadBytes(10);
                    this.BWFDate = Encoding.UTF8.GetString(buffer);
                    buffer = br.ReadBytes(8);
                    this.BWFTime = Encoding.UTF8.GetString(buffer);
                    this.BWFTimeRefHig = br.ReadInt32();
                    this.BWFTimeRefLow = br.ReadInt32();
                    this.BWFSMPTE = br.ReadBytes(63);
                    br.ReadBytes(189);
                    if (LIST_Position > Position)
                        this.GetInfo(br, LIST_Position);
                }
                if (shortID == ".SFC")
                {
                    Temp = br.ReadInt32();
                    Temp = IPAddress.NetworkToHostOrder(Temp);
                    LIST_Position = br.BaseStream.Position + Temp;
                    Temp = br.ReadInt32();
                    if (LIST_Position > Position)
                        this.GetInfo(br, LIST_Position);
                }
                if (shortID == "DATA")
                {
                    this.DataSize = IPAddress.NetworkToHostOrder(br.ReadInt32());
                    LIST_Position = br.BaseStream.Position + this.DataSize;
                    tShort = br.ReadInt16();

                    sampleFrameCount = br.ReadInt32();
                    tShort = br.ReadInt16();

                    var bits = br.ReadByte();
                    var amount = br.ReadUInt16();
                    // There is no unsigned overload, so the value goes through Int16; in the
                    // default unchecked context the casts keep the bit pattern.
                    amount = (UInt16)IPAddress.NetworkToHostOrder((Int16)amount);

                    // 0x0E means the amount is the rate itself, and each step up or down doubles
                    // or halves it. Example: 0x0F with 22050 gives 44100; 0x0B with 44100 gives
                    // 5512.5, which Convert.ToUInt32 rounds to even as 5512.
                    switch (bits)
                    {
                        case 0x0B:
                            SampleRate = Convert.ToUInt32(amount * 0.125);
                            break;
                        case 0x0C:
                            SampleRate = Convert.ToUInt32(amount * 0.25);
                            break;
                        case 0x0D:
                            SampleRate = Convert.ToUInt32(amount * 0.5);
                            break;
                        case 0x0E:
                            SampleRate = Convert.ToUInt32(amount);
                            break;
                        case 0x0F:
                            SampleRate = Convert.ToUInt32(amount * 2);
                            break;
                        case 0x10:
                            SampleRate = Convert.ToUInt32(amount * 4);
                            break;
                        default:
                            SampleRate = Convert.ToUInt32(amount);
                            // Try default to the goddamn amount.
                            break;
                    }

                    TempID = br.ReadBytes(4);
                    var text = Encoding.UTF8.GetString(TempID);
                    if (text.ToUpper() == "PRAZ")
                    {
                        Tag = IeeeFloatFormatTag;
                    }
                    
                    if (LIST_Position > Position)
                        this.GetInfo(br, LIST_Position);
                }
                if (shortID == "SD2M")
                {
                    // This branch makes no recursive call, so an SD2M chunk ends the walk at this
                    // level.
                    LIST_Position = br.BaseStream.Position;
                    t = br.ReadInt32();
                    this.DataOffset = IPAddress.NetworkToHostOrder(br.ReadInt32());
                    var blockSize = br.ReadInt32();
                    this.BlockSize = (UInt32)IPAddress.NetworkToHostOrder(blockSize);
                    this.DataStart = br.BaseStream.Position;
                    // Example: a swapped length of 1008 gives 1000, and a DataOffset of 16 then
                    // gives 984; an offset of 0 or below is not subtracted.
                    this.DataSize = IPAddress.NetworkToHostOrder(t) - 8;
                    if (this.DataOffset > 0)
                        this.DataSize -= this.DataOffset;
                    // Frames times channels, using the sampleFrameCount left by an earlier DATA
                    // chunk on this same instance.
                    this.SampleCount = IPAddress.NetworkToHostOrder(sampleFrameCount) * this.Channels;
                }
                if (shortID == "LGWV")
                {
                    Temp = br.ReadInt32();
                    Temp = IPAddress.NetworkToHostOrder(Temp);
                    LIST_Position = br.BaseStream.Position + Temp;
                    if (LIST_Position > Position)
                        this.GetInfo(br, LIST_Position);
                }
                if (shortID == "JUNK")
                {
                    Temp = br.ReadInt32();
                    Temp = IPAddress.NetworkToHostOrder(Temp);
                    LIST_Position = br.BaseStream.Position + Temp;
                    // The first two bytes of the JUNK body, read big-endian, become the codec
                    // flags.
                    tShort = br.ReadInt16();
                    this.SetCodecFlags(IPAddress.NetworkToHostOrder(tShort));
                    if (LIST_Position > Position)
                        this.GetInfo(br, LIST_Position);
                }
            }
            catch (Exception)
            {
            }
        }

        public override bool BitConvert()
        {
            throw new NotImplementedException();
        }

        public override bool CreateDummy(string tName)
        {
            bool result = false;
            return result;
        }

        public override void SetHeader()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs once before the type is first used, so DefaultChunkId is set before any code can
        /// read it.
        /// </summary>
        static BroadcastWaveFormat()
        {
            DefaultChunkId = "BraviBex: Save UpdatedWave";
        }
    }
}
