using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;

// CONTENTS:
// Structs for retrieving data from external libraries

namespace BraviBex.Model
{
	/// <summary>
	/// Represents the Project loaded from an external DLL library
	/// </summary>
	public abstract class ExternalLibrary : Project {
    #region Constants
		// API version (released from)
		protected const double APIVERSION = 1.20;

		// String parameter sizes
		protected const int NAMESIZE = 64;
		protected const int MARKERCOMMENTSIZE = 255;
		protected const int MARKERDESCRSIZE = 255;
		protected const int FILENAMESIZE = 255;
		protected const int PATHSIZE = 255;

		// Automation point references
		protected const int POINTREF_CLIP = 0;
		protected const int POINTREF_TRACK = 1;
		protected const int POINTREF_BOTH = 2;

		// Time base values
		protected const int TIMEBASE_SAMPLE = 0;
		protected const int TIMEBASE_FRAME = 1;
		protected const int TIMEBASE_TICK = 2;

		// Track types
		protected const int TRACK_AUDIO = 0;
		protected const int TRACK_VIDEO = 1;
		protected const int TRACK_MIDI = 2;

    // Framerate IDs
    protected const int FRAMERATE_24 = 0;
    protected const int FRAMERATE_25 = 1;
    protected const int FRAMERATE_29 = 2;
    protected const int FRAMERATE_29D = 3;
    protected const int FRAMERATE_30 = 4;
    protected const int FRAMERATE_30D = 5;

		// Fade types
		protected const int FADE_IN = 0;
		protected const int FADE_OUT = 1;
		protected const int FADE_X = 2;

		// Fade curve types
		protected const int FADECURV_LIN = 0;
		protected const int FADECURV_LOGA = 1;
		protected const int FADECURV_LOGB = 2;
		protected const int FADECURV_LOGC = 3;
		protected const int FADECURV_LOGD = 4;
		protected const int FADECURV_LOGE = 5;
		protected const int FADECURV_EXPA = 6;
		protected const int FADECURV_EXPB = 7;
		protected const int FADECURV_EXPC = 8;
		protected const int FADECURV_EXPD = 9;
		protected const int FADECURV_EXPE = 10;
		protected const int FADECURV_SINA = 11;
		protected const int FADECURV_SINB = 12;
		protected const int FADECURV_SINC = 13;
		protected const int FADECURV_SIND = 14;
		protected const int FADECURV_SINE = 15;
		protected const int FADECURV_COSA = 16;
		protected const int FADECURV_COSB = 17;
		protected const int FADECURV_COSC = 18;
		protected const int FADECURV_COSD = 19;
		protected const int FADECURV_COSE = 20;

		// automation point types
		protected const int POINT_VOLUME = 0;
		protected const int POINT_PAN = 1;
		protected const int POINT_MUTE = 2;

		// Marker types
		protected const int MARKER_GENERIC = 0;

		protected const int MARKER_CDTRACK = 1;
		protected const int MARKER_CDSUBINDEX = 2;
		protected const int MARKER_CDTRACKEND = 3;
		protected const int MARKER_CDEND = 4;

		protected const int MARKER_SOURCEIN = 5;
		protected const int MARKER_SOURCEOUT = 6;
		protected const int MARKER_DESTIN = 7;
		protected const int MARKER_DESTOUT = 8;
		protected const int MARKER_PLAYSTART = 9;
		protected const int MARKER_LOOPSTART = 10;
		protected const int MARKER_LOOPEND = 11;
#endregion

    private List<TrackStruct> FTrackStructs;
    private List<ClipStruct> FClipStructs;
    private List<MarkerStruct> FMarkerStructs;
    private List<FadeStruct> FFadeStructs;
    private List<AutomationPointStruct> FAutomationPoints;

    protected List<TrackStruct> Ext_TrackStructs { get { return FTrackStructs; } set { FTrackStructs = value; } }
    protected List<ClipStruct> Ext_ClipStructs { get { return FClipStructs; } set { FClipStructs = value; } }
    protected List<MarkerStruct> Ext_MarkerStructs { get { return FMarkerStructs; } set { FMarkerStructs = value; } }
    protected List<FadeStruct> Ext_FadeStructs { get { return FFadeStructs; } set { FFadeStructs = value; } }
    protected List<AutomationPointStruct> Ext_AutomationPoints { get { return FAutomationPoints; } set { FAutomationPoints = value; } }

		#region Constructor calls
		/// <summary>
		/// Default constructor.
		/// </summary>
		public ExternalLibrary() : base() {
		}

