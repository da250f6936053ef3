/*
 * Models one media file record. Format, layout and metadata values are plain settable properties,
 * grouped by prefixes such as List, BWF, OMF and SSC. The name-related properties are derived in a
 * chain: FilePath gives FileName, FileName gives FileBaseName and FileExt, and those in turn give
 * MediaType, FileType, MergeFileName and MergeFileChannel. Several links in the chain cache their
 * first non-null result in a private field, so the order of reads and writes affects what comes
 * back. Type and Status turn numeric ids into labels. Subclasses supply GetHeader; Clone makes a
 * shallow copy, and ResetValues sets most values to blanks or sentinels.
 */
using System;
using System.IO;

namespace BraviBex.Model
{
    public abstract class AbstractFile : ICloneable
    {
        #region Fields

        /// <summary>
        /// Null means "not derived yet". Once the getter stores a value here, it is returned
        /// unchanged even if FileName changes later.
        /// </summary>
        private string _mergeFileChannel;

        /// <summary>
        /// Holds the derived merge name, following the same rule as _mergeFileChannel: only null
        /// triggers derivation.
        /// </summary>
        private string _mergeFileName;

        /// <summary>
        /// Holds the cached media label. The getter always stores a non-null value on first read,
        /// so after that it is fixed until set explicitly.
        /// </summary>
        private string _mediaType;

        private string _fileType;

        /// <summary>
        /// Keeps the last extension found. The FileExt getter returns it unchanged when neither
        /// FileName nor FullFileName contains a dot.
        /// </summary>
        private string _fileExt;

        private string _fileBaseName;

        private string _fileName;

        /// <summary>
        /// Both null and empty count as "not derived". A non-empty value is never re-derived from
        /// FilePath, even if FilePath changes.
        /// </summary>
        private string _fileDirectory;

        private string _filePathOriginal;

        /// <summary>
        /// Overwritten on every read of Status, so any value written here does not survive the next
        /// read.
        /// </summary>
        private string _status;

        #endregion


        #region Constructors

        protected AbstractFile()
        {
            // FilePath must not be null because FileName, FileDirectory and FullFileName read it.
            // The lazily derived label fields (_mediaType, _fileType, _mergeFileName,
            // _mergeFileChannel) stay null so their getters compute them on first read.
            FilePath = string.Empty;
            _filePathOriginal = string.Empty;
            _fileDirectory = string.Empty;
            _fileName = string.Empty;
            _fileBaseName = string.Empty;
            _fileExt = string.Empty;
            // Tag starts at 1 here, while ResetValues sets it to -1. DataStart, DataSize and
            // several other fields also differ between the two, so a reset object does not match a
            // freshly constructed one.
            Tag = 1;
            BitRate = 0;
            DataSizeOriginal = 0;
            DataSize = 0;
            DataStart = 0;
            ReferenceCount = 0;
        }

        #endregion


        #region Properties

        public int TmpNr { get; set; }

        public double OMFSourceTrackId { get; set; }

        public double OMFSourceId3 { get; set; }

        public double OMFSourceId2 { get; set; }

        public double OMFSourceId1 { get; set; }

        public bool OMFAudioExtract { get; set; }

        public int SSCProcId { get; set; }

        public Formats.SSCStamp SSCFileStamp { get; set; }
        public DateTime SSCFileLastWrite { get; set; }

        public DateTime SSCFileCreated { get; set; }

        public bool Intern { get; set; }

        public long FrameCount { get; set; }

        public double BWFTimeStampUse { get; set; }

        public double BWFTimeStampInMillis { get; set; }

        public double BWFTimeRefHig { get; set; }

        public double BWFTimeRefLow { get; set; }

        public string BWFTime { get; set; }

        public string BWFDate { get; set; }

        public string BWFOriginatorReference { get; set; }

        public string BWFOriginator { get; set; }

        public string BWFDescriptionPart2 { get; set; }

        public string BWFDescriptionPart1 { get; set; }

        public string ListSoftware { get; set; }

        public string ListProduct { get; set; }

        public string ListNameSubject { get; set; }

        public string ListSubject { get; set; }

        public string ListEngineer { get; set; }

        public string ListCreationDate { get; set; }

        public string ListCopyright { get; set; }

