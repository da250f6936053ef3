/*
 * Declares plain record types for tracks, markers, audio events, clips and automation points, plus
 * small matcher objects. Each matcher holds one or two fields and exposes equality predicates that
 * link these records to each other and to model tracks and files by id or track number.
 * MapFadeCurveCode turns a fade's point list into an integer curve code using the point count, the
 * first level and the rounded middle levels. MapFrameRateCode converts the inherited FrameRateId
 * into another integer code. SetFormatSpecifications fixes this format's limits, and
 * DetectTimeSignature scans an XML file for an audio file descriptor element. A matcher's field
 * must be assigned before its predicate runs, or the predicate throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BraviBex.Model;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace BraviBex.Formats
{
	public partial class SteinbergXML : Project
	{
		private class AudioTrackInfo
		{
			public int Index;

			public long Start;

			public double Duration;

			public double Gain;

			public double Pan;

			public string Name;

			public bool IsMuted;

			public bool IsLocked;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public AudioTrackInfo()
			{
			}
		}

		/// <summary>
		/// EventId is the link to an audio event: AudioEventMatcher and ClipLinker both compare it
		/// with AudioEventInfo.Id.
		/// </summary>
		private class Marker2
		{
			public int Number;

			public string Name;

			public long EventId;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public Marker2()
			{
			}
		}

		/// <summary>
		/// Holds one event and refers to other records by id. TrackNr is matched against
		/// Track.NrOrig, AudioFileId against AudioClip.Id or a model file's OMFSourceId1, and
		/// FadeInId and FadeOutId against AutomationEvent.Id.
		/// </summary>
		private class AudioEventInfo
		{
			public int Index;

			public int TrackNr;

			public string Name;

			public long Id;

			public double Start;

			public double Length;

			public double Offset;

			public short Mode;

			public int Channel;

			public double Gain;

			public string FilePath;

			public long AudioFileId;

			public long GroupId;

			public long FadeInId;

			public long FadeOutId;

			public long Reference;

			public bool IsEnabled;

			public bool IsMuted;

			public bool IsLocked;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public AudioEventInfo()
			{
				// A new event starts enabled, unmuted and unlocked with gain 1.0; ids, times and
				// paths keep their zero or null defaults until set.
				IsMuted=false;
				IsLocked=false;
				IsEnabled=true;
				Mode=0;
				Channel=0;
				Gain=1.0;
			}
		}

		/// <summary>
		/// Id is what AudioEventInfo.AudioFileId points at, and Size is the only value compared
		/// when MediaFileContext looks for a matching clip.
		/// </summary>
		private class AudioClip
		{
			public int Number;

			public long Id;

			public long Size;

			public long Duration;

			public string Name;

			public string Path;

			public string Format;

			public double SampleRate;

			public int Channels;

			public int BitDepth;

			public int Kind;

			public string Checksum;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public AudioClip()
			{
			}
		}

		private class AutomationPoint
		{
			public double X;

			public double Y;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public AutomationPoint()
			{
			}
		}

		private class AutomationEvent
		{
			public long Id;

			public double Gain;

			public List<SteinbergXML.AutomationPoint> Points;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public AutomationEvent()
			{
				Id=0L;
				Gain=0.0;
				// The list is created here, so MapFadeCurveCode can read Points.Count without a
				// null check on a freshly built fade.
				Points=new List<AutomationPoint>();
			}
		}

		private class AutoTrackInfo
		{
			public int TrackNr;

			public double Start;

			/// <summary>
			/// NodeId is a double, so NodeIdMatcher converts its long nodeId to double before the
			/// exact equality test.
			/// </summary>
			public double NodeId;

			public int Type;

			public List<SteinbergXML.AutomationPoint> Events;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public AutoTrackInfo()
			{
				TrackNr=0;
				Start=0.0;
				NodeId=0.0;
				Type=0;
				Events=new List<AutomationPoint>();
			}
		}

		private sealed class AudioEventMatcher
		{
			public SteinbergXML.AudioEventInfo audioEvent;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public AudioEventMatcher()
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesTrackItem(SteinbergXML.Marker2 trackItem)
			{
				// Both this predicate and ClipLinker.MatchesAudioEvent use the same id equality,
				// approached from the event side and the marker side respectively.
				return trackItem.EventId == audioEvent.Id;
			}
		}

		private sealed class NodeIdMatcher
		{
			public long nodeId;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public NodeIdMatcher()
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesAutoTrack(SteinbergXML.AutoTrackInfo track)
			{
				return track.NodeId == nodeId;
			}
		}

		private sealed class ClipLinker
		{
			public SteinbergXML.Marker2 item;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ClipLinker()
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesAudioEvent(SteinbergXML.AudioEventInfo anEvent)
			{
				return anEvent.Id == item.EventId;
			}
		}

		private sealed class AudioTrackContext
		{
			public Track track;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public AudioTrackContext()
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesAutoTrackNr(SteinbergXML.AutoTrackInfo autoTrack)
			{
				// This predicate compares against track.Nr, whereas MatchesEventTrackNr below uses
				// track.NrOrig, so automation tracks and audio events are tied to a track through
				// two different numbers.
				return autoTrack.TrackNr == track.Nr;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesEventTrackNr(SteinbergXML.AudioEventInfo anEvent)
			{
				return anEvent.TrackNr == track.NrOrig;
			}
		}

		private sealed class AudioEventContext
		{
			public SteinbergXML.AudioTrackContext TrackMatcher;

			public SteinbergXML.AudioEventInfo audioEvent;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public AudioEventContext()
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesAudioFile(AudioFile anAudioFile)
			{
				// The same AudioFileId is matched against a model AudioFile here and against a raw
				// AudioClip in MatchesAudioFileInfo.
				return anAudioFile.OMFSourceId1 == audioEvent.AudioFileId;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesAudioFileInfo(SteinbergXML.AudioClip aFile)
			{
				return aFile.Id == audioEvent.AudioFileId;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesFadeIn(SteinbergXML.AutomationEvent aFade)
			{
				return aFade.Id == audioEvent.FadeInId;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesFadeOut(SteinbergXML.AutomationEvent aFade)
			{
				return aFade.Id == audioEvent.FadeOutId;
			}
		}

		private sealed class MediaFileContext
		{
			public SteinbergXML.AudioEventContext AudioFileMatcher;

			public SteinbergXML.AudioTrackContext TrackMatcher;

			public SteinbergXML.AudioClip tempAudioFile;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public MediaFileContext()
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesTempAudioFile(SteinbergXML.AudioClip aFile)
			{
				// Any clip with an equal Size counts as a match, provided it has both a Format and
				// a Path. Two different files that happen to share a byte size therefore match
				// each other.
				return aFile.Size == tempAudioFile.Size && aFile.Format != null && aFile.Path != null;
			}
		}

		private sealed class VideoTrackContext
		{
			public Track videoTrack;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public VideoTrackContext()
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesVideoEvent(SteinbergXML.AudioEventInfo anEvent)
			{
				// Video events reuse AudioEventInfo and are tied to the video track through
				// NrOrig, in the same way audio events are.
				return anEvent.TrackNr == videoTrack.NrOrig;
			}
		}

		private sealed class VideoEventContext
		{
			public SteinbergXML.VideoTrackContext VideoTrackMatcher;

			public SteinbergXML.AudioEventInfo videoEvent;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public VideoEventContext()
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesVideoFile(VideoFile aVideoFile)
			{
				// Video files are linked through the event's AudioFileId, just as audio files are.
				return aVideoFile.OMFSourceId1 == videoEvent.AudioFileId;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MatchesVideoAudioFile(SteinbergXML.AudioClip aFile)
			{
				return aFile.Id == videoEvent.AudioFileId;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int MapFadeCurveCode(AutomationEvent aFade)
		{
			// A result of 0 means no table entry matched; -1 is returned only for an empty point
			// list or an exception.
			int curveCode = 0;
			int count = aFade.Points.Count;
			if (count == 0)
			{
				return -1;
			}
			checked
			{
				try
				{
					// The first point's level picks the table. A level of exactly 0.0 uses the
					// first set of templates, and any other start uses the mirrored set, whose
					// middle levels run in reverse order.
					if (aFade.Points[0].Y==0.0)
					{
						if (count == 7)
						{
							// Each level is rounded to three places before the exact comparison.
							// For example, Y = 0.0381 rounds to 0.038 and matches, while 0.0386
							// rounds to 0.039 and fails. Only the middle points are checked; the
							// last point is not.
							if (Math.Round(aFade.Points[1].Y, 3)==0.038 && Math.Round(aFade.Points[2].Y, 3)==0.146 && Math.Round(aFade.Points[3].Y, 3)==0.5 && Math.Round(aFade.Points[4].Y, 3)==0.854 && Math.Round(aFade.Points[5].Y, 3)==0.962)
							{
								curveCode=33;
							}
						}
						else if (count == 6)
						{
							if (Math.Round(aFade.Points[1].Y, 3)==0.35 && Math.Round(aFade.Points[2].Y, 3)==0.63 && Math.Round(aFade.Points[3].Y, 3)==0.86 && Math.Round(aFade.Points[4].Y, 3)==0.95)
							{
								curveCode=15;
							}
                            else if (Math.Round(aFade.Points[1].Y, 3)==0.05 && Math.Round(aFade.Points[2].Y, 3)==0.17 && Math.Round(aFade.Points[3].Y, 3)==0.4 && Math.Round(aFade.Points[4].Y, 3)==0.7)
							{
								curveCode=25;
							}
						}
						else if (count == 5)
						{
							if (Math.Round(aFade.Points[1].Y, 3)==0.33 && Math.Round(aFade.Points[2].Y, 3)==0.66 && Math.Round(aFade.Points[3].Y, 3)==0.9)
							{
								curveCode=14;
							}
                            else if (Math.Round(aFade.Points[1].Y, 3)==0.383 && Math.Round(aFade.Points[2].Y, 3)==0.707 && Math.Round(aFade.Points[3].Y, 3)==0.924)
							{
								curveCode=13;
							}
                            else if (Math.Round(aFade.Points[1].Y, 3)==0.076 && Math.Round(aFade.Points[2].Y, 3)==0.293 && Math.Round(aFade.Points[3].Y, 3)==0.617)
							{
								curveCode=23;
							}
                            else if (Math.Round(aFade.Points[1].Y, 3)==0.09 && Math.Round(aFade.Points[2].Y, 3)==0.3 && Math.Round(aFade.Points[3].Y, 3)==0.675)
							{
								curveCode=24;
							}
						}
                        else if (count == 3)
						{
							// Three-point fades are told apart by the middle level rounded to one
							// place, so 0.68 matches while 0.64 rounds to 0.6 and gives 0. After
							// that, the X spacing decides the code.
							if (Math.Round(aFade.Points[1].Y, 1)==0.7)
							{
								// Example: with middle X = 10 and last X = 25 the ratio is 2.5,
								// which gives 13. A middle X of 0 makes the division yield
								// infinity or NaN rather than throw, and both fall through to 0.
								double ratio = aFade.Points[2].X / aFade.Points[1].X;
								if (ratio >= 1.0 && ratio < 1.1)
								{
									curveCode=26;
								}
                                else if (ratio >= 1.1 && ratio < 1.9)
								{
									curveCode=22;
								}
                                else if (ratio >= 1.9 && ratio < 2.9)
								{
									curveCode=13;
								}
                                else if (ratio >= 2.9 && ratio < 3.9)
								{
									curveCode=14;
								}
                                else if (ratio >= 3.9 && ratio < 9.9)
								{
									curveCode=15;
								}
                                else if (ratio >= 9.9 && ratio < 14.9)
								{
									curveCode=16;
								}
                                else if (ratio >= 14.9 && ratio < 20.0)
								{
									curveCode=17;
								}
								else
								{
									curveCode=0;
								}
							}
							else
							{
								curveCode=0;
							}
						}
					}
					else if (count == 7)
					{
						if (Math.Round(aFade.Points[1].Y, 3)==0.962 && Math.Round(aFade.Points[2].Y, 3)==0.854 && Math.Round(aFade.Points[3].Y, 3)==0.5 && Math.Round(aFade.Points[4].Y, 3)==0.146 && Math.Round(aFade.Points[5].Y, 3)==0.038)
						{
							curveCode=33;
						}
					}
					else if (count == 6)
					{
						if (Math.Round(aFade.Points[1].Y, 3)==0.93 && Math.Round(aFade.Points[2].Y, 3)==0.83 && Math.Round(aFade.Points[3].Y, 3)==0.61 && Math.Round(aFade.Points[4].Y, 3)==0.3)
						{
							curveCode=15;
						}
                        else if (Math.Round(aFade.Points[1].Y, 3)==0.65 && Math.Round(aFade.Points[2].Y, 3)==0.37 && Math.Round(aFade.Points[3].Y, 3)==0.14 && Math.Round(aFade.Points[4].Y, 3)==0.05)
						{
							curveCode=25;
						}
					}
					else if (count == 5)
					{
						if (Math.Round(aFade.Points[1].Y, 3)==0.91 && Math.Round(aFade.Points[2].Y, 3)==0.7 && Math.Round(aFade.Points[3].Y, 3)==0.325)
						{
							curveCode=14;
						}
                        else if (Math.Round(aFade.Points[1].Y, 3)==0.924 && Math.Round(aFade.Points[2].Y, 3)==0.707 && Math.Round(aFade.Points[3].Y, 3)==0.383)
						{
							curveCode=13;
						}
                        else if (Math.Round(aFade.Points[1].Y, 3)==0.617 && Math.Round(aFade.Points[2].Y, 3)==0.293 && Math.Round(aFade.Points[3].Y, 3)==0.076)
						{
							curveCode=23;
						}
                        else if (Math.Round(aFade.Points[1].Y, 3)==0.64 && Math.Round(aFade.Points[2].Y, 3)==0.32 && Math.Round(aFade.Points[3].Y, 3)==0.1)
						{
							curveCode=24;
						}
					}
                    else if (count == 3)
					{
						if (Math.Round(aFade.Points[1].Y, 1)==0.7)
						{
							double ratio = aFade.Points[2].X / aFade.Points[1].X;
							// The ratio bands are the same as in the zero-start branch, but the
							// codes differ. A ratio of 1.05 gives 16 here versus 26 there, and 3.0
							// gives 0 here versus 14 there.
							if (ratio >= 1.0 && ratio < 1.1)
							{
								curveCode=16;
							}
                            else if (ratio >= 1.1 && ratio < 1.9)
							{
								curveCode=15;
							}
                            else if (ratio >= 1.9 && ratio < 2.9)
							{
								curveCode=13;
							}
                            else if (ratio >= 2.9 && ratio < 3.9)
							{
								curveCode=0;
							}
                            else if (ratio >= 3.9 && ratio < 9.9)
							{
								curveCode=24;
							}
                            else if (ratio >= 9.9 && ratio < 14.9)
							{
								curveCode=26;
							}
                            else if (ratio >= 14.9 && ratio < 20.0)
							{
								curveCode=27;
							}
							else
							{
								curveCode=0;
							}
						}
						else
						{
							curveCode=0;
						}
					}
					return curveCode;
				}
				catch (Exception ex)
				{
					// Failures are logged through the project's log event and reported as -1, the
					// same value used for an empty fade.
					Fire_WriteLog(this, "Error SteinbergXML.MapFadeCurveCode.", true);
					Fire_WriteLog(this, ex.Message, true);
					return -1;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int MapFrameRateCode()
		{
			int result = -1;
			checked
			{
				// Ids 5 and 6 swap to codes 6 and 5. Any id outside 0–9 falls back to 3, which is
				// the same result as id 3.
				switch (FrameRateId)
				{
				case 0:
					result=12;
					break;
				case 1:
					result=2;
					break;
				case 2:
					result=13;
					break;
				case 3:
					result=3;
					break;
				case 4:
					result=4;
					break;
				case 5:
					result=6;
					break;
				case 6:
					result=5;
					break;
				case 7:
					result=7;
					break;
				case 8:
					result=14;
					break;
				case 9:
					result=15;
					break;
				default:
					result=3;
					break;
				}
				return result;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void SetFormatSpecifications()
		{
			PointRef=1;
			Format="SteinbergXML";
			FormatID="SteinbergXML";
			MaxNrOfTracks=100;
			MaxClipNameLength=128;
			MaxFileNameLength=70;
			// The clip gain cap is stored as the literal 24.0, while the volume cap is computed by
			// passing 6.0 to AudioCalculations.GetGainFc.
			MaxClipGainAllowed=24.0;
			MaxVolumeGainAllowed=AudioCalculations.GetGainFc(6.0);
		}

		/// <summary>
		/// The method body is empty, so aFade is left unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ConvertFade(Fade aFade)
		{
		}

		/// <summary>
		/// Not used in this module
		/// </summary>
		public override bool LoadNewProject(Project aProject)
		{
		    // Returns false for every input without reading aProject.
		    return false;
		}

		/// <summary>
		/// Not used in this module
		/// </summary>
		protected override int MapFadeToInternalId(string aFormat, double aParameter)
		{
		    return -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string DetectTimeSignature(string aFileName)
		{
			string result = string.Empty;
			bool isAudioDescriptor = false;
		    XmlTextReader xmlTextReader = null;
			try
			{
				xmlTextReader=new XmlTextReader(aFileName);
				// With a null resolver, the reader does not fetch any external resource referenced
				// by the file.
				xmlTextReader.XmlResolver=null;
				while (xmlTextReader.Read())
				{
					// Only start elements named fileDescriptor that carry attributes are checked.
					// GetAttribute returns null when there is no type attribute, and null equals
					// neither string.
					if (xmlTextReader.NodeType==XmlNodeType.Element && xmlTextReader.Name=="fileDescriptor" && xmlTextReader.HasAttributes)
					{
						string attribute = xmlTextReader.GetAttribute("type");
						// The comparison is exact and case-sensitive. The loop stops at the first
						// element whose type matches either value, so the rest of the file is not
						// read.
						if (attribute == "com.steinberg.nuendo.file.audio.descriptor" || attribute=="com.steinberg.nuendo.file.audio.descriptor.lazy")
						{
							isAudioDescriptor=true;
							break;
						}
					}
				}
				if (isAudioDescriptor)
				{
					// Finding a descriptor yields "48k". Reaching the end of the file without one
					// leaves the empty string.
					result="48k";
				}
				return result;
			}
			catch (XmlException ex)
			{
				// Malformed XML is logged separately from other errors, but both paths return an
				// empty string, just as a file without a descriptor does.
				Fire_WriteLog(this, "Problem reading file: ", true);
				Fire_WriteLog(this, ex.Message, true);
				return string.Empty;
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, "Error SteinbergXML.DetectTimeSignature.", true);
				Fire_WriteLog(this, ex.Message, true);
				return string.Empty;
			}
			finally
			{
				// The reader stays null if its constructor threw, so the check keeps Close from
				// throwing inside finally.
				if (xmlTextReader != null)
                {
                    xmlTextReader.Close();
                }
			}
		}
	}
}
