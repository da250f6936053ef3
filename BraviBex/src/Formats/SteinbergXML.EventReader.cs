/*
 * Reads audio events for one track from an XML project tree through XPathNavigator iterators,
 * turning nested elements into AudioEventInfo, AudioClip and AutomationEvent objects.
 * ParseTrackEvents walks a track's children to find event containers and hands each event node to
 * ParseTrackEvent. ParseTrackEvent fills one event, calls ParseAudioClip for its clip element and
 * ReadAutomationLane for fade elements, and calls itself for nested parts. Results are not
 * returned as a tree but appended to the shared lists audioEventInfos, audioClips and
 * automationEvents, linked by numeric ids read from id attributes. Each method catches its own
 * exceptions, logs them through Fire_WriteLog and stops reading its node.
 */
using BraviBex.Model;
using System;
using System.Net;
using System.Xml.XPath;

namespace BraviBex.Formats
{
    public partial class SteinbergXML : Project
    {
        /// <summary>
        /// Walks the track node's child elements in document order. The start and length elements
        /// only set local values, so an event picks them up only if they appear before the
        /// container holding it; events found earlier see 0. Each accepted event gets the track's
        /// name and index and the id of its event element, and is then added to audioEventInfos.
        /// Null results from ParseTrackEvent are skipped.
        /// </summary>
        private void ParseTrackEvents(XPathNodeIterator PTChildren, SteinbergXML.AudioTrackInfo CurrTrack)
        {
            SteinbergXML.AudioEventInfo eventInfo = new SteinbergXML.AudioEventInfo();
            // Holds the last start value seen among the track's children, added to each event's
            // own start after ParseTrackEvent has made it non-negative and scaled it by 1000; for
            // example an event start of "0.5" becomes 500, and with EventStart 2 the event ends at
            // 502.
            double EventStart = 0d;
            // Unlike the start, this value replaces the length the event read for itself, so each
            // event takes the last length seen before it among the track's children.
            double EventLength = 0d;
            try
            {
                XPathNodeIterator childNodes = PTChildren.Current.SelectChildren(XPathNodeType.Element);
                while ((childNodes.MoveNext()))
                {
                    string elementName;
                    string firstKey;
                    string value;
                    string secondKey;
                    string id;
                    // Elements without attributes get all-empty fields, including the name, so
                    // they match no branch below and their children are never visited.
                    if (childNodes.Current.HasAttributes)
                    {
                        elementName = childNodes.Current.Name.ToLower();
                        // Attribute values are upper-cased and element names lower-cased before
                        // comparing, so the looked-up constants only match when written in that
                        // case; GetAttribute with an empty namespace returns an empty string when
                        // the attribute is missing.
                        firstKey = childNodes.Current.GetAttribute(StringTable.Strings.Lookup(138188), "").ToUpper();
                        value = childNodes.Current.GetAttribute(StringTable.Strings.Lookup(138200), "");
                        secondKey = childNodes.Current.GetAttribute(StringTable.Strings.Lookup(138214), "").ToUpper();
                        id = childNodes.Current.GetAttribute(StringTable.Strings.Lookup(138228), "");
                    }
                    else
                    {
                        elementName = string.Empty;
                        firstKey = string.Empty;
                        value = string.Empty;
                        secondKey = string.Empty;
                        id = string.Empty;
                    }

                    // The three branches are exclusive; the third tests the second key rather than
                    // the first, and only it descends into children.
                    if (elementName == StringTable.Strings.Lookup(138236) && firstKey == StringTable.Strings.Lookup(138250))
                    {
                        EventStart = HelperMethods.ConvertStringToDouble(value);
                    }
                    else if (elementName == StringTable.Strings.Lookup(138264) && firstKey == StringTable.Strings.Lookup(138278))
                    {
                        EventLength = HelperMethods.ConvertStringToDouble(value);
                    }
                    else if (elementName == StringTable.Strings.Lookup(138294) && secondKey == StringTable.Strings.Lookup(138304))
                    {
                        string innerElementName, innerFirstKey, innerValue, innerSecondKey, innerId;
                        XPathNodeIterator innerNodes = childNodes.Current.SelectChildren(XPathNodeType.Element);
                        // Each inner element is checked as either the file-path element or the
                        // list of events; any other inner element is ignored.
                        while ((innerNodes.MoveNext()))
                        {
                            innerElementName = innerNodes.Current.Name.ToLower();
                            if ((innerNodes.Current.HasAttributes))
                            {
                                innerFirstKey = innerNodes.Current.GetAttribute(StringTable.Strings.Lookup(138328), "").ToUpper();
                                innerValue = innerNodes.Current.GetAttribute(StringTable.Strings.Lookup(138340), "");
                                innerSecondKey = innerNodes.Current.GetAttribute(StringTable.Strings.Lookup(138354), "").ToUpper();
                                innerId = innerNodes.Current.GetAttribute(StringTable.Strings.Lookup(138368), "");
                            }
                            else
                            {
                                innerElementName = string.Empty;
                                innerFirstKey = string.Empty;
                                innerValue = string.Empty;
                                innerSecondKey = string.Empty;
                                innerId = string.Empty;
                            }
                            if (innerElementName == StringTable.Strings.Lookup(138376) && innerFirstKey == StringTable.Strings.Lookup(138392))
                            {
                                eventInfo.FilePath = innerValue;
                            }
                            else if (innerElementName == StringTable.Strings.Lookup(138404) && innerFirstKey == StringTable.Strings.Lookup(138416))
                            {
                                XPathNodeIterator eventNodes = innerNodes.Current.SelectChildren(XPathNodeType.Element);
                                string eventElementName = string.Empty;
                                while ((eventNodes.MoveNext()))
                                {
                                    eventElementName = eventNodes.Current.Name.ToLower();
                                    string eventFirstKey, eventValue, eventSecondKey, eventId;
                                    if ((eventNodes.Current.HasAttributes))
                                    {
                                        eventFirstKey = eventNodes.Current.GetAttribute(StringTable.Strings.Lookup(138432), "").ToUpper();
                                        eventValue = eventNodes.Current.GetAttribute(StringTable.Strings.Lookup(138444), "");
                                        eventSecondKey = eventNodes.Current.GetAttribute(StringTable.Strings.Lookup(138458), "").ToUpper();
                                        eventId = eventNodes.Current.GetAttribute(StringTable.Strings.Lookup(138472), "");
                                    }
                                    else
                                    {
                                        // Clearing the name here as well keeps attribute-less
                                        // children from passing the event test below.
                                        eventElementName = string.Empty;
                                        eventFirstKey = string.Empty;
                                        eventValue = string.Empty;
                                        eventSecondKey = string.Empty;
                                        eventId = string.Empty;
                                    }

                                    if (eventElementName == StringTable.Strings.Lookup(138480) && eventSecondKey == StringTable.Strings.Lookup(138490))
                                    {
                                        // eventInfo is replaced for every event found, so the
                                        // instance created at the top of the method keeps only a
                                        // file path that no later event uses.
                                        eventInfo = ParseTrackEvent(eventNodes);
                                        if (eventInfo != null)
                                        {
                                            // Adding rather than assigning keeps the event's own
                                            // scaled start and shifts it by the track-level start.
                                            eventInfo.Start += EventStart;
                                            eventInfo.Length = EventLength;
                                            eventInfo.Name = CurrTrack.Name;
                                            eventInfo.TrackNr = CurrTrack.Index;
                                            // The id read from the event element replaces the id
                                            // ParseTrackEvent set from the children it walked.
                                            eventInfo.Id = HelperMethods.ConvertStringToLong(eventId);
                                            audioEventInfos.Add(eventInfo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the walk over the track: events already added to
                // audioEventInfos stay there and the remaining children are not read.
                Fire_WriteLog(this, StringTable.Strings.Lookup(138516), true);
                Fire_WriteLog(this, ex.Message, true);
            }
        }

        /// <summary>
        /// Builds one event from the children of the iterator's current node, choosing a branch
        /// from each child's name and first key. Fields are filled in document order, so a later
        /// matching child overwrites an earlier one. Clips and fades are appended to their lists,
        /// and nested parts to audioEventInfos, as they are found and before this event is
        /// returned. They stay there even if a later child throws and the method returns null.
        /// </summary>
        private SteinbergXML.AudioEventInfo ParseTrackEvent(XPathNodeIterator PTChildren)
        {
            string elementName = string.Empty;
            string firstKey = string.Empty;
            string value = string.Empty;
            string secondKey = string.Empty;
            string id = string.Empty;
            try
            {
                SteinbergXML.AudioEventInfo eventInfo = new SteinbergXML.AudioEventInfo();
                // Index comes from the list size on entry, before this event or any nested part is
                // added; with 4 events already stored the new event gets 5.
                eventInfo.Index = audioEventInfos.Count + 1;
                XPathNodeIterator childNodes = PTChildren.Current.SelectChildren(XPathNodeType.Element);
                while ((childNodes.MoveNext()))
                {
                    // Resetting here keeps a previous child's key and value from leaking into a
                    // child that has none; the name is still taken from an attribute-less child,
                    // but it cannot match with an empty key.
                    firstKey = string.Empty;
                    value = string.Empty;
                    elementName = childNodes.Current.Name.ToLower();
                    if ((childNodes.Current.HasAttributes))
                    {
                        firstKey = childNodes.Current.GetAttribute(StringTable.Strings.Lookup(138590), "").ToUpper();
                        value = childNodes.Current.GetAttribute(StringTable.Strings.Lookup(138602), "");
                        secondKey = childNodes.Current.GetAttribute(StringTable.Strings.Lookup(138616), "").ToUpper();
                        id = childNodes.Current.GetAttribute(StringTable.Strings.Lookup(138630), "");
                    }
                    else
                    {
                        firstKey = string.Empty;
                        value = string.Empty;
                        secondKey = string.Empty;
                        id = string.Empty;
                    }

                    // Id is reassigned for every child, so it ends up from the last child's id
                    // attribute, or from whatever ConvertStringToLong gives for an empty string;
                    // for top-level events ParseTrackEvents replaces it afterwards.
                    eventInfo.Id = HelperMethods.ConvertStringToLong(id);

                    if (elementName == StringTable.Strings.Lookup(138638) && firstKey == StringTable.Strings.Lookup(138652))
                    {
                        // The start is made non-negative, multiplied by 1000 and rounded to 9
                        // decimal places; for example "-0.0125" becomes 0.0125 and then 12.5, with
                        // the rounding removing small floating-point error left by the
                        // multiplication.
                        eventInfo.Start = Math.Abs(HelperMethods.ConvertStringToDouble(value));
                        eventInfo.Start *= 1000;
                        eventInfo.Start = Math.Round(eventInfo.Start, 9);
                    }
                    else if (elementName == StringTable.Strings.Lookup(138666) && firstKey == StringTable.Strings.Lookup(138680))
                    {
                        // For top-level events this length is later replaced by the track-level
                        // length in ParseTrackEvents; nested parts keep the value read here.
                        eventInfo.Length = HelperMethods.ConvertStringToDouble(value);
                    }
                    else if (elementName == StringTable.Strings.Lookup(138696) && firstKey == StringTable.Strings.Lookup(138710))
                    {
                        // Offset is stored as read, without the sign change or scaling applied to
                        // the start.
                        eventInfo.Offset = HelperMethods.ConvertStringToDouble(value);
                    }
                    else if (elementName == StringTable.Strings.Lookup(138726) && firstKey == StringTable.Strings.Lookup(138740))
                    {
                    }
                    else if (elementName == StringTable.Strings.Lookup(138762) && firstKey == StringTable.Strings.Lookup(138772))
                    {
                        // Convert.ToInt32 throws on an empty or non-numeric value, which sends
                        // control to the catch and makes the whole event null; the Mode and
                        // enabled-flag branches behave the same way.
                        eventInfo.Channel = Convert.ToInt32(value);
                    }
                    else if (elementName == StringTable.Strings.Lookup(138792) && firstKey == StringTable.Strings.Lookup(138802))
                    {
                        eventInfo.Mode = Convert.ToInt16(value);
                    }
                    else if (elementName == StringTable.Strings.Lookup(138822) && firstKey == StringTable.Strings.Lookup(138836))
                    {
                        eventInfo.Gain = HelperMethods.ConvertStringToDouble(value);
                    }
                    else if (elementName == StringTable.Strings.Lookup(138852) && firstKey == StringTable.Strings.Lookup(138868))
                    {
                        // With decodeHtml set, HTML entities in the value are decoded, so
                        // "a&amp;b" becomes "a&b".
                        if (!decodeHtml) eventInfo.FilePath = value;
                        else eventInfo.FilePath = WebUtility.HtmlDecode(value);
                    }
                    else if (elementName == StringTable.Strings.Lookup(138894) && firstKey == StringTable.Strings.Lookup(138904))
                    {
                        // The clip link comes from this element's id attribute, and the parsed
                        // clip is given the same id so that the event's AudioFileId and the clip's
                        // Id agree.
                        eventInfo.AudioFileId = HelperMethods.ConvertStringToLong(id);
                        if ((childNodes.Current.HasChildren))
                        {
                            SteinbergXML.AudioClip CurrAudioClip = ParseAudioClip(childNodes);
                            if (CurrAudioClip != null)
                            {
                                CurrAudioClip.Id = eventInfo.AudioFileId;

                                // The clip name fills in the path only if no path element has been
                                // seen yet; a path element that appears later still overwrites it.
                                if (eventInfo.FilePath == null || eventInfo.FilePath == string.Empty)
                                    eventInfo.FilePath = CurrAudioClip.Name;

                                // A null clip is not added, but AudioFileId stays set on the
                                // event.
                                audioClips.Add(CurrAudioClip);
                            }
                        }
                    }
                    else if (elementName == StringTable.Strings.Lookup(138926) && firstKey == StringTable.Strings.Lookup(138936))
                    {
                        // The flags are parsed as a double and tested bit by bit through a
                        // conversion to long. A missing attribute gives the
                        // same result as whatever ConvertStringToDouble returns for an empty
                        // string.
                        double FlagValue = HelperMethods.ConvertStringToDouble(value);

                        // The flag value is tested for the mute bits 16384, 64 and 8. Each one
                        // found is subtracted, leaving the other bits. For example,
                        // 16456 = 16384 + 64 + 8 sets IsMuted and leaves 0.
                        if (((long)FlagValue & 16384) != 0)
                        {
                            eventInfo.IsMuted = true;
                            FlagValue -= 16384;
                        }

                        if (((long)FlagValue & 64) != 0)
                        {
                            eventInfo.IsMuted = true;
                            FlagValue -= 64;
                        }

                        if (((long)FlagValue & 8) != 0)
                        {
                            eventInfo.IsMuted = true;
                            FlagValue -= 8;
                        }

                        // Locked is set when bit 2 is present. For example, 16386 gives muted and
                        // locked.
                        if (((long)FlagValue & 2) != 0)
                        {
                            eventInfo.IsLocked = true;
                        }
                    }
                    else if (elementName == StringTable.Strings.Lookup(138950) && firstKey == StringTable.Strings.Lookup(138960))
                    {
                        // Fade-in and fade-out are handled alike: the id attribute is stored on
                        // the event and on the automation event read from the element's children,
                        // which is appended to automationEvents only when the result is not null.
                        eventInfo.FadeInId = HelperMethods.ConvertStringToLong(id);
                        if ((childNodes.Current.HasChildren))
                        {
                            SteinbergXML.AutomationEvent CurrFadeIn = ReadAutomationLane(childNodes);
                            if (CurrFadeIn != null)
                            {
                                CurrFadeIn.Id = eventInfo.FadeInId;
                                automationEvents.Add(CurrFadeIn);
                            }
                        }
                    }
                    else if (elementName == StringTable.Strings.Lookup(138976) && firstKey == StringTable.Strings.Lookup(138986))
                    {
                        eventInfo.FadeOutId = HelperMethods.ConvertStringToLong(id);
                        if ((childNodes.Current.HasChildren))
                        {
                            SteinbergXML.AutomationEvent CurrFadeOut = ReadAutomationLane(childNodes);
                            if (CurrFadeOut != null)
                            {
                                CurrFadeOut.Id = eventInfo.FadeOutId;
                                automationEvents.Add(CurrFadeOut);
                            }
                        }
                    }
                    else if (elementName == StringTable.Strings.Lookup(139004) && firstKey == StringTable.Strings.Lookup(139014))
                    {
                        // Only a value of exactly 2 disables the event; any other number leaves
                        // IsEnabled as it was, and an empty or non-numeric value aborts the event
                        // through the catch.
                        int FlagValue = Convert.ToInt32(value);
                        if (FlagValue == 2)
                            eventInfo.IsEnabled = false;
                    }
                    else if (elementName == StringTable.Strings.Lookup(139048) && firstKey == StringTable.Strings.Lookup(139064))
                    {
                        // Each matching child here is a nested event parsed by a recursive call to
                        // this method. This loop overwrites the shared elementName, firstKey,
                        // value, secondKey and id variables, and the outer loop reassigns them at
                        // the start of its next child.
                        XPathNodeIterator partNodes = childNodes.Current.SelectChildren(XPathNodeType.Element);
                        while ((partNodes.MoveNext()))
                        {
                            elementName = partNodes.Current.Name.ToLower();
                            if (partNodes.Current.HasAttributes)
                            {
                                firstKey = partNodes.Current.GetAttribute(StringTable.Strings.Lookup(139110), "").ToUpper();
                                value = partNodes.Current.GetAttribute(StringTable.Strings.Lookup(139122), "");
                                secondKey = partNodes.Current.GetAttribute(StringTable.Strings.Lookup(139136), "").ToUpper();
                                id = partNodes.Current.GetAttribute(StringTable.Strings.Lookup(139150), "");
                            }
                            else
                            {
                                firstKey = string.Empty;
                                value = string.Empty;
                                secondKey = string.Empty;
                                id = string.Empty;
                            }
                            // All three tests must hold; the parent's Reference takes the part's
                            // id even when the part has no children and nothing is parsed.
                            if (elementName == StringTable.Strings.Lookup(139158) && secondKey == StringTable.Strings.Lookup(139168) && firstKey == StringTable.Strings.Lookup(139194))
                            {
                                eventInfo.Reference = HelperMethods.ConvertStringToLong(id);
                                if ((partNodes.Current.HasChildren))
                                {
                                    // The part is added to audioEventInfos before its parent,
                                    // which only the caller adds. It gets neither the track start
                                    // nor the track name and index that ParseTrackEvents applies
                                    // to top-level events.
                                    SteinbergXML.AudioEventInfo CurrPart = ParseTrackEvent(partNodes);
                                    if (CurrPart != null)
                                    {
                                        CurrPart.Id = HelperMethods.ConvertStringToLong(id);
                                        audioEventInfos.Add(CurrPart);
                                    }
                                }
                            }
                        }
                    }
                }

                return eventInfo;
            }
            catch (Exception ex)
            {
                // Returns null so the caller skips this event; clips, fades and parts appended
                // before the failure remain in their lists.
                Fire_WriteLog(this, StringTable.Strings.Lookup(139206), true);
                Fire_WriteLog(this, ex.Message, true);
                return null;
            }
        }

        /// <summary>
        /// Builds one clip from the children of the iterator's current node. It reads a name
        /// element, a file element carrying a size and with path and format children, and a format
        /// element whose nested properties give duration, sample rate, kind, bit depth and channel
        /// count. A conversion failure anywhere logs and returns null, so the whole clip is
        /// discarded.
        /// </summary>
        private SteinbergXML.AudioClip ParseAudioClip(XPathNodeIterator clipNode)
        {
            string elementName = string.Empty;
            string firstKey = string.Empty;
            string value = string.Empty;
            string secondKey = string.Empty;
            string secondValue = string.Empty;
            try
            {
                SteinbergXML.AudioClip clip = new SteinbergXML.AudioClip();
                XPathNodeIterator childNodes = clipNode.Current.SelectChildren(XPathNodeType.Element);
                while ((childNodes.MoveNext()))
                {
                    elementName = childNodes.Current.Name.ToLower();
                    if (childNodes.Current.HasAttributes)
                    {
                        firstKey = childNodes.Current.GetAttribute(StringTable.Strings.Lookup(139272), "").ToUpper();
                        value = childNodes.Current.GetAttribute(StringTable.Strings.Lookup(139284), "");
                    }
                    else
                    {
                        firstKey = string.Empty;
                        value = string.Empty;
                    }
                    if (elementName == StringTable.Strings.Lookup(139298) && firstKey == StringTable.Strings.Lookup(139314))
                    {
                        if (!decodeHtml) clip.Name = value;
                        else clip.Name = WebUtility.HtmlDecode(value);
                    }
                    else if (elementName == StringTable.Strings.Lookup(139326) && firstKey == StringTable.Strings.Lookup(139336))
                    {
                        XPathNodeIterator fileChildNodes = childNodes.Current.SelectChildren(XPathNodeType.Element);
                        // The size attribute is parsed only when present; a non-numeric value
                        // still makes Convert.ToInt64 throw and the clip is dropped.
                        if (childNodes.Current.HasAttributes)
                        {
                            string fileSize = childNodes.Current.GetAttribute(StringTable.Strings.Lookup(139348), "");
                            if (fileSize != string.Empty)
                            {
                                clip.Size = Convert.ToInt64(fileSize);
                            }
                        }
                        while ((fileChildNodes.MoveNext()))
                        {
                            elementName = fileChildNodes.Current.Name.ToLower();
                            if ((fileChildNodes.Current.HasAttributes))
                            {
                                firstKey = fileChildNodes.Current.GetAttribute(StringTable.Strings.Lookup(139356), "").ToUpper();
                                value = fileChildNodes.Current.GetAttribute(StringTable.Strings.Lookup(139368), "");
                            }
                            else
                            {
                                firstKey = string.Empty;
                                value = string.Empty;
                            }

                            // Only path and format children are read at this level, both
                            // HTML-decoded when decodeHtml is set.
                            if (elementName == StringTable.Strings.Lookup(139382) && firstKey == StringTable.Strings.Lookup(139398))
                            {
                                if (!decodeHtml) clip.Path = value;
                                else clip.Path = WebUtility.HtmlDecode(value);
                            }
                            else if (elementName == StringTable.Strings.Lookup(139410) && firstKey == StringTable.Strings.Lookup(139426))
                            {
                                if (!decodeHtml) clip.Format = value;
                                else clip.Format = WebUtility.HtmlDecode(value);
                            }
                        }
                    }
                    else if (elementName == StringTable.Strings.Lookup(139438) && firstKey == StringTable.Strings.Lookup(139448))
                    {
                        XPathNodeIterator formatNodes = childNodes.Current.SelectChildren(XPathNodeType.Element);
                        while ((formatNodes.MoveNext()))
                        {
                            elementName = formatNodes.Current.Name.ToLower();
                            if (formatNodes.Current.HasAttributes)
                            {
                                firstKey = formatNodes.Current.GetAttribute(StringTable.Strings.Lookup(139466), "").ToUpper();
                            }
                            else
                            {
                                firstKey = string.Empty;
                            }

                            if (elementName == StringTable.Strings.Lookup(139478) && firstKey == StringTable.Strings.Lookup(139490))
                            {
                                XPathNodeIterator formatInnerNodes = formatNodes.Current.SelectChildren(XPathNodeType.Element);
                                while ((formatInnerNodes.MoveNext()))
                                {
                                    elementName = formatInnerNodes.Current.Name.ToLower();
                                    // Attributes are read only for inner elements with the
                                    // expected name; for others the key and value are cleared so
                                    // that a previous element's key cannot match again.
                                    if (elementName == StringTable.Strings.Lookup(139514))
                                    {
                                        secondKey = formatInnerNodes.Current.GetAttribute(StringTable.Strings.Lookup(139524), "").ToUpper();
                                        secondValue = formatInnerNodes.Current.GetAttribute(StringTable.Strings.Lookup(139538), "");
                                    }
                                    else
                                    {
                                        secondKey = string.Empty;
                                        secondValue = string.Empty;
                                    }

                                    if (secondKey == StringTable.Strings.Lookup(139546))
                                    {
                                        // The duration comes from the element that passed the key
                                        // test, and its children are then read as the individual
                                        // properties.
                                        clip.Duration = HelperMethods.ConvertStringToLong(secondValue);
                                        XPathNodeIterator propertyNodes = formatInnerNodes.Current.SelectChildren(XPathNodeType.Element);
                                        while ((propertyNodes.MoveNext()))
                                        {
                                            elementName = propertyNodes.Current.Name.ToLower();
                                            if (propertyNodes.Current.HasAttributes)
                                            {
                                                firstKey = propertyNodes.Current.GetAttribute(StringTable.Strings.Lookup(139568), "").ToUpper();
                                                value = propertyNodes.Current.GetAttribute(StringTable.Strings.Lookup(139580), "");
                                                secondKey = propertyNodes.Current.GetAttribute(StringTable.Strings.Lookup(139594), "").ToUpper();
                                                secondValue = propertyNodes.Current.GetAttribute(StringTable.Strings.Lookup(139608), "");
                                            }
                                            else
                                            {
                                                // Attribute-less property nodes get empty keys and
                                                // so match none of the tests below.
                                                value = string.Empty;
                                                firstKey = string.Empty;
                                                secondKey = string.Empty;
                                                secondValue = string.Empty;
                                            }

                                            if (elementName == StringTable.Strings.Lookup(139616) && firstKey == StringTable.Strings.Lookup(139626))
                                            {
                                                // The size from this property is a fallback, used
                                                // only when the file element gave none and Size is
                                                // still 0.
                                                if (clip.Size == 0L)
                                                {
                                                    clip.Size = HelperMethods.ConvertStringToLong(secondValue);
                                                }
                                                // childNodes.Current is still the element matched by
                                                // the outer format branch, so this reads its direct
                                                // children again for path and format elements.
                                                // Values found here are stored without HTML decoding
                                                // and overwrite any path or format set earlier.
                                                if (childNodes.Current.HasChildren)
                                                {
                                                    XPathNodeIterator rescanNodes = childNodes.Current.SelectChildren(XPathNodeType.Element);
                                                    while ((rescanNodes.MoveNext()))
                                                    {
                                                        elementName = rescanNodes.Current.Name.ToLower();
                                                        if (rescanNodes.Current.HasAttributes)
                                                        {
                                                            firstKey = rescanNodes.Current.GetAttribute(StringTable.Strings.Lookup(139640), "").ToUpper();
                                                            value = rescanNodes.Current.GetAttribute(StringTable.Strings.Lookup(139652), "");
                                                        }
                                                        else
                                                        {
                                                            firstKey = string.Empty;
                                                            value = string.Empty;
                                                        }

                                                        if (elementName == StringTable.Strings.Lookup(139666) && firstKey == StringTable.Strings.Lookup(139682))
                                                        {
                                                            clip.Path = value;
                                                        }
                                                        else if (elementName == StringTable.Strings.Lookup(139694) && firstKey == StringTable.Strings.Lookup(139710))
                                                        {
                                                            clip.Format = value;
                                                        }
                                                    }
                                                }
                                            }
                                            // These tests are separate ifs, not an else chain, so
                                            // each property node is checked against all four; a
                                            // matching node with an empty or non-numeric value
                                            // makes Convert.ToInt32 throw and the clip becomes
                                            // null.
                                            if (elementName == StringTable.Strings.Lookup(139722) && firstKey == StringTable.Strings.Lookup(139732))
                                            {
                                                clip.SampleRate = HelperMethods.ConvertStringToDouble(value);
                                            }
                                            if (elementName == StringTable.Strings.Lookup(139756) && firstKey == StringTable.Strings.Lookup(139766))
                                            {
                                                clip.Kind = Convert.ToInt32(value);
                                            }
                                            if (elementName == StringTable.Strings.Lookup(139826) && firstKey == StringTable.Strings.Lookup(139836))
                                            {
                                                clip.BitDepth = Convert.ToInt32(value);
                                            }
                                            if (elementName == StringTable.Strings.Lookup(139856) && firstKey == StringTable.Strings.Lookup(139870))
                                            {
                                                clip.Channels = Convert.ToInt32(value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return clip;
            }
            catch (Exception ex)
            {
                // Returns null on any failure; ParseTrackEvent then leaves the clip out of
                // audioClips but keeps the event.
                Fire_WriteLog(this, StringTable.Strings.Lookup(140042), true);
                Fire_WriteLog(this, ex.Message, true);
                return null;
            }
        }
    }
}
