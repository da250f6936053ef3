/*
 * Writes the project's tracks and clips to a multitrack-session XML file and returns whether the
 * write succeeded. Save builds the target path, then opens an XmlWriter and writes one AudioStream
 * per entry in TrackList. Inside each stream it writes a list of AudioEvents, with fades and
 * crossfade links between overlapping clips. If the project has video tracks, a VideoStream block
 * follows. The helper writers WriteProjectInfo, WriteAudioFileEntries, WriteTracksXml and
 * WriteVideoBase then append their sections. Every numeric ID is one of the per-save base values
 * declared at the top plus a track, clip or file number, and the same bases are passed to the
 * helpers.
 */
using System;
using System.IO;
using System.Xml;
using BraviBex.Model;

namespace BraviBex.Formats
{
	public partial class SteinbergXML : Project
	{

		/// <summary>
		/// Returns true once the whole document has been written and flushed. Any exception is
		/// logged and returns false. The finally block closes the writer in both cases. As a side
		/// effect, the method sets Clip.OMFEventNr on every audio clip it visits, and those values
		/// remain on the model after Save returns.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool Save(String aFolder, String aFileName)
		{
		   // Random() is seeded from the clock, so each Save call draws new offsets. Every base
		   // below is a category constant plus an offset from Next(1, 80000), which lies in
		   // 1..79999. The category constants are at least 1,000,000 apart. IDs from different
		   // categories therefore cannot collide while offset plus Nr stays under that gap, which
		   // holds for any Nr below 920,001.
		   Random r = new Random(); 
		   // Example: if Next returns 500, ADR is 181100500, and track Nr 3 gets AudioStream ID
		   // 181100503. Within one category, distinct Nr values give distinct IDs, because all
		   // tracks share the same offset.
		   long ADR = 181100000 + r.Next(1, 80000);
		   long CD = 182100000 + r.Next(1, 80000); //Clip
		   long DYNC = 183100000 + r.Next(1, 80000);
		   long CR = 171100000 + r.Next(1, 80000);
		   long EX = 172100000 + r.Next(1, 80000);
		   long F = 173100000 + r.Next(1, 80000);
		   long FDTJV = 174100000 + r.Next(1, 80000);
		   long FFTY = 175100000 + r.Next(1, 80000);
		   long IDTY = 161100000 + r.Next(1, 80000);
		   long ID = 162100000 + r.Next(1, 80000);
		   long MV = 163100000 + r.Next(1, 80000);
		   long ND = 164100000 + r.Next(1, 80000);
		   long P = 165100000 + r.Next(1, 80000);
		   long SD = 251100000 + r.Next(1, 80000);
		   long TID = 252100000 + r.Next(1, 80000);
		   long TKV = 253100000 + r.Next(1, 80000);
		   long TNS = 254100000 + r.Next(1, 80000);
		   long TPI = 255100000 + r.Next(1, 80000);
		   long TPV = 256100000 + r.Next(1, 80000);
		   long TVD = 257100000 + r.Next(1, 80000);
		   long TVP = 258100000 + r.Next(1, 80000);
		   long VD = 281100000 + r.Next(1, 80000);
		   long VS = 282100000 + r.Next(1, 80000);
		   long VT = 283100000 + r.Next(1, 80000);
		   //----------video
		   long VTDTY = 271100000 + r.Next(1, 80000);
		   long SDTY = 261100000 + r.Next(1, 80000);
		   long SF = 262100000 + r.Next(1, 80000);
		   long VDTY = 263100000 + r.Next(1, 80000);


			// The writer starts as null so the finally block can tell whether XmlWriter.Create was
			// reached before calling Close.
			XmlWriter xmlWriter = null;
			string path = string.Empty;

			// When the folder already ends with the platform separator, none is inserted.
			// Otherwise one is added between folder and file name. Example: folder "out" and name
			// "song" become "out" + separator + "song", followed by the table suffix when the name
			// does not already end with the checked table string.
			if (aFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
			    if (!aFileName.EndsWith(StringTable.Strings.Lookup(142390)))
				{
					path = aFolder + aFileName + StringTable.Strings.Lookup(142422);
				}
				else
				{
					path = aFolder + aFileName;
				}
			}
			else
			{
				if (!aFileName.EndsWith(StringTable.Strings.Lookup(142454)))
				{
					path = aFolder + System.IO.Path.DirectorySeparatorChar + aFileName + StringTable.Strings.Lookup(142486);
				}
				else
				{
					path = aFolder + System.IO.Path.DirectorySeparatorChar + aFileName;
				}
			}

			// Everything from writer creation to the final flush runs inside this try. An I/O or
			// XML error anywhere ends in the catch below with a false result, not an exception to
			// the caller.
			try
			{
				Fire_WriteLog(this, "Creating " + path, false);
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Encoding = System.Text.Encoding.UTF8;
				settings.Indent = true;
				// With character checking off, track and clip names containing characters outside
				// the XML character range are written instead of raising an ArgumentException.
				settings.CheckCharacters = false;
				// Creating the writer on a path overwrites any existing file with that name.
				xmlWriter = XmlWriter.Create(path, settings);

				Fire_WriteLog(this, "Writing to " + path + StringTable.Strings.Lookup(142602), false);

				// This root element stays open until the end of the method. Each WriteEndElement
				// below closes the most recently opened element, so adding or removing one shifts
				// the nesting of everything after it.
				xmlWriter.WriteStartElement("MultiTrackSession");
				xmlWriter.WriteStartElement("MTS_AudioStreams");

				xmlWriter.WriteAttributeString("uiClass", "MTS_AudioStreams");
				xmlWriter.WriteAttributeString("UID", "CDED8206-162A-4020-BC09-F5F0D6E980ED");


				// Tracks are written in TrackList order. All per-track IDs are category base plus
				// track.Nr.
				foreach (Track track in this.TrackList)
				{
					xmlWriter.WriteStartElement("AudioStream");
					xmlWriter.WriteAttributeString("LongID", "true");
					xmlWriter.WriteAttributeString("ID", Convert.ToString(ADR + track.Nr));


					//circleState

					xmlWriter.WriteStartElement("circleState");
					xmlWriter.WriteAttributeString("x", "0");
					xmlWriter.WriteAttributeString("y", "0");
					xmlWriter.WriteEndElement();

					//edit

					xmlWriter.WriteStartElement("edit");
					xmlWriter.WriteAttributeString("locked", "false");
					xmlWriter.WriteAttributeString("muted", "false");
					xmlWriter.WriteEndElement();

					//fdt
					xmlWriter.WriteStartElement("fdt");
					xmlWriter.WriteAttributeString("flip", "false");
					xmlWriter.WriteAttributeString("deviceFlip", "false");
					xmlWriter.WriteEndElement();

					//fitToDefaultTempo
					xmlWriter.WriteStartElement("fitToDefaultTempo");
					xmlWriter.WriteAttributeString("locked", "false");
					xmlWriter.WriteAttributeString("muteTimestretch", "false");
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(143022));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(143032), StringTable.Strings.Lookup(143046));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(143068), Convert.ToString(CD + track.Nr));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(143076), StringTable.Strings.Lookup(143088));


