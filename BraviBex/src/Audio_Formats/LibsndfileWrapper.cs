using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace BraviBex.Audio_Formats
{
    /// <summary>
    /// One instance holds a single input handle and a single output handle. Initialize or
    /// InitializeForReading/InitializeForWriting must run before any read or write call, and Close
    /// releases both handles.
    /// </summary>
    public class LibsndfileWrapper
    {
        // declare constants for the buffer sizes used to read and write
        public const long BUFFER_LEN = 4096;

        private string mInputFile; // I/O filenames
        private string mOutputFile;
        private SF_INFO mSoundInfo; // structure holding Sound info
        private SF_BROADCAST_INFO mBwfInfo;
        private IntPtr mSoundIn; // pointer to input stream
        private IntPtr mSoundOut; // pointer to output stream

        private soundFormat mFormatType; // format for writing files in.

        //conversion buffers .. these can be manipulated later on.
        private float[] mFloatBuffer;

        [StructLayout(LayoutKind.Sequential)]
        public struct SF_INFO
        {
            /// <summary>
            /// This is 64-bit to match sf_count_t. SF_INFO is sequential, so the field order must
            /// match the native struct.
            /// </summary>
            public Int64 frames; // Used to be called samples.  Changed to avoid confusion.
            public int samplerate;
            public int channels;
            public int format;
            public int sections;
            public int seekable;
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SF_FORMAT_INFO
        {
            public int format;
            [MarshalAs(UnmanagedType.LPStr)]
            public string name;
            [MarshalAs(UnmanagedType.LPStr)]
            public string extension;
        }

        /// <summary>
        /// Natural alignment with a fixed array length for each field mirrors the byte layout of the
        /// library's broadcast struct. Changing any SizeConst shifts every field after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SF_BROADCAST_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public Char[] description;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public Char[] originator;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public Char[] originator_reference;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public Char[] origination_date;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Char[] origination_time;
            private UInt32 time_reference_low;
            private UInt32 time_reference_high;
            private Int16 version;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public Char[] umid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 190)]
            public Char[] reserved;
            private UInt32 coding_history_size;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public Char[] coding_history;
        }
        public enum fileMode : int
        {
            SF_FALSE            = 0,
            SF_TRUE             = 1,
            SFM_READ            = 0x10,
            SFM_WRITE           = 0x20,
            SFM_RDWR            = 0x30
        }

        public enum commandId : int
        { 
            SFC_GET_LIB_VERSION             = 0x1000,
            SFC_GET_LOG_INFO                = 0x1001,

            SFC_GET_NORM_DOUBLE             = 0x1010,
            SFC_GET_NORM_FLOAT              = 0x1011,
            SFC_SET_NORM_DOUBLE             = 0x1012,
            SFC_SET_NORM_FLOAT              = 0x1013,
            SFC_SET_SCALE_FLOAT_INT_READ    = 0x1014,


            SFC_GET_SIMPLE_FORMAT_COUNT     = 0x1020,
            SFC_GET_SIMPLE_FORMAT           = 0x1021,

            SFC_GET_FORMAT_INFO             = 0x1028,

            SFC_GET_FORMAT_MAJOR_COUNT      = 0x1030,
            SFC_GET_FORMAT_MAJOR            = 0x1031,
            SFC_GET_FORMAT_SUBTYPE_COUNT    = 0x1032,
            SFC_GET_FORMAT_SUBTYPE          = 0x1033,

            SFC_CALC_SIGNAL_MAX             = 0x1040,
            SFC_CALC_NORM_SIGNAL_MAX        = 0x1041,
            SFC_CALC_MAX_ALL_CHANNELS       = 0x1042,
            SFC_CALC_NORM_MAX_ALL_CHANNELS  = 0x1043,
            SFC_GET_SIGNAL_MAX              = 0x1044,
            SFC_GET_MAX_ALL_CHANNELS        = 0x1045,

            SFC_SET_ADD_PEAK_CHUNK          = 0x1050,

            SFC_UPDATE_HEADER_NOW           = 0x1060,
            SFC_SET_UPDATE_HEADER_AUTO      = 0x1061,

            SFC_FILE_TRUNCATE               = 0x1080,

            SFC_SET_RAW_START_OFFSET        = 0x1090,

            SFC_SET_DITHER_ON_WRITE         = 0x10A0,
            SFC_SET_DITHER_ON_READ          = 0x10A1,
            SFC_GET_DITHER_INFO_COUNT       = 0x10A2,
            SFC_GET_DITHER_INFO             = 0x10A3,

            SFC_GET_EMBED_FILE_INFO         = 0x10B0,

            SFC_SET_CLIPPING                = 0x10C0,
            SFC_GET_CLIPPING                = 0x10C1,

            SFC_GET_INSTRUMENT              = 0x10D0,
            SFC_SET_INSTRUMENT              = 0x10D1,

            SFC_GET_LOOP_INFO               = 0x10E0,

            SFC_GET_BROADCAST_INFO          = 0x10F0,
            SFC_SET_BROADCAST_INFO          = 0x10F1,

            SFC_TEST_IEEE_FLOAT_REPLACE     = 0x6001,
            /*
            ** The following commands are here for backwards compatibility but
            ** should not be used in new code.
            */
            SFC_SET_ADD_DITHER_ON_WRITE     = 0x1070,
            SFC_SET_ADD_DITHER_ON_READ      = 0x1071
        }
        public enum soundFormat
        {
            /* Major formats. */
            SF_FORMAT_WAV           = 0x010000, /* Microsoft WAV format (little endian default). */
            SF_FORMAT_AIFF          = 0x020000, /* Apple/SGI AIFF format (big endian). */
            SF_FORMAT_AU            = 0x030000, /* Sun/NeXT AU format (big endian). */
            SF_FORMAT_RAW           = 0x040000, /* RAW PCM data. */
            SF_FORMAT_PAF           = 0x050000, /* Ensoniq PARIS file format. */
            SF_FORMAT_SVX           = 0x060000, /* Amiga IFF / SVX8 / SV16 format. */
            SF_FORMAT_NIST          = 0x070000, /* Sphere NIST format. */
            SF_FORMAT_VOC           = 0x080000, /* VOC files. */
            SF_FORMAT_IRCAM         = 0x0A0000, /* Berkeley/IRCAM/CARL */
            SF_FORMAT_W64           = 0x0B0000, /* Sonic Foundry's 64 bit RIFF/WAV */
            SF_FORMAT_MAT4          = 0x0C0000, /* Matlab (tm) V4.2 / GNU Octave 2.0 */
            SF_FORMAT_MAT5          = 0x0D0000, /* Matlab (tm) V5.0 / GNU Octave 2.1 */
            SF_FORMAT_PVF           = 0x0E0000, /* Portable Voice Format */
            SF_FORMAT_XI            = 0x0F0000, /* Fasttracker 2 Extended Instrument */
            SF_FORMAT_HTK           = 0x100000, /* HMM Tool Kit format */
            SF_FORMAT_SDS           = 0x110000, /* Midi Sample Dump Standard */
            SF_FORMAT_AVR           = 0x120000, /* Audio Visual Research */
            SF_FORMAT_WAVEX         = 0x130000, /* MS WAVE with WAVEFORMATEX */
            SF_FORMAT_SD2           = 0x160000, /* Sound Designer 2 */
            SF_FORMAT_FLAC          = 0x170000, /* FLAC lossless file format */
            SF_FORMAT_CAF           = 0x180000, /* Core Audio File format */
            SF_FORMAT_WVE           = 0x190000, /* Psion WVE format */
            SF_FORMAT_OGG           = 0x200000, /* Xiph OGG container */
            SF_FORMAT_MPC2K         = 0x210000, /* Akai MPC 2000 sampler */
            SF_FORMAT_RF64          = 0x220000, /* RF64 WAV file */
            /* Subtypes from here on. */

            SF_FORMAT_PCM_S8        = 0x0001, /* Signed 8 bit data */
            SF_FORMAT_PCM_16        = 0x0002, /* Signed 16 bit data */
            SF_FORMAT_PCM_24        = 0x0003, /* Signed 24 bit data */
            SF_FORMAT_PCM_32        = 0x0004, /* Signed 32 bit data */

            SF_FORMAT_PCM_U8        = 0x0005, /* Unsigned 8 bit data (WAV and RAW only) */
            
            SF_FORMAT_FLOAT         = 0x0006, /* 32 bit float data */
            SF_FORMAT_DOUBLE        = 0x0007, /* 64 bit float data */
            
            SF_FORMAT_ULAW          = 0x0010, /* U-Law encoded. */
            SF_FORMAT_ALAW          = 0x0011, /* A-Law encoded. */
            SF_FORMAT_IMA_ADPCM     = 0x0012, /* IMA ADPCM. */
            SF_FORMAT_MS_ADPCM      = 0x0013, /* Microsoft ADPCM. */
            
            SF_FORMAT_GSM610        = 0x0020, /* GSM 6.10 encoding. */
            SF_FORMAT_VOX_ADPCM     = 0x0021, /* OKI / Dialogix ADPCM */
            
            SF_FORMAT_G721_32       = 0x0030, /* 32kbs G721 ADPCM encoding. */
            SF_FORMAT_G723_24       = 0x0031, /* 24kbs G723 ADPCM encoding. */
            SF_FORMAT_G723_40       = 0x0032, /* 40kbs G723 ADPCM encoding. */
            
            SF_FORMAT_DWVW_12       = 0x0040, /* 12 bit Delta Width Variable Word encoding. */
            SF_FORMAT_DWVW_16       = 0x0041, /* 16 bit Delta Width Variable Word encoding. */
            SF_FORMAT_DWVW_24       = 0x0042, /* 24 bit Delta Width Variable Word encoding. */
            SF_FORMAT_DWVW_N        = 0x0043, /* N bit Delta Width Variable Word encoding. */
            
            SF_FORMAT_DPCM_8        = 0x0050, /* 8 bit differential PCM (XI only) */
            SF_FORMAT_DPCM_16       = 0x0051, /* 16 bit differential PCM (XI only) */
            
            SF_FORMAT_VORBIS        = 0x0060, /* Xiph Vorbis encoding. */
            /* Endian-ness options. */
            SF_ENDIAN_FILE          = 0x00000000, /* Default file endian-ness. */
            SF_ENDIAN_LITTLE        = 0x10000000, /* Force little endian-ness. */
            SF_ENDIAN_BIG           = 0x20000000, /* Force big endian-ness. */
            SF_ENDIAN_CPU           = 0x30000000, /* Force CPU endian-ness. */

            SF_FORMAT_SUBMASK       = 0x0000FFFF,
            /// <summary>
            /// Mask a format word with TYPEMASK to get the major format and with SUBMASK to get the
            /// encoding. For example, 0x010002 gives 0x010000 (WAV) and 0x0002 (PCM_16).
            /// </summary>
            SF_FORMAT_TYPEMASK      = 0x0FFF0000,
            SF_FORMAT_ENDMASK       = 0x30000000
        }
        public enum errorCode
        {
            SF_ERR_NO_ERROR = 0,
            SF_ERR_UNRECOGNISED_FORMAT = 1,
            SF_ERR_SYSTEM = 2,
        }

        // open the sound files
        [DllImport("libsndfile", EntryPoint = "sf_open")]
        public static extern IntPtr sf_open([MarshalAs(UnmanagedType.LPStr)] string path, int mode, ref LibsndfileWrapper.SF_INFO soundInfo);

        //open file using a file descriptor.
        [DllImport("libsndfile", EntryPoint = "sf_open_fd")]
        public static extern IntPtr sf_open_fd(int fd, int mode, ref LibsndfileWrapper.SF_INFO soundInfo, int close_desc);

        //call seek on the sndfile
        [DllImport("libsndfile", EntryPoint = "sf_seek")]
        public static extern Int64 sf_seek(IntPtr sndfile, Int64 frames, int whence);

        //pass a special command to a libsndfile
        [DllImport("libsndfile", EntryPoint = "sf_command")]
        public static extern int sf_command(IntPtr sndfile, int command, IntPtr data, int datasize);

        //get the last sndfile error
        [DllImport("libsndfile", EntryPoint = "sf_error")]
        public static extern int sf_error(IntPtr sndfile);

        //returns the current error of the sndfile in text form
        [DllImport("libsndfile", EntryPoint = "sf_strerror")]
        public static extern IntPtr sf_strerror(IntPtr sndfile);

        //returns a error in text form
        [DllImport("libsndfile", EntryPoint = "sf_error_number")]
        public static extern IntPtr sf_error_number(int errnum);

        //prints the error message to stderr
        [DllImport("libsndfile", EntryPoint = "sf_perror")]
        public static extern int sf_perror(IntPtr sndfile);

        //another error function
        [DllImport("libsndfile", EntryPoint = "sf_error_str")]
        public static extern int sf_error_str(IntPtr sndfile, [MarshalAs(UnmanagedType.LPStr)] string str, uint len);

        //use this to verify that a sound file is accepted
        [DllImport("libsndfile", EntryPoint = "sf_format_check")]
        public static extern int sf_format_check(ref LibsndfileWrapper.SF_INFO info);

        //jsut closes the sndfile.
        [DllImport("libsndfile", EntryPoint = "sf_close")]
        public static extern int sf_close(IntPtr sndfile);

        // read and write methods

        //read floats
        [DllImport("libsndfile", EntryPoint = "sf_read_float")]
        public static extern Int64 sf_read_float(IntPtr sndfile, float[] ptr, Int64 items);

        // write floats
        [DllImport("libsndfile", EntryPoint = "sf_write_float")]
        public static extern Int64 sf_write_float(IntPtr sndfile, float[] ptr, Int64 items);

        //read multiple shorts
        [DllImport("libsndfile", EntryPoint = "sf_readf_short")]
        public static extern Int64 sf_readf_short(IntPtr sndfile, short[] ptr, Int64 frames);

        //writes multiple shorts
        [DllImport("libsndfile", EntryPoint = "sf_writef_short")]
        public static extern Int64 sf_writef_short(IntPtr sndfile, short[] ptr, Int64 frames);
        
        //read multiple ints
        [DllImport("libsndfile", EntryPoint = "sf_readf_int")]
        public static extern Int64 sf_readf_int(IntPtr sndfile, int[] ptr, Int64 frames);
        
        //writes multiple ints
        [DllImport("libsndfile", EntryPoint = "sf_writef_int")]
        public static extern Int64 sf_writef_int(IntPtr sndfile, int[] ptr, Int64 frames);
        
        //reads multiple floats
        [DllImport("libsndfile", EntryPoint = "sf_readf_float")]
        public static extern Int64 sf_readf_float(IntPtr sndfile, float[] ptr, Int64 frames);
        
        //writes multiple floats
        [DllImport("libsndfile", EntryPoint = "sf_writef_float")]
        public static extern Int64 sf_writef_float(IntPtr sndfile, float[] ptr, Int64 frames);

        [DllImport("libsndfile", EntryPoint = "sf_readf_double")]
        public static extern Int64 sf_readf_double(IntPtr sndfile, double[] ptr, Int64 frames);

        [DllImport("libsndfile", EntryPoint = "sf_writef_double")]
        public static extern Int64 sf_writef_double(IntPtr sndfile, double[] ptr, Int64 frames);

        //additional read and write formats
        [DllImport("libsndfile", EntryPoint = "sf_read_short")]
        public static extern Int64 sf_read_short(IntPtr sndfile, short[] ptr, Int64 items);

        [DllImport("libsndfile", EntryPoint = "sf_write_short")]
        public static extern Int64 sf_write_short(IntPtr sndfile, short[] ptr, Int64 items);

        [DllImport("libsndfile", EntryPoint = "sf_read_int")]
        public static extern Int64 sf_read_int(IntPtr sndfile, int[] ptr, Int64 items);

        [DllImport("libsndfile", EntryPoint = "sf_read_int")]
        public static extern Int64 sf_read_int(IntPtr sndfile, byte[] ptr, Int64 items);

        [DllImport("libsndfile", EntryPoint = "sf_write_int")]
        public static extern Int64 sf_write_int(IntPtr sndfile, int[] ptr, Int64 items);

        [DllImport("libsndfile", EntryPoint = "sf_read_double")]
        public static extern Int64 sf_read_double(IntPtr sndfile, double[] ptr, Int64 items);

        [DllImport("libsndfile", EntryPoint = "sf_write_double")]
        public static extern Int64 sf_write_double(IntPtr sndfile, double[] ptr, Int64 items);

        //RAW functions
        [DllImport("libsndfile", EntryPoint = "sf_write_raw")]
        public static extern Int64 sf_write_raw(IntPtr sndfile, float[] ptr, Int64 items);

        //read raw
        [DllImport("libsndfile", EntryPoint = "sf_read_raw")]
        public static extern Int64 sf_read_raw(IntPtr sndfile, IntPtr ptr, Int64 items);

        public LibsndfileWrapper()
        {
            mSoundInfo = new SF_INFO();
            mFloatBuffer = new float[BUFFER_LEN];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLibraryVersion()
        {
            // 128 bytes are given to the library for the version text. Its returned length bounds
            // how much of the buffer is turned into a string.
            IntPtr pString = Marshal.AllocHGlobal(128);

            // A zero handle is passed because the library version does not depend on any open
            // file.
            int len = sf_command(System.IntPtr.Zero, (int)commandId.SFC_GET_LIB_VERSION, pString, 128);

            string result = Marshal.PtrToStringAnsi(pString, len);
            Marshal.FreeHGlobal(pString);
            return result;
        }

        // SFC_SET_BROADCAST_INFO
        // Set the SF_BROADCAST_INFO data on the specified file.
        // Returns the error code of the file after the data was set
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int SetBroadCastInformation(string aFileName, SF_BROADCAST_INFO aBWFInfo)
        {
            SF_INFO pInfo = new SF_INFO();
            // libsndfile takes the chunk only before any data is written, so the output file this
            // wrapper is writing is set through its open handle; any other file is opened RDWR.
            IntPtr pNewSoundIn = aFileName == mOutputFile ? mSoundOut : sf_open(aFileName, (int)fileMode.SFM_RDWR, ref pInfo);
            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(aBWFInfo));
            int error;
            string errorString; 
            try
            {
                // The struct's char arrays must be exactly as long as their SizeConst, or the
                // marshal step throws. With natural alignment, the native layout matches the library
                // struct.
                Marshal.StructureToPtr(aBWFInfo, pointer, false);
                //SF_TRUE is success
                error = sf_command(pNewSoundIn, (int)commandId.SFC_SET_BROADCAST_INFO,
                                            pointer,
                                            Marshal.SizeOf(aBWFInfo));
                errorString = Marshal.PtrToStringAnsi(sf_error_number(error));
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }

            // The error is read before sf_close, because the handle is invalid afterwards.
            int outError = sf_error(pNewSoundIn);

            int outRes = pNewSoundIn == mSoundOut ? 0 : sf_close(pNewSoundIn);

            return outError;
        }

        // This reads the current data off of the file
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetSoundFileType(string aFilename, ref SF_INFO aSoundInfo, ref SF_BROADCAST_INFO aBWFinfo)
        {
            IntPtr pNewSoundIn = IntPtr.Zero;
            // aSoundInfo is filled by sf_open, so the caller receives the rate, channels and
            // format together with the broadcast data.
            pNewSoundIn = sf_open(aFilename, (int)fileMode.SFM_READ, ref aSoundInfo);
            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(aBWFinfo));
            int error = 0;
            string errorString;
            try
            {
                error = sf_command(pNewSoundIn, (int)commandId.SFC_GET_BROADCAST_INFO,
                                            pointer,
                                            Marshal.SizeOf(aBWFinfo));
                errorString = Marshal.PtrToStringAnsi(sf_error_number(error));
                // The struct is copied back only when the command returns SF_TRUE. Otherwise
                // aBWFinfo keeps the value the caller passed in.
                if (error == 1) // successful run
                {
                    aBWFinfo = (SF_BROADCAST_INFO)Marshal.PtrToStructure(pointer, typeof(SF_BROADCAST_INFO));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }

            int outError = sf_error(pNewSoundIn);

            int outRes = sf_close(pNewSoundIn);

            return outError;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Initialize(string inputFile, soundFormat formatType)
        {
            string outFile;
            // The major format lives in the bits above the subtype, so a value such as WAV |
            // PCM_16 (0x010002) still falls in the WAV range and sits below AIFF. Each branch
            // tests a half-open range between two neighbouring major formats.
            if (formatType >= soundFormat.SF_FORMAT_WAV && formatType < soundFormat.SF_FORMAT_AIFF)    //  Wav   
                outFile = inputFile + "_wav.wav";
            else if (formatType >= soundFormat.SF_FORMAT_AIFF && formatType < soundFormat.SF_FORMAT_AU)  //  Aiff     
                outFile = inputFile + "_aiff.aiff";
            else if (formatType >= soundFormat.SF_FORMAT_AU && formatType < soundFormat.SF_FORMAT_RAW)   //  AU    
                outFile = inputFile + "_au.au";
            else if (formatType >= soundFormat.SF_FORMAT_RAW && formatType < soundFormat.SF_FORMAT_PAF)   //  RAW
                outFile = inputFile + "_raw.raw";
            else if (formatType >= soundFormat.SF_FORMAT_PAF && formatType < soundFormat.SF_FORMAT_SVX)   //  Paris Audio File     
                outFile = inputFile + "_paf.paf";
            else if (formatType >= soundFormat.SF_FORMAT_SVX && formatType < soundFormat.SF_FORMAT_NIST)   //  Amiga iff / svx8 / sv16     
                outFile = inputFile + "_svx.svx";
            else if (formatType >= soundFormat.SF_FORMAT_NIST && formatType < soundFormat.SF_FORMAT_VOC)   //  Sphere NIST Format      
                outFile = inputFile + "_nist.nist";
            else if (formatType >= soundFormat.SF_FORMAT_VOC && formatType < soundFormat.SF_FORMAT_IRCAM)   // VOC Files     
                outFile = inputFile + "_voc.voc";
            else if (formatType >= soundFormat.SF_FORMAT_IRCAM && formatType < soundFormat.SF_FORMAT_W64)   //  Berkley/IRCAM/CARL Format
                outFile = inputFile + "_ircam.ircam";
            else if (formatType >= soundFormat.SF_FORMAT_W64 && formatType < soundFormat.SF_FORMAT_MAT4)    //  Sonic Foundry's 64 bit RIFF/WAV
                outFile = inputFile + "_w64.w64";
            else if (formatType >= soundFormat.SF_FORMAT_MAT4 && formatType < soundFormat.SF_FORMAT_PVF)    //  Matlab V4.2 / V5.0, GNU Octave 2.0 / 2.1
                outFile = inputFile + "_mat4.mat4";
            else if (formatType >= soundFormat.SF_FORMAT_PVF && formatType < soundFormat.SF_FORMAT_XI)    //  Portable Voice Format     
                outFile = inputFile + "_pvf.pvf";
            else if (formatType >= soundFormat.SF_FORMAT_XI && formatType < soundFormat.SF_FORMAT_HTK)   //  Fast Tracker 2 Extended Instrument  
                outFile = inputFile + "_xi.xi";
            else if (formatType >= soundFormat.SF_FORMAT_HTK && formatType < soundFormat.SF_FORMAT_SDS)   //  HMM Tool Kit Format  
                outFile = inputFile + "_htk.htk";
            else if (formatType >= soundFormat.SF_FORMAT_SDS)   //  MIDI sample dump format and all later formats
                outFile = inputFile + "_sds.sds";
            else
                outFile = inputFile + "_raw.raw";
            // The derived name only appends to inputFile, so "a.wav" with WAV becomes
            // "a.wav_wav.wav".
            return Initialize(inputFile, outFile, formatType);
        }

        // initialize the library
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Initialize(string inputFile, string outputFile, soundFormat formatType)
        {
            try
            {
                //store the paths for i/o
                mInputFile = inputFile;
                mOutputFile = outputFile;
                mFormatType = formatType;
                //open the input file. for reading
                mSoundIn = sf_open(inputFile,(int) fileMode.SFM_READ, ref mSoundInfo);
                if (mSoundIn == System.IntPtr.Zero)
                {
                    // sf_error on a null handle reports the library's last global open error
                    // rather than a per-file one.
                    return sf_error(mSoundIn);// return the error
                }

                //use the requested format for the output file
                mSoundInfo.format = (int)formatType;
                //check the info struct
                if (sf_format_check(ref mSoundInfo) == 0)
                {
                    // A rejected format leaves mSoundIn open until Close is called.
                    return -1;
                }

                //open the output file.
                
                mSoundOut = sf_open(outputFile, (int)fileMode.SFM_WRITE, ref mSoundInfo);
                if (mSoundOut == System.IntPtr.Zero)
                {
                    return sf_error(mSoundOut);
                }
                return 0;  // success
            }
            catch (System.Exception ex)
            {
                return -1;  // failed
            }
        }

        //added for converting V2 WAV Files to V1 Wave files.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int InitializeForWriting(string anOutputFile, SF_INFO aSoundInfo)
        {
            try
            {
                // The caller's SF_INFO is used as given, so its samplerate, channels and format
                // must describe the file that is to be written.
                mSoundInfo = aSoundInfo;
                mOutputFile = anOutputFile;
                //check the info struct
                if (sf_format_check(ref mSoundInfo) == 0)
                {
                    return -1;
                }

                //open the output file.
                
                mSoundOut = sf_open(anOutputFile, (int)fileMode.SFM_WRITE, ref mSoundInfo);
                if (mSoundOut == System.IntPtr.Zero)
                {
                    return sf_error(mSoundOut);
                }

                return 0;  // success
            }
            catch (System.Exception ex)
            {
                return -1;  // failed
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int InitializeForReading(string anInputFile, ref SF_INFO aSoundInfo)
        {
            try
            {
                // For a plain read, sf_open overwrites these fields. Only RAW input needs them set
                // beforehand.
                mSoundInfo = aSoundInfo;
                mInputFile = anInputFile;
                // A failed open leaves mSoundIn zero and returns the library's error code.
                mSoundIn = sf_open(anInputFile, (int)fileMode.SFM_READ, ref mSoundInfo);
                if (mSoundIn == System.IntPtr.Zero)
                {
                    return sf_error(mSoundIn);
                }
                return 0;  // success
            }
            catch (System.Exception ex)
            {
                return -1;  // failed
            }
        }

        // read the file (in shorts)
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Int64 ReadShorts(ref short[] aBuffer)
        {
            // The count is in samples across all channels, not frames, so the buffer length should
            // be a multiple of the channel count.
            Int64 result = sf_read_short(mSoundIn, aBuffer, aBuffer.Length);
            return result;
        }

        // read the file (ints)
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Int64 ReadInts( ref int[] aBuffer)
        {
            // At most BUFFER_LEN ints are read, and never more than aBuffer can hold.
            return sf_read_int(mSoundIn, aBuffer , Math.Min(aBuffer.Length, BUFFER_LEN));
        }

        // read the file (in floats)
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Int64 ReadFloat()
        {
            return sf_read_float(mSoundIn, mFloatBuffer, BUFFER_LEN);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Int64 ReadFloat(ref float[] aBuffer)
        {
            // This always reads into the shared mFloatBuffer. On success the caller's reference is
            // pointed at that same array, so the next read overwrites the data the caller holds.
            Int64 result = sf_read_float(mSoundIn, mFloatBuffer, BUFFER_LEN);
            // On zero or a negative result the caller's buffer is left as it was.
            if (result > 0)
                aBuffer = mFloatBuffer;
            return result;
        }

        // write the file (in floats)
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Int64 WriteFloat(Int64 aCount)
        {
            // aCount is what the last ReadFloat returned, so a short last read writes no stale
            // samples.
            Int64 result = sf_write_float(mSoundOut, mFloatBuffer, aCount);
            return result;
        }

        // write the file (in short)
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Int64 WriteShort(short[] aBuffer)
        {
            Int64 result = sf_write_short(mSoundOut, aBuffer, aBuffer.Length);
            return result;
        }

        // write the file (in int)
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Int64 WriteInt(int[] aBuffer)
        {
            Int64 result = sf_write_int(mSoundOut, aBuffer, aBuffer.Length);
            return result;
        }

        //close the files, must call in case the header gets messed up.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            // SFC_UPDATE_HEADER_NOW rewrites the output header with the final data length before
            // the handle is closed.
            sf_command(mSoundOut, (int)commandId.SFC_UPDATE_HEADER_NOW , System.IntPtr.Zero, 0);
            // mSoundIn is closed here even when only InitializeForWriting was used, so in that
            // case this closes a zero handle.
            sf_close(mSoundIn);
            sf_close(mSoundOut);
        }

        // split method for splitting stereo files down into individual channels
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Split(string aSourceFileName, List<string> aFileNameList)
        {
            //holds the count of file handles
            int channelcounter = 0;
            //the size of the buffer used for copying the data of the file into multiple channels
            int local_block_size = 65536;

            //declare a list of pointers for the output file handles
            List<IntPtr> local_sndfile_list = new List<IntPtr>();
            // sf_open fills this struct for a file opened for reading, so the caller leaves it
            // zeroed.
            SF_INFO fileInfo = new SF_INFO();

            //declare a pointer to the input data
            IntPtr localSndfileInput = sf_open(aSourceFileName, (int)fileMode.SFM_READ, ref fileInfo);

            //make sure the input file was opened successfully
            if (localSndfileInput == System.IntPtr.Zero)
                return sf_error(localSndfileInput);// return the error if failed

            //make sure that the number of channels in the file is the same as the number of output file names
            if (aFileNameList.Count != fileInfo.channels)
                return -1;
            //if we didnt fail, loop thru the filename list and open a output file handle for each channel
            foreach( String fileName in aFileNameList)
            {
                //set the info structure for writing (change to single channel)
                SF_INFO localOutInfo = fileInfo;
                // Each output file copies the source rate and format and changes only the channel
                // count to 1. The copied format must also be valid for mono, or sf_open returns
                // zero for that file.
                localOutInfo.channels = 1;
                //create the output file handle
                IntPtr localSndFile = sf_open(fileName, (int)fileMode.SFM_WRITE, ref localOutInfo);
                //if we succeeded add the file handle to the list of handles 
                if (localSndFile != System.IntPtr.Zero)
                {
                    local_sndfile_list.Add(localSndFile);
                }
                else
                {
                    foreach (IntPtr openedFile in local_sndfile_list)
                        sf_close(openedFile);
                    sf_close(localSndfileInput);
                    return sf_error(localSndFile);
                }

                // The counter goes up once for each output file that was opened and added to
                // local_sndfile_list.
                channelcounter++;
            }

            //create a buffer to hold the data in
            float[] localbuffer = new float[local_block_size * fileInfo.channels];
            //create a buffer to hold the output in.
            float[] localOutBuffer = new float[local_block_size];

            // fileInfo.frames is the frame count that sf_open reported for the source. The loop
            // counts down from it, so a file with zero frames writes empty outputs and returns 0.
            long localFrames = fileInfo.frames;

            //loop thru the file untill its complete
            while( localFrames > 0)
            {
                // Reads at most local_block_size (65536) frames per pass. For example, 150000
                // frames are read as 65536, 65536 and then 18928.
                long localreaded = (localFrames < local_block_size) ? localFrames : local_block_size;

                // A short read ends the split with 10, and the handles opened so far are left
                // open. The loop never runs past fileInfo.frames, so at end of file every read is
                // asked for exactly the frames that remain.
                if( sf_readf_float( localSndfileInput, localbuffer, localreaded) != localreaded)
                    return 0xa; //return 10 for failure to read

                //for each channel in number of channels read localreaded frames into the proper temp buffer and then 
                for(int localFileCount = 0; localFileCount < channelcounter; localFileCount++)
                {
                    //loop through the data in the read buffer and split each value into its own frame so
                    // that when we write each set of data to the individual channels it is done correctly.
                    for (int localSplitCount = 0; localSplitCount < localreaded; localSplitCount++)
                    {
                        // Frames are interleaved, so channel c of frame f sits at f *
                        // channelcounter + c. For example, with 2 channels, frame 3 of channel 1
                        // is at index 7.
                        localOutBuffer[localSplitCount] = localbuffer[localSplitCount * channelcounter + localFileCount];
                    }
                    //write the time splitted data into its local output file handle
                    if( sf_write_float(local_sndfile_list[localFileCount], localOutBuffer, localreaded) != localreaded)
                        return 0xa;// return 10 for failure to write
                }
                // reduce the total items to write by the amount written.
                localFrames -= localreaded;
            }

            //close all file handles
            for (int i = 0; i < channelcounter; i++)
                sf_close(local_sndfile_list[i]);

            //check to make sure the source file handle was deef properly
            if (localSndfileInput != System.IntPtr.Zero)
                sf_close(localSndfileInput);
            return 0; // success
        }
    }
}
