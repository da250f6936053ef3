/*
 * Turns a loaded source project into a target-format project and prepares its media.
 * PrepareConversion clones the checked audio and video tracks into the destination project and
 * works out the normalising gains. StartConversion then prunes tracks and rewrites clips, points,
 * markers and fades on that output, in place. CalculateProjectOffSet stores a millisecond shift in
 * a field that HandleProjectOffSet later applies to clips and markers, so the first must run
 * before the second. The media methods copy or split audio files, copy video files and create or
 * restore placeholder files, reporting through the log event and the background worker.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using BraviBex.EventHandlers;

using BraviBex.Audio_Formats;

namespace BraviBex.Model
{
	/// <summary>
	/// Holds one source project and one output project for a whole run. The same instance carries
	/// the gain results and the session offset between calls, and messages go out through the three
	/// events rather than being returned.
	/// </summary>
	public class Conversion
	{
		/// <summary>
		/// Fade-level normalising gain in dB, worked out by CheckClipVolGain from the ratio of
		/// allowed to source maximum volume; zero when no reduction is needed.
		/// </summary>
		private double calcGainFadeDB;
		/// <summary>
		/// Clip-level normalising gain in dB, set by CheckGain as allowed maximum minus source
		/// maximum; it is negative whenever it is set, e.g. 6 allowed and 9.5 found gives -3.5.
		/// </summary>
		private double calcGainDB;
		/// <summary>
		/// Millisecond shift found by CalculateProjectOffSet and consumed by HandleProjectOffSet;
		/// when it is zero, HandleProjectOffSet leaves all times alone.
		/// </summary>
		private double preSessionMillisOffSet;
		/// <summary>
		/// The shift above converted at the output sample rate by HandleProjectOffSet and added to
		/// marker read times, e.g. 500 ms at 48000 gives 24000.
		/// </summary>
		private long preSessionFrameOffSet;
		/// <summary>
		/// Set together with its value by CheckGain at the end of PrepareConversion; the public
		/// properties also let callers override both afterwards.
		/// </summary>
		private bool normalizeClipGain;
		private int normalizeClipGainValue;
		/// <summary>
		/// Set together with its value by CheckClipVolGain at the end of PrepareConversion.
		/// </summary>
		private bool normalizeVolumeGain;
		private int normalizeVolumeGainValue;

		/// <summary>
		/// Raised through Fire_WriteLog for every message; the flag separates errors from progress
		/// notes.
		/// </summary>
		public event WriteLogEventHandler WriteLog;
		public event ProgressEventHandler UpdateProgress;
		public event ProgressStatusEventHandler UpdateProgressStatus;

		/// <summary>
		/// Source of the conversion, given only through the two-argument constructor; the
		/// parameterless one leaves it null, and PrepareConversion, the point handlers and
		/// ConvertMarkers all dereference it.
		/// </summary>
		private Project InputProject;

		private UserSettings _userSettings;

		public UserSettings UserSettings
		{
			get { return _userSettings; }
			set { _userSettings = value; }
		}

		/// <summary>
		/// Destination project. PrepareConversion or the TargetProject setter must assign it before
		/// any other step, since every later method reads it.
		/// </summary>
		private Project outPutProject;

		public bool NormalizeClipGain
		{
			get { return normalizeClipGain;	}
			set { normalizeClipGain = value; }
		}
	
		public int NormalizeClipGainValue
		{
			get	{	return normalizeClipGainValue;	}	
			set	{	normalizeClipGainValue = value;	}	
		}
	
		public bool NormalizeVolumeGain
		{
			get	{	return normalizeVolumeGain;		}	
			set	{	normalizeVolumeGain = value;	}	
		}
	
		public int NormalizeVolumeGainValue
		{
			get	{	return normalizeVolumeGainValue;	}	
			set	{	normalizeVolumeGainValue = value;	}	
		}
	
		public Project TargetProject
		{
			get	{ return outPutProject;	}	
			set	{ outPutProject = value; }	
		}
	
		/// <summary>
		/// Leaves the source project and settings unset, so the caller has to supply TargetProject
		/// and UserSettings and may only call steps that do not read the source.
		/// </summary>
		public Conversion()
		{
			calcGainDB = 0;
			calcGainFadeDB = 0;
			preSessionMillisOffSet = 0;
			preSessionFrameOffSet = 0;
			normalizeClipGain = false;
			normalizeClipGainValue = 0;
			normalizeVolumeGain = false;
			normalizeVolumeGainValue = 0;
		}

		public Conversion(Project aSourceProject, UserSettings anUserSetting)
		{
			calcGainDB = 0;
			calcGainFadeDB = 0;
			preSessionMillisOffSet = 0;
			preSessionFrameOffSet = 0;
			normalizeClipGain = false;
			normalizeClipGainValue = 0;
			normalizeVolumeGain = false;
			normalizeVolumeGainValue = 0;

			InputProject = aSourceProject;
			_userSettings = anUserSetting;
		}
		
		/// <summary>
		/// Each Fire_ method checks for subscribers first, so raising an event with no listener
		/// does nothing instead of calling a null delegate.
		/// </summary>
		public void Fire_WriteLog(object sender, String text, bool isError)
		{ 
				if (WriteLog != null) 
					WriteLog(sender, text, isError);
		}
		
		public void Fire_UpdateProgress(object sender, int percent)
		{
				if (UpdateProgress != null) 
					UpdateProgress(sender, percent);
		}

		public void Fire_UpdateProgressStatus(object sender, String text)
		{
				if (UpdateProgressStatus != null) 
					UpdateProgressStatus(sender, text);
		}

		/// <summary>
		/// Builds the output from the checked source tracks and returns false only when an
		/// exception is caught and logged. It links source and destination first, so the source
		/// project's ConvertClipTo and SetTarget calls write into the same destination. It then
		/// empties the destination, copies audio tracks clip by clip, copies video tracks, and
		/// finally sets both normalising gains.
		/// </summary>
		public bool PrepareConversion(Project aDestinationProject)
		{
			int iNrOfTracksToCopy = 0, dumMilliSeconds = 0;
			bool splitFlag = false, mergeFlag = false;
			// Overlap level passed to ConvertClipTo: -1 for a clip on a single track, and 2, 21 or
			// 22 for a clip spanning this track and a neighbour, as chosen below.
			int iOverlapLevel = -1;
			long dumLongTime = 0;

			try
			{
				// Linked before anything else so that the source project's conversion calls below
				// see the destination.
				InputProject.TargetProject = aDestinationProject;

				outPutProject = aDestinationProject;
				outPutProject.SessionStart = InputProject.SessionStart;
				outPutProject.EditInFirst = InputProject.EditInFirst;			

				//--> check if we have tracks to convert
				foreach (Track aTrack in InputProject.TrackList)
				{
					if (aTrack.Checked)
					{
						iNrOfTracksToCopy++;
					}
				}

				// Both no checked track and too many checked tracks are only logged; the method
				// carries on and can still return true.
				if (iNrOfTracksToCopy == 0)
				{
					Fire_WriteLog(this, "No tracks selected for conversion?!!", false);
				}

				if (iNrOfTracksToCopy > outPutProject.MaxNrOfTracks)
				{
					Fire_WriteLog(this, "Number of tracks selected for conversion is greater than Maximum Number Of Tracks: " + outPutProject.MaxNrOfTracks + "!", false);
					Fire_WriteLog(this, "Did you select the correct target format?", false);
				}

				// A destination that already holds tracks is emptied first, including the clip
				// list inside each track, so nothing is added twice.
				if (outPutProject.TrackCount > 0)
				{
					foreach (Track aTrack in outPutProject.TrackList)
					{
						aTrack.ClipList.Clear();
					}

					outPutProject.TrackList.Clear();
					outPutProject.ClipList.Clear();
					outPutProject.AudioFileList.Clear();
				}

				for (int tracknr = 0; tracknr < InputProject.TrackList.Count; tracknr++)
				{
					Track sourceTrack = InputProject.TrackList[tracknr];
					Track UpperNeighbourTrack = null;
					Track LowerNeighbourTrack = null;

					// Neighbours are taken by list position: the next entry counts as the upper
					// neighbour and the previous as the lower one. Either stays null at the ends
					// of the list.
					if (tracknr < InputProject.TrackList.Count - 1)
						UpperNeighbourTrack = InputProject.TrackList[tracknr + 1];

					if (tracknr > 0)
						LowerNeighbourTrack = InputProject.TrackList[tracknr - 1];
				
					if (sourceTrack.Checked)
					{
						// Both flags stay false in this method, so every checked track that has no
						// mono or stereo content but at least one span is left out of the output.
						if (splitFlag == false && mergeFlag == false
							&& sourceTrack.MonoCount == 0 && sourceTrack.StereoCount == 0
							&& sourceTrack.SpanCount > 0)
						{
							// for the time being we ignore splits (split is always first leg
							// therefore we can treat and register it)
							// the second leg (merge) is always ignored
							continue;

						}

						// The output track is a clone numbered by its position in the destination,
						// so skipped tracks leave no gaps; the third track actually added gets Nr
						// 3 whatever its source number.
						Track targetTrack = (Track)sourceTrack.Clone();
						targetTrack.Nr = aDestinationProject.TrackList.Count + 1;
						targetTrack.NrOld = targetTrack.Nr;
						targetTrack.NrOrig = targetTrack.NrOrig; // unchanged

						// SOURCE TRACK IS ENTERED/SCANNED
						for (int sourceclipnr = 0; sourceclipnr < sourceTrack.ClipCount; sourceclipnr++)
						{
							Clip sourceClip = sourceTrack.ClipList[sourceclipnr];
							Clip nextClip = null;
							Clip prevClip = null;

							if (sourceclipnr < sourceTrack.ClipCount - 1)
								nextClip = sourceTrack.ClipList[sourceclipnr + 1];

							if (sourceclipnr > 0)
								prevClip = sourceTrack.ClipList[sourceclipnr - 1];

							// if clip is not in or out, destroy clip == discard clip
							if (sourceClip.DurationMillis == 0)
							{
								// Zero-length clips are removed from the source track itself, so
								// this method alters the input project, and such clips never reach
								// the output.
								dumMilliSeconds++;
								sourceTrack.ClipList.Remove(sourceClip);
								continue;
							}

							// A clip whose left and right track numbers match, or that has no
							// right track (-1), sits on one track and gets level -1.
							if (sourceClip.TrackLeft == sourceClip.TrackRight ||
								sourceClip.TrackRight == -1)
							{
								iOverlapLevel = -1;
							}
							else
							{
								// A spanning clip seen from its left track gets 2 when the
								// neighbour is checked as well, and 21 when only this side is
								// converted.
								if (sourceClip.TrackLeft == sourceTrack.Nr)
								{
									if (UpperNeighbourTrack.Checked)
									{
										iOverlapLevel = 2;
									}
									else
									{	
										iOverlapLevel = 21;                
									}
								}
								else if (sourceClip.TrackRight == sourceTrack.Nr)
								{
									if (LowerNeighbourTrack.Checked)
									{
										// this track will be treated as TrackLeft and handled as such
										// therefore we skip treatment now
										continue;
									}
									else
									{
										// Level 22 marks the right half of a span whose other
										// track is not converted.
										iOverlapLevel = 22;
									}
								}
							}

							// containing and overlapping clips
							if (prevClip != null)
							{
									// assuming that prevClip is fully contained
									// containing clip has priority over lower part of previous clip
									// algorithm assumes handling tracks from top to bottom

									// there are three overlap options. For now we only use the third overlap option
									//
									// 1) the prevClip has the same TrackLeft and TrackRight nrs as sourceClip
									//    so one half of the clip (the lower one) has to be removed on output
									//
									// 2) a clip is between sourceTrack and next track
									//    so one half of the clip (the part next to the next track in case of 21)
									//    and the other part has to be transfered as (22) on output
									//
									// 3) the prevClip is only partially overlapping sourceClip
									//    the full (21/22) part of sourceClip has to be transfered
									//    and the content of prevClip has to be removed in and out
									//    (for mixing onwards only the editINSamples have to be given as
									//     constraint, all other content are truncated by the application)

								if (prevClip.EditOutSamples > sourceClip.EditInSamples
									&& sourceClip.FadeIn != null && sourceClip.FadeOut != null
									&& sourceClip.FadeIn.Samples > 0 && sourceClip.FadeOut.Samples > 0)
								{
									// When both fades are present, an overlapping clip is
									// converted as it is; ConvertClipTimes is not called, so its
									// times are not adjusted against the previous clip.
									Clip auxClip = InputProject.ConvertClipTo(aDestinationProject, sourceClip, targetTrack, iOverlapLevel);
								}
								else if (prevClip.EditOutSamples > sourceClip.EditInSamples)
								{
									// An overlap without both fades is converted first, and its
									// times are then adjusted against the previous clip's end.
									Clip auxClip = InputProject.ConvertClipTo(aDestinationProject, sourceClip, targetTrack, iOverlapLevel);

									// avoid overwrite overlap fade out time
									if (sourceClip.OverlapInMillis > 0)
									{
										// transfer only if overlapping clips are mixed cross tracks
										// and the previous clip has a lower priority
										if (prevClip != null && prevClip.Layer >= sourceClip.Layer && prevClip.Priority > sourceClip.Priority)
										{
											// Adjusted only when the previous clip is on the same
											// or a higher layer and has greater priority;
											// otherwise a clip with an overlap time keeps its
											// converted times.
											InputProject.ConvertClipTimes(auxClip, prevClip.EditOutSamples, sourceClip.EditOutSamples, targetTrack, sourceclipnr);
										}
									}
									else
									{
										// only the containing has priority, the underlying is cut off
										// note: expected behavior at least between pyramix and nuendo!!!

										// only the containing has priority, transfer means remove start
										if (prevClip.Layer >= sourceClip.Layer)
										{		
											// The cut point depends on the layers. If the previous
											// clip is on the same or a higher layer, its end is
											// used: previous ending at sample 96000 and this clip
											// starting at 90000 passes 96000 and 96000. Otherwise
											// this clip's start is used, passing 96000 and 90000.
											dumLongTime = prevClip.EditOutSamples;
										}
										else
										{
											dumLongTime = sourceClip.EditInSamples;
										}
										InputProject.ConvertClipTimes(auxClip, prevClip.EditOutSamples, dumLongTime, targetTrack, sourceclipnr);
									}
								}
								else
								{
									// The previous clip ends at or before this clip's start, so
									// there is nothing to adjust.
									Clip auxClip = InputProject.ConvertClipTo(aDestinationProject, sourceClip, targetTrack, iOverlapLevel);
								}
							}
							else
							{
								// The first clip of a track has no previous clip to overlap.
								Clip auxClip = InputProject.ConvertClipTo(aDestinationProject, sourceClip, targetTrack, iOverlapLevel);
							}
						}
						
						// The track is added once its whole clip loop is done.
						outPutProject.AddAudioTrack(targetTrack);

						// to determine maximum gain of digital project
						double gain = 0;
						short gainTracknr = 0;
						if (InputProject.MaxVolGain > outPutProject.MaxVolumeGainAllowed)
						{
							gain = outPutProject.MaxVolumeGainAllowed - InputProject.MaxVolGain;
							gainTracknr = Convert.ToInt16(gain);
							if (Math.IEEERemainder(gain, gainTracknr) > 0) gainTracknr++;
						}

						// The limit is compared with the source index after the track has been
						// added. With a limit of 8, the track at index 8 is still added before the
						// loop stops, and any later tracks are dropped.
						if (tracknr >= outPutProject.MaxNrOfTracks)
						{
							Fire_WriteLog(this, "Tracks tracks than " + outPutProject.MaxNrOfTracks + " - > IGNORED! " + tracknr, false);
							break;
						}
					}	// end copy existing track
				}	// end for track loop

				// Called once, after all audio tracks are in place.
				InputProject.SetTargetProjectAudio();

				// Video tracks are copied whole: each checked track is cloned and every one of its
				// clips is cloned into the new track, with no overlap handling.
				for (int tracknr = 0; tracknr < InputProject.VideoTrackCount; tracknr++)
				{
					Track sourceTrack = InputProject.VideoTrackList[tracknr];

					if (sourceTrack.Checked)
					{
						Track targetTrack = (Track)sourceTrack.Clone();

						foreach (Clip SourceClip in sourceTrack.ClipList)
						{
							Clip TargetClip = (Clip)SourceClip.Clone();
							TargetClip.Nr = outPutProject.VideoClipList.Count + 1;
							targetTrack.ClipList.Add(TargetClip);
						}

						outPutProject.VideoTrackList.Add(targetTrack);
					}

					// Runs on every pass of the video loop, whether or not the track was checked.
					InputProject.SetTargetProjectVideo();
				} // end video tracks loop

				// The target is read back from the source project after the set-up calls, so later
				// steps, including the two gain checks that follow, work on the instance the
				// source project now holds.
				outPutProject = InputProject.TargetProject;

				// determine gain for conversion
				CheckGain();

				// determine gain for mixing
				CheckClipVolGain();

				return true;
			}
			catch (Exception aException)
			{
				// Any exception ends preparation; whatever was copied so far stays in the
				// destination.
				Fire_WriteLog(this, "Error: Copy process tracks To Interim Project!", true);
				Fire_WriteLog(this, aException.Message, true);
				return false;
			}
		}

		/// <summary>
		/// Sets the clip normalising gain when the source's maximum clip gain exceeds what the
		/// target allows. The value is the dB difference rounded down: allowed 6 and source 9.5
		/// give -3.5, floored to -4. The remainder of -3.5 by -4 is -3.5, which is not above zero,
		/// so -4 stays. Otherwise every clip-gain field is reset to zero.
		/// </summary>
		private void CheckGain()
		{
			// determine gain for conversion
			if (InputProject.MaxClipGain > outPutProject.MaxClipGainAllowed)
			{
				NormalizeClipGain = true;
				calcGainDB = (outPutProject.MaxClipGainAllowed) - InputProject.MaxClipGain;
				NormalizeClipGainValue = Convert.ToInt32(Math.Floor(calcGainDB));
				if ((calcGainDB % NormalizeClipGainValue) > 0) { NormalizeClipGainValue += 1; }
			}
			else
			{
				NormalizeClipGain = false;
				NormalizeClipGainValue = 0;
				calcGainDB = 0;
			}
		}

		/// <summary>
		/// Follows the same pattern for the mix volume, but the dB figure comes from the ratio of
		/// allowed to source maximum passed through GetGaindB. It is then rounded down with the
		/// same remainder check.
		/// </summary>
		private void CheckClipVolGain()
		{
			// determine gain for clip volume (full mix gain)
			if (InputProject.MaxVolGain > outPutProject.MaxVolumeGainAllowed)
			{
				NormalizeVolumeGain = true;
				calcGainFadeDB = outPutProject.MaxVolumeGainAllowed / InputProject.MaxVolGain;
				calcGainFadeDB = AudioCalculations.GetGaindB(calcGainFadeDB);
				NormalizeVolumeGainValue = Convert.ToInt32(Math.Floor(calcGainFadeDB));
				if ((calcGainFadeDB % NormalizeVolumeGainValue) > 0) { NormalizeVolumeGainValue += 1; }
			}
			else
			{
				NormalizeVolumeGain = false;
				calcGainFadeDB = 0;
				NormalizeVolumeGainValue = 0;
			}
		}

		/// <summary>
		/// Reworks the prepared output in place and returns false only on a caught exception. The
		/// settings passed in replace the stored ones and decide every optional step. Tracks are
		/// pruned first, points and markers are handled on the pruned list, everything is sorted,
		/// and clip numbering, overlaps and fades are then computed on the sorted clip list.
		/// </summary>
		public bool StartConversion(UserSettings aUserSettings, BackgroundWorker aWorker, DoWorkEventArgs e)
		{
			_userSettings = aUserSettings;

			try
			{
				Fire_WriteLog(this, "Start Converting...", false);

				// TRACKS SCAN AND TRACK DELETION
				int tracksIndex = 0;
				// The index advances only when a track is kept, because a removal shifts the next
				// track into the same slot.
				while (tracksIndex < outPutProject.TrackList.Count)
				{
					Track outTrack = outPutProject.TrackList[tracksIndex];

					// A track counts as empty when it has no clips and no spans.
					if (UserSettings.IgnoreEmptyTracks)
					{
						if (outTrack.ClipCount == 0 && outTrack.SpanCount == 0)
						{
							outPutProject.TrackList.Remove(outTrack);
							continue;
						}
					}

					if (UserSettings.IgnoreAlternativeTracksOrLayers)
					{
						if (outTrack.IsAlternativeTrack)
						{
							outPutProject.TrackList.Remove(outTrack);
							continue;
						}
					}

					tracksIndex++;
				}
				
				// recount the hard index
				outPutProject.ReIndexAudioFiles();

				// POINTS //
				// VOLUME
				if (UserSettings.TranslateVolumeCurves)
					HandleVolumePoints();

				// PAN
				if (UserSettings.TranslatePanoramaCurves)
					HandlePanoramaPoints();				

				// METADATA
				if (UserSettings.UseMarkers || UserSettings.UsePQData)
					ConvertMarkers();

				// Sorting comes before numbering, so clip Nr and Id follow the sorted order, and
				// the neighbours used below are neighbours in that order.
				outPutProject.SortEverything();

				// Small projects get longer padding: under 10 clips five zeros, under 100 four,
				// and so on down to one zero under 100000. Larger counts keep the initial five.
				string formatSpec = "00000";
				if (outPutProject.ClipCount < 10) formatSpec = "00000";
				else if (outPutProject.ClipCount < 100) formatSpec = "0000";
				else if (outPutProject.ClipCount < 1000) formatSpec = "000";
				else if (outPutProject.ClipCount < 10000) formatSpec = "00";
				else if (outPutProject.ClipCount < 100000) formatSpec = "0";

				for (int clipNr = 0; clipNr < outPutProject.ClipCount; clipNr++)
				{
					Clip outClip = outPutProject.ClipList[clipNr];

					Clip NextOutClip = null;
					Clip PrevOutClip = null;

					if (clipNr < outPutProject.ClipCount - 1)
						NextOutClip = outPutProject.ClipList[clipNr + 1];

					if (clipNr > 0)
						PrevOutClip = outPutProject.ClipList[clipNr - 1];

					// CLIP GAIN
					if (UserSettings.TranslateClipGain)
					{
						// The user rescale is added in dB to the left level before clamping, so it
						// can never push the level past the target maximum; 4 dB plus 3 with a
						// maximum of 6 ends at 6.
						outClip.LeveldbL += UserSettings.RescaleClipGainValue;
					}

					if (outClip.LeveldbL > outPutProject.MaxClipGainAllowed)
					{
						outClip.LeveldbL = outPutProject.MaxClipGainAllowed;
					}

					outClip.LeveldbR = outClip.LeveldbR; // unchanged

					// The right channel takes the left factor, so both channels end with the same
					// linear level whatever LeveldbR holds.
					outClip.LevelFcL = AudioCalculations.GetGainFc(outClip.LeveldbL);
					outClip.LevelFcR = outClip.LevelFcL;

					// Nr and Id are both the 1-based position in the sorted list.
					outClip.Nr = clipNr + 1;
					outClip.Id = clipNr + 1;
					int clipAudioFileId = outClip.File.FileId;
					
					// on empty names set unique name for later target projects (e.g. DPressI)
					if (outClip.Name == String.Empty)
					{
						// Only empty names are replaced, using the prefix and the padding chosen
						// above.
						outClip.Name = "AudioClip" + String.Format("" + formatSpec + "", outClip.Nr);
					}

					// check for overlength and trim
					if (outClip.Name.Length >= outPutProject.MaxClipNameLength)
					{
						// An overlong name is cut and a suffix with the clip number is appended;
						// the cut length depends on the padding width.
						outClip.Name = outClip.Name.Remove(outPutProject.MaxClipNameLength - 2 - formatSpec.Length);
						outClip.Name += "Clip" + (clipNr + 1);
					}

					// for playlist formats calculate required overlaps
					// finally the Target can decide what it does with the information
					// what is important for playlist concept is the framecount primarily
					// till now there is no aggreate function for overlaps
					if (NextOutClip != null)
						if (NextOutClip.TrackNr == outClip.TrackNr)
						{
							// Only the next clip in sorted order on the same track is tested. A
							// clip at 1000-5000 ms followed by one at 4000-8000 ms overlaps by
							// 1000 ms. That value is stored as the out-overlap here and the
							// in-overlap on the next clip, and the project overlap count rises by
							// one.
							if (NextOutClip.EditInMillis < outClip.EditOutMillis && NextOutClip.EditOutMillis > outClip.EditInMillis)
							{
								double OveralppInMillis = Math.Round(outClip.EditOutMillis - NextOutClip.EditInMillis, 6);
								outClip.OverlapOutMillis = OveralppInMillis;
								NextOutClip.OverlapInMillis = OveralppInMillis;
								outPutProject.OverlapCount++;
							}
						}

					// Fades are handled per clip after the overlap values are set, because the
					// ignore-fades path subtracts from those overlap values.
					ConvertFades(outClip);
				}

				// gets first clip point of whole project
				outPutProject.CalculateFirstAndLastEvent();

				Fire_WriteLog(this, "...Conversion done.", false);
				return true;
			}
			catch (Exception aException)
			{
				Fire_WriteLog(this, "Error: convert Session -", true);
				Fire_WriteLog(this, aException.Message, true);
				return false;
			}
		}

		/// <summary>
		/// Parses the record start and project offset into milliseconds, as frame timecode at the
		/// output frame rate or as time text. The listed target formats keep the offset as their
		/// session start, and the shift is measured from the source's first edit. All other formats
		/// get session start 0, the shift is measured from the output's first edit, and the first
		/// and last edits move by it. A record start of 1 h (3600000 ms) and a first edit at 1000
		/// ms give a shift of 3599000 ms.
		/// </summary>
		public bool CalculateProjectOffSet(string aRecordStart, string aProjectOffSet, bool frameBased)
		{
			double startTime = 0;
			double offSetTime = 0;

			if (frameBased)
			{
				offSetTime = AudioCalculations.GetTimeMsecFromFrame(aProjectOffSet, outPutProject.FrameRateId);
				startTime = AudioCalculations.GetTimeMsecFromFrame(aRecordStart, outPutProject.FrameRateId);
			}
			else
			{
				offSetTime = AudioCalculations.GetMillisFromTime(aProjectOffSet);
				startTime = AudioCalculations.GetMillisFromTime(aRecordStart);
			}

			if (outPutProject.FormatID == ProFormatIds.CubaseSong || outPutProject.FormatID == ProFormatIds.CubaseWay || outPutProject.FormatID == ProFormatIds.CubaseWork ||
				outPutProject.FormatID == ProFormatIds.Fairlight || outPutProject.FormatID == ProFormatIds.Soundscape || outPutProject.FormatID == ProFormatIds.NuendoFile ||
				outPutProject.FormatID == ProFormatIds.PyramixSession || outPutProject.FormatID == ProFormatIds.PyramixVirtualTracksSession || outPutProject.FormatID == ProFormatIds.PyramixVirtualTracksLite ||
				outPutProject.FormatID.Equals(ProFormatIds.ProTools6Session) || outPutProject.FormatID.Equals(ProFormatIds.ProjectFiveFile) || outPutProject.FormatID.Equals(ProFormatIds.ProToolsSession) ||
				outPutProject.FormatID.Equals(ProFormatIds.DigitalPerformerSession))
			{
				// cubase, pyramix, nuendo, and most other sequencers have a start offset
				// (that is required by the application) and can therefore be
				// used for recalculation of the project star time
				outPutProject.SessionStart = (long)offSetTime;

				// pyramix sets it self to 0 based (first mark)
				// calc needed offset appending projectoffset/recordstart
				preSessionMillisOffSet = startTime - InputProject.EditInFirst;
			}
			else
			{
				// ... but for others no projecteoffset allowed (not required or can't handle)
				// for this reason all points are relocated and the track is expanded (if existing)

				outPutProject.SessionStart = 0;
				// Measured from the output rather than the source, because the output's edit range
				// is shifted right after.
				preSessionMillisOffSet = startTime - outPutProject.EditInFirst;

				// set the in/out for easier calculation (effects all points)
				outPutProject.EditInFirst += preSessionMillisOffSet;
				outPutProject.EditOutLast += preSessionMillisOffSet;
			}

			// check for session type
			if (outPutProject.FormatID == ProFormatIds.ProjectFiveFile)
			{
				// more than 12 hours
				if (outPutProject.EditOutLast > 43200000)
				{
					// 43200000 ms is 12 hours; for this one format only the last edit is compared.
					return false; // something is wrong
				}
			}
			else
			{
				//meassured in frames / milliseconds
				if (outPutProject.EditOutLast + outPutProject.SessionStart > 24 * 60 * 60 * 1000)
				{
					// 24 * 60 * 60 * 1000 is 86400000 ms, one day; here the session start counts
					// as well.
					return false; // something is wrong
				}
			}

			return true;
		}

		/// <summary>
		/// Applies the shift from CalculateProjectOffSet to every output clip and marker, and
		/// always returns true. Clip edit times move by the millisecond shift and their sample
		/// positions are recomputed at the output rate, e.g. 2000 ms at 48000 becomes sample 96000.
		/// Markers move by the shift converted to that rate and are clamped at zero. With no shift,
		/// only the sample offset is reset.
		/// </summary>
		public bool HandleProjectOffSet()
		{
			// relocate all data to the new recordstamp
			if (preSessionMillisOffSet != 0)
			{
				preSessionFrameOffSet = (long)System.Math.Round((preSessionMillisOffSet * outPutProject.SampleRate) / 1000);

				int outClipNr = 0;
				while (outClipNr < outPutProject.ClipCount)
				{
					Clip outClip = outPutProject.ClipList[outClipNr];

					outClip.EditInMillis += preSessionMillisOffSet;
					outClip.EditOutMillis += preSessionMillisOffSet;

					outClip.EditInSamples = (long)System.Math.Round(outClip.EditInMillis * outPutProject.SampleRate / 1000);
					outClip.EditOutSamples = (long)System.Math.Round(outClip.EditOutMillis * outPutProject.SampleRate / 1000);

					if (outClipNr == 0)
					{
						// The first clip seeds the first-edit value before the other clips are
						// compared with it.
						outPutProject.EditInFirst = outClip.EditInMillis;
					}
					else
					{
						if (outClip.EditInSamples < outPutProject.EditInFirst)
							outPutProject.EditInFirst = outClip.EditInSamples;
					}

					if (outClip.EditOutSamples > outPutProject.EditOutLast)
						outPutProject.EditOutLast = outClip.EditOutSamples;

					outClipNr++;
				}

				int markerNr = 0;
				while (markerNr < outPutProject.MarkerCount)
				{
					Marker outMarker = outPutProject.MarkerList[markerNr];
					outMarker.TimeWrite = outMarker.TimeRead + preSessionFrameOffSet;
					if (outMarker.TimeWrite < 0) outMarker.TimeWrite = 0; // safecatch
					markerNr++;
				}
			}
			else
			{
				preSessionFrameOffSet = 0;
			}

			return true;
		}

		/// <summary>
		/// Rewrites track volume automation for the output according to the two projects' point
		/// reference; only a source with reference 1 produces points here. Reference 1 to 1 copies
		/// points per track, and reference 1 to 0 re-bases them onto each clip. A final rescale
		/// applies to whatever points the output holds, regardless of the source reference.
		/// Exceptions are logged and swallowed, so StartConversion continues.
		/// </summary>
		private void HandleVolumePoints()
		{
			double TimeInMillis = 0, oldTimeInMillis = 0, oldValue = 1, prevPointTime = -1, prevPointValue = -1, lastPointTime = -1, lastPointValue = -1;
			bool insertedZeroPoint = false;

			Fire_WriteLog(this, "Start handling Volume Points", false);

			try
			{
				// create new points if conversion requires it
				if (InputProject.PointRef == 1)
				{
					// from session based level
					if (outPutProject.PointRef == 1 && InputProject.VolumePointsCount > 0)
					{
						for (int trackNr = 0; trackNr < InputProject.TrackList.Count; trackNr++)
						{
							// The run-tracking values start fresh for each source track. prev and
							// last hold the two most recently written points and drive the
							// duplicate and run-collapse tests below.
							insertedZeroPoint = false;
							prevPointTime = -1; prevPointValue = -1; lastPointTime = -1; lastPointValue = -1;

							Track SourceTrack = InputProject.TrackList[trackNr];

							if (SourceTrack.Checked == false)
								continue;

							List<Track> TargetTracks;
							// Target tracks are matched by name and original number, so a source
							// track that became several outputs gets its points on each of them.
							TargetTracks = outPutProject.FindTracksByNameAndOrigNr(SourceTrack.Name, SourceTrack.NrOrig);

							foreach (Track TargetTrack in TargetTracks)
							{
								for (int NewPointsNr = 0; NewPointsNr < SourceTrack.VolumePointList.Count; NewPointsNr++)
								{
									VolumePoint newPoint = (VolumePoint)SourceTrack.VolumePointList[NewPointsNr].Clone();

									// Position in samples: a millisecond position with no sample
									// position is converted, e.g. 250 ms at 48000 gives 12000.
									// Otherwise a non-negative sample position is used as it is,
									// and anything else becomes 0.
									if (newPoint.MixPositionInMsec != 0 && newPoint.MixPositionInSamples <= 0)
										TimeInMillis = Math.Round((newPoint.MixPositionInMsec * outPutProject.SampleRate / 1000));
									else if (newPoint.MixPositionInSamples >= 0)
										TimeInMillis = newPoint.MixPositionInSamples;
									else
										TimeInMillis = 0;

									// Before the first point later than 0, a point at 0 with value
									// 1.0 is written once, so the curve gets an origin.
									if (TimeInMillis > 0 && insertedZeroPoint == false)
									{
										oldTimeInMillis = 0.0;
										oldValue = 1.0;

										VolumePoint zeroPoint = new VolumePoint();
										zeroPoint.MixPositionInSamples = oldTimeInMillis;
										zeroPoint.Value = oldValue;

										insertedZeroPoint = true;

										if (TargetTrack.VolumePointList.Count > 0)
										{
											prevPointTime = lastPointTime;
											prevPointValue = lastPointValue;
											lastPointTime = oldTimeInMillis;
											lastPointValue = oldValue;
										}
										else
										{
											prevPointTime = -1;
											prevPointValue = -1;
											lastPointTime = oldTimeInMillis;
											lastPointValue = oldValue;
										}

										TargetTrack.VolumePointList.Add(zeroPoint);
									}

									oldValue = newPoint.Value;
									oldTimeInMillis = TimeInMillis;

									// A point that repeats the last written time and value adds
									// nothing and is dropped.
									if (lastPointTime == TimeInMillis && oldValue == lastPointValue)
									{
										continue;
									}

									// When three equal values come in a row, the last written
									// point is moved to the new time instead of adding one, so a
									// flat run keeps only its two ends. Values of 0.5 at 0, 100
									// and 200 leave points at 0 and 200.
									if (oldValue == prevPointValue && oldValue == lastPointValue)
									{
										// replace place holder point and time for stream of same point
										VolumePoint vPoint = TargetTrack.VolumePointList[TargetTrack.VolumePointList.Count - 1];
										vPoint.MixPositionInSamples = oldTimeInMillis;
										vPoint.Value = oldValue;

										if (TargetTrack.VolumePointList.Count > 0)
										{
											prevPointTime = lastPointTime;
											prevPointValue = lastPointValue;
											lastPointTime = oldTimeInMillis;
											lastPointValue = oldValue;
										}
										else
										{
											prevPointTime = -1;
											prevPointValue = -1;
											lastPointTime = oldTimeInMillis;
											lastPointValue = oldValue;
										}
									}
									else
									{
										VolumePoint vPoint = new VolumePoint();
										vPoint.MixPositionInSamples = oldTimeInMillis;
										vPoint.MixPositionInFrames = AudioCalculations.GetFramesFromMillis(oldTimeInMillis, outPutProject.FrameRateId);
										vPoint.Value = oldValue;

										if (TargetTrack.VolumePointList.Count > 0)
										{
											prevPointTime = lastPointTime;
											prevPointValue = lastPointValue;
											lastPointTime = oldTimeInMillis;
											lastPointValue = oldValue;
										}
										else
										{
											prevPointTime = -1;
											prevPointValue = -1;
											lastPointTime = oldTimeInMillis;
											lastPointValue = oldValue;
										}

										TargetTrack.VolumePointList.Add(vPoint);

										// A real point at 0 counts as the origin and prevents the
										// extra one.
										if (oldTimeInMillis == 0)
											insertedZeroPoint = true;
									}
								}
								
								// A track with no source points gets a single flat point at 0 with
								// value 1.0.
								if (SourceTrack.VolumePointList.Count == 0 && insertedZeroPoint == false)
								{
									oldTimeInMillis = 0.0;
									oldValue = 1.0;

									VolumePoint zeroPoint = new VolumePoint();
									zeroPoint.MixPositionInSamples = oldTimeInMillis;
									zeroPoint.Value = oldValue;

									insertedZeroPoint = true;

									prevPointTime = -1;
									prevPointValue = -1;
									lastPointTime = oldTimeInMillis;
									lastPointValue = oldValue;

									TargetTrack.VolumePointList.Add(zeroPoint);
								}

								// Sorted once per target track, after all of its points are in.
								TargetTrack.VolumePointList.Sort();
							}
						}
					}
					else if (outPutProject.PointRef == 0)
					{
						// from session based level to clip based level
						double insideMsecs = 0;
						double insideValue = 0;
						double insideMsecsBefore = 0;
						double insideValueBefore = 1;

						double outsideMsecs = 0;
						double outsideValue = -1;
						double outsideMsecsBefore = 0;
						double outsideValueBefore = -1;
						double outsideMsecsAfter = 0;
						double outsideValueAfter = 1;

						bool insertedEndPoint = false;

						for (int trackNr = 0; trackNr < InputProject.TrackList.Count; trackNr++)
						{
							insertedZeroPoint = false;
							Track SourceTrack = InputProject.TrackList[trackNr];
							if (SourceTrack.Checked == false)
								continue;

							List<Track> TargetTracks;
							TargetTracks = outPutProject.FindTracksByNameAndOrigNr(SourceTrack.Name, SourceTrack.NrOrig);

							foreach (Track TargetTrack in TargetTracks)
							{
								insertedZeroPoint = false;

								for (int outClipNr = 0; outClipNr < TargetTrack.ClipCount; outClipNr++)
								{
									Clip outClip = TargetTrack.ClipList[outClipNr];

									insideMsecsBefore = 0;
									insideValueBefore = 1.0;

									outsideMsecsBefore = 0;
									outsideValueBefore = -1.0;

									outsideMsecs = 0;
									outsideValue = -1.0;

									outsideMsecsAfter = 0;
									outsideValueAfter = 1.0;

									for (int sourcePointNr = 0; sourcePointNr < SourceTrack.VolumePointList.Count; sourcePointNr++)
									{
										VolumePoint sourcePoint = SourceTrack.VolumePointList[sourcePointNr];

										// Offset inside the clip: a clip starting at 10000 ms with
										// 4000 ms duration and a point at 12500 gives 2500.
										insideMsecs = sourcePoint.MixPositionInMsec - outClip.EditInMillis; // fade time == TimeInMillis
										insideValue = sourcePoint.Value; // fade value==point (both equal)

										// set for later determination
										if (insideMsecs == 0)
										{
											// The before/after bookkeeping records the nearest
											// points around the clip start and end; point creation
											// below depends only on the current offset.
											insideMsecsBefore = insideMsecs;
											insideValueBefore = insideValue;
											outsideMsecsBefore = insideMsecs;
											outsideValueBefore = insideValue;
										}
										else if (insideMsecs < 0)
										{
											insideMsecsBefore = insideMsecs;
											insideValueBefore = insideValue;
										}
										else if (insideMsecs > 0 && outsideValueBefore == -1)
										{
											outsideMsecsBefore = insideMsecs;
											outsideValueBefore = insideValue;
										}
										else if (insideMsecs > 0 && insideMsecs < outsideMsecsBefore)
										{
											outsideMsecsBefore = insideMsecs;
											outsideValueBefore = insideValue;
										}

										// shortest distance of outsideMsecs from the end (if outside before end of clip, NOT 0, and was not overwritten before e.g. setting it to 0 above)
										if (insideMsecs == outClip.DurationMillis)
										{
											outsideMsecs = insideMsecs;
											outsideValue = insideValue;
											outsideMsecsAfter = insideMsecs;
											outsideValueAfter = insideValue;
										}
										else if (insideMsecs > outClip.DurationMillis && outsideMsecsAfter < outClip.DurationMillis)
										{
											outsideMsecsAfter = insideMsecs;
											outsideValueAfter = insideValue;
										}
										else if (insideMsecs > 0 && insideMsecs < outClip.DurationMillis && insideMsecs > outsideMsecs)
										{
											outsideMsecs = insideMsecs;
											outsideValue = insideValue;
										}

										oldTimeInMillis = insideMsecs;
										oldValue = insideValue;

										// Only points with a non-negative value that fall inside
										// the clip, ends included, are written, under three cases:
										// start, end and interior.
										if (oldValue >= 0 && oldTimeInMillis >= 0 && oldTimeInMillis <= outClip.DurationMillis)
										{
											// create fade point on clip top
											if (insideMsecs == 0 && insertedZeroPoint == false)
											{
												VolumePoint vPoint = new VolumePoint();
												// Clip points are placed in source time, as the
												// offset plus the clip's source-in point; 2500 plus
												// 2000 gives 4500 ms.
												vPoint.MixPositionInMsec = oldTimeInMillis + outClip.SourceInMillis;
												vPoint.MixPositionInSamples = AudioCalculations.GetMillisFromSamples(vPoint.MixPositionInMsec, outPutProject.SampleRate);
												vPoint.MixPositionInFrames = AudioCalculations.GetFramesFromMillis(vPoint.MixPositionInMsec, outPutProject.FrameRateId);
												vPoint.Value = oldValue;

												if (TargetTrack.VolumePointList.Count > 0)
												{
													prevPointTime = lastPointTime;
													prevPointValue = lastPointValue;
													lastPointTime = oldTimeInMillis;
													lastPointValue = oldValue;
												}
												else
												{
													prevPointTime = -1;
													prevPointValue = -1;
													lastPointTime = oldTimeInMillis;
													lastPointValue = oldValue;
												}

												outClip.VolumePointList.Add(vPoint);
											}
											// create fade point on clip end
											else if (insideMsecs == outClip.DurationMillis && insertedEndPoint == false)
											{
												VolumePoint vPoint = new VolumePoint();
												vPoint.MixPositionInMsec = oldTimeInMillis + outClip.SourceInMillis;
												vPoint.MixPositionInSamples = AudioCalculations.GetMillisFromSamples(vPoint.MixPositionInMsec, outPutProject.SampleRate);
												vPoint.MixPositionInFrames = AudioCalculations.GetFramesFromMillis(vPoint.MixPositionInMsec, outPutProject.FrameRateId);
												vPoint.Value = oldValue;
												insertedEndPoint = true;

												if (TargetTrack.VolumePointList.Count > 0)
												{
													prevPointTime = lastPointTime;
													prevPointValue = lastPointValue;
													lastPointTime = oldTimeInMillis;
													lastPointValue = oldValue;
												}
												else
												{
													prevPointTime = -1;
													prevPointValue = -1;
													lastPointTime = oldTimeInMillis;
													lastPointValue = oldValue;
												}

												outClip.VolumePointList.Add(vPoint);
											}
											// create fade point on clip inside
											else if (insideMsecs > 0 && insideMsecs < outClip.DurationMillis)
											{
												VolumePoint vPoint = new VolumePoint();
												vPoint.MixPositionInMsec = oldTimeInMillis + outClip.SourceInMillis;
												vPoint.MixPositionInSamples = AudioCalculations.GetMillisFromSamples(vPoint.MixPositionInMsec, outPutProject.SampleRate);
												vPoint.MixPositionInFrames = AudioCalculations.GetFramesFromMillis(vPoint.MixPositionInMsec, outPutProject.FrameRateId);
												vPoint.Value = oldValue;

												if (TargetTrack.VolumePointList.Count > 0)
												{
													prevPointTime = lastPointTime;
													prevPointValue = lastPointValue;
													lastPointTime = oldTimeInMillis;
													lastPointValue = oldValue;
												}
												else
												{
													prevPointTime = -1;
													prevPointValue = -1;
													lastPointTime = oldTimeInMillis;
													lastPointValue = oldValue;
												}

												outClip.VolumePointList.Add(vPoint);
											}
										}
									}
								}
							}
						}
					}
				}

				// rescale volume levels if required
				if (UserSettings.RescaleVolume == true)
				{
					// from session based level
					if (outPutProject.PointRef == 1)
					{
						// For session-based output, each track point is multiplied by the linear
						// factor of the user's dB value and clamped to the range 0 to the maximum
						// allowed.
						foreach (Track outTrack in outPutProject.TrackList)
						{
							foreach (VolumePoint vPoint in outTrack.VolumePointList)
							{
								vPoint.Value = vPoint.Value * AudioCalculations.GetGainFc(UserSettings.RescaleVolumeValue);
								if (vPoint.Value > outPutProject.MaxVolumeGainAllowed)
									vPoint.Value = outPutProject.MaxVolumeGainAllowed;
								if (vPoint.Value < 0) vPoint.Value = 0;
							}
						}
					}
					else if (outPutProject.PointRef == 0)
					{
						// For clip-based output, the same scaling is applied to every clip's
						// points.
						foreach (Track outTrack in outPutProject.TrackList)
						{
							foreach (Clip outClip in outTrack.ClipList)
							{
								foreach (VolumePoint vPoint in outClip.VolumePointList)
								{
									vPoint.Value = vPoint.Value * AudioCalculations.GetGainFc(UserSettings.RescaleVolumeValue);
									if (vPoint.Value > outPutProject.MaxVolumeGainAllowed)
										vPoint.Value = outPutProject.MaxVolumeGainAllowed;
									if (vPoint.Value < 0) vPoint.Value = 0;
								}
							}
						}
					}
				}

				Fire_WriteLog(this, "Handling Volume Points done.", false);
			}
			catch (Exception aException)
			{
				Fire_WriteLog(this, "Error: Hanlding volume Points!", true);
				Fire_WriteLog(this, aException.Message, true);
			}
		}

		/// <summary>
		/// The pan counterpart of HandleVolumePoints, with the same two paths and run-collapse
		/// rules but no rescale step. Here the run-tracking values restart for every target track
		/// rather than every source track.
		/// </summary>
		private void HandlePanoramaPoints()
		{
			double TimeInMillis = 0, oldTimeInMillis = 0, oldValue = 1, prevPointTime = -1, prevPointValue = -1, lastPointTime = -1, lastPointValue = -1;
			bool insertedZeroPoint = false;

			try
			{
				Fire_WriteLog(this, "Start handling Pan Points", false);

				if (InputProject.PointRef == 1)
				{
					if (outPutProject.PointRef == 1)
					{
						// from session based level to session based level
						for (int trackNr = 0; trackNr < InputProject.TrackList.Count; trackNr++)
						{
							insertedZeroPoint = false;

							Track SourceTrack = InputProject.TrackList[trackNr];
							if (SourceTrack.Checked == false)
								continue;

							List<Track> TargetTracks;
							TargetTracks = outPutProject.FindTracksByNameAndOrigNr(SourceTrack.Name, SourceTrack.NrOrig);


							foreach (Track TargetTrack in TargetTracks)
							{
								TimeInMillis = 0;
								oldTimeInMillis = 0;
								oldValue = 1;

								prevPointTime = -1; prevPointValue = -1; lastPointTime = -1; lastPointValue = -1;

								insertedZeroPoint = false;

								for (int newPointNr = 0; newPointNr < SourceTrack.PanPointList.Count; newPointNr++)
								{
									PanPoint newPoint = SourceTrack.PanPointList[newPointNr];

									// Same position rule as for volume points.
									if (newPoint.MixPositionInMsec != 0 && newPoint.MixPositionInSamples <= 0)
										TimeInMillis = Math.Round((newPoint.MixPositionInMsec * outPutProject.SampleRate) / 1000);
									else if (newPoint.MixPositionInSamples >= 0)
										TimeInMillis = newPoint.MixPositionInSamples;
									else
										TimeInMillis = 0;

									if (TimeInMillis > 0 && insertedZeroPoint == false)
									{
										oldTimeInMillis = 0.0;
										oldValue = 1.0;

										PanPoint zeroPoint = new PanPoint();
										zeroPoint.MixPositionInSamples = oldTimeInMillis;
										zeroPoint.Value = oldValue;

										insertedZeroPoint = true;

										if (TargetTrack.PanPointList.Count > 0)
										{
											prevPointTime = lastPointTime;
											prevPointValue = lastPointValue;
											lastPointTime = oldTimeInMillis;
											lastPointValue = oldValue;
										}
										else
										{
											prevPointTime = -1;
											prevPointValue = -1;
											lastPointTime = oldTimeInMillis;
											lastPointValue = oldValue;
										}

										TargetTrack.PanPointList.Add(zeroPoint);

									}

									oldValue = newPoint.Value;
									oldTimeInMillis = TimeInMillis;

									if (lastPointTime == TimeInMillis && oldValue == lastPointValue)
									{
										continue;
									}

									// Equal runs collapse as they do for volume, except that the
									// last point is only touched when the target list already has
									// one.
									if (oldValue == prevPointValue && oldValue == lastPointValue)
									{
										// replace place holder point and time for stream of same pan value
										// get last point
										if (TargetTrack.PanPointList.Count > 0)
										{
											PanPoint vPoint = TargetTrack.PanPointList[TargetTrack.PanPointList.Count - 1];
											vPoint.MixPositionInSamples = oldTimeInMillis;
											vPoint.Value = oldValue;

											prevPointTime = lastPointTime;
											prevPointValue = lastPointValue;
											lastPointTime = oldTimeInMillis;
											lastPointValue = oldValue;
										}
										else
										{
											prevPointTime = -1;
											prevPointValue = -1;
											lastPointTime = oldTimeInMillis;
											lastPointValue = oldValue;
										}
									}
									else
									{
										PanPoint vPoint = new PanPoint();
										vPoint.MixPositionInSamples = oldTimeInMillis;
										vPoint.Value = oldValue;

										if (TargetTrack.VolumePointList.Count > 0)
										{
											prevPointTime = lastPointTime;
											prevPointValue = lastPointValue;
											lastPointTime = oldTimeInMillis;
											lastPointValue = oldValue;
										}
										else
										{
											prevPointTime = -1;
											prevPointValue = -1;
											lastPointTime = oldTimeInMillis;
											lastPointValue = oldValue;
										}

										TargetTrack.PanPointList.Add(vPoint);

										if (oldTimeInMillis == 0)
											insertedZeroPoint = true;
									}
								}

								// safeguard origin
								if (SourceTrack.PanPointList.Count == 0 && insertedZeroPoint == false)
								{
									oldTimeInMillis = 0.0;
									oldValue = 1.0;

									PanPoint zeroPoint = new PanPoint();
									zeroPoint.MixPositionInSamples = oldTimeInMillis;
									zeroPoint.Value = oldValue;

									insertedZeroPoint = true;

									prevPointTime = -1;
									prevPointValue = -1;
									lastPointTime = oldTimeInMillis;
									lastPointValue = oldValue;

									TargetTrack.PanPointList.Add(zeroPoint);
								}
								TargetTrack.PanPointList.Sort();
							}
						}
					}
					else if (outPutProject.PointRef == 0)
					{
						// from session based level to clip based level
						double insideMsecs = 0;
						double insideValue = 0;
						double insideMsecsBefore = 0;
						double insideValueBefore = 1;

						double outsideMsecs = 0;
						double outsideValue = -1;
						double outsideMsecsBefore = 0;
						double outsideValueBefore = -1;
						double outsideMsecsAfter = 0;
						double outsideValueAfter = 1;

						bool insertedEndPoint = false;

						for (int trackNr = 0; trackNr < InputProject.TrackList.Count; trackNr++)
						{
							insertedZeroPoint = false;

							Track SourceTrack = InputProject.TrackList[trackNr];
							if (SourceTrack.Checked == false)
								continue;

							List<Track> TargetTracks;
							TargetTracks = outPutProject.FindTracksByNameAndOrigNr(SourceTrack.Name, SourceTrack.NrOrig);

							foreach (Track TargetTrack in TargetTracks)
							{
								TimeInMillis = 0;
								oldTimeInMillis = 0;
								oldValue = 1;

								prevPointTime = -1; prevPointValue = -1; lastPointTime = -1; lastPointValue = -1;

								insertedZeroPoint = false;

								for (int outClipNr = 0; outClipNr < TargetTrack.ClipCount; outClipNr++)
								{
									Clip outClip = TargetTrack.ClipList[outClipNr];

									insideMsecsBefore = 0;
									insideValueBefore = 1.0;

									outsideMsecsBefore = 0;
									outsideValueBefore = -1.0;

									outsideMsecs = 0;
									outsideValue = -1.0;

									outsideMsecsAfter = 0;
									outsideValueAfter = 1.0;

									for (int sourcePointNr = 0; sourcePointNr < SourceTrack.PanPointList.Count; sourcePointNr++)
									{
										PanPoint sourcePoint = SourceTrack.PanPointList[sourcePointNr];

										// Offset inside the clip, as for volume; points before the
										// clip or after its end give negative or too-large offsets
										// and are not written.
										insideMsecs = sourcePoint.MixPositionInMsec - outClip.EditInMillis; // TimeInMillis = fade time
										insideValue = sourcePoint.Value; // fade value==point (both equal)

										// set for later determination
										if (insideMsecs == 0)
										{
											insideMsecsBefore = insideMsecs;
											insideValueBefore = insideValue;
											outsideMsecsBefore = insideMsecs;
											outsideValueBefore = insideValue;
										}
										else if (insideMsecs < 0)
										{
											insideMsecsBefore = insideMsecs;
											insideValueBefore = insideValue;
										}
										else if (insideMsecs > 0 && outsideValueBefore == -1)
										{
											outsideMsecsBefore = insideMsecs;
											outsideValueBefore = insideValue;
										}
										else if (insideMsecs > 0 && insideMsecs < outsideMsecsBefore)
										{
											outsideMsecsBefore = insideMsecs;
											outsideValueBefore = insideValue;
										}

										// shortest distance of outsideMsecs from the end (if outside before end of clip, NOT 0, and was not overwritten before e.g. setting it to 0 above)
										if (insideMsecs == outClip.DurationMillis)
										{
											outsideMsecs = insideMsecs;
											outsideValue = insideValue;
											outsideMsecsAfter = insideMsecs;
											outsideValueAfter = insideValue;
										}
										else if (insideMsecs > outClip.DurationMillis && outsideMsecsAfter < outClip.DurationMillis)
										{
											outsideMsecsAfter = insideMsecs;
											outsideValueAfter = insideValue;
										}
										else if (insideMsecs > 0 && insideMsecs < outClip.DurationMillis && insideMsecs > outsideMsecs)
										{
											outsideMsecs = insideMsecs;
											outsideValue = insideValue;
										}

										oldTimeInMillis = insideMsecs;
										oldValue = insideValue;

										if (oldValue >= 0 && oldTimeInMillis >= 0 && oldTimeInMillis <= outClip.DurationMillis)
										{
											// create fade point on clip top
											if (insideMsecs == 0 && insertedZeroPoint == false)
											{
												PanPoint vPoint = new PanPoint();
												vPoint.MixPositionInMsec = oldTimeInMillis + outClip.SourceInMillis;
												vPoint.MixPositionInSamples = AudioCalculations.GetMillisFromSamples(vPoint.MixPositionInMsec, outPutProject.SampleRate);
												vPoint.MixPositionInFrames = AudioCalculations.GetFramesFromMillis(vPoint.MixPositionInMsec, outPutProject.FrameRateId);
												vPoint.Value = oldValue;

												if (TargetTrack.VolumePointList.Count > 0)
												{
													prevPointTime = lastPointTime;
													prevPointValue = lastPointValue;
													lastPointTime = oldTimeInMillis;
													lastPointValue = oldValue;
												}
												else
												{
													prevPointTime = -1;
													prevPointValue = -1;
													lastPointTime = oldTimeInMillis;
													lastPointValue = oldValue;
												}

												outClip.PanPointList.Add(vPoint);
											}
											// create fade point on clip end
											else if (insideMsecs == outClip.DurationMillis && insertedEndPoint == false)
											{
												PanPoint vPoint = new PanPoint();
												vPoint.MixPositionInMsec = oldTimeInMillis + outClip.SourceInMillis;
												vPoint.MixPositionInSamples = AudioCalculations.GetMillisFromSamples(vPoint.MixPositionInMsec, outPutProject.SampleRate);
												vPoint.MixPositionInFrames = AudioCalculations.GetFramesFromMillis(vPoint.MixPositionInMsec, outPutProject.FrameRateId);
												vPoint.Value = oldValue;
												insertedEndPoint = true;

												if (TargetTrack.VolumePointList.Count > 0)
												{
													prevPointTime = lastPointTime;
													prevPointValue = lastPointValue;
													lastPointTime = oldTimeInMillis;
													lastPointValue = oldValue;
												}
												else
												{
													prevPointTime = -1;
													prevPointValue = -1;
													lastPointTime = oldTimeInMillis;
													lastPointValue = oldValue;
												}

												outClip.PanPointList.Add(vPoint);
											}
											// create fade point on clip inside
											else if (insideMsecs > 0 && insideMsecs < outClip.DurationMillis)
											{
												PanPoint vPoint = new PanPoint();
												vPoint.MixPositionInMsec = oldTimeInMillis + outClip.SourceInMillis;
												vPoint.MixPositionInSamples = AudioCalculations.GetMillisFromSamples(vPoint.MixPositionInMsec, outPutProject.SampleRate);
												vPoint.MixPositionInFrames = AudioCalculations.GetFramesFromMillis(vPoint.MixPositionInMsec, outPutProject.FrameRateId);
												vPoint.Value = oldValue;

												if (TargetTrack.VolumePointList.Count > 0)
												{
													prevPointTime = lastPointTime;
													prevPointValue = lastPointValue;
													lastPointTime = oldTimeInMillis;
													lastPointValue = oldValue;
												}
												else
												{
													prevPointTime = -1;
													prevPointValue = -1;
													lastPointTime = oldTimeInMillis;
													lastPointValue = oldValue;
												}

												outClip.PanPointList.Add(vPoint);
											}
										}
									}
								}
							}
						}
					}
				}

				Fire_WriteLog(this, "Handling Volume / Pan / Value Points done.", false);
			}
			catch (Exception aException)
			{
				Fire_WriteLog(this, "Error: Hanlding volume/pan/value Points!", true);
				Fire_WriteLog(this, aException.Message, true);
			}

		}

		/// <summary>
		/// Rewrites one clip's fades by the first enabled fade setting, checked in the order
		/// translate, ignore, create, edit; with none of them set, the fades are left as they are.
		/// Exceptions are logged, not rethrown.
		/// </summary>
		protected void ConvertFades(Clip aClip)
		{
			try
			{
				if (UserSettings.TranslateFades)
				{
					if (aClip.FadeIn != null)
					{
						Fire_WriteLog(this, "... invert fade for clip " + aClip.Name, false);
						if (aClip.FadeIn.Samples > 0)
						{
							// The target project reshapes the fade first; the sample count and
							// time texts are then rebuilt from its millisecond length at the
							// output rate.
							outPutProject.ConvertFade(aClip.FadeIn);
							aClip.FadeIn.Samples = (long)Math.Round((aClip.FadeIn.Millis / 1000) * outPutProject.SampleRate);
							aClip.FadeIn.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(aClip.FadeIn.Millis, 0);
							aClip.FadeIn.TimeInFrames = AudioCalculations.GetTimeInFramesFromMillis(aClip.FadeIn.Millis, outPutProject.FrameRateId);
							aClip.FadeIn.FrameCount = AudioCalculations.GetFramesFromMillis(aClip.FadeIn.Millis, outPutProject.FrameRateId);
						}
					}
					else
					{
						// A missing fade becomes an empty Fade object, so after translation both
						// fades are non-null.
						aClip.FadeIn = new Fade();
					}

					if (aClip.FadeOut != null)
					{
						Fire_WriteLog(this, "... invert fade out for clip " + aClip.Name, false);
						if (aClip.FadeOut.Samples > 0)
						{
							outPutProject.ConvertFade(aClip.FadeOut);
							aClip.FadeOut.Samples = (long)Math.Round((aClip.FadeOut.Millis / 1000) * outPutProject.SampleRate);
							aClip.FadeOut.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(aClip.FadeOut.Millis, 0);
							aClip.FadeOut.TimeInFrames = AudioCalculations.GetTimeInFramesFromMillis(aClip.FadeOut.Millis, outPutProject.FrameRateId);
							aClip.FadeOut.FrameCount = AudioCalculations.GetFramesFromMillis(aClip.FadeOut.Millis, outPutProject.FrameRateId);
						}
					}
					else
					{
						aClip.FadeOut = new Fade();
					}
				}
				else if (UserSettings.IgnoreFades)
				{
					Fire_WriteLog(this, "... ignore fades for clip", false);

					// For these target formats, the fade's cut length is removed from the clip
					// instead. Edits at 1000-5000 ms with cuts of 20 in and 30 out become
					// 1020-4970 ms, with duration 3950, and the overlaps shrink by the same
					// amounts.
					if (this.outPutProject.FormatID.Equals(ProFormatIds.TFF) ||
						this.outPutProject.FormatID.Equals(ProFormatIds.TFF6) ||
						this.outPutProject.FormatID.Equals(ProFormatIds.TFF8) ||
						this.outPutProject.FormatID.Equals(ProFormatIds.TFF15) ||
						this.outPutProject.FormatID.Equals(ProFormatIds.JazMcl))
					{
						if (aClip.FadeIn != null)
						{

							aClip.EditInMillis += aClip.FadeIn.CutMillis;
							aClip.SourceInMillis += aClip.FadeIn.CutMillis;
							aClip.OverlapInMillis -= aClip.FadeIn.CutMillis;
						}

						if (aClip.FadeOut != null)
						{
							aClip.EditOutMillis -= aClip.FadeOut.CutMillis;
							aClip.SourceOutMillis -= aClip.FadeOut.CutMillis;
							aClip.OverlapOutMillis -= aClip.FadeOut.CutMillis;
						}

						aClip.DurationMillis = aClip.EditOutMillis - aClip.EditInMillis;
					}

					// In every ignore case, both fades end up as empty objects.
					aClip.FadeIn = new Fade();
					aClip.FadeOut = new Fade();					
				}
				else if (UserSettings.CreateNonClickFades)
				{
					Fire_WriteLog(this, "Create fades for clip...", false);

					// apply new microfades
					Fade aFadeIn = new Fade();
					// Fixed 10 ms fades at both ends, with sample counts derived from the output
					// rate; the time texts are fixed strings rather than computed.
					aFadeIn.Id = 0;
					aFadeIn.Millis = 10;
					aFadeIn.Samples = (long)Math.Round((aFadeIn.Millis / 1000) * outPutProject.SampleRate);
					aFadeIn.TimeInMillis = "00:00:00:000";
					aFadeIn.TimeInFrames = "00:00:00:00";

					Fade aFadeOut = new Fade();
					aFadeOut.Id = 0;
					aFadeOut.Millis = 10;
					aFadeOut.Samples = (long)Math.Round((aFadeOut.Millis / 1000) * outPutProject.SampleRate);
					aFadeOut.TimeInMillis = "00:00:00:000";
					aFadeOut.TimeInFrames = "00:00:00:00";

					aClip.FadeIn = aFadeIn;
					aClip.FadeOut = aFadeOut;
				}
				else if (UserSettings.EditFades)
				{
					// Edit mode only writes an error entry; the fades stay untouched.
					Fire_WriteLog(this, "Edit fades is not implemented. Fades are skipped for conversion.", true);
				}
			}
			catch (Exception aException)
			{
				Fire_WriteLog(this, "Error: convert Fades!", true);
				Fire_WriteLog(this, aException.Message, true);
			}
		}

		/// <summary>
		/// Copies source markers into the output, keeping each position and mapping each read type
		/// to the same write type. Marker-data markers are dropped when markers are off, and PQ
		/// markers when PQ data is off. A marker carrying both flags is dropped if either setting
		/// is off.
		/// </summary>
		protected void ConvertMarkers()
		{
			int markerIndex = 0;

			while (markerIndex < InputProject.MarkerList.Count)
			{
				Marker aMarker = InputProject.MarkerList[markerIndex];

				// skip metadata
				if (aMarker.MarkerData && UserSettings.UseMarkers == false)
				{
					markerIndex++;
					continue;
				}
				else if (aMarker.PQData && UserSettings.UsePQData == false)
				{
					markerIndex++;
					continue;
				}
				else
				{
					// Only the clone is changed, so the source marker keeps its values.
					Marker auxMarker = (Marker)aMarker.Clone();

					switch (auxMarker.TypeRead)
					{
						// Known types keep their type and get the standard type name when unnamed.
						case (byte)MarkerType.Generic:
							auxMarker.TypeWrite = (byte)MarkerType.Generic;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = MarkerTypes.GetMarkerString(MarkerType.Generic);
							break;
						case (byte)MarkerType.TrackStart:
							auxMarker.TypeWrite = (byte)MarkerType.TrackStart;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = MarkerTypes.GetMarkerString(MarkerType.TrackStart);
							break;
						case (byte)MarkerType.SubIndex:
							auxMarker.TypeWrite = (byte)MarkerType.SubIndex;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = MarkerTypes.GetMarkerString(MarkerType.SubIndex);
							break;
						case (byte)MarkerType.TrackEnd:
							auxMarker.TypeWrite = (byte)MarkerType.TrackEnd;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = MarkerTypes.GetMarkerString(MarkerType.TrackEnd);
							break;
						case (byte)MarkerType.EndOfCD:
							auxMarker.TypeWrite = (byte)MarkerType.EndOfCD;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = MarkerTypes.GetMarkerString(MarkerType.EndOfCD);
							break;
						case (byte)MarkerType.SourceIn:
							auxMarker.TypeWrite = (byte)MarkerType.SourceIn;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = MarkerTypes.GetMarkerString(MarkerType.SourceIn);
							break;
						case (byte)MarkerType.SourceOut:
							auxMarker.TypeWrite = (byte)MarkerType.SourceOut;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = MarkerTypes.GetMarkerString(MarkerType.SourceOut);
							break;
						case (byte)MarkerType.DestinationIn:
							auxMarker.TypeWrite = (byte)MarkerType.DestinationIn;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = MarkerTypes.GetMarkerString(MarkerType.DestinationIn);
							break;
						case (byte)MarkerType.DestinationOut:
							auxMarker.TypeWrite = (byte)MarkerType.DestinationOut;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = MarkerTypes.GetMarkerString(MarkerType.DestinationOut);
							break;
						case (byte)MarkerType.PlaybackStarter:
							auxMarker.TypeWrite = (byte)MarkerType.PlaybackStarter;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = MarkerTypes.GetMarkerString(MarkerType.PlaybackStarter);
							break;
						case (byte)MarkerType.LoopStart:
							auxMarker.TypeWrite = (byte)MarkerType.LoopStart;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = MarkerTypes.GetMarkerString(MarkerType.LoopStart);
							break;
						case (byte)MarkerType.LoopEnd:
							auxMarker.TypeWrite = (byte)MarkerType.LoopEnd;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = MarkerTypes.GetMarkerString(MarkerType.LoopEnd);
							break;
						// Unknown types are written as generic; unnamed ones get a fixed name that
						// is made unique after sorting.
						default:
							auxMarker.TypeWrite = (byte)MarkerType.Generic;
							if (auxMarker.Name == String.Empty)
								auxMarker.Name = "Generic (fixed)";
							break;
					}

					auxMarker.TimeWrite = auxMarker.TimeRead;

					// An empty ISRC is filled with a fixed default code.
					if (auxMarker.ISRC == String.Empty) auxMarker.ISRC = "PT0QZ0000000";

					outPutProject.AddMarker(auxMarker);
				}

				markerIndex++;
			}

			// Sorting comes before renaming, so the suffix follows the sorted position; a
			// fixed-name marker at index 3 becomes Generic (fixed)_3.
			outPutProject.MarkerList.Sort();

			// check for empty marker names and set unique within targetproject
			// some formats have special marker naming requirements - e.g. pyramix
			for (int index = 0; index < outPutProject.MarkerList.Count; index++)
			{
				Marker skrew = outPutProject.MarkerList[index];
				if (skrew.Name == "Generic (fixed)")
					skrew.Name = skrew.Name + "_" + index;
			}
		}

		/// <summary>
		/// Works through the output's audio files. For the listed target formats it splits stereo
		/// files into mono pairs; otherwise it copies files into the target folder. Either way it
		/// adds up the project size. Cancellation is checked before each file and ends the method
		/// at once. Stereo files that were split are removed from the list only after the loop, and
		/// only if no cancellation was requested.
		/// </summary>
		public void HandleMedia(string aFolder, BackgroundWorker aBackgroundWorker, DoWorkEventArgs aWorkEventArgs, int aCurrentProgressValue)
		{
			bool splitStereoFiles = false;
			double fileSize = 0;
			bool fileIsValid = true;
			string targetFolder = aFolder;

			outPutProject.ProjectSize = 0;

			// Progress runs from the caller's value up to 90: starting at 30 leaves 60 points, and
			// with 4 files each file adds 15.
			int progressRange = 90 - aCurrentProgressValue;
			double progressStep = 0;
			double progress = 0;

			// these target formats require mono audio files
			if (outPutProject.FormatID == ProFormatIds.ProToolsSession || 
				outPutProject.FormatID.Equals(ProFormatIds.Soundscape) ||
				outPutProject.FormatID == ProFormatIds.NuendoFile ||
				outPutProject.FormatID == ProFormatIds.ProjectFiveFile ||
				outPutProject.FormatID == ProFormatIds.ProTools6Session ||
				outPutProject.FormatID == ProFormatIds.PyramixVirtualTracksLite ||
				outPutProject.FormatID == ProFormatIds.CubaseWork ||
				outPutProject.FormatID == ProFormatIds.CubaseSong ||
				outPutProject.FormatID == ProFormatIds.DigitalPerformerSession ||
				outPutProject.FormatID == ProFormatIds.Fairlight)
			{
				splitStereoFiles = true;
			}

			if (aFolder != String.Empty)
			{
				if (!Directory.Exists(targetFolder))
					Directory.CreateDirectory(targetFolder);
			}

			List<AudioFile> replacedFiles = new List<AudioFile>();
			// Counted once, before SplitClipsToFiles appends mono files, so those new entries are
			// not processed in this loop.
			int fileCount = outPutProject.AudioFileList.Count;
			progressStep = (double)progressRange / (double)fileCount;

			for (int fileIndex = 0; fileIndex < fileCount; fileIndex++)
			{
				try
				{
					AudioFile audioFile = outPutProject.AudioFileList[fileIndex];
					// The current id is kept before any renumbering during splitting.
					audioFile.FileIdOld = audioFile.FileId;

					if (aBackgroundWorker.CancellationPending)
					{
						aWorkEventArgs.Cancel = true;
						aBackgroundWorker.ReportProgress(0, "Conversion cancelled.");
						return;
					}

					progress += progressStep;
					aCurrentProgressValue = (int)Math.Floor(progress);

					// Already converted files need no handling, except for the five listed target
					// formats, which process them again.
					if (audioFile.StatusId == (short)AudioFileStatus.CONVERTED &&
						outPutProject.FormatID != ProFormatIds.TFF &&
						outPutProject.FormatID != ProFormatIds.TFF6 &&
						outPutProject.FormatID != ProFormatIds.TFF8 &&
						outPutProject.FormatID != ProFormatIds.TFF15 &&
						outPutProject.FormatID != ProFormatIds.JazMcl)
					{
						continue;
					}

					// 32-bit files are counted at three quarters of their data size, so 4000 bytes
					// counts as 3000.
					if (audioFile.BitRate == 32)
						fileSize = audioFile.DataSize / 4 * 3;
					else
						fileSize = audioFile.DataSize;

					outPutProject.ProjectSize += fileSize;

					// validate the audio file
					if (audioFile.SampleRate <= 0)
					{
						Fire_WriteLog(this, "Invalid sample rate in audio file " + audioFile.FileName + "!", true);
						fileIsValid = false;
					}

					if (audioFile.Channels <= 0)
					{
						Fire_WriteLog(this, "Invalid number of channels in audio file " + audioFile.FileName + "!", true);
						fileIsValid = false;
					}

					if (audioFile.BitRate <= 0)
					{
						Fire_WriteLog(this, "Invalid bit rate in audio file " + audioFile.FileName + "!", true);
						fileIsValid = false;
					}

					if (audioFile.DataSize == 0)
					{
						Fire_WriteLog(this, "No audio data in audio file " + audioFile.FileName + "!", true);
						fileIsValid = false;
					}

					// Each of the four checks logs its own message before the skip, and the flag
					// is reset so the next file starts valid.
					if (!fileIsValid)
					{
						Fire_WriteLog(this, "Audio file " + audioFile.FileName + " is skipped!", true);
						fileIsValid = true;
						continue;
					}

					string leftPath = String.Empty;
					string rightPath = String.Empty;

					// When audio conversion is off, placeholder files get their dummy written
					// first.
					if (!UserSettings.ConvertAudioFiles && audioFile.StatusId == (short)AudioFileStatus.DUMMY)
					{
						HandleDummyFile(ref audioFile, splitStereoFiles, 10);
					}

					if (splitStereoFiles && audioFile.Channels > 1)
					{
						string basePath = String.Empty;
						if (targetFolder != String.Empty)
							basePath = targetFolder + Path.DirectorySeparatorChar + audioFile.FileBaseName;
						else
							basePath = audioFile.FileDirectory + Path.DirectorySeparatorChar + audioFile.FileBaseName;

						// Split names are the base path plus the target's left or right suffix
						// plus an extension chosen by file type; any other type leaves both paths
						// empty.
						if (audioFile.TypeId == (short)FileFormatIds.RiffWave || audioFile.TypeId == (short)FileFormatIds.RiffWave64)
						{
							leftPath = basePath + outPutProject.SplitLeftFormat + ".wav";
							rightPath = basePath + outPutProject.SplitRightFormat + ".wav";
						}
						else if (audioFile.TypeId == (short)FileFormatIds.Aiff || audioFile.TypeId == (short)FileFormatIds.Aiff2)
						{
							leftPath = basePath + outPutProject.SplitLeftFormat + ".aif";
							rightPath = basePath + outPutProject.SplitRightFormat + ".aif";
						}
						else if (audioFile.TypeId == (short)FileFormatIds.TFFV)
						{
							leftPath = basePath + outPutProject.SplitLeftFormat + ".tff";
							rightPath = basePath + outPutProject.SplitRightFormat + ".tff";
						}

						aBackgroundWorker.ReportProgress(aCurrentProgressValue, "Splitting audio file " + audioFile.FilePath);

						// the file is already one of the split files
						if (audioFile.FilePath.ToLower().Equals(leftPath.ToLower()))
							continue;

						if (audioFile.FilePath.ToLower().Equals(rightPath.ToLower()))
							continue;

						// reuse existing split files
						if (File.Exists(leftPath) && UserSettings != null && !UserSettings.OverWriteExistingAudioFiles)
						{
							List<Clip> clips = outPutProject.FindClipsByAudioFile(audioFile);
							if (clips.Count > 0)
							{
								if (!SplitClipsToFiles(audioFile, clips, fileIndex, leftPath, rightPath, replacedFiles, true, true, false, aBackgroundWorker, aWorkEventArgs))
									return;

								Fire_WriteLog(this, "Split audio file " + leftPath + " already exists and is used.", false);
								continue;
							}
						}

						// An existing right file also stops the split: its clips are rewired only
						// when overwriting is off, and the file is skipped either way.
						if (File.Exists(rightPath))
						{
							if (UserSettings != null && !UserSettings.OverWriteExistingAudioFiles)
							{
								List<Clip> clips = outPutProject.FindClipsByAudioFile(audioFile);
								if (clips.Count > 0)
								{
									if (!SplitClipsToFiles(audioFile, clips, fileIndex, leftPath, rightPath, replacedFiles, false, false, false, aBackgroundWorker, aWorkEventArgs))
										return;
								}
							}

							Fire_WriteLog(this, "Split audio file " + rightPath + " already exists and is used.", false);
							continue;
						}

						// split the stereo file into two mono files
						if (MediaSplit(audioFile, targetFolder, audioFile.TypeId, leftPath, rightPath))
						{
							// After a successful split the clips are rewired, and a converted
							// stereo source may be deleted.
							List<Clip> clips = outPutProject.FindClipsByAudioFile(audioFile);
							if (clips.Count > 0)
							{
								if (!SplitClipsToFiles(audioFile, clips, fileIndex, leftPath, rightPath, replacedFiles, false, false, true, aBackgroundWorker, aWorkEventArgs))
									return;
							}
						}
					}
					else if (UserSettings != null && !UserSettings.NewFilesToNewFolder && !UserSettings.UseSourceFoldersForAudioFiles)
					{
						// copy the audio file into the target folder
						if (audioFile.StatusId != (short)AudioFileStatus.CONVERTED && targetFolder != String.Empty)
						{
							// Copying applies only to files outside the target folder; an empty
							// target folder or a converted file leaves the file where it is.
							if (audioFile.FileDirectory != targetFolder)
							{
								string targetPath = String.Empty;
								if (targetFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
								{
									targetPath = targetFolder + audioFile.FileName;
								}
								else
								{
									// The separator is appended to the shared folder string, so
									// later files take the other branch, and the stored directory
									// ends with a separator.
									targetFolder = targetFolder + Path.DirectorySeparatorChar;
									targetPath = targetFolder + audioFile.FileName;
								}

								if (audioFile.FilePath.ToLower().Equals(targetPath.ToLower()))
									continue;

								// An existing copy is overwritten only when that is allowed;
								// otherwise the file is simply pointed at the existing copy.
								if (File.Exists(targetPath))
								{
									if (UserSettings != null && UserSettings.OverWriteExistingAudioFiles)
									{
										Fire_WriteLog(this, "Overwriting audio file " + targetPath, false);
										try
										{
											aBackgroundWorker.ReportProgress(aCurrentProgressValue, "Copying audio file " + audioFile.FilePath);
											File.Copy(audioFile.FilePath, targetPath, UserSettings.OverWriteExistingAudioFiles);
											audioFile.FilePathOriginal = audioFile.FilePath;
											audioFile.FilePath = targetPath;
											audioFile.FileDirectory = targetFolder;
										}
										catch (Exception aException)
										{
											Fire_WriteLog(this, "Error: Copying audio file " + audioFile.FilePath + " to " + targetPath, true);
											Fire_WriteLog(this, aException.Message, true);
										}
									}
									else
									{
										audioFile.FilePathOriginal = audioFile.FilePath;
										audioFile.FilePath = targetPath;
										audioFile.FileDirectory = targetFolder;
										Fire_WriteLog(this, "Audio file " + targetPath + " already exists and is used.", false);
									}
								}
								else
								{
									try
									{
										aBackgroundWorker.ReportProgress(aCurrentProgressValue, "Copying audio file " + audioFile.FilePath);
										// If the copy fails, the file keeps its original path and
										// only the log shows the failure.
										File.Copy(audioFile.FilePath, targetPath);
										audioFile.FilePathOriginal = audioFile.FilePath;
										audioFile.FilePath = targetPath;
										audioFile.FileDirectory = targetFolder;
									}
									catch (Exception aException)
									{
										Fire_WriteLog(this, "Error: Copying audio file " + audioFile.FilePath + " to " + targetPath, true);
										Fire_WriteLog(this, aException.Message, true);
									}
								}
							}
						}
					}
				}
				catch (Exception aException)
				{
					Fire_WriteLog(this, "Error: Handling audio files!", true);
					Fire_WriteLog(this, aException.Message, true);
				}
			}

			// A cancellation requested during the last file is caught here too; in that case the
			// split stereo files stay listed.
			if (aBackgroundWorker.CancellationPending)
			{
				aWorkEventArgs.Cancel = true;
				aBackgroundWorker.ReportProgress(0, "Conversion cancelled.");
			}
			else
			{
				// the stereo files are replaced by their split files
				foreach (AudioFile replacedFile in replacedFiles)
				{
					outPutProject.AudioFileList.Remove(replacedFile);
				}
			}
		}

		/// <summary>
		/// Replaces a stereo file with its two mono files in the output and moves its clips. Both
		/// headers are read from disk, the stereo file is queued for removal, and the mono files
		/// are appended. The left file takes the stereo file's list index as its id; the right one
		/// takes the list count plus one, so with 5 entries after appending it gets 6. Returns
		/// false only on cancellation.
		/// </summary>
		private bool SplitClipsToFiles(AudioFile aStereoFile, List<Clip> aClipList, int aFileIndex, string aLeftPath, string aRightPath,
			List<AudioFile> aReplacedFiles, bool keepOldIdOnRightFile, bool shiftFollowingTracks, bool deleteConvertedSource,
			BackgroundWorker aBackgroundWorker, DoWorkEventArgs aWorkEventArgs)
		{
			AudioFile leftFile = new AudioFile();
			leftFile.GetHeader(aLeftPath);
			AudioFile rightFile = new AudioFile();
			rightFile.GetHeader(aRightPath);

			aReplacedFiles.Add(aStereoFile);
			outPutProject.AudioFileList.Add(leftFile);
			outPutProject.AudioFileList.Add(rightFile);

			leftFile.FileIdOld = aStereoFile.FileId;
			leftFile.FileId = aFileIndex;
			rightFile.FileId = outPutProject.AudioFileList.Count + 1;
			if (keepOldIdOnRightFile)
				rightFile.FileIdOld = aStereoFile.FileId;

			foreach (Clip leftClip in aClipList)
			{
				if (aBackgroundWorker.CancellationPending)
				{
					aWorkEventArgs.Cancel = true;
					aBackgroundWorker.ReportProgress(0, "Conversion cancelled.");
					return false;
				}

				// Only clips with channel codes 2 or 21 are split; all other clips keep the stereo
				// file.
				if (leftClip.TrackChannel != 2 && leftClip.TrackChannel != 21)
					continue;

				List<Track> tracks = outPutProject.FindTracksByNameAndOrigNr(leftClip.TrackName, leftClip.TrackNrOld);
				if (tracks == null)
					continue;

				// With one matching track, a clone for the right channel is inserted directly
				// after the left track and holds only the right clip.
				if (tracks.Count == 1)
				{
					// create a new track below for the right channel
					Track leftTrack = tracks[0];
					Track rightTrack = (Track)leftTrack.Clone();
					leftTrack.NrOld = leftTrack.Nr;
					rightTrack.Nr = leftTrack.Nr + 1;

					Clip rightClip = (Clip)leftClip.Clone();
					rightClip.Name += outPutProject.SplitRightFormat;
					leftClip.Name += outPutProject.SplitLeftFormat;
					rightClip.TrackNr = rightTrack.Nr;
					rightClip.TrackNrOld = rightTrack.NrOrig;
					rightClip.TrackName = rightTrack.Name;
					leftClip.File = leftFile;
					rightClip.File = rightFile;

					rightTrack.ClipList = new List<Clip>();
					rightTrack.ClipList.Add(rightClip);

					// When track numbers match positions, both branches give the same result. With
					// the left track Nr 3 at index 2, the tracks at indexes 3 and 4 become Nr 5
					// and 6, and the new track Nr 4 goes in at index 3.
					if (shiftFollowingTracks)
					{
						// Every track from the left track's position onward is renumbered one
						// higher, with its clips, to make room for the new track.
						for (int trackIndex = leftTrack.Nr; trackIndex < outPutProject.TrackList.Count; trackIndex++)
						{
							outPutProject.TrackList[trackIndex].Nr += 1;
							foreach (Clip movedClip in outPutProject.TrackList[trackIndex].ClipList)
								movedClip.TrackNr = outPutProject.TrackList[trackIndex].Nr;
						}
					}
					else
					{
						// The tracks from the new track's position on move one place down, with their clips.
						for (int trackIndex = rightTrack.Nr - 1; trackIndex < outPutProject.TrackList.Count; trackIndex++)
						{
							outPutProject.TrackList[trackIndex].Nr = trackIndex + 2;
							foreach (Clip movedClip in outPutProject.TrackList[trackIndex].ClipList)
								movedClip.TrackNr = trackIndex + 2;
						}
					}

					outPutProject.TrackList.Insert(leftTrack.Nr, rightTrack);
				}
				else if (tracks.Count == 2)
				{
					// the right channel track already exists
					string clipName = leftClip.Name;
					// With two matching tracks, the one holding the clip keeps it as the left
					// version, and the other receives a right-channel clone.
					foreach (Track aTrack in tracks)
					{
						if (aTrack.ClipList.Contains(leftClip))
						{
							leftClip.Name = clipName + outPutProject.SplitLeftFormat;
							leftClip.File = leftFile;
						}
						else
						{
							Clip rightClip = (Clip)leftClip.Clone();
							rightClip.Name = clipName + outPutProject.SplitRightFormat;
							rightClip.TrackNr = aTrack.Nr;
							rightClip.TrackName = aTrack.Name;
							rightClip.File = rightFile;
							aTrack.ClipList.Add(rightClip);
						}
					}
				}

				// A converted stereo source is deleted only in the fresh-split case; the existence
				// check means later clips skip the delete.
				if (deleteConvertedSource && aStereoFile.StatusId == (short)AudioFileStatus.CONVERTED)
				{
					if (File.Exists(aStereoFile.FilePath))
						File.Delete(aStereoFile.FilePath);
				}
			}

			return true;
		}

		/// <summary>
		/// When video translation is on, copies every output video file into the folder and
		/// repoints it; a failed copy keeps the old paths. Progress uses integer arithmetic: from
		/// 80 with 3 files, 15 / 3 gives 5, so 5, 10 and 15 are reported.
		/// </summary>
		public void HandleVideo(string aFolder, BackgroundWorker aBackgroundWorker, DoWorkEventArgs aWorkEventArgs, int aCurrentProgressValue)
		{
			int copiedFiles = 0;
			string targetPath = "";

			if (UserSettings.TranslateVideo)
			{
				if (!Directory.Exists(aFolder))
					Directory.CreateDirectory(aFolder);

				foreach (VideoFile videoFile in outPutProject.VideoFileList)
				{
					if (aBackgroundWorker.CancellationPending)
					{
						aWorkEventArgs.Cancel = true;
						aBackgroundWorker.ReportProgress(0, "Conversion cancelled.");
						return;
					}

					copiedFiles++;
					targetPath = aFolder + Path.DirectorySeparatorChar + videoFile.FileName;

					Fire_WriteLog(this, "Copy video file " + videoFile.FilePath + " to " + targetPath, false);
					aBackgroundWorker.ReportProgress((100 - aCurrentProgressValue - 5) / outPutProject.VideoFileList.Count * copiedFiles, "Copying video file " + videoFile.FilePath);

					try
					{
						File.Copy(videoFile.FullFileName, targetPath);
						videoFile.FilePathOriginal = videoFile.FilePath;
						// The directory is stored with a trailing separator.
						videoFile.FileDirectory = aFolder + Path.DirectorySeparatorChar;
						videoFile.FilePath = aFolder + Path.DirectorySeparatorChar + videoFile.FileName;
					}
					catch (Exception aException)
					{
						Fire_WriteLog(this, "Error: Copying video file " + videoFile.FilePath + " to " + targetPath, true);
						Fire_WriteLog(this, aException.Message, true);
					}
				}
			}
		}

		/// <summary>
		/// Creates the target folder when one is given and splits the source into the two paths,
		/// left first; success means the splitter returned 0.
		/// </summary>
		public bool MediaSplit(AudioFile anAudioFile, string aNewPath, int aNewTypeId, string aSavePathL, string aSavePathR)
		{
			if (aNewPath != String.Empty && !Directory.Exists(aNewPath))
				Directory.CreateDirectory(aNewPath);

			LibsndfileWrapper splitter = new LibsndfileWrapper();
			List<string> savePaths = new List<string>();
			savePaths.Add(aSavePathL);
			savePaths.Add(aSavePathR);

			return splitter.Split(anAudioFile.FilePath, savePaths) == 0;
		}

		/// <summary>
		/// Turns every not-found audio file in the list into a placeholder. It sets the status, a
		/// folder inside the output project, a prefixed name, defaults for missing format values, a
		/// type id and byte order, a rebuilt path and a matching audio format object. No file is
		/// written here; HandleDummyFile does that. Returns false when an exception stops the loop,
		/// and files handled before it stay changed.
		/// </summary>
		public bool SetDummyFiles (List<AudioFile> anAudioFileList)
		{
			try
			{

				// one three-way for creating dummys
				foreach (AudioFile outFile in anAudioFileList)
				{
					// validate input files
					if (outFile.StatusId == (short)AudioFileStatus.FILENOTFOUND)
					{
						// The original path is kept so ResetDummyFiles can restore it.
						outFile.FilePathOriginal = outFile.FilePath;
						outFile.StatusId = (short)AudioFileStatus.DUMMY;
						
						if (UserSettings.UseStandardFolderForAudioFiles)
							outFile.FileDirectory = outPutProject.Folder + System.IO.Path.DirectorySeparatorChar + "_Media_";
						else
							outFile.FileDirectory = outPutProject.Folder;

						// The prefix is added only once, so repeated calls do not stack it.
						if (!outFile.FileName.StartsWith("___DUMMY___"))
							outFile.FileName = "___DUMMY___"+outFile.FileName;

						// Missing values come from the output project, or else fixed defaults: 16
						// bits, 44100 Hz and one channel.
						if (outFile.BitRate <= 0)
						{
							if (outPutProject.BitRate > 0)
								outFile.BitRate = outPutProject.BitRate;
							else
								outFile.BitRate = 16;
						}
						
						if (outFile.SampleRate <= 0)
						{
							if (outPutProject.SampleRate > 0)
								outFile.SampleRate = outPutProject.SampleRate;
							else
								outFile.SampleRate = 44100;
						}
							
						if (outFile.Channels <= 0)
							outFile.Channels = 1;

						if(outFile.TypeId <= 0)
						{
							// The file type text is upper-cased before matching; unmatched types
							// default to BWAVE for the listed target formats and to RiffWave
							// otherwise.
							String myStr = outFile.FileType.ToUpper();
							switch( myStr )
							{
								case "BWF":
									outFile.TypeId = (short)FileFormatIds.BWAVE; 
									outFile.FileExt = ".wav";
									outFile.FileName = outFile.FileBaseName + "." + outFile.FileExt.ToLower();
									break;
							case "RIFF":
									outFile.TypeId = (short)FileFormatIds.RiffWave; 
									break;
							case "WAVE":
							case "W64":
									outFile.TypeId = (short)FileFormatIds.RiffWave64;
									break;
							case "AIFF":
									outFile.TypeId = (short)FileFormatIds.Aiff;
									break;
							case "AIFC":
									outFile.TypeId = (short)FileFormatIds.AiffC; 
									break;
							case "AIF2":
									outFile.TypeId = (short)FileFormatIds.Aiff2;
									break;
							case "AIFX":
									outFile.TypeId = (short)FileFormatIds.AudioIff; 
									break;
							case "SD2f":
									outFile.TypeId = (short)FileFormatIds.SD2f; 
									break;
							case "SD2r":
									outFile.TypeId = (short)FileFormatIds.SD2r; 
									break;
							case "TFFV":
									outFile.TypeId = (short)FileFormatIds.TFFV; 
									break;
							default:
									if (outPutProject.FormatID == ProFormatIds.ProToolsSession || 
										outPutProject.FormatID == ProFormatIds.Soundscape ||
										outPutProject.FormatID == ProFormatIds.NuendoFile ||
										outPutProject.FormatID == ProFormatIds.ProjectFiveFile ||
										outPutProject.FormatID == ProFormatIds.ProTools6Session ||
										outPutProject.FormatID == ProFormatIds.PyramixVirtualTracksLite ||
										outPutProject.FormatID == ProFormatIds.CubaseWork ||
										outPutProject.FormatID == ProFormatIds.CubaseSong ||
										outPutProject.FormatID == ProFormatIds.DigitalPerformerSession ||
										outPutProject.FormatID == ProFormatIds.Fairlight
										)
										outFile.TypeId = (short)FileFormatIds.BWAVE;
									else
										outFile.TypeId = (short)FileFormatIds.RiffWave;
									break;
							}

							// Only types assigned here get byte order and tag: byte order 0 for
							// the RIFF and TFFV types, 1 for the AIFF types, and tag 1 for all
							// three groups; BWAVE is left unchanged.
							switch( outFile.TypeId )
								{
									case (short)FileFormatIds.RiffWave64:
									case (short)FileFormatIds.RiffWave:
										outFile.ByteOrder = 0;
										outFile.Tag		  = (short)1;
										break;
									case (short)FileFormatIds.Aiff2:
									case (short)FileFormatIds.Aiff:
										outFile.ByteOrder = 1;
										outFile.Tag		  = (short)1;
										break;
									case (short)FileFormatIds.TFFV:
										outFile.ByteOrder = 0;
										outFile.Tag		  = (short)1;
										break;
									case (short)FileFormatIds.BWAVE:
										break;
								}
						}

						outFile.FilePath = outFile.FileDirectory + System.IO.Path.DirectorySeparatorChar + outFile.FileName;

						// The format object follows the type id, with a WAVE object for BWAVE and
						// for any other id.
						switch (outFile.TypeId)
						{
							case (short)FileFormatIds.RiffWave64:
							case (short)FileFormatIds.RiffWave:
								WAVEFile nWave = new WAVEFile();
								outFile.SetDummyAudioFormat(nWave);
								break;
							case (short)FileFormatIds.Aiff2:
							case (short)FileFormatIds.Aiff:
								AIFF nAIff = new AIFF();
								outFile.SetDummyAudioFormat(nAIff);
								break;
							case (short)FileFormatIds.TFFV:
								SscFormat nSscFormat = new SscFormat();
								outFile.SetDummyAudioFormat(nSscFormat);
								break;
							case (short)FileFormatIds.BWAVE:
							default:
								WAVEFile nBWAV = new WAVEFile();
								outFile.SetDummyAudioFormat(nBWAV);
								break;
						}
						
					}
				}
			}
			catch (Exception aException)
			{
				Fire_WriteLog(this, "Error: Creating DUMMY Files!", true);
				Fire_WriteLog(this, aException.Message, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Undoes SetDummyFiles for every placeholder: the prefix is removed, the original path
		/// restored and the header read again from the resulting file name. The status is not
		/// changed here. Returns false on any exception.
		/// </summary>
		public bool ResetDummyFiles(List<AudioFile> anAudioFileList)
		{
			try
			{

				// validate for DUMMY status
				foreach (AudioFile outFile in anAudioFileList)
				{
					// handle DUMMY status
					if (outFile.StatusId == (short)AudioFileStatus.DUMMY)
					{
						if (outFile.FileName.StartsWith("___DUMMY___"))
						{
							outFile.FileName = outFile.FileName.Replace("___DUMMY___", "");
						}

						outFile.FilePath = outFile.FilePathOriginal;
						outFile.GetHeader(outFile.FullFileName);
					}
				}	
			}
			catch (Exception aException)
			{
				Fire_WriteLog(this, "Error: Resetting DUMMY Files!", true);
				Fire_WriteLog(this, aException.Message, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Writes one placeholder file whose length is given in seconds. Size is bytes per second
		/// times the length: 48000 Hz, 2 channels and 24 bits give 288000 bytes a second, or
		/// 2880000 for 10 seconds. The folder is created first, nothing is written when the file
		/// has no format object, and errors are only logged.
		/// </summary>
		public void HandleDummyFile(ref AudioFile aDummyFile, bool splitAudio, int aDummyLength)
		{
			try
			{
				// ensure the folder or create it
				if (!System.IO.Directory.Exists(aDummyFile.FileDirectory))
					System.IO.Directory.CreateDirectory(aDummyFile.FileDirectory);

				//calculate file size for DUMMY
				aDummyFile.DataSize = ((aDummyFile.SampleRate * aDummyFile.Channels) * aDummyFile.BitRate) / 8;
				aDummyFile.DataSize = aDummyFile.DataSize * aDummyLength;

				// finally create the dummy, from the size just worked out
				if (aDummyFile.Format != null)
				{
					aDummyFile.SetDummyAudioFormat(aDummyFile.Format);
					aDummyFile.Format.CreateDummy(aDummyFile.FullFileName);
				}
			}
			catch (Exception aException)
			{
				Fire_WriteLog(this, "Error: Handling Dummy File!", true);
				Fire_WriteLog(this, aException.Message, true);
			}
		}

		/// <summary>
		/// Writes a 10-second placeholder for every output audio file that has dummy status.
		/// </summary>
		public void HandleDummyFiles()
		{
			for (int audioFileIndex = 0; audioFileIndex < outPutProject.AudioFileList.Count; audioFileIndex++)
			{
				AudioFile outFile = outPutProject.AudioFileList[audioFileIndex];

				// --- create dummy for only a placeholder at least
				if (outFile.StatusId == (short)AudioFileStatus.DUMMY)
				{
					HandleDummyFile(ref outFile, false, 10);
				}
			}	
		}
		
	}
}
