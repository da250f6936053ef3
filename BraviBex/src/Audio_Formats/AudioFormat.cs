/*
 * Stores the header fields of a RIFF-type audio file, with optional Broadcast Wave (BWF) metadata,
 * as a base class for concrete formats. Derived classes supply the abstract GetInfo, SetHeader,
 * BitConvert and CreateDummy members. This class only keeps values behind properties and never
 * checks them against each other, so BlockAlign, BytesPerSecond, BlockSize and Channels agree only
 * if callers set them so. The only value it derives is BWFTimeStamp, which reads SampleRate and
 * BWFTimeRefLow, so set both before reading it.
 */
using System;
using System.IO;

namespace BraviBex.Audio_Formats
{
    public abstract class AudioFormat
    {
        #region Constructors
        /// <summary>
        /// Both constructors preset the chunk id to "RIFF" and the format sub-chunk size to 16. All
        /// other numeric fields start at zero and all strings at null.
        /// </summary>
        public AudioFormat()
            : base()
        {
            m_id = "RIFF";
            m_SubChunkSize = 16;
        }
        /// <summary>
        /// The header name, type and file size are stored unchanged in the protected fields; the
        /// parameterless constructor leaves them at null and zero.
        /// </summary>
        public AudioFormat(string aHeaderName, string aHeaderType, uint aFileSize)
            : base()
        {
            m_id = "RIFF";
            m_SubChunkSize = 16;
            m_HeaderName = aHeaderName;
            m_HeaderType = aHeaderType;
            m_FileSize = aFileSize;
        }
        #endregion

        #region Private 16bit
        /// <summary>
        /// Bit16, Bit24 and Bit32 each hold the bytes of one 16-, 24- or 32-bit value as separate
        /// fields, in declaration order.
        /// </summary>
        protected struct Bit16
        {
            public byte Byte1;
            public byte Byte2;
        }
        #endregion

        #region Private 24bit
        protected struct Bit24
        {
            public byte Byte1;
            public byte Byte2;
            public byte Byte3;
        }
        #endregion

        #region Private 32bit
        protected struct Bit32
        {
            public byte Byte1;
            public byte Byte2;
            public byte Byte3;
            public byte Byte4;
        }
        #endregion

        #region Protected Fields
        /// <summary>
        /// These fields are protected, so derived formats read and write them directly without
        /// going through properties.
        /// </summary>
        protected string m_HeaderName;
        protected string m_HeaderType;
        protected uint m_FileSize;
        #endregion

        private string m_id;

        #region Private Fields
        private uint m_SubChunkSize;
        private ushort m_CompressionCode;
        private ushort m_Channel;
        private uint m_SampleRate;
        private uint m_BytesPerSecond;
        private ushort m_BlockAlign;
        private ushort m_BitsPerSample;
        private uint m_BlockSize;
        private long m_SampleCount;
        private uint m_FactTag;
        private long m_DataSize;
        private long m_DataSizeOrg;
        private long m_DataStart;
        private long m_DataOffset;
        private bool m_IsBWF;
        private string m_DescriptionPart1;
        private string m_DescriptionPart2;
        private string m_Originator;
        private string m_OriginatorReference;
        private string m_OriginationDate;
        private string m_OriginationTime;
        private double m_TimeReferenceLow;
        private double m_TimeReferenceHigh;
        private double m_TimeStamp;
        private Int32 m_Version;
        /// <summary>
        /// Holds the raw bytes exactly as they are assigned through BWFSMPTE, with no length check.
        /// </summary>
        private byte[] m_SMPTE;
        #endregion

        public uint Tag
        {
            get { return m_FactTag; }
            set { m_FactTag = value; }
        }

        public long SampleCount
        {
            get { return m_SampleCount; }
            set { m_SampleCount = value; }
        }

        public long DataSizeOrg
        {
            get { return m_DataSizeOrg; }
            set { m_DataSizeOrg = value; }
        }

        public byte[] BWFSMPTE
        {
            get { return m_SMPTE; }
            set { m_SMPTE = value; }
        }

        /// <summary>
        /// The block size is defined as NumberOfChannels (1 or 2 for mono or stereo files)
        /// multiplied by NumberOfBytesPerSample (usually 1 or 2).
        /// The value of my BlockSize variable tells me how many bytes one data block will occupy.
        /// (If I try to move inside the file with an increment less than BlockSize, I'll reindex the same block more than once)
        /// </summary>
        public uint BlockSize
        {
            get { return m_BlockSize; }
            set { m_BlockSize = value; }
        }

        public Int32 BWFVersion
        {
            get { return m_Version; }
            set { m_Version = value; }
        }

