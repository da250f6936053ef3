/*
 * Reads and writes a text EDL for the Project model. Load walks the file line by line, filling
 * header fields, a source-file table, tracks with clips, volume and pan points and markers; it
 * then rejects a file with no usable sources and drops lone automation points at sample 0.
 * DecodeEditLine turns each event line into a Clip: MakeStringQuoteConform tokenizes the line and
 * the clip's source id is looked up in SrcList, so tracks are read only after the Source-Files
 * line. Save writes a fixed header, then the source, edit, volume-and-pan, video-automation,
 * automation-point and marker sections in that order, numbering audio sources and tracks after the
 * video ones. MapFadeToInternalId, MapIdToFadeDescription and ConvertFade translate between fade
 * names with alpha values and internal fade ids, while FadeType, SrcList and EventList are state
 * that Load and DecodeEditLine share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Globalization;
using BraviBex.Model;
using System.Resources;

namespace BraviBex.Formats
{
    /// <summary>
    /// Project subclass for one EDL text format; the base Project holds the tracks, clips, file
    /// lists and markers that Load fills and Save writes.
    /// </summary>
    public class SAMplitude : Project
    {
        /// <summary>
        /// Fixed en-US culture, so volume values are parsed, and gain, volume and pan numbers are
        /// written, with '.' as the decimal separator whatever culture the machine runs under.
        /// </summary>
        private CultureInfo Usc = System.Globalization.CultureInfo.GetCultureInfo("en-US");

        /// <summary>
        /// Texts of the messages Load shows.
        /// </summary>
        private ResourceManager rm = BraviBex.Properties.Resources.ResourceManager;

        /// <summary>
        /// Raw event lines in file order. Load adds each line before decoding it, so DecodeEditLine
        /// sees a Count that already includes the line and the first event gets NrOrig 1. The list
        /// is null until the first event line is read.
        /// </summary>
        private List<string> EventList;
        /// <summary>
        /// Source table from the Source-Files section, searched by id in DecodeEditLine. It is null
        /// until the first valid entry, and Load fails when it is still null or empty at the end.
        /// </summary>
        private List<SourceFileEntry> SrcList;
        /// <summary>
        /// Both constructors and every version branch in Load set it to 6, so DecodeEditLine always
        /// takes both its clip-name branch (&gt;= 3) and its fade branch (&gt; 0).
        /// </summary>
        private int FadeType; // 0=NO Fades, 1=OnlyFadeIn, 2=OnlyFadeOut, 3=BoThFadeInAndFadeOut

        //// =======================================================================================
        //// K O N S T R U K T O R 
        //// =======================================================================================
        /// <summary>
        /// Konstruktor derived class
        /// </summary>
        public SAMplitude()
        {

            // The lists stay null until Load creates them on first use.
            this.EventList = null;
            this.SrcList = null;
            this.FadeType = 6;

        }

        /// <summary>
        /// A new, empty project of this format, as the conversion creates its target.
        /// </summary>
        public SAMplitude(string aTitle, string aFolder, double aSampleRate, int aFrameRateId, int aBitRate, bool aBit16, bool aBit24, bool aBit32)
            : base(FormatInfo.FormatIDSamplitude, aTitle, aFolder, aSampleRate, aFrameRateId)
        {
            // Bit-depth settings go to the base project; the list fields and FadeType start as in
            // the parameterless constructor.
            this.BitRate = aBitRate;
            this.Bit16 = aBit16;
            this.Bit24 = aBit24;
            this.Bit32 = aBit32;
            this.EventList = null;
            this.SrcList = null;
            this.FadeType = 6;
        }
 
   #region "FORMAT-SPECIFICATIONS"

        /// <summary>
        /// Returns a list of all format-supported audio formats
        /// </summary>
        public override List<int> SupportedAudioFormats
        {
            get
            {
                // A new list is built on every get, so a caller that changes it does not alter
                // what later callers see.
                List<int> ll = new List<int>();
                ll.Add((int)FileTypes.AIFF);
                ll.Add((int)FileTypes.WAVE);
                ll.Add((int)FileTypes.BWFWAVE);
                return ll;
            }
        }


        /// <summary>
        /// Returns a list of all format-supported sample rates
        /// </summary>
        public override List<int> SupportedSampleRates
        {
            get
            {
                // Eight rates, 8000 to 96000 Hz, in ascending order, built fresh on each get.
                List<int> ll = new List<int>();
                ll.Add(8000);
                ll.Add(11025);
                ll.Add(22050);
                ll.Add(32000);
                ll.Add(44100);
                ll.Add(48000);
                ll.Add(88200);
                ll.Add(96000);
                return ll;
            }
        }


        /// <summary>
        /// Returns a list of all format-supported frame rates
        /// </summary>
        public override List<FrameRateClass> SupportedFrameRates
        {
            get
            {
                List<FrameRateClass> ll = new List<FrameRateClass>();
                // Each entry pairs a display label with an id; the ids run 0 to 9 in list order.
                ll.Add(new FrameRateClass("23.976 fps", 0));
                ll.Add(new FrameRateClass("24 fps", 1));
                ll.Add(new FrameRateClass("24.976 fps", 2));   // 25 fps non drop
                ll.Add(new FrameRateClass("25 fps", 3));
                ll.Add(new FrameRateClass("29.97 drop", 4));
                ll.Add(new FrameRateClass("29.97 non drop", 5));
                ll.Add(new FrameRateClass("30 drop", 6));
                ll.Add(new FrameRateClass("30 non drop", 7));
                ll.Add(new FrameRateClass("59.94 drop", 8));
                ll.Add(new FrameRateClass("60 non drop", 9));
                return ll;
            }
        }


        /// <summary>
        /// Returns a list of all format-supported bit rates
        /// </summary>
        public override List<int> SupportedBitRates
        {
            get
            {
                // Only 16 and 24 are listed, in line with Allow32BitFiles being false in
                // SetFormatSpecifications.
                List<int> ll = new List<int>();
                ll.Add(16);  // 16Bit Integer, 32Bit i/p vol in Samplitude
                ll.Add(24);  // 24Bit Integer, 64Bit i/p vol in Samplitude
                return ll;
            }
        } 

   #endregion

        //// =======================================================================================
        //// L O A D
        //// =======================================================================================
        /// <summary>
        /// loads edl
        /// </summary>
        /// <param name="aFileName"></param>
        /// <returns></returns>
        public override bool Load(string aFileName, string aSequence)  
        {
            // EdlLine is shared by the header loop and by the per-track event loop further down.
            string EdlLine;
            StreamReader _SR = null;
            
            // check for classic
            if (_SR == null)
            {
                // The reader is opened before the try, so if the file cannot be opened the
                // exception reaches the caller and the finally block never runs.
                _SR = new StreamReader(aFileName);
            }

            // The finally block closes the reader on every exit, including the early false returns
            // and any parse exception thrown inside.
            try
            {
                this.FileName = aFileName;
           
                // Header lines are matched by prefix after trimming. Only lines seen before the
                // Source-Files line reach these branches, because that branch goes on to read the
                // rest of the file in its own loop.
                while ((EdlLine = _SR.ReadLine()) != null)
                {
                    EdlLine = EdlLine.Trim();
                    if (EdlLine.StartsWith(FormatInfo.SamplitudeEdlIdentifier))
                    {
                        // The whole identifier line is kept as Version; the tag inside it picks
                        // Format and FormatID.
                        this.Version = EdlLine;
                    
                        // Save writes the [M.3] tag, so a file saved by this class takes this
                        // first branch when read back.
                        if (EdlLine.Contains("[M.3]"))
                        {
                          this.Format = "Samplitude4";
                          this.FormatID = "CD-Version-4.00";
                          this.FadeType = 6;
                        }
                        else if (EdlLine.Contains("[M.5.3]"))
                        {
                          this.Format = "Samplitude5";
                          this.FormatID = "Sam-EDL-Version-5.0";
                          this.FadeType = 6;
                        }
                        else if (EdlLine.Contains("[M.11]"))
                        {
                            this.Format = "Samplitude11";
                            this.FormatID = "Sam-EDL-Version-11.0";
                            this.FadeType = 6;
                        }
                        else
                        {
                           // For an unrecognized tag, the last three characters of the identifier
                           // line are appended to the format name.
                           this.Format = "Unknown:   " + EdlLine.Substring(EdlLine.Length - 3);
                           this.FormatID = "Unknown Version?";
                           this.FadeType = 6;
                        }
                    }
                    else if (EdlLine.StartsWith(FormatInfo.SamEdlLineVer))
                    { 
                        // check for our specific version
                        if (!EdlLine.Contains("V5.0"))
                        {
                            // Returning here still closes the reader through finally; fields
                            // already set from earlier lines keep their values.
                            return false;
                        }
                    }
                    else if (EdlLine.StartsWith(FormatInfo.SamEdlLineSourceFile))
                    {
                        //"Source-File      :"
                    }
                    else if (EdlLine.StartsWith(FormatInfo.SamEdlLineTitle))
                    {
                        // Title of EDL
                        string TH = EdlLine.Remove(0, 6);  // remove "Title:"
                        TH = TH.Replace("\"", "");      // remove quotes 
                        // Example: Title:"My Song" becomes My Song once the quotes are removed and
                        // MySong once the spaces are removed, so a title with spaces does not read
                        // back unchanged.
                        TH = TH.Replace(" ", "");

                        this.Title = TH;
                    }
                    else if (EdlLine.StartsWith(FormatInfo.SamEdlLineSyncRate))
                    {
                        // The removed prefix is 16 characters, matching the label Save writes
                        // before its tab; int.Parse accepts the leading tab as white space, so
                        // Sync-Rate      :<tab>44100 gives 44100.
                        string SR = EdlLine.Remove(0, 16);  // remove "Sync-Rate      :"
                        this.SampleRate = int.Parse(SR);
                    }
                    else if (EdlLine.StartsWith(FormatInfo.SamEdlLineOutputChannels))
                    {
                        // With 2/2 the text after the slash gives 2. Without a '/', IndexOf
                        // returns -1, the whole line goes to int.Parse, and it throws.
                        string OC = EdlLine.Substring(EdlLine.IndexOf('/') + 1);  // gets b from a/b
                        this.OutputChannels = int.Parse(OC);
                    }
                    else if (EdlLine.StartsWith(FormatInfo.SamEdlLineSourceFiles))
                    {
                        string LN;
                        int SId = 0;
                        // The 18-character prefix matches Save's Source-Files label; for
                        // Source-Files     : 3/3 the text before the slash is " 3" and n is 3.
                        string Fc = EdlLine.Remove(0, 18).Split('/')[0]; // contains 1 or more files
                        int n = int.Parse(Fc);

                        // Exactly n lines are consumed as source entries whether or not each one
                        // passes the checks below, so a failing entry line is dropped rather than
                        // handed to the track loop; at end of file the remaining reads return null
                        // and fewer entries are kept.
                        for (int i = 0; i < n; i++)
                        {
                            LN = _SR.ReadLine();
                            if (LN != null)
                            {
                                // A valid entry splits on quotes into exactly three parts: the
                                // tab-separated prefix, the path, and the type tag after the
                                // closing quote. A line without quotes, or with a quote inside the
                                // path, is skipped.
                                string[] xx = LN.Split('"');
                                if (xx != null && xx.Length == 3)
                                {
                                    // The second tab field before the path must parse as the id.
                                    // Entries where it does not are dropped.
                                    if (int.TryParse(xx[0].Split('\t')[1], out SId))
                                    {
                                        // The list is created only on the first accepted entry,
                                        // which lets the end of Load detect a file with no usable
                                        // sources.
                                        if (this.SrcList == null) this.SrcList = new List<SourceFileEntry>();
                                        SourceFileEntry s = new SourceFileEntry();
                                        s.Id = SId;
                                        // The type comes from searching the text after the path:
                                        // WAVE gives WAV, MP3 gives MP3, and anything else, such
                                        // as the [VIDEO] tag Save writes, gives VIDEO.
                                        // DecodeEditLine builds file objects only for WAV and
                                        // VIDEO.
                                        if (xx[2].Contains("WAVE"))
                                        {
                                            // Every occurrence of ..\ is removed from the path, so
                                            // ..\audio\a.wav is stored as audio\a.wav.
                                            s.FilePath = xx[1].Replace("..\\", "");
                                            s.FileType = "WAV";
                                        }
                                        else if (xx[2].Contains("MP3"))
                                        {
                                            s.FilePath = xx[1].Replace("..\\", "");
                                            s.FileType = "MP3";
                                        }
                                        else
                                        {
                                            s.FilePath = xx[1].Replace("..\\", "");
                                            s.FileType = "VIDEO";
                                        }

                                        this.SrcList.Add(s);
                                    }
                                }
                            }
                        }


                        // This loop reads everything after the source entries up to end of file,
                        // dispatching on track headers, volume-point and pan-point headers and the
                        // marker header; once it ends, the outer loop's next read also returns
                        // null.
                        while ((LN = _SR.ReadLine()) != null)
                        {
                            LN = LN.Trim();

                            if (LN.StartsWith(FormatInfo.SamEdlLineTrack))
                            {
                                // New Track
                                Track t = GetTrackParams(LN);
                                // The track is added to TrackList before its events are read, so
                                // every clip DecodeEditLine builds belongs to a track already in
                                // the project.
                                this.TrackList.Add(t);  // new track started

                                // Events follow the track header. Dash rows are skipped, and the
                                // list ends at the first line that is empty or does not start with
                                // a digit.
                                while ((EdlLine = _SR.ReadLine()) != null)
                                {
                                    EdlLine = EdlLine.Trim();
                                    if (!EdlLine.StartsWith((FormatInfo.SamEdlLineDashRow))) // ignore row with only '----'
                                {
                                    int xx = 0;
                                    // Only the first character is tested, so a line starting 12
                                    // counts as an event because '1' is a digit; DecodeEditLine
                                    // parses the full source id later.
                                    if (EdlLine != string.Empty && int.TryParse(EdlLine[0].ToString(), out xx))
                                        {   // must contain a valid sourceID
                                            if (this.EventList == null) this.EventList = new List<string>();
                                            // The line is added before decoding, so
                                            // EventList.Count already counts it when
                                            // DecodeEditLine sets NrOrig.
                                            this.EventList.Add(EdlLine);
                                            DecodeEditLine(EdlLine, t);
                                        }
                                        else
                                        {
                                            LN = EdlLine;
                                            break;
                                        }
                                    }
                                } // end while

                            }
                            else if (LN.StartsWith(FormatInfo.SamplitudeTrackIdentifierVolumePoints))
                            {
                                // Volume points for the given track .....
                                int x = LN.IndexOf("Track") + 6;
                                // The number runs from six characters past the start of "Track" up
                                // to the first ']'; for a header containing "Track 12]" this gives
                                // "12", and int.Parse throws if the text is not a number.
                                string tNr = LN.Substring(x, LN.IndexOf("]") - x);
                                // Points can be attached only to a track read earlier in the file.
                                Track t = FindTrackByNr(int.Parse(tNr));
                                // An unknown track number skips only this header line.
                                if (t == null) continue; // track containing the volume point

                                // The empty-line test runs before Trim, so only a truly empty line
                                // or end of file ends the point list.
                                while ((LN = _SR.ReadLine()) != null && LN != string.Empty)
                                {
                                    LN = LN.Trim();
                                    if (! LN.StartsWith(FormatInfo.SamEdlLineDashRow))
                                    {
                                        // Fields are tab-separated with empty entries dropped: the
                                        // first is the position in samples, the second the volume
                                        // value.
                                        string[] Wl = LN.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
                                        if (Wl[0] != string.Empty)
                                        {
                                            VolumePoint vp = new VolumePoint();
                                            double dd;

                                            // position of volume point in samples
                                            if (Double.TryParse(Wl[0], out dd))
                                            {
                                                // The position is parsed with the machine's culture;
                                                // if that fails, both positions keep their defaults.
                                                // Example: 66150 samples at 44100 Hz give 1500 ms.
                                                vp.MixPositionInSamples = dd;
                                                vp.MixPositionInMsec = dd / this.SampleRate * 1000.0;
                                            }

                                             // get volume value
                                            if (Double.TryParse(Wl[1], NumberStyles.Float, Usc, out dd))
                                            {
                                                // Reached when the en-US parse succeeds. MaxVolGain
                                                // on the base project keeps the largest converted
                                                // volume seen across all tracks.
                                                vp.Value = AudioCalculations.GetGainFc(dd);
                                                if (vp.Value > base.MaxVolGain) base.MaxVolGain = vp.Value;
                                            }
                                            else
                                            {
                                                // Retry path. A comma value such as -3,5 fails the
                                                // en-US parse because NumberStyles.Float allows no
                                                // group separators; the invariant culture's
                                                // separator is '.', so the commas are replaced and
                                                // -3.5 is parsed. If this also fails, the point is
                                                // still added with its default Value.
                                                string WS;

                                                // not invariant format
                                                if (CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator == ".")
                                                    WS = Wl[1].Replace(",", ".");
                                                else
                                                    WS = Wl[1];

                                                if (Double.TryParse(WS, NumberStyles.Float, Usc, out dd))
                                                {
                                                    vp.Value = AudioCalculations.GetGainFc(dd);
                                                    if (vp.Value > base.MaxVolGain) base.MaxVolGain = vp.Value;
                                                }
                                            }

                                             // atach point to track
                                            t.VolumePointList.Add(vp);

                                        }
                                    }
                                }
                            }
                            else if (LN.StartsWith(FormatInfo.SamplitudeTrackIdentifierPanPoints))
                            {
                                // Pan points for the given track .....
                                int x = LN.IndexOf("Track") + 6;
                                // The track number is taken out the same way as for volume points.
                                string tNr = LN.Substring(x, LN.IndexOf("]") - x);
                                Track t = FindTrackByNr(int.Parse(tNr));
                                if (t == null) continue; // track containing the pan point

                                // Same end rule as the volume list: only an empty line or end of
                                // file stops it.
                                while ((LN = _SR.ReadLine()) != null && LN != string.Empty)
                                {
                                    LN = LN.Trim();
                                    if (!LN.StartsWith(FormatInfo.SamEdlLineDashRow))
                                    {
                                        string[] Wl = LN.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
                                        if (Wl[0] != string.Empty)
                                        {
                                            PanPoint pp = new PanPoint();
                                            // Every pan point read here gets MixType 2.
                                            pp.MixType = 2;     // absolute

                                            // position of pan point in samples
                                            long l;
                                            // The position must be a whole number of samples; a
                                            // decimal position leaves both positions at their
                                            // defaults. The millisecond value uses the SampleRate
                                            // read from the header.
                                            if (long.TryParse(Wl[0], out l))
                                            {
                                                pp.MixPositionInSamples = l;
                                                pp.MixPositionInMsec = l / this.SampleRate * 1000.0;
                                            }

                                            // get pan value
                                            if (long.TryParse(Wl[1], out l))
                                            {
                                                // not invariant format
                                                string WS;
                                                if (CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator == ".")
                                                    WS = Wl[1].Replace(",", ".");
                                                else
                                                    WS = Wl[1];

                                                // long.Parse gets the same digits that TryParse
                                                // accepted, since a string that parses as a whole
                                                // number has no comma in it. A decimal pan value
                                                // fails TryParse and leaves Value at its default.
                                                pp.Value = long.Parse(WS);
                                            }

                                            // atach point to track
                                            t.PanPointList.Add(pp);
                                        }
                                    }
                                }
                            }
                            else if (LN.StartsWith(FormatInfo.SamplitudeIdentifierMarker))
                            {
                                // start of marker section
                                while ((LN = _SR.ReadLine()) != null && LN != string.Empty)
                                {
                                    // Marker lines are taken up to the first empty line or end of
                                    // file; dash rows are skipped, and every other line becomes a
                                    // marker.
                                    if (!LN.StartsWith(FormatInfo.SamEdlLineDashRow))
                                    {
                                        Marker m = new Marker();
                                        // An empty char array makes TrimStart remove leading white
                                        // space.
                                        LN = LN.TrimStart(new char[] { });
                                        // Save writes four tab fields: the time, type, copy-permit
                                        // and preemphasis numbers separated by spaces, the quoted
                                        // ISRC, an empty quoted field, and the name.
                                        string[] Wl = LN.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);

                                        // With a single field, the name comes from MarkerCount
                                        // before this marker is added, so with three markers
                                        // already present the name is Marker 3.
                                        if (Wl.Length < 2)
                                        {
                                            m.Name = "Marker " + MarkerCount;
                                            m.ISRC = string.Empty;
                                        }
                                        else
                                        {
                                            LN = Wl[0];
                                            m.Name = Wl[1];
                                            m.ISRC = string.Empty;
                                        }

                                        // The four-field layout overrides the two-field values:
                                        // the name comes from the last field, and the ISRC from
                                        // the second field with spaces and quotes stripped.
                                        if (Wl.Length == 4)
                                        {
                                            LN = Wl[0];
                                            m.Name = Wl[3];
                                            m.ISRC = Wl[1].Trim().Trim('"');
                                        }
                                        else
                                        {
                                            m.ISRC = string.Empty;
                                        }

                                        m.Description = string.Empty;

                                        // The first field splits on spaces into time, type and
                                        // optional copy-permit and preemphasis tokens. With fewer
                                        // than two tokens, time and type keep their defaults and
                                        // the marker is still added.
                                        string[] TP = LN.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);   // remove " "
                                        if (!(TP.Length < 2))
                                        {
                                            // The time is parsed with the machine's culture and
                                            // copied to TimeWrite, so an unchanged marker writes
                                            // back the same time.
                                            m.TimeRead = double.Parse(TP[0]);
                                            m.TimeWrite = m.TimeRead;
                                            m.TypeRead = byte.Parse(TP[1]);

                                            // set marker attributes
                                            switch (m.TypeRead)
                                            {
                                                // Types 1 to 4 are flagged as PQ data; every other
                                                // type, including 0, is a regular marker.
                                                case 1:     // ISRC
                                                case 2:     // Auto CD
                                                case 3:     // Mark CD
                                                case 4:     // X-File
                                                    m.PQData = true;
                                                    m.MarkerData = false;
                                                    break;
                                                default:
                                                    m.PQData = false;
                                                    m.MarkerData = true;    // regular marker
                                                    break;
                                            }
                                        }

                                        if (TP.Length == 3)
                                        {
                                            // CopyPermit is read only when there are exactly three
                                            // tokens: -89 gives 0 and anything else gives 1. With
                                            // four tokens, the layout Save writes, it is set to 1.
                                            if (TP[2] == "-89") m.CopyPermit = 0; else m.CopyPermit = 1;
                                        }
                                        else
                                            m.CopyPermit = 1;

                                        if (TP.Length == 4)
                                        {
                                            // Preemphasis is 1 only when a fourth token equals
                                            // +05; otherwise it is 0.
                                            if (TP[3] == "+05") m.Preemphasis = 1; else m.Preemphasis = 0;
                                        }
                                        else
                                            m.Preemphasis = 0;

                                        // Each marker line is added, even one whose time and type
                                        // could not be read.
                                        this.AddMarker(m);
                                    }
                                }
                            }
                        }
                    }
                }

                // CHECK FOR SIZE
                if (SrcList == null || SrcList.Count == 0)
                {
                    // Reached when no source entry was accepted. The message box is shown from
                    // inside Load, and the reader is still closed by finally.
                    MessageBox.Show(this.rm.GetString("S1008"), this.rm.GetString("S1006"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false; 
                }

                // CleanUp runs only after the whole file has been read, so it sees each track's
                // complete volume and pan lists.
                CleanUp();
                CalculateFirstAndLastEvent();
                return true;
            }
            finally
            {
                _SR.Close();
            }
        }

        /// <summary>
        /// Removes a track's volume or pan automation when it holds a single point at sample 0. A
        /// track with one point at, say, sample 4410, or with two or more points, keeps all of
        /// them.
        /// </summary>
        private void CleanUp()
        {
            foreach (Track t in TrackList)
            {
                if (t.VolumePointCount == 1)
                {
                    VolumePoint vp = t.VolumePointList[0];
                    if (vp.MixPositionInSamples == 0.0)
                    {
                        t.VolumePointList.Remove(vp);
                    }
                }

                if (t.PanPointCount == 1)
                {
                    PanPoint pp = t.PanPointList[0];
                    if (pp.MixPositionInSamples == 0.0)
                    {
                        t.PanPointList.Remove(pp);
                    }
                }
            }
        }

        /// <summary>
        /// Overrided Vsa function (translates fade id and parameter to proper value in FADE ID 
        /// assumes SAM parameters!
        /// </summary>
        /// <param name="aFormat"></param>
        /// <param name="aParameter"></param>
        /// <returns></returns>
        protected override int MapFadeToInternalId(string aFormat, double aParameter)
        {
            // Returns 0 when the name is not one of the listed names or the parameter falls
            // outside every band.
            int L = 0;

            // Names are compared in upper case, so in-linear and IN-LINEAR match alike.
            aFormat = aFormat.ToUpper();

            if (aFormat == "IN-LINEAR" || aFormat == "OUT-LINEAR" ||
                aFormat == "IN-EQUAL POWER" || aFormat == "OUT-EQUAL POWER" || aFormat == "IN-EQUALPOWER")
            {
                // Bands are closed integer ranges. Positive parameters map to fade-in ids 11 to
                // 17, negative ones to fade-out ids 21 to 27, and values within 15 of zero give 0.
                // Example: 50 lies in 36 to 60 and gives 12; a fraction between bands, such as
                // 15.5, gives 0.
                if (aParameter >= -15 && aParameter <= 15) L = 0;
                else if (aParameter >= 16 && aParameter <= 35) L = 11;    // in
                else if (aParameter >= 36 && aParameter <= 60) L = 12;
                else if (aParameter >= 61 && aParameter <= 85) L = 13;
                else if (aParameter >= 86 && aParameter <= 110) L = 14;
                else if (aParameter >= 111 && aParameter <= 130) L = 15;
                else if (aParameter >= 131 && aParameter <= 150) L = 16;
                else if (aParameter >= 151 && aParameter <= 200) L = 17;
                else if (aParameter >= -35 && aParameter <= -16) L = 21;    // out
                else if (aParameter >= -60 && aParameter <= -36) L = 22;
                else if (aParameter >= -85 && aParameter <= -61) L = 23;
                else if (aParameter >= -110 && aParameter <= -86) L = 24;
                else if (aParameter >= -130 && aParameter <= -111) L = 25;
                else if (aParameter >= -150 && aParameter <= -131) L = 26;
                else if (aParameter >= -200 && aParameter <= -151) L = 27;
                else L = 0;
            }
            else if (aFormat == "IN-JAZZ" || aFormat == "OUT-JAZZ")
            {
                // The jazz names use the same bands with ids 31 to 37 and 41 to 47; a value
                // outside them leaves L at its initial 0.
                if (aParameter >= -15 && aParameter <= 15) L = 0;
                else if (aParameter >= 16 && aParameter <= 35) L = 31;    // in
                else if (aParameter >= 36 && aParameter <= 60) L = 32;
                else if (aParameter >= 61 && aParameter <= 85) L = 33;
                else if (aParameter >= 86 && aParameter <= 110) L = 34;
                else if (aParameter >= 111 && aParameter <= 130) L = 35;
                else if (aParameter >= 131 && aParameter <= 150) L = 36;
                else if (aParameter >= 151 && aParameter <= 200) L = 37;
                else if (aParameter >= -35 && aParameter <= -16) L = 41;    // out
                else if (aParameter >= -60 && aParameter <= -36) L = 42;
                else if (aParameter >= -85 && aParameter <= -61) L = 43;
                else if (aParameter >= -110 && aParameter <= -86) L = 44;
                else if (aParameter >= -130 && aParameter <= -111) L = 45;
                else if (aParameter >= -150 && aParameter <= -131) L = 46;
                else if (aParameter >= -200 && aParameter <= -151) L = 47;
            }
            else if (aFormat == "IN Log".ToUpper())
            {
                // IN LOG uses narrower bands, with a dead zone of 8 around zero and the same ids
                // as the linear family; 30 falls in 21 to 40 and gives 12.
                if (aParameter >= -8 && aParameter <= 8) L = 0;
                else if (aParameter >= 9 && aParameter <= 20) L = 11;    // in
                else if (aParameter >= 21 && aParameter <= 40) L = 12;
                else if (aParameter >= 41 && aParameter <= 50) L = 13;
                else if (aParameter >= 51 && aParameter <= 65) L = 14;
                else if (aParameter >= 66 && aParameter <= 81) L = 15;
                else if (aParameter >= 82 && aParameter <= 100) L = 16;
                else if (aParameter >= 101 && aParameter <= 200) L = 17;
                else if (aParameter >= -20 && aParameter <= -9) L = 21;    // out
                else if (aParameter >= -40 && aParameter <= -21) L = 22;
                else if (aParameter >= -50 && aParameter <= -41) L = 23;
                else if (aParameter >= -65 && aParameter <= -51) L = 24;
                else if (aParameter >= -81 && aParameter <= -66) L = 25;
                else if (aParameter >= -100 && aParameter <= -82) L = 26;
                else if (aParameter >= -200 && aParameter <= -101) L = 27;
                else L = 0;
            }
            else if (aFormat == "OUT Log".ToUpper())
            {
                  // OUT LOG mirrors IN LOG: positive parameters give ids 21 to 27 and negative
                  // ones 11 to 17, so 50 gives 23.
                  if (aParameter >= -8 && aParameter <= 8) L = 0;
                else if (aParameter >= 9 && aParameter <= 20) L = 21;
                else if (aParameter >= 21 && aParameter <= 40) L = 22;
                else if (aParameter >= 41 && aParameter <= 50) L = 23;
                else if (aParameter >= 51 && aParameter <= 65) L = 24;
                else if (aParameter >= 66 && aParameter <= 81) L = 25;
                else if (aParameter >= 82 && aParameter <= 100) L = 26;
                else if (aParameter >= 101 && aParameter <= 200) L = 27;
                else if (aParameter >= -20 && aParameter <= -9) L = 11;
                else if (aParameter >= -40 && aParameter <= -21) L = 12;
                else if (aParameter >= -50 && aParameter <= -41) L = 13;
                else if (aParameter >= -65 && aParameter <= -51) L = 14;
                else if (aParameter >= -81 && aParameter <= -66) L = 15;
                else if (aParameter >= -100 && aParameter <= -82) L = 16;
                else if (aParameter >= -200 && aParameter <= -101) L = 17;
                else L = 0;
            }

            return L;
        }


        /// <summary>
        /// Sets fade desc string according to fade id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string MapIdToFadeDescription(int id)
        {
            // Ids 31 to 37 and 41 to 47 give Equal Power; every other id, including 0, -1 and 11
            // to 27, gives Linear.
            string S = "Linear";

            switch (id)
            {
                case 31:
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                case 37:
                case 41:
                case 42:
                case 43:
                case 44:
                case 45:
                case 46:
                case 47:
                    S = "Equal Power";
                    break;
                default:
                    S = "Linear";
                    break;
            }
            return S;
        }


        //// =======================================================================================
        //// F O R M A T - S P E C I F I C A T I O N S
        //// =======================================================================================
        protected override void SetFormatSpecifications()
        {
            // Limits and defaults of this format, set on the base project. Load also assigns
            // OutputChannels from the Output-Channels header line.
            this.MaxClipGainAllowed = 90;
            this.MaxVolumeGainAllowed = 10000;
            this.TrackChannelDefault = 2;
            this.MaxClipNameLength = 128;
            this.MaxFileNameLength = 128;
            this.MaxSourceFileLength = 800;
            this.MaxNrOfMarkers = 999;
            this.SplitLeftFormat = "<S_time> LeftInpoint";
            this.SplitRightFormat = "<S_time> SplitEvent";
            this.Allow32BitFiles = false;
            this.MaxNrOfTracks = 256;
            this.PointRef = 1;
            this.SpanOut = false;
            this.SplitOut = false;
            this.OutputChannels = 2;
        }

 
        //// =======================================================================================
        //// HELP - FUNCTIONS
        //// =======================================================================================
        /// <summary>
        /// Gets Edline Param
        /// </summary>
        /// <param name="a"></param>
        /// <param name="t"></param>
        private void DecodeEditLine(string a, Track t)
        {
            // Load passes only non-empty lines that start with a digit, and an empty string builds
            // nothing.
            if (a != string.Empty)
            {
                // The line becomes '^'-joined tokens with quoted text kept whole, and empty tokens
                // are dropped. Token use: 0 source id, 2 to 5 edit and source in and out samples,
                // 6 gain, 7 mute, 8 lock, 9 to 11 fade-in samples, alpha and name, 12 to 14 the
                // same for the fade-out, 15 clip name. With FadeType 6 a line must yield at least
                // 16 tokens, or indexing throws.
                a = MakeStringQuoteConform(a);
                string[] Wl = a.Split(new string[] { "^" }, StringSplitOptions.RemoveEmptyEntries);

                // TRACK ALLOCATION   
                Clip AC = new Clip();
                // Nr is one more than the number of clips already in the project, so the first
                // clip gets 1.
                AC.Nr = this.ClipCount + 1;     // 0-based
                // EventList already holds this line, so NrOrig counts events from 1 in file order.
                AC.NrOrig = this.EventList.Count;
                AC.PlayRate = 1;
                AC.TrackChannel = -1;
                AC.FileStatusId = -1;
                AC.TimeStamp = 0;
                AC.FileSampleRate = 1.0;

                // find source id 
                int sid = 0;
                // int.Parse throws if the first token is not a whole number.
                sid = int.Parse(Wl[0]);

                // find hit
                SourceFileEntry f = this.SrcList.Find(delegate(SourceFileEntry s) { return s.Id == sid; });

                if (f.Id != 0 && f.FileType == "WAV")
                {
                    // A new AudioFile is created for each clip that refers to a WAV source. Its
                    // header is read from the stored path, its DataSize is added to ProjectSize,
                    // and it is appended to AudioFileList.
                    AudioFile af = new AudioFile();
                    af.FilePath = f.FilePath; // as stated in EDL  (filename only)
                    af.FilePathOriginal = f.FilePath;
                    af.FileIdOld = f.Id;
                    af.FileId = f.Id;
                    af.Nr = f.Id;
                    af.GetHeader(f.FilePath);
                    AC.File = af;
                    // calculate size of project
                    ProjectSize += af.DataSize;
                    // Audiofile to project filelist, one time only           
                    AudioFileList.Add(af);

                }
                else if (f.Id != 0 && f.FileType == "VIDEO")
                {
                    // Video sources get a VideoFile with the same ids; no header is read and
                    // ProjectSize is unchanged.
                    VideoFile vf = new VideoFile();
                    vf.FilePath = f.FilePath; // as stated in EDL  (filename only)
                    vf.FilePathOriginal = f.FilePath;
                    vf.FileIdOld = f.Id;
                    vf.FileId = f.Id;
                    vf.Nr = f.Id;
                    AC.File = vf;
                    VideoFileList.Add(vf);
                }

                // IN AND OUT - make sure 5 params included
                AC.EditInSamples = long.Parse(Wl[2].Trim());
                // Each time value comes from its sample count and SampleRate; for example, 88200
                // samples at 44100 Hz give 2000 ms. Every frame field is set to ?.
                AC.EditInTime = AudioCalculations.GetTimeMsecFromSamples(AC.EditInSamples, SampleRate).ToString();
                AC.EditInMillis = AC.EditInSamples / SampleRate * 1000;
                AC.EditInFrames = "?";

                AC.EditOutSamples = long.Parse(Wl[3].Trim());
                AC.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(AC.EditOutSamples, SampleRate).ToString();
                AC.EditOutMillis = AC.EditOutSamples / SampleRate * 1000;
                AC.EditOutFrames = "?";

                // Duration is edit out minus edit in; an out point before the in point gives a
                // negative duration.
                AC.DurationSamples = AC.EditOutSamples - AC.EditInSamples;
                AC.DurationMillis = AC.DurationSamples / SampleRate * 1000;
                AC.DurationFrames = "?";
                AC.DurationTime = AudioCalculations.GetTimeMsecFromSamples(AC.DurationMillis, 0);


                // Source in and out place the clip inside its file; SourceInOMillis starts equal
                // to SourceInMillis.
                AC.SourceInSamples = long.Parse(Wl[4].Trim());
                AC.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(AC.SourceInSamples, SampleRate).ToString();
                AC.SourceInMillis = AC.SourceInSamples / SampleRate * 1000;
                AC.SourceInFrames = "?";
                AC.SourceInOMillis = AC.SourceInMillis;

                AC.SourceOutSamples = long.Parse(Wl[5].Trim());
                AC.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(AC.SourceOutSamples, SampleRate).ToString();
                AC.SourceOutMillis = AC.SourceOutSamples / SampleRate * 1000;
                AC.SourceOutFrames = "?";

                bool bPLRateSet = false;

                // check for playbackrate other than 1.0
                double dx = AC.SourceOutSamples - AC.SourceInSamples;

                // A play rate is set only when the source span and the edit span differ by more
                // than 2 samples, and it is cut to a whole number: a source span of 88200 over an
                // edit span of 44100 gives 2, while 66150 over 44100 gives 1.
                if (Math.Abs(dx - AC.DurationSamples) > 2)   // allow 2 sample difference
                {
                    AC.PlayRate = (long)(dx / AC.DurationSamples);
                    bPLRateSet = true;
                }
                else
                {
                    AC.PlayRate = 1L;
                }

                // TRACK # - SAME AS FILE
                AC.TrackNr = t.Nr;
                // Track number, old number and left and right channel tracks all take the owning
                // track's number.
                AC.TrackNrOld = t.Nr;
                AC.TrackLeft = t.Nr;
                AC.TrackRight = t.Nr;
                AC.TrackFormat = t.Nr.ToString(); ;

                // SET TO 0
                AC.OverlapInMillis = 0.0;
                AC.OverlapOutMillis = 0.0;

                // Further params demands 8 params!
                if (this.FadeType >= 3) // atleast 8 params to be include
                {
                    // Clip Name (optional, always two lines)
                    if (Wl[15] != string.Empty)
                    {
                        // With FadeType 6 this branch always runs. Empty tokens were dropped by
                        // the split, so token 15 is whatever non-empty text comes next, trimmed.
                        AC.Name = Wl[15].Trim();
                    }
                    else
                    {
                    }
                }
                else
                {
                }

                // Fade-ins + Fade-out exists (min 7 params present)
                if (this.FadeType > 0)
                {
                    // Fade-in: samples from token 9, alpha from token 10 parsed as a whole number,
                    // power fixed at 1.0. A fade of 0 samples gets Id -1 instead of a mapped id.
                    Fade FI = new Fade();
                    FI.Samples = long.Parse(Wl[9]);
                    FI.Millis = FI.Samples / SampleRate * 1000;
                    FI.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(FI.Millis, 0);
                    FI.TimeInFrames = "?";
                    FI.Alpha = long.Parse(Wl[10].Trim());   // check for comma/unlocalized issue
                    FI.Power = 1.0;
                    FI.CutMillis = 0.0;

                    if (FI.Samples > 0)
                    {
                        // Token 11 is the fade name, which MapFadeToInternalId matches in upper
                        // case; IN-LINEAR with alpha 50 gives Id 12.
                        FI.Id = MapFadeToInternalId(Wl[11], FI.Alpha);
                    }
                    else
                    {
                        FI.Id = -1;
                    }
                    AC.FadeIn = FI;

                    // The fade-out is built the same way from tokens 12 to 14 and also gets a mix
                    // gain of 0 dB.
                    Fade FO = new Fade();
                    FO.Samples = long.Parse(Wl[12]);
                    FO.Millis = FO.Samples / SampleRate * 1000;
                    FO.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(FO.Millis, 0);
                    FO.TimeInFrames = "?";
                    FO.Alpha = long.Parse(Wl[13].Trim());   // check for comma/unlocalized issue
                    FO.Power = 1.0;
                    FO.CutMillis = 0.0;
                    FO.MixGaindb = 0.0;

                    if (FO.Samples > 0)
                    {
                        FO.Id = MapFadeToInternalId(Wl[14], FO.Alpha);
                    }
                    else
                    {
                        FO.Id = -1;
                    }

                    AC.FadeOut = FO;

                    // handle comma/noncomma issue
                    string gGain = Wl[6].Trim();

                    if (CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator == ".")
                    {
                        gGain.Replace(",", ".");
                    }

                    // get mix gain in dB + Fc
                    long result;
                    // The gain must parse as a whole number of dB: -6 sets LeveldbL to -6 and its
                    // factor from GetGainFc, while -6.5 fails and falls back to 0 dB with factor
                    // 1.
                    if (Int64.TryParse(gGain, out result))
                    {
                        AC.LeveldbL = result;
                        AC.LevelFcL = AudioCalculations.GetGainFc(gGain);
                    }
                    else
                    {
                        AC.LeveldbL = 0;
                        AC.LevelFcL = 1;
                    }

                    // MaxClipGain keeps the largest clip gain in dB seen so far. Mute and lock are
                    // true only for the exact token yes.
                    if (AC.LeveldbL > this.MaxClipGain) this.MaxClipGain = (int)AC.LeveldbL;
                    if (Wl[7].Trim() == "yes") AC.Mute = true; else AC.Mute = false;
                    if (Wl[8].Trim() == "yes") AC.Locked = true; else AC.Locked = false;

                    // add name to this clip
                    AC.TrackName = t.Name;

                    // ADD CLIP TO TRACK
                    t.AddClip(AC);

                    // add clip to project (clips are NOT sorted)
                    if (!this.ClipList.Contains(AC))
                    {
                        this.AddClip(AC);
                    }
                }
                else
                {
                    // ignore this clip
                }
            }
        }



        /// <summary>
        /// splits an edl line into '^'-separated tokens, keeping quoted text together
        /// </summary>
        /// <returns></returns>
        private string MakeStringQuoteConform(string aLn)
        {
            // TS collects the current token, TD the output, and QuoteCounter is 1 while inside
            // quotes.
            string TS = string.Empty;
            string TD = string.Empty;
            int QuoteCounter = 0;

            for (int a = 0; a < aLn.Length; a++)
            {
                // Outside quotes, white space ends a non-empty token and further white space adds
                // nothing; inside quotes it becomes part of the token.
                if (char.IsWhiteSpace(aLn, a))
                {
                    if (QuoteCounter == 0 && TS != string.Empty)
                    {
                        TD = TD + TS + "^";     // make concat token
                        TS = string.Empty;
                    }
                    else if (QuoteCounter == 1)
                    {
                        TS = TS + aLn[a];     // make concat token
                    }
                }
                else
                {
                    if (aLn[a] == '\"')
                    {
                        // An opening quote only switches state. The closing quote ends the token
                        // even when it is empty, writing a lone '^' that the caller's split then
                        // drops.
                        if (QuoteCounter == 0)
                            QuoteCounter = 1;
                        else
                        {
                            TD = TD + TS + "^";     // make concat token
                            TS = string.Empty;
                            QuoteCounter = 0;
                        }
                    }
                    else
                    {
                        // Any other character, including '^', is appended to the current token, so
                        // a '^' inside text becomes a split point in DecodeEditLine.
                        TS = TS + aLn[a];     // make concat token
                    }
                }

            }



            // A token is written only when white space or a closing quote follows it, so text
            // after the last such character stays in TS and is not returned. Example: 1  3 "a b" x
            // gives 1^3^a b^, without the x.
            return TD;
        }

        /// <summary>
        /// Reads track number, name, solo and mute from a track header line
        /// </summary>
        /// <param name="a"></param>
        private Track GetTrackParams(string a)
        {
            Track t = new Track();

            // The track number is the text between "[Track" and the first ']'. If ']' is at
            // position 6 or earlier, WS stays empty and int.Parse throws a FormatException.
            int x1 = a.IndexOf("]");
            int y1 = a.IndexOf("[");

            int L1 = x1 - (y1 + 1);
            string WS = string.Empty;

            if (x1 > 6)     // too avoid mute error
            {
                // Example: for [Track12] Sql30, y1 is 0 and x1 is 8, so L1 is 7 and the substring
                // from index 6 with length 2 is 12.
                WS = a.Substring(y1 + 6, L1 - 5);

            }
            t.Nr = int.Parse(WS);
            // The same number goes into Nr, NrOrig and NrOld.
            t.NrOrig = t.Nr;
            t.NrOld = t.Nr;

            // The name is the text between the first and the last quote. Without quotes, the
            // name is "Track" plus the number.
            int x0 = a.LastIndexOf("\"");
            int y0 = a.IndexOf("\"");
            // Example: Sql30 "Drums" Solo N gives Drums, and a line without quotes for track 3
            // gives Track3. With only one quote, the length is -1 and Substring throws.
            if (x0 > 0) t.Name = a.Substring(y0 + 1, x0 - y0 - 1); else t.Name = "Track" + ((t.Nr > 9) ? t.Nr : t.Nr);

            // solo
            string WD = a.Substring(a.IndexOf("Solo") + 5, 1);
            // The flag is the character five places after the start of Solo, so Solo Y gives true
            // and any other character gives false.
            if (WD == "Y") t.Solo = true; else t.Solo = false;

            // mute
            string WE = a.Substring(a.IndexOf("Mute") + 5, 1);
            // Mute is read the same way from the text after Mute.
            if (WE == "Y") t.Mute = true; else t.Mute = false;

            return t;
        }


        //// =======================================================================================
        //// SAVE
        //// =======================================================================================
        /// <summary>
        /// SAVES EDL-file in tab separated format
        /// </summary>
        /// <param name="a"></param>
        public override bool Save(string aFolder, string aFileName)
        {
            TextWriter _TW = null;
            string FN;

            // Adds FormatInfo.SamExtension when it is missing and puts a separator between folder and name only
            // when the folder does not already end with one.
            if (aFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                if (!aFileName.EndsWith(FormatInfo.SamExtension))
                {
                    FN = aFolder + aFileName + FormatInfo.SamExtension;
                }
                else
                {
                    FN = aFolder + aFileName;
                }
            }
            else
            {
                if (!aFileName.EndsWith(FormatInfo.SamExtension))
                {
                    // Example: folder out and name song give out, a directory separator, song and
                    // then SamExtension.
                    FN = aFolder + System.IO.Path.DirectorySeparatorChar + aFileName + FormatInfo.SamExtension;
                }
                else
                {
                    FN = aFolder + System.IO.Path.DirectorySeparatorChar + aFileName;
                }
            }

            try
            {
                // The folder is created when missing, and File.Create replaces any existing file
                // with the same name.
                if (!Directory.Exists(aFolder)) Directory.CreateDirectory(aFolder);
                // The FileStream is handed to the StreamWriter, whose Close in finally also closes
                // the stream.
                FileStream Fs = File.Create(FN);
                _TW = new StreamWriter(Fs);

                // VERSION
                // Add extra param required by Samplitude
                // Saving edl files in other format than classical will produce error
                _TW.WriteLine(FormatInfo.SamplitudeEdlIdentifier + " [M.3] /* EDL V0.8, (C) SEK'D, 1992-1999, ErLS v2.12 */");

                // The [M.3] tag on the line above is what Load's first version branch recognizes.
                _TW.WriteLine("Sam-EDL-Version-5.0");

                // Source files section - only files used in this edl
                _TW.WriteLine("Source-File      :\t1\t100\tSCM 2496 V7 RC3");

                // CHECK EDL PARAMS
                _TW.WriteLine("Title:" + "\"" + this.Title + "\"");
                // The title is quoted, and Load strips the quotes and all spaces. The Sync-Rate
                // label is 16 characters before the tab, matching Load's fixed removal, and
                // Output-Channels repeats the count around '/', of which Load reads the part after
                // it.
                _TW.WriteLine("Sync-Rate      :\t" + this.SampleRate);
                _TW.WriteLine("Output-Channels:\t" + this.OutputChannels + "/" + this.OutputChannels);
                _TW.WriteLine();

                // Load reads tracks only after the Source-Files line, so the source section must
                // come first; most sections below start with an empty line, which also ends Load's
                // automation and marker lists.
                WriteSourceSection(_TW);
                WriteEditSection(_TW);
                WriteVolumeAndPanSection(_TW);
                WriteVideoAutomationSection(_TW);
                WriteSeperateFadeSection(_TW);
                WriteMarkerSection(_TW);
            }
            catch (Exception e)
            {
                // Exceptions from any section, rethrown by the helpers, end here: both log calls
                // pass true and Save returns false, and the file may already be partly written.
                Fire_WriteLog(this, "Exception writing: " + FN, true);
                Fire_WriteLog(this, e.ToString(), true);
                return false;
            }
            finally
            {
                if (_TW != null)
                {
                    // Flush and Close run on success and failure alike, writing out whatever the
                    // sections produced.
                    _TW.Flush();
                    _TW.Close();
                }
            }

            return true;
        }


        /// <summary>
        /// Writes the Source-Files count line and one entry line per video and audio file, in the
        /// layout Load parses.
        /// </summary>
        private void WriteSourceSection(TextWriter _TW)
        {
            int TotalUsedFileCount = 0;

            try
            {
                // calculate from file-lists
                if (this.VideoTrackCount > 0 && this.VideoClipCount > 0 && this.VideoFileList.Count > 0)
                    TotalUsedFileCount = this.AudioFileCount + this.VideoFileList.Count;
                else
                    TotalUsedFileCount = this.AudioFileCount;

                // The count includes the video files only when a video track, a video clip and a
                // video file all exist; Load reads the number before '/' as the number of entry
                // lines.
                _TW.WriteLine("Source-Files     : " + TotalUsedFileCount + "/" + TotalUsedFileCount);

                foreach (VideoFile vfi in this.VideoFileList)
                {
                    // The [VIDEO] tag makes Load classify the entry as VIDEO, and the tab layout
                    // puts the id in the second tab field that Load parses.
                    _TW.WriteLine("Source-File      :\t" + vfi.Nr + "\t46\t\"" + vfi.FilePath + "\" [VIDEO]");
                }

                foreach (AudioFile af in this.AudioFileList)
                {
                    // Audio ids are shifted past the video entries: with 2 video files, an audio
                    // file with Nr 1 is written as id 3. WriteVolumeAndPanSection uses the same
                    // offset for each clip's source id.
                    _TW.WriteLine("Source-File      :\t" + (VideoFileList.Count + af.Nr) + "\t46\t\"" + af.FilePath + "\" [WAVE]");
                }
            }
            catch (Exception ex)
            {
                // Rethrown to Save, which logs it and returns false.
                throw ex;
            }
        }

        /// <summary>
        /// EDIT SECTION
        /// </summary>
        /// <param name="_TW"></param>
        private void WriteEditSection(TextWriter _TW)
        {
            // EDIT SECTION
            StringBuilder SB = new StringBuilder();
            string LN = string.Empty;

            try
            {
                // Only video tracks are written here, and only when a video track, a video clip
                // and a video file all exist; audio clips are written by WriteVolumeAndPanSection.
                if (this.VideoTrackCount > 0 && this.VideoClipCount > 0 && this.VideoFileList.Count > 0)
                {
                    foreach (Track t in VideoTrackList)
                    {
                        // SB is cleared for each track and again for each clip, so every clip line
                        // starts empty.
                        SB.Remove(0, SB.Length); // clear
                        _TW.WriteLine();

                        // Video tracks keep their own numbers; audio track headers written later
                        // are shifted by VideoTrackCount so that they follow.
                        _TW.WriteLine(" [Track" + t.Nr + "] Sql30 \"" + t.Name + "\" Solo N Mute N DlRC SlRC");
                        _TW.WriteLine(FormatInfo.SamEdlLineA);
                        _TW.WriteLine(FormatInfo.SamEdlLineBSeperator);

                        foreach (Clip c in t.ClipList)
                        {
                            SB.Remove(0, SB.Length); // clear

                            if (c.File != null)
                                LN = c.File.Nr.ToString();

                            // Each field is right-aligned to a fixed width and followed by " ^": 8
                            // characters for the source id, 5 for the track and 11 for each sample
                            // position.
                            LN = LN.PadLeft(8, ' ');
                            SB.Append(LN + " ^");

                            LN = t.Nr.ToString();
                            LN = LN.PadLeft(5, ' ');
                            SB.Append(LN + " ^");

                            LN = c.EditInSamples.ToString();
                            LN = LN.PadLeft(11, ' ');
                            SB.Append(LN + " ^");

                            LN = c.EditOutSamples.ToString();
                            LN = LN.PadLeft(11, ' ');
                            SB.Append(LN + " ^");

                            LN = c.SourceInSamples.ToString();
                            LN = LN.PadLeft(11, ' ');
                            SB.Append(LN + " ^");

                            LN = c.SourceOutSamples.ToString();
                            LN = LN.PadLeft(11, ' ');
                            SB.Append(LN + " ^");

                            // Two fixed values follow, appended with no separator between them.
                            LN = "0.0";
                            SB.Append(LN);

                            LN = "1.0";
                            SB.Append(LN);

                            // LOCK
                            if (c.Locked)
                                LN = " yes ";       //entry exists
                            else
                                LN = " no  ";       //entry exists

                            SB.Append(LN);

                            // REEL
                            LN = " 0";  //entry exists
                            SB.Append(LN);
                            // The clip name is written last, quoted inside brackets.
                            LN = " [\"" + c.Name + "\"]";
                            SB.Append(LN);

                            _TW.WriteLine(SB);
                        }
                    } // next track

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// VOLUME AND PAN SECTION
        /// </summary>
        /// <param name="_TW"></param>
        private void WriteVolumeAndPanSection(TextWriter _TW)
        {
            // EDIT SECTION
            StringBuilder SB = new StringBuilder();
            string LN = string.Empty;

            try
            {
                foreach (Track t in this.TrackList)
                {
                    SB.Remove(0, SB.Length); // clear

                    _TW.WriteLine();

                    // The flags are built as Solo Y/N followed by Mute Y/N, the words
                    // GetTrackParams searches for when the file is read.
                    if (t.Solo)
                        LN = "Solo Y";
                    else
                        LN = "Solo N";

                    if (t.Mute)
                        LN = LN + " Mute Y";
                    else
                        LN = LN + " Mute N";

                    _TW.WriteLine(FormatInfo.SamEdlLineA);
                    _TW.WriteLine(FormatInfo.SamEdlLineBSeperator);
                    // The header comes after the two fixed lines, with the track number shifted by
                    // VideoTrackCount: with one video track, audio track 1 is written as Track2.
                    _TW.WriteLine(" [Track" + (VideoTrackCount + t.Nr) + "] Sql30 \"" + t.Name + "\"" + "^" + LN);

                    foreach (Clip c in t.ClipList)
                    {
                        SB.Remove(0, SB.Length); // clear

                        if (c.File != null)
                            LN = (VideoFileList.Count + c.File.Nr).ToString();

                        // The source field uses the same video offset as WriteSourceSection, so
                        // each clip points at its own audio entry.
                        LN = LN.PadLeft(8, ' ');
                        SB.Append(LN + " ^");

                        LN = t.Nr.ToString();
                        LN = LN.PadLeft(5, ' ');
                        SB.Append(LN + " ^");

                        LN = c.EditInSamples.ToString();
                        LN = LN.PadLeft(11, ' ');      // confirmed
                        SB.Append(LN + " ^");

                        LN = c.EditOutSamples.ToString();
                        LN = LN.PadLeft(11, ' ');
                        SB.Append(LN + " ^");

                        LN = c.SourceInSamples.ToString();
                        LN = LN.PadLeft(11, ' ');      // ok for this section 
                        SB.Append(LN + " ^");

                        LN = c.SourceOutSamples.ToString();
                        LN = LN.PadLeft(11, ' ');
                        SB.Append(LN + " ^");

                        // Gain in dB is formatted with en-US, so the decimal separator is '.'
                        // whatever the machine culture.
                        LN = string.Format(Usc, "{0}", new object[] { c.LeveldbL });

                        LN = LN.PadLeft(8, ' ');
                        SB.Append(LN);

                        // MUTE
                        if (c.Mute)
                            LN = " yes ";       //entry exists
                        else
                            LN = " no  ";       //entry exists

                        SB.Append(LN);

                        // LOCK
                        if (c.Locked)
                            LN = " yes ";       //entry exists
                        else
                            LN = " no  ";       //entry exists

                        SB.Append(LN);

                        // FADEIN
                        if (c.FadeIn == null)
                        {
                            // A clip without a fade-in gets placeholder fields: 0 samples, alpha
                            // 0.0, and Linear padded to 34 characters.
                            LN = "0";
                            LN = LN.PadLeft(12, ' ');
                            SB.Append(LN + " ^");

                            LN = "0.0";
                            LN = LN.PadLeft(5, ' ');
                            SB.Append(LN + " ^");

                            LN = "Linear";
                            LN = LN.PadRight(34, ' ');
                            SB.Append(LN + " ");
                        }
                        else
                        {
                            // Otherwise the samples, the alpha and the quoted name from
                            // MapIdToFadeDescription are written; a jazz id such as 33 is written
                            // as Equal Power, and ids outside 31 to 37 and 41 to 47 as Linear.
                            LN = c.FadeIn.Samples.ToString();
                            LN = LN.PadLeft(12, ' ');
                            SB.Append(LN + " ^");

                            LN = c.FadeIn.Alpha.ToString();
                            LN = LN.PadLeft(5, ' ');
                            SB.Append(LN + " ^");

                            LN = "\"" + MapIdToFadeDescription(c.FadeIn.Id) + "\"";
                            LN = LN.PadRight(34, ' ');
                            SB.Append(LN + " ");
                        }

                        // FADEOUT
                        if (c.FadeOut == null)
                        {
                            // The fade-out fields follow the same rules as the fade-in.
                            LN = "0";
                            LN = LN.PadLeft(12, ' ');
                            SB.Append(LN + " ^");

                            LN = "0.0";
                            LN = LN.PadLeft(5, ' ');
                            SB.Append(LN + " ^");

                            LN = "Linear";
                            LN = LN.PadRight(34, ' ');
                            SB.Append(LN + " ");
                        }
                        else
                        {
                            LN = c.FadeOut.Samples.ToString();
                            LN = LN.PadLeft(12, ' ');
                            SB.Append(LN + " ^");

                            LN = c.FadeOut.Alpha.ToString();
                            LN = LN.PadLeft(5, ' ');
                            SB.Append(LN + " ^");

                            LN = "\"" + MapIdToFadeDescription(c.FadeOut.Id) + "\"";
                            LN = LN.PadRight(34, ' ');
                            SB.Append(LN + " ");
                        }
                        // The quoted clip name closes the line.
                        LN = " ^\"" + c.Name + "\"]";
                        SB.Append(LN);

                        _TW.WriteLine(SB);
                    }
                } // next track

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// VIDEO TRACK VOLUME AND PAN SECTION
        /// </summary>
        /// <param name="_TW"></param>
        private void WriteVideoAutomationSection(TextWriter _TW)
        {
            try
            {
                // Each video track gets an empty volume section and an empty pan section, each
                // closed by the same fixed line; nothing is written unless video tracks, clips and
                // files all exist.
                if (this.VideoTrackCount > 0 && this.VideoClipCount > 0 && this.VideoFileList.Count > 0)
                {
                    foreach (Track t in VideoTrackList)
                    {
                        _TW.WriteLine();

                        // Video track numbers are not shifted here, matching WriteEditSection.
                        _TW.WriteLine(FormatInfo.SamEdlLineV1 + t.Nr + " Sql55 \"view MIDI u\"");
                        _TW.WriteLine(FormatInfo.SamEdlLineV2);
                        _TW.WriteLine(FormatInfo.SamEdlLineVPSeperator);
                        _TW.WriteLine("-1 [200:50] Sql85 5 5 -1 0 0.0");  // Last line of each Edl-Section

                        _TW.WriteLine();

                        _TW.WriteLine(FormatInfo.SamEdlLineP1 + t.Nr + " Sql55 \"view MIDI u\"");
                        _TW.WriteLine(FormatInfo.SamEdlLineP2);
                        _TW.WriteLine(FormatInfo.SamEdlLineVPSeperator);
                        _TW.WriteLine("-1 [200:50] Sql85 5 5 -1 0 0.0");  // Last line of each Edl-Section
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// VOLUME AND PAN SECTION
        /// </summary>
        /// <param name="_TW"></param>
        private void WriteSeperateFadeSection(TextWriter _TW)
        {
            // EDIT SECTION
            StringBuilder SB = new StringBuilder();
            string LN = string.Empty;

            try
            {
                foreach (Track t in this.TrackList)
                {
                    // Writes each audio track's volume points and then its pan points, only for
                    // tracks that have them, with the track number shifted by VideoTrackCount as
                    // in WriteVolumeAndPanSection.
                    if (t.VolumePointCount > 0)
                    {
                        _TW.WriteLine();

                        _TW.WriteLine(FormatInfo.SamEdlLineV1 + (this.VideoTrackCount + t.Nr) + " Sql85 \"«VolLine»\"");
                        _TW.WriteLine(FormatInfo.SamEdlLineV2);
                        _TW.WriteLine(FormatInfo.SamEdlLineVPSeperator);

                        foreach (VolumePoint v in t.VolumePointList)
                        {
                            SB.Remove(0, SB.Length); // clear

                            // Positions are rounded to whole samples with Math.Round's default
                            // to-even rule, so 2.5 becomes 2 and 3.5 becomes 4.
                            LN = Math.Round(v.MixPositionInSamples, 0).ToString();
                            LN = LN.PadLeft(12, ' ');
                            SB.Append(LN + " ^");

                            // The stored volume factor is converted back to dB with GetGaindB and
                            // formatted with en-US.
                            LN = string.Format(Usc, "{0}", new object[] { AudioCalculations.GetGaindB(v.Value) });
                            LN = LN.PadLeft(8, ' ');
                            SB.Append(LN + " ");

                            _TW.WriteLine(SB);
                        }
                    }

                    // The pan section for a track follows its volume section.
                    if (t.PanPointCount > 0)
                    {
                        _TW.WriteLine();

                        _TW.WriteLine(FormatInfo.SamEdlLineP1 + (this.VideoTrackCount + t.Nr) + " Sql85 \"«PanLine»\"");
                        _TW.WriteLine(FormatInfo.SamEdlLineP2);
                        _TW.WriteLine(FormatInfo.SamEdlLineVPSeperator);

                        foreach (PanPoint p in t.PanPointList)
                        {
                            SB.Remove(0, SB.Length); // clear

                            LN = Math.Round(p.MixPositionInSamples, 0).ToString();
                            LN = LN.PadLeft(12, ' ');
                            SB.Append(LN + " ^");

                            // Pan values are written as stored, formatted with en-US.
                            LN = string.Format(Usc, "{0}", new object[] { p.Value });
                            LN = LN.PadLeft(8, ' ');
                            SB.Append(LN + " ");

                            _TW.WriteLine(SB);
                        }
                    }
                } // next track

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// MARKER SECTION
        /// </summary>
        /// <param name="_TW"></param>
        private void WriteMarkerSection(TextWriter _TW)
        {
            StringBuilder SB = new StringBuilder();
            String LN = string.Empty;

            try
            {
                // Nothing is written without markers; otherwise three fixed header lines come
                // before the marker lines.
                if (MarkerCount > 0)
                {
                    _TW.WriteLine();
                    _TW.WriteLine(FormatInfo.SamEdlLineM1);
                    _TW.WriteLine(FormatInfo.SamEdlLineM2Seperator);
                    _TW.WriteLine(FormatInfo.SamEdlLineMarkerOne);

                    Marker m;

                    for (int i = 0; i < MarkerCount; i++)
                    {
                        SB.Remove(0, SB.Length); // clear
                        m = MarkerList[i];

                        // SKIP INTERNAL END-OF-TRACK-ZERO-MARKER,
                        // since we cannot copy all info
                        // it will not conform to originally stated track-length
                        if (m.PQData && m.TypeWrite == 3 && i < MarkerCount - 1)
                        {
                            // A type-3 PQ marker is skipped when the next marker is type 1 and
                            // lies less than 1176 time units later: with times 10000 and 10500,
                            // 10000 exceeds 9324 and the first marker is dropped. The i <
                            // MarkerCount - 1 test keeps MarkerList[i + 1] in range.
                            if (m.TimeWrite > (MarkerList[i + 1].TimeWrite - 1176.0) && MarkerList[i + 1].TypeWrite == 1)
                            {
                                continue;
                            }
                        }

                        // The time is rounded to a whole number and right-aligned in 12
                        // characters; it becomes the first space-separated token Load reads.
                        LN = Math.Round(m.TimeWrite).ToString();
                        LN = LN.PadLeft(12, ' ');
                        SB.Append(LN + " ");

                        // TYPE, MUST FILTER FOR ISRC ONLY MARKERS
                        if (m.TypeWrite == 1 || m.TypeWrite == 2 || m.TypeWrite == 3 || m.TypeWrite == 4)
                        {
                            // Types 1 to 4 are written as they are, and any other type as 0, which
                            // Load reads back as a regular marker.
                            LN = m.TypeWrite.ToString();
                        }
                        else
                        {
                            LN = "0";
                        }

                        LN = LN.PadLeft(7, ' ');
                        SB.Append(LN + " ");


                        // COPY PERMIT AND PREEMPHASIS FOR ISRC MARKERS ONLY, ELSE DUMMY = -89
                        if (m.TypeWrite == 1)
                        {
                            // Only type 1 can carry -89, written when CopyPermit is not 1; every
                            // other case writes -32.
                            if (m.CopyPermit == 1)
                                LN = "-32";
                            else
                                LN = "-89";
                        }
                        else
                        {
                            LN = "-32";
                        }

                        LN = LN.PadLeft(2, ' ');
                        SB.Append(LN + " ");


                        // PREEMPHASIS, only for isrc
                        if (m.TypeWrite == 1)
                            LN = m.Preemphasis.ToString();
                        else
                            LN = "0";

                        // Preemphasis is the stored value for type 1 and 0 otherwise; the tab
                        // after it ends the first field Load splits out.
                        LN = LN.PadLeft(2, ' ');
                        SB.Append(LN + "\t");


                        // ISRC CODE
                        if (m.TypeWrite == 1)
                            LN = "\"" + m.ISRC + "\"";
                        else
                            LN = "\"\"";

                        // The quoted ISRC, written only for type 1, forms the second tab field;
                        // other types get an empty pair of quotes.
                        LN = LN.PadLeft(14, ' ');
                        SB.Append(LN + "\t");


                        // UNUSED FIELD AND NAME, the four tab fields Load reads
                        SB.Append("\"\"\t" + m.Name);

                        _TW.WriteLine(SB);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Sets aFade alpha and power fields to real world values
        /// using saved Id information
        /// </summary>
        /// <param name="aFade"></param>
        public override void ConvertFade(Fade aFade)
        {
            // Power is set to 0 for every id. Ids 11 to 17 and 31 to 37 give Alpha 25, 50, 75,
            // 100, 120, 140 and 160, and 21 to 27 and 41 to 47 give the same values negated.
            // Example: an IN-LINEAR fade read with alpha 20 maps to 11 and comes back with alpha
            // 25.
            switch (aFade.Id)
            {
                case 11:    // log
                    aFade.Alpha = 25.0;
                    aFade.Power = 0.0;
                    break;
                case 12:    // log
                    aFade.Alpha = 50.0;
                    aFade.Power = 0.0;
                    break;
                case 13:    // log
                    aFade.Alpha = 75.0;
                    aFade.Power = 0.0;
                    break;
                case 14:    //log
                    aFade.Alpha = 100.0;
                    aFade.Power = 0.0;
                    break;
                case 15:    // log
                    aFade.Alpha = 120.0;
                    aFade.Power = 0.0;
                    break;
                case 16:    //log
                    aFade.Alpha = 140.0;
                    aFade.Power = 0.0;
                    break;
                case 17:    // log
                    aFade.Alpha = 160.0;
                    aFade.Power = 0.0;
                    break;
                // Single-digit ids join the bands: 5 acts as 21, 3 as 31, 1 as 32, 7 as 33, 4 as
                // 34 and 2 as 36.
                case 5:     // fadeout fc curve 6dB
                case 21:
                    aFade.Alpha = -25.0;
                    aFade.Power = 0.0;
                    break;
                case 22:    // 6dB fadeout - fc curve
                    aFade.Alpha = -50.0;
                    aFade.Power = 0.0;
                    break;
                case 23:    // 6dB fadeout - fc curve
                    aFade.Alpha = -75.0;
                    aFade.Power = 0.0;
                    break;
                case 24:    // 6dB fadeout - fc curve
                    aFade.Alpha = -100.0;
                    aFade.Power = 0.0;
                    break;
                case 25:    // 6dB fadeout - fc curve
                    aFade.Alpha = -120.0;
                    aFade.Power = 0.0;
                    break;
                case 26:    // 6dB fadeout - fc curve
                    aFade.Alpha = -140.0;
                    aFade.Power = 0.0;
                    break;
                case 27:    // 6dB fadeout - fc curve
                    aFade.Alpha = -160.0;
                    aFade.Power = 0.0;
                    break;
                case 3:     // equalpower or jazz fade
                case 31:
                    aFade.Alpha = 25.0;
                    aFade.Power = 0.0;
                    break;
                case 1:     // equalpower or jazz fade
                case 32:
                    aFade.Alpha = 50.0;
                    aFade.Power = 0.0;
                    break;
                case 7:     // equalpower or jazz fade
                case 33:
                    aFade.Alpha = 75.0;
                    aFade.Power = 0.0;
                    break;
                case 4:     // equalpower or jazz fade
                case 34:
                    aFade.Alpha = 100.0;
                    aFade.Power = 0.0;
                    break;
                case 35:    // equalpower or jazz fade
                    aFade.Alpha = 120.0;
                    aFade.Power = 0.0;
                    break;
                case 2:     // equalpower or jazz fade
                case 36:
                    aFade.Alpha = 140.0;
                    aFade.Power = 0.0;
                    break;
                case 37:     // equalpower or jazz fade
                    aFade.Alpha = 160.0;
                    aFade.Power = 0.0;
                    break;
                case 41:	// equalpower fadeout
                    aFade.Alpha = -25.0;
                    aFade.Power = 0.0;
                    break;
                case 42:
                    aFade.Alpha = -50.0;
                    aFade.Power = 0.0;
                    break;
                case 43:
                    aFade.Alpha = -75.0;
                    aFade.Power = 0.0;
                    break;
                case 44:
                    aFade.Alpha = -100.0;
                    aFade.Power = 0.0;
                    break;
                case 45:
                    aFade.Alpha = -120.0;
                    aFade.Power = 0.0;
                    break;
                case 46:
                    aFade.Alpha = -140.0;
                    aFade.Power = 0.0;
                    break;
                case 47:
                    aFade.Alpha = -160.0;
                    aFade.Power = 0.0;
                    break;
                default:
                    // Any id not listed, including 0 and -1, resets Alpha and Power to 0 and sets
                    // Id to 0.
                    aFade.Alpha = 0.0;
                    aFade.Power = 0.0;
                    aFade.Id = 0;
                    break;
            }
        }


        /// <summary>
        /// Not used in this module
        /// </summary>
        public override bool LoadNewProject(Project aProject)
        {
            // Returns false for any project without reading from it.
            return false;
        }

        public override string DetectTimeSignature(string aFileName)
        {
            // Returns an empty string for any file name without opening it.
            return string.Empty;
        }


        /// <summary>
        /// Being a struct matters: List.Find returns a zeroed entry when nothing matches, with Id 0
        /// and null strings, and DecodeEditLine's Id checks treat that as no file. An entry listed
        /// with id 0 in the file is therefore handled the same as a missing one.
        /// </summary>
        private struct SourceFileEntry
        {
            public int Id;
            public string FilePath;
            public string FileType;
        }

    }
}
