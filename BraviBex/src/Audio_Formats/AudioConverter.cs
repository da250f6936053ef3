/*
 * Converts a project's audio files to a chosen file type and bit depth, then points the project's
 * file list and clips at the converted copies. ConvertAll walks the project's files, clones each
 * one that needs work, and passes it to StartConvert, then calls ReplaceReferencedAudioFileInClip.
 * StartConvert picks a path by type. A take-file source goes to convertFromBWF, and a take-file
 * target goes to ConvertAudioFileToWAVE, which writes the header by hand. WAV, BWF, AIFF and AIFC
 * targets go to DoConversionWithLibrary, using the flag built by GetFormatFlag. The fields
 * m_TargetFolder, m_TargetProjectBitRate and libSndfile are set by earlier calls and read by later
 * ones, so the order of calls within one conversion matters. Progress, status and log text leave
 * only through the three events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using BraviBex.EventHandlers;
using BraviBex.Model;

namespace BraviBex.Audio_Formats
{
    /// <summary>
    /// Keeps per-run state in fields instead of passing it along, so StartConvert and its helpers
    /// read the folder and bit rate that ConvertAll stored just before calling them.
    /// </summary>
    public class AudioConverter
    {
        /// <summary>
        /// Used only as the starting capacity of the two StringBuilders in the second constructor.
        /// </summary>
        private const int MAX_PATH = 260;
        /// <summary>
        /// Values are combined with bitwise OR. The major format sits in bits 16 to 27 (TYPEMASK),
        /// the encoding subtype in the low 16 bits (SUBMASK) and the byte order in bits 28 and 29
        /// (ENDMASK). For example, PCM_24 | AIFF is 0x020003; masking with TYPEMASK gives back
        /// 0x020000 and masking with SUBMASK gives 0x0003.
        /// </summary>
        public enum soundFormat {
  //
  // Major formats.
  //
  WAV  = 0x010000,       // Microsoft WAV format (little endian default). 
  AIFF = 0x020000,       // Apple/SGI AIFF format (big endian). 
  AU   = 0x030000,       // Sun/NeXT AU format (big endian). 
  RAW  = 0x040000,       // RAW PCM data. 
  PAF  = 0x050000,       // Ensoniq PARIS file format. 
  SVX  = 0x060000,       // Amiga IFF / SVX8 / SV16 format. 
  NIST = 0x070000,       // Sphere NIST format. 
  VOC  = 0x080000,       // VOC files. 
  IRCAM= 0x0A0000,       // Berkeley/IRCAM/CARL 
  W64  = 0x0B0000,       // Sonic Foundry's 64 bit RIFF/WAV 
  MAT4 = 0x0C0000,       // Matlab (tm) V4.2 / GNU Octave 2.0 
  MAT5 = 0x0D0000,       // Matlab (tm) V5.0 / GNU Octave 2.1 
  PVF  = 0x0E0000,       // Portable Voice Format 
  XI   = 0x0F0000,       // Fasttracker 2 Extended Instrument 
  HTK  = 0x100000,       // HMM Tool Kit format 
  SDS  = 0x110000,       // Midi Sample Dump Standard 
  AVR  = 0x120000,       // Audio Visual Research 
  WAVEX= 0x130000,       // MS WAVE with WAVEFORMATEX
  SD2  = 0x160000,       // Sound Designer 2 
  FLAC = 0x170000,       // FLAC lossless file format 
  CAF  = 0x180000,       // Core Audio File format
  WVE  = 0x190000,       // Psion WVE format
  OGG  = 0x200000,       // Xiph OGG container
  MPC2K= 0x210000,       // Akai MPC 2000 sampler
  RF64 = 0x220000,       // RF64 WAV file
  /// <summary>
  /// Clears or extracts the subtype. GetFormatFlag uses its complement to drop a PCM subtype before
  /// setting ULAW.
  /// </summary>
  SUBMASK = 0x0000FFFF,
  TYPEMASK = 0x0FFF0000, 

  //
  // Subtypes from here on.
  //

  PCM_S8           = 0x0001,  // Signed 8 bit data 
  PCM_16           = 0x0002,  // Signed 16 bit data 
  PCM_24           = 0x0003,  // Signed 24 bit data 
  PCM_32           = 0x0004,  // Signed 32 bit data 

  PCM_U8           = 0x0005,  // Unsigned 8 bit data (WAV and RAW only) 

  FLOAT            = 0x0006,  // 32 bit float data 
  DOUBLE           = 0x0007,  // 64 bit float data 

  ULAW             = 0x0010,  // U-Law encoded. 
  ALAW             = 0x0011,  // A-Law encoded. 
  IMA_ADPCM	   = 0x0012,  // IMA ADPCM. 
  MS_ADPCM	   = 0x0013,  // Microsoft ADPCM. 

  GSM610	      = 0x0020,  // GSM 6.10 encoding. 
  VOX_ADPCM	      = 0x0021,  // OKI / Dialogix ADPCM 

  G721_32	      = 0x0030,  // 32kbs G721 ADPCM encoding. 
  G723_24	      = 0x0031,  // 24kbs G723 ADPCM encoding. 
  G723_40	      = 0x0032,  // 40kbs G723 ADPCM encoding. 

  DWVW_12	      = 0x0040,  // 12 bit Delta Width Variable Word encoding. 
  DWVW_16	      = 0x0041,  // 16 bit Delta Width Variable Word encoding. 
  DWVW_24	      = 0x0042,  // 24 bit Delta Width Variable Word encoding. 
  DWVW_N	      = 0x0043,  // N bit Delta Width Variable Word encoding. 

  DPCM_8           = 0x0050,  // 8 bit differential PCM (XI only) 
  DPCM_16          = 0x0051,  // 16 bit differential PCM (XI only) 

  /// <summary>
  /// Zero, so GetFormatFlag can use it as a neutral start value; ORing it into a flag changes
  /// nothing.
  /// </summary>
  ENDIAN_FILE      = 0x00000000, // Default file endian-ness. 
  ENDIAN_LITTLE    = 0x10000000, // Force little endian-ness. 
  ENDIAN_BIG       = 0x20000000, // Force big endian-ness. 
  ENDIAN_CPU       = 0x30000000, // Force CPU endian-ness. 

  /// <summary>
  /// Covers both byte-order bits, so it has the same value as ENDIAN_CPU.
  /// </summary>
  ENDMASK          = 0x30000000
} ;

        AudioConverter.soundFormat m_SndfileFormatMajor;
        AudioConverter.soundFormat m_SndfileFormatSubType;

        StringBuilder m_OutputLine = new StringBuilder();
        StringBuilder m_ErrorLine = new StringBuilder();

        /// <summary>
        /// Shared wrapper instance. GetLibsndfileVersion and DoConversionWithLibrary create it
        /// lazily, and StartConvert replaces it for every file. CheckSoundFormat uses it without a
        /// null check, so it relies on StartConvert having created it first.
        /// </summary>
        LibsndfileWrapper libSndfile;
        LibsndfileWrapper.SF_INFO sfInfo;
        /// <summary>
        /// Read only by the copy loop in DoConversionWithLibrary. Setting it to true ends that loop
        /// before the next block is written. The take-file paths never check it.
        /// </summary>
        public bool killSwitch = false;

        /// <summary>
        /// Zero means no bit rate was chosen. In that case ConvertAll adopts the bit rate of the
        /// first file it actually converts and keeps it for every later file, because it only
        /// overwrites the field while it is still 0.
        /// </summary>
        public int m_TargetProjectBitRate = 0;
        /// <summary>
        /// An empty value means "use the source file's folder". StartConvert fills it from the
        /// source directory, which is why ConvertAll resets it before each file.
        /// </summary>
        private string m_TargetFolder = string.Empty;

        private int m_MaximumProgress = 100;        
        public event ProgressEventHandler UpdateProgress;
        public event ProgressStatusEventHandler UpdateProgressStatus;
        public event WriteLogEventHandler WriteLog;
        public int MaximumProgress
        {
            get { return m_MaximumProgress; }
            set
            {
                m_MaximumProgress = value;
            }
        }
        
        /// <summary>
        /// Equals 98304 = 96 × 1024, which divides evenly by 2 and by 3 (49152 and 32768). Byte
        /// blocks read by convertFromBWF therefore split into whole 16-bit or 24-bit samples, and
        /// only the last block can be shorter. It is also the element count of the sample arrays in
        /// ConvertAudioFileToWAVE.
        /// </summary>
        int READBLOCKSIZE = 98304;

        /// <summary>
        /// Leaves libSndfile null; the wrapper is created later, on first use.
        /// </summary>
        public AudioConverter()
        {            
            m_OutputLine = new StringBuilder();
            m_ErrorLine = new StringBuilder();

            killSwitch = false;
            m_TargetProjectBitRate = 0;
            m_TargetFolder = string.Empty;
        }

        /// <summary>
        /// Keeps only the bit rate; the source file argument is not stored anywhere.
        /// </summary>
        public AudioConverter(AudioFile aSourceAudioFile, int aTargetProjectBitRate)
        {
            m_OutputLine = new StringBuilder();
            m_ErrorLine = new StringBuilder();

            killSwitch = false;
            m_TargetProjectBitRate = 0;
            m_TargetFolder = String.Empty;

            m_OutputLine.Capacity = MAX_PATH;
            m_ErrorLine.Capacity = MAX_PATH;

            m_TargetProjectBitRate = aTargetProjectBitRate;
        }

        /// <summary>
        /// Creates the shared wrapper if needed. That same instance is reused by later calls until
        /// StartConvert replaces it.
        /// </summary>
        public string GetLibsndfileVersion()
        {
            if (libSndfile == null) libSndfile = new LibsndfileWrapper();
            return libSndfile.GetLibraryVersion() ;
        }

        /// <summary>
        /// Always passes this as the sender, whatever is passed in sender. The other two raisers
        /// forward the sender they are given.
        /// </summary>
        protected void Fire_UpdateProgress(object sender, int percent)
        {
            // Raises nothing when no handler is attached.
            if (UpdateProgress != null)
                UpdateProgress(this, percent);
        }


        protected void Fire_WriteLog(object sender, string text, bool isError)
        {
            if (WriteLog != null)
                WriteLog(sender, text, isError);
        }

        protected void Fire_UpdateProcessStatus(object sender, string text)
        {
            if (UpdateProgressStatus != null)
                UpdateProgressStatus(sender, text);
        }

        /// <summary>
        /// This function goes through a Project XML-Model and converts all audio files in it by the choosen attributes
        /// 
        /// :aTargetProject: the new xml-Model
        /// :aTypeId: the new file type for its attribute
        /// :aBitRate: the new bitrate
        /// :aTargetFolder: the new folder path for its attribute
        /// :aBackgroundWorker: the working thread
        /// :aWorkEventArgs: 
        /// :userSettings: the settings deciding whether existing files are overwritten
        /// :return: a list of all converted audio files
        /// </summary>
        public List<AudioFile> ConvertAll(Project aTargetProject, int aTypeId, int aBitRate, string aTargetFolder,
                                          BackgroundWorker aBackgroundWorker, DoWorkEventArgs aWorkEventArgs, UserSettings userSettings)
        {
            // Incremented before any skip check, so it always equals i.
            // ReplaceReferencedAudioFileInClip uses it as the list slot to overwrite.
            int index = -1;

            //backup list
            List<AudioFile> fileList = aTargetProject.AudioFileList;

            //amount of sounds
            int amountFiles = aTargetProject.AudioFileCount;

            //list with the actual audio files
            List<AudioFile> converterList = new List<AudioFile>();

            //set path
            m_TargetProjectBitRate = aBitRate;
            m_TargetFolder = aTargetFolder;
              
            // The share of 100 that each converted file adds. With 4 files it is 25. Skipped files
            // add nothing, so with 3 files where one is skipped the reports are 33 and 66. With 0
            // files the double division gives infinity, but the loop then never runs.
            var current = 100.0 / amountFiles;
            double result = 0;
            // Bounded by AudioFileCount while indexing AudioFileList.
            // ReplaceReferencedAudioFileInClip only overwrites slots, so the list length stays the
            // same while looping.
            for (int i = 0; i < amountFiles; i++)
            {
                index++;

                var file = aTargetProject.AudioFileList[i];

                // A missing source file is skipped without a log entry and does not advance
                // progress.
                if (!File.Exists(file.FilePath))
                    continue;

                // Files already in the requested type and bit rate are left alone and do not
                // appear in the returned list.
                if (aTypeId == file.TypeId && aBitRate == file.BitRate) continue;
                if (aTypeId == file.TypeId && aBitRate == file.BitRate) continue;

                // Type 10 together with bit rate 10 asks to keep both values, so there is nothing
                // to convert.
                if (aTypeId == 10 && aBitRate == 10) continue;

                //show the progress..
                result += current;

                // Progress is reported before the cancellation check, so a cancelled run still
                // shows the name of the file it stopped at.
                aBackgroundWorker.ReportProgress((int)Math.Floor(result), "Converting: " + file.FileName);

                // Cancellation is checked once per file, never in the middle of one. The returned
                // list holds the files finished so far, and their project references have already
                // been replaced.
                if (aBackgroundWorker.CancellationPending)
                {
                    aWorkEventArgs.Cancel = true;
                    aBackgroundWorker.ReportProgress(0, "Conversion canceled !");
                    return converterList;
                }

                //brand new audiofile!
                var newAudioFile = (AudioFile)file.Clone();

                if (m_TargetProjectBitRate == 0) 
                    m_TargetProjectBitRate = file.BitRate;

                // A value of 10 keeps the clone's existing type or bit rate.
                if (aTypeId != 10) newAudioFile.TypeId = aTypeId;
                if (aBitRate != 10) newAudioFile.BitRate = m_TargetProjectBitRate;

                //Save original path
                newAudioFile.FilePathOriginal = newAudioFile.FilePath;

                //if no path is given, keep the old ones...
                if (aTargetFolder == string.Empty)
                    newAudioFile.FileDirectory = file.FileDirectory;                    
                else
                    newAudioFile.FileDirectory = aTargetFolder;

                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(newAudioFile.FileDirectory))
                {
                    Directory.CreateDirectory(newAudioFile.FileDirectory);
                }

                //convert a file
                m_TargetFolder = aTargetFolder;
                // StartConvert sets the target's FilePath and writes the file. The folder was
                // reset just above so that a fallback to one file's source folder does not carry
                // over to the next file.
                StartConvert(file, ref newAudioFile, userSettings.OverWriteExistingAudioFiles);

                // Reads the header back from the path StartConvert chose, so the object's fields
                // follow the written file.
                newAudioFile.GetHeader(newAudioFile.FilePath);

                //mark as converted file
                newAudioFile.StatusId = 5; //we only use converted files from now on ! check sequencelist in projectxml for corresponding 
                                           //name changes!!

                //update refererences for mapping/sequencelist/tracks in the project xml
                ReplaceReferencedAudioFileInClip(aTargetProject, newAudioFile, index);

                //add converted file to the new file list
                converterList.Add(newAudioFile);
            }

            return converterList;
        }

        /// <summary>
        /// Only overwrites slot anIndex if the project finds a file with the same FileId and
        /// channel count. Clips are then matched on FileId alone, and each match gets the new
        /// object.
        /// </summary>
        public void ReplaceReferencedAudioFileInClip(Project aTargetProject, AudioFile anAudioFile, int anIndex)
        {
            //seek the new audio file save its fileid in our UsedaudioFile list
            AudioFile audioFile = aTargetProject.FindAudioFileByIdInList(anAudioFile.FileId, anAudioFile.Channels);
            // When no file is found, the list slot keeps the old file, but matching clips are
            // still switched below.
            if (audioFile != null) {
                //overwrite them
                aTargetProject.AudioFileList[anIndex] = anAudioFile;
            }

            //tracks
            foreach (Track track in aTargetProject.TrackList)
            {
                //clips
                foreach (Clip clip in track.ClipList)
                {
                    //compare clip-fileId with audiofileid and use new file if succeeded
                    if (clip.File.FileId == anAudioFile.FileId)
                    {
                        // The clip and the list slot now hold the same object, so a later change
                        // to it shows up in both.
                        clip.File = anAudioFile;
                    }
                }
            }
        }
        
        /// <summary>
        /// This function gets an audio file and converts it!
        /// </summary>
        public void StartConvert(AudioFile aSourceAudio, ref AudioFile aTargetAudioFile, bool overwriteExisting)
        {
            //save sourcerate
            aTargetAudioFile.SampleRate = aSourceAudio.SampleRate;
            
            //target bitrate different ? then set global target bitrate as target for each file
            if (aTargetAudioFile.BitRate != m_TargetProjectBitRate && m_TargetProjectBitRate != 10)
            {
                // A project bit rate of 10 means "keep", so it does not override the file's own
                // bit rate.
                aTargetAudioFile.BitRate = m_TargetProjectBitRate;
            }
            
            //check if target directory was set !
            if (m_TargetFolder == string.Empty)
                m_TargetFolder = aSourceAudio.FileDirectory;

            //init audiowriter!!

            libSndfile = new LibsndfileWrapper();
            // A fresh wrapper for every file. CheckSoundFormat and DoConversionWithLibrary then
            // use this instance.
            sfInfo = new LibsndfileWrapper.SF_INFO();

            // Take-file sources (type 12, SscFormat) take a separate path that reads the raw sample
            // bytes itself, and it returns here. The library branches below never see them.
            if (aSourceAudio.TypeId == (int)FormatType.TFF) //.tff
            {
                // The target type is passed in but not used for branching here. The pair of source
                // and target bit rates decides what gets written.
                this.convertFromBWF(aSourceAudio, ref aTargetAudioFile, aTargetAudioFile.TypeId, overwriteExisting);
                // Returning here keeps a take-file source out of the target-type dispatch below.
                // There, WAV, BWF, AIFF and AIFC targets go to the library, while any other target
                // type writes no file at all.
                return;
            }

            //WAV (Microsoft) | AIFF (Apple/SGI) | AU (Sun/NeXT) | RAW(header-less) | PAF (Ensoniq) | SVX (Amiga) | NIST (Sphere) | VOC (Creative)
            //IRCAM (Berkeley) | W64 (Sonic Foundry) | MAT4 (Matlab) | MAT5 (Matlab) | PVF (PormatbleVoice) | XI (FastTracker 2) | HTK (HMM ToolKit)
            //| NWAV (SDSMIDI) | AVR (Audio Visual R.) | MPC2000 | RF64

            if (aTargetAudioFile.TypeId == (int)FormatType.TFF) //.tff
            {
                // Builds the path by hand and adds a separator only if needed. For example, folder
                // "out\takes" with base name "take1" becomes "out\takes\take1.tff".
                if (m_TargetFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    aTargetAudioFile.FilePath = m_TargetFolder + aTargetAudioFile.FileBaseName + ".tff";
                else
                    aTargetAudioFile.FilePath = m_TargetFolder + Path.DirectorySeparatorChar + aTargetAudioFile.FileBaseName + ".tff";
                
                // Writes when the file is absent or overwriting is allowed; otherwise it only logs
                // that the file was skipped.
                if (!File.Exists(aTargetAudioFile.FilePath) || overwriteExisting) {
                    //create broadcast-information, if not existent
                    ConvertAudioFileToWAVE(aSourceAudio, aTargetAudioFile);
                } else { 
                    Fire_WriteLog(this, "The file " + aTargetAudioFile.FilePath + 
                                  " already exists. Skipped over...", false);
                }                    
            }
            else if (aTargetAudioFile.TypeId == (int)FormatType.WAV || aTargetAudioFile.TypeId == (int)FormatType.BWF || aTargetAudioFile.TypeId == (int)FormatType.AIFF || aTargetAudioFile.TypeId == (int)FormatType.AIFC)
            {                
                           
                //check sound-format
                DoConversionWithLibrary(aSourceAudio, ref aTargetAudioFile, 
                    CheckSoundFormat(aSourceAudio.FilePath),
                    GetFormatFlag(aSourceAudio, ref aTargetAudioFile),
                    overwriteExisting);
            }
        }

        /// <summary>
        /// Besides returning the flag, it sets the target's FileDirectory and FilePath.
        /// convertFromBWF and DoConversionWithLibrary test and open that FilePath afterwards, so
        /// this must run before them. For bit rate 24 and type WAV it returns PCM_24 | WAV =
        /// 0x010003 with path folder\base.wav. A bit rate other than 8, 16, 24, 32 or 33 leaves the
        /// subtype at 0. An unlisted type returns the subtype alone and leaves FilePath unchanged.
        /// </summary>
        private int GetFormatFlag(AudioFile aSourceAudio, ref AudioFile aTargetAudioFile)
        {
            AudioConverter.soundFormat formatFile;
            // FileDirectory always ends with a separator. The paths below use Path.Combine, which
            // accepts the folder with or without one.
            if (m_TargetFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                aTargetAudioFile.FileDirectory = m_TargetFolder;
            else
                aTargetAudioFile.FileDirectory = m_TargetFolder + Path.DirectorySeparatorChar;

            //combine the formats we use
            formatFile = soundFormat.ENDIAN_FILE;
            //depending on which bitrate and file format was choosen by the user we set the new parameters
            if (aTargetAudioFile.BitRate == 8) { formatFile = soundFormat.PCM_S8; }
            else if (aTargetAudioFile.BitRate == 16) { formatFile = soundFormat.PCM_16; }
            else if (aTargetAudioFile.BitRate == 24) { formatFile = soundFormat.PCM_24; }
            else if (aTargetAudioFile.BitRate == 32) { formatFile = soundFormat.PCM_32; }
            else if (aTargetAudioFile.BitRate == 33) { formatFile = soundFormat.FLOAT; }

            if (aTargetAudioFile.TypeId == (int)FormatType.WAV)
            {
                formatFile = formatFile | soundFormat.WAV ;
                aTargetAudioFile.FilePath = Path.Combine(m_TargetFolder, aSourceAudio.FileBaseName + ".wav");
            }
            else if (aTargetAudioFile.TypeId == (int)FormatType.BWF)
            {
                // BWF uses the same WAV flag and the .wav extension; the broadcast fields are
                // added later in DoConversionWithLibrary.
                formatFile = formatFile | soundFormat.WAV;
                aTargetAudioFile.FilePath = Path.Combine(m_TargetFolder, aSourceAudio.FileBaseName + ".wav");
            }
            else if (aTargetAudioFile.TypeId == (int)FormatType.RAWL)
            {
                formatFile = formatFile | soundFormat.RAW;
                aTargetAudioFile.FilePath = Path.Combine(m_TargetFolder, aSourceAudio.FileBaseName + ".raw");
            }
            else if (aTargetAudioFile.TypeId == (int)FormatType.AIFF)
            {
                formatFile = formatFile | soundFormat.AIFF;
                aTargetAudioFile.FilePath = Path.Combine(m_TargetFolder, aSourceAudio.FileBaseName + ".aif");
            }
            else if (aTargetAudioFile.TypeId == (int)FormatType.AIFC)
            {
                // ULAW is a subtype, so it replaces whatever PCM subtype the bit rate already
                // set.
                formatFile = (formatFile & ~soundFormat.SUBMASK) | soundFormat.ULAW;
                // With bit rate 16 the flag goes from 0x0002 to 0x0010 after the ULAW swap, and
                // then to 0x020010 with the AIFF major format.
                formatFile = formatFile | soundFormat.AIFF;
                aTargetAudioFile.FilePath = Path.Combine(m_TargetFolder, aSourceAudio.FileBaseName + ".aif");
                aTargetAudioFile.FileType = "AIFF";
            }
            // Returned as a plain int; DoConversionWithLibrary casts it to the wrapper's own
            // format enum.
            return (int)formatFile;
        }

        /// <summary>
        /// Reads the raw sample bytes of a take-file (type 12) source directly and writes them through
        /// libsndfile in the target format. Only the 16/24-bit source and target pairs listed below
        /// produce output.
        /// </summary>
        private void convertFromBWF(AudioFile aSourceAudio, ref AudioFile aTargetAudioFile, int aTargetTypeId, bool overwriteExisting)
        {
            // Reaches here from StartConvert whenever the source type is the take-file type.
            // Samples are read as raw little-endian bytes from the source stream, not decoded by
            // the library, and written in the format set by GetFormatFlag.
            FileStream inputStream = null;
            BinaryReader reader = null;
            LibsndfileWrapper writer = null;
            long dataPosition = 0;
            try
            {
                inputStream = File.OpenRead(aSourceAudio.FilePath);
                reader = new BinaryReader(inputStream);

                //jump to the sound data
                dataPosition = aSourceAudio.DataStart + aSourceAudio.DataOffSet;
                // Skips the header by seeking to DataStart + DataOffSet. Reading then goes on
                // until ReadBytes returns an empty array at the end of the stream.
                reader.BaseStream.Position = dataPosition;

                writer = new LibsndfileWrapper();
                LibsndfileWrapper.SF_INFO targetInfo = new LibsndfileWrapper.SF_INFO();
                // Must come before the existence check, because it sets the FilePath that the
                // check tests.
                targetInfo.format = GetFormatFlag(aSourceAudio, ref aTargetAudioFile);

                // Returns before the writer opens a file, so an existing target is not touched.
                if (File.Exists(aTargetAudioFile.FilePath) && !overwriteExisting)
                {
                    Fire_WriteLog(this, "The file " + aTargetAudioFile.FilePath +
                                  " already exists. Skipped over...", false);
                    return;
                }

                // The sample rate is rounded to an int, and the frame count comes from the
                // source's SampleCount.
                targetInfo.samplerate = Convert.ToInt32(aSourceAudio.SampleRate);
                targetInfo.channels = aSourceAudio.Channels;
                targetInfo.frames = (long)aSourceAudio.SampleCount;
                writer.InitializeForWriting(aTargetAudioFile.FilePath, targetInfo);

                byte[] buffer;
                int[] intBuffer;
                long written;
                short[] shortBuffer;

                // Only the pairs 16→24, 16→16, 24→16 and 24→24 write samples. Any other pair
                // leaves the target opened but with no samples written.
                if (aSourceAudio.BitRate == 16)
                {
                    if (aTargetAudioFile.BitRate == 24)
                    {
                        do
                        {
                            buffer = reader.ReadBytes(READBLOCKSIZE);
                            if (buffer.Length > 0)
                            {
                                // Each 2-byte sample lands in the top 16 bits of a full-scale int,
                                // so the int write has the sample's value in its high bits.
                                intBuffer = Convert24to32bit(buffer);
                                written = writer.WriteInt(intBuffer);
                                // The value is the stream length divided by the block length. For
                                // a 983,040-byte file every full block reports 983040 / 98304 =
                                // 10, and a shorter last block reports a larger number.
                                Fire_UpdateProgress(this, Convert.ToInt32(reader.BaseStream.Length / buffer.Length));
                            }
                        } while (buffer.Length > 0);
                    }
                    else if (aTargetAudioFile.BitRate == 16)
                    {
                        do
                        {
                            buffer = reader.ReadBytes(READBLOCKSIZE);
                            if (buffer.Length > 0)
                            {
                                // Reads each byte pair as a short in machine byte order and writes
                                // it unchanged.
                                shortBuffer = Convert16to16bit(buffer);
                                written = writer.WriteShort(shortBuffer);
                                Fire_UpdateProgress(this, Convert.ToInt32(reader.BaseStream.Length / buffer.Length));
                            }
                        } while (buffer.Length > 0);
                    }
                }
                else if (aSourceAudio.BitRate == 24)
                {
                    if (aTargetAudioFile.BitRate == 16)
                    {
                        do
                        {
                            buffer = reader.ReadBytes(READBLOCKSIZE);
                            if (buffer.Length > 0)
                            {
                                // Keeps the upper two bytes of each 3-byte sample. The bytes 0x10
                                // 0x20 0x30 become the short 0x3020, dropping the lowest byte
                                // 0x10.
                                shortBuffer = Convert24to16bit(buffer);
                                written = writer.WriteShort(shortBuffer);
                                Fire_UpdateProgress(this, Convert.ToInt32(reader.BaseStream.Length / buffer.Length));
                            }
                        } while (buffer.Length > 0);
                    }
                    else if (aTargetAudioFile.BitRate == 24)
                    {
                        do
                        {
                            buffer = reader.ReadBytes(READBLOCKSIZE);
                            if (buffer.Length > 0)
                            {
                                // Places the three bytes in bits 8 to 31, so 0x10 0x20 0x30
                                // becomes 0x30201000. The sample then sits at full int scale.
                                intBuffer = Convert24BytesTo32bit(buffer);
                                written = writer.WriteInt(intBuffer);
                                Fire_UpdateProgress(this, Convert.ToInt32(reader.BaseStream.Length / buffer.Length));
                            }
                        } while (buffer.Length > 0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so ConvertAll carries on and reads the
                // header of whatever the target path holds.
                Fire_WriteLog(this, "Could not convert file:" + aSourceAudio.FileName + " to file " +
                              aTargetAudioFile.FilePath, true);
                Fire_WriteLog(this, ex.Message, true);
            }
            finally
            {
                // Closing the reader also closes inputStream. The writer is closed even when the
                // early return for an existing file happened.
                if (writer != null)
                {
                    writer.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Writes a take-file: a fixed header built field by field, followed by samples that the
        /// library decodes from the source. Field order and widths define the layout, so none of
        /// the writes may be reordered, added or dropped. BinaryWriter's default UTF-8 encoding
        /// writes each ASCII or '\0' char as one byte, so padded text fields take exactly their
        /// padded length when the text is ASCII.
        /// </summary>
        private void ConvertAudioFileToWAVE(AudioFile aSourceAudio, AudioFile aTargetAudioFile)
        {

            System.IO.FileStream oStream = null;
            System.IO.BinaryWriter oWriter = null;
            LibsndfileWrapper mLibSndFile = null;
            long dataSizeOffset = 0;
            long dataChunkSize = 0;
            byte nullbyte = 0;
            try
            {
                // File.Create truncates any existing target, which StartConvert only allows when
                // it is absent or overwriting is enabled.
                oStream = System.IO.File.Create(aTargetAudioFile.FilePath);
                oWriter = new System.IO.BinaryWriter(oStream);
                // here's the header ..

                oWriter.Write(FormatInfo.TakeFileFormatVersion.ToCharArray());

                //Wavedatei
                String fileName = aTargetAudioFile.FileBaseName.PadRight(64, '\0');
                // The base name is padded with '\0' to 64 chars. A longer name is not cut off,
                // which would shift every field after it.
                oWriter.Write(fileName.ToCharArray());

                //Creation TimeStamp for Version 20042
                String strTemp = "PMX VERSION 6.00 BUILD 159".PadRight(128, '\0');
                // The file was created just above, so its creation time is about now. It is
                // written twice, as both timestamp and serial field.
                DateTime dtFile = System.IO.File.GetCreationTime(aTargetAudioFile.FilePath);
                Int64 fileTimeStamp = dtFile.ToFileTime();

                oWriter.Write(strTemp.ToCharArray());
                oWriter.Write(fileTimeStamp);                //Timestamp
                oWriter.Write(fileTimeStamp);                //Seriellnummer

                byte gwDay = (byte)DateTime.Now.Day;
                byte gwMonth = (byte)DateTime.Now.Month;
                // The year is stored as an offset from 1900; years 1900 through 2155 fit in the
                // byte.
                byte gwYear = (byte)((DateTime.Now.Year - 1900));
                byte gwHours = (byte)DateTime.Now.Hour;
                byte gwMinutes = (byte)DateTime.Now.Minute;
                byte gwSeconds = (byte)DateTime.Now.Second;

                //additional timestamp
                Random rand = new Random();
                // Next(0, 255) returns 0 to 254, so after the +1 both bytes fall between 1 and 255
                // and are never zero.
                byte gwNull = (byte)(rand.Next(0, 255) + 1);
                byte gwDummy = (byte)(rand.Next(0, 255) + 1);

                oWriter.Write(gwDay);
                oWriter.Write(gwMonth);
                oWriter.Write(gwYear);
                oWriter.Write(gwHours);
                oWriter.Write(gwMinutes);
                oWriter.Write(gwSeconds);
                oWriter.Write(gwNull);
                oWriter.Write(gwDummy);

                // The same eight bytes are stored on the target object, so the in-memory file
                // matches the header just written.
                Formats.SSCStamp newStamp = new Formats.SSCStamp();
                newStamp.day = gwDay;
                newStamp.month = gwMonth;
                newStamp.year = gwYear;
                newStamp.hour = gwHours;
                newStamp.min = gwMinutes;
                newStamp.sec = gwSeconds;
                newStamp.tick = gwNull;
                newStamp.xtra = gwDummy;
                aTargetAudioFile.SSCFileStamp = newStamp;

                //Reseving 8Bytes 
                for (int i = 0; i < 8; i++)
                {
                    // Eight zero bytes, then a zero int, keep the following fields at their
                    // offsets.
                    oWriter.Write(nullbyte);
                }
                //Reserving 4Bytes
                int p5Int = 0;
                oWriter.Write(p5Int);

                //SampleRate
                int p6Int;
                // The sample rate is cut to a whole number when cast to int.
                p6Int = (int)(aTargetAudioFile.SampleRate);
                oWriter.Write(p6Int);

                //Marker
                int p7Int;
                p7Int = 25;    //25 Standard
                oWriter.Write(p7Int);
                gwHours = 0;
                gwMinutes = 0;
                gwSeconds = 0;
                Byte gwMillis = 0;
                Int16 gwTicks = 0;
               
                // Splits the source's BWF time reference into hours, minutes, seconds, 1/25-second
                // units and leftover samples. For 3,723,000 ms that gives 3723 s, which becomes 1
                // h, then 2 min, then 3 s, with millis and ticks at 0. Without a positive
                // timestamp, all five fields are written as zero.
                if (aSourceAudio.BWFTimeStampInMillis > 0) {
                
                    // The division by 1000 turns milliseconds into seconds before the split below.
                    Double BWFTimeStampInSeconds = aSourceAudio.BWFTimeStampInMillis / 1000;
                    if (BWFTimeStampInSeconds / 3600 >= 1) {
                        // Convert.ToByte throws once the value goes over 255. The catch below logs
                        // that failure, and the target is left partly written.
                        gwHours = Convert.ToByte(Math.Floor(BWFTimeStampInSeconds / 3600));
                        BWFTimeStampInSeconds = BWFTimeStampInSeconds - 3600.0f * gwHours ;
                    } else {
                        gwHours = 0 ;
                    }

                    if (BWFTimeStampInSeconds / 60 >= 1)
                    {
                        gwMinutes = Convert.ToByte(Math.Floor(BWFTimeStampInSeconds / 60.0));                        
                        BWFTimeStampInSeconds = BWFTimeStampInSeconds - 60.0f * gwMinutes ;
                    } else {
                        gwMinutes = 0;
                    }

                    if (BWFTimeStampInSeconds >= 1)
                    {
                        gwSeconds = Convert.ToByte(Math.Floor(BWFTimeStampInSeconds));
                        BWFTimeStampInSeconds = BWFTimeStampInSeconds - gwSeconds ;
                    } else {
                        gwSeconds = 0;
                    }

                    if (BWFTimeStampInSeconds > 0) {
                        // Counts whole 1/25-second units. A leftover of 0.5 s gives floor(12.5) =
                        // 12, and 0.02 s remains.
                        gwMillis = Convert.ToByte(Math.Floor(BWFTimeStampInSeconds * 25));
                        BWFTimeStampInSeconds = BWFTimeStampInSeconds - (gwMillis / 25.0) ;
                    } else {
                        gwMillis = 0 ;
                    }

                    if (BWFTimeStampInSeconds > 0) {
                        // The remainder is turned into samples. At 48000 Hz the 0.02 s left over
                        // gives 960 ticks, and Convert.ToInt16 rounds rather than truncates.
                        gwTicks = Convert.ToInt16(BWFTimeStampInSeconds * aSourceAudio.SampleRate);
                    } else {
                        gwTicks = 0;
                    }
                }
                
                // Writes four single bytes and then a 2-byte short, six bytes in total.
                oWriter.Write(gwHours);
                oWriter.Write(gwMinutes);
                oWriter.Write(gwSeconds);
                oWriter.Write(gwMillis);
                oWriter.Write(gwTicks);

                //Channels
                int p10Int;
                p10Int = 3;
                oWriter.Write(p10Int);

                //Mixer
                int p11Int;
                p11Int = 1;    //Ein Mixerkanal
                int p12Int;
                p12Int = 0;
                int p13Int;
                p13Int = aTargetAudioFile.BitRate;

                int p14Int;
                // Bytes per sample: 3 for a 24-bit target, otherwise 2.
                if (p13Int == 24) p14Int = 3; else p14Int = 2;



                oWriter.Write(p11Int);
                oWriter.Write(p12Int);
                oWriter.Write(p13Int);
                oWriter.Write(p14Int);

                //Reseving 244Bytes
                for (int i = 0; i < 244; i++)
                {
                    // 244 zero bytes, so the data chunk starts at a fixed offset.
                    oWriter.Write(nullbyte);
                }

                // Beginn Wave chunk

                dataSizeOffset = oWriter.BaseStream.Position;
                // dataSizeOffset was taken just before this int, so the patch below can find the
                // size field 4 bytes further on.
                oWriter.Write((int)aSourceAudio.DataOffSet);
                // A placeholder; it is overwritten with the real byte count after all samples are
                // written.
                oWriter.Write((int)aSourceAudio.DataSize);

                mLibSndFile = new LibsndfileWrapper();
                LibsndfileWrapper.SF_INFO nfo = new LibsndfileWrapper.SF_INFO();
                // The library opens the source and hands back decoded samples, so the source's own
                // header is never copied.
                mLibSndFile.InitializeForReading(aSourceAudio.FilePath, ref nfo);
                long loop = 0;

                // An 8-bit source, or any bit rate not listed below, writes a header and data
                // sizes but no samples.
                if (aSourceAudio.BitRate == 8) {
                } else if (aSourceAudio.BitRate == 16) {
                    loop = 0;

                    short[] buffer16Bit = new short[READBLOCKSIZE];

                    if (aTargetAudioFile.BitRate == 16)
                    {

                        while ((loop = mLibSndFile.ReadShorts(ref buffer16Bit)) > 0)
                        {
                            // A ByteOrder of 0 writes shorts as they are, and BinaryWriter stores
                            // them little-endian.
                            if (aSourceAudio.ByteOrder == 0) {
                                for (int item = 0; item < loop; item++)
                                {
                                    oWriter.Write(buffer16Bit[item]);
                                }
                            } else {
                                for (int item = 0; item < loop; item++)
                                {
                                    // NetworkToHostOrder swaps the two bytes on a little-endian
                                    // host, so 0x1234 is written as 0x3412.
                                    oWriter.Write(System.Net.IPAddress.NetworkToHostOrder(buffer16Bit[item]));
                                }
                            }
                            dataChunkSize += loop;
                        }
                    }
                    else if (aTargetAudioFile.BitRate == 24)
                    {
                        while ((loop = mLibSndFile.ReadShorts(ref buffer16Bit)) > 0)
                        {
                            for (int item = 0; item < loop; item++)
                            {
                                // Each short grows to three bytes with a zero low byte. For
                                // ByteOrder 0, 0x1234 becomes the bytes 00 34 12.
                                oWriter.Write(this.Convert16to24bit(buffer16Bit[item],aSourceAudio.ByteOrder));
                            }
                            // dataChunkSize is only used in the log line below; it plays no part
                            // in the header patch.
                            dataChunkSize = dataChunkSize + loop * 3 / 2;
                        }
                    }
                } else if (aSourceAudio.BitRate == 24) {

                    int[] buffer32Bit = new int[READBLOCKSIZE];

                    loop = 0;
                    if (aTargetAudioFile.BitRate == 16)
                    {

                        // The converters below take the high bytes of each int, which is where the
                        // library's int reads place the sample.
                        while ((loop = mLibSndFile.ReadInts(ref buffer32Bit)) > 0)
                        {

                            for (int item = 0; item < loop; item++)
                            {
                                // Keeps the top two bytes. On a little-endian machine, 0x12345600
                                // gives 34 12 for ByteOrder 0 and 12 34 for ByteOrder 1.
                                oWriter.Write(Convert24to16bit(buffer32Bit[item],aSourceAudio.ByteOrder));
                            }
                            dataChunkSize = dataChunkSize + loop;
                        }
                        // The count is rescaled once, after the loop ends, unlike the per-block
                        // scaling in the other branches.
                        dataChunkSize = dataChunkSize * 2 / 3;
                    }
                    else if (aTargetAudioFile.BitRate == 24)
                    {
                        while ((loop = mLibSndFile.ReadInts(ref buffer32Bit)) > 0)
                        {
                           
                            for (int item = 0; item < loop; item++)
                            {
                                // Keeps the top three bytes, so 0x12345600 is written as 56 34 12,
                                // or as 12 34 56 when ByteOrder is 1.
                                oWriter.Write(Convert24to24bit(buffer32Bit[item], aSourceAudio.ByteOrder));
                            }
                            dataChunkSize = dataChunkSize + loop;
                        }
                    }
                }
                 else if (aSourceAudio.BitRate == 32) {

                    int[] buffer32Bit = new int[READBLOCKSIZE];

                    loop = 0;
                    if (aTargetAudioFile.BitRate == 16)
                    {

                        while ((loop = mLibSndFile.ReadInts(ref buffer32Bit)) > 0)
                        {
                            
                            for (int item = 0; item < loop; item++)
                            {
                                // Uses the same top-two-byte split as the 24-to-16 case.
                                oWriter.Write(Convert32to16bit(buffer32Bit[item],aSourceAudio.ByteOrder));
                            }
                            dataChunkSize = dataChunkSize + loop / 2;
                        }
                    }
                    else if (aTargetAudioFile.BitRate == 24)
                    {
                        
                        while ((loop = mLibSndFile.ReadInts(ref buffer32Bit)) > 0)
                        {
                            for (int item = 0; item < loop; item++)
                            {
                                // Uses the same top-three-byte split as Convert24to24bit.
                                oWriter.Write(Convert32to24bit(buffer32Bit[item],aSourceAudio.ByteOrder));
                            }
                            dataChunkSize = dataChunkSize + loop * 3 / 4;
                        }
                    }
                }
                
                // Remembers the end so the writer can return to it after the patch.
                long dataEnd = oWriter.BaseStream.Position;
                // Jumps past the offset field to the size placeholder. If the pair starts at X and
                // the stream ends at X+8+N, the value N is written, which is the sample byte
                // count.
                oWriter.BaseStream.Position = dataSizeOffset + 4;
                oWriter.Write((int)(dataEnd - dataSizeOffset - 8));
                oWriter.BaseStream.Position = dataEnd;

                // For logging only: it shows the source's DataSize next to this method's own
                // running count.
                this.Fire_WriteLog(this,"Wave Chunk: "+aSourceAudio.DataSize+ " - Copied: "+ 
                                   dataChunkSize , false) ;
                // End Data chunk

            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a partly written target stays on
                // disk.
                Fire_WriteLog(this, "Could not convert file:" + aSourceAudio.FileName + " to file " + 
                              aTargetAudioFile.FilePath, true);
                Fire_WriteLog(this, ex.Message, true);
            }
            finally
            {
                // Flush then Close; closing the writer also closes oStream.
                if (oWriter != null)
                {
                    oWriter.Flush();
                    oWriter.Close();
                }

                if (mLibSndFile != null)
                {
                    mLibSndFile.Close();
                }
            }

        }

        /// <summary>
        /// An odd-length buffer makes the last ToInt16 call throw, which convertFromBWF's catch
        /// logs. Full blocks of READBLOCKSIZE bytes are always even.
        /// </summary>
        private short[] Convert16to16bit(byte[] buffer)
        {
            List<short> buffer16 = new List<short>();
            for (int i = 0; i < buffer.Length; i += 2)
            {
                // BitConverter reads in machine byte order.
                Int16 tmp16 = BitConverter.ToInt16(buffer, i);
                buffer16.Add(tmp16);
            }
            return buffer16.ToArray();
        }

        /// <summary>
        /// Expects the buffer length to be a multiple of 3; full READBLOCKSIZE blocks always are.
        /// </summary>
        private int[] Convert24BytesTo32bit(byte[] buffer)
        {
            List<int> buffer32 = new List<int>();
            for (int i = 0; i < buffer.Length; i += 3)
            {
                Int32 tmp32 = 0;
                // The low byte of the int stays zero, so bytes b0 b1 b2 become b2b1b0 00.
                tmp32 = (buffer[i] << 8) | (buffer[i + 1] << 16) | (buffer[i + 2] << 24);
                buffer32.Add(tmp32);
            }
            return buffer32.ToArray();
        }

        /// <summary>
        /// A ByteOrder of 1 writes the three bytes most significant first; any other value writes
        /// them least significant first.
        /// </summary>
        private byte[] Convert24to24bit(int valueToConvert,Int32 endianess)
        {
            Byte[] dummy = BitConverter.GetBytes(valueToConvert);
            Byte[] buffer24 = new Byte[3] ;

            if (endianess == 1) {
                buffer24[0] = dummy[3];
                buffer24[1] = dummy[2];
                buffer24[2] = dummy[1];
            } else {
                buffer24[0] = dummy[1];
                buffer24[1] = dummy[2];
                buffer24[2] = dummy[3];
            }
            return buffer24;
        }
        /// <summary>
        /// Keeps the two highest bytes of the int and drops the rest.
        /// </summary>
        private byte[] Convert24to16bit(int valueToConvert,Int32 endianess)
        {
            Byte[] dummy = BitConverter.GetBytes(valueToConvert);
            Byte[] buffer16 = new Byte[2] ;
            
            if (endianess == 1)
            {            
                buffer16[0] = dummy[3];
                buffer16[1] = dummy[2];
            } else {
                buffer16[0] = dummy[2];
                buffer16[1] = dummy[3];
            }
            return buffer16;
        }
        /// <summary>
        /// For ByteOrder 1 the zero pad goes last, giving 12 34 00 for 0x1234. Otherwise it goes
        /// first, giving 00 34 12.
        /// </summary>
        private byte[] Convert16to24bit(Int16 valueToConvert, Int32 endianess)
        {
            Byte[] dummy = BitConverter.GetBytes(valueToConvert);
            Byte[] buffer24 = new Byte[3];

            if (endianess == 1)
            {
                buffer24[0] = dummy[1];
                buffer24[1] = dummy[0];
                buffer24[2] = 0x00;
            }
            else
            {
                buffer24[0] = 0x00;
                buffer24[1] = dummy[0];
                buffer24[2] = dummy[1];
            }
            return buffer24;
        }

        /// <summary>
        /// Drops the two lowest bytes and keeps the top 16 bits.
        /// </summary>
        private byte[] Convert32to16bit(Int32 valueToConvert, Int32 endianess)
        {
            Byte[] dummy = BitConverter.GetBytes(valueToConvert);
            Byte[] buffer16 = new Byte[2] ;

            if (endianess == 1)
            {
                buffer16[0] = dummy[3];
                buffer16[1] = dummy[2];
            }
            else
            {

                buffer16[0] = dummy[2];
                buffer16[1] = dummy[3];
            }
            return buffer16 ;
        }
        /// <summary>
        /// Drops the lowest byte and keeps the top 24 bits.
        /// </summary>
        private byte[] Convert32to24bit(Int32 valueToConvert, Int32 endianess)
        {
            Byte[] dummy = BitConverter.GetBytes(valueToConvert);
            Byte[] buffer24 = new Byte[3];

            if (endianess == 1)
            {
                buffer24[0] = dummy[3];
                buffer24[1] = dummy[2];
                buffer24[2] = dummy[1];
            }
            else
            {
                buffer24[0] = dummy[1];
                buffer24[1] = dummy[2];
                buffer24[2] = dummy[3];
            }
            return buffer24;
        }

        /// <summary>
        /// Reads each group of 4 bytes as an int, so the buffer length has to be a multiple of 4.
        /// </summary>
        private int[] Convert16to32bit(byte[] buffer)
        {
            List<int> buffer32 = new List<int>();
            for (int i = 0; i < buffer.Length; i += 4)
            {
                Int32 tmp32 = BitConverter.ToInt32(buffer, i);
                buffer32.Add(tmp32);
            }
            return buffer32.ToArray();
        }

        //Convert to int16
        private short[] Convert24to16bit(byte[] buffer)
        {
            List<short> buffer16 = new List<short>();
            for (int i = 0; i + 2 < buffer.Length; i += 3)
            {
                // Reads bytes i+1 and i+2 and skips byte i. The loop guard drops a trailing
                // partial sample instead of throwing.
                Int16 tmp16 = BitConverter.ToInt16(buffer, i + 1);
                buffer16.Add(tmp16);
            }
            return buffer16.ToArray();
        }

        private int[] Convert24to32bit(byte[] buffer)
        {
            List<int> buffer32 = new List<int>();

            // Each 16-bit little-endian sample goes to the top 16 bits of the int. A trailing
            // odd byte is not converted.
            for (int i = 0; i + 1 < buffer.Length; i += 2) 
            {
                Int32 tmp32 = 0;
                // The bytes 0x34 0x12 give 0x12340000.
                tmp32 = ((buffer[i] << 16) | (buffer[i+1] << 24));
                buffer32.Add(tmp32);
            }
            return buffer32.ToArray();
        }


        /// <summary>
        /// Throws if the file is missing, or if the library reports format 0. Neither exception is
        /// caught on the StartConvert path, so either one ends the whole ConvertAll run.
        /// </summary>
        public int CheckSoundFormat(string inputFile)
        {
            
            if (!File.Exists(inputFile))
            {
                throw new System.IO.FileNotFoundException("The file " + inputFile);
            }

            LibsndfileWrapper.SF_INFO sfInfo = new LibsndfileWrapper.SF_INFO();
            LibsndfileWrapper.SF_BROADCAST_INFO broadcastInfo = new LibsndfileWrapper.SF_BROADCAST_INFO();

            System.Int32 result = libSndfile.GetSoundFileType(inputFile, ref sfInfo,ref broadcastInfo);

            // A non-zero value is the library's combined major-and-subtype code for the source.
            if (sfInfo.format != 0) { 
                return sfInfo.format;
            } else {
                throw new Exception("Cannot detect the sound format of file: " + inputFile);
            }
        }

        /// <summary>
        /// Converts the source audio file into the target format with the libsndfile library.
        /// </summary>
        public void DoConversionWithLibrary(AudioFile aSourceAudio,ref AudioFile aTargetAudio,  
                                            int convertFrom, int convertTo, bool overwriteExisting)
        {

            //test whether audiofile already exists
            if (File.Exists(aTargetAudio.FilePath) && !overwriteExisting) {
                // An existing target is logged as skipped and left unchanged unless overwriting is
                // allowed.
                Fire_WriteLog(this, "The file " + aTargetAudio.FilePath + 
                              " already exists. Skipped over...", false);
                return;
            } else {
                Fire_WriteLog(this, "Converting: " + aSourceAudio.FilePath + " to: " + 
                              aTargetAudio.FilePath, false);
            }

            //test, if files the same
            if (aSourceAudio.FilePath == aTargetAudio.FilePath) {
                // The source is never overwritten in place. The "Converting" message above has
                // already been logged at this point.
                return;
            }

            //test, if file exists, use sndfile.dll to convert the file
            if (!File.Exists(aSourceAudio.FilePath))
            {
                // Checked only after the skip tests, so a missing source is reported only when a
                // conversion would really happen.
                throw new System.IO.FileNotFoundException("The file " + aSourceAudio.FilePath);
            }

            //get File length for progress ...
            FileInfo filer = new FileInfo(aSourceAudio.FilePath);
            Int32 olds = (Int32)filer.Length ;

            //read all necessary file properties
            if (libSndfile == null) libSndfile = new LibsndfileWrapper();
            LibsndfileWrapper.SF_INFO soundInfo = new LibsndfileWrapper.SF_INFO();
            LibsndfileWrapper.SF_BROADCAST_INFO broadcastInfo = new LibsndfileWrapper.SF_BROADCAST_INFO();
            
            // Fills soundInfo and broadcastInfo from the source. The frame count is then used,
            // doubled, as the base for the progress value.
            Int32 soundFileFormatType = libSndfile.GetSoundFileType(aSourceAudio.FilePath, ref soundInfo, ref broadcastInfo);

            //calculate the sample length of the file
            Int64 bytesPerSecond = (Int64)((Double)soundInfo.frames * 2);
            
            //use the libsndfile now and initialize reading and writing
            libSndfile.Initialize(aSourceAudio.FilePath, aTargetAudio.FilePath, (LibsndfileWrapper.soundFormat)convertTo);
            
            Int64 loop;
            Int64 rwBytes;

                //if an audiofile already has BWF values, copy them on new file
                //PRE BWF EXISTING BEGIN
                if (aTargetAudio.TypeId == (int)FormatType.BWF)
                {
                    // A null origination_time makes the code build every broadcast field itself,
                    // from the source's descriptions or from fixed defaults.
                    if (broadcastInfo.origination_time == null)
                    {
                        //if description is not set, change myself
                        if (aSourceAudio.BWFDescriptionPart1 == null || aSourceAudio.BWFDescriptionPart1 == string.Empty) {
                            aTargetAudio.BWFDescriptionPart1 = "DESCRIPTION";
                        } else {
                            aTargetAudio.BWFDescriptionPart1 = aSourceAudio.BWFDescriptionPart1;
                        }
                        
                        // Pads to the fixed widths used for these fields: 64 here, 192 and 32
                        // below.
                        aTargetAudio.BWFDescriptionPart1 = aTargetAudio.BWFDescriptionPart1.PadRight(64, '\0');


                        if (aSourceAudio.BWFDescriptionPart2 == null || aSourceAudio.BWFDescriptionPart2 == string.Empty) {
                            aTargetAudio.BWFDescriptionPart2 = "THIS FILE CONTAINS BWF EXTENSIONS";
                        } else {
                            aTargetAudio.BWFDescriptionPart2 = aSourceAudio.BWFDescriptionPart2;
                        }

                        aTargetAudio.BWFDescriptionPart2 = aTargetAudio.BWFDescriptionPart2.PadRight(192, '\0');
                        aTargetAudio.BWFOriginator = "BRAVIBEX";
                        aTargetAudio.BWFOriginator = aTargetAudio.BWFOriginator.PadRight(32, '\0');

                        // Takes the first 32 characters of the 36-character hyphenated GUID text,
                        // so some hyphens are kept in the reference.
                        aTargetAudio.BWFOriginatorReference = Guid.NewGuid().ToString().Substring(0, 32);
                        // The date is 10 characters, yyyy-MM-dd; the time below is 8 characters,
                        // HH:mm:ss.
                        aTargetAudio.BWFDate = DateTime.Now.Date.ToString("yyyy-MM-dd");

                        aTargetAudio.BWFTime = DateTime.Now.Hour.ToString("00") + ":" +
                                                DateTime.Now.Minute.ToString("00") + ":" +
                                                DateTime.Now.Second.ToString("00");

                        aTargetAudio.BWFTimeRefHig = 0;
                        aTargetAudio.BWFTimeRefLow = 0;

                        //create broadcast-information, if not set... FALLBACK
                        broadcastInfo.description = aTargetAudio.BWFDescriptionPart2.PadRight(256, '\0').ToCharArray();
                        // Only description part 2 goes into the description field, padded to 256
                        // chars.
                        broadcastInfo.originator = aTargetAudio.BWFOriginator.ToCharArray();
                        broadcastInfo.originator_reference = aTargetAudio.BWFOriginatorReference.ToCharArray();
                        broadcastInfo.origination_date = aTargetAudio.BWFDate.ToCharArray();
                        broadcastInfo.origination_time = aTargetAudio.BWFTime.ToCharArray();
                        
                        // The generated broadcast information goes to the target only; the
                        // user's source file is left as it is.
                        libSndfile.SetBroadCastInformation(aTargetAudio.FilePath, broadcastInfo);
                    }

                    //copy new information into header ALWAYS
                    libSndfile.SetBroadCastInformation(aTargetAudio.FilePath, broadcastInfo);
                }

                //PRE BWF EXISTING END

                rwBytes = 0;
                //007 The very beginning...
                while ((loop = libSndfile.ReadFloat()) > 0)
                {
                    // ReadFloat returns the number of items it read into a buffer held by the
                    // wrapper, and WriteFloat writes that many from it. Reads and writes therefore
                    // have to alternate.
                    rwBytes += loop;
                    //007 ProgressBar inc.
                    Fire_UpdateProgress(this, Convert.ToInt32(bytesPerSecond / loop));
                    
                    // Checked after a read and before its write, so the block in hand when the
                    // switch is seen is not written.
                    if (this.killSwitch == true)
                        //007 Abort reading...
                        break;

                    // Writes exactly the count just read, so a short last block is not padded.
                    libSndfile.WriteFloat(loop);
                }

                // Closes both files opened by Initialize.
                libSndfile.Close();
        }
    }
}
