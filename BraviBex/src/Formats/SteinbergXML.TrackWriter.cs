/*
 * Writes the project's tracks as XML through a writer the caller supplies. Each track gets its
 * clip events and fades, a volume track with optional automation points, a track element and, if
 * it has pan points, a pan track and a pan channel. Element names, attribute names and most fixed
 * values come from StringTable lookups. Most ids are an id base passed in plus a clip, file or
 * track number, so ids stay distinct only if the caller's bases keep these sums apart; point ids
 * come from one running counter. Each clip written as a full event is marked so it is not written
 * as one again, and any exception is logged instead of thrown.
 */
using System;
using System.Xml;
using BraviBex.Model;
using System.IO;
using System.Windows.Forms;

namespace BraviBex.Formats
{
	public partial class SteinbergXML : Project
	{
		/// <summary>
		/// Output order per track is: clip events and fades, the volume track, the track element,
		/// then the pan track and pan channel. The eleven id bases are only added to, never
		/// changed, so the same clip or track number gives the same id wherever it is used. For
		/// example, fadeInIdBase + clip.Nr is written both for a standalone fade and for the fade
		/// nested in that clip's event. A track list with no entries writes nothing.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void WriteTracksXml(XmlWriter writer, long fadeInIdBase, long fadeOutIdBase, long fadeInLayoutIdBase, long fadeOutLayoutIdBase, long eventIdBase, long fileIdBase, long volumeTrackIdBase, long trackIdBase, long panChannelIdBase, long panTrackIdBase, long pointIdBase)
		{
			try
			{
				// Tracks are written in list order. trackIndex is the list position, point ids
				// come from a running counter, and track.Nr feeds track, volume and pan ids.
				long nextPointId = pointIdBase;
				// Only nextPointId carries state from one track to the next; every other id is
				// rebuilt from a base and a number, so the order of tracks does not affect them.
				for (int trackIndex = 0; trackIndex < TrackList.Count; trackIndex++)
				{
					Track track = TrackList[trackIndex];
					int clipIndex = 0;
					Clip clip, nextClip;
					// Clips are visited by list position, because an overlap needs the clip at
					// clipIndex + 1 next to the current one.
					for (; clipIndex < track.ClipCount; clipIndex++)
					{
						clip = track.ClipList[clipIndex];
						// A clip whose OMFEventNr is 1 gets no event element, only standalone fade
						// elements, and each one only if that fade is longer than zero. A fade of
						// exactly 0 ms writes nothing.
						if (clip.OMFEventNr == 1 && clip.FadeIn.Millis > 0d)
						{
							writer.WriteStartElement(StringTable.Strings.Lookup(150262));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150272), StringTable.Strings.Lookup(150286));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150304), Convert.ToString(fadeInIdBase + clip.Nr));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150312), StringTable.Strings.Lookup(150324));
							// The fade-in layout uses WriteScaledLayout and the fade-out layout
							// below uses WriteLayoutXml. Both get a layout id of
							// fadeInLayoutIdBase or fadeOutLayoutIdBase plus clip.Nr, along with
							// the fade's Id and Samples.
							WriteScaledLayout(writer, fadeInLayoutIdBase + clip.Nr, clip.FadeIn.Id, clip.FadeIn.Samples);
							writer.WriteEndElement();
						}
						if (clip.OMFEventNr == 1 && clip.FadeOut.Millis > 0d)
						{
							writer.WriteStartElement(StringTable.Strings.Lookup(150340));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150350), StringTable.Strings.Lookup(150364));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150384), Convert.ToString(fadeOutIdBase + clip.Nr));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150392), StringTable.Strings.Lookup(150404));
							WriteLayoutXml(writer, fadeOutLayoutIdBase + clip.Nr, clip.FadeOut.Id, clip.FadeOut.Samples);
							writer.WriteEndElement();
						}
						if (clip.OMFEventNr == 0)
						{
							writer.WriteStartElement(StringTable.Strings.Lookup(150422));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150432), StringTable.Strings.Lookup(150446));
							// The event id is eventIdBase + clip.Nr. The overlap reference further
							// down uses the same formula on the next clip, so it points at that
							// clip's event id.
							writer.WriteAttributeString(StringTable.Strings.Lookup(150472), Convert.ToString(eventIdBase + clip.Nr));
							writer.WriteStartElement(StringTable.Strings.Lookup(150480));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150494), StringTable.Strings.Lookup(150506));
							// EditInMillis is divided by 1000 before formatting, so an edit-in of
							// 1500 ms is written as 1.5.
							writer.WriteAttributeString(StringTable.Strings.Lookup(150520), HelperMethods.ConvertDoubleToString(clip.EditInMillis / 1000d));
							writer.WriteEndElement();
							writer.WriteStartElement(StringTable.Strings.Lookup(150534));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150548), StringTable.Strings.Lookup(150560));
							// DurationSamples and SourceInSamples go out unscaled, as sample
							// counts, while the edit-in value above is converted from
							// milliseconds.
							writer.WriteAttributeString(StringTable.Strings.Lookup(150576), HelperMethods.ConvertDoubleToString(clip.DurationSamples));
							writer.WriteEndElement();
							writer.WriteStartElement(StringTable.Strings.Lookup(150590));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150604), StringTable.Strings.Lookup(150616));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150632), HelperMethods.ConvertDoubleToString(clip.SourceInSamples));
							writer.WriteEndElement();
							writer.WriteStartElement(StringTable.Strings.Lookup(150646));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150660), StringTable.Strings.Lookup(150672));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150694), StringTable.Strings.Lookup(150708));
							writer.WriteEndElement();
							writer.WriteStartElement(StringTable.Strings.Lookup(150714));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150724), StringTable.Strings.Lookup(150736));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150756), StringTable.Strings.Lookup(150770));
							writer.WriteEndElement();
							writer.WriteStartElement(StringTable.Strings.Lookup(150776));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150786), StringTable.Strings.Lookup(150798));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150818), StringTable.Strings.Lookup(150832));
							writer.WriteEndElement();
							writer.WriteStartElement(StringTable.Strings.Lookup(150838));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150852), StringTable.Strings.Lookup(150864));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150880), StringTable.Strings.Lookup(150894));
							writer.WriteEndElement();
							writer.WriteStartElement(StringTable.Strings.Lookup(150900));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150916), StringTable.Strings.Lookup(150928));
							// The clip name is written through WriteString inside an attribute
							// started by hand, so the writer escapes the free text just as it
							// escapes any attribute value.
							writer.WriteStartAttribute(StringTable.Strings.Lookup(150954));
							writer.WriteString(clip.Name);
							writer.WriteEndAttribute();
							writer.WriteEndElement();
							writer.WriteStartElement(StringTable.Strings.Lookup(150968));
							writer.WriteAttributeString(StringTable.Strings.Lookup(150978), StringTable.Strings.Lookup(150990));
							// File references use the file's FileId, not the clip number. Every
							// clip that shares a file therefore writes the same id, fileIdBase +
							// FileId.
							writer.WriteAttributeString(StringTable.Strings.Lookup(151012), Convert.ToString(fileIdBase + clip.File.FileId));
							writer.WriteEndElement();
							writer.WriteStartElement(StringTable.Strings.Lookup(151020));
							writer.WriteAttributeString(StringTable.Strings.Lookup(151030), StringTable.Strings.Lookup(151042));
							writer.WriteAttributeString(StringTable.Strings.Lookup(151056), StringTable.Strings.Lookup(151070));
							writer.WriteEndElement();
							// Whenever OverlapOutMillis is positive, the code expects a following
							// clip at clipIndex + 1. If the list ends here, the index throws and
							// the catch block logs the error, leaving the elements already opened
							// as they are.
							if (clip.OverlapOutMillis > 0d)
							{
								nextClip = track.ClipList[clipIndex + 1];
								// Both pairs are compared after rounding to one decimal. For
								// example, an overlap of 250.04 and a fade of 250.0 both give
								// 250.0 and count as equal, while 250.0 against 200.0 differs. The
								// extra element is written if either the outgoing pair or the next
								// clip's incoming pair differs.
								if (Math.Round(clip.OverlapOutMillis, 1) != Math.Round(clip.FadeOut.Millis, 1) || Math.Round(nextClip.OverlapInMillis, 1) != Math.Round(nextClip.FadeIn.Millis, 1))
								{
									writer.WriteStartElement(StringTable.Strings.Lookup(151076));
									writer.WriteAttributeString(StringTable.Strings.Lookup(151086), StringTable.Strings.Lookup(151098));
									writer.WriteAttributeString(StringTable.Strings.Lookup(151132), StringTable.Strings.Lookup(151146));
									writer.WriteEndElement();
								}
							}
							// These fades are nested inside the event. They use the same ids and
							// layout calls as the standalone fades above, so a given clip.Nr
							// always maps to the same fade ids.
							if (clip.FadeIn.Millis > 0d)
							{
								writer.WriteStartElement(StringTable.Strings.Lookup(151152));
								writer.WriteAttributeString(StringTable.Strings.Lookup(151162), StringTable.Strings.Lookup(151176));
								writer.WriteAttributeString(StringTable.Strings.Lookup(151194), Convert.ToString(fadeInIdBase + clip.Nr));
								writer.WriteAttributeString(StringTable.Strings.Lookup(151202), StringTable.Strings.Lookup(151214));
								WriteScaledLayout(writer, fadeInLayoutIdBase + clip.Nr, clip.FadeIn.Id, clip.FadeIn.Samples);
								writer.WriteEndElement();
							}
							if (clip.FadeOut.Millis > 0d)
							{
								writer.WriteStartElement(StringTable.Strings.Lookup(151230));
								writer.WriteAttributeString(StringTable.Strings.Lookup(151240), StringTable.Strings.Lookup(151254));
								writer.WriteAttributeString(StringTable.Strings.Lookup(151274), Convert.ToString(fadeOutIdBase + clip.Nr));
								writer.WriteAttributeString(StringTable.Strings.Lookup(151282), StringTable.Strings.Lookup(151294));
								WriteLayoutXml(writer, fadeOutLayoutIdBase + clip.Nr, clip.FadeOut.Id, clip.FadeOut.Samples);
								writer.WriteEndElement();
							}
							// Each overlapping clip gets a child element that links it to the next
							// clip's event by eventIdBase + nextClip.Nr. This is written even when
							// the rounded comparison above found no difference.
							if (clip.OverlapOutMillis > 0d)
							{
								nextClip = track.ClipList[clipIndex + 1];
								writer.WriteStartElement(StringTable.Strings.Lookup(151312));
								writer.WriteAttributeString(StringTable.Strings.Lookup(151328), StringTable.Strings.Lookup(151340));
								writer.WriteStartElement(StringTable.Strings.Lookup(151386));
								writer.WriteAttributeString(StringTable.Strings.Lookup(151396), StringTable.Strings.Lookup(151408));
								writer.WriteAttributeString(StringTable.Strings.Lookup(151420), Convert.ToString(eventIdBase + nextClip.Nr));
								writer.WriteEndElement();
								writer.WriteEndElement();
							}
							// Closes the event element opened at the start of this branch. Every
							// child opened in between is closed before it, so the nesting balances
							// on each path through the branch.
							writer.WriteEndElement();
							clip.OMFEventNr = 2;
						}
					}
					// The volume track element is written for every track, with id
					// volumeTrackIdBase + track.Nr. Only its automation block depends on the track
					// having volume points.
					writer.WriteStartElement(StringTable.Strings.Lookup(151428));
					writer.WriteAttributeString(StringTable.Strings.Lookup(151438), StringTable.Strings.Lookup(151452));
					writer.WriteAttributeString(StringTable.Strings.Lookup(151482), Convert.ToString(volumeTrackIdBase + track.Nr));
					writer.WriteStartElement(StringTable.Strings.Lookup(151490));
					writer.WriteAttributeString(StringTable.Strings.Lookup(151506), StringTable.Strings.Lookup(151518));
					writer.WriteAttributeString(StringTable.Strings.Lookup(151530), "");
					writer.WriteEndElement();
					writer.WriteStartElement(StringTable.Strings.Lookup(151544));
					writer.WriteAttributeString(StringTable.Strings.Lookup(151560), StringTable.Strings.Lookup(151572));
					writer.WriteStartElement(StringTable.Strings.Lookup(151588));
					writer.WriteAttributeString(StringTable.Strings.Lookup(151598), StringTable.Strings.Lookup(151610));
					writer.WriteAttributeString(StringTable.Strings.Lookup(151622), StringTable.Strings.Lookup(151636));
					writer.WriteEndElement();
					writer.WriteStartElement(StringTable.Strings.Lookup(151642));
					writer.WriteAttributeString(StringTable.Strings.Lookup(151656), StringTable.Strings.Lookup(151668));
					writer.WriteAttributeString(StringTable.Strings.Lookup(151684), StringTable.Strings.Lookup(151698));
					writer.WriteEndElement();
					writer.WriteEndElement();
					int pointIndex;
					// When a track has no volume points, the automation block is left out and no
					// point ids are used, so the next track's points continue from the same
					// counter value.
					if (track.VolumePointCount > 0)
					{
						writer.WriteStartElement(StringTable.Strings.Lookup(151704));
						writer.WriteAttributeString(StringTable.Strings.Lookup(151716), StringTable.Strings.Lookup(151728));
						writer.WriteAttributeString(StringTable.Strings.Lookup(151744), StringTable.Strings.Lookup(151756));
						pointIndex = 0;
						for (; pointIndex < track.VolumePointCount; pointIndex++)
						{
							VolumePoint volumePoint = track.VolumePointList[pointIndex];
							writer.WriteStartElement(StringTable.Strings.Lookup(151766));
							writer.WriteAttributeString(StringTable.Strings.Lookup(151776), StringTable.Strings.Lookup(151790));
							// Point ids are taken from one counter that starts at pointIdBase and
							// is shared by volume and pan points on all tracks, so every point
							// gets its own id.
							writer.WriteAttributeString(StringTable.Strings.Lookup(151816), Convert.ToString(nextPointId++));
							writer.WriteStartElement(StringTable.Strings.Lookup(151824));
							writer.WriteAttributeString(StringTable.Strings.Lookup(151838), StringTable.Strings.Lookup(151850));
							// The position is MixPositionInSamples divided by SampleRate. For
							// example, 96000 samples at a SampleRate of 48000 is written as 2.
							writer.WriteAttributeString(StringTable.Strings.Lookup(151864), HelperMethods.ConvertDoubleToString(volumePoint.MixPositionInSamples / SampleRate));
							writer.WriteEndElement();
							writer.WriteStartElement(StringTable.Strings.Lookup(151878));
							writer.WriteAttributeString(StringTable.Strings.Lookup(151892), StringTable.Strings.Lookup(151904));
							// The stored fader value goes through FromFaderVolume before
							// formatting, so the written level is that method's result, not the
							// raw Value.
							writer.WriteAttributeString(StringTable.Strings.Lookup(151918), HelperMethods.ConvertDoubleToString(FromFaderVolume(volumePoint.Value)));
							writer.WriteEndElement();
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
					// Closes the volume track element opened before its first child, whether or
					// not an automation block was written.
					writer.WriteEndElement();
					writer.WriteStartElement(StringTable.Strings.Lookup(151932));
					writer.WriteAttributeString(StringTable.Strings.Lookup(151942), StringTable.Strings.Lookup(151956));
					// The track element's id is trackIdBase + track.Nr, the same number that sets
					// this track's volume, pan track and pan channel ids.
					writer.WriteAttributeString(StringTable.Strings.Lookup(151992), Convert.ToString(trackIdBase + track.Nr));
					writer.WriteStartElement(StringTable.Strings.Lookup(152000));
					writer.WriteAttributeString(StringTable.Strings.Lookup(152010), StringTable.Strings.Lookup(152022));
					writer.WriteAttributeString(StringTable.Strings.Lookup(152056), StringTable.Strings.Lookup(152070));
					writer.WriteEndElement();
					writer.WriteStartElement(StringTable.Strings.Lookup(152076));
					writer.WriteAttributeString(StringTable.Strings.Lookup(152092), StringTable.Strings.Lookup(152104));
					writer.WriteAttributeString(StringTable.Strings.Lookup(152130), "");
					writer.WriteEndElement();
					writer.WriteStartElement(StringTable.Strings.Lookup(152144));
					writer.WriteAttributeString(StringTable.Strings.Lookup(152154), StringTable.Strings.Lookup(152166));
					writer.WriteAttributeString(StringTable.Strings.Lookup(152190), StringTable.Strings.Lookup(152204));
					writer.WriteEndElement();
					writer.WriteStartElement(StringTable.Strings.Lookup(152210));
					writer.WriteAttributeString(StringTable.Strings.Lookup(152220), StringTable.Strings.Lookup(152232));
					writer.WriteAttributeString(StringTable.Strings.Lookup(152244), StringTable.Strings.Lookup(152258));
					writer.WriteEndElement();
					writer.WriteStartElement(StringTable.Strings.Lookup(152264));
					writer.WriteAttributeString(StringTable.Strings.Lookup(152274), StringTable.Strings.Lookup(152286));
					writer.WriteAttributeString(StringTable.Strings.Lookup(152300), StringTable.Strings.Lookup(152314));
					writer.WriteEndElement();
					writer.WriteEndElement();
					// The pan track and the pan channel after it are written only when the track
					// has pan points. Tracks with no pan points write neither element and use no
					// point ids.
					if (track.PanPointCount > 0)
					{
						writer.WriteStartElement(StringTable.Strings.Lookup(152320));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152330), StringTable.Strings.Lookup(152344));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152374), Convert.ToString(panTrackIdBase + track.Nr));
						writer.WriteStartElement(StringTable.Strings.Lookup(152382));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152398), StringTable.Strings.Lookup(152410));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152422), "");
						writer.WriteEndElement();
						writer.WriteStartElement(StringTable.Strings.Lookup(152436));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152452), StringTable.Strings.Lookup(152464));
						writer.WriteStartElement(StringTable.Strings.Lookup(152480));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152490), StringTable.Strings.Lookup(152502));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152514), StringTable.Strings.Lookup(152528));
						writer.WriteEndElement();
						writer.WriteStartElement(StringTable.Strings.Lookup(152534));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152548), StringTable.Strings.Lookup(152560));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152576), StringTable.Strings.Lookup(152590));
						writer.WriteEndElement();
						writer.WriteEndElement();
						writer.WriteStartElement(StringTable.Strings.Lookup(152596));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152608), StringTable.Strings.Lookup(152620));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152636), StringTable.Strings.Lookup(152648));
						pointIndex = 0;
						for (; pointIndex < track.PanPointCount; pointIndex++)
						{
							PanPoint panPoint = track.PanPointList[pointIndex];
							writer.WriteStartElement(StringTable.Strings.Lookup(152658));
							writer.WriteAttributeString(StringTable.Strings.Lookup(152668), StringTable.Strings.Lookup(152682));
							writer.WriteAttributeString(StringTable.Strings.Lookup(152708), Convert.ToString(nextPointId++));
							writer.WriteStartElement(StringTable.Strings.Lookup(152716));
							writer.WriteAttributeString(StringTable.Strings.Lookup(152730), StringTable.Strings.Lookup(152742));
							// Unlike the volume position, this quotient is formatted with
							// Convert.ToString rather than HelperMethods.ConvertDoubleToString.
							writer.WriteAttributeString(StringTable.Strings.Lookup(152756), Convert.ToString(panPoint.MixPositionInSamples / SampleRate));
							writer.WriteEndElement();
							string panText = "";
							// Values of exactly 2, 1 and 0 are written as fixed strings from the
							// table. Any other value is mapped with (2 - Value) / 2; for example,
							// 0.5 gives 0.75 and 1.5 gives 0.25.
							if (panPoint.Value == 2d)
								panText = StringTable.Strings.Lookup(152770);
							else
								if (panPoint.Value == 1d)
								panText = StringTable.Strings.Lookup(152776);
							else
									if (panPoint.Value == 0d)
								panText = StringTable.Strings.Lookup(152786);
							else
							{
								double panValue = (2d - panPoint.Value) / 2d;
								panText = HelperMethods.ConvertDoubleToString(panValue);
							}
							writer.WriteStartElement(StringTable.Strings.Lookup(152792));
							writer.WriteAttributeString(StringTable.Strings.Lookup(152806), StringTable.Strings.Lookup(152818));
							writer.WriteAttributeString(StringTable.Strings.Lookup(152832), panText);
							writer.WriteEndElement();
							writer.WriteEndElement();
						}
						// The first end closes the pan point list and the second closes the pan
						// track. After that, the pan channel is written as a sibling at the same
						// level.
						writer.WriteEndElement();
						writer.WriteEndElement();
						writer.WriteStartElement(StringTable.Strings.Lookup(152846));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152856), StringTable.Strings.Lookup(152870));
						// The pan channel id is panChannelIdBase + track.Nr, a range apart from
						// the panTrackIdBase range used for the pan track.
						writer.WriteAttributeString(StringTable.Strings.Lookup(152906), Convert.ToString(panChannelIdBase + track.Nr));
						writer.WriteStartElement(StringTable.Strings.Lookup(152914));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152924), StringTable.Strings.Lookup(152936));
						writer.WriteAttributeString(StringTable.Strings.Lookup(152970), StringTable.Strings.Lookup(152984));
						writer.WriteEndElement();
						writer.WriteStartElement(StringTable.Strings.Lookup(152990));
						writer.WriteAttributeString(StringTable.Strings.Lookup(153006), StringTable.Strings.Lookup(153018));
						writer.WriteAttributeString(StringTable.Strings.Lookup(153044), "");
						writer.WriteEndElement();
						writer.WriteStartElement(StringTable.Strings.Lookup(153058));
						writer.WriteAttributeString(StringTable.Strings.Lookup(153068), StringTable.Strings.Lookup(153080));
						writer.WriteAttributeString(StringTable.Strings.Lookup(153104), StringTable.Strings.Lookup(153118));
						writer.WriteEndElement();
						writer.WriteStartElement(StringTable.Strings.Lookup(153124));
						writer.WriteAttributeString(StringTable.Strings.Lookup(153140), StringTable.Strings.Lookup(153152));
						writer.WriteStartElement(StringTable.Strings.Lookup(153172));
						writer.WriteAttributeString(StringTable.Strings.Lookup(153182), StringTable.Strings.Lookup(153194));
						// This element holds text content from the table instead of attribute
						// values only.
						writer.WriteString(StringTable.Strings.Lookup(153206));
						writer.WriteEndElement();
						writer.WriteEndElement();
						writer.WriteStartElement(StringTable.Strings.Lookup(153286));
						writer.WriteAttributeString(StringTable.Strings.Lookup(153296), StringTable.Strings.Lookup(153308));
						writer.WriteAttributeString(StringTable.Strings.Lookup(153320), StringTable.Strings.Lookup(153334));
						writer.WriteEndElement();
						writer.WriteStartElement(StringTable.Strings.Lookup(153340));
						writer.WriteAttributeString(StringTable.Strings.Lookup(153350), StringTable.Strings.Lookup(153362));
						writer.WriteAttributeString(StringTable.Strings.Lookup(153376), StringTable.Strings.Lookup(153390));
						writer.WriteEndElement();
						writer.WriteEndElement();
					}
				}
			}
			catch (System.Exception ex)
			{
				// The error is logged as two entries, a fixed message from the table and then the
				// exception's message, both with the flag set to true. The method then returns
				// normally without rethrowing.
				Fire_WriteLog(this, StringTable.Strings.Lookup(153396), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
	}
}