		/// <summary>
		/// Constructor based on base-Project constructor.
		/// </summary>
		public ExternalLibrary(string aFormatID, string aTitle, string aFolder, double aSampleRate, int aFrameRateID)
			: base(aFormatID, aTitle, aFolder, aSampleRate, aFrameRateID) {
		}

		#endregion

    #region Structs

    /// <summary>
    /// Contains the information gathered from an external library; internal use only.
    /// </summary>
		protected struct ProjectStruct {
			/// <summary>
			/// ByValTStr with SizeConst reserves a fixed inline buffer that includes the
			/// terminating null, so a name holds at most 63 characters and longer text is cut off.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = NAMESIZE)]
			public string Name;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = PATHSIZE)]
			public string Path;
			/// <summary>
			/// C# long is 64-bit, so the native side must use 64-bit fields here for the struct
			/// layout to match.
			/// </summary>
			public long SampleRate;
			public long FrameRateId;
			public long BitDepth;
			public long SessionStart;
			// Record start
			public long RecordStart;
			public long TrackCount;
		}
    
    /// <summary>
    /// Contains the information gathered from an external library; internal use only.
    /// </summary>
    public struct TrackStruct {
			public long Number;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = NAMESIZE)]
			public string Name;

			/// <summary>
			/// I1 marshals the bool as one byte instead of the default four-byte Windows BOOL,
			/// which keeps the field offsets in line with the native struct.
			/// </summary>
			[MarshalAs(UnmanagedType.I1)]
			public bool Solo;

			[MarshalAs(UnmanagedType.I1)]
			public bool Mute;

			// trackgain is the volumeData factor
			public long Gain;

			public byte Type;
			public byte TimeBase;
			public long ClipCount;
		}

    /// <summary>
    /// Contains the information gathered from an external library; internal use only.
    /// </summary>
    public struct ClipStruct {
			public long Number;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = NAMESIZE)]
			public string Name;

			public long TrackNumber;

			/// <summary>
			/// Both file name buffers reserve 255 chars including the terminator, so names are
			/// limited to 254 characters.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = FILENAMESIZE)]
			public string AudioFileName;

			public long SourceIn;
			public long SourceOut;
			public long EditIn;
			public long EditOut;

			[MarshalAs(UnmanagedType.I1)]
			public bool Mute;

			[MarshalAs(UnmanagedType.I1)]
			public bool Locked;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = FILENAMESIZE)]
			public string VideoFileName;
		}

    /// <summary>
    /// Contains the information gathered from an external library; internal use only.
    /// </summary>
    public struct AudioFileStruct {
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = NAMESIZE)]
			public string Name;

			public byte Format;
			public long Samplerate;
			public long BitDepth;
			public byte Channels;
		}

    /// <summary>
    /// Contains the information gathered from an external library; internal use only.
    /// </summary>
    public struct MarkerStruct {
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = NAMESIZE)]
			public string Name;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MARKERCOMMENTSIZE)]
			public string Comment;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MARKERDESCRSIZE)]
			public string Description;

			public long StartPosition;
			public long EndPosition;
			public bool Locked;
			public bool PQData;
			public byte Type;
			public string ISRC;
			public long Preemphasis;

			public long CopyPermit;
		}

    /// <summary>
    /// Contains the information gathered from an external library; internal use only.
    /// </summary>
    public struct FadeStruct {
			public long ClipNr;
			public byte Type;
			public byte CurveID;
			public long Value;

			public long Start;
			public long End;
			public long RelativeStart;
			public long RelativeEnd;
		}

    /// <summary>
    /// Contains the information gathered from an external library; internal use only.
    /// </summary>
    public struct AutomationPointStruct {
			/// <summary>
			/// Unlike the other structs, this one carries its own size, so the library can check
			/// which layout the caller passes.
			/// </summary>
			public long StructSize;
			public byte Type;
			public double Position;
			public long Value;
			public long TrackNumber;
			public long ClipNumber;
		}
    #endregion
    #region Fill read internal clip-, track-, project- and markerstructs

    /// <summary>
    /// Reads the internal project structs.
    /// </summary>
    /// <param name="aProjectStruct">The project struct to read.</param>
    protected void CreateInternalProject(ProjectStruct aProjectStruct) {
			// Fields are assigned in order, so any assigned before a failing conversion stay set;
			// the failure is logged and not rethrown.
			try {
				// Bit- and samplerate
				Title = aProjectStruct.Name;
				EditInFirst = aProjectStruct.RecordStart;
				// Convert.ToInt32 throws OverflowException for values outside the int range, which
				// ends the method through the catch below.
				BitRate = Convert.ToInt32(aProjectStruct.BitDepth);
				FrameRateId = Convert.ToInt32(aProjectStruct.FrameRateId);
				SampleRate = Convert.ToInt32(aProjectStruct.SampleRate);
				SessionStart = aProjectStruct.SessionStart;
			} catch (Exception E1) {
				Fire_WriteLog(this, "Fout in CreateInternalProject():", true);
				Fire_WriteLog(this, E1.Message, true);
			}
		}

    /// <summary>
    /// Reads the internal track structs.
    /// </summary>
    /// <param name="aTrackStruct">The track struct to read.</param>
    protected Track CreateInternalTrack(TrackStruct aTrackStruct) {
			// On any failure this logs and returns null instead of a partial track, so callers
			// must check for null.
			try {
				Track lTrack = new Track();

				lTrack.Gain = aTrackStruct.Gain;
				lTrack.Mute = aTrackStruct.Mute;
				lTrack.Name = aTrackStruct.Name;
				// The 64-bit number is narrowed with an overflow check; a number above
				// int.MaxValue makes the method return null.
				lTrack.Nr = Convert.ToInt32(aTrackStruct.Number);
				lTrack.Solo = aTrackStruct.Solo;
				lTrack.TimeBase = aTrackStruct.TimeBase;
				lTrack.TrackType = aTrackStruct.Type;

				return lTrack;
			} catch (Exception E1) {
				Fire_WriteLog(this, "Fout in CreateInternalTrack():", true);
				Fire_WriteLog(this, E1.Message, true);
				return null;
			}
		}

    /// <summary>
    /// Reads the internal clip structs.
    /// </summary>
    /// <param name="aClipStruct">The clip struct to read.</param>
    protected Clip CreateInternalClip(ClipStruct aClipStruct) {
			// Like CreateInternalTrack, this returns null on failure, so callers must check the
			// result before using it.
			try {
				// Create and initialize a clip
				Clip lClip = new Clip();

				lClip.EditInSamples = aClipStruct.EditIn;
				lClip.EditOutSamples = aClipStruct.EditOut;
				lClip.Locked = aClipStruct.Locked;
				lClip.Mute = aClipStruct.Mute;
				lClip.Name = aClipStruct.Name;
				lClip.Nr = Convert.ToInt32(aClipStruct.Number);
				// NrOrig keeps the number read from the library, so it stays available if Nr is
				// changed later.
				lClip.NrOrig = lClip.Nr;
				lClip.SourceInSamples = aClipStruct.SourceIn;
				lClip.SourceOutSamples = aClipStruct.SourceOut;
				// Milliseconds from the sample rate read with the project, as the other readers do.
				lClip.EditInMillis = lClip.EditInSamples / SampleRate * 1000;
				lClip.EditOutMillis = lClip.EditOutSamples / SampleRate * 1000;
				lClip.DurationMillis = lClip.DurationSamples / SampleRate * 1000;
				lClip.SourceInMillis = lClip.SourceInSamples / SampleRate * 1000;
				lClip.SourceOutMillis = lClip.SourceOutSamples / SampleRate * 1000;

				return lClip;
			} catch (Exception E1) {
				Fire_WriteLog(this, "Fout in CreateInternalClip():", true);
				Fire_WriteLog(this, E1.Message, true);
				return null;
			}
		}

    /// <summary>
    /// Reads the internal audiofile structs.
    /// </summary>
    /// <param name="anAudioFileList">The audio file structs to read.</param>
    protected List<AudioFile> CreateInternalAudioFiles(AudioFileStruct[] anAudioFileList) {
			// A null array or any conversion failure makes this return null rather than the files
			// converted so far.
			List<AudioFile> lAudioFiles = new List<AudioFile>();
			try {
				for (int m = 0; m < anAudioFileList.Length; m++) {
					AudioFileStruct lStruct = anAudioFileList[m];
					AudioFile lFile = new AudioFile();

					// Make the audiofile with the info we got
					lFile.FileName = lStruct.Name;
					lFile.BitRate = (int)lStruct.BitDepth;
					lFile.Channels = lStruct.Channels;
					lFile.TypeId = lStruct.Format;

					lAudioFiles.Add(lFile);
				}
				return lAudioFiles;
			} catch (Exception e1) {
				Fire_WriteLog(this, "Fout in CreateInternalAudioFiles():", true);
				Fire_WriteLog(this, e1.Message, true);
				return null;
			}
		}

    /// <summary>
    /// Reads the internal markers.
    /// </summary>
    /// <param name="aMarkerList">The marker structs to read.</param>
    protected void CreateInternalMarkers(MarkerStruct[] aMarkerList) {
			// Each marker is added as soon as it is built, so a failure partway through leaves the
			// earlier markers in the project.
			try {
				for (int m = 0; m < aMarkerList.Length; m++) {
					MarkerStruct lStruct = aMarkerList[m];
					Marker lMarker = new Marker();

					lMarker.ISRC = lStruct.Comment;
					// Convert.ToInt32 throws above int.MaxValue; that stops the loop and the
					// remaining markers are not read.
					lMarker.CopyPermit = Convert.ToInt32(lStruct.CopyPermit);
					lMarker.Description = lStruct.Description;
					lMarker.TimeWrite = lStruct.EndPosition;
					lMarker.ISRC = lStruct.ISRC;
					lMarker.Locked = lStruct.Locked;
					lMarker.Name = lStruct.Name;
					lMarker.PQData = lStruct.PQData;
					lMarker.Preemphasis = Convert.ToInt32(lStruct.Preemphasis);
					lMarker.TimeRead = lStruct.StartPosition;
					lMarker.TypeRead = lStruct.Type;

					AddMarker(lMarker);
				}
			} catch (Exception E1) {
				Fire_WriteLog(this, "Fout in CreateInternalMarkers():", true);
				Fire_WriteLog(this, E1.Message, true);
			}
		}

    /// <summary>
    /// Reads the internal automation points.
    /// </summary>
    /// <param name="aPointList">The automation point structs to read.</param>
    protected void CreateInternalPoints(AutomationPointStruct[] aPointList) {
			// Points are matched to tracks by number, so the tracks must already be in the project
			// before this runs.
			try {
				for (int m = 0; m < aPointList.Length; m++) {
					AutomationPointStruct lStruct = aPointList[m];
					// The explicit cast is unchecked; a track number outside the int range wraps
					// and will not match the intended track.
					Track lTrack = FindTrackByNr((int)lStruct.TrackNumber);

					if (lStruct.Type == POINT_VOLUME) { // Volume
						VolumePoint lVolumePoint = new VolumePoint();

						lVolumePoint.MixPositionInSamples = lStruct.Position;
						lVolumePoint.Value = lStruct.Value;
						// Points whose track number matches no track are dropped without logging.
						if (lTrack != null) {
							// Added according to pointref value
							if (PointRef == POINTREF_CLIP) {
								// Clip
								Clip lClip = lTrack.FindClipByNr((int)lStruct.ClipNumber);
								lClip.VolumePointList.Add(lVolumePoint);
							} else if (PointRef == POINTREF_TRACK) {
								// Track
								lTrack.VolumePointList.Add(lVolumePoint);
							}
						}
					}
					else if (lStruct.Type == POINT_PAN) { // Pan
						PanPoint lPanPoint = new PanPoint();

						lPanPoint.MixPositionInSamples = lStruct.Position;
						lPanPoint.Value = lStruct.Value;
						if (lTrack != null) {
							if (PointRef == POINTREF_CLIP) {
								// Clip
								Clip lClip = lTrack.FindClipByNr((int)lStruct.ClipNumber);
								lClip.PanPointList.Add(lPanPoint);
							} else if (PointRef == POINTREF_TRACK) {
								// Track
								lTrack.PanPointList.Add(lPanPoint);
							}
						}
					}
				}
			} catch (Exception E1) {
				Fire_WriteLog(this, "Fout in CreateInternalPoints():", true);
				Fire_WriteLog(this, E1.Message, true);
			}
		}
    #endregion

    #region Type conversions
		/// <summary>
		/// Maps the fade data used in the major formats to BraviBex compatible fade data.
		/// </summary>
		/// <param name="anId">API fade curve identifier</param>
		/// <returns>Internal fade curve identifier</returns>
    protected int MapAPIToInternalFade(byte anId) {
      // Every input hits a case or the default, so the -1 start value is never returned.
      int fadeID = -1;

      // Worked example: API 3 becomes internal 13; API 8 becomes 23. Any ID above 20 falls back to
      // 0, the linear curve.
      switch (anId) {
				case 0: fadeID = anId; break; // FADECURV_LIN
				case 1: fadeID = FADECURV_SINA; break;
				case 2: fadeID = FADECURV_SINB; break;
				case 3: fadeID = FADECURV_SINC; break;
				case 4: fadeID = FADECURV_SIND; break;
				case 5: fadeID = FADECURV_SINE; break;
				// Internal IDs form decades: the 20s are one curve family, the 30s another and the
				// 40s a third. The last digit 1..5 gives variant A..E.
				case 6: fadeID = 21; break; // EXPA
				case 7: fadeID = 22; break; // EXPB
				case 8: fadeID = 23; break; // EXPC
				case 9: fadeID = 24; break; // EXPD
				case 10: fadeID = 25; break; // EXPE
				case 11: fadeID = 41; break; // SINA
				case 12: fadeID = 42; break; // SINB
				case 13: fadeID = 43; break; // SINC
				case 14: fadeID = 44; break; // SIND
				case 15: fadeID = 45; break; // SINE
				case 16: fadeID = 31; break; // COSA
				case 17: fadeID = 32; break; // COSB
				case 18: fadeID = 33; break; // COSC
				case 19: fadeID = 34; break; // COSD
				case 20: fadeID = 35; break; // COSE
				default: fadeID = FADECURV_LIN; break;
      }
      return fadeID;
    }

		/// <summary>
		/// Reverse maps the internal fade curve IDs to external API format.
		/// </summary>
		/// <param name="anId">Internal fade curve identifier</param>
		/// <returns>API-valid fade curve identifier</returns>
    protected byte MapInternalFadeToAPI(int anId) {
			// Anything not listed maps to 0, so unknown internal curves are exported as linear.
			byte API_ID = 0;
			switch (anId) {
				case 0: API_ID = 0; break;
				case 11: API_ID = 1; break; // LOGA
				case 12: API_ID = 2; break; // LOGB
				case 13: API_ID = 3; break; // LOGC
				case 14: API_ID = 4; break; // LOGD
				case 15: API_ID = 5; break; // LOGE
				// Internal variants 6 and 7 of a family have no API counterpart and are folded
				// onto variant E: 16 and 17 become 5, 26 and 27 become 10.
				case 16:
				case 17: API_ID = 5; break; // LOGE
				case 21: API_ID = 6; break; // EXPA
				case 22: API_ID = 7; break; // EXPB
				case 23: API_ID = 8; break; // EXPC
				case 24: API_ID = 9; break; // EXPD
				case 25: API_ID = 10; break; // EXPE
				case 26:
				case 27: API_ID = 10; break; // EXPE
				// In this family the API ID equals the FADECURV constant, so 41 becomes 11 and 45
				// becomes 15.
				case 41: API_ID = FADECURV_SINA; break; // SINA
				case 42: API_ID = FADECURV_SINB; break; // SINB
				case 43: API_ID = FADECURV_SINC; break; // SINC
				case 44: API_ID = FADECURV_SIND; break; // SIND
				case 45: API_ID = FADECURV_SINE; break; // SINE
				case 46:
				case 47: API_ID = FADECURV_SINE; break; // SINE
				// 31..37 map to 16..20, the range of the FADECURV_COS constants.
				case 31: API_ID = FADECURV_COSA; break; // COSA
				case 32: API_ID = FADECURV_COSB; break; // COSB
				case 33: API_ID = FADECURV_COSC; break; // COSC
				case 34: API_ID = FADECURV_COSD; break; // COSD
				case 35: API_ID = FADECURV_COSE; break; // COSE
				case 36:
				case 37: API_ID = FADECURV_COSE; break; // COSE
				default: API_ID = 0; break;
			}
			return API_ID;
		}
    #endregion

    /// <summary>
    /// Gets the API version implemented in the plugin.
    /// </summary>
    public abstract double Implemented_API_Version { get; }

    /// <summary>
    /// Checks whether the API version in the plugin is supported by the core.
    /// </summary>
    public bool CheckAPIVersion() {
			bool lResult = false;
			// The result is true when the plugin version is 1.20 or lower and false only when it
			// is higher. These are exact double comparisons, so the plugin must report the value
			// exactly.
			if (APIVERSION > Implemented_API_Version) {
				// Plugin is older than the API version
				lResult = true;
			} else if (APIVERSION < Implemented_API_Version) {
				// Plugin is newer than the API version
				lResult = false;
			} else {
				// Versions are the same
				lResult = true;
			}
			return lResult;
		}
  }
}
