/*
 * Reads the track-related parts of a project XML by walking XPath iterators over element children.
 * Each child is matched on its lowercased element name plus one uppercased attribute against
 * strings from StringTable. ReadTrack builds one AudioTrackInfo per track node and passes
 * sub-nodes on: to ReadTrackContent for events and markers, to ReadTrackDetails for mute, lock and
 * name, and to ReadEnvelopes, which uses ReadEnvelope and ReadPoints to build automation lanes.
 * Results go into the class-level lists audioTrackInfos, audioEventInfos, automationLaneInfos and
 * markers, and track.Index ties events, markers and lanes back to their track. Each method wraps
 * its body in try/catch and reports failures through Fire_WriteLog, so a bad subtree ends only the
 * loop of the method that hit it. ReadProjectInfo stands apart and turns one node's children into
 * an AudioClip.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using BraviBex.Model;
using System.Net;
 
namespace BraviBex.Formats
{
    public partial class SteinbergXML : Project
    {
        /// <summary>
        /// Parses the track node at XItrRoot.Current. Only a fresh child iterator from
        /// SelectChildren is moved here, so the caller's iterator stays where it was. Nested
        /// readers run as their children are met, so they store their results before the track
        /// itself is added to audioTrackInfos.
        /// </summary>
        void ReadTrack(XPathNodeIterator XItrRoot)
        {
            string strNodeName = string.Empty;
            string strNodeAttName = string.Empty;
            string strNodeAttType = string.Empty;
            string strNodeAttValue = string.Empty;
            string strNodeAttId = string.Empty;

            try
            {
                AudioTrackInfo track = new AudioTrackInfo();
                // Indexes are 1-based and follow insertion order: with two tracks already stored,
                // the new one gets 3. The count is read before this track is added, so every
                // nested reader below tags its output with the index this track will end up with.
                track.Index = audioTrackInfos.Count + 1;
                // Asking for Element nodes skips text and comment children, so only elements are
                // visited, in document order.
                XPathNodeIterator Itr = XItrRoot.Current.SelectChildren(XPathNodeType.Element);

                while (Itr.MoveNext())
                {
                    // Element names are compared in lower case, and the name and value attributes
                    // in upper case, so those matches ignore case. The type and id attributes keep
                    // their original case and are used as data below.
                    strNodeName = Itr.Current.Name.ToLower();
                    if (Itr.Current.HasAttributes)
                    {
                        // GetAttribute with an empty namespace returns an empty string for an
                        // absent attribute, so a missing attribute behaves like an empty one in
                        // the comparisons below.
                        strNodeAttName = Itr.Current.GetAttribute(StringTable.Strings.Lookup(136162), "").ToUpper();
                        strNodeAttType = Itr.Current.GetAttribute(StringTable.Strings.Lookup(136174), "");
                        strNodeAttValue = Itr.Current.GetAttribute(StringTable.Strings.Lookup(136188), "").ToUpper();
                        strNodeAttId = Itr.Current.GetAttribute(StringTable.Strings.Lookup(136202), "");
                    }
                    else
                    {
                        // Clearing all four for an attribute-less child stops values left over
                        // from the previous child from matching or being parsed.
                        strNodeAttName = string.Empty;
                        strNodeAttType = string.Empty;
                        strNodeAttValue = string.Empty;
                        strNodeAttId = string.Empty;
                    }

                    // These checks run one after another for every child, not as an else-if chain.
                    // A later element matching the same pair overwrites the value set by an
                    // earlier one.
                    if (strNodeName == StringTable.Strings.Lookup(136234) && strNodeAttName == StringTable.Strings.Lookup(136248))
                    {
                        // The number is read from strNodeAttType and scaled by 1000, so a parsed
                        // 2.5 becomes 2500. Rounding to 9 decimals trims any binary rounding error
                        // that the multiply leaves past the ninth place.
                        track.Duration = HelperMethods.ConvertStringToDouble(strNodeAttType);
                        track.Duration *= 1000d;
                        track.Duration = Math.Round(track.Duration, 9);
                    }
                    // Gain goes through the same read, scale-by-1000 and round steps as the
                    // duration above.
                    if (strNodeName == StringTable.Strings.Lookup(136262) && strNodeAttName == StringTable.Strings.Lookup(136276))
                    {
                        track.Gain = HelperMethods.ConvertStringToDouble(strNodeAttType);
                        track.Gain *= 1000d;
                        track.Gain = Math.Round(track.Gain, 9);
                    }
                    // Pan uses the same three steps, so a parsed -0.25 ends up as -250.
                    if (strNodeName == StringTable.Strings.Lookup(136292) && strNodeAttName == StringTable.Strings.Lookup(136306))
                    {
                        track.Pan = HelperMethods.ConvertStringToDouble(strNodeAttType);
                        track.Pan *= 1000d;
                        track.Pan = Math.Round(track.Pan, 9);
                    }
                    // Unlike the three checks above, this pair is tested against the value
                    // attribute, not the name attribute. The start is then taken from the id
                    // attribute of the same child.
                    if (strNodeName == StringTable.Strings.Lookup(136322) && strNodeAttValue == StringTable.Strings.Lookup(136332))
                    {
                        track.Start = HelperMethods.ConvertStringToLong(strNodeAttId);
                        // ReadTrackContent copies track.Name into events and markers at the moment
                        // it runs. A name that ReadTrackDetails sets later, for a following
                        // sibling, reaches the track but not those records.
                        ReadTrackContent(Itr, track);
                    }
                    if (strNodeName == StringTable.Strings.Lookup(136354) && strNodeAttValue == StringTable.Strings.Lookup(136364))
                    {
                        // Only the index is passed, so envelope parsing cannot change the track;
                        // lanes link back to it through TrackNr.
                        ReadEnvelopes(Itr, track.Index);
                    }
                    if (strNodeName == StringTable.Strings.Lookup(136398) && strNodeAttValue == StringTable.Strings.Lookup(136408))
                    {
                        // ReadTrackDetails may overwrite a track.Name that ReadTrackContent set
                        // earlier, so whichever of the two runs last decides the name.
                        ReadTrackDetails(Itr, track);
                    }
                }
                // Reached only if the loop finishes without an exception. On failure the track is
                // dropped, while events, markers and lanes that nested readers already stored
                // under this index remain.
                audioTrackInfos.Add(track);
            }
            catch (Exception exp)
            {
                // Writes a looked-up text and then only the exception's Message. ReadTrackDetails
                // and ReadTrackContent log ToString() instead.
                Fire_WriteLog(this, StringTable.Strings.Lookup(136434), true);
                Fire_WriteLog(this, exp.Message, true);
            }
        }
        /// <summary>
        /// Sets IsMuted, IsLocked and Name on the given track from the children of a details node,
        /// and touches no shared list. A throw leaves the track with whatever was set before it.
        /// </summary>
        void ReadTrackDetails(XPathNodeIterator XItrRoot, AudioTrackInfo track)
        {
            string strNodeName = string.Empty;
            string strNodeAttName = string.Empty;
            string strNodeAttType = string.Empty;
            string strNodeAttValue = string.Empty;
            string strNodeAttId = string.Empty;

            try
            {
                XPathNodeIterator Itr = XItrRoot.Current.SelectChildren(XPathNodeType.Element);

                while (Itr.MoveNext())
                {
                    strNodeName = Itr.Current.Name.ToLower();
                    if (Itr.Current.HasAttributes)
                    {
                        strNodeAttName = Itr.Current.GetAttribute(StringTable.Strings.Lookup(136510), "").ToUpper();
                        strNodeAttType = Itr.Current.GetAttribute(StringTable.Strings.Lookup(136522), "");
                        strNodeAttValue = Itr.Current.GetAttribute(StringTable.Strings.Lookup(136536), "").ToUpper();
                        strNodeAttId = Itr.Current.GetAttribute(StringTable.Strings.Lookup(136550), "");
                    }
                    else
                    {
                        strNodeAttName = string.Empty;
                        strNodeAttType = string.Empty;
                        strNodeAttValue = string.Empty;
                        strNodeAttId = string.Empty;
                    }

                    if (strNodeName == StringTable.Strings.Lookup(136558) && strNodeAttName == StringTable.Strings.Lookup(136568))
                    {
                        // An absent or empty attribute leaves fxType at 0, which clears both flags
                        // below. Non-numeric text such as "x" makes Convert.ToInt32 throw; the
                        // catch handles it and the remaining children are not scanned.
                        int fxType = 0;
                        if (strNodeAttType != string.Empty)
                            fxType = Convert.ToInt32(strNodeAttType);

                        // The code is compared as an exact value, not as bits: 4 mutes, 2 locks,
                        // and anything else, 6 included, clears both. Every branch sets both
                        // flags, so this method never leaves a track both muted and locked.
                        if (fxType == 4)
                        {
                            track.IsMuted = true;
                            track.IsLocked = false;
                        }
                        else if (fxType == 2)
                        {
                            track.IsLocked = true;
                            track.IsMuted = false;
                        }
                        else
                        {
                            track.IsMuted = false;
                            track.IsLocked = false;
                        }
                    }
                    else if (strNodeName == StringTable.Strings.Lookup(136582) && strNodeAttName == StringTable.Strings.Lookup(136598))
                    {
                        // The name sits three element levels below the details node. Each level
                        // gets its own child iterator and overwrites the shared locals, which the
                        // outer loop re-reads at the top of its next pass.
                        XPathNodeIterator XItrRoot_003 = Itr.Current.SelectChildren(XPathNodeType.Element);
                        while (XItrRoot_003.MoveNext())
                        {
                            strNodeName = XItrRoot_003.Current.Name.ToLower();
                            if (XItrRoot_003.Current.HasAttributes)
                            {
                                strNodeAttName = XItrRoot_003.Current.GetAttribute(StringTable.Strings.Lookup(136634), "").ToUpper();
                                strNodeAttType = XItrRoot_003.Current.GetAttribute(StringTable.Strings.Lookup(136646), "");
                                strNodeAttValue = XItrRoot_003.Current.GetAttribute(StringTable.Strings.Lookup(136660), "").ToUpper();
                                strNodeAttId = XItrRoot_003.Current.GetAttribute(StringTable.Strings.Lookup(136674), "");
                            }
                            else
                            {
                                strNodeAttName = string.Empty;
                                strNodeAttType = string.Empty;
                                strNodeAttValue = string.Empty;
                                strNodeAttId = string.Empty;
                            }

                            if (strNodeName == StringTable.Strings.Lookup(136682) && strNodeAttName == StringTable.Strings.Lookup(136698))
                            {
                                XPathNodeIterator XItrRoot_004 = XItrRoot_003.Current.SelectChildren(XPathNodeType.Element);
                                while (XItrRoot_004.MoveNext())
                                {
                                    strNodeName = XItrRoot_004.Current.Name.ToLower();
                                    if (XItrRoot_004.Current.HasAttributes)
                                    {
                                        strNodeAttName = XItrRoot_004.Current.GetAttribute(StringTable.Strings.Lookup(136710), "").ToUpper();
                                        strNodeAttType = XItrRoot_004.Current.GetAttribute(StringTable.Strings.Lookup(136722), "");
                                        strNodeAttValue = XItrRoot_004.Current.GetAttribute(StringTable.Strings.Lookup(136736), "").ToUpper();
                                        strNodeAttId = XItrRoot_004.Current.GetAttribute(StringTable.Strings.Lookup(136750), "");
                                    }
                                    else
                                    {
                                        strNodeAttName = string.Empty;
                                        strNodeAttType = string.Empty;
                                        strNodeAttValue = string.Empty;
                                        strNodeAttId = string.Empty;
                                    }

                                    // The name comes from the type attribute in its original case.
                                    // If several matching elements exist, the last one read is
                                    // kept.
                                    if (strNodeName == StringTable.Strings.Lookup(136758) && strNodeAttName == StringTable.Strings.Lookup(136774))
                                    {
                                        // When decodeHtml is set, entity references are turned
                                        // back into characters, so "&amp;" becomes "&". Otherwise
                                        // the raw attribute text is kept.
                                        if (decodeHtml)
                                            track.Name = WebUtility.HtmlDecode(strNodeAttType);
                                        else
                                            track.Name = strNodeAttType;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // ToString() includes the exception type and stack trace, not just the message.
                Fire_WriteLog(this, StringTable.Strings.Lookup(136790), true);
                Fire_WriteLog(this, exp.ToString(), true);
            }
        }
        /// <summary>
        /// Collects the automation lanes of the track numbered trackNr from the children of an
        /// envelopes node and appends each lane to automationLaneInfos.
        /// </summary>
        void ReadEnvelopes(XPathNodeIterator XItrRoot, int trackNr)
        {
            string strNodeName = string.Empty;
            string strNodeAttName = string.Empty;
            string strNodeAttType = string.Empty;
            string strNodeAttValue = string.Empty;
            string strNodeAttId = string.Empty;

            try
            {
                XPathNodeIterator Itr = XItrRoot.Current.SelectChildren(XPathNodeType.Element);

                while (Itr.MoveNext())
                {
                    strNodeName = Itr.Current.Name.ToLower();
                    if (Itr.Current.HasAttributes)
                    {
                        // Only the name attribute decides a match at this level, so the other
                        // three attributes are not read here.
                        strNodeAttName = Itr.Current.GetAttribute(StringTable.Strings.Lookup(136856), "").ToUpper();
                    }
                    else
                    {
                        strNodeAttName = string.Empty;
                    }

                    // Only a matching container is entered. Its children are the candidate
                    // envelopes, chosen by the value attribute.
                    if (strNodeName == StringTable.Strings.Lookup(136868) && strNodeAttName == StringTable.Strings.Lookup(136880))
                    {
                        XPathNodeIterator Itr003 = Itr.Current.SelectChildren(XPathNodeType.Element);
                        while (Itr003.MoveNext())
                        {
                            strNodeName = Itr003.Current.Name.ToLower();
                            if (Itr.Current.HasAttributes)
                            {
                                strNodeAttName = Itr003.Current.GetAttribute(StringTable.Strings.Lookup(136896), "").ToUpper();
                                strNodeAttType = Itr003.Current.GetAttribute(StringTable.Strings.Lookup(136908), "");
                                strNodeAttValue = Itr003.Current.GetAttribute(StringTable.Strings.Lookup(136922), "").ToUpper();
                                strNodeAttId = Itr003.Current.GetAttribute(StringTable.Strings.Lookup(136936), "");
                            }
                            else
                            {
                                strNodeAttName = string.Empty;
                                strNodeAttType = string.Empty;
                                strNodeAttValue = string.Empty;
                                strNodeAttId = string.Empty;
                            }

                            if (strNodeName == StringTable.Strings.Lookup(136944) && strNodeAttValue == StringTable.Strings.Lookup(136954))
                            {
                                // ReadEnvelope returns null after logging a failure. Such a lane
                                // is dropped and the loop goes on with its siblings.
                                AutoTrackInfo lane = ReadEnvelope(Itr003);
                                if (lane != null)
                                {
                                    // ReadEnvelope has no track parameter, so the owning track
                                    // number is set here before the lane is stored.
                                    lane.TrackNr = trackNr;
                                    automationLaneInfos.Add(lane);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(137000), true);
                Fire_WriteLog(this, exp.Message, true);
            }
        }
        /// <summary>
        /// Builds one AutoTrackInfo from an envelope node. If anything throws, it returns null
        /// instead of a partly filled lane.
        /// </summary>
        AutoTrackInfo ReadEnvelope(XPathNodeIterator XItrRoot)
        {
            string strNodeName = string.Empty;
            string strNodeAttName = string.Empty;
            string strNodeAttType = string.Empty;
            string strNodeAttValue = string.Empty;
            string strNodeAttId = string.Empty;

            try
            {
                AutoTrackInfo automationPart = new AutoTrackInfo();
                XPathNodeIterator Itr = XItrRoot.Current.SelectChildren(XPathNodeType.Element);

                while (Itr.MoveNext())
                {
                    strNodeName = Itr.Current.Name.ToLower();
                    if (Itr.Current.HasAttributes)
                    {
                        strNodeAttName = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137074), "").ToUpper();
                        strNodeAttType = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137086), "");
                        strNodeAttValue = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137100), "").ToUpper();
                        strNodeAttId = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137114), "");
                    }
                    else
                    {
                        strNodeAttName = string.Empty;
                        strNodeAttType = string.Empty;
                        strNodeAttValue = string.Empty;
                        strNodeAttId = string.Empty;
                    }
                    // The else-if chain lets each child feed at most one field. The point list is
                    // matched on the value attribute, and the other three branches on the name
                    // attribute.
                    if (strNodeName == StringTable.Strings.Lookup(137122) && strNodeAttValue == StringTable.Strings.Lookup(137132))
                    {
                        List<AutomationPoint> automationPoints = ReadPoints(Itr);
                        // This branch and the next both set NodeId from the id attribute, so
                        // whichever matching child comes last in the document decides the value.
                        automationPart.NodeId = HelperMethods.ConvertStringToLong(strNodeAttId);
                        // AddRange appends, so two point-list children would merge their points
                        // into one Events list in document order.
                        automationPart.Events.AddRange(automationPoints);
                    }
                    else if (strNodeName == StringTable.Strings.Lookup(137162) && strNodeAttName == StringTable.Strings.Lookup(137172))
                    {
                        automationPart.NodeId = HelperMethods.ConvertStringToLong(strNodeAttId);
                    }
                    else if (strNodeName == StringTable.Strings.Lookup(137184) && strNodeAttName == StringTable.Strings.Lookup(137194))
                    {
                        automationPart.Start = HelperMethods.ConvertStringToLong(strNodeAttId);
                    }
                    else if (strNodeName == StringTable.Strings.Lookup(137222) && strNodeAttName == StringTable.Strings.Lookup(137232))
                    {
                        // An empty or non-numeric type attribute makes Convert.ToInt32 throw. The
                        // whole lane is then discarded through the null return in the catch.
                        automationPart.Type = Convert.ToInt32(strNodeAttType);
                    }
                }
                return automationPart;
            }
            catch (Exception exp)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(137256), true);
                Fire_WriteLog(this, exp.Message, true);
                return null;
            }
        }
        /// <summary>
        /// Reads the points that sit two element levels below a matched container into
        /// AutomationPoint objects, in document order.
        /// </summary>
        List<AutomationPoint> ReadPoints(XPathNodeIterator XItrRoot)
        {
            string strNodeName = string.Empty;
            string strNodeAttName = string.Empty;
            string strNodeAttType = string.Empty;
            string strNodeAttValue = string.Empty;
            string strNodeAttId = string.Empty;

            // The list is created outside the try so the catch can return it. A failure midway
            // hands back the points read so far rather than null.
            List<AutomationPoint> bandPointList = new List<AutomationPoint>();

            try
            {
                XPathNodeIterator Itr = XItrRoot.Current.SelectChildren(XPathNodeType.Element);
                while (Itr.MoveNext())
                {
                    strNodeName = Itr.Current.Name.ToLower();

                    if (Itr.Current.HasAttributes)
                    {
                        strNodeAttName = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137342), "").ToUpper();
                    }
                    else
                    {
                        strNodeAttName = string.Empty;
                    }

                    if (strNodeName == StringTable.Strings.Lookup(137354) && strNodeAttName == StringTable.Strings.Lookup(137366))
                    {
                        XPathNodeIterator Itr003 = Itr.Current.SelectChildren(XPathNodeType.Element);
                        while (Itr003.MoveNext())
                        {
                            strNodeName = Itr003.Current.Name.ToLower();
                            if (Itr003.Current.HasAttributes)
                            {
                                strNodeAttName = Itr003.Current.GetAttribute(StringTable.Strings.Lookup(137382), "").ToUpper();
                                strNodeAttType = Itr003.Current.GetAttribute(StringTable.Strings.Lookup(137394), "");
                                strNodeAttValue = Itr003.Current.GetAttribute(StringTable.Strings.Lookup(137408), "").ToUpper();
                                strNodeAttId = Itr003.Current.GetAttribute(StringTable.Strings.Lookup(137422), "");
                            }
                            else
                            {
                                strNodeAttName = string.Empty;
                                strNodeAttType = string.Empty;
                                strNodeAttValue = string.Empty;
                                strNodeAttId = string.Empty;
                            }

                            if (strNodeName == StringTable.Strings.Lookup(137430) && strNodeAttValue == StringTable.Strings.Lookup(137440))
                            {
                                // A point is added even when none of its children match, leaving X
                                // and Y at their defaults.
                                AutomationPoint m_partPoint = new AutomationPoint();
                                XPathNodeIterator Itr004 = Itr003.Current.SelectChildren(XPathNodeType.Element);
                                while (Itr004.MoveNext())
                                {
                                    strNodeName = Itr004.Current.Name.ToLower();
                                    if (Itr004.Current.HasAttributes)
                                    {
                                        strNodeAttName = Itr004.Current.GetAttribute(StringTable.Strings.Lookup(137466), "").ToUpper();
                                        strNodeAttType = Itr004.Current.GetAttribute(StringTable.Strings.Lookup(137478), "");
                                        strNodeAttValue = Itr004.Current.GetAttribute(StringTable.Strings.Lookup(137492), "").ToUpper();
                                        strNodeAttId = Itr004.Current.GetAttribute(StringTable.Strings.Lookup(137506), "");
                                    }
                                    else
                                    {
                                        strNodeAttName = string.Empty;
                                        strNodeAttType = string.Empty;
                                        strNodeAttValue = string.Empty;
                                        strNodeAttId = string.Empty;
                                    }

                                    if (strNodeName == StringTable.Strings.Lookup(137514) && strNodeAttName == StringTable.Strings.Lookup(137528))
                                    {
                                        // X is scaled by 1000 like the track values but is not
                                        // rounded, so a parsed 0.5 becomes 500.
                                        m_partPoint.X = HelperMethods.ConvertStringToDouble(strNodeAttType);
                                        m_partPoint.X *= 1000d;
                                    }
                                    else if (strNodeName == StringTable.Strings.Lookup(137542) && strNodeAttName == StringTable.Strings.Lookup(137556))
                                    {
                                        // Y is stored as parsed, with no scaling.
                                        m_partPoint.Y = HelperMethods.ConvertStringToDouble(strNodeAttType);
                                    }
                                }
                                // Nothing here sorts the points or removes duplicates; they stay
                                // in the order read.
                                bandPointList.Add(m_partPoint);
                            }
                        }
                    }
                }

                return bandPointList;
            }
            catch (Exception exp)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(137570), true);
                Fire_WriteLog(this, exp.Message, true);
                return bandPointList;
            }
        }
        /// <summary>
        /// Builds an AudioClip whose Path and Format come from the type attribute of two kinds of
        /// child. A kind that is missing leaves its property as the constructor set it.
        /// </summary>
        AudioClip ReadProjectInfo(XPathNodeIterator XItrRoot)
        {
            string strNodeName = string.Empty;
            string strNodeAttName = string.Empty;
            string strNodeAttType = string.Empty;
            string strNodeAttValue = string.Empty;
            string strNodeAttId = string.Empty;

            try
            {
                AudioClip p_PartPoint = new AudioClip();
                XPathNodeIterator Itr = XItrRoot.Current.SelectChildren(XPathNodeType.Element);

                while (Itr.MoveNext())
                {
                    strNodeName = Itr.Current.Name.ToLower();
                    if (Itr.Current.HasAttributes)
                    {
                        strNodeAttName = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137640), "").ToUpper();
                        strNodeAttType = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137652), "");
                        strNodeAttValue = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137666), "").ToUpper();
                        strNodeAttId = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137680), "");
                    }
                    else
                    {
                        strNodeAttName = string.Empty;
                        strNodeAttType = string.Empty;
                        strNodeAttValue = string.Empty;
                        strNodeAttId = string.Empty;
                    }

                    if (strNodeName == StringTable.Strings.Lookup(137688) && strNodeAttName == StringTable.Strings.Lookup(137704))
                    {
                        // The text is stored as-is, with no HTML decoding, unlike the name in
                        // ReadTrackDetails.
                        p_PartPoint.Path = strNodeAttType;
                    }
                    else if (strNodeName == StringTable.Strings.Lookup(137716) && strNodeAttName == StringTable.Strings.Lookup(137732))
                    {
                        p_PartPoint.Format = strNodeAttType;
                    }
                }
                return p_PartPoint;
            }
            catch (Exception exp)
            {
                Fire_WriteLog(this, StringTable.Strings.Lookup(137780), true);
                Fire_WriteLog(this, exp.Message, true);
                // Null tells the caller that reading failed. A clip with unset fields comes back
                // when no child matched.
                return null;
            }
        }
        /// <summary>
        /// Walks a track's content node. It takes the track name, then reads events, markers and
        /// nested event lists from a container child into audioEventInfos and markers. track.Index
        /// must be set beforehand; track.Name is copied at the moment each record is made.
        /// </summary>
        void ReadTrackContent(XPathNodeIterator XItrRoot, AudioTrackInfo track)
        {
            string strNodeName = string.Empty;
            string strNodeAttName = string.Empty;
            string strNodeAttType = string.Empty;
            string strNodeAttValue = string.Empty;
            string strNodeAttId = string.Empty;

            try
            {
                XPathNodeIterator Itr = XItrRoot.Current.SelectChildren(XPathNodeType.Element);

                while (Itr.MoveNext())
                {
                    strNodeName = Itr.Current.Name.ToLower();
                    if (XItrRoot.Current.HasAttributes)
                    {
                        strNodeAttName = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137836), "").ToUpper();
                        strNodeAttType = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137848), "");
                        strNodeAttValue = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137862), "").ToUpper();
                        strNodeAttId = Itr.Current.GetAttribute(StringTable.Strings.Lookup(137876), "");
                    }
                    else
                    {
                        strNodeName = string.Empty;
                        strNodeAttName = string.Empty;
                        strNodeAttType = string.Empty;
                        strNodeAttValue = string.Empty;
                        strNodeAttId = string.Empty;
                    }

                    if (strNodeName == StringTable.Strings.Lookup(137884) && strNodeAttName == StringTable.Strings.Lookup(137900))
                    {
                        // The name is stored undecoded here, unlike the decodeHtml path in
                        // ReadTrackDetails.
                        track.Name = strNodeAttType;
                    }
                    else
                    {
                        if (strNodeName == StringTable.Strings.Lookup(137912) && strNodeAttName == StringTable.Strings.Lookup(137928))
                        {
                            // A child matching this pair is passed over without being entered.
                            continue;
                        }
                        if (strNodeName == StringTable.Strings.Lookup(137944) && strNodeAttName == StringTable.Strings.Lookup(137956))
                        {
                            XPathNodeIterator Itr002 = Itr.Current.SelectChildren(XPathNodeType.Element);
                            string subNodeName = string.Empty;

                            while (Itr002.MoveNext())
                            {
                                // The inner branches test subNodeName, the inner child's own
                                // lowercased name.
                                subNodeName = Itr002.Current.Name.ToLower();

                                if (Itr002.Current.HasAttributes)
                                {
                                    strNodeAttName = Itr002.Current.GetAttribute(StringTable.Strings.Lookup(137972), "").ToUpper();
                                    strNodeAttType = Itr002.Current.GetAttribute(StringTable.Strings.Lookup(137984), "");
                                    strNodeAttValue = Itr002.Current.GetAttribute(StringTable.Strings.Lookup(137998), "").ToUpper();
                                    strNodeAttId = Itr002.Current.GetAttribute(StringTable.Strings.Lookup(138012), "");
                                }
                                else
                                {
                                    strNodeName = string.Empty;
                                    strNodeAttName = string.Empty;
                                    strNodeAttType = string.Empty;
                                    strNodeAttValue = string.Empty;
                                    strNodeAttId = string.Empty;
                                }

                                if (subNodeName == StringTable.Strings.Lookup(138020) && strNodeAttValue == StringTable.Strings.Lookup(138030))
                                {
                                    // Only a non-null result from ParseTrackEvent is tagged and
                                    // stored.
                                    AudioEventInfo ab = ParseTrackEvent(Itr002);
                                    if (ab != null)
                                    {
                                        // The event takes the track's index and its current name.
                                        // Its Id comes from the container child's id attribute,
                                        // not from anything ParseTrackEvent read.
                                        ab.TrackNr = track.Index;
                                        ab.Name = track.Name;
                                        ab.Id = HelperMethods.ConvertStringToLong(strNodeAttId);
                                        audioEventInfos.Add(ab);
                                    }
                                }
                                else if (subNodeName == StringTable.Strings.Lookup(138056))
                                {
                                    // This branch matches on the element name alone. One
                                    // attribute, looked up separately, is parsed as a long into
                                    // EventId. Number reuses the track index, so all markers from
                                    // one track share that number.
                                    if (Itr002.Current.HasAttributes)
                                    {
                                        strNodeAttType = Itr002.Current.GetAttribute(StringTable.Strings.Lookup(138068), "");
                                        Marker2 To = new Marker2();
                                        To.EventId = HelperMethods.ConvertStringToLong(strNodeAttType);
                                        To.Number = track.Index;
                                        To.Name = track.Name;
                                        // markers may still be null when the first marker arrives,
                                        // so it is created on demand here.
                                        if (markers == null)
                                            markers = new List<Marker2>();

                                        markers.Add(To);
                                    }
                                }
                                else if (subNodeName == StringTable.Strings.Lookup(138082) && strNodeAttValue == StringTable.Strings.Lookup(138092))
                                {
                                    // Nested event lists get the whole track, and ParseTrackEvents
                                    // decides what they add.
                                    ParseTrackEvents(Itr002, track);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // The full exception text is logged. Records added before the throw stay in
                // audioEventInfos and markers.
                Fire_WriteLog(this, StringTable.Strings.Lookup(138126), true);
                Fire_WriteLog(this, exp.ToString(), true);
            }
        }
    }
}