        public string ListComments { get; set; }

        public double BlockSize { get; set; }

        public long DataOffSet { get; set; }

        public long DataStart { get; set; }

        public double DataSize { get; set; }

        public long DataSizeOriginal { get; set; }

        public double SampleCount { get; set; }

        public double FrameRate { get; set; }

        public int FrameRateId { get; set; }

        public int Packed { get; set; }

        public int BitRate { get; set; }

        public double SampleRate { get; set; }

        public short Channels { get; set; }

        public int Tag { get; set; }

        public byte ByteOrder { get; set; }

        public string MergeId { get; set; }

        /// <summary>
        /// Takes the last two characters of FileBaseName as the channel when FileName ends in one
        /// of the listed suffixes. For example, "Take1_L.wav" gives base "Take1_L" and channel
        /// "_L". The match is case-sensitive, so "_l.wav" is not recognised. Because the result
        /// stays null when nothing matches, the test runs again on each read until a match is
        /// found.
        /// </summary>
        public string MergeFileChannel
        {
            get
            {
                if (_mergeFileChannel == null)
                {
                    if (FileBaseName != null && (FileName.EndsWith("_L.wav") || FileName.EndsWith("_R.wav")
                                                                               || FileName.EndsWith("_C.wav")
                                                                               || FileName.EndsWith("_LFE.wav")
                                                                               || FileName.EndsWith("_Ls.wav")
                                                                               || FileName.EndsWith("_Rs.wav")
                                                                               || FileName.EndsWith("_Lc.wav")
                                                                               || FileName.EndsWith("_Rc.wav")
                                                                               || FileName.EndsWith("_Cs.wav")
                                                                               || FileName.EndsWith("_Sl.wav")
                                                                               || FileName.EndsWith("_Sr.wav")
                    ))
                    {
                        // This always cuts a fixed two characters, whatever the suffix length.
                        // "Take1_LFE.wav" has base "Take1_LFE" and yields "FE".
                        _mergeFileChannel = FileBaseName.Substring(FileBaseName.Length - 2, 2);
                    }
                }

                return _mergeFileChannel;
            }
            set => _mergeFileChannel = value;
        }

        /// <summary>
        /// Derives a merge group name from files whose name ends in one of the listed _M suffixes,
        /// by dropping the last two characters of FileBaseName. For example, "Mix_ML.wav" gives
        /// base "Mix_ML" and the name "Mix_". A non-match leaves the value null, so the check is
        /// repeated on later reads.
        /// </summary>
        public string MergeFileName
        {
            get
            {
                if (_mergeFileName == null)
                {
                    if (FileBaseName != null && (
                        FileName.EndsWith("_ML.wav") || FileName.EndsWith("_MR.wav")
                                                         || FileName.EndsWith("_MC.wav")
                                                         || FileName.EndsWith("_MSL.wav")
                                                         || FileName.EndsWith("_MSR.wav")
                                                         || FileName.EndsWith("_MLs.wav")
                                                         || FileName.EndsWith("_MRs.wav")
                                                         || FileName.EndsWith("_MLc.wav")
                                                         || FileName.EndsWith("_MRc.wav")
                                                         || FileName.EndsWith("_MCs.wav")
                                                         || FileName.EndsWith("_MSl.wav")
                                                         || FileName.EndsWith("_MSr.wav")
                    ))
                    {
                        _mergeFileName = FileBaseName.Remove(FileBaseName.Length - 2);
                    }
                }

                return _mergeFileName;
            }
            set => _mergeFileName = value;
        }

        public long FileSize { get; set; }

        /// <summary>
        /// Classifies the file by an exact, case-sensitive lookup of FileExt in two lists. ".wav"
        /// gives "Audio", ".WAV" gives "?", and ".W64" and ".RF64" are only matched in upper case.
        /// The label is computed once and cached. ResetValues writes an empty string here, and
        /// since only null triggers a lookup, the value stays empty after a reset until it is set
        /// again.
        /// </summary>
        public string MediaType
        {
            get
            {
                if (_mediaType == null)
                {
                    var imageExtensions = new System.Collections.Generic.List<string>
                        {
                            ".jpg", ".bmp", ".tif", ".png", ".eps", ".cin", ".dpx", ".ct", ".itl", ".qtl", ".dat",
                            ".qt", ".tga", ".gif", ".jpeg", ".preview"
                        };

                    var audioExtensions = new System.Collections.Generic.List<string>
                        {".wav", ".aif", ".aifc", ".w64", ".bwf", ".W64", ".RF64", ".mpa", ".mp2", ".rmm", ".mp3"};

                    if (imageExtensions.Contains(FileExt))
                    {
                        _mediaType = "Image";
                    }
                    else if (audioExtensions.Contains(FileExt))
                    {
                        _mediaType = "Audio";
                    }
                    else
                        _mediaType = "?";
                }

                return _mediaType;
            }
            set => _mediaType = value;
        }

