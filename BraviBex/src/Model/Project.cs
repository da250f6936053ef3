/*
 * Models an editing project as audio tracks, video tracks, clips, audio and video file lists and
 * markers, with abstract members such as Load, Save and SetFormatSpecifications that a concrete
 * subclass must implement. Several lists are derived on read: ClipList is filled from the audio
 * tracks when its cache is null or empty, VideoClipList gathers clips from the video tracks, and
 * VideoFileList, when null, is built from those clips' files. Timing passes such as
 * SortEverything, AdjustClipTimes, HandleOverlappingClips and CalculateFirstAndLastEvent rewrite
 * clip edit, source, fade and overlap values in place. Conversion copies clips into TargetProject
 * with ConvertClipTo, then rebinds their files to the target's own lists through
 * SetTargetProjectAudio and SetTargetProjectVideo. Many methods catch exceptions and report them
 * through the WriteLog event instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using BraviBex.Utils;
using BraviBex.EventHandlers;

namespace BraviBex.Model
{
    /// <summary>
    /// IDisposable here only drops list references, as Dispose shows; the object's fields hold
    /// lists, strings, numbers and another Project, and no stream or file handle.
    /// </summary>
    public abstract class Project : IDisposable
    {
        public event EventHandler ProjectChanged;

        /// <summary>
        /// Raised by Fire_ProjectProgress with this project as sender and an integer percent; with
        /// no handler attached nothing is raised.
        /// </summary>
        public event ProgressEventHandler ProjectProgress;

        /// <summary>
        /// Fire_ShowDialog forwards message text through this event; with no handler the message is
        /// dropped.
        /// </summary>
        public event GenericEventHandler ShowMessageBox;

        /// <summary>
        /// Every log line in this class goes through Fire_WriteLog to this event, with a flag that
        /// marks errors; without a subscriber the text, including caught exception messages, is
        /// lost.
        /// </summary>
        public event WriteLogEventHandler WriteLog;

        string version;

        public string Version
        {
            get
            {
                return version;
            }

            set
            {
                version = value;
            }
        }

        string format;

        public string Format
        {
            get
            {
                return format;
            }

            set
            {
                format = value;
            }
        }

        string formatId;

        public string FormatID
        {
            get
            {
                return formatId;
            }

            set
            {
                formatId = value;
            }
        }

        string title;

        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
            }
        }

        string notes;

        public string Notes
        {
            get
            {
                return notes;
            }

            set
            {
                notes = value;
            }
        }

        string folder;

        /// <summary>
        /// When FileName is non-empty, the getter overwrites the cached folder with everything
        /// before the last Path.DirectorySeparatorChar, so a set FileName wins over any value
        /// assigned here. Example on Windows: a\b\song.ext gives a\b. If the separator is missing
        /// or sits at index 0, the cached value is returned unchanged.
        /// </summary>
        public string Folder
        {
            get
            {
                if (fileName != null && fileName != string.Empty)
                {
                    int index = fileName.LastIndexOf(Path.DirectorySeparatorChar);
                    if (index > 0)
                    {
                        folder = fileName.Remove(index);
                    }
                }

                return folder;
            }

            set
            {
                folder = value;
            }
        }

        byte timeBase;

        public byte TimeBase
        {
            get
            {
                return timeBase;
            }

            set
            {
                timeBase = value;
            }
        }

        /// <summary>
        /// Bit8 to Bit32 are independent flags rather than a single depth: DetermineAudioBitRates
        /// clears all four and then sets one for each depth it finds, so several can be true at
        /// once.
        /// </summary>
        bool bit8;

        public bool Bit8
        {
            get
            {
                return bit8;
            }

            set
            {
                bit8 = value;
            }
        }

        bool bit16;

        public bool Bit16
        {
            get
            {
                return bit16;
            }

            set
            {
                bit16 = value;
            }
        }

        bool bit24;

        public bool Bit24
        {
            get
            {
                return bit24;
            }

            set
            {
                bit24 = value;
            }
        }

        bool bit32;

        public bool Bit32
        {
            get
            {
                return bit32;
            }

            set
            {
                bit32 = value;
            }
        }

        int crossingMidnight;

        public int CrossingMidnight
        {
            get
            {
                return crossingMidnight;
            }

            set
            {
                crossingMidnight = value;
            }
        }

        double editInFirst;

        public double EditInFirst
        {
            get
            {
                return editInFirst;
            }

            set
            {
                editInFirst = value;
            }
        }

        double editOutLast;

        public double EditOutLast
        {
            get
            {
                return editOutLast;
            }

            set
            {
                editOutLast = value;
            }
        }

        /// <summary>
        /// The getter recomputes sec as EditOutLast minus EditInFirst on every read, so a value
        /// stored through the setter lasts only until the next read. After
        /// CalculateFirstAndLastEvent both operands are milliseconds, e.g. 500 and 3000 give 2500.
        /// </summary>
        double sec;

        public double ProjectLength
        {
            get
            {
                sec = EditOutLast - EditInFirst;
                return sec;
            }

            set
            {
                sec = value;
            }
        }

        /// <summary>
        /// Zero or negative length returns the fixed zero time string; otherwise the millisecond
        /// length goes to GetTimeMsecFromSamples with 0 as the second argument, the same call shape
        /// this class uses for other millisecond values such as fade TimeInMillis.
        /// </summary>
        public string ProjectDuration
        {
            get
            {
                string returnValue = "00:00:00.000";

                if (ProjectLength > 0)
                {
                    returnValue = AudioCalculations.GetTimeMsecFromSamples(ProjectLength, 0);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Reads the field directly, so unlike VideoTrackList it does not create an empty list; the
        /// setter discards its value because the count follows the list.
        /// </summary>
        public int VideoTrackCount
        {
            get
            {
                if (videoTrackList != null)
                    return videoTrackList.Count;
                else
                    return 0;
            }

            set
            {
                // nothing
            }
        }

        bool spanOut;

        public bool SpanOut
        {
            get
            {
                return spanOut;
            }

            set
            {
                spanOut = value;
            }
        }

        bool splitOut;

        public bool SplitOut
        {
            get
            {
                return splitOut;
            }

            set
            {
                splitOut = value;
            }
        }

        /// <summary>
        /// Goes through VideoClipList, whose getter creates its cache if needed and appends any
        /// video-track clips not yet in it, so reading this count can grow that cache.
        /// </summary>
        public int VideoClipCount
        {
            get
            {
                if (VideoClipList != null)
                    return VideoClipList.Count;
                else
                    return 0;
            }

            set
            {
                // nothing
            }
        }

        /// <summary>
        /// Goes through ClipList, so a first read with an empty cache builds it from the audio
        /// tracks; there is no setter because the count follows the list.
        /// </summary>
        public int ClipCount
        {
            get
            {
                if (ClipList != null)
                {
                    return ClipList.Count;
                }

                return 0;
            }
        }

        double maxClipGain;

        public double MaxClipGain
        {
            get
            {
                return maxClipGain;
            }

            set
            {
                maxClipGain = value;
            }
        }

        double maxVolGain;

        public double MaxVolGain
        {
            get
            {
                return maxVolGain;
            }

            set
            {
                maxVolGain = value;
            }
        }

        string frameRate;

        /// <summary>
        /// The getter rewrites the cached label from FrameRateId on every read, so text passed to
        /// the setter is replaced. Ids 0 to 14 map to fixed labels; any other id, including
        /// negatives, falls to the default label, e.g. 15 and -1 both read as 60 frames per second
        /// drop frame.
        /// </summary>
        public string FrameRate
        {
            get
            {
                switch (FrameRateId)
                {
                    case 0:
                        frameRate = "No Frame Rate";
                        break;
                    case 1:
                        frameRate = "23.976 Frames / Second";
                        break;
                    case 2:
                        frameRate = "24 Frames / Second";
                        break;
                    case 3:
                        frameRate = "25 Frames / Second EBU";
                        break;
                    case 4:
                        frameRate = "25 Frames / Second SMPTE";
                        break;
                    case 5:
                        frameRate = "29.97 Frames / Second Non Drop Frame";
                        break;
                    case 6:
                        frameRate = "29.97 Frames / Second Drop Frame";
                        break;
                    case 7:
                        frameRate = "30 Frames / Second Non Drop Frame";
                        break;
                    case 8:
                        frameRate = "30 Frames / Second Drop Frame";
                        break;
                    case 9:
                        frameRate = "47.952 Frames / Second";
                        break;
                    case 10:
                        frameRate = "48 Frames / Second";
                        break;
                    case 11:
                        frameRate = "50 Frames / Second";
                        break;
                    case 12:
                        frameRate = "59.94 Frames / Second Non Drop Frame";
                        break;
                    case 13:
                        frameRate = "59.94 Frames / Second Drop Frame";
                        break;
                    case 14:
                        frameRate = "60 Frames / Second Non Drop Frame";
                        break;
                    default:
                        frameRate = "60 Frames / Second Drop Frame";
                        break;
                }

                return frameRate;
            }

            set
            {
                frameRate = value;
            }
        }

        int frameRateId;

        /// <summary>
        /// 0 means no frame rate: ConvertClipTimes writes the text "0" instead of calling the frame
        /// conversion when this is not above 0.
        /// </summary>
        public int FrameRateId
        {
            get
            {
                return frameRateId;
            }

            set
            {
                frameRateId = value;
            }
        }

        double sampleRate;

        public double SampleRate
        {
            get
            {
                return sampleRate;
            }

            set
            {
                sampleRate = value;
            }
        }

        double sampleRateOriginal;

        public double SampleRateOriginal
        {
            get
            {
                return sampleRateOriginal;
            }

            set
            {
                sampleRateOriginal = value;
            }
        }

        /// <summary>
        /// Incremented by HandleOverlappingClips once per overlapping adjacent pair and not reset
        /// by that method, so running it twice counts the same pairs twice.
        /// </summary>
        int overlapCount;

        public int OverlapCount
        {
            get
            {
                return overlapCount;
            }

            set
            {
                overlapCount = value;
            }
        }

        byte pointRef;

        public byte PointRef
        {
            get
            {
                return pointRef;
            }

            set
            {
                pointRef = value;
            }
        }

        int audioFileCount;

        /// <summary>
        /// Recomputed from AudioFileList on each read, so a value passed to the setter lasts only
        /// until the next read; a null list field reads as 0 because the AudioFileList getter
        /// creates an empty list.
        /// </summary>
        public int AudioFileCount
        {
            get
            {
                if (AudioFileList != null)
                {
                    audioFileCount = AudioFileList.Count;
                }
                else
                {
                    audioFileCount = 0;
                } // if AudioFileList != null

                return audioFileCount;
            }

            set
            {
                audioFileCount = value;
            }
        }

        /// <summary>
        /// Counts files whose StatusId is zero or negative, with -6 left out of the count.
        /// UpdateMissingAudioFiles uses this only as a gate and then searches just the files with
        /// StatusId -1.
        /// </summary>
        public int AudioFilesInError
        {
            get
            {
                int tmp = 0;

                if (AudioFileList != null)
                {
                    foreach (AudioFile audioFile in AudioFileList)
                    {
                        if (audioFile.StatusId <= 0 && audioFile.StatusId != -6)
                        {
                            tmp++;
                        }
                    }
                }

                return tmp;
            }
        }

        /// <summary>
        /// Same rule as AudioFilesInError over VideoFileList, whose getter builds the list from the
        /// video clips' files when its field is null.
        /// </summary>
        public int VideoFilesInError
        {
            get
            {
                int tmp = 0;

                if (VideoFileList != null)
                {
                    foreach (VideoFile videoFile in VideoFileList)
                    {
                        if (videoFile.StatusId <= 0 && videoFile.StatusId != -6)
                        {
                            tmp++;
                        }
                    }
                }

                return tmp;
            }
        }

        /// <summary>
        /// StatusId 2 is what UpdateMissingAudioFiles sets when it locates a missing file under
        /// Folder, so this counts files found by that search, plus any set to 2 elsewhere.
        /// </summary>
        public int AudioFilesRemapped
        {
            get
            {
                int tmp = 0;

                if (AudioFileList != null)
                {
                    foreach (AudioFile audioFile in AudioFileList)
                    {
                        if (audioFile.StatusId == 2)
                        {
                            tmp++;
                        }
                    }
                }

                return tmp;
            }
        }

        /// <summary>
        /// Any file with more than one channel counts, so a six-channel file adds one just as a
        /// two-channel file does.
        /// </summary>
        public int AudioFilesInStereo
        {
            get
            {
                int tmp = 0;

                if (AudioFileList != null)
                {
                    foreach (AudioFile audioFile in AudioFileList)
                    {
                        if (audioFile.Channels > 1)
                        {
                            tmp++;
                        }
                    }
                }

                return tmp;
            }
        }

        int bitRate;

        public int BitRate
        {
            get
            {
                return bitRate;
            }

            set
            {
                bitRate = value;
            }
        }

        double projectSize;

        public double ProjectSize
        {
            get
            {
                return projectSize;
            }

            set
            {
                projectSize = value;
            }
        }

        long sessionStart;

        public long SessionStart
        {
            get
            {
                return sessionStart;
            }

            set
            {
                sessionStart = value;
            }
        }

        /// <summary>
        /// Unlike the start, end and duration strings, this returns an empty string rather than a
        /// zero time when sessionStart is 0 or negative; a positive value is passed with 0 as the
        /// second argument.
        /// </summary>
        public string ProjectOffsetTime
        {
            get
            {
                string returnValue = string.Empty;

                if (sessionStart > 0L)
                {
                    returnValue = AudioCalculations.GetTimeMsecFromSamples(sessionStart, 0);
                }

                return returnValue;
            }
        }

        public string SessionStartInFrames
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// EditInFirst stays -1 after CalculateFirstAndLastEvent runs on a project with no clips,
        /// and that negative value also yields the zero time string here.
        /// </summary>
        public string ProjectStartTime
        {
            get
            {
                string returnValue = "00:00:00.000";

                if (EditInFirst > 0)
                {
                    returnValue = AudioCalculations.GetTimeMsecFromSamples(EditInFirst, 0);
                }

                return returnValue;
            }
        }

        public string ProjectEndTime
        {
            get
            {
                string returnValue = "00:00:00.000";

                if (EditOutLast > 0)
                {
                    returnValue = AudioCalculations.GetTimeMsecFromSamples(EditOutLast, 0);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Thresholds are powers of 1024: below 1024 prints raw bytes with no space before the
        /// unit, up to 1048576 divides by 1024 for Kb, up to 1073741824 divides by 1048576 for Mb,
        /// and above that by 1073741824 for Gb. Example: 1572864 gives 1.5 Mb. A size of 0 prints a
        /// placeholder, and n1 formatting follows the current culture's separators.
        /// </summary>
        public string ProjectSizeString
        {
            get
            {
                string returnValue = "0 Bytes";

                if (ProjectSize == 0)
                {
                    returnValue = "???.? Mb";
                }
                else if (ProjectSize < 1024)
                {
                    returnValue = ProjectSize + "Bytes";
                }
                else if (ProjectSize >= 1024 && ProjectSize < 1048576)
                {
                    returnValue = string.Format("{0:n1}", ProjectSize / 1024) + " Kb";
                }
                else if (ProjectSize >= 1048576 && ProjectSize < 1073741824)
                {
                    returnValue = string.Format("{0:n1}", ProjectSize / 1048576) + " Mb";
                }
                else if (ProjectSize >= 1073741824)
                {
                    returnValue = string.Format("{0:n1}", ProjectSize / 1073741824) + " Gb";
                }

                return returnValue;
            }
        }

        int outputChannels;

        public int OutputChannels
        {
            get
            {
                return outputChannels;
            }

            set
            {
                outputChannels = value;
            }
        }

        /// <summary>
        /// Counts only markers whose MarkerData flag is set; PQCount counts PQData flags over the
        /// same list, so one marker can count toward both. HasMarkers and HasPQData depend on these
        /// two counts, and both setters discard their value.
        /// </summary>
        public int MarkerCount
        {
            get
            {
                int tmp = 0;

                if (markerList != null)
                {
                    foreach (Marker marker in markerList)
                    {
                        if (marker.MarkerData) tmp++;
                    }
                }

                return tmp;
            }

            set
            {
                // nothing
            }
        }

        int markerChunk;

        public int MarkerChunck
        {
            get
            {
                return markerChunk;
            }

            set
            {
                markerChunk = value;
            }
        }

        public int PQCount
        {
            get
            {
                int tmp = 0;

                if (markerList != null)
                {
                    foreach (Marker marker in markerList)
                    {
                        if (marker.PQData) tmp++;
                    }

                    return tmp;

                } // if markerList != null

                return 0;
            }

            set
            {
                // nothing
            }
        }

        /// <summary>
        /// Sums automation points on audio tracks and on the clips within them, not on video
        /// tracks. TrackList and every track's ClipList must be non-null because they are iterated
        /// without a check; null point lists count as 0. HasAutomation is true when this or
        /// PanPointsCount is positive.
        /// </summary>
        public int VolumePointsCount
        {
            get
            {
                int tmp = 0;

                foreach (Track track in this.TrackList)
                {
                    if (track.VolumePointList != null) tmp += track.VolumePointList.Count;
                    foreach (Clip clip in track.ClipList)
                    {
                        if (clip.VolumePointList != null) tmp += clip.VolumePointList.Count;
                    }
                }

                return tmp;
            }
        }

        /// <summary>
        /// Same traversal and null rules as VolumePointsCount, applied to the pan point lists.
        /// </summary>
        public int PanPointsCount
        {
            get
            {
                int tmp = 0;

                foreach (Track track in this.TrackList)
                {
                    if (track.PanPointList != null) tmp += track.PanPointList.Count;
                    foreach (Clip clip in track.ClipList)
                    {
                        if (clip.PanPointList != null) tmp += clip.PanPointList.Count;
                    }
                }

                return tmp;
            }
        }

        /// <summary>
        /// The field only rises: each read lifts it to the largest track Nr present, so a read
        /// after tracks are removed or renumbered lower still returns the earlier maximum. Only the
        /// constructors reset it to 0.
        /// </summary>
        int trackNrMax;

        public int TrackNrMax
        {
            get
            {
                foreach (Track track in trackList)
                {
                    if (track.Nr > trackNrMax) trackNrMax = track.Nr;
                }

                return trackNrMax;
            }
        }

        List<Clip> clipList;

        /// <summary>
        /// When the cache is null or empty, the getter fills it from each audio track's clips in
        /// track order, skipping clips already present by Contains. A non-empty cache is returned
        /// as is, so clips added to tracks afterwards stay out of it until the cache is set to null
        /// or cleared, as SortEverything does before refilling it.
        /// </summary>
        public List<Clip> ClipList
        {
            get
            {
                if (clipList == null || clipList.Count == 0)
                {
                    if (clipList == null) clipList = new List<Clip>();
                    foreach (Track track in trackList)
                    {
                        foreach (Clip clip in track.ClipList)
                        {
                            if (!clipList.Contains(clip)) clipList.Add(clip);
                        }
                    }
                }

                return clipList;
            }

            set
            {
                clipList = value;
            }
        }

        /// <summary>
        /// Adds to the cache only, not to any track. Once the cache is non-empty the getter stops
        /// rescanning tracks, so calling this first keeps the tracks' clips out of the cache until
        /// it is cleared.
        /// </summary>
        public void AddClip(Clip aClip)
        {
            if (clipList == null) clipList = new List<Clip>();
            clipList.Add(aClip);
        }

        List<Clip> videoClipList;

        /// <summary>
        /// Unlike ClipList, the getter scans the video tracks on every read and appends clips not
        /// yet in the cache, so the list only grows: a clip removed from a video track stays here.
        /// VideoTrackList creates its list when null, so a project with no video returns an empty
        /// list.
        /// </summary>
        public List<Clip> VideoClipList
        {
            get
            {
                if (videoClipList == null || videoClipList.Count == 0)
                {
                    if (videoClipList == null) videoClipList = new List<Clip>();
                }

                foreach (Track track in VideoTrackList)
                {
                    foreach (Clip clip in track.ClipList)
                    {
                        if (!videoClipList.Contains(clip)) videoClipList.Add(clip);
                    }
                }

                return videoClipList;
            }
        }

        List<Track> trackList;

        /// <summary>
        /// Set to a new list by the constructors and to null by Dispose; many members that walk
        /// tracks read it without a null check.
        /// </summary>
        public List<Track> TrackList
        {
            get
            {
                return trackList;
            }

            set
            {
                trackList = value;
            }
        }

        public int TrackCount
        {
            get
            {
                if (trackList == null)
                    return 0;
                else
                    return trackList.Count;
            }
        }

        List<Track> videoTrackList;

        /// <summary>
        /// Created empty on first read when null, so this getter never returns null.
        /// </summary>
        public List<Track> VideoTrackList
        {
            get
            {
                if (videoTrackList == null) videoTrackList = new List<Track>();
                return videoTrackList;
            }

            set
            {
                videoTrackList = value;
            }
        }

        List<AudioFile> audioFileList;

        /// <summary>
        /// Created empty on first read when null, so even after Dispose this getter returns a list;
        /// FindAudioFileByIdInList and FindAudioFileByNameInList read the field directly and don't
        /// get this fallback.
        /// </summary>
        public List<AudioFile> AudioFileList
        {
            get
            {
                if (audioFileList == null) audioFileList = new List<AudioFile>();
                return audioFileList;
            }

            set
            {
                audioFileList = value;
            }
        }

        List<VideoFile> videoFileList;

        /// <summary>
        /// The list is built only when the field is null, from the File of each clip in
        /// VideoClipList, cast to VideoFile and added once. The constructors assign an empty list,
        /// so the build runs only after the field is set to null, as Dispose does. A clip whose
        /// File is a non-null object of another type makes the cast throw.
        /// </summary>
        public List<VideoFile> VideoFileList
        {
            get
            {
                if (videoFileList == null)
                {
                    videoFileList = new List<VideoFile>();
                    foreach (Clip vc in VideoClipList)
                    {
                        if (!videoFileList.Contains((VideoFile)vc.File))
                        {
                            videoFileList.Add((VideoFile)vc.File);
                        }
                    }
                }

                return videoFileList;
            }

            set
            {
                videoFileList = value;
            }
        }

        List<AudioFile> audioEditList;

        public List<AudioFile> AudioEditList
        {
            get
            {
                return audioEditList;
            }

            set
            {
                audioEditList = value;
            }
        }

        List<Marker> markerList;

        public List<Marker> MarkerList
        {
            get
            {
                return markerList;
            }

            set
            {
                markerList = value;
            }
        }

        double editInFirstSamples;

        /// <summary>
        /// Sample counterparts of EditInFirst and EditOutLast, set together with them by
        /// CalculateFirstAndLastEvent.
        /// </summary>
        public double EditInFirstSamples
        {
            get
            {
                return editInFirstSamples;
            }

            set
            {
                editInFirstSamples = value;
            }
        }

        double editOutLastSamples;

        public double EditOutLastSamples
        {
            get
            {
                return editOutLastSamples;
            }

            set
            {
                editOutLastSamples = value;
            }
        }

        Project targetProject;

        /// <summary>
        /// Destination for SetTargetProjectAudio and SetTargetProjectVideo, which dereference it
        /// without a check; it stays null until assigned.
        /// </summary>
        public Project TargetProject
        {
            get
            {
                return targetProject;
            }

            set
            {
                targetProject = value;
            }
        }

        string fileName;

        /// <summary>
        /// Setting a non-empty name also changes what Folder returns, because Folder derives its
        /// value from this on each read.
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }

            set
            {
                fileName = value;
            }
        }

        public bool HasAutomation
        {
            get
            {
                return !(VolumePointsCount <= 0 && PanPointsCount <= 0);
            }
        }

        public bool HasMarkers
        {
            get
            {
                return (MarkerCount > 0 ? true : false);
            }
        }

        public bool HasPQData
        {
            get
            {
                return (PQCount > 0 ? true : false);
            }
        }

        double maxClipGainAllowed;

        public double MaxClipGainAllowed
        {
            get
            {
                return maxClipGainAllowed;
            }

            set
            {
                maxClipGainAllowed = value;
            }
        }

        double maxVolumeGainAllowed;

        public double MaxVolumeGainAllowed
        {
            get
            {
                return maxVolumeGainAllowed;
            }

            set
            {
                maxVolumeGainAllowed = value;
            }
        }

        /// <summary>
        /// Fixed at -12 with no setter, unlike the maximum gain limits above, which have setters.
        /// </summary>
        int minClipGainAllowed = -12;

        public int MinClipGainAllowed
        {
            get
            {
                return minClipGainAllowed;
            }
        }

        int minVolumeGainAllowed = -12;

        public int MinVolumeGainAllowed
        {
            get
            {
                return minVolumeGainAllowed;
            }
        }

        int maxClipNameLength;

        public int MaxClipNameLength
        {
            get
            {
                return maxClipNameLength;
            }

            set
            {
                maxClipNameLength = value;
            }
        }

        int maxFileNameLength;

        public int MaxFileNameLength
        {
            get
            {
                return maxFileNameLength;
            }

            set
            {
                maxFileNameLength = value;
            }
        }

        int maxSourceFileLength;

        public int MaxSourceFileLength
        {
            get
            {
                return maxSourceFileLength;
            }

            set
            {
                maxSourceFileLength = value;
            }
        }

        int maxNrOfMarkers;

        public int MaxNrOfMarkers
        {
            get
            {
                return maxNrOfMarkers;
            }

            set
            {
                maxNrOfMarkers = value;
            }
        }

        string splitLeftFormat;

        public string SplitLeftFormat
        {
            get
            {
                return splitLeftFormat;
            }

            set
            {
                splitLeftFormat = value;
            }
        }

        string splitRightFormat;

        public string SplitRightFormat
        {
            get
            {
                return splitRightFormat;
            }

            set
            {
                splitRightFormat = value;
            }
        }

        bool allow32BitFiles;

        public bool Allow32BitFiles
        {
            get
            {
                return allow32BitFiles;
            }

            set
            {
                allow32BitFiles = value;
            }
        }

        int maxNrOfTracks;

        public int MaxNrOfTracks
        {
            get
            {
                return maxNrOfTracks;
            }

            set
            {
                maxNrOfTracks = value;
            }
        }

        public abstract List<int> SupportedSampleRates { get; }

        public abstract List<FrameRateClass> SupportedFrameRates { get; }

        public abstract List<int> SupportedBitRates { get; }

        public abstract List<int> SupportedAudioFormats { get; }

        byte trackChannelDefault;

        public byte TrackChannelDefault
        {
            get
            {
                return trackChannelDefault;
            }

            set
            {
                trackChannelDefault = value;
            }
        }

        public abstract bool Load(string aFileName, string aSequence);

        public abstract bool Save(string aFolder, string aFileName);

        public abstract bool LoadNewProject(Project aProject);

        protected abstract int MapFadeToInternalId(string aFormat, double aParameter);

        /// <summary>
        /// Called as the last step of both constructors, so an override runs before the derived
        /// class's own constructor body and must not depend on state that body sets.
        /// </summary>
        protected abstract void SetFormatSpecifications();

        public abstract void ConvertFade(Fade aFade);

        public abstract string DetectTimeSignature(string aFileName);

        // default constructor
        public Project()
        {
            // Both constructors share this setup: ClipList starts null so its first read builds it
            // from the tracks, the other lists start empty and TargetProject starts null. FormatID
            // stays unset here, and HandleOverlappingClips calls FormatID.Equals, so a project
            // built this way needs FormatID assigned before overlaps are handled.
            OverlapCount = 0;

            trackNrMax = 0;

            EditInFirst = 0;
            EditOutLast = 0;
            ProjectLength = 0;

            EditInFirstSamples = 0;
            EditOutLastSamples = 0;

            CrossingMidnight = 0;

            this.ClipList = null;

            this.TrackList = new List<Track>();
            this.AudioFileList = new List<AudioFile>();
            this.AudioEditList = new List<AudioFile>();
            this.VideoFileList = new List<VideoFile>();
            this.MarkerList = new List<Marker>();

            this.TargetProject = null;

            SetFormatSpecifications();
        }

        public Project(string aFormatId, string aTitle, string aFolder, double aSampleRate, int aFrameRateID)
        {
            OverlapCount = 0;

            trackNrMax = 0;

            EditInFirst = 0;
            EditOutLast = 0;
            ProjectLength = 0;

            EditInFirstSamples = 0;
            EditOutLastSamples = 0;

            CrossingMidnight = 0;

            this.ClipList = null;

            this.TrackList = new List<Track>();
            this.AudioFileList = new List<AudioFile>();
            this.AudioEditList = new List<AudioFile>();
            this.VideoFileList = new List<VideoFile>();
            this.MarkerList = new List<Marker>();

            this.TargetProject = null;

            this.FormatID = aFormatId;
            this.Title = aTitle;
            // aFolder is stored, but Folder follows FileName instead once a non-empty FileName is
            // set.
            this.Folder = aFolder;
            this.SampleRate = aSampleRate;

            // -1 asks for a default frame rate from the current region: id 2, which FrameRate
            // reads as 24 frames per second, when the region's three-letter ISO name is USA,
            // otherwise id 1, read as 23.976. Any other value, including out-of-range ones, is
            // stored as given.
            if (aFrameRateID == -1)
            {
                if (RegionInfo.CurrentRegion.ThreeLetterISORegionName == "USA")
                {
                    this.FrameRateId = 2;
                }
                else
                {
                    this.FrameRateId = 1;
                }
            }
            else
            {
                this.FrameRateId = aFrameRateID;
            }

            SetFormatSpecifications();
        }

        /// <summary>
        /// Copies the whole file into a MemoryStream in 256-byte reads until ReadBytes returns an
        /// empty array at end of file, and sets Folder to the file's directory. Any exception is
        /// logged and null returned, so callers must check for null; the caller owns the returned
        /// stream.
        /// </summary>
        protected MemoryStream LoadFileIntoMemory(string aFileName)
        {
            try
            {
                Fire_WriteLog(this, "Loading file into memory from location: " + aFileName + "...", false);

                byte[] data = new byte[256];
                FileInfo fileInfo = new FileInfo(aFileName);
                Folder = fileInfo.DirectoryName;

                // Opened read-only and shared for reading, so other readers can keep the file open
                // while it is copied.
                BinaryReader bReader = new BinaryReader(fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read));
                MemoryStream memStream = new MemoryStream();

                data = bReader.ReadBytes(256);
                while (data.Length > 0)
                {
                    memStream.Write(data, 0, data.Length);
                    data = bReader.ReadBytes(256);
                }

                bReader.Close();
                // Without this rewind the stream would sit at its end after the writes, and a
                // reader would see no data.
                memStream.Position = 0;

                return memStream;
            }
            catch (Exception e)
            {
                Fire_WriteLog(this, "Something went wrong while trying to load file into memory", true);
                Fire_WriteLog(this, e.Message, true);
                return null;
            }
        }

        #region Methods

        /// <summary>
        /// These finders return the first match in list order, or null when none matches, as
        /// List.Find does for reference types; they read trackList directly, so they throw once
        /// Dispose has cleared it.
        /// </summary>
        protected Track FindTrackByNr(int aNumber)
        {
            return trackList.Find(delegate(Track t) { return (t.Nr == aNumber); });
        }

        protected Track FindTrackByNrOrig(int aNumber)
        {
            return trackList.Find(delegate(Track t) { return (t.NrOrig == aNumber); });
        }

        protected AudioFile FindAudioFileInSourceInById(int anId)
        {
            return AudioFileList.Find(delegate(AudioFile a) { return (a.FileId == anId); });
        }

        public Track FindTrackByNameAndOriginalNumber(string aName, int aNumber)
        {
            return trackList.Find(delegate(Track t) { return ((t.Name == aName) && (t.NrOrig == aNumber)); });
        }

        /// <summary>
        /// Returns every track whose NrOrig equals aNrOrig, in list order, or an empty list when
        /// none does.
        /// </summary>
        public List<Track> FindTracksByNameAndOrigNr(string aName, int aNrOrig)
        {
            return trackList.FindAll(delegate(Track t) { return (t.NrOrig == aNrOrig); });
        }

        /// <summary>
        /// A positive aChannel also requires the file's channel count to equal it; 0 or a negative
        /// value matches on FileId alone. Reads the audioFileList field, not the lazily created
        /// property.
        /// </summary>
        public AudioFile FindAudioFileByIdInList(long anId, int aChannel)
        {
            if (aChannel > 0)
            {
                return audioFileList.Find(delegate(AudioFile a) { return ((a.FileId == anId) && (a.Channels == aChannel)); });
            }
            else
            {
                return audioFileList.Find(delegate(AudioFile a) { return (a.FileId == anId); });
            }
        }

        /// <summary>
        /// After ReIndexAudioFiles, FileIdOld holds the id a file had before renumbering, so this
        /// maps ids from the loaded data to the renumbered file.
        /// </summary>
        public AudioFile FindAudioFileByIdOldInList(long anId)
        {
            return AudioFileList.Find(delegate(AudioFile a) { return (a.FileIdOld == anId); });
        }

        public AudioFile FindAudioFileByPathInList(string aPath)
        {
            return AudioFileList.Find(delegate(AudioFile a) { return (a.FilePathOriginal == aPath); });
        }

        /// <summary>
        /// Folder comparison is exact, case-sensitive string equality on FileDirectory.
        /// </summary>
        public List<AudioFile> FindAudioFilesByFolder(string aFolder)
        {
            return AudioFileList.FindAll(delegate(AudioFile a) { return (a.FileDirectory == aFolder); });
        }

        /// <summary>
        /// Audio files come first, then video files, each in list order, both matched by exact
        /// string equality on FileDirectory. Reading VideoFileList may build that list from the
        /// video clips when its field is null.
        /// </summary>
        public List<AbstractFile> FindFilesByFolder(string aFolder)
        {
            List<AudioFile> audio = AudioFileList.FindAll(delegate(AudioFile a) { return (a.FileDirectory == aFolder); });
            List<VideoFile> video = VideoFileList.FindAll(delegate(VideoFile a) { return (a.FileDirectory == aFolder); });

            List<AbstractFile> files = new List<AbstractFile>();
            foreach (AudioFile file in audio)
            {
                files.Add(file);
            }

            foreach (VideoFile file in video)
            {
                files.Add(file);
            }

            return files;
        }

        public VideoFile FindVideoFileByIdOldInList(int anId)
        {
            return VideoFileList.Find(delegate(VideoFile v) { return (v.FileIdOld == anId); });
        }

        /// <summary>
        /// Collects each directory once, in first-seen order, audio files before video files. Find
        /// returns null when a directory isn't listed yet, and that is what triggers the add.
        /// </summary>
        public List<string> FindDistinctFolders()
        {
            List<string> folders = new List<string>();

            string folder;

            if (AudioFileList != null && AudioFileList.Count > 0)
            {
                foreach (AudioFile audioFile in AudioFileList)
                {
                    folder = folders.Find(delegate(string aFolder) { return (aFolder == audioFile.FileDirectory); });
                    if (folder == null || folder == string.Empty)
                    {
                        folders.Add(audioFile.FileDirectory);
                    }
                }
            }

            if (VideoFileList != null && VideoFileList.Count > 0)
            {
                foreach (VideoFile videoFile in VideoFileList)
                {
                    folder = folders.Find(delegate(string aFolder) { return (aFolder == videoFile.FileDirectory); });
                    if (folder == null || folder == string.Empty)
                    {
                        folders.Add(videoFile.FileDirectory);
                    }
                }
            }

            return folders;
        }

        public AudioFile FindAudioFileByFullPathNameInList(string aFullFileName)
        {
            return AudioFileList.Find(delegate(AudioFile a) { return (a.FullFileName == aFullFileName); });
        }

        /// <summary>
        /// Returns null rather than creating a list when the field is null; names compare by exact,
        /// case-sensitive equality.
        /// </summary>
        public AudioFile FindAudioFileByNameInList(string aName)
        {
            if (audioFileList != null)
                return audioFileList.Find(delegate(AudioFile a) { return (a.FileName == aName); });
            else
                return null;
        }

        protected VideoFile FindVideoFileByPathInList(string aPath)
        {
            return VideoFileList.Find(delegate(VideoFile a) { return (a.FilePathOriginal == aPath); });
        }

        protected List<Clip> FindClipsWithName(string aName)
        {
            // Case-insensitive by lowering both sides with the current culture; a clip with a null
            // Name, or a null aName, throws.
            return ClipList.FindAll(delegate(Clip c) { return (c.Name.ToLower() == aName.ToLower()); });
        }

        /// <summary>
        /// For each clip, gathers every clip with exactly the same name, and all but the first in
        /// ClipList order get a colon and their position in that group appended. Example: three
        /// clips named Kick become Kick, Kick:1 and Kick:2. A suffixed name can still collide: with
        /// Kick, Kick and Kick:1, the second becomes Kick:1, and when the loop reaches it the
        /// original Kick:1 becomes Kick:1:1. Exceptions are logged, not rethrown.
        /// </summary>
        public void MakeClipNamesUnique()
        {
            Fire_WriteLog(this, "Start making clipnames unique...", false);
            try
            {
                int nrOfClips = 0;
                foreach (Clip mainClip in ClipList)
                {
                    string name = mainClip.Name;
                    // This local list shadows the clipList field; only names change, not ClipList
                    // itself, so the enclosing foreach can keep iterating.
                    List<Clip> clipList = ClipList.FindAll(delegate(Clip c) { return (name == c.Name); });

                    if (clipList != null && clipList.Count > 1)
                    {
                        nrOfClips = clipList.Count;

                        for (int i = 1; i < nrOfClips; i++)
                        {
                            Clip clip = clipList[i];
                            clip.Name = clip.Name + ":" + i;
                        }
                    }
                }

                Fire_WriteLog(this, "Done making clipnames unique", false);
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Something went wrong while making clipnames unique", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        public void AddMarker(Marker aMarker)
        {
            if (markerList == null) markerList = new List<Marker>();

            markerList.Add(aMarker);
        }

        public void AddAudioTrack(Track aTrack)
        {
            if (trackList == null) trackList = new List<Track>();

            // Nr 0 marks an unnumbered track, which gets the next position, e.g. with two tracks
            // present it becomes 3; a non-zero Nr is kept as given.
            if (aTrack.Nr == 0)
                aTrack.Nr = trackList.Count + 1;

            trackList.Add(aTrack);
        }

        public void AddVideoTrack(Track aTrack)
        {
            if (videoTrackList == null) videoTrackList = new List<Track>();
            // Unlike AddAudioTrack, this always overwrites the track's Nr with the next position
            // in the video list, whatever number the caller set.
            aTrack.Nr = videoTrackList.Count + 1;

            videoTrackList.Add(aTrack);
        }

        /// <summary>
        /// Does nothing while the clip cache is null, e.g. before the first ClipList read.
        /// Otherwise it empties the cache, sorts the tracks with List.Sort, which relies on the
        /// Track comparison, sorts each track's clips and refills the cache track by track, so the
        /// cache order matches the sorted tracks.
        /// </summary>
        public void SortEverything()
        {
            try
            {
                if (clipList != null)
                {
                    Fire_WriteLog(this, "Start sort clips...", false);

                    this.clipList.Clear();
                    trackList.Sort();

                    foreach (Track track in trackList)
                    {
                        track.SortClips();
                        this.clipList.AddRange(track.ClipList);
                    }

                    // Renumbers clips from 1 in the rebuilt order across all tracks, e.g. tracks
                    // holding 2 and 3 clips give Nr 1 to 5.
                    for (int x = 1; x <= this.clipList.Count; x++)
                    {
                        Clip tempClip = clipList[x - 1];
                        tempClip.Nr = x;
                    }

                    Fire_WriteLog(this, "Done sorting clips", false);
                }
            }
            catch (Exception ex)
            {
                // A failure after Clear leaves the cache partly filled; if it is left empty, the
                // next ClipList read rebuilds it from the tracks.
                Fire_WriteLog(this, "Something went wrong while sorting clips", true);
                Fire_WriteLog(this, ex.ToString(), true);
            }
        }

        public AbstractFile FindFile(string aFileName)
        {
            return null;
        }

        /// <summary>
        /// Copies a source clip through Clone onto aDestinationTrack, gives it the next clip number
        /// in the destination, re-bases its left and right track numbers and marks which channels
        /// of its file are used. The copy is added to the track only; the destination's ClipList
        /// picks it up when that cache is rebuilt from the tracks.
        /// </summary>
        public Clip ConvertClipTo(Project aDestinationProject, Clip aSourceClip, Track aDestinationTrack, int aChannel)
        {
            // aChannel is the caller's overlap level: 2 for a clip spanning two converted tracks, 21
            // or 22 when only its left or right track is converted. Any other value (-1 for a
            // clip on one track) runs the final else: TrackRight = TrackLeft.
            Clip newClip = (Clip)aSourceClip.Clone();
            // ClipCount reads the destination's ClipList, which rebuilds from its tracks when
            // empty, so the number depends on how many clips that cache holds at this moment.
            newClip.Nr = aDestinationProject.ClipCount + 1;
            newClip.TrackNr = aDestinationTrack.Nr;
            newClip.TrackNrOld = aDestinationTrack.Nr;

            // Keeps the left track's offset from the clip's own track. Example: a source clip on
            // track 3 with TrackLeft 3, copied to destination track 7, gets TrackLeft 7, and with
            // aChannel 2 TrackRight 8.
            newClip.TrackLeft = aSourceClip.TrackLeft - aSourceClip.TrackNr + aDestinationTrack.Nr;

            if (aChannel == 2)
            {
                newClip.TrackRight = newClip.TrackLeft + 1;
                newClip.TrackChannel = 2;
                newClip.FileChannel = 'S';
            }
            else if (aChannel == 21)
            {
                newClip.TrackRight = newClip.TrackLeft;
                newClip.TrackChannel = 21;
                newClip.FileChannel = 'L';
            }
            else if (aChannel == 22)
            {
                newClip.TrackRight = newClip.TrackLeft;
                newClip.TrackChannel = 22;
                newClip.FileChannel = 'R';
            }
            else
            {
                // In this case TrackChannel and FileChannel keep whatever values the clone carried
                // from the source clip.
                newClip.TrackRight = newClip.TrackLeft;
            }

            // A multi-channel file marks only the side used for 21 or 22 and the whole file
            // otherwise; a mono file marks the whole file; a channel count of 0 or less marks
            // nothing.
            if (newClip.FileChannels > 1)
            {
                if (newClip.TrackChannel == 21)
                    newClip.File.UsedL = true;
                else if (newClip.TrackChannel == 22)
                    newClip.File.UsedR = true;
                else
                    newClip.File.Used = true;
            }
            else if (newClip.FileChannels == 1)
            {
                newClip.File.Used = true;
            }

            aDestinationTrack.AddClip(newClip);

            return newClip;
        }

        /// <summary>
        /// Trims a clip to a new in/out window given in samples. inDelta is the amount cut from the
        /// front of the clip and shortens the fade-in; outDelta, cut from the end, shortens the fade-out.
        /// </summary>
        public void ConvertClipTimes(Clip aClip, long anInTimeIn, long anOutTime, Track aTrack, int aClipIndex)
        {
            try
            {
                // Example: EditInSamples 1000 and anInTimeIn 1480 give inDelta 480; EditOutSamples
                // 90000 and anOutTime 88000 give outDelta 2000. Negative deltas, from a wider
                // window, lengthen the fades instead.
                long inDelta = anInTimeIn - aClip.EditInSamples;
                long outDelta = aClip.EditOutSamples - anOutTime;

                // The index check keeps aClipIndex - 1 inside the track's list. When the previous
                // clip runs past this clip's start and both crossfading fades are non-zero,
                // inDelta becomes 0, so the edit-in point and fade-in stay as they were and
                // anInTimeIn has no effect.
                if (aClipIndex > 0 && aTrack.ClipCount > aClipIndex - 1)
                {
                    Clip prevClip = aTrack.ClipList[aClipIndex - 1];

                    if (prevClip.EditOutSamples > aClip.EditInSamples)
                    {
                        if (prevClip.FadeOut != null && aClip.FadeIn != null &&
                            prevClip.FadeOut.Samples > 0 && aClip.FadeIn.Samples > 0)
                        {
                            inDelta = 0;
                        }
                    }
                }

                if (aClip.FadeIn != null)
                {
                    // A fade no longer than the cut is replaced by a new Fade, e.g. a 400-sample
                    // fade-in with inDelta 480; a 1000-sample fade-in becomes 520.
                    if (aClip.FadeIn.Samples == 0 || aClip.FadeIn.Samples <= inDelta)
                    {
                        aClip.FadeIn = new Fade();
                    }
                    else
                    {
                        aClip.FadeIn.Samples = aClip.FadeIn.Samples - inDelta;
                        if (aClip.FadeIn.Samples <= 0)
                        {
                            aClip.FadeIn = new Fade();
                        }
                    }
                }

                if (aClip.FadeOut != null)
                {
                    if (aClip.FadeOut.Samples == 0 || aClip.FadeOut.Samples <= outDelta)
                    {
                        aClip.FadeOut = new Fade();
                    }
                    else
                    {
                        aClip.FadeOut.Samples = aClip.FadeOut.Samples - outDelta;
                        if (aClip.FadeOut.Samples <= 0)
                        {
                            aClip.FadeOut = new Fade();
                        }
                    }
                }

                // The new start comes from inDelta rather than from anInTimeIn, so the forced zero
                // above keeps the old start.
                aClip.EditInSamples = aClip.EditInSamples + inDelta;
                aClip.EditInMillis = AudioCalculations.GetMillisFromSamples(aClip.EditInSamples, SampleRate);
                aClip.EditInTime = AudioCalculations.GetTimeMsecFromSamples(aClip.EditInMillis, 0);

                // FrameRateId 0 means no frame rate, so the frame text is the literal 0 instead of
                // a conversion.
                if (this.FrameRateId > 0)
                {
                    aClip.EditInFrames = AudioCalculations.GetTimeInFramesFromSamples(aClip.EditInSamples, SampleRate, FrameRateId);
                }
                else
                {
                    aClip.EditInFrames = "0";
                }

                // Because EditOutSamples minus outDelta equals anOutTime, this test passes exactly
                // when anOutTime is positive; an out time of 0 or less leaves all out values
                // untouched.
                if (aClip.EditOutSamples > outDelta)
                {
                    aClip.EditOutSamples = anOutTime;
                    aClip.EditOutMillis = AudioCalculations.GetMillisFromSamples(aClip.EditOutSamples, SampleRate);
                    aClip.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(aClip.EditOutSamples, SampleRate);

                    if (FrameRateId > 0)
                    {
                        aClip.EditOutFrames = AudioCalculations.GetTimeInFramesFromSamples(aClip.EditOutSamples, SampleRate, FrameRateId);
                    }
                    else
                    {
                        aClip.EditOutFrames = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Something went wrong while converting crosspoints clip", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Walks every audio track's clips in list order, deriving each clip's samples, times and
        /// frames from its millisecond values, keeping the clip inside its file and recording
        /// overlap with the previous clip. Neighbours are taken by index, so clips must already be
        /// sorted on each track; every clip needs a non-null FadeIn, and a clip with
        /// OverlapOutMillis above 0 needs a next clip with a non-null FadeOut.
        /// </summary>
        public void AdjustClipTimes()
        {
            long durationInS = 0;
            long fileSampleCount = 0;
            bool hasFadeIn = false;
            bool hasFadeOut = false;

            for (int i = 0; i < this.TrackCount; i++)
            {
                Track track = this.TrackList[i];

                for (int j = 0; j < track.ClipCount; j++)
                {
                    Clip clip = track.ClipList[j];

                    Clip nextClip = null;
                    Clip prevClip = null;
                    if (j < track.ClipCount - 1)
                        nextClip = track.ClipList[j + 1];

                    if (j > 0)
                        prevClip = track.ClipList[j - 1];

                    // Negative source starts are clamped to 0 before the milliseconds are derived
                    // from them.
                    if (clip.SourceInSamples < 0)
                        clip.SourceInSamples = 0;

                    clip.SourceInMillis = AudioCalculations.GetMillisFromSamples(clip.SourceInSamples, this.SampleRate);

                    // The next clip's EditInSamples is recomputed from its EditInMillis before
                    // that clip is processed, so for every clip after the first on a track the
                    // millisecond start decides. Example: 1500 ms at 48000 Hz gives 72000 samples.
                    if (nextClip != null)
                    {
                        nextClip.EditInSamples = (long)Math.Round(((nextClip.EditInMillis / 1000) * this.SampleRate), 0);
                    }

                    if (clip.EditInSamples < 0)
                        clip.EditInSamples = 0;

                    clip.EditInMillis = AudioCalculations.GetMillisFromSamples(clip.EditInSamples, this.SampleRate);
                    clip.EditInTime = AudioCalculations.GetTimeMsecFromSamples(clip.EditInSamples, this.SampleRate);
                    clip.EditInFrames = AudioCalculations.GetTimeInFramesFromSamples(clip.EditInSamples, this.SampleRate, this.FrameRateId);

                    // When this clip ends at or after the point where the next clip's fade-out
                    // begins, one sample's worth of milliseconds (1/SampleRate*1000, about 0.0208
                    // ms at 48000 Hz) is taken off the next clip's fade-out, or off this clip's
                    // end when that fade is 0.
                    if (clip.OverlapOutMillis > 0)
                    {
                        if (clip.EditOutSamples >= nextClip.EditOutSamples - nextClip.FadeOut.Samples)
                        {
                            if (nextClip.FadeOut.Samples > 0)
                            {
                                nextClip.FadeOut.Millis = nextClip.FadeOut.Millis - (1 / this.SampleRate * 1000);
                                nextClip.FadeOut.Samples = (long)Math.Round((nextClip.FadeOut.Millis / 1000) * this.SampleRate, 0);
                            }
                            else
                            {
                                clip.EditOutMillis = clip.EditOutMillis - (1 / this.SampleRate * 1000);
                            }
                        }
                    }

                    if (clip.EditOutMillis < 0)
                        clip.EditOutMillis = 0;

                    // The end in samples is rebuilt from EditOutMillis, so a one-sample trim above
                    // takes effect here; the duration is measured before the file-length clamp
                    // below.
                    clip.EditOutSamples = (long)Math.Round((clip.EditOutMillis / 1000) * this.SampleRate, 0);
                    durationInS = clip.EditOutSamples - clip.EditInSamples;

                    clip.DurationSamples = clip.EditOutSamples - clip.EditInSamples;
                    clip.DurationMillis = AudioCalculations.GetMillisFromSamples(clip.DurationSamples, this.SampleRate);

                    if (clip.FileSampleCount > 0)
                    {
                        // FileSampleCount is divided by FileChannels to give a per-channel length,
                        // e.g. 960000 over 2 channels gives 480000.
                        fileSampleCount = (long)Math.Round((clip.FileSampleCount) / clip.FileChannels, 0);
                    }

                    if (fileSampleCount < 0)
                        fileSampleCount = 0;

                    // A source start beyond the file's length is reset to the start of the file.
                    if (clip.SourceInSamples > fileSampleCount)
                    {
                        clip.SourceInSamples = 0;
                        clip.SourceInMillis = 0;
                    }

                    clip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(clip.SourceInSamples, this.SampleRate);
                    clip.SourceInFrames = AudioCalculations.GetTimeInFramesFromSamples(clip.SourceInSamples, this.SampleRate, this.FrameRateId);

                    // When the clip would read past the end of the file, its end is clamped to its
                    // start plus the samples left after SourceInSamples.
                    if (clip.SourceInSamples + durationInS > fileSampleCount)
                    {
                        // Example: fileSampleCount 480000, SourceInSamples 400000 and a
                        // 100000-sample duration give an end of EditInSamples plus 80000.
                        clip.EditOutSamples = clip.EditInSamples + fileSampleCount - clip.SourceInSamples;
                        clip.EditOutMillis = AudioCalculations.GetMillisFromSamples(clip.EditOutSamples, this.SampleRate);
                    }

                    if (durationInS - clip.DurationSamples > clip.FadeIn.Samples)
                    {
                        hasFadeIn = true;
                    }

                    // Overlap is measured against the previous clip's values as adjusted in the
                    // earlier iteration and written to both clips, e.g. a previous end of 2000 ms
                    // and a start of 1800 ms give 200 ms; without overlap both get 0.
                    if (prevClip != null)
                    {
                        if (prevClip.EditOutSamples > clip.EditInSamples)
                        {
                            prevClip.OverlapOutMillis = prevClip.EditOutMillis - clip.EditInMillis;
                            clip.OverlapInMillis = prevClip.OverlapOutMillis;
                        }
                        else
                        {
                            prevClip.OverlapOutMillis = 0;
                            clip.OverlapInMillis = 0;
                        }
                    }
                } // for j
            } // for i
        }

        /// <summary>
        /// For each adjacent pair on each audio track, records the overlap in milliseconds on both
        /// clips and, for some formats, resolves it by trimming one clip or by reshaping the
        /// crossfade. Clips must be in time order. An overlapping pair needs FormatID set, a
        /// non-null FadeIn on the later clip and FadeOut on the earlier, and every clip but the
        /// last on a track needs a non-null VolumePointList.
        /// </summary>
        public void HandleOverlappingClips()
        {
            double overlap = 0;

            foreach (Track track in trackList)
            {
                for (int i = 0; i < track.ClipList.Count - 1; i++)
                {
                    var clip = track.ClipList[i + 1];           // next clip
                    var prevClip = track.ClipList[i];           // previous clip
                    if (clip.EditInMillis < prevClip.EditOutMillis &&
                        clip.EditOutMillis > prevClip.EditInMillis)
                    {
                        // Example: a previous end of 5000 ms and a next start of 4900 ms give 100
                        // ms, stored on both clips.
                        overlap = Math.Round(prevClip.EditOutMillis - clip.EditInMillis, 6);
                        clip.OverlapInMillis = overlap;
                        prevClip.OverlapOutMillis = overlap;

                        if (overlap > 0)
                        {
                            if (FormatID.Equals("FORMAT_A") || FormatID.Equals("FORMAT_B"))
                            {
                                MapFadeToInternalId("FADE_" + clip.FadeIn.Alpha, 0);
                            }
                            else if (FormatID.Equals("PROTOOLS") || FormatID.Equals("PPRO"))
                            {
                                // With no fade on either side, the clip on the higher Layer keeps
                                // its audio and the other is cut back to the boundary; equal
                                // layers leave both clips as they are. Example: previous end
                                // 500000 samples, next start 480000 and the next clip on the
                                // higher layer move the previous clip's end and source end back
                                // 20000 samples.
                                if ((clip.FadeIn == null || clip.FadeIn.Id == -1) &&
                                    (prevClip.FadeOut == null || prevClip.FadeOut.Id == -1))
                                {
                                    if (clip.Layer > prevClip.Layer)
                                    {
                                        prevClip.SourceOutSamples = prevClip.SourceOutSamples +
                                            clip.EditInSamples - prevClip.EditOutSamples;
                                        prevClip.SourceOutMillis = prevClip.SourceOutMillis +
                                            clip.EditInMillis - prevClip.EditOutMillis;

                                        prevClip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(
                                            prevClip.SourceOutSamples, SampleRate);

                                        prevClip.EditOutSamples = clip.EditInSamples;
                                        prevClip.EditOutMillis = clip.EditInMillis;
                                        prevClip.EditOutTime = clip.EditInTime;
                                        prevClip.EditOutFrames = clip.EditInFrames;
                                        prevClip.DurationSamples = prevClip.EditOutSamples -
                                            prevClip.EditInSamples;

                                        prevClip.DurationMillis = prevClip.EditOutMillis -
                                            prevClip.EditInMillis;

                                        prevClip.DurationTime =
                                            AudioCalculations.GetTimeMsecFromSamples(prevClip.DurationSamples, SampleRate);
                                    }
                                    else if (clip.Layer < prevClip.Layer)
                                    {
                                        // Here the earlier clip is on top, so the later clip
                                        // starts later: its source start advances by the overlap
                                        // and its edit start moves to the earlier clip's end.
                                        clip.SourceInSamples =
                                            clip.SourceInSamples + prevClip.EditOutSamples - clip.EditInSamples;
                                        clip.SourceInMillis =
                                            clip.SourceInMillis + prevClip.EditOutMillis - clip.EditInMillis;
                                        clip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(
                                            clip.SourceInSamples, SampleRate);

                                        clip.EditInSamples = prevClip.EditOutSamples;
                                        clip.EditInMillis = prevClip.EditOutMillis;
                                        clip.EditInTime = prevClip.EditOutTime;
                                        clip.EditInFrames = prevClip.EditOutFrames;
                                        clip.DurationSamples = clip.EditOutSamples - clip.EditInSamples;

                                        clip.DurationMillis = clip.EditOutMillis - clip.EditInMillis;

                                        clip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(
                                            clip.DurationSamples, SampleRate);
                                    }
                                }
                                else
                                {
                                    // Otherwise each fade is rescaled from the overlap:
                                    // overlap/255 times CutMillis gives the part cut from the
                                    // edit, overlap/255 times FrameCount the total, and their
                                    // difference the fade length. Example: overlap 51 ms,
                                    // FrameCount 255 and CutMillis 5 give a total of 51, a cut of
                                    // 1 and a 50 ms fade.
                                    double outFadeDiff = (overlap / 255) *
                                        prevClip.FadeOut.CutMillis;
                                    double outFadeTotal = (overlap / 255) *
                                        prevClip.FadeOut.FrameCount;
                                    double outFadeToApply = outFadeTotal -
                                        outFadeDiff;

                                    prevClip.FadeOut.Millis = outFadeToApply;
                                    prevClip.FadeOut.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(
                                        prevClip.FadeOut.Millis, 0);
                                    prevClip.FadeOut.Samples = (long)Math.Round(
                                        (prevClip.FadeOut.Millis / 1000) * SampleRate, 0);

                                    // The end moves by outFadeTotal minus the overlap, 0 in the
                                    // example above, and the duration and source end are
                                    // recomputed from the new end.
                                    if (outFadeToApply != overlap)
                                    {
                                        prevClip.EditOutMillis = prevClip.EditOutMillis - overlap +
                                            outFadeTotal;
                                        prevClip.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(
                                            prevClip.EditOutMillis, 0);
                                        prevClip.EditOutSamples = (long)Math.Round(
                                            (prevClip.EditOutMillis / 1000) * SampleRate, 0);
                                        prevClip.DurationMillis = prevClip.EditOutMillis - prevClip.EditInMillis;
                                        prevClip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(
                                            prevClip.DurationMillis, 0);
                                        prevClip.DurationSamples = prevClip.EditOutSamples - prevClip.EditInSamples;

                                        prevClip.SourceOutMillis = prevClip.SourceInMillis + prevClip.DurationMillis;
                                        prevClip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(
                                            prevClip.SourceOutMillis, 0);
                                        prevClip.SourceOutSamples = prevClip.SourceInSamples + prevClip.DurationSamples;
                                    }

                                    double inFadeDiff = (overlap / 255) * clip.FadeIn.CutMillis;
                                    double inFadeTotal = (overlap / 255) * clip.FadeIn.FrameCount;
                                    double inFadeToApply = inFadeTotal - inFadeDiff;

                                    clip.FadeIn.Millis = inFadeToApply;
                                    clip.FadeIn.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(clip.FadeIn.Millis, 0);
                                    clip.FadeIn.Samples = (long)Math.Round((clip.FadeIn.Millis / 1000) * SampleRate, 0);

                                    // The later clip's start and source start move forward by
                                    // inFadeDiff, 1 ms in the example, while its end stays where
                                    // it was.
                                    if (inFadeToApply != overlap)
                                    {
                                        clip.EditInMillis = clip.EditInMillis + inFadeDiff;
                                        clip.EditInTime = AudioCalculations.GetTimeMsecFromSamples(clip.EditInMillis, 0);
                                        clip.EditInSamples = (long)Math.Round((clip.EditInMillis / 1000) * SampleRate, 0);
                                        clip.DurationMillis = clip.EditOutMillis - clip.EditInMillis;
                                        clip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(clip.DurationMillis, 0);
                                        clip.DurationSamples = clip.EditOutSamples - clip.EditInSamples;

                                        clip.SourceInMillis = clip.SourceInMillis + inFadeDiff;
                                        clip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(clip.SourceInMillis, 0);
                                        clip.SourceInSamples = (long)Math.Round((clip.SourceInMillis / 1000) * SampleRate, 0);
                                    }

                                    // Overlap is recomputed from the adjusted edit points and
                                    // clamped at 0 so a gap never reads as negative overlap.
                                    prevClip.OverlapOutMillis = prevClip.EditOutMillis - clip.EditInMillis;
                                    if (prevClip.OverlapOutMillis < 0) prevClip.OverlapOutMillis = 0;
                                    clip.OverlapInMillis = prevClip.OverlapOutMillis;
                                }
                            }

                            // For every format, a fade left at zero or negative length is set to 0
                            // ms with Id -1, the same Id the no-fade test above looks for.
                            if (clip.FadeIn.Millis <= 0)
                            {
                                clip.FadeIn.Millis = 0;
                                clip.FadeIn.TimeInMillis =
                                    AudioCalculations.GetTimeMsecFromSamples(clip.FadeIn.Millis, 0);
                                clip.FadeIn.Id = -1;
                            }

                            if (prevClip.FadeOut.Millis <= 0)
                            {
                                prevClip.FadeOut.Millis = 0;
                                prevClip.FadeOut.TimeInMillis =
                                    AudioCalculations.GetTimeMsecFromSamples(prevClip.FadeOut.Millis, 0);
                                prevClip.FadeOut.Id = -1;
                            }
                        }

                        // Counts every pair that passed the overlap test, whatever the format.
                        OverlapCount++;
                    } // if overlap

                    prevClip.VolumePointList.Sort();
                }
            }
        }

        private void ConverTimes(Clip aClip)
        {
            List<VolumePoint> pointList = new List<VolumePoint>();
            VolumePoint point = new VolumePoint();
            point.Value = aClip.LeveldbL;
            point.MixPositionInSamples = aClip.EditInSamples;

            point.MixPositionInMsec = point.MixPositionInSamples / this.SampleRate * 1000;
        }
        #region Evaluate
        private void Evaluate()
        {
            foreach (Track track in TrackList)
            {
                foreach (Clip clip in track.ClipList)
                {
                    if (clip.VolumePointList != null)
                    {
                        List<VolumePoint> volPointList = track.VolumePointList.FindAll(delegate(VolumePoint p) { return (p.MixPositionInSamples >= clip.EditInSamples && p.MixPositionInSamples <= clip.EditOutSamples); });

                        if (volPointList != null)
                        {
                            foreach (VolumePoint point in volPointList)
                            {
                            }
                        }

                        track.VolumePointList.AddRange(clip.VolumePointList.ToArray());
                    }
                }
            }
        }
        #endregion

        #region SetTargetProject
        /// <summary>
        /// Points each clip on the target's audio tracks at a file from the target's own
        /// AudioFileList, matched by FullFileName: the first clip for a path adds its clone to the
        /// list and uses it, and later clips with that path reuse the listed entry, so the target
        /// ends with one file object per path. Clips with a null File are skipped, and
        /// TargetProject must be set.
        /// </summary>
        public void SetTargetProjectAudio()
        {
            // set the audiofiles in the targetproject
            for (int i = 0; i < TargetProject.TrackList.Count; i++)
            {
                Track track = TargetProject.TrackList[i];
                for (int j = 0; j < track.ClipCount; j++)
                {
                    Clip clip = track.ClipList[j];

                    if (clip.File != null)
                    {
                        // The clone is made before the lookup and dropped when a matching entry
                        // already exists.
                        AudioFile origAudioFile = (AudioFile)clip.File.Clone();
                        AudioFile audioFile = TargetProject.FindAudioFileByFullPathNameInList(origAudioFile.FullFileName);

                        if (audioFile == null)
                        {
                            TargetProject.AudioFileList.Add(origAudioFile);
                            clip.File = origAudioFile;                            
                        }
                        else
                        {
                            if (clip.File.GetHashCode() != audioFile.GetHashCode())
                            {
                                clip.File = null; // forcing us to use the already exist file below
                            }
                            clip.File = audioFile;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the video clips in the target cloned VideoFiles, one per path, numbered by the
        /// target list's count. Every clip must have a File, since Clone is called without a null check.
        /// </summary>
        public void SetTargetProjectVideo()
        {
            // set the videofiles in the targetproject
            for (int i = 0; i < TargetProject.VideoTrackCount; i++)
            {
                Track track = TargetProject.VideoTrackList[i];
                for (int j = 0; j < track.ClipCount; j++)
                {
                    Clip clip = track.ClipList[j];

                    VideoFile origVideoFile = (VideoFile)clip.File.Clone();

                    // Numbering uses the target list's count before this add, so the first new
                    // file gets Nr and FileId 1; a clone that matches an existing path is numbered
                    // and then dropped.
                    origVideoFile.Nr = TargetProject.VideoFileList.Count + 1;
                    origVideoFile.FileId = origVideoFile.Nr;

                    
                    // FindVideoFileByPathInList is protected, but the call compiles on another
                    // Project instance because it is made from code inside Project.
                    VideoFile videoFile = TargetProject.FindVideoFileByPathInList(origVideoFile.FilePathOriginal);

                    if (videoFile == null)
                    {
                        clip.File = origVideoFile;
                        TargetProject.VideoFileList.Add(origVideoFile);                        
                    }
                    else
                    {
                        clip.File = videoFile;
                    }
                }
            }
        }
        #endregion
        #endregion

        #region Fire Events
        /// <summary>
        /// Always passes this project as sender, whatever is given in sender; the null check drops
        /// the message when no handler is attached.
        /// </summary>
        protected void Fire_WriteLog(object sender, string aText, bool isError)
        {
            if (WriteLog != null)
                WriteLog(this, aText, isError);
        }

        protected void Fire_ProjectChanged(object sender, EventArgs args)
        {

        }

        protected void Fire_ProjectProgress(object sender, int percent)
        {
            if (ProjectProgress != null)
            {
                ProjectProgress(this, percent);
            }
        }

        protected void Fire_ShowDialog(object sender, string aMessage)
        {
            if (ShowMessageBox != null)
            {
                ShowMessageBox(this, aMessage);
            }
        }
        #endregion

        /// <summary>
        /// Scans the clip cache for the earliest edit-in and latest edit-out, in milliseconds and
        /// in samples separately. Example: clips spanning 1000 to 3000 ms and 500 to 2000 ms give
        /// EditInFirst 500 and EditOutLast 3000, so ProjectLength reads 2500. With no clips,
        /// EditInFirst stays -1 and the other three keep their earlier values.
        /// </summary>
        public void CalculateFirstAndLastEvent()
        {
            EditInFirst = -1;
            for (int i = 0; i < ClipCount; i++)
            {
                Clip workClip = ClipList[i];
                // The first clip seeds all four values, so later clips compare against real data
                // rather than the -1 marker.
                if (i == 0)
                {
                    EditInFirst = workClip.EditInMillis;
                    EditOutLast = workClip.EditOutMillis;
                    EditInFirstSamples = workClip.EditInSamples;
                    EditOutLastSamples = workClip.EditOutSamples;
                }
                else
                {
                    if (workClip.EditInMillis < EditInFirst) EditInFirst = workClip.EditInMillis;
                    if (workClip.EditInSamples < EditInFirstSamples) EditInFirstSamples = workClip.EditInSamples;
                    if (workClip.EditOutMillis > EditOutLast) EditOutLast = workClip.EditOutMillis;
                    if (workClip.EditOutSamples > EditOutLastSamples) EditOutLastSamples = workClip.EditOutSamples;
                }
            }
        }

        /// <summary>
        /// Keeps each file's current id in FileIdOld and renumbers FileId from 1 in list order,
        /// e.g. ids 7 and 3 become 1 and 2 with FileIdOld 7 and 3. A second run overwrites
        /// FileIdOld with the first run's new ids.
        /// </summary>
        public void ReIndexAudioFiles()
        {
            for (int i = 0; i < AudioFileList.Count; i++)
            {
                AudioFileList[i].FileIdOld = AudioFileList[i].FileId;
                AudioFileList[i].FileId = i + 1;
            }
        }

        /// <summary>
        /// Walks the audio tracks directly rather than the clip cache and matches on FileName only,
        /// so files with the same name in different folders all match; every clip needs a non-null
        /// File.
        /// </summary>
        public List<Clip> FindClipsByAudioFile(AudioFile anAudioFile)
        {
            List<Clip> workClipList = new List<Clip>();

            foreach (Track track in TrackList)
            {
                foreach (Clip clip in track.ClipList)
                {
                    if (clip.File.FileName == anAudioFile.FileName)
                    {
                        workClipList.Add(clip);
                    }
                }
            }

            return workClipList;
        }

        public List<Clip> FindClipsByAudioFileName(string anAudioFileName)
        {
            // This and the next finders search the clip cache, which ClipList builds from the
            // tracks when empty, and need every cached clip to have a File.
            return ClipList.FindAll(delegate(Clip c) { return (c.File.FileName == anAudioFileName); });
        }

        public List<Clip> FindClipsByAudioFileId(int aFileId)
        {
            return ClipList.FindAll(delegate(Clip c) { return (c.File.FileId == aFileId); });
        }

        public List<Clip> FindClipsByAudioFilePath(string aFilePath)
        {
            return ClipList.FindAll(delegate(Clip c) { return (c.File.FilePath == aFilePath); });
        }

        public List<Clip> FindClipsByFileName(string aFileName)
        {
            List<Clip> clips = new List<Clip>();

            List<Clip> audioClips = ClipList.FindAll(delegate(Clip c) { return (c.File.FileName == aFileName); });
            clips.AddRange(audioClips);

            // Video clips are searched only when no audio clip matched, so a name shared by audio
            // and video files returns the audio clips alone.
            if (VideoClipCount > 0 && (audioClips == null || audioClips.Count == 0))
            {
                List<Clip> videoClips = VideoClipList.FindAll(delegate(Clip c) { return (c.File.FileName == aFileName); });
                clips.AddRange(videoClips);
            }

            return clips;
        }

        public List<Clip> FindClipsByVideoFilePath(string aFilePath)
        {
            return VideoClipList.FindAll(delegate(Clip c) { return (c.File.FilePath == aFilePath); });
        }

        public byte ReplaceAudioFile(AudioFile anOriginalAudioFile, string aNewFileName, bool doReplaceAnyway)
        {
            /*
            Return Value
                0: File was replaced successfully
                1: Something went wrong while replacing audiofile
                2: File was replaced successfully, but samplerate differs
                3: File could not be found
                4: A reference could not be found
                5: The number of channels differs
            */
            byte replaceResult = 0;
            try
            {
                AudioFile newAudioFile = new AudioFile();
                newAudioFile.GetHeader(aNewFileName);

                // StatusId 0 after GetHeader makes the method return 3 before any clip is touched.
                if (newAudioFile.StatusId == 0)
                {
                    //File could not be found
                    return 3;
                }

                if (newAudioFile.SampleRate != this.SampleRate)
                {
                    replaceResult = 2;
                }

                // Checked after the sample rate, so when both differ the result is 5, e.g. a mono
                // file at another rate replacing a stereo one.
                if (newAudioFile.Channels != anOriginalAudioFile.Channels)
                {
                    replaceResult = 5;
                }

                // With doReplaceAnyway false a mismatch returns at once; with it true the
                // replacement goes ahead and that code is still returned, unless no clip
                // referenced the old file, which gives 4.
                if (replaceResult != 0)
                {
                    if (!doReplaceAnyway)
                        return replaceResult;
                }

                // Clips are matched by FilePath through the clip cache, so only clips in that
                // cache are repointed.
                List<Clip> clips = FindClipsByAudioFilePath(anOriginalAudioFile.FilePath);

                foreach (Clip clip in clips)
                {
                    clip.File = newAudioFile;
                }

                if (clips.Count <= 0)
                {
                    // A reference could not be found
                    replaceResult = 4;
                }

                // The new file inherits the old identifiers so lookups by FileId or FileIdOld
                // still find it. If the old file is not in AudioFileList, IndexOf gives -1 and the
                // indexer throws, so the method returns 1 with the clips already repointed.
                newAudioFile.Nr = anOriginalAudioFile.Nr;
                newAudioFile.FileId = anOriginalAudioFile.FileId;
                newAudioFile.FileIdOld = anOriginalAudioFile.FileIdOld;

                // The new file takes the old one's place in the list (a target's list is in clip
                // order, not in Nr order).
                AudioFileList[AudioFileList.IndexOf(anOriginalAudioFile)] = newAudioFile;

                return replaceResult;
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Something went wrong while replacing audiofile", true);
                Fire_WriteLog(this, ex.Message, true);
                return 1;
            }
        }

        /// <summary>
        /// Same flow as ReplaceAudioFile without the sample rate or channel checks, so the possible
        /// results are 0, 1, 3 and 4. The new file is inserted at index Nr - 1, which must lie
        /// within the list after the old file is removed, or the exception path returns 1.
        /// </summary>
        public byte ReplaceVideoFile(VideoFile anOriginalVideoFile, string aNewFileName, bool doReplaceAnyway)
        {
            byte replaceResult = 0;
            try
            {
                VideoFile newVideoFile = new VideoFile();
                newVideoFile.GetHeader(aNewFileName);

                if (newVideoFile.StatusId == 0)
                {
                    //File could not be found
                    return 3;
                }

                if (replaceResult != 0)
                {
                    if (!doReplaceAnyway)
                        return replaceResult;
                }

                List<Clip> clips = FindClipsByVideoFilePath(anOriginalVideoFile.FilePath);

                foreach (Clip clip in clips)
                {
                    clip.File = newVideoFile;
                }

                if (clips.Count <= 0)
                {
                    // A reference could not be found
                    replaceResult = 4;
                }

                newVideoFile.Nr = anOriginalVideoFile.Nr;
                newVideoFile.FileId = anOriginalVideoFile.FileId;
                newVideoFile.FileIdOld = anOriginalVideoFile.FileIdOld;

                VideoFileList.Remove(anOriginalVideoFile);
                VideoFileList.Insert(newVideoFile.Nr - 1, newVideoFile);

                return replaceResult;
            }
            catch (Exception ex)
            {
                Fire_WriteLog(this, "Something went wrong while replacing audiofile", true);
                Fire_WriteLog(this, ex.Message, true);
                return 1;
            }
        }

        /// <summary>
        /// Searches by name under Folder for each audio file with StatusId -1: first in Folder
        /// itself, then in all its subdirectories. A found file has its header reread from the new
        /// location, StatusId set to 2, StatusOrig to -1 and its DataSize added to ProjectSize.
        /// Folder must be set, since Directory.GetFiles throws on a null path; such failures are
        /// logged per file and the loop goes on.
        /// </summary>
        public void UpdateMissingAudioFiles()
        {
            Fire_WriteLog(this, "Start finding missing audiofiles...", false);

            int foundFiles = 0;

            if (AudioFilesInError > 0)
            {
                string[] searchResult;
                foreach (AudioFile workFile in AudioFileList)
                {
                    if (workFile.StatusId == -1)
                    {
                        // file is still missing
                        try
                        {
                            //Check in same dir as mixfile first
                            searchResult = Directory.GetFiles(Folder, workFile.FileName);
                            // The file name serves as the search pattern, so * and ? in a name act
                            // as wildcards; only exactly one top-level match is taken here,
                            // otherwise the recursive search runs.
                            if (searchResult.Length == 1)
                            {
                                Fire_WriteLog(this, "File: " + workFile.FileName + " found at location: " + searchResult[0], false);

                                workFile.GetHeader(searchResult[0]);
                                workFile.StatusId = 2;

                                if (workFile.DataSize > 0)
                                    ProjectSize = ProjectSize + workFile.DataSize;

                                workFile.StatusOrig = -1;

                                foundFiles++;
                                continue;
                            }

                            //Check Recursively in root dir of mixfile
                            searchResult = Directory.GetFiles(Folder, workFile.FileName, SearchOption.AllDirectories);
                            // The recursive search takes the first match when several directories
                            // hold the same name.
                            if (searchResult.Length >= 1)
                            {
                                Fire_WriteLog(this, "File: " + workFile.FileName + " found in another Audiofile dir at location: " + searchResult[0], false);

                                workFile.GetHeader(searchResult[0]);
                                workFile.StatusId = 2;
                                workFile.StatusOrig = -1;

                                if (workFile.DataSize > 0)
                                    ProjectSize = ProjectSize + workFile.DataSize;

                                foundFiles++;
                            }
                            else
                            {
                                // Nothing was found under Folder; an error is logged only when the
                                // recorded FilePath doesn't exist either, and the file keeps
                                // StatusId -1.
                                if (!File.Exists(workFile.FilePath))
                                    Fire_WriteLog(this, "File was not found in root of mixfile dir: " + workFile.FullFileName, true);
                            }

                        }
                        catch (Exception ex)
                        {
                            Fire_WriteLog(this, "Something went wrong while trying to find file on location: " + workFile.FullFileName, true);
                            Fire_WriteLog(this, ex.StackTrace, true);
                        }
                    } // if statusId == -1
                } // foreach workFile
            } // if AudioFilesInError > 0

            Fire_WriteLog(this, "Found missing audiofiles: " + foundFiles + " Done...", false);
        }

        /// <summary>
        /// Same two-step search as UpdateMissingAudioFiles over VideoFileList, but a file found
        /// nowhere is not logged.
        /// </summary>
        public void UpdateMissingVideoFiles()
        {
            Fire_WriteLog(this, "Start finding missing video files...", false);

            int foundFiles = 0;

            if (VideoFilesInError > 0)
            {
                string[] searchResult;
                foreach (VideoFile workFile in VideoFileList)
                {
                    if (workFile.StatusId == -1)
                    {
                        // file is still missing
                        try
                        {
                            //Check in same dir as mixfile first
                            searchResult = Directory.GetFiles(Folder, workFile.FileName);
                            if (searchResult.Length == 1)
                            {
                                Fire_WriteLog(this, "File: " + workFile.FileName + " found at location: " + searchResult[0], false);

                                workFile.GetHeader(searchResult[0]);
                                workFile.StatusId = 2;

                                if (workFile.DataSize > 0)
                                    ProjectSize = ProjectSize + workFile.DataSize;

                                workFile.StatusOrig = -1;

                                foundFiles++;
                                continue;
                            }

                            //Check Recursively in root dir of mixfile
                            searchResult = Directory.GetFiles(Folder, workFile.FileName, SearchOption.AllDirectories);
                            if (searchResult.Length >= 1)
                            {
                                Fire_WriteLog(this, "File: " + workFile.FileName + " found in another Videofile dir at location: " + searchResult[0], false);

                                workFile.GetHeader(searchResult[0]);
                                workFile.StatusId = 2;
                                workFile.StatusOrig = -1;

                                if (workFile.DataSize > 0)
                                    ProjectSize = ProjectSize + workFile.DataSize;

                                foundFiles++;
                            }

                        }
                        catch (Exception ex)
                        {
                            Fire_WriteLog(this, "Something went wrong while trying to find videofile on location: " + workFile.FileName, true);
                            Fire_WriteLog(this, ex.Message, true);
                        }
                    } // if statusId == -1
                } // foreach workFile
            } // if VideoFilesInError > 0

            Fire_WriteLog(this, "Found missing video files: " + foundFiles + " Done...", false);
        }

        /// <summary>
        /// Flags are cleared first so they reflect the current list only. Depths of 8 or less set
        /// Bit8 and 32 or more set Bit32; depths between the listed values, such as 12 or 20, set
        /// no flag.
        /// </summary>
        public void DetermineAudioBitRates()
        {
            this.Bit8 = false;
            this.Bit16 = false;
            this.Bit24 = false;
            this.Bit32 = false;

            foreach (AudioFile file in AudioFileList)
            {
                if (file.BitRate <= 8)
                    this.Bit8 = true;
                else if (file.BitRate == 16)
                    this.Bit16 = true;
                else if (file.BitRate == 24)
                    this.Bit24 = true;
                else if (file.BitRate >= 32)
                    this.Bit32 = true;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Drops list references only. AudioFileList comes back as a new empty list and
        /// VideoFileList is rebuilt from the video clips on the next read, but TrackList stays
        /// null, so later reads of ClipList, VolumePointsCount or the track finders throw.
        /// </summary>
        public void Dispose()
        {
            TrackList = null;
            ClipList = null;
            AudioFileList = null;
            VideoFileList = null;
        }

        #endregion
    }
}
