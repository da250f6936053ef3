/*
 * Reads the chunk layout of a RIFF/WAVE stream into inherited audio properties, and writes
 * zero-filled WAV files from those properties. GetInfo walks the chunks, dispatching on each
 * lowercased 4-byte id to private readers that all read through the shared r_Src field. It then
 * copies the fmt, data and optional bext values into base-class members, while the text chunks
 * fill the List* properties. SetHeader derives the fmt fields and fills broadcast-extension
 * defaults. CreateDummy uses those values to write a header, an optional bext chunk, zero samples
 * and an optional fact chunk, and patches the RIFF size last. The format properties must be set,
 * by GetInfo or by SetHeader, before CreateDummy runs.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Windows.Forms;

namespace BraviBex.Audio_Formats
{
    /// <summary>
    /// Parsed values end up in inherited members such as Channels, SampleRate, DataStart, IsBWF and
    /// the BWF* fields. The nested chunk objects only hold what the private readers returned until
    /// GetInfo copies it out.
    /// </summary>
    public class WAVEFile : AudioFormat
    {
        #region Internal classes

        // RIFF header
        private class RiffHeader
        {
            public string ChunkId;
            public string FormType;
            public uint ChunkSize;
            public string Signature;
        }

        // WAVE format chunk
        private class FormatChunk
        {
            public string ChunkId;
            /// <summary>
            /// Declared size from the file: the bytes after the size field. GetInfo jumps by it, so
            /// extension bytes past the 16 read by ReadFormatChunk are skipped there.
            /// </summary>
            public uint ChunkSize3;
            public ushort FormatCode;
            public ushort Channels;
            public uint SampleRate;
            public uint BytesPerSecond;
            public ushort BlockAlign;
            /// <summary>
            /// Declared as uint, but filled from a 2-byte field.
            /// </summary>
            public uint BitsPerSample;
        }

        // WAVE fact chunk
        private class FactChunk
        {
            public string ChunkId;
            public uint ChunkSize2;
            /// <summary>
            /// Only the first 4 bytes of the fact body are read into this field; GetInfo skips the
            /// rest by ChunkSize2.
            /// </summary>
            public uint SampleLength;
        }

        // WAVE data chunk
        private class DataChunk
        {
            public string ChunkId;
            /// <summary>
            /// Byte count of the sample data; GetInfo copies it to DataSize.
            /// </summary>
            public uint ChunkSize4;
            /// <summary>
            /// Absolute stream offset of the first sample byte, just past the size field; it
            /// becomes DataStart.
            /// </summary>
            public long StartPosition;
        }

        // Broadcast-WAV bext chunk
        public class BextChunk
        {
            public string ChunkID;
            /// <summary>
            /// May exceed the 602 fixed bytes that ReadBextChunk reads; GetInfo uses it to skip
            /// whatever follows them.
            /// </summary>
            public uint ChunkSize;
            /// <summary>
            /// Raw fixed-width text including its NUL padding; GetInfo trims it at the first NUL,
            /// while ReferenceOriginator, Date and Time are copied untrimmed.
            /// </summary>
            public string Description1;
            public string Description2;
            public string Originator;
            public string ReferenceOriginator;
            public string Date;
            public string Time;
            /// <summary>
            /// Low 32 bits of the time reference, read before TimeRefHigh and written back in the
            /// same order by CreateDummy.
            /// </summary>
            public int TimRefLow;
            public int TimeRefHigh;
            public ushort Version;
            /// <summary>
            /// 64 bytes as read; CreateDummy indexes 64 entries of the array it is copied to.
            /// </summary>
            public byte[] SMPTE;
            public byte[] Reserved;
        }

        #endregion


        public const int FORMAT_WAVETAG = 1;
        public const int FORMAT_BWFTAG = 2;

        public static string FORMAT_WAVDESCRIPTION = "WAV PCM";
        public static string FORMAT_BWFDESCRIPTION = "WAV BWF";

        #region Class fields

        /// <summary>
        /// Shared by SkipChunk, ReadChunkId, GetPosition and the Read*Chunk helpers. GetInfo
        /// assigns it first, so none of these work before GetInfo has been called.
        /// </summary>
        BinaryReader r_Src = null;

        private RiffHeader riffHeader = null;
        /// <summary>
        /// Each of these stays null until GetInfo meets the matching id. If an id occurs twice, the
        /// later chunk replaces the earlier one.
        /// </summary>
        private FormatChunk formatChunk = null;
        private FactChunk factChunk = null;
        private DataChunk dataChunk = null;
        private BextChunk bextChunk = null;

        #endregion

        // Variables used in AudioFormats children
        private string _list_Comments;
        private string _list_Copyright;
        private string _list_CreationDate;
        private string _list_Engineer;
        private string _list_Subject;
        private string _list_NameSubject;
        private string _list_Product;
        private string _list_Software;

        #region Properties

        /// <summary>
        /// These text properties hold the decoded chunk bytes as read, so the padding byte of an
        /// odd-length text shows up as a trailing '\0' character.
        /// </summary>
        public string ListSoftware
        {
            get
            {
                return this._list_Software;
            }
            set
            {
                this._list_Software = value;
            }
        }

        public string ListProduct
        {
            get
            {
                return this._list_Product;
            }
            set
            {
                this._list_Product = value;
            }
        }


        public string ListNameSubject
        {
            get
            {
                return this._list_NameSubject;
            }
            set
            {
                this._list_NameSubject = value;
            }
        }


        public string ListSubject
        {
            get
            {
                return this._list_Subject;
            }
            set
            {
                this._list_Subject = value;
            }
        }


        public string ListEngineer
        {
            get
            {
                return this._list_Engineer;
            }
            set
            {
                this._list_Engineer = value;
            }
        }


        public string ListCreationDate
        {
            get
            {
                return this._list_CreationDate;
            }
            set
            {
                this._list_CreationDate = value;
            }
        }


        public string ListCopyright
        {
            get
            {
                return this._list_Copyright;
            }
            set
            {
                this._list_Copyright = value;
            }
        }


        public string ListComments
        {
            get
            {
                return this._list_Comments;
            }
            set
            {
                this._list_Comments = value;
            }
        }

        #endregion

        //==========================================================================================
        public WAVEFile(string aHeaderName, string aHeaderType, int aFileSize)
            : base(aHeaderName, aHeaderType, (uint)aFileSize)
        {
        }

        //==========================================================================================
        public WAVEFile()
        {
            // Sets only the base header name and type; the file size that bounds GetInfo's loop is
            // not set by this constructor.
            m_HeaderName = "RIFF";
            m_HeaderType = "WAVE";
        }

        //==========================================================================================
        private void SkipChunk()
        {
            // Expects the stream on the size field just after an id. An odd size is rounded up for
            // the pad byte, so a size of 7 seeks 8 bytes, landing on the next id.
            long chunkSize = r_Src.ReadUInt32();
            if ((chunkSize % 2) != 0)
                chunkSize++;
            r_Src.BaseStream.Seek(chunkSize, SeekOrigin.Current);
        }

        //==========================================================================================
        private string ReadChunkId()
        {
            byte[] idBytes = r_Src.ReadBytes(4);
            // Lowercasing lets "LIST", "INFO" or "ICRD" in the file match the lowercase literals
            // in GetInfo. Near the end of the stream ReadBytes can return fewer than 4 bytes,
            // giving a short id that matches no branch.
            string id = Encoding.UTF8.GetString(idBytes).ToLower();
            return id;
        }

        //==========================================================================================
        private long GetPosition()
        {
            // Absolute position in the underlying stream; GetInfo compares it with m_FileSize.
            return r_Src.BaseStream.Position;
        }

        //==========================================================================================
        public override void GetInfo(BinaryReader aReader, long aPosition)
        {
            // Reused by all eight text branches; it holds the padded length of the last text read.
            int textLength = 0;

            // Every helper reads through r_Src, and the text branches read through aReader, which
            // is the same object, so they all advance one shared stream position.
            r_Src = aReader;

            long chpos = 0;
            string id = string.Empty;

            try
            {
                // The RIFF id, size and WAVE type are not read here. If the stream sat on offset
                // 0, the "riff" id would go to SkipChunk, and its size would jump past every
                // chunk. The caller must therefore leave the reader on the first chunk id, with
                // m_FileSize as the absolute end.
                while (GetPosition() < (long)m_FileSize)
                {
                    id = ReadChunkId();
                    // chpos points at the size field, just after the id; the jumps below add 4 for
                    // that field plus the declared chunk size, and the pad byte after an odd size,
                    // to land on the next id.
                    chpos = r_Src.BaseStream.Position;

                    if (id == "fmt ")
                    {
                        formatChunk = ReadFormatChunk();
                        // After ReadFormatChunk the position is chpos plus 20: the 4-byte size and
                        // the 16 field bytes. The loop stops when that position plus the declared
                        // size equals m_FileSize.
                        if ((GetPosition() + formatChunk.ChunkSize3) ==
                             (long)m_FileSize)
                        {
                            break;
                        }

                        // Example: chpos 16 and a declared size of 18 give 16 + 18 + 0 + 4 = 38,
                        // the offset of the next id.
                        r_Src.BaseStream.Position = (chpos + formatChunk.ChunkSize3 + formatChunk.ChunkSize3 % 2) + 4;
                    }
                    else if (id == "fact")
                    {
                        factChunk = ReadFactChunk();
                        if ((GetPosition() + factChunk.ChunkSize2) == (long)m_FileSize)
                        {
                            break;
                        }

                        r_Src.BaseStream.Position = (chpos + factChunk.ChunkSize2 + factChunk.ChunkSize2 % 2) + 4;
                    }
                    else if (id == "data")
                    {
                        // ReadDataChunk leaves the stream at StartPosition. The check below is
                        // true exactly when the samples end at m_FileSize, so a trailing data
                        // chunk ends the loop without a seek.
                        dataChunk = ReadDataChunk();
                        if ((GetPosition() + dataChunk.ChunkSize4) == (long)m_FileSize)
                        {
                            break;
                        }

                        // Example: chpos 40 and a size of 1001 give 40 + 1001 + 1 + 4 = 1046,
                        // which steps over the pad byte after the odd-sized samples.
                        r_Src.BaseStream.Position = (chpos + dataChunk.ChunkSize4 + dataChunk.ChunkSize4 % 2) + 4;
                    }
                    else if (id == "bext")
                    {
                        // Broadcast-WAV (source for documented structure: The EBU Project Group B/AIM “Delivery” Task Force’s document "Specification of the Broadcast Wave Format", Geneva, 2001)
                        bextChunk = ReadBextChunk();
                        // ReadBextChunk leaves the stream 606 bytes past chpos, so this compares
                        // from there, and any coding history after the fixed fields is stepped
                        // over by the jump below.
                        if ((GetPosition() + bextChunk.ChunkSize) == (long)m_FileSize)
                        {
                            break;
                        }

                        r_Src.BaseStream.Position = (chpos + bextChunk.ChunkSize + bextChunk.ChunkSize % 2) + 4;
                    }
                    else if (id == "icrd")
                    {
                        // Each text branch reads a signed length and rounds an odd one up, so the
                        // read also consumes the pad byte and ends on the next id. A length of 5
                        // reads 6 bytes, giving a 6-character string ending in '\0'. A negative
                        // length makes ReadBytes throw, which is rethrown below.
                        textLength = aReader.ReadInt32();
                        if ((textLength % 2) == 1)
                            textLength++;
                        byte[] _unit = aReader.ReadBytes(textLength);
                        // The text of an "icrd" chunk is stored in ListComments; each following
                        // branch stores its id's text in the property it assigns.
                        ListComments = Encoding.UTF8.GetString(_unit);
                    }
                    else if (id == "xcpr")
                    {
                        textLength = aReader.ReadInt32();
                        if ((textLength % 2) == 1)
                            textLength++;
                        byte[] _unit = aReader.ReadBytes(textLength);
                        ListCopyright = Encoding.UTF8.GetString(_unit);
                    }
                    else if (id == "xcda")
                    {
                        textLength = aReader.ReadInt32();
                        if ((textLength % 2) == 1)
                            textLength++;
                        byte[] _unit = aReader.ReadBytes(textLength);
                        ListCreationDate = Encoding.UTF8.GetString(_unit);
                    }
                    else if (id == "xeng")
                    {
                        textLength = aReader.ReadInt32();
                        if ((textLength % 2) == 1)
                            textLength++;
                        byte[] _unit = aReader.ReadBytes(textLength);
                        ListEngineer = Encoding.UTF8.GetString(_unit);
                    }
                    else if (id == "xsbj")
                    {
                        textLength = aReader.ReadInt32();
                        if ((textLength % 2) == 1)
                            textLength++;
                        byte[] _unit = aReader.ReadBytes(textLength);
                        ListSubject = Encoding.UTF8.GetString(_unit);
                    }
                    else if (id == "xsns")
                    {
                        textLength = aReader.ReadInt32();
                        if ((textLength % 2) == 1)
                            textLength++;
                        byte[] _unit = aReader.ReadBytes(textLength);
                        ListNameSubject = Encoding.UTF8.GetString(_unit);
                    }
                    else if (id == "xprd")
                    {
                        textLength = aReader.ReadInt32();
                        if ((textLength % 2) == 1)
                            textLength++;
                        byte[] _unit = aReader.ReadBytes(textLength);
                        ListProduct = Encoding.UTF8.GetString(_unit);
                    }
                    else if (id == "xtch")
                    {
                        textLength = aReader.ReadInt32();
                        if ((textLength % 2) == 1)
                            textLength++;
                        byte[] _unit = aReader.ReadBytes(textLength);
                        ListSoftware = Encoding.UTF8.GetString(_unit);
                    }
                    else if (id == "list")
                    {
                        // A "list" wrapper is entered: its size and its type (such as "INFO") are
                        // read, and the chunks inside it, such as the text tags above, follow.
                        r_Src.ReadUInt32();
                        // The list size and its type id are both discarded, so any list type is
                        // entered, not only INFO. The subchunks are then parsed by this same loop
                        // as if they were top-level chunks.
                        ReadChunkId();
                    }
                    else
                    {
                        // Unknown chunks are stepped over by their size.
                        SkipChunk();
                    }
                }

                // Requires that both an "fmt " and a "data" chunk were found. If either is
                // missing, the null dereference throws inside the try and the exception propagates
                // to the caller.
                CompressionCode = formatChunk.FormatCode;
                Channels = formatChunk.Channels;
                SampleRate = formatChunk.SampleRate;
                BytesPerSecond = formatChunk.BytesPerSecond;
                BlockAlign = formatChunk.BlockAlign;
                // BitsPerSample is narrowed to ushort here; values from the 2-byte field always
                // fit.
                BitRate = (ushort)formatChunk.BitsPerSample;

                DataSize = dataChunk.ChunkSize4;
                // DataSizeOrg keeps the size as read, because CreateDummy may recompute DataSize
                // for an odd size.
                DataSizeOrg = DataSize;
                DataStart = dataChunk.StartPosition;

                if (bextChunk != null)
                {
                    // Cuts each padded description at its first NUL. A 64-byte field holding
                    // "Scene 4" followed by NULs becomes "Scene 4", and anything after the first
                    // NUL is dropped.
                    int stop = bextChunk.Description1.IndexOf('\x00');
                    if (stop > -1)
                        BWFDescriptionPart1 = bextChunk.Description1.Remove(stop);
                    else
                        BWFDescriptionPart1 = bextChunk.Description1;

                    stop = bextChunk.Description2.IndexOf('\x00');
                    if (stop > -1)
                        BWFDescriptionPart2 = bextChunk.Description2.Remove(stop);
                    else
                        BWFDescriptionPart2 = bextChunk.Description2;

                    stop = bextChunk.Originator.IndexOf('\x00');
                    if (stop > -1)
                        BWFOriginator = bextChunk.Originator.Remove(stop);
                    else
                        BWFOriginator = bextChunk.Originator;

                    // These three keep their fixed widths, including any NUL padding: 32, 10 and 8
                    // characters for ASCII text.
                    BWFOriginatorReference = bextChunk.ReferenceOriginator;
                    BWFDate = bextChunk.Date;
                    BWFTime = bextChunk.Time;
                    BWFTimeRefHig = bextChunk.TimeRefHigh;
                    BWFTimeRefLow = bextChunk.TimRefLow;
                    BWFVersion = bextChunk.Version;
                    BWFSMPTE = bextChunk.SMPTE;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //==========================================================================================
        private WAVEFile.BextChunk ReadBextChunk()
        {
            // IsBWF is set as soon as a bext id is seen, and CreateDummy then writes bext and fact
            // chunks for this format.
            IsBWF = true;

            WAVEFile.BextChunk aHeader = new WAVEFile.BextChunk();
            aHeader.ChunkID = "bext";
            // Expects the stream on the size field. This method reads exactly 4 + 602 bytes
            // whatever the declared size.
            aHeader.ChunkSize = r_Src.ReadUInt32();

            // Field widths in bytes are 64, 192, 32, 32, 10, 8, then two 4-byte time references,
            // a 2-byte version, 64 and 190. The total is 602 bytes after the size.
            byte[] _chunkBytes = r_Src.ReadBytes(64);
            // Multi-byte UTF-8 sequences can decode to fewer characters than the field's byte
            // width.
            aHeader.Description1 = Encoding.UTF8.GetString(_chunkBytes);

            _chunkBytes = r_Src.ReadBytes(192);
            aHeader.Description2 = Encoding.UTF8.GetString(_chunkBytes);

            _chunkBytes = r_Src.ReadBytes(32);
            aHeader.Originator = Encoding.UTF8.GetString(_chunkBytes);

            _chunkBytes = r_Src.ReadBytes(32);
            aHeader.ReferenceOriginator = Encoding.UTF8.GetString(_chunkBytes);

            _chunkBytes = r_Src.ReadBytes(10);
            aHeader.Date = Encoding.UTF8.GetString(_chunkBytes);

            _chunkBytes = r_Src.ReadBytes(8);
            aHeader.Time = Encoding.UTF8.GetString(_chunkBytes);

            // The low word is read before the high word.
            aHeader.TimRefLow = r_Src.ReadInt32();
            aHeader.TimeRefHigh = r_Src.ReadInt32();
            aHeader.Version = r_Src.ReadUInt16();
            aHeader.SMPTE = r_Src.ReadBytes(64);
            // Near the end of the stream ReadBytes returns short arrays. A short SMPTE array later
            // makes CreateDummy's 64-entry loop throw IndexOutOfRangeException.
            aHeader.Reserved = r_Src.ReadBytes(190);

            return aHeader;
        }

        //==========================================================================================
        private WAVEFile.FormatChunk ReadFormatChunk()
        {
            WAVEFile.FormatChunk tmpHeader = new WAVEFile.FormatChunk();

            tmpHeader.ChunkId = "fmt ";
            // Kept in the returned object so GetInfo can jump by the full declared size, even when
            // the inherited ChunkSize is changed below.
            tmpHeader.ChunkSize3 = r_Src.ReadUInt32();

            tmpHeader.FormatCode = r_Src.ReadUInt16();
            // A PCM "fmt " chunk with a size other than 16 is probed 24 bytes further on for a
            // subtype id. Afterwards the read goes back to the channel field.
            if ((tmpHeader.FormatCode == 1) && (tmpHeader.ChunkSize3 != 16))
            {
                // The stream is now on the channel field, 6 bytes past the size field's start.
                long channelsPosition = r_Src.BaseStream.Position;
                // The probe lands 26 bytes into the chunk body and reads 4 bytes there as a
                // lowercased id.
                r_Src.BaseStream.Position += 24;

                string xMag = ReadChunkId();
                if (xMag.Equals("alaw") ||
                    xMag.Equals("ulaw") ||
                    xMag.Equals("glbl") ||
                    xMag.Equals("venc") ||
                    xMag == "elpj"
                )
                {
                    // Sets the inherited ChunkSize, which CreateDummy writes as the fmt size;
                    // tmpHeader.ChunkSize3 keeps the value read.
                    ChunkSize = 16;
                }
                // Without this return, the fields below would be read 28 bytes too far on.
                r_Src.BaseStream.Position = channelsPosition;
            }

            // These 14 bytes are read whatever the declared size; any extension bytes are left for
            // GetInfo's jump.
            tmpHeader.Channels = r_Src.ReadUInt16();
            tmpHeader.SampleRate = r_Src.ReadUInt32();
            tmpHeader.BytesPerSecond = r_Src.ReadUInt32();
            tmpHeader.BlockAlign = r_Src.ReadUInt16();
            tmpHeader.BitsPerSample = r_Src.ReadUInt16();

            return tmpHeader;
        }

        //==========================================================================================
        // WAVE file fact chunk struct
        private WAVEFile.FactChunk ReadFactChunk()
        {
            WAVEFile.FactChunk tmpHeader = new WAVEFile.FactChunk();

            tmpHeader.ChunkId = "fact";
            // Stream on the size field; 8 bytes are consumed in all.
            tmpHeader.ChunkSize2 = r_Src.ReadUInt32();
            tmpHeader.SampleLength = r_Src.ReadUInt32();

            return tmpHeader;
        }

        //==========================================================================================
        // WAVE file data chunk struct
        private WAVEFile.DataChunk ReadDataChunk()
        {
            WAVEFile.DataChunk tmpHeader = new WAVEFile.DataChunk();

            tmpHeader.ChunkId = "data";
            tmpHeader.ChunkSize4 = r_Src.ReadUInt32();
            // No samples are read: the stream is left on the first sample byte, and GetInfo then
            // jumps past the data or stops.
            tmpHeader.StartPosition = r_Src.BaseStream.Position;

            return tmpHeader;
        }

        //==========================================================================================
        public bool Write(string aFileName)
        {
            return true;
        }

        //==========================================================================================
        /// <summary>
        /// Bit-depth conversion is done by AudioConverter; this format converts no sample data itself.
        /// </summary>
        public override bool BitConvert()
        {
            return false;
        }

        /// <summary>
        /// Writes a WAV file to aFileName with zero-valued samples, its header built from Channels,
        /// SampleRate, BitRate, ChunkSize, DataSize and the BWF* values. Returns false, before any
        /// file is created, for a bit depth other than 8, 16, 20, 24 or 32. File.Create replaces an
        /// existing file of that name.
        /// </summary>
        public override bool CreateDummy(string aFileName)
        {
            // Samples are written in passes of at most this many; the last pass lowers it to what
            // remains.
            int nSampleLength = 524288;
            int Length;
            int BlockSize = 0;
            long llPos;
            bool bUnEvenBytes = false;
            bool bOddSamples = false;
            int len = 0;
            BinaryWriter w_Org = null;

            // The default is stored in the inherited BitRate, so it also changes what callers see
            // afterwards.
            if (BitRate <= 0)
                BitRate = 16;

            try
            {
                switch ((int)BitRate)
                {
                    case 8:
                        // BlockSize is the frame size: bytes per sample times the channel count.
                        BlockSize = Channels;
                        break;
                    case 16:
                        BlockSize = 2 * Channels;
                        break;
                    case 20:
                    case 24:
                        BlockSize = 3 * Channels;
                        break;
                    case 32:
                        BlockSize = 4 * Channels;
                        break;
                    default:
                        return false;
                }

                // Length counts samples, that is whole frames times channels. DataSize 1000 at
                // 16-bit stereo gives BlockSize 4, 250 frames and Length 500. With Channels at 0,
                // BlockSize is 0 and this division throws DivideByZeroException before the file
                // exists.
                Length = (int)DataSize / BlockSize;
                Length *= Channels;
                // An odd data size adds one frame of samples and recomputes DataSize from it; an
                // even size is written as the data chunk length as it is.
                if ((DataSize % 2) > 0)
                {
                    bOddSamples = true;
                    Length += Channels;

                    // Example: 24-bit mono with DataSize 301 gives BlockSize 3, 100 frames and
                    // Length 100, then 101, so DataSize becomes 101 * 3 / 1 = 303.
                    DataSize = ((Length * BlockSize) / (int)Channels);
                }
                else
                {
                    bOddSamples = false;
                }


                // The format code written below is 1 whatever CompressionCode held.
                Tag = 1;
                // Example: 24-bit stereo gives DataBlockSize 6, and at 48000 Hz DataSecondSize is
                // 288000.
                int DataBlockSize = Channels * (int)BitRate / 8;
                int DataSecondSize = (int)(SampleRate * DataBlockSize);

                // Tested on the recomputed size: 303 from the example above is odd, so one pad
                // byte follows the samples.
                if ((DataSize % 2) > 0)
                    bUnEvenBytes = true;
                else
                    bUnEvenBytes = false;

                FileStream sw_Org = File.Create(aFileName);
                w_Org = new BinaryWriter(sw_Org);

                // Write WAV HEADER
                w_Org.Write("RIFF".ToCharArray());

                // Zero placeholder for the RIFF size; the finished length is written over it at
                // offset 4.
                w_Org.Write(0);                    // Totel Length

                w_Org.Write("WAVE".ToCharArray());     // Chunk type

                w_Org.Write("fmt ".ToCharArray());     // Chunk name
                // The inherited ChunkSize is written as the fmt size, while exactly 16 bytes of
                // fields follow. SetHeader sets it to 16, and ReadFormatChunk may set it to 16 as
                // well.
                w_Org.Write((int)ChunkSize);       // 16 = Independend, 18 extra parameters
                w_Org.Write((short)Tag);
                w_Org.Write((short)Channels);
                w_Org.Write((int)SampleRate);
                w_Org.Write(DataSecondSize);
                w_Org.Write((short)DataBlockSize);
                w_Org.Write((short)BitRate);

                if (IsBWF)
                {
                    // The bext chunk sits between fmt and data in the output.
                    w_Org.Write("bext".ToCharArray());
                    // 612 is the 602 bytes of fixed fields plus the 10-byte coding history below.
                    len = 612;
                    w_Org.Write(len);

                    // The texts go out as characters, without BinaryWriter's length prefix, padded
                    // with NUL to their field widths here, since the property setters cut the padding.
                    w_Org.Write(BWFDescriptionPart1.PadRight(64, '\0').ToCharArray());
                    w_Org.Write(BWFDescriptionPart2.PadRight(192, '\0').ToCharArray());
                    w_Org.Write(BWFOriginator.PadRight(32, '\0').ToCharArray());
                    w_Org.Write(BWFOriginatorReference.PadRight(32, '\0').ToCharArray());
                    w_Org.Write(BWFDate.PadRight(10, '\0').ToCharArray());
                    w_Org.Write(BWFTime.PadRight(8, '\0').ToCharArray());
                    // Low half first, the order ReadBextChunk reads them back in.
                    w_Org.Write(Convert.ToInt32(BWFTimeRefLow));
                    w_Org.Write(Convert.ToInt32(BWFTimeRefHig));
                    w_Org.Write((short)BWFVersion);

                    for (int i = 0; i < 64; i++)
                    {
                        // Requires BWFSMPTE to have at least 64 entries; SetHeader and a full bext
                        // read both supply 64.
                        w_Org.Write(BWFSMPTE[i]);
                    }

                    byte valoBlock = 0;
                    // The 190 reserved bytes are written as zeros rather than from the Reserved
                    // array read by GetInfo.
                    for (int i = 0; i < 190; i++)
                    {
                        w_Org.Write(valoBlock);
                    }

                    string s = "SonicFoundry";
                    s = s.PadRight(10, '\0');
                    // The coding-history text is cut or padded to exactly 10 characters, matching
                    // the 10 bytes counted in 612.
                    w_Org.Write(s.ToCharArray(0, 10));
                }

                // data chunk
                w_Org.Write("data".ToCharArray());
                // Writes the possibly recomputed DataSize; Convert.ToInt32 throws
                // OverflowException for sizes above Int32.MaxValue.
                len = Convert.ToInt32(DataSize);
                w_Org.Write(len);

                llPos = w_Org.BaseStream.Position;

                switch ((int)BitRate)
                {
                    case 8:
                        // Each pass writes the smaller of nSampleLength and the remaining Length,
                        // as single zero bytes for 8-bit samples.
                        while (Length > 0)
                        {
                            byte Zero8 = 0;
                            if (nSampleLength > Length)
                                nSampleLength = Length;

                            for (int i = 0; i < nSampleLength; i++)
                            {
                                w_Org.Write(Zero8);
                            }

                            llPos = w_Org.BaseStream.Position;

                            Length -= nSampleLength;
                            // Length reaches 0 only after the last pass, so the extra sample and
                            // then the pad byte are written once, at the very end.
                            if ((Length == 0) && bOddSamples)
                            {
                                w_Org.Write(Zero8);

                                llPos = w_Org.BaseStream.Position;
                            }

                            if ((Length == 0) && bUnEvenBytes)
                            {
                                byte BZero = 0;
                                w_Org.Write(BZero);

                                llPos = w_Org.BaseStream.Position;
                            }
                        }
                        break;
                    case 16:
                        while (Length > 0)
                        {
                            // Each 16-bit sample is written as Byte1 then Byte2, both 0: two bytes
                            // per sample.
                            Bit16 BZero16 = new Bit16
                            {
                                Byte1 = 0,
                                Byte2 = 0
                            };
                            if (nSampleLength > Length)
                                nSampleLength = Length;

                            for (int i = 0; i < nSampleLength; i++)
                            {
                                w_Org.Write(BZero16.Byte1);
                                w_Org.Write(BZero16.Byte2);
                            }

                            llPos = w_Org.BaseStream.Position;

                            Length -= nSampleLength;
                            if ((Length == 0) && bOddSamples)
                            {
                                w_Org.Write(BZero16.Byte1);
                                w_Org.Write(BZero16.Byte2);

                                llPos = w_Org.BaseStream.Position;
                            }

                            if ((Length == 0) && bUnEvenBytes)
                            {
                                byte BZero = 0;
                                w_Org.Write(BZero);

                                llPos = w_Org.BaseStream.Position;
                            }
                        }
                        break;
                    case 20:
                    case 24:
                        while (Length > 0)
                        {
                            // 20-bit and 24-bit samples share this branch and are both written as
                            // three zero bytes.
                            Bit24 BZero24 = new Bit24
                            {
                                Byte1 = 0,
                                Byte2 = 0,
                                Byte3 = 0
                            };
                            if (nSampleLength > Length)
                                nSampleLength = Length;

                            for (int i = 0; i < nSampleLength; i++)
                            {
                                w_Org.Write(BZero24.Byte1);
                                w_Org.Write(BZero24.Byte2);
                                w_Org.Write(BZero24.Byte3);
                            }

                            llPos = w_Org.BaseStream.Position;

                            Length -= nSampleLength;
                            if ((Length == 0) && bOddSamples)
                            {
                                w_Org.Write(BZero24.Byte1);
                                w_Org.Write(BZero24.Byte2);
                                w_Org.Write(BZero24.Byte3);

                                llPos = w_Org.BaseStream.Position;
                            }

                            if ((Length == 0) && bUnEvenBytes)
                            {
                                byte BZero = 0;
                                w_Org.Write(BZero);

                                llPos = w_Org.BaseStream.Position;
                            }
                        }
                        break;
                    case 32:
                        while (Length > 0)
                        {
                            // Each 32-bit sample is four zero bytes; the passes, extra sample and
                            // pad byte follow the same pattern as the other depths.
                            Bit32 BZero32 = new Bit32
                            {
                                Byte1 = 0,
                                Byte2 = 0,
                                Byte3 = 0,
                                Byte4 = 0
                            };
                            if (nSampleLength > Length)
                                nSampleLength = Length;

                            for (int i = 0; i < nSampleLength; i++)
                            {
                                w_Org.Write(BZero32.Byte1);
                                w_Org.Write(BZero32.Byte2);
                                w_Org.Write(BZero32.Byte3);
                                w_Org.Write(BZero32.Byte4);
                            }

                            llPos = w_Org.BaseStream.Position;

                            Length -= nSampleLength;
                            if ((Length == 0) && bOddSamples)
                            {
                                w_Org.Write(BZero32.Byte1);
                                w_Org.Write(BZero32.Byte2);
                                w_Org.Write(BZero32.Byte3);
                                w_Org.Write(BZero32.Byte4);

                                llPos = w_Org.BaseStream.Position;
                            }

                            if ((Length == 0) && bUnEvenBytes)
                            {
                                byte BZero = 0;
                                w_Org.Write(BZero);

                                llPos = w_Org.BaseStream.Position;
                            }
                        }
                        break;
                }

                // fact chunk
                if (IsBWF)
                {

                    // The fact chunk is written after the samples, only when IsBWF is set. Its
                    // declared size of 24 matches the six 4-byte values that follow.
                    w_Org.Write("fact".ToCharArray());
                    len = 24;
                    w_Org.Write(len);
                    len = 0;
                    w_Org.Write(len);
                    len = 618;
                    w_Org.Write(len);

                    // Seconds since local midnight, rounded by Convert.ToInt32; together with the
                    // random value below, two calls write different bytes.
                    double secs = DateTime.Now.TimeOfDay.TotalSeconds;
                    len = Convert.ToInt32(secs);
                    w_Org.Write(len);

                    Random rnd = new Random();
                    len = rnd.Next(Int32.MaxValue);
                    w_Org.Write(len);
                    len = 0;
                    w_Org.Write(len);
                    w_Org.Write(len);
                }

                // write RIFF CK size
                llPos = w_Org.BaseStream.Position;
                // The value patched at offset 4 counts every byte after the RIFF id and size.
                llPos -= 8;

                // Throws OverflowException once the file passes Int32.MaxValue bytes, and the
                // finally block still closes the file.
                len = Convert.ToInt32(llPos);
                w_Org.BaseStream.Position = 4;
                w_Org.Write(len);
            }
            catch (Exception eX)
            {
                throw eX;
            }
            finally
            {
                // Runs on success and on failure; after an exception, the partly written file
                // stays on disk.
                if (w_Org != null)
                {
                    w_Org.Flush();
                    w_Org.Close();
                }
            }

            return true;
        }

        //==========================================================================================
        public override void SetHeader()
        {
            // BlockAlign and BytesPerSecond are derived with integer arithmetic. Example: 2
            // channels at 24 bits gives BlockAlign 6, and at 48000 Hz BytesPerSecond is 288000.
            // For 20-bit mono, 20 / 8 gives 2.
            ChunkSize = 16;
            BlockAlign = (ushort)(Channels * BitRate / 8);
            BytesPerSecond = SampleRate * BlockAlign;

            // IsBWF is forced on, so the branch always runs, and a later CreateDummy always writes
            // bext and fact chunks.
            IsBWF = true;
            if (IsBWF)
            {
                // Defaults apply only to a null or empty description; existing text is kept, then
                // padded, but never shortened.
                if (BWFDescriptionPart1 == null || BWFDescriptionPart1 == string.Empty)
                {
                    BWFDescriptionPart1 = "SoundDevices 744T Recording";
                }

                BWFDescriptionPart1 = BWFDescriptionPart1.PadRight(64, '\x00');

                if (BWFDescriptionPart2 == null || BWFDescriptionPart2 == string.Empty)
                {
                    BWFDescriptionPart2 = "settings = MixHz(48000);MixBits(24);MediaBits(24)";
                }

                BWFDescriptionPart2 = BWFDescriptionPart2.PadRight(192, '\x00');

                // Replaced on every call, overwriting any originator read by GetInfo.
                BWFOriginator = StringTable.Strings.Lookup(203396);
                BWFOriginator = BWFOriginator.PadRight(32, '\x00');

                // Guid.ToString() gives 36 characters in 8-4-4-4-12 groups with hyphens. Keeping
                // the first 32 leaves some hyphens in and yields a different value on each call,
                // with no padding needed.
                BWFOriginatorReference = Guid.NewGuid().ToString().Substring(0, 32);

                // Origination date in yyyy/mm/dd format
                BWFDate = DateTime.Now.Date.ToString("yyyy'/'MM'/'dd");

                // Origination time
                BWFTime = DateTime.Now.Hour.ToString("00") + ":" +
                          DateTime.Now.Minute.ToString("00") + ":" +
                          DateTime.Now.Second.ToString("00");

                // first sample count since 00:00:00 UTC using 2 32bit numbers low/high cnt
                BWFTimeRefHig = 0;
                // Both halves of the time reference are zero, so written files carry a reference
                // of 0.
                BWFTimeRefLow = 0;

                // Version number of Broadcast WAVE format
                BWFVersion = 1;

                // SMPTE UMID Byte 0 - 63
                BWFSMPTE = new byte[64];
                // Gives CreateDummy the 64 entries its SMPTE loop indexes.
                for (int i = 0; i < 64; i++)
                {
                    BWFSMPTE[i] = 0;
                }
            }
        }

        //==========================================================================================
        private string GetLocaleHash()
        {
            // Builds the upper-cased two-letter language of the current culture followed by "U1":
            // "en" gives "ENU1", and the invariant culture, whose code is "iv", gives "IVU1".
            string tmpHash = string.Empty;

            string locId = string.Empty;

            locId = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            tmpHash = locId.ToUpper();
            tmpHash += "U1";

            return tmpHash;
        }
    }
}
