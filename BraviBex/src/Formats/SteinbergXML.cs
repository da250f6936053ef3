/*
 * Loads a project file in a Steinberg-style XML layout into the shared Project model, and lists
 * the audio formats, sample rates, frame rates and bit depths the format supports. Load parses the
 * file with XPath and walks the children of the document element. An interchange element's
 * children go to ReadTrack or ParseSection, and each bin element goes to a parser chosen by its h
 * attribute. The results land in the list fields, which the steps after the walk then read:
 * leftover markers are linked to audio events, and ReadProject and SortEverything run in that
 * order. Bin order matters because audio-clip bins use up markers and clip bins add points only to
 * lanes already read from media bins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using BraviBex.Model;

namespace BraviBex.Formats
{
    public partial class SteinbergXML : Project
    {
        /// <summary>
        /// Load replaces this list and the audio event, clip, automation event and lane lists with
        /// empty ones at its start, so each Load fills them from nothing.
        /// </summary>
        List<AudioTrackInfo> audioTrackInfos;
        /// <summary>
        /// Created by the constructors rather than by Load. Each audio-clip bin takes at most one
        /// matching entry out of this list, and whatever is left after the walk is applied to every
        /// matching event and then cleared.
        /// </summary>
        List<Marker2> markers;
        List<AudioEventInfo> audioEventInfos;
        /// <summary>
        /// Holds clips from both "track" bins and "fade" bins, in file order.
        /// </summary>
        List<AudioClip> audioClips;
        List<AutomationEvent> automationEvents;
        List<AutoTrackInfo> automationLaneInfos;
        /// <summary>
        /// Replaced with a new empty list for each SEQUENCE child of the interchange element, just
        /// before ParseSection reads it.
        /// </summary>
        List<AudioTrackInfo> importedMarkers;
        List<AudioEventInfo> clips;
        /// <summary>
        /// Created only when the first "audioTransition" bin yields an event, so it stays null for
        /// files without one. Load does not reset it.
        /// </summary>
        List<AudioClip> importedTimedEvents;
        /// <summary>
        /// Only the second constructor can set this to true.
        /// </summary>
        bool decodeHtml;

        /// <summary>
        /// Each call builds a new list, so callers can change the result without affecting later
        /// calls.
        /// </summary>
        public override List<int> SupportedAudioFormats
        {
            get
            {
                List<int> audioFormats = new List<int>();

                audioFormats.Add((int)FileTypes.AIFF);
                audioFormats.Add((int)FileTypes.WAVE);
                audioFormats.Add((int)FileTypes.BWFWAVE);
                return audioFormats;
            }
        }

        /// <summary>
        /// Sets up only the marker list and the flag. The per-load lists stay null until Load runs.
        /// </summary>
        public SteinbergXML() : base()
        {
            markers = new List<Marker2>();
            decodeHtml = false;
        }

        /// <summary>
        /// Same as the parameterless constructor, except that htmlEncoded decides the flag.
        /// </summary>
        public SteinbergXML(bool htmlEncoded) : base()
        {
            markers = new List<Marker2>();
            decodeHtml = false;
            decodeHtml = htmlEncoded;
        }

        /// <summary>
        /// A new, empty project of this format, as the conversion creates its target.
        /// </summary>
        public SteinbergXML(string aTitle, string aFolder, double aSampleRate, int aFrameRateId, int aBitRate, bool aBit16, bool aBit24, bool aBit32)
            : base(FormatInfo.FormatIDSteinbergXML, aTitle, aFolder, aSampleRate, aFrameRateId)
        {
            // Stored as given. The three depth flags are independent booleans.
            this.BitRate = aBitRate;
            this.Bit16 = aBit16;
            this.Bit24 = aBit24;
            this.Bit32 = aBit32;
            markers = new List<Marker2>();
            decodeHtml = false;
        }

        /// <summary>
        /// Each call returns a new list of the six rates in ascending order.
        /// </summary>
        public override List<int> SupportedSampleRates
        {
            get
            {
                List<int> sampleRates = new List<int>();

                sampleRates.Add(44100);
                sampleRates.Add(48000);
                sampleRates.Add(88200);
                sampleRates.Add(96000);
                sampleRates.Add(176400);
                sampleRates.Add(192000);

                return sampleRates;
            }
        }

        /// <summary>
        /// Each entry's number is a FrameRateId value that ReadGlobalSettings can assign, so ids 0
        /// to 9 here line up with its switch. The text is the display pattern paired with that id.
        /// </summary>
        public override List<FrameRateClass> SupportedFrameRates
        {
            get
            {
                List<FrameRateClass> frameRates = new List<FrameRateClass>();
                
                frameRates.Add(new FrameRateClass("00:00:00.000", 0));
                frameRates.Add(new FrameRateClass("00:00:00:00", 1));
                frameRates.Add(new FrameRateClass("00 + 04 + 00", 2));
                frameRates.Add(new FrameRateClass("00 + 04 + 00.0", 3));
                frameRates.Add(new FrameRateClass("00 + 04 + 00.00", 4));
                frameRates.Add(new FrameRateClass("00;00;00;00 drop", 5));
                frameRates.Add(new FrameRateClass("00;00;00;00.", 6));
                frameRates.Add(new FrameRateClass("00;00;00;00.0", 7));
                frameRates.Add(new FrameRateClass("00 + 00", 8));
                frameRates.Add(new FrameRateClass("00 + 00.0", 9));

                return frameRates;
            }
        }

        /// <summary>
        /// Each call returns a new list of the supported sample sizes in bits.
        /// </summary>
        public override List<int> SupportedBitRates
        {
            get
            {
                List<int> bitRates = new List<int>();

                bitRates.Add(16);
                bitRates.Add(24);
                bitRates.Add(32);
                bitRates.Add(33);

                return bitRates;
            }
        }
        /// <summary>
        /// Returns true only when the whole walk, ReadProject and SortEverything finish without an
        /// exception. Any exception thrown directly in this method is logged and turns into false,
        /// and aSequence is not read here.
        /// </summary>
        public override bool Load(string aFileName, string aSequence)
        {
            string nodeName = string.Empty;
            string nodeClass = string.Empty;
            string attrName = string.Empty;
            string attrClass = string.Empty;
            string parentId = string.Empty;

            try
            {
                // Set first so that the name is already stored even when reading fails later.
                this.FileName = aFileName;

                // Fresh lists mean a reused object does not mix results from an earlier file into
                // this one.
                audioTrackInfos = new List<AudioTrackInfo>();
                audioEventInfos = new List<AudioEventInfo>();
                audioClips = new List<AudioClip>();
                automationEvents = new List<AutomationEvent>();
                automationLaneInfos = new List<AutoTrackInfo>();

                Fire_WriteLog(this, "Reading: " + aFileName, false);

                // Reading into the XML documents
                XmlTextReader reader = new XmlTextReader(aFileName);
                // With no resolver, the reader does not fetch external resources such as DTDs or
                // entities that the file refers to.
                reader.XmlResolver = null;
                XPathDocument xp = new XPathDocument(reader);
                XPathNavigator xn = xp.CreateNavigator();
                XPathExpression index = xn.Compile("/*");
                XPathNodeIterator nodeIter = xn.Select(index);

                // The first MoveNext puts the iterator on the document element, so nodeChildren
                // walks its children: the settings bins and the interchange element side by side.
                nodeIter.MoveNext();
                XPathNodeIterator nodeChildren = nodeIter.Current.SelectChildren(XPathNodeType.Element);
                while (nodeChildren.MoveNext())
                {
                    // Element names are lower-cased and the "from" attribute value upper-cased
                    // before comparing; the "h" value keeps its case, as the literals below do.
                    nodeName = nodeChildren.Current.Name.ToLower();
                    // The four attributes are read together. A missing attribute comes back as an
                    // empty string, so later comparisons simply fail instead of throwing.
                    if (nodeChildren.Current.HasAttributes)
                    {
                        attrName = nodeChildren.Current.GetAttribute("from", "").ToUpper();
                        attrClass = nodeChildren.Current.GetAttribute("v", "");
                        parentId = nodeChildren.Current.GetAttribute("h", "");
                        nodeClass = nodeChildren.Current.GetAttribute("i", "");
                    }
                    else
                    {
                        // Clearing the name as well means an element without attributes matches
                        // none of the branches below and is skipped entirely.
                        nodeName = string.Empty;
                        attrName = string.Empty;
                        attrClass = string.Empty;
                        parentId = string.Empty;
                        nodeClass = string.Empty;
                    }
                    
                    // The interchange element is recognised by its name and its from attribute
                    // together. Its children are the project and sequence parts.
                    if (nodeName == "interchange" && attrName == "PROJECT")
                    {
                        XPathNodeIterator projectIter = nodeChildren.Current.SelectChildren(XPathNodeType.Element);
                        while (projectIter.MoveNext())
                        {
                            if (projectIter.Current.HasAttributes)
                            {
                                // Reuses attrName, which the bin checks below never read. Children
                                // without attributes are ignored.
                                attrName = projectIter.Current.GetAttribute("from", "").ToUpper();

                                if (attrName == "PROJECT")
                                {
                                    ReadTrack(projectIter);
                                }

                                if (attrName == "SEQUENCE")
                                {
                                    importedMarkers = new List<AudioTrackInfo>();
                                    ParseSection(projectIter);
                                }
                            }
                        }
                    }

                    // The h attribute is compared case-sensitively here, so "Audio" would not
                    // match "audio". Each check is a separate if, but one bin has a single h
                    // value, so at most one parser runs for it.
                    if (nodeName == "bin")
                    {
                        if (parentId == "audio")
                        {
                            ReadGlobalSettings(nodeChildren);
                        }

                        AudioClip audioClip;

                        if (parentId == "track")
                        {
                            audioClip = ParseAudioClip(nodeChildren);
                            if (audioClip != null)
                            {
                                // The i attribute becomes the clip's Id. Clips that failed to
                                // parse (null) are not added.
                                audioClip.Id = HelperMethods.ConvertStringToLong(nodeClass);
                                audioClips.Add(audioClip);
                            }
                        }

                        AutomationEvent audioAutomation;

                        // Audio and video automation lanes go into the same automationEvents list,
                        // told apart only by their Id.
                        if (parentId == "audioTrack")
                        {
                            audioAutomation = ReadAutomationLane(nodeChildren);
                            if (audioAutomation != null)
                            {
                                audioAutomation.Id = HelperMethods.ConvertStringToLong(nodeClass);
                                automationEvents.Add(audioAutomation);
                            }
                        }

                        AutomationEvent videoAutomation;

                        if (parentId == "videoTrack")
                        {
                            videoAutomation = ReadAutomationLane(nodeChildren);
                            if (videoAutomation != null)
                            {
                                videoAutomation.Id = HelperMethods.ConvertStringToLong(nodeClass);
                                automationEvents.Add(videoAutomation);
                            }
                        }

                        Marker2 marker;

                        if (parentId == "audioClip")
                        {
                            // The matcher carries the new event so that List.Find can test markers
                            // against it through MatchesTrackItem.
                            AudioEventMatcher matcher = new AudioEventMatcher();
                            matcher.audioEvent = ParseTrackEvent(nodeChildren);

                            if (matcher.audioEvent != null)
                            {
                                matcher.audioEvent.Id = HelperMethods.ConvertStringToLong(nodeClass);

                                // Find returns the first marker that matches. Removing it means
                                // each marker names at most one event in this pass. For example,
                                // with markers A and B both matching, the first event gets A and
                                // the second gets B.
                                marker = markers.Find(matcher.MatchesTrackItem);

                                if (marker != null)
                                {
                                    matcher.audioEvent.TrackNr = marker.Number;
                                    matcher.audioEvent.Name = marker.Name;
                                    markers.Remove(marker);
                                }

                                // Index is 1-based and follows file order: the first event stored
                                // gets 1 and the third gets 3.
                                matcher.audioEvent.Index = audioEventInfos.Count + 1;
                                audioEventInfos.Add(matcher.audioEvent);
                            }
                        }

                        AutoTrackInfo autoTrack;

                        if (parentId == "clip")
                        {
                            List<AutomationPoint> points;

                            // Looks up a lane by the bin's i value among lanes already read. Only
                            // "media" bins that came earlier in the file can be found, so points
                            // of a clip bin that comes before its lane are read and then dropped.
                            NodeIdMatcher idMatcher = new NodeIdMatcher();
                            idMatcher.nodeId = HelperMethods.ConvertStringToLong(nodeClass);
                            autoTrack = automationLaneInfos.Find(idMatcher.MatchesAutoTrack);

                            // The points are read even when no lane matches, and are discarded in
                            // that case.
                            points = ReadPoints(nodeChildren);

                            if (autoTrack != null)
                            {
                                autoTrack.Events.AddRange(points);
                            }
                        }

                        if (parentId == "media")
                        {
                            // Lanes are stored only here, which is why clip bins depend on the
                            // order of bins in the file.
                            autoTrack = ReadEnvelope(nodeChildren);
                            if (autoTrack != null)
                            {
                                automationLaneInfos.Add(autoTrack);
                            }
                        }

                        AudioClip timedEvent;

                        if (parentId == "audioTransition")
                        {
                            timedEvent = ParseParameter(nodeChildren);
                            if (timedEvent != null)
                            {
                                // The i value becomes the event's Id before the event is stored.
                                timedEvent.Id = HelperMethods.ConvertStringToLong(nodeClass);

                                if (importedTimedEvents == null)
                                    importedTimedEvents = new List<AudioClip>();

                                importedTimedEvents.Add(timedEvent);
                            }
                        }

                        AudioClip projectClip;

                        if (parentId == "fade")
                        {
                            // Fade bins yield an AudioClip that goes into the same audioClips list
                            // as track bins.
                            projectClip = ReadProjectInfo(nodeChildren);
                            
                            if (projectClip != null)
                            {
                                // Convert.ToInt64 throws a FormatException on an empty or
                                // non-numeric i. That reaches the catch below, and the whole Load
                                // returns false.
                                projectClip.Size = System.Convert.ToInt64(nodeClass);
                                audioClips.Add(projectClip);
                            }
                        }
                    }
                }

                // Falls back to the file name without folders and extension. For example, on
                // Windows "C:\proj\Song.v2.xml" splits into its parts, the last part "Song.v2.xml"
                // is taken, and everything from the last dot is removed, leaving "Song.v2".
                if (Title == null || Title == string.Empty)
                {
                    string[] titles = aFileName.Split(Path.DirectorySeparatorChar);
                    if (titles != null && titles.Length > 0)
                    {
                        Title = titles[titles.Length - 1];
                    }

                    // Only the last dot counts, so inner dots in the name are kept.
                    if (Title.IndexOf(".") > -1)
                    {
                        Title = Title.Remove(Title.LastIndexOf("."));
                    }
                }

                // A default version is set when the file supplied none.
                if (Version == null || Version == string.Empty)
                {
                    Version = "5.0";
                }

                // Markers that no audio-clip bin claimed during the walk are applied here to every
                // audio event that the ClipLinker accepts. A later marker therefore overwrites an
                // earlier one on the same event.
                if (markers != null && markers.Count > 0)
                {
                    List<AudioEventInfo> matches;
                    ClipLinker linker = new ClipLinker();
                    foreach (Marker2 item in markers)
                    {
                        linker.item = item;
                        matches = audioEventInfos.FindAll(linker.MatchesAudioEvent);
                        if (matches != null)
                        {
                            foreach (AudioEventInfo eventInfo in matches)
                            {
                                eventInfo.TrackNr = linker.item.Number;
                                eventInfo.Name = linker.item.Name;
                            }
                        }
                    }

                    // Emptying the list keeps these markers from being applied again.
                    markers.Clear();
                }

                Fire_WriteLog(this, "Done", false);

                // ReadProject runs only after all bins and markers are handled. A false result
                // skips SortEverything.
                if (!ReadProject())
                    return false;
                
                SortEverything();
                return true;
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not the stack.
                Fire_WriteLog(this, "Something went wrong:", true);
                Fire_WriteLog(this, e.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Builds one AutomationEvent from a bin's component elements. Each component whose h is
        /// one of the four control-point or pan-point kinds and whose from is LINK has link
        /// children. Under a link marked MEMBER, each member becomes a point. Returns an empty
        /// event when nothing matches, and null only after an exception, which Load treats as
        /// "skip".
        /// </summary>
        private AutomationEvent ReadAutomationLane(XPathNodeIterator nodes)
        {
            string nodeName = string.Empty;
            string attrName = string.Empty;
            string attrClass = string.Empty;
            string parentId = string.Empty;
            string nodeClass = string.Empty;

            try
            {
                AutomationEvent automationEvent = new AutomationEvent();

                XPathNodeIterator nodeChildren = nodes.Current.SelectChildren(XPathNodeType.Element);
                while (nodeChildren.MoveNext())
                {
                    nodeName = nodeChildren.Current.Name.ToLower();
                    if (nodeChildren.Current.HasAttributes)
                    {
                        attrName = nodeChildren.Current.GetAttribute("from", "").ToUpper();
                        attrClass = nodeChildren.Current.GetAttribute("v", "");
                        parentId = nodeChildren.Current.GetAttribute("h", "");
                        nodeClass = nodeChildren.Current.GetAttribute("i", "");
                    }
                    else
                    {
                        attrName = string.Empty;
                        attrClass = string.Empty;
                        parentId = string.Empty;
                        nodeClass = string.Empty;
                    }
                    
                    // Components of any other h value, or without from LINK, are ignored along
                    // with everything under them.
                    if (nodeName == "component" && (parentId == "audioControlPoint" || parentId == "audioControlPointLink" || parentId == "audioPanPoint" || parentId == "audioPanPointLink") && attrName == "LINK")
                    {
                        XPathNodeIterator linkIter = nodeChildren.Current.SelectChildren(XPathNodeType.Element);
                        while (linkIter.MoveNext())
                        {
                            nodeName = linkIter.Current.Name.ToLower();

                            if (linkIter.Current.HasAttributes)
                            {
                                attrName = linkIter.Current.GetAttribute("from", "").ToUpper();
                                // Unlike the other readers, this one upper-cases the v value as
                                // well as from.
                                attrClass = linkIter.Current.GetAttribute("v", "").ToUpper();
                            }
                            else
                            {
                                attrName = string.Empty;
                                attrClass = string.Empty;
                            }

                            if (nodeName == "link" && attrName == "MEMBER")
                            {
                                XPathNodeIterator memberIter = linkIter.Current.SelectChildren(XPathNodeType.Element);
                                while (memberIter.MoveNext())
                                {
                                    nodeName = memberIter.Current.Name.ToLower();
                                    if (nodeName == "member")
                                    {
                                        // A point is added for every member element, even one with
                                        // no matching time child, in which case X and Y keep their
                                        // default values.
                                        AutomationPoint point = new AutomationPoint();

                                        XPathNodeIterator memberChildren = memberIter.Current.SelectChildren(XPathNodeType.Element);
                                        while (memberChildren.MoveNext())
                                        {
                                            nodeName = memberChildren.Current.Name.ToLower();

                                            if (memberChildren.Current.HasAttributes)
                                            {
                                                attrName = memberChildren.Current.GetAttribute("from", "").ToUpper();
                                                attrClass = memberChildren.Current.GetAttribute("v", "");
                                            }
                                            else
                                            {
                                                attrName = string.Empty;
                                                attrClass = string.Empty;
                                            }

                                            // POINTNODETIME fills X and POINTNODEVALUE fills Y. If
                                            // a member has two time elements of the same kind, the
                                            // later one wins.
                                            if (nodeName == "time" && attrName == "POINTNODETIME")
                                            {
                                                point.X = HelperMethods.ConvertStringToDouble(attrClass);
                                            }

                                            if (nodeName == "time" && attrName == "POINTNODEVALUE")
                                            {
                                                point.Y = HelperMethods.ConvertStringToDouble(attrClass);
                                            }
                                        }

                                        automationEvent.Points.Add(point);
                                    }
                                }
                            }

                            // A link child that is itself a time element with from LINKMEMBDUR
                            // sets Gain. A later one overwrites an earlier one.
                            if (nodeName == "time" && attrName == "LINKMEMBDUR")
                            {
                                automationEvent.Gain = HelperMethods.ConvertStringToDouble(attrClass);
                            }
                        }
                    }
                }
                
                return automationEvent;
            }
            catch (Exception e)
            {
                // The exception is logged here and the lane is dropped, but Load goes on with the
                // next bin.
                Fire_WriteLog(this, "Something went wrong", true);
                Fire_WriteLog(this, e.Message, true);
                return null;
            }
        }
        
        /// <summary>
        /// Reads project-wide settings from an "audio" bin: session start, frame rate, sample rate,
        /// channel count and sample size. An exception stops reading the rest of this bin's
        /// properties, but the catch is local, so Load continues.
        /// </summary>
        private void ReadGlobalSettings(XPathNodeIterator nodes)
        {
            string nodeName = string.Empty;
            string attrName = string.Empty;
            string attrClass = string.Empty;
            string parentId = string.Empty;
            string nodeClass = string.Empty;

            try
            {
                XPathNodeIterator nodeChildren = nodes.Current.SelectChildren(XPathNodeType.Element);
                while (nodeChildren.MoveNext())
                {
                    nodeName = nodeChildren.Current.Name.ToLower();
                    if (nodeChildren.Current.HasAttributes)
                    {
                        attrName = nodeChildren.Current.GetAttribute("from", "").ToUpper();
                        attrClass = nodeChildren.Current.GetAttribute("v", "");
                        // The h value is upper-cased here, unlike in Load. Nothing in this method
                        // compares it.
                        parentId = nodeChildren.Current.GetAttribute("h", "").ToUpper();
                        nodeClass = nodeChildren.Current.GetAttribute("i", "");
                    }
                    else
                    {
                        nodeName = string.Empty;
                        attrName = string.Empty;
                        attrClass = string.Empty;
                        parentId = string.Empty;
                        nodeClass = string.Empty;
                    }

                    // Only a METADATA property's time child with from TIME is used.
                    if (nodeName == "property" && attrName == "METADATA")
                    {
                        XPathNodeIterator propertyChildren = nodeChildren.Current.SelectChildren(XPathNodeType.Element);
                        while (propertyChildren.MoveNext())
                        {
                            nodeName = propertyChildren.Current.Name.ToLower();
                            if (propertyChildren.Current.HasAttributes)
                            {
                                attrName = propertyChildren.Current.GetAttribute("from", "").ToUpper();
                                attrClass = propertyChildren.Current.GetAttribute("v", "");
                                parentId = propertyChildren.Current.GetAttribute("h", "").ToUpper();
                                nodeClass = propertyChildren.Current.GetAttribute("i", "");
                            }
                            else
                            {
                                nodeName = string.Empty;
                                attrName = string.Empty;
                                attrClass = string.Empty;
                                parentId = string.Empty;
                                nodeClass = string.Empty;
                            }

                            if (nodeName == "time" && attrName == "TIME")
                            {
                                // The value is taken as seconds and scaled to milliseconds, then
                                // rounded to 9 decimals, and the cast drops the fraction. For
                                // example, "12.3456" gives 12345.6 and then 12345.
                                double newVal = HelperMethods.ConvertStringToDouble(attrClass) * 1000;
                                SessionStart = (long) Math.Round(newVal, 9);
                            }
                        }
                    }
                    else if (nodeName == "property" && attrName == "STARTTIME")
                    {
                        // STARTTIME properties are skipped on purpose. The session start comes
                        // from METADATA above.
                        continue;
                    }
                    else if (nodeName == "property" && attrName == "OUTPUTVIDEOFORMATDATA")
                    {
                        // Maps the file's format number to a position in SupportedFrameRates. For
                        // example, 12 gives id 0 and 2 gives id 1. A non-numeric v throws a
                        // FormatException and ends this bin.
                        switch (System.Convert.ToInt32(attrClass))
                        {
                            case 12:
                                FrameRateId = 0;
                                break;

                            case 2:
                                FrameRateId = 1;
                                break;

                            case 13:
                                FrameRateId = 2;
                                break;

                            case 3:
                                FrameRateId = 3;
                                break;

                            case 4:
                                FrameRateId = 4;
                                break;

                            case 6:
                                FrameRateId = 5;
                                break;

                            case 5:
                                FrameRateId = 6;
                                break;

                            case 7:
                                FrameRateId = 7;
                                break;

                            case 14:
                                FrameRateId = 8;
                                break;

                            case 15:
                                FrameRateId = 9;
                                break;

                            default:
                                // Any number not listed leaves the frame rate unset as -1, which
                                // is outside the 0 to 9 ids.
                                FrameRateId = -1;
                                break;
                        }
                    }
                    else if (nodeName == "property" && attrName == "OUTPUTAUDIOFORMATDATASAMPLERATE")
                    {
                        // SampleRateOriginal keeps the rate as read, because the channels step
                        // below may change SampleRate.
                        SampleRate = System.Convert.ToInt32(attrClass);
                        SampleRateOriginal = SampleRate;
                    }
                    else if (nodeName == "property" && attrName == "OUTPUTAUDIOFORMATDATACHANNELS")
                    {
                        // This multiplication depends on order: the sample-rate property must come
                        // first. For example, 48000 with 2 channels makes SampleRate 96000 while
                        // SampleRateOriginal stays 48000. A channel count of 0 makes SampleRate 0.
                        int channels = System.Convert.ToInt32(attrClass);

                        if (channels != 1)
                            SampleRate *= channels;
                    }
                    else if (nodeName == "property" && attrName == "OUTPUTAUDIOFORMATDATASAMPLESIZE")
                    {
                        // The sample size in bits is stored as BitRate.
                        BitRate = System.Convert.ToInt32(attrClass);
                    }
                }
            }
            catch (Exception e)
            {
                Fire_WriteLog(this, "Something went wrong", true);
                Fire_WriteLog(this, e.Message, true);
            }
        }

        /// <summary>
        /// Walks the child elements of the iterator's current node. For each one it reads the from,
        /// v, h and i attributes into locals, upper-casing from and h. Exceptions are logged and
        /// swallowed.
        /// </summary>
        private void ScanNodeAttributes(XPathNodeIterator nodes)
        {
            string nodeName = string.Empty;
            string attrName = string.Empty;
            string attrClass = string.Empty;
            string parentId = string.Empty;
            string nodeClass = string.Empty;

            try
            {
                XPathNodeIterator nodeChildren = nodes.Current.SelectChildren(XPathNodeType.Element);
                while (nodeChildren.MoveNext())
                {
                    nodeName = nodeChildren.Current.Name.ToLower();
                    if (nodeChildren.Current.HasAttributes)
                    {
                        attrName = nodeChildren.Current.GetAttribute("from", "").ToUpper();
                        attrClass = nodeChildren.Current.GetAttribute("v", "");
                        parentId = nodeChildren.Current.GetAttribute("h", "").ToUpper();
                        nodeClass = nodeChildren.Current.GetAttribute("i", "");
                    }
                    else
                    {
                        attrName = string.Empty;
                        attrClass = string.Empty;
                        parentId = string.Empty;
                        nodeClass = string.Empty;
                    }
                }
            }
            catch (Exception e)
            {
                Fire_WriteLog(this, "Something went wrong", true);
                Fire_WriteLog(this, e.Message, true);
            }
        }
    }
}
