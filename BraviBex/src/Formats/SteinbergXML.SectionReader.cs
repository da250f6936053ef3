/*
 * Reads one section element of a project XML document into the shared import lists. ParseSection
 * builds an AudioTrackInfo from the section's child elements, taking duration, gain, pan and
 * start. It hands one matching child to ParseSectionChildren, which names the track and turns each
 * matching event element into an AudioEventInfo through ParseClip. ParseClip fills timing, file
 * path, enabled state and reference, and calls ParseParameter to build an AudioClip with file and
 * audio-format properties. Results go into importedMarkers, clips and importedTimedEvents, each
 * created when first needed; every method catches its own exceptions, logs them through
 * Fire_WriteLog and yields nothing for the failing node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using BraviBex.Model;

namespace BraviBex.Formats
{
    public partial class SteinbergXML : Project
    {
        //Regions
        #region private methods
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ParseSection(XPathNodeIterator refNode)
        {

            // Scratch values for the current child: the lowercased element name, the uppercased
            // path and id attributes, and the raw Value and name attributes; each pass of the loop
            // overwrites them.
            String CurrentElementName = String.Empty;
            String currentAttributeName = String.Empty;
            String currentAttributeValue = String.Empty;
            String currentNodeValue = String.Empty;
            String currentClusterId = String.Empty;
            try
            {

                // The marker list is created on first use, so parsing works without prior setup,
                // and its Count then feeds the track index.
                if (importedMarkers == null) importedMarkers = new List<AudioTrackInfo>();
                AudioTrackInfo trackInfos = new AudioTrackInfo();

                // Track numbering is 1-based and taken from the list size before this track is
                // added: with two tracks already imported, this one gets Index 3. A section that
                // throws is never added, so the next section reuses its index.
                trackInfos.Index = importedMarkers.Count + 1;


                //Get all child nodes of the TrackRef
                XPathNodeIterator trackRefRootNode = refNode.Current.SelectChildren(XPathNodeType.Element);

                //iterate through them
                while (trackRefRootNode.MoveNext())
                {
                    // Element names are lowercased and the path and id attributes uppercased
                    // before comparison, so the tests below only match when the looked-up strings
                    // are in those cases.
                    CurrentElementName = trackRefRootNode.Current.Name.ToLower();

                    //process the elements accordingly based on their attributes
                    if (trackRefRootNode.Current.HasAttributes)
                    {
                        // GetAttribute returns an empty string for an absent attribute, so a child
                        // that has some but not all of these attributes leaves the missing ones
                        // empty, not null.
                        currentAttributeValue = trackRefRootNode.Current.GetAttribute("path", String.Empty).ToUpper();
                        currentNodeValue = trackRefRootNode.Current.GetAttribute("Value", String.Empty);
                        currentClusterId = trackRefRootNode.Current.GetAttribute("id", String.Empty).ToUpper();
                        currentAttributeName = trackRefRootNode.Current.GetAttribute("name", String.Empty);
                    }
                    else
                    {
                        // Clearing here keeps values left over from the previous sibling from
                        // satisfying a match on an element without attributes.
                        currentAttributeValue = String.Empty;
                        currentNodeValue = String.Empty;
                        currentAttributeName = String.Empty;
                        currentClusterId = String.Empty;
                    }

                    //Get the length of the track
                    if (CurrentElementName == StringTable.Strings.Lookup(140178) && currentAttributeValue == StringTable.Strings.Lookup(140192))
                    {
                        // The Value attribute is parsed and multiplied by 1000, so a Value of 2.5
                        // is stored as 2500.
                        trackInfos.Duration = HelperMethods.ConvertStringToDouble(currentNodeValue);
                        trackInfos.Duration = trackInfos.Duration * 1000;

                    }
                    if (CurrentElementName == StringTable.Strings.Lookup(140206) && currentAttributeValue == StringTable.Strings.Lookup(140220))
                    {
                        // Gain gets the same times-1000 scaling as the duration: a Value of 0.75
                        // becomes 750.
                        trackInfos.Gain = HelperMethods.ConvertStringToDouble(currentNodeValue);
                        trackInfos.Gain = trackInfos.Gain * 1000;
                    }

                    if (CurrentElementName == StringTable.Strings.Lookup(140236) && currentAttributeValue == StringTable.Strings.Lookup(140250))
                    {
                        // Pan is scaled the same way, so a Value of -0.5 is stored as -500.
                        trackInfos.Pan = HelperMethods.ConvertStringToDouble(currentNodeValue);
                        trackInfos.Pan = trackInfos.Pan * 1000;
                    }
                    // This child is matched on its id attribute instead of its path; its name
                    // attribute is read as the start before its nested elements are read for the
                    // track name and events.
                    if (CurrentElementName == StringTable.Strings.Lookup(140266) && currentClusterId == StringTable.Strings.Lookup(140276))
                    {
                        trackInfos.Start = HelperMethods.ConvertStringToLong(currentAttributeName);
                        // Events found here go straight into the shared clips list, so they stay
                        // imported even if this section fails later and its track is not added.
                        ParseSectionChildren(trackRefRootNode, trackInfos);
                    }
                    if (CurrentElementName == StringTable.Strings.Lookup(140298) && currentClusterId == StringTable.Strings.Lookup(140308))
                    {
                        // Envelope data for this child is read with the track's Index passed
                        // along; this happens before the track itself is added below.
                        ReadEnvelopes(trackRefRootNode, trackInfos.Index);
                    }

                }
                // The track is added only after all children are read, so this method never leaves
                // a half-filled track in the list.
                importedMarkers.Add(trackInfos);
            }
            catch (Exception ex)
            {
                // On any failure the method name and exception message are logged and the track is
                // dropped; the exception does not reach the caller.
                Fire_WriteLog(this, "MethodError:doParseTrackRefNode()\n", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// iterates through the child nodes of the section
        /// in order to retrieve the track name and its audio events
        /// </summary>
        /// <param name="refNode"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ParseSectionChildren(XPathNodeIterator refNode, AudioTrackInfo trackRef)
        {
            //variables
            String CurrentElementName = String.Empty;
            String currentAttributeName = String.Empty;
            String currentAttributeValue = String.Empty;
            String currentNodeValue = String.Empty;
            String currentClusterId = String.Empty;

            try
            {
                //Get all child nodes of the TrackRef
                XPathNodeIterator trackRefRootNode = refNode.Current.SelectChildren(XPathNodeType.Element);

                //iterate through them
                while (trackRefRootNode.MoveNext())
                {
                    CurrentElementName = trackRefRootNode.Current.Name.ToLower();

                    if (refNode.Current.HasAttributes)
                    {
                        currentAttributeValue = trackRefRootNode.Current.GetAttribute("path", String.Empty).ToUpper();
                        currentNodeValue = trackRefRootNode.Current.GetAttribute("Value", String.Empty);
                        currentClusterId = trackRefRootNode.Current.GetAttribute("id", String.Empty).ToUpper();
                        currentAttributeName = trackRefRootNode.Current.GetAttribute("name", String.Empty);
                    }
                    else
                    {
                        // The element name is cleared as well here, so no branch below can match
                        // on this path.
                        CurrentElementName = String.Empty;
                        currentAttributeValue = String.Empty;
                        currentNodeValue = String.Empty;
                        currentAttributeName = String.Empty;
                        currentClusterId = String.Empty;
                    }

                    // The two branches are exclusive: a child is either the name element or the
                    // events container, tested in that order.
                    if (CurrentElementName == StringTable.Strings.Lookup(140466) && currentAttributeValue == StringTable.Strings.Lookup(140482))
                    {
                        // The Value attribute becomes the track name; children are read in
                        // document order, so events that come before this element carry whatever
                        // Name the track had at that point.
                        trackRef.Name = currentNodeValue;
                        // An empty name is replaced by a generated one: a looked-up prefix
                        // followed by the track's Index formatted through a second looked-up
                        // string.
                        if (trackRef.Name == String.Empty) trackRef.Name = StringTable.Strings.Lookup(140494) + String.Format(StringTable.Strings.Lookup(140520), trackRef.Index);
                    }
                    else if (CurrentElementName == StringTable.Strings.Lookup(140528) && currentAttributeValue == StringTable.Strings.Lookup(140540))
                    {
                        //Get all events of the track
                        XPathNodeIterator eventNodes = trackRefRootNode.Current.SelectChildren(XPathNodeType.Element);
                        // Event children reuse the outer scratch variables, which are overwritten
                        // for every event.
                        String eventElementName = String.Empty;
                        while (eventNodes.MoveNext())
                        {
                            eventElementName = eventNodes.Current.Name.ToLower();
                            if (eventNodes.Current.HasAttributes)
                            {
                                currentAttributeValue = eventNodes.Current.GetAttribute("path", String.Empty).ToUpper();
                                currentNodeValue = eventNodes.Current.GetAttribute("Value", String.Empty);
                                currentClusterId = eventNodes.Current.GetAttribute("id", String.Empty).ToUpper();
                                currentAttributeName = eventNodes.Current.GetAttribute("name", String.Empty);
                            }
                            else
                            {
                                CurrentElementName = String.Empty;
                                currentAttributeValue = String.Empty;
                                currentNodeValue = String.Empty;
                                currentAttributeName = String.Empty;
                                currentClusterId = String.Empty;
                            }

                            // Events are matched on element name and uppercased id, not on path;
                            // any other child of the container is skipped.
                            if (eventElementName == StringTable.Strings.Lookup(140604) && currentClusterId == StringTable.Strings.Lookup(140614))
                            {
                                // ParseClip returns null when it failed on this element; the event
                                // is then dropped and scanning goes on with the next sibling.
                                AudioEventInfo audioEvent = ParseClip(eventNodes);
                                if (audioEvent != null)
                                {
                                    // The event takes the track's 1-based Index and current name;
                                    // ParseClip sets neither field, so nothing it read is
                                    // overwritten.
                                    audioEvent.TrackNr = trackRef.Index;
                                    audioEvent.Name = trackRef.Name;
                                    // The id comes from the event element's name attribute, the
                                    // same attribute ParseClip reads as AudioFileId, so both
                                    // fields start from the same text.
                                    audioEvent.Id = HelperMethods.ConvertStringToLong(currentAttributeName);
                                    // clips is non-null here because ParseClip creates it before
                                    // it can return a non-null event.
                                    clips.Add(audioEvent);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure stops the scan of the remaining children; events already added to
                // clips stay there.
                Fire_WriteLog(this, "MethodError:doParseTrackRefNode()\n", true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }


        /// <summary>
        /// Builds one AudioEventInfo from an event element. Its name attribute becomes AudioFileId,
        /// and child elements supply start, length and offset in milliseconds, the file path, the
        /// enabled state and a reference. A matching parameter child is parsed into an AudioClip,
        /// which is stored in importedTimedEvents. The event is returned but not added to clips;
        /// the caller does that.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private AudioEventInfo ParseClip(XPathNodeIterator refNode)
        {
            //variables
            String CurrentElementName = String.Empty;
            String currentAttributeValue = String.Empty;
            String currentNodeValue = String.Empty;
            String currentClusterId = String.Empty;
            String currentAttributeName = String.Empty;
            try
            {
                // The list is created here on first use; ParseSectionChildren relies on this when
                // it adds the returned event.
                if (clips == null) clips = new List<AudioEventInfo>();

                // Index is clips.Count + 1, but the event is not added here, so numbering stays
                // consecutive only if each returned event is added before the next call; after
                // three added events, the next one gets 4.
                AudioEventInfo audioEvent = new AudioEventInfo();

                //set the index
                audioEvent.Index = clips.Count + 1;
                // The event element's name attribute is parsed as the file id that links this
                // event to the AudioClip built below.
                audioEvent.AudioFileId = HelperMethods.ConvertStringToLong(refNode.Current.GetAttribute("name", String.Empty));


                //Get all child nodes of the TrackRef
                XPathNodeIterator trackRefRootNode = refNode.Current.SelectChildren(XPathNodeType.Element);

                //iterate through them
                while (trackRefRootNode.MoveNext())
                {
                    currentNodeValue = String.Empty;
                    currentAttributeValue = String.Empty;
                    CurrentElementName = trackRefRootNode.Current.Name.ToLower();
                    if (trackRefRootNode.Current.HasAttributes)
                    {
                        currentAttributeValue = trackRefRootNode.Current.GetAttribute("path", String.Empty).ToUpper();
                        currentNodeValue = trackRefRootNode.Current.GetAttribute("Value", String.Empty);
                        currentClusterId = trackRefRootNode.Current.GetAttribute("id", String.Empty).ToUpper();
                        currentAttributeName = trackRefRootNode.Current.GetAttribute("name", String.Empty);
                    }
                    else
                    {
                        currentAttributeValue = String.Empty;
                        currentNodeValue = String.Empty;
                        currentClusterId = String.Empty;
                        currentAttributeName = String.Empty;

                    }

                    //convert from seconds to milliseconds
                    if (CurrentElementName == StringTable.Strings.Lookup(140776) && currentAttributeValue == StringTable.Strings.Lookup(140790))
                    {
                        // A Value of 1.25 is stored as 1250.
                        audioEvent.Start = HelperMethods.ConvertStringToDouble(currentNodeValue);
                        audioEvent.Start = audioEvent.Start * 1000;
                    }
                    else if (CurrentElementName == StringTable.Strings.Lookup(140804) && currentAttributeValue == StringTable.Strings.Lookup(140818))
                    {
                        // Length uses the same scaling, so a Value of 0.4 becomes 400.
                        audioEvent.Length = HelperMethods.ConvertStringToDouble(currentNodeValue);
                        audioEvent.Length = audioEvent.Length * 1000;
                    }
                    else if (CurrentElementName == StringTable.Strings.Lookup(140834) && currentAttributeValue == StringTable.Strings.Lookup(140848))
                    {
                        // Offset is scaled likewise; these branches form one else-if chain, so
                        // each child sets at most one field.
                        audioEvent.Offset = HelperMethods.ConvertStringToDouble(currentNodeValue);
                        audioEvent.Offset = audioEvent.Offset * 1000;
                    }
                    else if (CurrentElementName == StringTable.Strings.Lookup(140864) && currentAttributeValue == StringTable.Strings.Lookup(140880))
                    {
                        // The path is taken verbatim from the Value attribute; the parameter
                        // branch below only fills FilePath while it is still null or empty.
                        audioEvent.FilePath = currentNodeValue;
                    }
                    else if (CurrentElementName == StringTable.Strings.Lookup(140906) && currentClusterId == StringTable.Strings.Lookup(140916))
                    {
                        // The parameter element is only parsed when it has children to read; an
                        // empty one adds no clip.
                        if (trackRefRootNode.Current.HasChildren)
                        {
                            AudioClip clip = ParseParameter(trackRefRootNode);
                            if (clip != null)
                            {
                                // The clip takes the event's AudioFileId, which is the link
                                // between the event in clips and its clip in importedTimedEvents.
                                clip.Id = audioEvent.AudioFileId;
                                // Falls back to the clip's name as the file path; because children
                                // are read in document order, a path element that comes after this
                                // one overwrites the fallback.
                                if (audioEvent.FilePath == null || audioEvent.FilePath == String.Empty) audioEvent.FilePath = clip.Name;
                                // Created on first use, like the other shared lists; the clip is
                                // stored even if this event fails later and returns null.
                                if (importedTimedEvents == null) importedTimedEvents = new List<AudioClip>();
                                importedTimedEvents.Add(clip);
                            }
                        }
                    }
                    else if (CurrentElementName == StringTable.Strings.Lookup(140940) && currentAttributeValue == StringTable.Strings.Lookup(140950))
                    {
                        // Convert.ToInt32 throws on an empty or non-numeric Value, which sends
                        // control to the catch and drops the whole event.
                        int state = Convert.ToInt32(currentNodeValue);
                        // Only a state of 2 disables the event; any other number leaves IsEnabled
                        // as it was.
                        if (state == 2) audioEvent.IsEnabled = false;
                    }
                    else if (CurrentElementName == StringTable.Strings.Lookup(140984) && currentAttributeValue == StringTable.Strings.Lookup(141000))
                    {
                        // The reference container's children are scanned for an element that
                        // matches on name, id and path together.
                        XPathNodeIterator referenceNodes = trackRefRootNode.Current.SelectChildren(XPathNodeType.Element);
                        while (referenceNodes.MoveNext())
                        {
                            CurrentElementName = referenceNodes.Current.Name.ToLower();
                            if (referenceNodes.Current.HasAttributes)
                            {
                                currentAttributeValue = referenceNodes.Current.GetAttribute("path", String.Empty).ToUpper();
                                currentNodeValue = referenceNodes.Current.GetAttribute("Value", String.Empty);
                                currentClusterId = referenceNodes.Current.GetAttribute("id", String.Empty).ToUpper();
                                currentAttributeName = referenceNodes.Current.GetAttribute("name", String.Empty);
                            }
                            else
                            {
                                currentAttributeValue = String.Empty;
                                currentNodeValue = String.Empty;
                                currentClusterId = String.Empty;
                                currentAttributeName = String.Empty;
                            }

                            // All three tests must pass; if several children match, the last one's
                            // name attribute wins.
                            if (CurrentElementName == StringTable.Strings.Lookup(141094) && currentClusterId == StringTable.Strings.Lookup(141104) && currentAttributeValue == StringTable.Strings.Lookup(141130))
                            {
                                audioEvent.Reference = HelperMethods.ConvertStringToLong(currentAttributeName);
                            }
                        }
                    }
                }
                return audioEvent;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed number conversion, is logged and turned into a
                // null result, which the caller treats as no event.
                Fire_WriteLog(this, "Method Error: DoParseVertex()\n", true);
                Fire_WriteLog(this, ex.Message, true);
                return null;
            }
        }
        /// <summary>
        /// Builds an AudioClip from a parameter element. A name child gives the clip's Name, and a
        /// file container gives Path and Format. An audio container is searched through a list for
        /// items whose id matches; an item's name attribute gives Duration, and its children give
        /// size, sample rate, kind, bit depth and channels. Returns null if anything throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private AudioClip ParseParameter(XPathNodeIterator refNode)
        {

            //variables
            String CurrentElementName = String.Empty;
            String currentAttributeName = String.Empty;
            String currentAttributeValue = String.Empty;
            String currentNodeValue = String.Empty;
            String currentClusterId = String.Empty;

            try
            {
                // The clip starts with default values; fields whose elements are missing keep
                // them, and a Size still at 0 is what lets the first size element win below.
                AudioClip clip = new AudioClip();

                //Get all child nodes of the refNode
                XPathNodeIterator curveRefRootNode = refNode.Current.SelectChildren(XPathNodeType.Element);

                //iterate through them
                while (curveRefRootNode.MoveNext())
                {
                    CurrentElementName = curveRefRootNode.Current.Name.ToLower();
                    if (curveRefRootNode.Current.HasAttributes)
                    {
                        currentAttributeValue = curveRefRootNode.Current.GetAttribute("path", String.Empty).ToUpper();
                        currentNodeValue = curveRefRootNode.Current.GetAttribute("Value", String.Empty);
                        currentClusterId = curveRefRootNode.Current.GetAttribute("id", String.Empty).ToUpper();
                        currentAttributeName = curveRefRootNode.Current.GetAttribute("name", String.Empty);
                    }
                    else
                    {
                        currentAttributeValue = String.Empty;
                        currentNodeValue = String.Empty;
                        currentAttributeName = String.Empty;
                        currentClusterId = String.Empty;
                    }

                    // The name test and the two container tests are exclusive for each child; the
                    // container branches each walk that child's own children.
                    if (CurrentElementName == StringTable.Strings.Lookup(141256) && currentAttributeValue == StringTable.Strings.Lookup(141272))
                    {
                        clip.Name = currentNodeValue;
                    }
                    else
                    {
                        XPathNodeIterator fileNodes;
                        // The file container's children supply path and format; if more than one
                        // matches, the last one wins.
                        if (CurrentElementName == StringTable.Strings.Lookup(141284) && currentAttributeValue == StringTable.Strings.Lookup(141294))
                        {
                            fileNodes = curveRefRootNode.Current.SelectChildren(XPathNodeType.Element);
                            while (fileNodes.MoveNext())
                            {
                                CurrentElementName = fileNodes.Current.Name.ToLower();
                                // Only path and Value are read at this depth, so the id and name
                                // scratch values keep what the outer child set.
                                if (fileNodes.Current.HasAttributes)
                                {
                                    currentAttributeValue = fileNodes.Current.GetAttribute("path", String.Empty).ToUpper();
                                    currentNodeValue = fileNodes.Current.GetAttribute("Value", String.Empty);
                                }
                                else
                                {
                                    currentAttributeValue = String.Empty;
                                    currentNodeValue = String.Empty;
                                }

                                if (CurrentElementName == StringTable.Strings.Lookup(141332) && currentAttributeValue == StringTable.Strings.Lookup(141348))
                                {
                                    clip.Path = currentNodeValue;
                                }
                                else if (CurrentElementName == StringTable.Strings.Lookup(141360) && currentAttributeValue == StringTable.Strings.Lookup(141376))
                                {
                                    clip.Format = currentNodeValue;
                                }
                            }
                        }
                        else if (CurrentElementName == StringTable.Strings.Lookup(141388) && currentAttributeValue == StringTable.Strings.Lookup(141398))
                        {
                            // The audio container is searched for a list, then for items in that
                            // list, then for the items' property children, four levels below the
                            // parameter element.
                            XPathNodeIterator audioNodes = curveRefRootNode.Current.SelectChildren(XPathNodeType.Element);
                            while (audioNodes.MoveNext())
                            {
                                CurrentElementName = audioNodes.Current.Name.ToLower();
                                if (audioNodes.Current.HasAttributes)
                                {
                                    currentAttributeValue = audioNodes.Current.GetAttribute("path", String.Empty).ToUpper();
                                }
                                else
                                {
                                    currentAttributeValue = String.Empty;
                                }

                                // Only a child with the looked-up element name and path is treated
                                // as the list.
                                if (CurrentElementName == StringTable.Strings.Lookup(141428) && currentAttributeValue == StringTable.Strings.Lookup(141440))
                                {
                                    XPathNodeIterator listNodes = audioNodes.Current.SelectChildren(XPathNodeType.Element);
                                    while (listNodes.MoveNext())
                                    {
                                        CurrentElementName = listNodes.Current.Name.ToLower();
                                        // Items are matched on element name alone; any other
                                        // element clears the id so the test below fails for it.
                                        if (CurrentElementName == StringTable.Strings.Lookup(141464))
                                        {
                                            currentClusterId = listNodes.Current.GetAttribute("id", String.Empty).ToUpper();
                                            currentAttributeName = listNodes.Current.GetAttribute("name", String.Empty);
                                        }
                                        else
                                        {
                                            currentClusterId = String.Empty;
                                            currentAttributeName = String.Empty;
                                        }

                                        // The item's name attribute is read as the clip's
                                        // duration; with several matching items, each one
                                        // overwrites Duration in turn and reads its own
                                        // properties.
                                        if (currentClusterId == StringTable.Strings.Lookup(141496))
                                        {
                                            clip.Duration = HelperMethods.ConvertStringToLong(currentAttributeName);
                                            XPathNodeIterator propertyNodes = listNodes.Current.SelectChildren(XPathNodeType.Element);
                                            while (propertyNodes.MoveNext())
                                            {
                                                CurrentElementName = propertyNodes.Current.Name.ToLower();
                                                if (propertyNodes.Current.HasAttributes)
                                                {
                                                    currentAttributeValue = propertyNodes.Current.GetAttribute("path", String.Empty).ToUpper();
                                                    currentNodeValue = propertyNodes.Current.GetAttribute("Value", String.Empty);
                                                    currentClusterId = propertyNodes.Current.GetAttribute("id", String.Empty).ToUpper();
                                                    currentAttributeName = propertyNodes.Current.GetAttribute("name", String.Empty);
                                                }
                                                else
                                                {
                                                    currentNodeValue = String.Empty;
                                                    currentAttributeValue = String.Empty;
                                                    currentClusterId = String.Empty;
                                                    currentAttributeName = String.Empty;
                                                }

                                                // Only the first non-zero size is kept: once Size is
                                                // set, later size elements are ignored, while a size
                                                // of 0 leaves the field open for the next one.
                                                if (CurrentElementName == StringTable.Strings.Lookup(141566) && currentAttributeValue == StringTable.Strings.Lookup(141576))
                                                {
                                                    if (clip.Size == 0L)
                                                    {
                                                        clip.Size = HelperMethods.ConvertStringToLong(currentAttributeName);
                                                    }
                                                    // When a size element is found, the audio
                                                    // container's own children are walked again for path
                                                    // and format elements, which overwrite any values
                                                    // the file container set earlier.
                                                    if (curveRefRootNode.Current.HasChildren)
                                                    {
                                                        // The fileNodes variable is reused; SelectChildren
                                                        // returns a new iterator, so the outer iterator over
                                                        // the parameter's children is not moved.
                                                        fileNodes = curveRefRootNode.Current.SelectChildren(XPathNodeType.Element);
                                                        while (fileNodes.MoveNext())
                                                        {
                                                            CurrentElementName = fileNodes.Current.Name.ToLower();
                                                            if (fileNodes.Current.HasAttributes)
                                                            {
                                                                currentAttributeValue = fileNodes.Current.GetAttribute("path", String.Empty).ToUpper();
                                                                currentNodeValue = fileNodes.Current.GetAttribute("Value", String.Empty);
                                                            }
                                                            else
                                                            {
                                                                currentAttributeValue = String.Empty;
                                                                currentNodeValue = String.Empty;
                                                            }

                                                            if (CurrentElementName == StringTable.Strings.Lookup(141616) && currentAttributeValue == StringTable.Strings.Lookup(141632))
                                                            {
                                                                clip.Path = currentNodeValue;
                                                            }
                                                            else if (CurrentElementName == StringTable.Strings.Lookup(141644) && currentAttributeValue == StringTable.Strings.Lookup(141660))
                                                            {
                                                                clip.Format = currentNodeValue;
                                                            }
                                                        }
                                                    }
                                                }
                                                // These tests are separate ifs, not an else-if
                                                // chain, so each property element is checked against
                                                // all of them using the scratch values just read
                                                // from it.
                                                if (CurrentElementName == StringTable.Strings.Lookup(141672) && currentAttributeValue == StringTable.Strings.Lookup(141682))
                                                {
                                                    // The sample rate is parsed as a double and stored
                                                    // unscaled, unlike the times in ParseClip.
                                                    clip.SampleRate = HelperMethods.ConvertStringToDouble(currentNodeValue);
                                                }
                                                if (CurrentElementName == StringTable.Strings.Lookup(141706) && currentAttributeValue == StringTable.Strings.Lookup(141716))
                                                {
                                                    // Convert.ToInt32 throws on an empty or non-numeric
                                                    // Value, which makes the whole clip null, so
                                                    // ParseClip stores none.
                                                    clip.Kind = Convert.ToInt32(currentNodeValue);
                                                }
                                                if (CurrentElementName == StringTable.Strings.Lookup(141776) && currentAttributeValue == StringTable.Strings.Lookup(141786))
                                                {
                                                    // Parsed the same way as the kind, with the same
                                                    // failure on empty text.
                                                    clip.BitDepth = Convert.ToInt32(currentNodeValue);
                                                }
                                                if (CurrentElementName == StringTable.Strings.Lookup(141806) && currentAttributeValue == StringTable.Strings.Lookup(141820))
                                                {
                                                    // Channel count, parsed like the two fields above.
                                                    clip.Channels = Convert.ToInt32(currentNodeValue);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The clip is returned even if no expected element was found; it then holds only
                // default values.
                return clip;
            }
            catch (Exception ex)
            {
                // Any failure discards the partly filled clip; ParseClip then adds nothing to
                // importedTimedEvents and keeps its own FilePath.
                Fire_WriteLog(this, "Method Error: doParseCurvePoint()\n", true);
                Fire_WriteLog(this, ex.Message, true);
                return null;
            }
        }

        #endregion


    }
}
