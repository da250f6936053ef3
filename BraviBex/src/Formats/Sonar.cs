/*
 * Connects the program's project model to a native library, CKPC, which reads and writes Sonar
 * project files through struct-based calls. Load asks the library for project info, then walks
 * tracks and their clips by one-based index and turns each struct into model objects. Clips that
 * name the same audio file share one AudioFile, and fades are attached to each clip. At the end
 * Load pulls automation points and markers as whole arrays, sized by count queries. Save runs the
 * reverse: it sends project, track, clip and fade structs, gathers automation into one list, sends
 * that list and the markers once, and ends with WriteFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using BraviBex.Model;

namespace BraviBex.Formats
{
	public class Sonar : ExternalLibrary
	{
		/// <summary>
		/// A new list is built on every read, so a caller that changes the result affects nothing
		/// else. The three audio file types are stored as their integer enum values.
		/// </summary>
		public override List<int> SupportedAudioFormats
		{
			get
			{
				List<int> lOut = new List<int>();
				lOut.Add((int)FileTypes.AIFF);
				lOut.Add((int)FileTypes.WAVE);
				lOut.Add((int)FileTypes.BWFWAVE);

				return lOut;
			}
		}
		/// <summary>
		/// Set once by the constructor and only returned afterward.
		/// </summary>
		private double APIVER;
		public override double Implemented_API_Version
		{
			get { return APIVER; }
		}

		public Sonar()
		{
			// Copies the model's API version, so Implemented_API_Version reports the version this
			// class was built against.
			APIVER = BraviBex.Model.ExternalLibrary.APIVERSION;
		}

		#region API
		/// <summary>
		/// Every entry point lives in the native library CKPC. C# long is 64 bits, and a bool
		/// return marshals as a 4-byte Win32 BOOL by default, so the native signatures must use
		/// these widths. Structs passed by ref are filled or read in place. Arrays marked [In, Out]
		/// are allocated by the caller and copied both ways, which is why Load sizes them from the
		/// matching count calls first.
		/// </summary>
		[DllImport("CKPC", EntryPoint = "prcGetAPIVersion")]
		static extern double GetAPIVersion();
	
		[DllImport("CKPC", EntryPoint = "prcGetProjectInformation")]
		static extern bool GetProjectInfo(ref ProjectStruct aProject);

		[DllImport("CKPC", EntryPoint = "prcGetTrackInfo")]
		static extern bool GetTrackInfo(long aTrackNumber, ref TrackStruct aTrack);

		[DllImport("CKPC", EntryPoint = "prcGetClipInfo")]
		static extern bool GetClipInfo(long aClipNumber, long aTrackNumber, ref ClipStruct aClip);

		[DllImport("CKPC", EntryPoint = "prcGetFadesOfClip")]
		static extern bool GetFadesOfClip(long aClipNr, long aTrackNr, [In, Out] FadeStruct[] aFade);

		[DllImport("CKPC", EntryPoint = "prcGetNumberOfAutomationPoints")]
		static extern long GetNumberOfAutomationPoints();

		[DllImport("CKPC", EntryPoint = "prcGetAutomationPointList")]
		static extern bool GetAutomationPointList([In, Out] AutomationPointStruct[] aAutomation);
		
		[DllImport("CKPC", EntryPoint = "prcGetNumberOfMarkers")]
		static extern long GetNumberOfMarkers();

		[DllImport("CKPC", EntryPoint = "prcGetMarkers")]
		static extern bool GetMarkers([In, Out] MarkerStruct[] markers);

		[DllImport("CKPC", EntryPoint = "prcGetNumberOfAudioFiles")]
		static extern long GetNumberOfAudioFiles();

		[DllImport("CKPC", EntryPoint = "prcGetAudioFiles")]
		static extern bool GetAudioFiles([In, Out] AudioFileStruct[] aAudioFiles);

		[DllImport("CKPC", EntryPoint = "prcSetProjectInformation")]
		static extern bool SetProjectInformation(ref ProjectStruct aProject);

		[DllImport("CKPC", EntryPoint = "prcSetTrackInfo")]
		static extern bool SetTrackInfo(long aTrackNumber, ref TrackStruct aTrack);

		[DllImport("CKPC", EntryPoint = "prcSetClipInfo")]
		static extern bool SetClipInfo(long aClipNumber, long aTrackNumber, ref ClipStruct aClip);

		[DllImport("CKPC", EntryPoint = "prcSetFadesOfClip")]
		static extern bool SetFadesOfClip(long aClipNr, long aTrackNr, [In, Out] FadeStruct[] aFade);

		[DllImport("CKPC", EntryPoint = "prcSetAutomationPointList")]
		static extern bool SetAutomationPointList([In, Out] AutomationPointStruct[] aAutomation, long aCount);

		[DllImport("CKPC", EntryPoint = "prcSetMarkers")]
		static extern bool SetMarkers([In, Out] MarkerStruct[] aMarkers, long aCount);

		[DllImport("CKPC", EntryPoint = "prcSetAudioFiles")]
		static extern bool SetAudioFiles([In, Out] AudioFileStruct[] aAudioFiles, long aCount);

		[DllImport("CKPC", EntryPoint = "prcWriteFile")]
		static extern bool WriteFile(string aFileName);

		#endregion

		#region Base_Overloads
		
		/// <summary>
		/// The values are sample rates in hertz, and the list is rebuilt on each read.
		/// </summary>
		public override List<int> SupportedSampleRates
		{
			get
			{
				List<int> lOut = new List<int>();
				lOut.Add(11025); // 11.025 kHz
				lOut.Add(22050); // 22.050 kHz
				lOut.Add(44100); // 44.1 kHz
				lOut.Add(48000); // 48 kHz
				lOut.Add(88200); // 88.2 kHz
				lOut.Add(96000); // 96 kHz
				lOut.Add(176400); // 176.4 kHz
				lOut.Add(192000); // 192 kHz
				return lOut;
			}
		}

		/// <summary>
		/// Each entry pairs a display name with an integer id that is passed through as given.
		/// </summary>
		public override List<FrameRateClass> SupportedFrameRates
		{
			get
			{
				List<FrameRateClass> lOut = new List<FrameRateClass>();
				lOut.Add(new FrameRateClass("23,976 Non Drop Frame" , 1));
				lOut.Add(new FrameRateClass("24 Non Drop Frame", 3));
				lOut.Add(new FrameRateClass("25 Non Drop Frame", 4));
				lOut.Add(new FrameRateClass("29,97 Drop Frame", 5));
				lOut.Add(new FrameRateClass("29,97 Non Drop Frame", 6));
				lOut.Add(new FrameRateClass("30 Non Drop Frame", 7));
				return lOut;
			}
		}


		public override List<int> SupportedBitRates
		{
			get
			{
				List<int> lOut = new List<int>();
				lOut.Add(16);
				lOut.Add(24);
				lOut.Add(32);
				lOut.Add(64);
				return lOut;
			}
		}


		/// <summary>
		/// aSequence is not read here. A track or clip that fails is logged and skipped while the
		/// rest continue, so true can come back with parts of the project missing.
		/// </summary>
		public override bool Load(string aFileName, string aSequence)
		{
			long numTracks = 0;
			long numMarkers = 0;
			try
			{
				Fire_WriteLog(this, "Start Sonar main Sonic Foundry import = " + aFileName, false);
				FileName = aFileName;

				ProjectStruct aProject = new ProjectStruct();
				// GetProjectInfo receives only this struct, so the file name must be placed in it
				// before the call. The call fills in the counts and settings used below.
				aProject.Name = aFileName;

				if (GetProjectInfo(ref aProject))
				{
				   CreateInternalProject(aProject);
				   Fire_WriteLog(this, "Number of tracks in Project file: " + aProject.TrackCount, false);

                   for (int i = 0; i < aProject.TrackCount; i++)
                   {
                       TrackStruct aTrack = new TrackStruct();
                       Fire_WriteLog(this, "Importing Sonic Foundry Track: " + (i + 1), false);
                       // Tracks are requested by one-based position, so loop index 0 asks for
                       // track 1.
                       if (GetTrackInfo(i + 1, ref aTrack))
                       {
						  // Create Track
						  Track lTrack = CreateInternalTrack(aTrack);
						  TrackList.Add(lTrack);
						  // CLIP
						  for (int j = 0; j < aTrack.ClipCount; j++)
						  {
						      ClipStruct aClip = new ClipStruct();
						      Fire_WriteLog(this, "Importing Sonic Foundry Clip: " + (j + 1), false);
						      // Clips are also one-based, but the track here is identified by the
						      // Number the library returned in aTrack, not by the loop position.
						      if (GetClipInfo(j + 1, aTrack.Number, ref aClip))
						      {
								  // Create Clip
								  Clip lClip = CreateInternalClip(aClip);
								  // The clip's audio file, read once and put in the project's file list
								  if (aClip.AudioFileName != string.Empty)
								  {
									  // The list is searched by path first, so the header is read
									  // only for the first clip that names a path. An empty name
									  // leaves lClip.File unset.
									  AudioFile af = FindAudioFileByPathInList(aClip.AudioFileName);
									  if (af == null)
									  {
										  af = new AudioFile();
										  af.FilePath = aClip.AudioFileName;
										  af.GetHeader(aClip.AudioFileName);
										  AudioFileList.Add(af);
									  }
									  lClip.File = af;
								  }
								  // Check IF Clips has Fades
								  FadeStruct[] aFade = new FadeStruct[2];
								  if (GetFadesOfClip(j + 1, i + 1, aFade))
								  {
									  Fire_WriteLog(this, "Fade-parameters for this clip has parameters", false);
									  for (int k = 0; k < aFade.Length; k++)
									  {
										  FadeStruct lFade = aFade[k];
										  Fade lFade1 = new Fade();
										  lFade1.Id = MapAPIToInternalFade(lFade.CurveID);
										  lFade1.Samples = lFade.Start;
										  // Millis is derived only when a sample rate is known at
										  // this point. Otherwise only Samples is set.
										  if (SampleRate > 0)
											  lFade1.Millis = (long)AudioCalculations.GetMillisFromSamples(lFade1.Samples, SampleRate);

										  // The struct's Type, not its array slot, decides where
										  // the fade goes. An entry that matches neither constant
										  // is dropped.
										  if (lFade.Type == FADE_IN)
											  lClip.FadeIn = lFade1;
										  else if (lFade.Type == FADE_OUT)
											  lClip.FadeOut = lFade1;
									  }
								  }
								  else
								  {
									  Fire_WriteLog(this, "Failed to retreive Fade parameters for clip nr: " + (j + 1) + " -> " + aClip.Name, true);
								  }
								  // The clip is added even when its fades could not be read; it
								  // then has no FadeIn or FadeOut set here.
								  lTrack.AddClip(lClip);
						      }
						      else
						      {
								  Fire_WriteLog(this, "Failed to retreive clip info from clip: " + (j + 1) +
													" from Track " + aTrack.Number + "  - " + aTrack.Name, true);
						      }
						  }
                       }
                       else
                       {
                           // Com not working or trackinfo failed
						  Fire_WriteLog(this, "Failed to retreive track info from track" + (i + 1), true);
                       }
                   }
				   // Get AutomationPoints
				   numTracks = GetNumberOfAutomationPoints();
                   Fire_WriteLog(this, "Number of Automation Points in Project file: " + numTracks, false);
				   if (numTracks > 0)
				   {
					   // The array length comes from the count call just made. The library writes
					   // that many points into it, and CreateInternalPoints turns them into model
					   // points.
					   AutomationPointStruct[] aP = new AutomationPointStruct[numTracks];
					   if (GetAutomationPointList(aP))
					   {
						   CreateInternalPoints(aP);
					   }
					   else
						   Fire_WriteLog(this, "Failed to retreive Automation Points from project file", true);
                   }

				   // GetMarkers
				   numMarkers = GetNumberOfMarkers();
				   Fire_WriteLog(this, "Number of Markers in Project file: " + numMarkers, false);
				   if (numMarkers > 0)
				   {
					   // Markers follow the same pattern as automation: size the array from
					   // GetNumberOfMarkers, then fetch them in one call.
					   MarkerStruct[] markers = new MarkerStruct[numMarkers];
					   if (GetMarkers(markers))  
					   {
						   CreateInternalMarkers(markers);
					   }
					   else
						   Fire_WriteLog(this, "Failed to retreive Markers from project file", true);
				   }

				}
				else
				{
					Fire_WriteLog(this, "Failed to retrieve project info from file.", false);
					return false;
				}
				Fire_WriteLog(this, "End Importing Sonic Foundry Project file.", false);
				// Returns false when project info could not be read, and on an exception.
				return true;
			}
			catch (Exception lEx)
			{
				Fire_WriteLog(this, "Failed to read Project file from Sonic Foundry.", true);
				Fire_WriteLog(this, lEx.Message, true);
				return false;
			}
		}

		/// <summary>
		/// Writes in this order: project; then for each track its info, clips and fades; then all
		/// automation; then markers; and last WriteFile. A part that fails is logged and skipped.
		/// The result is false only when WriteFile fails or an exception is thrown.
		/// </summary>
		public override bool Save(string aFolder, string aFileName)
		{
			string aFile = string.Empty;
			// Collects automation from every track and clip, so it can be sent in one
			// SetAutomationPointList call after the track loop.
			List<AutomationPointStruct> lPoints = new List<AutomationPointStruct>();

			// Avoids a doubled separator. On Windows, folder C:\Proj\ or C:\Proj with name mix
			// both give C:\Proj\mix.prfx.
			if (aFolder.EndsWith(Path.DirectorySeparatorChar.ToString())) aFile = aFolder + aFileName + ".prfx";
			else
			{
				aFile = aFolder + System.IO.Path.DirectorySeparatorChar + aFileName + ".prfx";
			}

			try
			{
				Fire_WriteLog(this, "Start Sonar main Sonic Foundry Export = " + aFileName, false);

				// The built path goes into the project struct, and its track count is
				// TrackList.Count.
				ProjectStruct aProject = CreateOleProject(aFile);

				if (SetProjectInformation(ref aProject))
				{
					Fire_WriteLog(this, "Number of tracks in Project file: " + aProject.TrackCount, false);

				   for (int m = 0; m < TrackList.Count; m++)
				   {
				       Track lTrack = TrackList[m];
				       TrackStruct aTrack = CreateOLETrack(lTrack);

				       Fire_WriteLog(this, "Writing Sonic Foundry Track: " + (m + 1), false);

				       // Tracks, clips and fades are written by one-based position, while
				       // automation uses the model's own Nr values.
				       if (SetTrackInfo(m + 1, ref aTrack))
				       {
						  // CLIP
						  for (int i = 0; i < lTrack.ClipCount ; i++)
						  {
						      Clip lClip = lTrack.ClipList[i];
						      ClipStruct aClip = CreateOleClip(lClip);

						      Fire_WriteLog(this, "Writing Sonic Foundry Clip: " + (i + 1), false);
						      // Clip slots are the one-based loop position. The track is given by
						      // aTrack.Number, which was copied from lTrack.Nr.
						      if (SetClipInfo(i + 1, aTrack.Number, ref aClip))
						      {
								  // Fades
								  FadeStruct[] lFade = new FadeStruct[2];
								  if (lClip.FadeIn.Id > -1)
								  {
									  FadeStruct lFadeIn = new FadeStruct();
									  lFadeIn.Type = FADE_IN;
									  lFadeIn.CurveID = MapInternalFadeToAPI(lClip.FadeIn.Id);
									  lFadeIn.Start = lClip.FadeIn.Samples;
									  lFadeIn.ClipNr = lClip.Nr;
									  lFade[0] = lFadeIn;
								  }
								  if (lClip.FadeOut.Id > -1)
								  {
									  FadeStruct lFadeOut = new FadeStruct();
									  lFadeOut.Type = FADE_OUT;
									  lFadeOut.CurveID = MapInternalFadeToAPI(lClip.FadeOut.Id);
									  lFadeOut.Start = lClip.FadeOut.Samples;
									  lFadeOut.ClipNr = lClip.Nr;
									  lFade[1] = lFadeOut;
								  }

								  // Fades address the track by lTrack.Nr, while SetTrackInfo used
								  // the position m + 1. The two match only when Nr equals the
								  // position plus one.
								  if (SetFadesOfClip(i + 1, lTrack.Nr, lFade))
								  {
									  Fire_WriteLog(this, "Writing Fades for clip", false);

								  }
								  else
								  {
									  Fire_WriteLog(this, "Failed to write Fade parameters for clip nr: " + (i + 1) + " -> " + aClip.Name, true);
								  }

								  // Clip automation is collected only when PointRef asks for clip
								  // or both, and only for clips whose info was written. Each point
								  // carries both the clip and the track number.
								  if (PointRef == POINTREF_CLIP || PointRef == POINTREF_BOTH)
								  {
									  // Fill Automation list for clip automation
									  if (lClip.VolumePointList.Count > 0 || lClip.PanPointList.Count > 0)
									  {
										  for (int j = 0; j < lClip.VolumePointList.Count; j++)
										  {
											  VolumePoint lVol = lClip.VolumePointList[j];
											  AutomationPointStruct lP = new AutomationPointStruct();
											  lP.ClipNumber = lClip.Nr;
											  lP.TrackNumber = lTrack.Nr;
											  lP.Type = POINT_VOLUME;
											  lP.Position = lVol.MixPositionInSamples;
											  // The cast truncates toward zero, so 2.7 is sent as
											  // 2 and -0.5 as 0.
											  lP.Value = (long)lVol.Value;
											  lPoints.Add(lP);
										  }
										  for (int j = 0; j < lClip.PanPointList.Count; j++)
										  {
											  PanPoint lVol = lClip.PanPointList[j];
											  AutomationPointStruct lP = new AutomationPointStruct();
											  lP.ClipNumber = lClip.Nr;
											  lP.TrackNumber = lTrack.Nr;
											  lP.Type = POINT_PAN;
											  lP.Position = lVol.MixPositionInSamples;
											  lP.Value = (long)lVol.Value;
											  lPoints.Add(lP);
										  }
									  }
								  }
						      }
						      else
						      {
								  Fire_WriteLog(this, "Failed to write clip info to clip: " + (i + 1) +
													" from Track " + aTrack.Number + "  - " + aTrack.Name, true);
						      }
						  }

				          // Track points leave ClipNumber at its default, which sets them apart
				          // from clip points in the shared list. They are collected only when the
				          // track itself was written.
				          if (PointRef == POINTREF_TRACK || PointRef == POINTREF_BOTH)
						  {
							  // Fill Automation list for track automation
							  if (lTrack.VolumePointList.Count > 0 || lTrack.PanPointList.Count > 0)
							  {
								  for (int j = 0; j < lTrack.VolumePointList.Count; j++)
								  {
									  VolumePoint lVol = lTrack.VolumePointList[j];
									  AutomationPointStruct lP = new AutomationPointStruct();
									  lP.TrackNumber = lTrack.Nr;
									  lP.Type = POINT_VOLUME;
									  lP.Position = lVol.MixPositionInSamples;
									  lP.Value = (long)lVol.Value;
									  lPoints.Add(lP);
								  }
								  for (int j = 0; j < lTrack.PanPointList.Count; j++)
								  {
									  PanPoint lVol = lTrack.PanPointList[j];
									  AutomationPointStruct lP = new AutomationPointStruct();
									  lP.TrackNumber = lTrack.Nr;
									  lP.Type = POINT_PAN;
									  lP.Position = lVol.MixPositionInSamples;
									  lP.Value = (long)lVol.Value;
									  lPoints.Add(lP);
								  }
							  }
						  }
				       }
				       else
				       {
					   // Com not working or trackinfo failed
				           Fire_WriteLog(this, "Failed to write track info to track" + (m + 1), true);
				       }
				   }

				   // Write automation
				   if (lPoints.Count > 0)
				   {
					  AutomationPointStruct[] aP = lPoints.ToArray();
					  // The count goes with the array because the native side receives only a
					  // pointer to its first element.
					  if (SetAutomationPointList(aP, lPoints.Count))
					  {
						  Fire_WriteLog(this, "Success - Writing AutomationPoints", false);
					  }
					  else
						  Fire_WriteLog(this, "Failed to write AutomationPoints", true);
				   }

				   // SetMarkers
				   if (MarkerCount > 0)
				   {
					  // Markers are read from MarkerList by index for MarkerCount entries, so
					  // MarkerList must hold at least that many.
					  MarkerStruct[] aM = new MarkerStruct[MarkerCount];
					  for (int i = 0; i < MarkerCount; i++)
					  {
						  Marker lMark = MarkerList[i];
						  MarkerStruct lM = CreateOLEMarker(lMark);
						  aM[i] = lM;
				   }

					  if (SetMarkers(aM, MarkerCount))
					  {
						  Fire_WriteLog(this, "Success - Writing Markers to project file", false);
					  }
					  else
						  Fire_WriteLog(this, "Failed to write Markers to project file", true);
				   }
				   
				}
				else
				{
				   Fire_WriteLog(this, "Failed to write project info from file.", true);
				}

				// This call is reached even when SetProjectInformation failed. Apart from
				// exceptions, the method's result rests on this call alone.
				if (WriteFile(aFileName))
				{
				   Fire_WriteLog(this, "Success - Writing Project file...", false);
				}
				else
				{
				   Fire_WriteLog(this, "ERROR - Failed to write Project file", true);
				   return false;
				}				
				return true;
			}
			catch (Exception lEx)
			{
				Fire_WriteLog(this, "Failed to write Project file.", true);
				Fire_WriteLog(this, lEx.Message, true);
				return false;
			}	
		}

		#region support read/write

		/// <summary>
		/// Start and end positions both come from TimeWrite cast to long, so each marker is written
		/// as a single point. Comment and Description both take the model's Description.
		/// </summary>
		private MarkerStruct CreateOLEMarker(Marker aMark)
		{
			MarkerStruct aMarker = new MarkerStruct();
			aMarker.Comment = aMark.Description;
			aMarker.CopyPermit = aMark.CopyPermit;
			aMarker.Description = aMark.Description;
			aMarker.EndPosition = (long)aMark.TimeWrite;
			aMarker.StartPosition = (long)aMark.TimeWrite;
			aMarker.ISRC = aMark.ISRC;
			aMarker.Locked = aMark.Locked;
			aMarker.Name = aMark.Name;
			aMarker.PQData = aMark.PQData;
			aMarker.Preemphasis = aMark.Preemphasis;
			aMarker.Type = aMark.TypeWrite;

			return aMarker;
		}

		/// <summary>
		/// A clip with no file is sent with an empty name, the same value Load treats as a clip
		/// without audio.
		/// </summary>
		private ClipStruct CreateOleClip(Clip aClip)
		{
			ClipStruct aC = new ClipStruct();

			aC.Name = aClip.Name;
			aC.Number = aClip.Nr;
			aC.SourceIn = aClip.SourceInSamples;
			aC.SourceOut = aClip.SourceOutSamples;
			aC.EditIn = aClip.EditInSamples;
			aC.EditOut = aClip.EditOutSamples;
			aC.Locked = aClip.Locked;
			aC.Mute = aClip.Mute;
			aC.TrackNumber = aClip.TrackNr;
			if (aClip.File != null) aC.AudioFileName = aClip.File.FilePath;
			else aC.AudioFileName = string.Empty;

			return aC;
		}

		/// <summary>
		/// ClipCount comes from the model, so it agrees with the number of clips Save writes for
		/// this track.
		/// </summary>
		private TrackStruct CreateOLETrack(Track aTrack)
		{
			TrackStruct lTrack = new TrackStruct();
			lTrack.Name = aTrack.Name;
			lTrack.Number = aTrack.Nr;
			lTrack.Type = aTrack.TrackType;
			lTrack.TimeBase = aTrack.TimeBase;
			lTrack.Mute = aTrack.Mute;
			lTrack.Solo = aTrack.Solo;
			lTrack.Gain = aTrack.Gain;
			lTrack.ClipCount = aTrack.ClipCount;

			return lTrack;
		}

		/// <summary>
		/// RecordStart is EditInFirstSamples truncated to a whole sample. TrackCount is taken from
		/// TrackList, so it agrees with the track loop in Save.
		/// </summary>
		private ProjectStruct CreateOleProject(string aFile)
		{
			ProjectStruct aProject = new ProjectStruct();
			aProject.Name = Title;
			aProject.Path = aFile;
			aProject.BitDepth = BitRate;
			aProject.SampleRate = (long)SampleRate;
			aProject.Name = Title;
			aProject.RecordStart = (long)EditInFirstSamples;
			aProject.TrackCount = TrackList.Count;

			return aProject;
		}

		#endregion

		#endregion

		#region Nedded stuff
		/// <summary>
		/// Later assignments win, so MaxClipNameLength ends at 256 and MaxNrOfMarkers at 999, not
		/// int.MaxValue. PointRef defaults to track, so Save collects only track automation unless
		/// PointRef is changed afterward.
		/// </summary>
		protected override void SetFormatSpecifications()
		{
			MaxClipGainAllowed = 6.0;
			MaxNrOfTracks = int.MaxValue;
			MaxNrOfMarkers = int.MaxValue;
			MaxClipNameLength = int.MaxValue;
			MaxVolumeGainAllowed = AudioCalculations.GetGainFc(6.0);
			TrackChannelDefault = 1;
			
			MaxClipNameLength = 256;
			MaxFileNameLength = 256;
			MaxSourceFileLength = 800;
			MaxNrOfMarkers = 999;

			SplitLeftFormat = "_L";
			SplitRightFormat = "_R";

			Allow32BitFiles = false;
			PointRef = POINTREF_TRACK;
			FormatID = FormatInfo.FormatIDSonar;
			Format = FormatInfo.FormatStringSonar;
		}

		/// <summary>
		/// Not used in this module
		/// </summary>
		public override bool LoadNewProject(Project aProject)
		{
		    // Always returns false, so callers get no project from this path.
		    return false;
		}

		/// <summary>
		/// Not used in this module
		/// </summary>
		protected override int MapFadeToInternalId(string aFormat, double aParameter)
		{
		    // Returns -1 for every input, the same value Save treats as no fade.
		    return -1;
		}

		/// <summary>
		/// Not used in this module
		/// </summary>
		public override void ConvertFade(Fade aFade)
		{
		}

		/// <summary>
		/// Always returns an empty string; no time signature is read.
		/// </summary>
		public override string DetectTimeSignature(string aFileName)
		{
			return string.Empty;
		}
		#endregion


	}
}