        public string FileRealName { get; set; }

        public char FileChannel { get; set; }

        public DateTime FileDate { get; set; }

        public int ReferenceCount { get; set; }

        /// <summary>
        /// Defaults to the extension, dot included, the first time it is read while unset. After
        /// that it no longer follows FileExt.
        /// </summary>
        public string FileType
        {
            get

            {
                if (_fileType == null)
                {
                    _fileType = FileExt;
                }

                return _fileType;
            }
            set => _fileType = value;
        }

        /// <summary>
        /// Recomputed from FileName on every read and includes the dot, so "a.b.wav" gives ".wav".
        /// When FileName has no dot, FullFileName is searched instead. If neither has one, the
        /// previously stored or set value is returned, which is the only case where the setter's
        /// value shows through.
        /// </summary>
        public string FileExt
        {
            get
            {
                int posPoint = FileName.LastIndexOf('.');
                if (posPoint > -1)
                {
                    _fileExt = FileName.Substring(posPoint);
                }
                else
                {
                    posPoint = FullFileName.LastIndexOf('.');
                    if (posPoint > -1)
                    {
                        _fileExt = FullFileName.Substring(posPoint);
                    }
                }

                return _fileExt;
            }
            set => _fileExt = value;
        }

        /// <summary>
        /// Recomputed from FileName on every read by cutting at the last dot, so "Take1_L.wav"
        /// gives "Take1_L" and a name without a dot is returned whole. Any value passed to the
        /// setter is overwritten by the next read.
        /// </summary>
        public string FileBaseName
        {
            get
            {
                int posPoint = FileName.LastIndexOf('.');
                if (posPoint > -1)
                {
                    _fileBaseName = FileName.Remove(posPoint);
                }
                else
                    _fileBaseName = FileName;

                return _fileBaseName;
            }
            set => _fileBaseName = value;
        }

        /// <summary>
        /// When unset or empty, this is filled from FilePath using FileInfo.Name, which is the part
        /// after the last directory separator. Once non-empty it is kept, so changing FilePath
        /// later does not change FileName unless FileName is cleared first.
        /// </summary>
        public string FileName
        {
            get
            {
                if (_fileName == null || _fileName == string.Empty)
                {
                    if (FilePath != string.Empty && FilePath != null)
                    {
                        FileInfo fi = new FileInfo(FilePath);
                        _fileName = fi.Name;
                    }
                }

                return _fileName;
            }
            set => _fileName = value;
        }

        /// <summary>
        /// Builds a full path from FilePath and FileName. If FilePath already contains FileName,
        /// FilePath is returned as it is; because every string contains the empty string, an empty
        /// FileName also takes this branch. Otherwise a separator is inserted only when FilePath
        /// does not already end with one. For example, "D:\in" and "a.wav" give "D:\in\a.wav".
        /// </summary>
        public string FullFileName
        {
            get
            {
                var fn = string.Empty;

                if (FilePath.Contains(FileName))
                {
                    fn = FilePath;
                }
                else if (FilePath != null && FilePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    fn = FilePath + FileName;
                }
                else
                    fn = FilePath + Path.DirectorySeparatorChar + FileName;

                return fn;
            }
        }