        public string BWFDescriptionPart2
        {
            get { return m_DescriptionPart2; }
            set
            {
                m_DescriptionPart2 = value;
                // Cuts the text at the first NUL character, so a zero-padded fixed-length field
                // such as "Desc\0\0\0" is stored as "Desc". Every other BWF string setter below
                // does the same.
                int index = m_DescriptionPart2.IndexOf('\0');
                if (index > -1)
                {
                    m_DescriptionPart2 = m_DescriptionPart2.Remove(index);
                }
            }
        }

        public string BWFOriginator
        {
            get { return m_Originator; }
            set
            {
                m_Originator = value;
                int index = m_Originator.IndexOf('\0');
                if (index > -1)
                {
                    m_Originator = m_Originator.Remove(index);
                }
            }
        }

        public string BWFOriginatorReference
        {
            get { return m_OriginatorReference; }
            set
            {
                m_OriginatorReference = value;
                int index = m_OriginatorReference.IndexOf('\0');
                if (index > -1)
                {
                    m_OriginatorReference = m_OriginatorReference.Remove(index);
                }
            }
        }

        public string BWFDate
        {
            get { return m_OriginationDate; }
            set
            {
                m_OriginationDate = value;
                int index = m_OriginationDate.IndexOf('\0');
                if (index > -1)
                {
                    m_OriginationDate = m_OriginationDate.Remove(index);
                }
            }
        }

        public string BWFTime
        {
            get { return m_OriginationTime; }
            set
            {
                m_OriginationTime = value;
                int index = m_OriginationTime.IndexOf('\0');
                if (index > -1)
                {
                    m_OriginationTime = m_OriginationTime.Remove(index);
                }
            }
        }

        public double BWFTimeRefLow
        {
            get { return m_TimeReferenceLow; }
            set { m_TimeReferenceLow = value; }
        }

        public double BWFTimeRefHig
        {
            get { return m_TimeReferenceHigh; }
            set { m_TimeReferenceHigh = value; }
        }

        public string BWFDescriptionPart1
        {
            get { return m_DescriptionPart1; }
            set
            {
                m_DescriptionPart1 = value;
                // Any text after the first NUL is dropped, even when it is not padding.
                int index = m_DescriptionPart1.IndexOf('\0');
                if (index > -1)
                {
                    m_DescriptionPart1 = m_DescriptionPart1.Remove(index);
                }
            }
        }

        public bool IsBWF
        {
            get { return m_IsBWF; }
            set { m_IsBWF = value; }
        }

        /// <summary>
        /// Each derived format defines what the boolean result means; the base class never calls
        /// this method.
        /// </summary>
        public abstract bool BitConvert();

        public long DataSize
        {
            get { return m_DataSize; }
            set { m_DataSize = value; }
        }

        /// <summary>
        /// Despite the property name, this returns the bits-per-sample field; the per-second byte
        /// rate is held in BytesPerSecond.
        /// </summary>
        public ushort BitRate
        {
            get { return m_BitsPerSample; }
            set { m_BitsPerSample = value; }
        }

        public long DataStart
        {
            get { return m_DataStart; }
            set { m_DataStart = value; }
        }

        public ushort BlockAlign
        {
            get { return m_BlockAlign; }
            set { m_BlockAlign = value; }
        }

        public uint BytesPerSecond
        {
            get { return m_BytesPerSecond; }
            set { m_BytesPerSecond = value; }
        }

        public uint SampleRate
        {
            get { return m_SampleRate; }
            set { m_SampleRate = value; }
        }

        public ushort Channels
        {
            get { return m_Channel; }
            set { m_Channel = value; }
        }

        public ushort CompressionCode
        {
            get { return m_CompressionCode; }
            set { m_CompressionCode = value; }
        }

        /// <summary>
        /// Maps to the format sub-chunk size field, which is preset to 16, and not to m_FileSize.
        /// </summary>
        public uint ChunkSize
        {
            get { return m_SubChunkSize; }
            set { m_SubChunkSize = value; }
        }

        public string Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public double BWFTimeStamp
        {
            get
            {
                // Converts the sample-based time reference to milliseconds, so 96000 samples at
                // 48000 Hz gives 2000.0. Only the low part is used, and BWFTimeRefHig is not added
                // in. If the low part is zero or negative, or the sample rate is zero, the last
                // computed value is returned, which stays 0 until a value has been computed.
                if (this.BWFTimeRefLow > 0 && this.SampleRate != 0)
                    m_TimeStamp = (this.BWFTimeRefLow / this.SampleRate) * 1000.0;
                return m_TimeStamp;
            }
        }




        /// <summary>
        /// Derived formats decide how GetInfo, CreateDummy and SetHeader behave; the base class
        /// calls none of them.
        /// </summary>
        public abstract void GetInfo(BinaryReader aReader, long aPosition);

        public abstract bool CreateDummy(string aFileName);

        public abstract void SetHeader();

        /// <summary>
        /// Stored independently of DataStart; the class keeps no relation between the two.
        /// </summary>
        public long DataOffset
        {
            get { return m_DataOffset; }
            set { m_DataOffset = value; }
        }
    }
}
