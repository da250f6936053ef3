/*
 * Moves a project between the in-memory model (tracks, clips, fades, automation points, markers
 * and audio files) and a native library, SBPC, called through P/Invoke. Load checks the API
 * version and asks the native side for the project record. Once that succeeds, it reads the counts
 * and lists for audio files, tracks, clips, fades, automation points and markers, and converts
 * each native struct into model objects. Save runs the other way. It sets the project record, then
 * pushes each track with its clips and fades, collects automation points in one list that is sent
 * after all tracks, then sends the markers, and finally asks the native side to write the file.
 * Every list read uses the same pattern: fetch a count, allocate an array of that size, and let
 * the native call fill it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using BraviBex.Model;

namespace BraviBex.Formats
{
    /// <summary>
    /// In order to use this library it needs a dll in the Dependency folder.
    /// It exposes most of the functions of the SteinbergPCS dll.
    /// The dll is not included in the distribution of BraviBex. 
    /// It is required if the need to 
    /// access Nuendo files exist. 
    /// </summary>
    public class SteinbergNative : ExternalLibrary
    {
        /// <summary>
        /// Set once in the constructor and returned by Implemented_API_Version, so the value
        /// reported is the one captured at construction.
        /// </summary>
        private double apiVersion;

        /// <summary>
        /// Every entry point below binds to the native library SBPC by name. The runtime loads the
        /// library on the first call, so a missing library shows up as an exception at that call,
        /// and the catch blocks in Load and Save log it.
        /// </summary>
        [DllImport("SBPC")]
        private extern static double prcGetAPIVersion();

        /// <summary>
        /// The struct is passed by reference. Load seeds its Name with the file path and then reads
        /// the fields the native side fills in, TrackCount among them.
        /// </summary>
        [DllImport("SBPC")]
        private extern static Boolean prcGetProjectInformation(ref ProjectStruct p);
        [DllImport("SBPC")]
        private extern static Boolean prcGetTrackInfo(long aTrackNr, ref TrackStruct aTrack);
        [DllImport("SBPC")]
        private extern static Boolean prcGetClipInfo(long aClipNr, long aTrackNr, ref ClipStruct aClip);
        /// <summary>
        /// The caller allocates the array and the native side fills it in place. Load and Save both
        /// pass two slots, fade-in first and fade-out second.
        /// </summary>
        [DllImport("SBPC")]
        private extern static Boolean prcGetFadesOfClip(long aClipNr, long aTrackNr, [In, Out] FadeStruct[] aFade);
        /// <summary>
        /// The count getters return long and are used only to size the arrays handed to the
        /// matching list getters.
        /// </summary>
        [DllImport("SBPC")]
        private extern static long prcGetNumberOfAutomationPoints();
        [DllImport("SBPC")]
        private extern static Boolean prcGetAutomationPointList([In, Out] AutomationPointStruct[] aPointList);
        [DllImport("SBPC")]
        private extern static long prcGetNumberOfMarkers();
        [DllImport("SBPC")]
        private extern static Boolean prcGetMarkers([In, Out] MarkerStruct[] aMarkerList);
        [DllImport("SBPC")]
        private extern static long prcGetNumberOfAudioFiles();
        [DllImport("SBPC")]
        private extern static Boolean prcGetAudioFiles([In, Out] AudioFileStruct[] aAudioFileList);
        [DllImport("SBPC")]
        private extern static Boolean prcSetProjectInformation(ref ProjectStruct p);
        [DllImport("SBPC")]
        private extern static Boolean prcSetTrackInfo(long aTrackNr, ref TrackStruct aTrack);
        [DllImport("SBPC")]
        private extern static Boolean prcSetClipInfo(long aClipNr, long aTrackNr, ref ClipStruct aClip);
        [DllImport("SBPC")]
        private extern static Boolean prcSetFadesOfClip(long aClipNr, long aTrackNr, [In, Out] FadeStruct[] aFadeList);
        /// <summary>
        /// The setters take the array together with an explicit element count, so the count must
        /// match the filled part of the array.
        /// </summary>
        [DllImport("SBPC")]
        private extern static Boolean prcSetAutomationPointList([In, Out] AutomationPointStruct[] aPointList, long aPointCount);
        [DllImport("SBPC")]
        private extern static Boolean prcSetMarkers([In, Out] MarkerStruct[] aMarkerList, long aMarkerCount);
        [DllImport("SBPC")]
        private extern static Boolean prcSetAudioFiles([In, Out] AudioFileStruct[] aAudioFileList, long aNumberOfFiles);
        /// <summary>
        /// Save passes the caller's aFileName here, not the folder-joined path it builds for
        /// ProjectStruct.Path.
        /// </summary>
        [DllImport("SBPC")]
        private extern static Boolean prcWriteFile(string aFileName);

        /// <summary>
        /// Used when creating a new project. List of files extensions that can be chosen for audio files in the project.
        /// </summary>
        public override List<int> SupportedAudioFormats
        {
            get
            {
                // A new list is built on each read, so a caller can change it without affecting
                // later reads. Entries are FileTypes values cast to int.
                List<int> af = new List<int>();
                af.Add((int)FileTypes.BWFWAVE);
                af.Add((int)FileTypes.SDII);
                af.Add((int)FileTypes.WAVE);
                return af;
            }
        }

        /// <summary>
        /// API version implemented by this module.
        /// </summary>
        public override double Implemented_API_Version
        { 
            get 
            {
                return apiVersion;
            }
        }

        /// <summary>
        /// Constructor. Takes the API version from APIVERSION.
        /// </summary>
        public SteinbergNative()
        {
            // Copies the constant APIVERSION into the field returned by Implemented_API_Version.
            // Load logs both values when the version check fails.
            apiVersion = APIVERSION;
        }

        /// <summary>
        /// Used when creating a new project. List of possible sample rates.
        /// </summary>
        public override List<int> SupportedSampleRates
        {
            get 
            {
                // A new list on each read. Rates are in hertz and cover the 44.1 kHz and 48 kHz
                // families at single, double and quadruple speed.
                List<int> sr = new List<int>();
                sr.Add(44100);
                sr.Add(48000);
                sr.Add(88200);
                sr.Add(96000);
                sr.Add(176400);
                sr.Add(192000);
                return sr;
            }
        }

        /// <summary>
        /// Used when creating a new project. List of possible timecode FPS supported.
        /// </summary>
        public override List<FrameRateClass> SupportedFrameRates
        {
            get 
            {
                // Each entry pairs a display label with an index that runs 0 to 9 in list order.
                List<FrameRateClass> fps = new List<FrameRateClass>();
                fps.Add(new FrameRateClass("23.976", 0));
                fps.Add(new FrameRateClass("24.000", 1));
                fps.Add(new FrameRateClass("25.000", 2));
                fps.Add(new FrameRateClass("29.970 df", 3));
                fps.Add(new FrameRateClass("29.970 non-df", 4));
                fps.Add(new FrameRateClass("30.000 df", 5));
                fps.Add(new FrameRateClass("30.000 non-df", 6));
                fps.Add(new FrameRateClass("47.950", 7));
                fps.Add(new FrameRateClass("48.000", 8));
                fps.Add(new FrameRateClass("59.94 (Video systems only)", 9));
                return fps;
            }
        }

        /// <summary>
        /// Used when creating a new project. List of possible bit depths.
        /// </summary>
        public override List<int> SupportedBitRates
        {
            get 
            {
                // A new list on each read, in the same fresh-copy manner as the other Supported
                // lists.
                List<int> br = new List<int>();
                br.Add(16);
                br.Add(24);
                br.Add(32);
                br.Add(33);
                return br;
            }
        }

        /// <summary>
        /// General load mehtod. 
        /// </summary>
        /// <param name="aFileName">File to load (Path included)</param>
        /// <param name="aSequence">Should be empty, or Keyframe, Overdub1, Overdub2, Overdub3</param>
        /// <returns>True if successfull</returns>
        public override bool Load(string aFileName, string aSequence)
        {
            // Holds the track being filled so that each clip read in the inner loop can be
            // attached to it with AddClip.
            Track t;
            // Stays null when the project reports no audio files or the file list call fails. Clip
            // linking and header reading both test for null, so clips are then left without an
            // audio file.
            List<AudioFile> audiofilelist = null;
            long NoAut = 0;
            long NoMarkers = 0;
            long NoAudioFiles = 0;

            try
            {

                // The version gate runs before any native project call. On a mismatch, three fatal
                // lines are logged and false is returned with the model untouched.
                if (!CheckAPIVersion())
                {
                    Fire_WriteLog(this, "FATAL: API version in Dll : ", true);
                    Fire_WriteLog(this, "FATAL: API version requested by Formatter (May not be changed) : " + APIVERSION, true);
                    Fire_WriteLog(this, "FATAL: API version implemented (Please implement correctly) : " + Implemented_API_Version, true);
                    return false;
                }

                Fire_WriteLog(this, "Read Nuendo File.", false);
                Fire_WriteLog(this, "File: " + aFileName, false);
                // FileName is recorded before the native read, so it keeps the path even when the
                // read fails.
                FileName = aFileName;
                ProjectStruct prj = new ProjectStruct();
                // The path is the only input given to the native project call; the other fields
                // come back filled by it.
                prj.Name = aFileName;
                // Everything below runs only when the native library accepts the project;
                // otherwise a log line is written and the load fails.
                if (prcGetProjectInformation(ref prj))
                {
                    // The project-level model is built before any track or clip is read. The audio
                    // file count then sizes the array for the file list.
                    CreateInternalProject(prj);
                    NoAudioFiles = prcGetNumberOfAudioFiles();
                    
                    //Get files
                    if (NoAudioFiles>0)
                    {
                        // Allocated only for a positive count. If prcGetAudioFiles returns false,
                        // the list stays null and no log line marks it.
                        AudioFileStruct[] afl;
                        afl = new AudioFileStruct[NoAudioFiles];
                        if (prcGetAudioFiles(afl))
                        {
                            //All Files in Project
                            audiofilelist = CreateInternalAudioFiles(afl);
                        }
                    }

                    //All Tracks
                    Fire_WriteLog(this, "Project Tracks: " + prj.TrackCount, false);
                    // Native tracks are numbered from 1, so loop index i asks for track i+1. For
                    // example, a TrackCount of 3 requests tracks 1, 2 and 3.
                    for (int i = 0; i < prj.TrackCount; i++)
                    {
                        TrackStruct tr = new TrackStruct();
                        Fire_WriteLog(this, "Track: " + (i + 1), false);
                        // A track that fails to load is logged and skipped; its clips are never
                        // read, and the loop goes on with the next number.
                        if (prcGetTrackInfo((i + 1), ref tr))
                        {
                            // The track joins TrackList before its clips are read, so a track
                            // whose clips all fail still appears, with no clips.
                            t = CreateInternalTrack(tr);
                            TrackList.Add(t);
                            //Get all clips from that track
                            for (int j = 0; j < tr.ClipCount; j++)
                            {
                                Fire_WriteLog(this, "Clip: " + (j + 1), false);
                                ClipStruct cs = new ClipStruct();
                                // The clip is requested by its 1-based position j+1 and by
                                // tr.Number, the number the native side reported for the track.
                                // The fade call below uses the loop position i+1 instead.
                                if (prcGetClipInfo((j + 1), tr.Number, ref cs))
                                {
                                    Clip c = CreateInternalClip(cs);

                                    //Get Audio File from Project
                                    if (audiofilelist != null)
                                    {
                                        // Matching is exact string equality between the model file
                                        // name and the clip's AudioFileName. When names repeat,
                                        // Find returns the first match.
                                        AudioFile f = audiofilelist.Find(af => af.FileName == cs.AudioFileName);
                                        if (f != null)
                                        {
                                            Fire_WriteLog(this, "Clip has file " + f.FileName, false);
                                            c.File = f;
                                        }
                                        else
                                        {
                                            Fire_WriteLog(this, "Error, Could not find referenced file : " + cs.AudioFileName, false);
                                        }
                                    }

                                    //If there is a Video file
                                    if (cs.VideoFileName!=null && cs.VideoFileName!=string.Empty)
                                    {
                                        // This runs after the audio link, so a clip that names
                                        // both an audio file and a video file ends up with the
                                        // video file on c.File.
                                        VideoFile v = new VideoFile();
                                        v.FileName = cs.VideoFileName;
                                        c.File = v;
                                    }
                                    // Two slots for the native side to fill. Each slot is mapped
                                    // below whatever it holds, and its Type decides which clip
                                    // property it lands in.
                                    FadeStruct[] fs = new FadeStruct[2];
                                    if (prcGetFadesOfClip(j + 1, i + 1, fs))
                                    {
                                        Fire_WriteLog(this, "All fade files OK", false);
                                        for (int k = 0; k < fs.Length; k++)
                                        {
                                            FadeStruct f = fs[k];

                                            // Here we need to map the fade
                                            Fade internalfade = new Fade();
                                            // The curve id is translated through
                                            // MapAPIToInternalFade. Samples is copied as given,
                                            // and Millis is derived only when SampleRate is
                                            // positive, truncated to a whole number by the cast to
                                            // long; otherwise it keeps its default.
                                            internalfade.Id = MapAPIToInternalFade(f.CurveID);

                                            // Get start in samples
                                            internalfade.Samples = f.Start;
                                            // Calculate millisecs
                                            if (SampleRate > 0)
                                                internalfade.Millis = (long)AudioCalculations.GetMillisFromSamples(internalfade.Samples, SampleRate);

                                            // Type selects the slot. A later entry of the same
                                            // type overwrites an earlier one, and a FADE_X entry
                                            // is mapped but not stored on the clip.
                                            if (f.Type == FADE_IN)
                                            {
                                                c.FadeIn = internalfade;

                                            }
                                            else if (f.Type == FADE_OUT)
                                            {
                                                c.FadeOut = internalfade;

                                            }
                                            else if (f.Type == FADE_X)
                                            {
                                                //Fade Both

                                            }
                                        }//Next Fade
                                    }
                                    else
                                    {
                                        // A failed fade read is logged as an error but does not
                                        // drop the clip, which is still added to the track just
                                        // below.
                                        Fire_WriteLog(this, "Clip has no fadefiles, \r\n" + "Nr: " + (j + 1) + "\r\nName: " + cs.Name, true);
                                    }
                                    t.AddClip(c);
                                }
                                else
                                {
                                    // A failed clip read is logged with the clip position and the
                                    // owning track's number and name, and the loop moves on to the
                                    // next clip.
                                    Fire_WriteLog(this, "Failed to Get Clip Info. \r\n" + "Nr: " + (j + 1) + "\r\nTrackNr: " + tr.Number + "\r\nName: " + tr.Name, true);
                                }
                            }
                        }
                        else
                        {
                            Fire_WriteLog(this, "Failed to Get Track Info.\r\nNr: "+(i+1), true);
                        }
                    }//Next Track

                    // The linked files get their headers and join the project's file list.
                    if (audiofilelist != null)
                        foreach (AudioFile af in audiofilelist)
                        {
                            // Headers are read only after every track is built. Any exception
                            // thrown here ends the load through the catch block, and the tracks
                            // already added to TrackList stay there.
                            af.GetHeader(af.FileName);
                            AudioFileList.Add(af);
                        }

                    // Automation uses the same count-then-fill pattern. A count of zero or less
                    // skips the native list call entirely.
                    NoAut = prcGetNumberOfAutomationPoints();
                    Fire_WriteLog(this, "Automations : " + NoAut, false);
                    if (NoAut > 0)
                    {
                        AutomationPointStruct[] ap = new AutomationPointStruct[NoAut];
                        if (prcGetAutomationPointList(ap))
                        {
                            CreateInternalPoints(ap);
                        }
                        else
                        {
                            Fire_WriteLog(this, "Failed to Get Automation points",true);
                        }
                    }
                    
                    //Get Markers
                    NoMarkers = prcGetNumberOfMarkers();
                    // Markers follow the same pattern. A failed marker fetch is only logged, so
                    // the load still returns true.
                    Fire_WriteLog(this, "Markers : " + NoMarkers, false);
                    if (NoMarkers>0)
                    {
                        MarkerStruct[] ms = new MarkerStruct[NoMarkers];
                        if (prcGetMarkers(ms))
                        {
                            CreateInternalMarkers(ms);
                        }
                        else
                        {
                            Fire_WriteLog(this, "Failed to Get Markers files", true);
                        }
                    }
                }
                else
                {
                    // The project read failed, so no tracks, files or markers were touched. It is
                    // logged without the error flag and reported as false.
                    Fire_WriteLog(this, "Failed to Read project", false);
                    return false;
                }
                Fire_WriteLog(this, "Reading file done.", false);
                // True here means the version check passed, the project was read and no exception
                // was thrown. Later native calls that fail are reported through the log alone.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the native calls or the model helpers ends here. Whatever the
                // model already holds is kept, and the load reports false.
                Fire_WriteLog(this, "FAILED : ", true);
                Fire_WriteLog(this, ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// General save method
        /// </summary>
        /// <param name="aFolder">Folder where file should be saved</param>
        /// <param name="aFileName">Name of file to save, with extension, i.e file.pfi</param>
        /// <returns>True if Save is successfull.</returns>
        public override bool Save(string aFolder, string aFileName)
        {
            // Stays empty when Format is neither of the two names checked, and CreateProject then
            // receives an empty path.
            string filename = string.Empty;

            if (Format.Equals("Nuendo"))
            {
                // Adds a separator only when the folder lacks one. For example, "out/" or "out"
                // with "mix" both give "out/mix.npr" on a slash-separated system. The two Format
                // branches build the path the same way.
                if (aFolder.EndsWith("" + Path.DirectorySeparatorChar))
                    filename = aFolder + aFileName + ".npr";
                else
                    filename = aFolder + Path.DirectorySeparatorChar + aFileName + ".npr";
            }
            else if (Format.Equals("Nuendo 4"))
            {
                if (aFolder.EndsWith("" + Path.DirectorySeparatorChar))
                    filename = aFolder + aFileName + ".npr";
                else
                    filename = aFolder + Path.DirectorySeparatorChar + aFileName + ".npr";
            }

            // Collects the points of every track and clip, so that automation goes to the native
            // side in a single call after the track loop.
            List<AutomationPointStruct> pl = new List<AutomationPointStruct>();
            try
            {
                Fire_WriteLog(this, "Write Nuendo File : " + aFileName, false);
                // The project record is built from the model, and TrackCount comes from
                // TrackList.Count, the same list the loop below walks.
                ProjectStruct p = CreateProject(filename);

                //F I R S T
                if (prcSetProjectInformation(ref p))
                {
                    Fire_WriteLog(this, "Tracks : " + p.TrackCount, false);
                    for (int i = 0; i < TrackList.Count; i++)
                    {
                        Track t = TrackList[i];
                        //Fill struct
                        TrackStruct ts = CreateTrack(t);
                        // A track that fails to set is logged, and its clips and track-level
                        // points are skipped.
                        Fire_WriteLog(this, "Track : " + (i + 1), false);
                        // Tracks, clips and fades are written by 1-based position, while
                        // automation below uses the model's own Nr values.
                        if (prcSetTrackInfo((i + 1), ref ts))
                        {
                            //Fill Clips
                            for (int j = 0; j < t.ClipCount; j++)
                            {
                                Clip c = t.ClipList[j];
                                ClipStruct cs = CreateClip(c);
                                Fire_WriteLog(this, "Clip : " + (j + 1), false);
                                // The clip is addressed by position j+1 within ts.Number, which is
                                // the model's t.Nr copied by CreateTrack.
                                if (prcSetClipInfo((j + 1), ts.Number, ref cs))
                                {
                                    // Slot 0 carries the fade-in and slot 1 the fade-out, matching
                                    // the order Load reads. A slot with no fade is left as
                                    // allocated.
                                    FadeStruct[] fl = new FadeStruct[2];
                                    // An Id of -1 or lower means no fade. FadeIn and FadeOut are
                                    // dereferenced directly, so every clip must have both set.
                                    if (c.FadeIn.Id > -1)
                                    {
                                        FadeStruct fsin = new FadeStruct();
                                        fsin.Type = FADE_IN;
                                        fsin.CurveID = MapInternalFadeToAPI(c.FadeIn.Id);
                                        fsin.Start = c.FadeIn.Samples;
                                        fsin.ClipNr = c.Nr;
                                        fl[0] = fsin;
                                    }
                                    if (c.FadeOut.Id > -1)
                                    {
                                        FadeStruct fsout = new FadeStruct();
                                        fsout.Type = FADE_OUT;
                                        fsout.CurveID = MapInternalFadeToAPI(c.FadeOut.Id);
                                        fsout.Start = c.FadeOut.Samples;
                                        fsout.ClipNr = c.Nr;
                                        fl[1] = fsout;
                                    }
                                    // Fades are addressed by the clip position but by the track's
                                    // model number t.Nr, not the loop position.
                                    if (prcSetFadesOfClip((j + 1), t.Nr, fl))
                                    {
                                        Fire_WriteLog(this, "New fades sucessfully written", false);
                                    }
                                    else
                                    {
                                        Fire_WriteLog(this, "Failed to write new fades. \r\n" + "Nr: " + (j + 1) + "\r\nName: " + cs.Name, true);
                                    }

                                    // Clip-level points are collected only when PointRef is
                                    // POINTREF_CLIP or POINTREF_BOTH. SetFormatSpecifications sets
                                    // POINTREF_TRACK, so this branch runs only if PointRef is
                                    // changed afterwards.
                                    if ((PointRef == POINTREF_CLIP || PointRef == POINTREF_BOTH) && (c.VolumePointList.Count > 0 || c.PanPointList.Count > 0))
                                    {
                                        //Automation Points
                                        //Here we add automation module points to the list of points
                                        for (int k = 0; k < c.VolumePointList.Count; k++)
                                        {
                                            VolumePoint vp = c.VolumePointList[k];
                                            AutomationPointStruct vps = new AutomationPointStruct();
                                            vps.ClipNumber = c.Nr;
                                            vps.TrackNumber = t.Nr;
                                            vps.Type = POINT_VOLUME; //Vol
                                            vps.Position = vp.MixPositionInSamples;
                                            // The cast to long drops any fractional part toward
                                            // zero. For example, a value of 0.75 is sent as 0 and
                                            // -1.5 as -1.
                                            vps.Value = (long)vp.Value;
                                            pl.Add(vps);
                                        }
                                        for (int k = 0; k < c.PanPointList.Count; k++)
                                        {
                                            PanPoint vp = c.PanPointList[k];
                                            AutomationPointStruct vps = new AutomationPointStruct();
                                            vps.ClipNumber = c.Nr;
                                            vps.TrackNumber = t.Nr;
                                            vps.Type = POINT_PAN; //Pan
                                            vps.Position = vp.MixPositionInSamples;
                                            vps.Value = (long)vp.Value;
                                            pl.Add(vps);
                                        }
                                    }//Automation
                                }
                                else
                                {
                                    Fire_WriteLog(this, "Failed to Set Clip Info. \r\n" + "Nr: " + (j + 1) + "\r\nTrackNr: " + ts.Number + "\r\nName: " + ts.Name, true);
                                }
                            }//Next Clip

                            // Track-level points are gathered when PointRef is POINTREF_TRACK or
                            // POINTREF_BOTH. ClipNumber is left at its default because these
                            // points belong to no clip.
                            if ((PointRef == POINTREF_TRACK || PointRef == POINTREF_BOTH) && (t.VolumePointList.Count > 0 || t.PanPointList.Count > 0))
                            {
                                //Automation Points
                                //Here we add automation module points to the list of points
                                for (int k = 0; k < t.VolumePointList.Count; k++)
                                {
                                    VolumePoint vp = t.VolumePointList[k];
                                    AutomationPointStruct vps = new AutomationPointStruct();
                                    vps.TrackNumber = t.Nr;
                                    vps.Type = POINT_VOLUME; //Vol
                                    vps.Position = vp.MixPositionInSamples;
                                    vps.Value = (long)vp.Value;
                                    pl.Add(vps);
                                }
                                for (int k = 0; k < t.PanPointList.Count; k++)
                                {
                                    PanPoint vp = t.PanPointList[k];
                                    AutomationPointStruct vps = new AutomationPointStruct();
                                    vps.TrackNumber = t.Nr;
                                    vps.Type = POINT_PAN; //Pan
                                    vps.Position = vp.MixPositionInSamples;
                                    vps.Value = (long)vp.Value;
                                    pl.Add(vps);
                                }
                            }//Automation
                        }
                        else
                        {
                            Fire_WriteLog(this, "Failed to Set Track Info \r\n"+"Nr: "+ (i + 1), true);
                        }
                    }//Next Track

                    //Automation Set
                    if (pl.Count > 0)
                    {
                        //OK, Now do it all
                        AutomationPointStruct[] ap = pl.ToArray();
                        // The whole list goes out in one call, with pl.Count widened to long as
                        // the element count. No call is made when no points were collected.
                        if (prcSetAutomationPointList(ap, pl.Count))
                        {
                            Fire_WriteLog(this, "Automation Points Written", false);
                        }
                        else
                        {
                            Fire_WriteLog(this, "Failed to Write Automation Points", true);
                        }
                    }

                    //Marker Set
                    if (MarkerCount > 0)
                    {
                        // MarkerList is indexed from 0 to MarkerCount-1, so MarkerCount must not
                        // exceed the list's length.
                        MarkerStruct[] ms = new MarkerStruct[MarkerCount];
                        for (int i = 0; i < MarkerCount; i++)
                        {
                            Marker m = MarkerList[i];
                            MarkerStruct mk = CreateMarker(m);
                            ms[i] = mk;
                        }

                        if (prcSetMarkers(ms, MarkerCount))
                        {
                            Fire_WriteLog(this, "Markers Written", false);
                        }
                        else
                        {
                            Fire_WriteLog(this, "Failed to Write Markers", true);
                        }
                    }
                }
                else
                {
                    Fire_WriteLog(this, "Failed to Write Project", true);
                }
                // The file write is attempted even when setting the project record failed. Only
                // this call decides the return value, so Save can return true while track, clip,
                // fade, automation or marker sets were only logged as failures.
                if (prcWriteFile(aFileName))
                {
                    Fire_WriteLog(this, "Nuendo File written", false);
                }
                else
                {
                    Fire_WriteLog(this, "Failed to Write File", true);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // An exception anywhere in the native calls or struct building is logged and
                // turned into false.
                Fire_WriteLog(this, "FAILED : ", true);
                Fire_WriteLog(this, ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Help method
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private MarkerStruct CreateMarker(Marker a)
        {
            // Comment and Description both take the model's Description. Start and end both take
            // TimeWrite cast to long, so each marker is written as a single point in time.
            return new MarkerStruct()
            {
                Comment = a.Description,
                CopyPermit = a.CopyPermit,
                Description = a.Description,
                EndPosition = (long)a.TimeWrite,
                StartPosition = (long)a.TimeWrite,
                ISRC = a.ISRC,
                Locked = a.Locked,
                Name = a.Name,
                PQData = a.PQData,
                Preemphasis = a.Preemphasis,
                Type = a.TypeWrite
            };
        }

        /// <summary>
        /// Help method
        /// </summary>
        /// <param name="a"></param>
        private ClipStruct CreateClip(Clip a)
        {
            // Sample positions are copied unchanged, and the clip's own Nr and TrackNr go into the
            // struct.
            ClipStruct s = new ClipStruct();
            s.Name = a.Name;
            s.Number = a.Nr;
            s.SourceIn = a.SourceInSamples;
            s.SourceOut = a.SourceOutSamples;
            s.EditIn = a.EditInSamples;
            s.EditOut = a.EditOutSamples;

            s.Locked = a.Locked;
            s.Mute = a.Mute;
            s.TrackNumber = a.TrackNr;

            // A clip with no file is written with an empty file name rather than null.
            if (a.File!=null)
                s.AudioFileName = a.File.FilePath;
            else
                s.AudioFileName = string.Empty;

            return s;
        }

        /// <summary>
        /// Help method
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private TrackStruct CreateTrack(Track a)
        {
            // ClipCount is taken from the model track, and it matches the number of clips the Save
            // loop tries to set for that track.
            return new TrackStruct()
            {
                Name = a.Name,
                Number = a.Nr,
                Type = a.TrackType,
                TimeBase = a.TimeBase,
                Mute = a.Mute,
                Solo = a.Solo,
                Gain = a.Gain,
                ClipCount = a.ClipCount
            };
        }

        /// <summary>
        /// Help method
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private ProjectStruct CreateProject(string a)
        {
            // SampleRate and EditInFirstSamples are cast to long, which drops any fraction. The
            // path given becomes Path, and the project name comes from Title.
            ProjectStruct p = new ProjectStruct();
            p.Name = Title;
            p.Path = a;
            p.BitDepth = BitRate;
            p.SampleRate = (long)SampleRate;
            p.Name = Title;
            p.RecordStart = (long)EditInFirstSamples;
            p.TrackCount = TrackList.Count;
            return p;
        }

        /// <summary>
        /// Not used in this module
        /// </summary>
        public override bool LoadNewProject(Project aProject)
        {
            // Always reports failure and leaves the model as it was.
            return false;
        }

        /// <summary>
        /// Not used in this module
        /// </summary>
        protected override int MapFadeToInternalId(string aFormat, double aParameter)
        {
            // Returns -1, the same value Save's Id > -1 test treats as "no fade".
            return -1;
        }

        /// <summary>
        /// Needs to be called even if not implemented.
        /// </summary>
        protected override void SetFormatSpecifications()
        {
            //1. Set Point Ref.
            //For Nuendo use 1
            //0 = Mix
            //1 = Material
            //2 = Blended (0+1)
            PointRef = POINTREF_TRACK;
            // PointRef is set to POINTREF_TRACK, so Save collects only track-level automation by
            // default. The limits below give the caps for track count, name lengths and gain, with
            // the volume cap computed through AudioCalculations from 6.0.
            FormatID = "NUENDO_1_0";

            //2. Limitations formatspecific
            //Nuendo/Cubase alllow 100 tracks
            MaxNrOfTracks = 100;
            //Length of the cliplist name, 128 chars in Nuendo                       
            MaxClipNameLength = 128;
            //Filename in clips, 70 chars in Nuendo
            MaxFileNameLength = 70;
            //Maximum clip gain
            MaxClipGainAllowed = 24.0;
            //Maximum Volume Gain. Nuendo/Cubase alllow 6db over sample (Technically 6.0205999132796239042747778944899)
            MaxVolumeGainAllowed = AudioCalculations.GetGainFc(6.0);
        }

        /// <summary>
        /// Not used in this module
        /// </summary>
        public override void ConvertFade(Fade aFade)
        {
        }

        /// <summary>
        /// Not used in this module
        /// </summary>
        public override string DetectTimeSignature(string aFileName)
        {
            // Always returns an empty string, whatever file is named.
            return string.Empty;
        }

    }//Class
}//NameSpace