        /// <summary>
        /// Derives the directory from FilePath when nothing is cached and FilePath is non-empty.
        /// The result can differ between the first and later reads, as described in the steps
        /// below.
        /// </summary>
        public string FileDirectory
        {
            get
            {
                if ((_fileDirectory == null || _fileDirectory == string.Empty) &&
                    FilePath != string.Empty)
                {
                    // For a path that exists on disk, FileInfo.DirectoryName gives the parent
                    // directory without a trailing separator. This also applies to an existing
                    // directory path, which yields its parent.
                    if (File.Exists(FilePath) || Directory.Exists(FilePath))
                    {
                        FileInfo fi = new FileInfo(FilePath);
                        _fileDirectory = fi.DirectoryName;
                    }
                    else
                    {
                        // For a path not on disk, the text is cut at the last "/". Only if the
                        // path has no "/" is it cut at the last "\". For example, "C:\media\a.wav"
                        // gives "C:\media". A path with neither character gives an empty
                        // directory.
                        int posSlash = FilePath.LastIndexOf("/");
                        if (!(posSlash > -1))
                        {
                            posSlash = FilePath.LastIndexOf(@"\");
                        }

                        if (posSlash > -1)
                        {
                            _fileDirectory = FilePath.Remove(posSlash, FilePath.Length - posSlash);
                        }
                        else
                        {
                            _fileDirectory = string.Empty;
                        }
                    }
                }
                else if (_fileDirectory != null && _fileDirectory != string.Empty)
                {
                    // This branch runs only on reads after the first, once a directory is cached,
                    // and appends the platform separator when the value ends in neither slash. So
                    // the first read returns "C:\media" and the next returns "C:\media" plus the
                    // separator.
                    if (!_fileDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        if (!_fileDirectory.EndsWith("/") && !_fileDirectory.EndsWith(@"\"))
                        {
                            _fileDirectory = _fileDirectory + Path.DirectorySeparatorChar;
                        }
                    }
                }

                return _fileDirectory;
            }
            set => _fileDirectory = value;
        }

        /// <summary>
        /// Falls back to FilePath while no original path has been set or the stored one is empty.
        /// ResetValues does not clear the stored value.
        /// </summary>
        public string FilePathOriginal
        {
            get
            {
                if (_filePathOriginal == null || _filePathOriginal == string.Empty)
                    return FilePath;
                return _filePathOriginal;
            }
            set => _filePathOriginal = value;
        }

        /// <summary>
        /// The root of the derived name properties. FileName and FileDirectory copy from it only
        /// while their own fields are empty, whereas FullFileName and the FilePathOriginal fallback
        /// read it on every call.
        /// </summary>
        public string FilePath { get; set; }

        public int FileIdOld { get; set; }

        public int FileId { get; set; }

        public int TypeId { get; set; }

        /// <summary>
        /// Maps TypeId to a label. Ids 17 to 22, any negative id, and any id above 16 other than 23
        /// give "Unknown", which includes the -1 written by ResetValues.
        /// </summary>
        public string Type
        {
            get
            {
                switch (TypeId)
                {
                    case 1:
                        return "Video";
                    case 2:
                        return "Audio";
                    case 3:
                        return "Image";
                    case 4:
                        return "VideoGroup";
                    case 5:
                        return "AudioGroup";
                    case 6:
                        return "ImageGroup";
                    case 7:
                        return "Titles";
                    case 8:
                        return "TitlesGroup";
                    case 9:
                        return "Exceptions";
                    case 10:
                        return "MetaData";
                    case 11:
                        return "InformationFile";
                    case 12:
                        return "Openclip";
                    case 13:
                        return "AVFile";
                    case 14:
                        return "OMFFile";
                    case 15:
                        return "MergeTool";
                    case 16:
                        return "File";
                    case 23:
                        return "Placeholder";
                    default:
                        return "Unknown";
                }
            }
        }

        public int StatusOrig { get; set; }

        public int StatusId { get; set; }

        /// <summary>
        /// Recomputed from StatusId on every read, and the setter discards its value, so Status can
        /// only be changed through StatusId. Ids 3, 4 and 5 all read as "ManualRelation". After
        /// ResetValues, StatusId is 0, so Status reads "NotResolved" rather than the "Unknown"
        /// written to _status.
        /// </summary>
        public string Status
        {
            get
            {
                switch (StatusId)
                {
                    case -6:
                        _status = "OMFFile";
                        break;
                    case -5:
                        _status = "AlreadyInDatabaseFromEDL";
                        break;
                    case -4:
                        _status = "AlreadyInDatabaseWithChannel";
                        break;
                    case -3:
                        _status = "AlreadyInDatabase";
                        break;
                    case -2:
                        _status = "TotalyIgnored";
                        break;
                    case -1:
                        _status = "NotInDatabase";
                        break;
                    case 0:
                        _status = "NotResolved";
                        break;
                    case 1:
                        _status = "Acknowledged";
                        break;
                    case 2:
                        _status = "OneOnOne";
                        break;
                    case 3:
                        _status = "ManualRelation";
                        break;
                    case 4:
                        _status = "ManualRelation";
                        break;
                    case 5:
                        _status = "ManualRelation";
                        break;
                    case 6:
                        _status = "RelationOutOfLib";
                        break;
                    case 7:
                        _status = "OriginalDeleted";
                        break;
                    case 8:
                        _status = "Used";
                        break;
                    case 9:
                        _status = "UsedAndInDatabase";
                        break;
                    case 10:
                        _status = "Fully";
                        break;
                    case 11:
                        _status = "RelationsMade";
                        break;
                    case 12:
                        _status = "RenameTheFile";
                        break;
                    case 13:
                        _status = "RenameTheFileAndPath";
                        break;
                    default:
                        _status = "Unknown";
                        break;
                }

                return _status;
            }
            set
            {
                // Nichts zu tun
            }
        }
        public bool UsedR { get; set; }

        public bool UsedL { get; set; }

        public bool Used { get; set; }

        public bool TempFile { get; set; }

        public bool SelectForRemove { get; set; }

        public int Nr { get; set; }

        #endregion


        #region Methods

        /// <summary>
        /// Abstract, so every concrete file type must provide its own header reading for the given
        /// name. Nothing in this class calls it.
        /// </summary>
        public abstract void GetHeader(string aFileName);

        /// <summary>
        /// MemberwiseClone copies every field, including cached results such as _mediaType,
        /// _mergeFileName and _fileDirectory, so the clone keeps those even if its FilePath or
        /// FileName is then changed. Reference-type fields end up shared between the original and
        /// the copy.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// FilePath is cleared before the name fields. After this, FileName and FileDirectory
        /// re-derive from whatever FilePath is set next, because their getters treat empty as
        /// unset. MediaType, FileType, MergeFileName and MergeFileChannel stay empty, because their
        /// getters only derive when null. FileId, ReferenceCount, FrameCount, the OMF values, the
        /// SSC timestamps and the stored original path are not touched.
        /// </summary>
        public void ResetValues()
        {
            _status = "Unknown";
            StatusId = 0;
            StatusOrig = 0;
            SSCProcId = 0;
            TypeId = -1;
            ByteOrder = 0;
            Tag = -1;
            Packed = -1;
            Channels = 0;
            SampleRate = -1;
            BitRate = 0;
            SampleCount = -1;
            DataSize = -1;
            DataStart = 1;
            DataOffSet = 0;
            BlockSize = 0;
            FilePath = string.Empty;
            FileDirectory = string.Empty;
            FileName = string.Empty;
            // The values written to FileBaseName and FileExt do not hold, because both getters
            // recompute from FileName, which is empty at this point. With no dot anywhere, FileExt
            // returns the empty string stored here.
            FileBaseName = string.Empty;
            FileExt = string.Empty;
            FileType = string.Empty;
            FileSize = 0;
            FileRealName = string.Empty;
            MediaType = string.Empty;
            MergeFileName = string.Empty;
            MergeFileChannel = string.Empty;
            MergeId = string.Empty;
            ListComments = string.Empty;
            ListCopyright = string.Empty;
            ListCreationDate = string.Empty;
            ListEngineer = string.Empty;
            ListSubject = string.Empty;
            ListNameSubject = string.Empty;
            ListProduct = string.Empty;
            ListSoftware = string.Empty;
            BWFDescriptionPart1 = string.Empty;
            BWFDescriptionPart2 = string.Empty;
            BWFOriginator = string.Empty;
            BWFOriginatorReference = string.Empty;
            BWFDate = string.Empty;
            BWFTime = string.Empty;
            BWFTimeRefLow = 0;
            BWFTimeRefHig = 0;
            BWFTimeStampInMillis = 0;
            SelectForRemove = false;
        }

        #endregion
    }
}