					//name
					xmlWriter.WriteStartElement("name");
					xmlWriter.WriteAttributeString("isCoded", "false");
					xmlWriter.WriteStartAttribute("str");
					// Writing the name through WriteString inside the attribute lets the writer
					// escape quotes, ampersands and angle brackets in the track name.
					xmlWriter.WriteString(track.Name);
					xmlWriter.WriteEndAttribute();
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(143154));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(143170), StringTable.Strings.Lookup(143182));
					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(143198));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(143208), StringTable.Strings.Lookup(143220));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(143232), StringTable.Strings.Lookup(143246));
					xmlWriter.WriteEndElement();
					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(143252));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(143266), StringTable.Strings.Lookup(143278));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(143294), StringTable.Strings.Lookup(143308));
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndElement();


					// A track with no clips gets no list element, so its stream holds only the
					// fixed child elements.
					if (track.ClipCount > 0)
					{
						xmlWriter.WriteStartElement("list");
						xmlWriter.WriteAttributeString("first", "0");
						xmlWriter.WriteAttributeString("pre", "array");
						for (int c = 0; c < track.ClipCount; c++)
						{
							Clip myClip = track.ClipList[c];
							// OMFEventNr is reset to 0 before any test. It is set back to 1 only
							// if this clip's AudioEvent is actually written at the end of this
							// iteration.
							myClip.OMFEventNr = 0;
							Clip prevClip = null;
							if (c > 0)
								prevClip = track.ClipList[c - 1];

							// An overlapping clip is skipped when the previous clip was written
							// (its OMFEventNr is 1). A skipped clip keeps 0, so in a chain of
							// overlaps the writes alternate. Example: clip 0 is written (1); clip
							// 1 overlaps and is skipped (0); clip 2 overlaps, sees 0 on clip 1,
							// and is written.
							if (myClip.OverlapInMillis > 0)
							{
								if (prevClip != null)
								{
									if (prevClip.OMFEventNr == 1)
									{
										continue;
									}
								}
							}

							xmlWriter.WriteStartElement("AudioEvent");
							xmlWriter.WriteAttributeString("LongID", "true");
							// The AudioEvent ID is CR plus clip Nr. The autocrossfade and backLink
							// entries below compute the next clip's ID with the same formula so
							// the references match.
							xmlWriter.WriteAttributeString("ID", Convert.ToString(CR + myClip.Nr));
							xmlWriter.WriteStartElement("begin");
							xmlWriter.WriteAttributeString("unit", "seconds");
							xmlWriter.WriteAttributeString("value", HelperMethods.ConvertDoubleToString(myClip.EditInMillis / 1000));
							xmlWriter.WriteEndElement(); // end begin
							xmlWriter.WriteStartElement("length");
							xmlWriter.WriteAttributeString("unit", "seconds");
							// These values are converted from milliseconds to seconds.
							xmlWriter.WriteAttributeString("value", HelperMethods.ConvertDoubleToString(myClip.DurationMillis / 1000.0));
							xmlWriter.WriteEndElement(); // end length

							xmlWriter.WriteStartElement("offset");
							xmlWriter.WriteAttributeString("unit", "seconds");
							xmlWriter.WriteAttributeString("value", HelperMethods.ConvertDoubleToString(myClip.SourceInMillis / 1000.0));
							xmlWriter.WriteEndElement(); // end offset

							xmlWriter.WriteStartElement("edit");
							xmlWriter.WriteAttributeString("locked", "false");
							xmlWriter.WriteAttributeString("muted", "false");
							xmlWriter.WriteEndElement();


							xmlWriter.WriteStartElement("gain");
							xmlWriter.WriteAttributeString("pre", "double");
							xmlWriter.WriteAttributeString("value", StringTable.Strings.Lookup(143724));
							xmlWriter.WriteEndElement();


							xmlWriter.WriteStartElement("handle");
							xmlWriter.WriteAttributeString("hgt", "2");
							xmlWriter.WriteAttributeString("wdt", "38");
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement(StringTable.Strings.Lookup(143792));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(143806), StringTable.Strings.Lookup(143818));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(143834), StringTable.Strings.Lookup(143848));
							xmlWriter.WriteEndElement();


							xmlWriter.WriteStartElement("name");
							xmlWriter.WriteAttributeString("isCoded", "false");
							xmlWriter.WriteStartAttribute("str");
							xmlWriter.WriteString(myClip.Name);
							xmlWriter.WriteEndAttribute();
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement("sample");
							xmlWriter.WriteAttributeString("LongID", "true");
							// IDTY is the same base passed later to WriteAudioFileEntries and
							// WriteTracksXml, so the sample ID here and those helpers use the same
							// base plus the file's FileId.
							xmlWriter.WriteAttributeString("ID", Convert.ToString(IDTY + myClip.File.FileId));
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement(StringTable.Strings.Lookup(143974));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(143984), StringTable.Strings.Lookup(143996));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144010), StringTable.Strings.Lookup(144024));
							xmlWriter.WriteEndElement();

							// aliasFade is written only when this clip overlaps and either its
							// overlap differs from its own fade-in or the previous clip's outgoing
							// overlap differs from its fade-out. The condition reads prevClip, so
							// such a clip is expected to have a predecessor in the list.
							if (myClip.OverlapInMillis > 0)
							{
								if (myClip.OverlapInMillis != myClip.FadeIn.Millis || prevClip.OverlapOutMillis != prevClip.FadeOut.Millis)
								{
									xmlWriter.WriteStartElement("aliasFade");
									xmlWriter.WriteAttributeString("LongID", "true");
									xmlWriter.WriteAttributeString("ID", StringTable.Strings.Lookup(144100));
									xmlWriter.WriteEndElement();
								}
							}
							// A fadeIn reference (EX + Nr) is written only for a positive fade-in
							// length. A zero fade-in writes no element.
							if (myClip.FadeIn.Millis > 0)
							{
								xmlWriter.WriteStartElement("fadeIn");
								xmlWriter.WriteAttributeString("LongID", "true");
								xmlWriter.WriteAttributeString("ID", Convert.ToString(EX + myClip.Nr));
								xmlWriter.WriteEndElement();
							}

							// Likewise, a fadeOut reference (F + Nr) appears only when
							// FadeOut.Millis is positive.
							if (myClip.FadeOut.Millis > 0)
							{
								xmlWriter.WriteStartElement("fadeOut");
								xmlWriter.WriteAttributeString("LongID", "true");
								xmlWriter.WriteAttributeString("ID", Convert.ToString(F + myClip.Nr));
								xmlWriter.WriteEndElement();
							}

							// For an outgoing overlap, the crossfade points at the following
							// clip's AudioEvent ID. That requires a clip at index c + 1; without
							// one, the indexer throws and the save ends in the catch with false.
							if (myClip.OverlapOutMillis > 0)
							{

								xmlWriter.WriteStartElement("autocrossfade");
								xmlWriter.WriteAttributeString("pre", "object");
								xmlWriter.WriteStartElement("AudioEvent");
								xmlWriter.WriteAttributeString("LongID", "true");
								Clip nextClip = track.ClipList[c + 1];
								xmlWriter.WriteAttributeString("ID", Convert.ToString(CR + nextClip.Nr));
								xmlWriter.WriteEndElement();
								xmlWriter.WriteEndElement();
							}

							xmlWriter.WriteEndElement();



							// This backLink is written after the AudioEvent is closed, so it sits
							// as a sibling inside the list. It carries the same next-clip ID as
							// the autocrossfade.
							if (myClip.OverlapOutMillis > 0)
							{
								xmlWriter.WriteStartElement("backLink");
								Clip nextClip = track.ClipList[c + 1];
								xmlWriter.WriteAttributeString("l", Convert.ToString(CR + nextClip.Nr));
								xmlWriter.WriteEndElement();

							}

							// Marks the clip as written. The next iteration reads this through
							// prevClip to decide whether an overlapping successor is skipped.
							myClip.OMFEventNr = 1;

						}
						xmlWriter.WriteEndElement(); //end list

					}
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(144342));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144352), StringTable.Strings.Lookup(144366));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144392), Convert.ToString(DYNC + track.Nr));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144400), StringTable.Strings.Lookup(144412));

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(144440));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144450), StringTable.Strings.Lookup(144462));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144496), StringTable.Strings.Lookup(144510));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(144516));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144532), StringTable.Strings.Lookup(144544));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144570), StringTable.Strings.Lookup(144584));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(144616));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144626), StringTable.Strings.Lookup(144638));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144662), StringTable.Strings.Lookup(144676));
					xmlWriter.WriteEndElement();


					// muteInt starts at 1 and becomes 2 when the track has any stereo count or has
					// no clips. Example: a mono track with three clips passes 1; an empty track
					// passes 2.
					byte muteInt = 1;
					if (track.StereoCount > 0)
						muteInt = 2;
					else
					{
						if (track.ClipCount == 0)
							muteInt = 2;
					}
					WriteCommandData(xmlWriter, muteInt);

					//trackBack
					int trackBackValue = 0;
					// Mute takes priority over solo. A track that is both muted and soloed gets 2,
					// solo alone gets 4, and neither gets 0.
					if (track.Mute) trackBackValue = 2;
					else if (track.Solo) trackBackValue = 4;

					xmlWriter.WriteStartElement("trackBack");
					xmlWriter.WriteAttributeString("type", "long");
					xmlWriter.WriteAttributeString("value", trackBackValue.ToString());
					xmlWriter.WriteEndElement();

					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(144732));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144742), StringTable.Strings.Lookup(144754));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144770), StringTable.Strings.Lookup(144784));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(144792));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144806), StringTable.Strings.Lookup(144818));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144832), StringTable.Strings.Lookup(144846));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(144852));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144862), StringTable.Strings.Lookup(144876));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144910), Convert.ToString(SD + track.Nr));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144918), StringTable.Strings.Lookup(144930));

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(144954));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144970), StringTable.Strings.Lookup(144982));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(144994), StringTable.Strings.Lookup(145008));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145032));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145048), StringTable.Strings.Lookup(145060));
					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145076));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145086), StringTable.Strings.Lookup(145098));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145110), StringTable.Strings.Lookup(145124));
					xmlWriter.WriteEndElement();
					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145130));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145144), StringTable.Strings.Lookup(145156));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145172), StringTable.Strings.Lookup(145186));
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145192));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145204), StringTable.Strings.Lookup(145216));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145232), StringTable.Strings.Lookup(145244));

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145254));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145264), StringTable.Strings.Lookup(145278));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145324), Convert.ToString(TID + track.Nr));

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145332));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145342), StringTable.Strings.Lookup(145354));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145368), StringTable.Strings.Lookup(145382));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145390));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145404), StringTable.Strings.Lookup(145416));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145430), StringTable.Strings.Lookup(145444));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145450));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145464), StringTable.Strings.Lookup(145476));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145492), StringTable.Strings.Lookup(145506));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145518));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145532), StringTable.Strings.Lookup(145544));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145560), StringTable.Strings.Lookup(145574));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145580));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145590), StringTable.Strings.Lookup(145602));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145614), Convert.ToString(TKV + track.Nr));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145622));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145632), StringTable.Strings.Lookup(145644));
					// TNS + Nr is reused as the value of the clip element written after this
					// block, so both places carry the same number for the track.
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145672), Convert.ToString(TNS + track.Nr));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145680));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145690), StringTable.Strings.Lookup(145702));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145718), StringTable.Strings.Lookup(145732));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145740));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145754), StringTable.Strings.Lookup(145766));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145780), StringTable.Strings.Lookup(145794));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145800));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145810), StringTable.Strings.Lookup(145822));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145832), StringTable.Strings.Lookup(145846));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(145858));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145872), StringTable.Strings.Lookup(145884));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(145896), HelperMethods.ConvertDoubleToString(0.7890865802764893));
					xmlWriter.WriteEndElement();

					// The SecID form of peaks is chosen only when the project has volume points
					// and this track has at least one. Every other combination writes the fixed
					// last="36" form.
					if (VolumePointsCount > 0)
					{
						if (track.VolumePointCount > 0)
						{
							xmlWriter.WriteStartElement("peaks");
							xmlWriter.WriteAttributeString("pre", "array");
							xmlWriter.WriteAttributeString("SecID", StringTable.Strings.Lookup(145970));
							xmlWriter.WriteEndElement();
						}
						else
						{
							xmlWriter.WriteStartElement("peaks");
							xmlWriter.WriteAttributeString("pre", "array");
							xmlWriter.WriteAttributeString("last", "36");
							xmlWriter.WriteEndElement();
						}
					}
					else
					{
						xmlWriter.WriteStartElement("peaks");
						xmlWriter.WriteAttributeString("pre", "array");
						xmlWriter.WriteAttributeString("last", "36");
						xmlWriter.WriteEndElement();
					}
					xmlWriter.WriteEndElement();



					// Panning is written only when both the project-wide and the per-track pan
					// point counts are positive. Otherwise the enclosing element simply closes at
					// the next WriteEndElement.
					if (PanPointsCount > 0)
					{
						if (track.PanPointCount > 0)
						{
							//START Panning
							xmlWriter.WriteStartElement("panning");
							xmlWriter.WriteAttributeString("pre", "double");
							// The panning value is TPI + Nr, and its child elements carry TPV + Nr
							// and TVD + Nr. TPV and TVD are also passed to WriteTracksXml.
							xmlWriter.WriteAttributeString("value", Convert.ToString(TPI + track.Nr));

							xmlWriter.WriteStartElement("backLink");
							xmlWriter.WriteAttributeString("l", "2");
							xmlWriter.WriteAttributeString("o", "-533");
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement("backLink");
							xmlWriter.WriteAttributeString("l", "3");
							xmlWriter.WriteAttributeString("o", "-601");
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement("circleState");
							xmlWriter.WriteAttributeString("x", "132");
							xmlWriter.WriteAttributeString("y", "0");
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement("edit");
							xmlWriter.WriteAttributeString("locked", "false");
							xmlWriter.WriteAttributeString("muted", "false");
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement(StringTable.Strings.Lookup(146434));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(146444), StringTable.Strings.Lookup(146456));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(146468), Convert.ToString(TPV + track.Nr));
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement(StringTable.Strings.Lookup(146476));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(146486), StringTable.Strings.Lookup(146498));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(146526), Convert.ToString(TVD + track.Nr));
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement(StringTable.Strings.Lookup(146534));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(146544), StringTable.Strings.Lookup(146556));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(146572), StringTable.Strings.Lookup(146586));
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement(StringTable.Strings.Lookup(146592));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(146606), StringTable.Strings.Lookup(146618));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(146632), StringTable.Strings.Lookup(146646));
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement(StringTable.Strings.Lookup(146652));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(146662), StringTable.Strings.Lookup(146674));
							xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(146684), StringTable.Strings.Lookup(146698));
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement("default");
							xmlWriter.WriteAttributeString("pre", "array");
							xmlWriter.WriteAttributeString("value", HelperMethods.ConvertDoubleToString(0.5));
							xmlWriter.WriteEndElement();

							xmlWriter.WriteStartElement("name");
							xmlWriter.WriteAttributeString("isCoded", "false");
							xmlWriter.WriteAttributeString("str", "Pan");
							xmlWriter.WriteEndElement();

							xmlWriter.WriteEndElement();
						}
					}
					xmlWriter.WriteEndElement();
					xmlWriter.WriteStartElement("clip");
					xmlWriter.WriteAttributeString("pre", "object");
					// Same TNS + track.Nr value as the element written inside the block above.
					xmlWriter.WriteAttributeString("value", Convert.ToString(TNS + track.Nr));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteStartElement(StringTable.Strings.Lookup(146886));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(146896), StringTable.Strings.Lookup(146908));
					xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(146928), StringTable.Strings.Lookup(146942));
					xmlWriter.WriteEndElement();

					xmlWriter.WriteEndElement();

					// Closes the AudioStream opened at the top of this iteration. The preceding
					// two EndElements close the inner blocks opened with the TNS and SD IDs.
					xmlWriter.WriteEndElement(); //end AudioStream

				}//end AudioStream


				//START MTS_VideoStreams
				if (VideoTrackCount > 0)
				{
					// The loop bound is 1, so only VideoTrackList[0] is written, however many
					// video tracks exist.
					for (int i = 0; i < 1; i++)
					{
						Track track = VideoTrackList[i];

						xmlWriter.WriteStartElement("VideoStream");
						xmlWriter.WriteAttributeString("LongID", "true");
						// Video stream IDs use the VD base, and the nested stream below uses VT,
						// both plus the track's Nr.
						xmlWriter.WriteAttributeString("ID", Convert.ToString(VD + track.Nr));

						//circleState
						xmlWriter.WriteStartElement("circleState");
						xmlWriter.WriteAttributeString("x", "0");
						xmlWriter.WriteAttributeString("y", "0");
						xmlWriter.WriteEndElement();

						//edit
						xmlWriter.WriteStartElement("edit");
						xmlWriter.WriteAttributeString("locked", "false");
						xmlWriter.WriteAttributeString("muted", "false");
						xmlWriter.WriteEndElement();

						//fitToDefaultTempo
						xmlWriter.WriteStartElement("fitToDefaultTempo");
						xmlWriter.WriteAttributeString("locked", "false");
						xmlWriter.WriteAttributeString("muteTimestretch", "false");
						xmlWriter.WriteEndElement();

						//handle
						xmlWriter.WriteStartElement("handle");
						xmlWriter.WriteAttributeString("hgt", "2");
						xmlWriter.WriteAttributeString("wdt", "42");
						xmlWriter.WriteEndElement();

						xmlWriter.WriteStartElement(StringTable.Strings.Lookup(147264));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(147274), StringTable.Strings.Lookup(147288));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(147310), Convert.ToString(VS + track.Nr));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(147318), StringTable.Strings.Lookup(147330));

						//name
						xmlWriter.WriteStartElement("name");
						xmlWriter.WriteAttributeString("isCoded", "false");
						xmlWriter.WriteStartAttribute("str");
						xmlWriter.WriteString(track.Name);
						xmlWriter.WriteEndAttribute();
						xmlWriter.WriteEndElement();

						xmlWriter.WriteStartElement(StringTable.Strings.Lookup(147396));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(147412), StringTable.Strings.Lookup(147424));
						xmlWriter.WriteStartElement(StringTable.Strings.Lookup(147440));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(147450), StringTable.Strings.Lookup(147462));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(147474), StringTable.Strings.Lookup(147488));
						xmlWriter.WriteEndElement();
						xmlWriter.WriteStartElement(StringTable.Strings.Lookup(147494));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(147508), StringTable.Strings.Lookup(147520));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(147536), StringTable.Strings.Lookup(147550));
						xmlWriter.WriteEndElement();
						xmlWriter.WriteEndElement();


						//////////////////////////////
						//START list
						
						if (track.ClipCount > 0)
						{
							// Entered only when the video track has clips, so reading ClipList[0]
							// below has an element to read.
							xmlWriter.WriteStartElement("list");
							xmlWriter.WriteAttributeString("first", "0");
							xmlWriter.WriteAttributeString("pre", "array");

							// The bound is 1, so only the first clip of the video track becomes a
							// VideoEvent.
							for (int c = 0; c < 1; c++)
							{
								Clip myClip = track.ClipList[c];


								xmlWriter.WriteStartElement("VideoEvent");
								xmlWriter.WriteAttributeString("LongID", "true");
								// The VideoEvent ID is VTDTY + Nr, and its sample ID is SDTY +
								// FileId. SDTY is also passed to WriteVideoBase.
								xmlWriter.WriteAttributeString("ID", Convert.ToString(VTDTY + myClip.Nr));

								xmlWriter.WriteStartElement(StringTable.Strings.Lookup(147676));
								xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(147686), StringTable.Strings.Lookup(147698));
								xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(147712), StringTable.Strings.Lookup(147726));
								xmlWriter.WriteEndElement();

								//begin
								xmlWriter.WriteStartElement("begin");
								xmlWriter.WriteAttributeString("unit", "seconds");
								xmlWriter.WriteAttributeString("value", HelperMethods.ConvertDoubleToString(myClip.EditInMillis / 1000));
								xmlWriter.WriteEndElement();

								//length
								xmlWriter.WriteStartElement("length");
								xmlWriter.WriteAttributeString("unit", "seconds");
								xmlWriter.WriteAttributeString("value", HelperMethods.ConvertDoubleToString(myClip.DurationMillis / 1000));
								xmlWriter.WriteEndElement();

								//offset
								xmlWriter.WriteStartElement("offset");
								xmlWriter.WriteAttributeString("unit", "seconds");
								xmlWriter.WriteAttributeString("value", HelperMethods.ConvertDoubleToString(myClip.SourceInMillis / 1000));
								xmlWriter.WriteEndElement();

								//sample LongID
								xmlWriter.WriteStartElement("sample");
								xmlWriter.WriteAttributeString("LongID", "true");
								xmlWriter.WriteAttributeString("ID", Convert.ToString(SDTY + myClip.File.FileId));
								xmlWriter.WriteEndElement();

								xmlWriter.WriteEndElement();//end VideoEvent


							}
							xmlWriter.WriteEndElement(); // end list
						}
						//END list
						//////////////////////////////////////////

						xmlWriter.WriteEndElement();

						xmlWriter.WriteStartElement(StringTable.Strings.Lookup(147944));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(147960), StringTable.Strings.Lookup(147972));
						xmlWriter.WriteStartElement(StringTable.Strings.Lookup(148018));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(148028), StringTable.Strings.Lookup(148040));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(148052), StringTable.Strings.Lookup(148066));
						xmlWriter.WriteEndElement();
						xmlWriter.WriteEndElement();

						// This second VideoStream is opened before the first one is closed, so it
						// is nested inside the VD stream. The "end VideoStream" at the first close
						// below refers to this inner element.
						xmlWriter.WriteStartElement("VideoStream");
						xmlWriter.WriteAttributeString("LongID", "true");
						xmlWriter.WriteAttributeString("ID", Convert.ToString(VT + track.Nr));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(148130), StringTable.Strings.Lookup(148142));

						//circleState
						xmlWriter.WriteStartElement("circleState");
						xmlWriter.WriteAttributeString("x", "0");
						xmlWriter.WriteAttributeString("y", "0");
						xmlWriter.WriteEndElement();

						xmlWriter.WriteStartElement(StringTable.Strings.Lookup(148246));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(148262), StringTable.Strings.Lookup(148274));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(148300), "");
						xmlWriter.WriteEndElement();

						//ruleTime
						xmlWriter.WriteStartElement("ruleTime");
						xmlWriter.WriteAttributeString("type", "long");
						xmlWriter.WriteAttributeString("value", "0");
						xmlWriter.WriteEndElement();

						xmlWriter.WriteEndElement(); // end VideoStream

						xmlWriter.WriteStartElement(StringTable.Strings.Lookup(148380));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(148390), StringTable.Strings.Lookup(148402));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(148418), StringTable.Strings.Lookup(148432));
						xmlWriter.WriteEndElement();

						xmlWriter.WriteStartElement(StringTable.Strings.Lookup(148440));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(148454), StringTable.Strings.Lookup(148466));
						xmlWriter.WriteAttributeString(StringTable.Strings.Lookup(148480), StringTable.Strings.Lookup(148494));
						xmlWriter.WriteEndElement();

						// Closes the outer VideoStream opened with the VD ID.
						xmlWriter.WriteEndElement(); // end VideoStream
					}

				}//END MTS_VideoStreams

				// The video streams above were written before this close, so they end up inside
				// MTS_AudioStreams.
				xmlWriter.WriteEndElement(); // end MTS_AudioStreams

				// The helper sections follow as further children of MultiTrackSession, in this
				// order. The ID bases are passed by value, so the helpers compute the same IDs
				// that the streams above reference.
				WriteProjectInfo(xmlWriter);
				WriteAudioFileEntries(xmlWriter, IDTY, ND, ID, MV, P);
				WriteTracksXml(
					xmlWriter, EX, F, FDTJV, FFTY, CR,
					IDTY, TKV, TNS, TVD, TPV, TVP);

				// WriteVideoBase runs only when there is at least one video track and at least one
				// video clip.
				if (VideoTrackCount > 0)
				{
					if (VideoClipCount > 0)
					{
						WriteVideoBase(xmlWriter, SDTY, VDTY, SF);
					}
				}

				// end MultiTrackSession

				xmlWriter.WriteEndElement();

				// WriteEndDocument closes any element still open.
				xmlWriter.WriteEndDocument();
				// Flushing inside the try means a failed final write is caught and reported as
				// FAILURE before the success message is logged.
				xmlWriter.Flush();
				Fire_WriteLog(this, "OK: Writing to " + path, false);
				return true;
			}
			catch (Exception ex)
			{
				// The failure is logged twice with the error flag set: once as a marker line and
				// once with the full exception text including its stack trace.
				Fire_WriteLog(this, "FAILURE!", true);
				Fire_WriteLog(this, ex.ToString(), true);
				return false;
			}
			finally
			{
				// Closes the writer on success and after a caught exception alike. When Create
				// itself failed, xmlWriter is still null and nothing is closed.
				if (xmlWriter != null)
					xmlWriter.Close();
			}
		}
	}
}
