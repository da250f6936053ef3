/*
 * Reads an XML timeline document into the shared Project model, and writes the model back out in
 * the same layout. Loading runs in two passes. LoadFileList first collects every file element in
 * the document into fileListTemp. Load then walks the chosen sequence, and the audio and video
 * readers descend into tracks and clips, resolving each file reference against that list by id.
 * Frame counts become milliseconds through the rate that SetFrameRate stores, and sample positions
 * come from the project SampleRate. Saving builds the output path, and WriteSequence then emits
 * rate, timecode, video, audio and markers in that nested order, turning milliseconds back into
 * frames through FrameRateId. Most element names, attribute names and fixed values come from the
 * Strings table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using BraviBex.Model;
using StringTable;

namespace BraviBex.Formats
{
	/// <summary>
	/// Project subclass for this XML format. Load results go into inherited collections (TrackList,
	/// ClipList, VideoTrackList, AudioFileList, VideoFileList, MarkerList). The private fields
	/// below carry values between the reader methods of a single load, or between the writer
	/// methods of a single save.
	/// </summary>
	public class AppleXML : Project
	{
		/// <summary>
		/// Frames per second, set only by SetFrameRate: the timebase, divided by 1.001 when NTSC is
		/// set, so timebase 30 with NTSC gives about 29.97. It stays 0 until a rate or timecode
		/// element has been read. Markers, transitions and keyframes divide by this value, so the
		/// sequence's rate element must come before them in the document for them to use this
		/// sequence's rate.
		/// </summary>
		private double frameRateAsFloat;
		/// <summary>
		/// Counts the scanned file entries whose id contains "#1920X1080" in any letter case;
		/// LoadFileList re-points their URL into the project folder. The constructors start it at 0
		/// and LoadFileList only ever increments it.
		/// </summary>
		private int mediaCountExt;
		/// <summary>
		/// When false, the clip readers skip clip ids and file ids that contain a particular
		/// looked-up substring. The value must be set through ReadSlugs before Load for it to have
		/// any effect.
		/// </summary>
		private bool readSlugs;
		/// <summary>
		/// Every file element in the whole document, parsed once by LoadFileList before the
		/// sequence is walked, so that clip readers can find a file by its id (stored in
		/// OriginalPath). LoadFileList creates the list only while it is null, so a second Load on
		/// the same instance appends to the existing entries.
		/// </summary>
		private List<MediaFileInfo> fileListTemp;
		/// <summary>
		/// Base names of the audio files already written in full during the current Save.
		/// WriteAudioFile checks this list so that a repeated file is written only as an id
		/// reference.
		/// </summary>
		private List<string>
			writtenFiles;

		/// <summary>
		/// Read by ReadAudioClip, ReadVideoClip and the file-reference checks while loading, so any
		/// change made after Load has no effect on clips already read.
		/// </summary>
		public bool ReadSlugs
		{
			get { return this.readSlugs; }
			set { this.readSlugs = value; }
		}

		/// <summary>
		/// Constructor used for loading. Base fields keep their defaults, and the rate and flags
		/// are filled in from the document.
		/// </summary>
		public AppleXML()
		{
			this.frameRateAsFloat = 0;
			this.mediaCountExt = 0;
			readSlugs = false;
		}

		/// <summary>
		/// A new, empty project of this format, as the conversion creates its target.
		/// </summary>
		public AppleXML(string aTitle, string aFolder, double aSampleRate, int aFrameRateId, int aBitRate, bool aBit16, bool aBit24, bool aBit32)
			: base(FormatInfo.FormatIDFinalCutPro, aTitle, aFolder, aSampleRate, aFrameRateId)
		{
			// These come from the caller. When reading clips, Bit8 to Bit32 are also set to true
			// from each new file's bit depth, and they are never set back to false.
			this.BitRate = aBitRate;
			this.Bit16 = aBit16;
			this.Bit24 = aBit24;
			this.Bit32 = aBit32;
			this.frameRateAsFloat = 0;
			this.mediaCountExt = 0;
			readSlugs = false;
		}
		#region default properties
		/// <summary>
		/// Each getter builds a new list on every call, so a caller can change the result without
		/// affecting later calls. The values are sample rates in Hz.
		/// </summary>
		public override List<int> SupportedSampleRates
		{
			get
			{
				List<int> supportedSampleRates = new List<int>();
				supportedSampleRates.Add(44100);
				supportedSampleRates.Add(48000);
				supportedSampleRates.Add(88200);
				supportedSampleRates.Add(96000);
				supportedSampleRates.Add(176400);
				supportedSampleRates.Add(192000);
				return supportedSampleRates;
			}
		}
		
		/// <summary>
		/// Frame-rate choices offered for this format: display text taken from the string table,
		/// paired with a FrameRateId. The list offers ids 0, 1 and 3 to 7, while SetFrameRate can
		/// also produce 2, 8 and 9 when reading a file, and WriteRate handles ids 0 to 9.
		/// </summary>
		public override List<FrameRateClass> SupportedFrameRates
		{
			get
			{
				List<FrameRateClass> supportedFrameRates = new List<FrameRateClass>();
				supportedFrameRates.Add(new FrameRateClass(Strings.Lookup(16840), 0));
				supportedFrameRates.Add(new FrameRateClass(Strings.Lookup(16854), 1));
				supportedFrameRates.Add(new FrameRateClass(Strings.Lookup(16862), 3));
				supportedFrameRates.Add(new FrameRateClass(Strings.Lookup(16870), 4));
				supportedFrameRates.Add(new FrameRateClass(Strings.Lookup(16890), 5));
				supportedFrameRates.Add(new FrameRateClass(Strings.Lookup(16908), 6));
				supportedFrameRates.Add(new FrameRateClass(Strings.Lookup(16922), 7));
				return supportedFrameRates;
			}
		}
		
		/// <summary>
		/// Bit depths offered for output. Reading a file can still set Bit32 from a 32-bit source
		/// file.
		/// </summary>
		public override List<int> SupportedBitRates
		{
			get
			{
				List<int> supportedBitRates = new List<int>();
				supportedBitRates.Add(8);
				supportedBitRates.Add(16);
				supportedBitRates.Add(24);
				return supportedBitRates;
			}
		}
		
		/// <summary>
		/// Audio file kinds this format accepts, stored as FileTypes values cast to int.
		/// </summary>
		public override List<int> SupportedAudioFormats
		{
			get
			{
				List<int> supportedAudioFormats = new List<int>();
				supportedAudioFormats.Add((int)FileTypes.AIFF);
				supportedAudioFormats.Add((int)FileTypes.WAVE);
				supportedAudioFormats.Add((int)FileTypes.BWFWAVE);
				return supportedAudioFormats;
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Returns the id attribute of every sequence element, but only when the document holds
		/// more than one. An empty result therefore means there are zero or one sequences, and Load
		/// can pick the sole one without being given a name. GetElementsByTagName searches all
		/// depths, so sequences nested inside clips are listed as well.
		/// </summary>
		public List<string> CheckNumberOfSequences(string aFileName)
		{
			try
			{
				List<string> sequenceNames = new List<string>();
				XmlDocument xmlDoc = new XmlDocument(); //* create an xml document object.
				// A null resolver stops XmlDocument from fetching external DTDs or entities named
				// in the document while it loads.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(aFileName); //* load the XML document from the specified file.
				// Elements are matched by exact, case-sensitive name, unlike the lower-cased
				// comparisons used while reading the sequence.
				System.Xml.XmlNodeList xmlSequenceList = xmlDoc.GetElementsByTagName("sequence");
				
				if (xmlSequenceList.Count > 1) {
					foreach (System.Xml.XmlNode n in xmlSequenceList){
						System.Xml.XmlNode xmlSequenceAttr = n.Attributes.GetNamedItem("id");						
						sequenceNames.Add(xmlSequenceAttr.Value);
					}
				}
				return sequenceNames;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		
		/// <summary>
		/// Load an AppleXML project file info.
		/// </summary>
		/// <param name="aFileName">The fully qualified name of the file to load.</param>
		/// <returns>True if successful, false oterhwise.</returns>
		/// 
		public override bool Load(string aFileName, string aSequence)
		{
			try
			{
				Fire_WriteLog(this, "Loading file: " + aFileName, false);
				// FileName is assigned before any parsing, so it holds the path even when loading
				// fails and false is returned.
				this.FileName = aFileName;
				
				// Get a list of possible audio files from the original xml file
				LoadFileList(aFileName);
				
				// The document is parsed a second time as a DOM, only to find the wanted sequence
				// and to build an XPath to it. The data itself is read later through a third parse
				// into an XPathDocument.
				XmlDocument xmlDoc = new XmlDocument(); //* create an xml document object.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(aFileName); //* load the XML document from the specified file.
				
				//Check for nested sequences
				XmlNodeList xmlSequenceList;
				XmlNode xmlSequenceNode = null;
				// Sequences nested at any depth are candidates, so a name given by the caller can
				// select an inner sequence.
				xmlSequenceList = xmlDoc.GetElementsByTagName("sequence");
				
				// With a name, the first sequence whose id equals it exactly is used. Without a
				// name, a sequence is chosen only when the document holds exactly one. In every
				// other case xmlSequenceNode stays null, the next statement throws, and the catch
				// turns this into a false result.
				if (aSequence != null) {
					foreach (System.Xml.XmlNode n in xmlSequenceList){
						XmlNode xmlSequenceAttr = n.Attributes.GetNamedItem("id");
						
						if (xmlSequenceAttr.Value == aSequence) {
							xmlSequenceNode = n;
							break;
						}
					}
				} else {
					if (xmlSequenceList.Count == 1) xmlSequenceNode = xmlSequenceList[0];
				}
				
				// The path uses the first attribute of the node, whatever its name. For a sequence
				// with first attribute value "Main" under elements a and b, the loop below
				// produces //a//b//sequence[@id="Main"].
				string path = "//" + xmlSequenceNode.Name + "[@id=\"" + xmlSequenceNode.Attributes[0].Value + "\"]";
				XmlNode parentNode;
				// Walks upward until the document node, putting "//" and each ancestor's name in
				// front of the path. Because each step is "//", other elements with the same chain
				// of names also match, and the while loop below reads every match into the same
				// project.
				for (parentNode = xmlSequenceNode.ParentNode; parentNode.GetType() != typeof(XmlDocument); parentNode = parentNode.ParentNode){					
					path = path.Insert(0, "//" + parentNode.Name);				
				}
				
				// External resolution is switched off here too, for the XPath parse.
				XmlTextReader xmlReader = new XmlTextReader(aFileName);
				xmlReader.XmlResolver = null;
				XPathDocument xpathDoc = new XPathDocument(xmlReader);
				XPathNavigator xpathNav = xpathDoc.CreateNavigator();
				XPathExpression xpathExpr = xpathNav.Compile(path);
				XPathNodeIterator iterator = xpathNav.Select(xpathExpr);
				String identifier;
				XPathNodeIterator childern;
				string childName;
				bool ntsc;
				int timebase;
				XPathNodeIterator mediaProps;
				string mediaName;
				XPathNodeIterator mediaNodes;
				
				// Reads each matching sequence. Its direct children are handled in document order:
				// name, rate, timecode, media and marker.
				while (iterator.MoveNext())
				{
					// Make sure we have the right spec
					identifier = iterator.Current.GetAttribute("id", "");
					// FormatID becomes one of two looked-up strings, depending on whether the
					// lower-cased id contains a fixed substring. SetFormatSpecifications later
					// compares FormatID with a looked-up value to decide SpanOut.
					if (identifier != null && identifier.ToLower().IndexOf("final_cut_pro") > -1) this.FormatID = Strings.Lookup(17068); else this.FormatID = Strings.Lookup(17082);
					
					// Only direct child elements are examined. ReadTimecode, ReadVideo, ReadAudio
					// and AppleXMLMarker read from childern.Current without moving the iterator,
					// so this loop continues from the same position after each call.
					childern = iterator.Current.SelectChildren(XPathNodeType.Element);
					while (childern.MoveNext())
					{
						childName = childern.Current.Name.ToLower();						
						if (childName == "name")
						{
							// If the sequence has several name children, the last one sets Title.
							this.Title = childern.Current.Value;
						}
						if (childName == "rate")
						{
							// NTSC is true only when the text equals "TRUE" in any letter case.
							// Text that is not an integer makes ValueAsInt throw for timebase, and
							// the outer catch then returns false.
							mediaProps = childern.Current.SelectChildren(XPathNodeType.Element);
							ntsc = false;
							timebase = 0;
							while (mediaProps.MoveNext())
							{
								mediaName = mediaProps.Current.Name.ToLower();
								if (mediaName == "ntsc") {
									ntsc = (mediaProps.Current.Value.ToUpper() == "TRUE");
								}
								if (mediaName == "timebase") {
									timebase = mediaProps.Current.ValueAsInt;
								}
							}
							
							// The drop-frame argument is always false here, so only ReadTimecode
							// can select ids 5 and 7. For example, NTSC true with timebase 30
							// gives FrameRateId 4 and a rate of about 29.97.
							SetFrameRate(ntsc, false, timebase);
						}
						if (childName == Strings.Lookup(17160))
						{
							// The timecode reader may set the frame rate again, this time with
							// drop frame, and it sets SessionStart. Its element name is compared
							// with a looked-up string.
							ReadTimecode(childern);
						}
						
						if (childName == Strings.Lookup(17198))
						{
							// Children of the media element are dispatched by looked-up names.
							// Video goes through ReadVideo into VideoTrackList, and audio goes
							// through ReadAudio into TrackList, ClipList and AudioFileList.
							mediaNodes = childern.Current.SelectChildren(XPathNodeType.Element);
							while (mediaNodes.MoveNext()){
								mediaName = mediaNodes.Current.Name.ToLower();
								if (mediaName == Strings.Lookup(17212)) {
									ReadVideo(mediaNodes);	
								}
								if (mediaName == Strings.Lookup(17226)) {
									ReadAudio(mediaNodes);
								}
							}
						}
						
						if (childName == "marker")
						{
							// Sequence markers are passed with aClipMarker false, so a marker with
							// an out point becomes a START/END pair, or a MARKER pair when its in
							// point is negative.
							AppleXMLMarker(childern, false);
						}
					}
				}
				
				// Runs once, after all tracks and markers have been read. This method does not
				// declare it, so it comes from the base type.
				CalculateFirstAndLastEvent();
				Fire_WriteLog(this, "Load done", false);
				
				return true;
			}
			catch(Exception ex)
			{
				// Any exception, including one caused by a missing sequence, is logged with its
				// message and reported as false. Tracks, clips and markers read before the failure
				// stay on the object.
				Fire_WriteLog(this, "Error: Project.Load", true);
				Fire_WriteLog(this, ex.Message, true);
				return false;
			}
		}

		/// <summary>
		/// Builds a MediaFileInfo from the child elements of one file element. Name and pathurl are
		/// URL-unescaped, so "My%20Song.wav" becomes "My Song.wav". Label comes from the media
		/// element's videosourcerange text. Duration comes from either a direct duration child or a
		/// nested looked-up path, whichever appears later. Width, height, bit depth, sample rate
		/// and channel count come from nested looked-up elements. Exceptions are rethrown to the
		/// caller.
		/// </summary>
		private MediaFileInfo GetFileLink(XPathNodeIterator aFileNode)
		{
			try
			{
				MediaFileInfo fi = null;
				string strResult = string.Empty;
				
				// fi is created only when there is at least one child element. With none it stays
				// null, and the caller skips the entry.
				if (aFileNode != null && aFileNode.Count > 0){
					fi = new MediaFileInfo();
				}
				
				while (aFileNode.MoveNext()){
					strResult = aFileNode.Current.Name.ToLower();
					if (strResult == "name"){
						// pathurl is kept as an unescaped URL. The clip readers turn it into a
						// file path with HelperMethods.ConvertURLtoPath.
						fi.FileName = System.Uri.UnescapeDataString(aFileNode.Current.Value);
					}
					if (strResult == "pathurl"){
						fi.FileUrl = System.Uri.UnescapeDataString(aFileNode.Current.Value);
					}
					if (strResult == "media") {
						XPathNodeIterator mediaNodes = aFileNode.Current.SelectChildren(XPathNodeType.Element);						
						while(mediaNodes.MoveNext()){
							string mediaName = mediaNodes.Current.Name.ToLower();
							// Value returns all descendant text of the element, so a structured
							// videosourcerange is flattened into a single string.
							if (mediaName == "videosourcerange"){
								fi.Label = mediaNodes.Current.Value;
							}
						}
					}
					if (strResult == "duration"){
						// Duration is kept in the document's units. The clip readers later
						// multiply it by the sample rate and divide by frames per second, which
						// treats it as a frame count.
						fi.Duration = HelperMethods.ConvertStringToDouble(aFileNode.Current.Value);
					}
					if (strResult == Strings.Lookup(17476)){
						XPathNodeIterator mediaNodes = aFileNode.Current.SelectChildren(XPathNodeType.Element);						
						string mediaName = string.Empty;
						while(mediaNodes.MoveNext()){
							mediaName = mediaNodes.Current.Name.ToLower();
							if (mediaName == Strings.Lookup(17490)){
								XPathNodeIterator videoNodes = mediaNodes.Current.SelectChildren(XPathNodeType.Element);
								string videoName = string.Empty;
								while(videoNodes.MoveNext()) {
									videoName = videoNodes.Current.Name.ToLower();
									if (videoName == Strings.Lookup(17504)){
										// This nested duration overwrites the direct one when it
										// comes later inside the same file element.
										fi.Duration = HelperMethods.ConvertStringToDouble(videoNodes.Current.Value);
									}
									if (videoName == Strings.Lookup(17524)){
										XPathNodeIterator samplecharNodes = videoNodes.Current.SelectChildren(XPathNodeType.Element);
										string formatName = string.Empty;
										while (samplecharNodes.MoveNext()){
											formatName = samplecharNodes.Current.Name.ToLower();
											if (formatName == Strings.Lookup(17570)){
												fi.Width = samplecharNodes.Current.ValueAsInt;
											}
											if (formatName == Strings.Lookup(17584)){
												fi.Height = samplecharNodes.Current.ValueAsInt;
											}
										}
									}
								}
							}
							if (mediaName == Strings.Lookup(17600)){
								XPathNodeIterator audioNodes = mediaNodes.Current.SelectChildren(XPathNodeType.Element);
								string audioName = string.Empty;
								while(audioNodes.MoveNext()) {
									audioName = audioNodes.Current.Name.ToLower();
									if (audioName == Strings.Lookup(17614)){
										XPathNodeIterator samplecharNodes = audioNodes.Current.SelectChildren(XPathNodeType.Element);
										string audioFormat = string.Empty;
										while (samplecharNodes.MoveNext()){
											audioFormat = samplecharNodes.Current.Name.ToLower();
											if (audioFormat == Strings.Lookup(17660)){
												fi.BitRate = samplecharNodes.Current.ValueAsInt;
											}
											if (audioFormat == Strings.Lookup(17674)){
												fi.SampleRate = samplecharNodes.Current.ValueAsInt;
											}
										}
									}
									if (audioName == Strings.Lookup(17698)){
										// Two differently named elements both set ChannelCount,
										// and the later one wins. Convert.ToByte throws for values
										// outside 0 to 255, and that exception reaches
										// LoadFileList, which logs it and stops the scan.
										fi.ChannelCount = System.Convert.ToByte(audioNodes.Current.ValueAsInt);
									}
									if (audioName == Strings.Lookup(17726)){
										fi.ChannelCount = System.Convert.ToByte(audioNodes.Current.ValueAsInt);
									}
								}
							}
						}
					}
					
				}
				return fi;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Builds the full output name and writes the whole document. When the name lacks a
		/// looked-up ending, a looked-up suffix is appended. A separator is added when the folder
		/// lacks a trailing one. For example, folder "/out" and name "mix" become "/out" plus the
		/// separator, "mix" and the suffix. The check and the append use separate lookups for each
		/// folder case.
		/// </summary>
		public override bool Save(string aFolder, string aFileName)
		{
			XmlWriter writer = null;
			string fullName = string.Empty;
			XmlWriterSettings settings;
			
			if (aFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) {
				if (!aFileName.EndsWith(Strings.Lookup(30006))) {
					fullName = aFolder + aFileName + Strings.Lookup(30030);
				} else {
					fullName = aFolder + aFileName;
				}
			} else {
				if (!aFileName.EndsWith(Strings.Lookup(30054))) {
					fullName = aFolder + System.IO.Path.DirectorySeparatorChar + aFileName + Strings.Lookup(30078);
				} else {
					fullName = aFolder + System.IO.Path.DirectorySeparatorChar + aFileName;
				}
			}
			
			try
			{
				// The folder is created before the writer opens the file. This line is inside the
				// try, so a failure here is logged and gives false.
				if (!Directory.Exists(aFolder)) Directory.CreateDirectory(aFolder);
				settings = new XmlWriterSettings();
				settings.Encoding = System.Text.Encoding.UTF8;
				settings.Indent = true;
				writer = XmlWriter.Create(fullName, settings);
				writer.WriteStartDocument();
				// A looked-up string is written unescaped between the XML declaration and the root
				// element.
				writer.WriteRaw(Strings.Lookup(30102));
				writer.WriteStartElement(Strings.Lookup(30146));
				writer.WriteAttributeString(Strings.Lookup(30160), Strings.Lookup(30178));
				// The de-duplication list starts empty for each Save, so one saved document never
				// refers to a file described only in a previous save.
				this.writtenFiles = new List<string>();
				// WriteSequence and the writers it calls catch and log their own exceptions. A
				// failure inside them therefore still lets Save flush the partial document and
				// return true.
				WriteSequence(writer);
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();
				Fire_WriteLog(this, Strings.Lookup(30184) + fullName, false);
				return true;
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(30228), true);
				Fire_WriteLog(this, ex.Message, true);
				return false;
			}
			finally
			{
				// The writer is closed on every path, including after a caught exception, so the
				// output file handle is released.
				if (writer != null) writer.Close();
			}
		}
		
		/// <summary>
		/// Maps an internal fade id onto the two kinds this format writes. The ten listed ids
		/// become 14, and every other id becomes 0. For example, 33 becomes 14 and 2 becomes 0. The
		/// readers and transition writers use 14 to choose between two looked-up curve values.
		/// </summary>
		public override void ConvertFade(Fade aFade)
		{
			switch (aFade.Id) {
				case 1:
				case 4:
				case 6:
				case 7:
				case 12:
				case 13:
				case 14:
				case 32:
				case 33:
				case 34:
					aFade.Id = 14;
					break;
				default:
					aFade.Id = 0;
					break;
			}
		}
		
		/// <summary>
		/// Not used in this module
		/// </summary>
		public override bool LoadNewProject(Project aProject)
		{
		    return false;
		}

		/// <summary>
		/// Not used in this module
		/// </summary>
		protected override int MapFadeToInternalId(string aFormat, double aParameter)
		{
		    return -1;
		}

		/// <summary>
		/// Time signatures are not read for this format, so callers always get an empty string.
		/// </summary>
		public override string DetectTimeSignature(string aFileName)
		{
			return string.Empty;
		}
		
		#endregion

		#region private methods
		
		/// <summary>
		/// Scans the whole document, not only the selected sequence, for file elements at any
		/// depth, and stores each parsed entry in fileListTemp. Clip readers later look entries up
		/// by OriginalPath, which holds the element's id attribute. An exception is logged and ends
		/// the scan, keeping the entries already added.
		/// </summary>
		private void LoadFileList(string fileName)
		{
			try
			{
				XmlTextReader xmlReader = new XmlTextReader(fileName);
				xmlReader.XmlResolver = null;
				XPathDocument xpathDoc = new XPathDocument(xmlReader);
				XPathNavigator xpathNav = xpathDoc.CreateNavigator();
				// Selects only elements named file with no namespace, in document order, excluding
				// the starting node.
				XPathNodeIterator mediaList = xpathNav.SelectDescendants("file", "", false);
				
				string mediaKindStr = string.Empty;
				
				// The list is created only when at least one file element exists. With none, it
				// stays null.
				if (mediaList.Count > 0 && this.fileListTemp == null) this.fileListTemp = new List<MediaFileInfo>();
				
				while (mediaList.MoveNext()){
					mediaKindStr = mediaList.Current.Name.ToLower();
					if(mediaKindStr == "file") {
						MediaFileInfo fi = GetFileLink(mediaList.Current.SelectChildren(XPathNodeType.Element));
						
						if (fi != null){
							// XPathNavigator.GetAttribute returns an empty string when the element
							// has other attributes but no id.
							if (mediaList.Current.HasAttributes){
								fi.OriginalPath = mediaList.Current.GetAttribute("id", "");
							} else {
								fi.OriginalPath = string.Empty;
							}
							
							// An entry without a name child takes its id as its file name.
							if (fi.FileName == string.Empty && fi.OriginalPath != string.Empty) fi.FileName = fi.OriginalPath;
							// For ids containing "#1920X1080" in any case, the URL is replaced by
							// Folder, a separator and the file name. For example, Folder "/proj"
							// and name "a.wav" give "/proj/a.wav" where the separator is '/'.
							if (fi.OriginalPath.ToUpper().Contains("#1920X1080")){
								fi.FileUrl = Folder + System.IO.Path.DirectorySeparatorChar + fi.FileName;
								mediaCountExt++;
							}
							
							this.fileListTemp.Add(fi);
						}
					}
				}
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, "Error: Project.LoadFileList", true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Reads a timecode element: a nested rate (NTSC flag and timebase), the value kept in
		/// dropFrame, and a frame count. From these it sets the frame rate and SessionStart in
		/// milliseconds. All child names and the true values are looked-up strings. An exception is
		/// logged, and the project keeps whatever was set before it.
		/// </summary>
		private void ReadTimecode(XPathNodeIterator aTimecodeNode)
		{
			try
			{
				XPathNodeIterator attributes = aTimecodeNode.Current.SelectChildren(XPathNodeType.Element);
				bool ntsc = false;
				int timeBase = 0;
				bool dropFrame = false;
				double frameMillis = 0;
				
				while (attributes.MoveNext())
				{
					string nodeName = attributes.Current.Name.ToLower();
					if (nodeName == Strings.Lookup(17870)) {
						XPathNodeIterator rateNodes = attributes.Current.SelectChildren(XPathNodeType.Element);
						while (rateNodes.MoveNext()) {
							string rateName = rateNodes.Current.Name.ToLower();
							if (rateName == Strings.Lookup(17882)) {
								ntsc = (rateNodes.Current.Value.ToUpper() == Strings.Lookup(17894));
							}
							if (rateName == Strings.Lookup(17906)) {
								timeBase = rateNodes.Current.ValueAsInt;
							}
						}
					}
					if (nodeName == Strings.Lookup(17926)) {
						dropFrame = (attributes.Current.Value.ToUpper() == Strings.Lookup(17956));
					}
					if (nodeName == Strings.Lookup(17964)) {
						// The frame count is multiplied by 1000 here so that dividing by frames
						// per second below yields milliseconds.
						frameMillis = HelperMethods.ConvertStringToDouble(attributes.Current.Value) * 1000;
					}
				}
				
				// With no timebase child, the rate set earlier by the sequence's rate element
				// stays in force.
				if (timeBase != 0) SetFrameRate(ntsc, dropFrame, timeBase);
				// The division uses the whole-number timebase, not the NTSC-adjusted rate, and
				// Math.Floor drops fractions of a millisecond. For example, frame 90000 at
				// timebase 25 gives 90000000 / 25 = 3600000 ms, and frame 1800 at NTSC 30 gives
				// 60000 ms. frameRateAsFloat is used only when the timebase is 0. Without a frame
				// count, SessionStart ends up 0.
				if (frameMillis > 0 && timeBase > 0)
					this.SessionStart = System.Convert.ToInt64(Math.Floor(frameMillis / timeBase));
				else if (frameRateAsFloat > 0)
					this.SessionStart = System.Convert.ToInt64(Math.Floor(frameMillis / frameRateAsFloat));
				else
					this.SessionStart = 0;
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(17994), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		/// <summary>
		/// Maps timebase, NTSC and drop frame onto FrameRateId, and stores the numeric rate.
		/// Timebase 24 gives 0 with NTSC and 1 without. Timebase 25 gives 2 or 3. Timebase 30 with
		/// NTSC gives 4, or 5 with drop frame, and without NTSC gives 6, or 7 with drop frame.
		/// Timebase 60 gives 8 or 9. WriteRate and GetTimeBaseString switch on the same ids.
		/// </summary>
		private void SetFrameRate(bool aNTSC, bool aDropframe, int aTimeBase)
		{
			frameRateAsFloat = aTimeBase;
			
			// For example, 24 becomes about 23.976 and 30 becomes about 29.97. The 1.001 divisor
			// applies to every timebase when NTSC is set, including ones that fall back to id 3.
			if (aNTSC) frameRateAsFloat = frameRateAsFloat / 1.001;
			if (aTimeBase == 24){
				if(aNTSC)
					this.FrameRateId = 0;
				else
					this.FrameRateId = 1;
			} else if (aTimeBase == 25) {
				if(aNTSC)
					this.FrameRateId = 2;
				else
					this.FrameRateId = 3;
			} else if (aTimeBase == 30) {
				if(aNTSC){
					if (aDropframe)
						this.FrameRateId = 5;
					else
						this.FrameRateId = 4;
				} else {
					if (aDropframe)
						this.FrameRateId = 7;
					else
						this.FrameRateId = 6;
				}
			} else if (aTimeBase == 60) {
				if(aNTSC)
					this.FrameRateId = 8;
				else
					this.FrameRateId = 9;
			} else {
				// Any other timebase, for example 50, gets id 3, while frameRateAsFloat keeps the
				// real value 50. Conversions done here and those done with FrameRateId then use
				// different rates.
				this.FrameRateId = 3;
			}
		}

		/// <summary>
		/// Turns one marker element into one or two model markers. In and out values are frame
		/// counts converted with milliseconds = value * 1000 / frameRateAsFloat. When an out point
		/// lies after the in point, a second marker is created for it and added before the main
		/// marker. Clip markers get the CLIP_START/CLIP_END types. Sequence markers get START/END,
		/// or plain MARKER types when the in point is negative. An exception is logged, and no
		/// marker from this element is added by the final AddMarker.
		/// </summary>
		private void AppleXMLMarker(XPathNodeIterator aMarkerNode, bool aClipMarker)
		{
			try
			{
				BraviBex.Model.Marker mark = new BraviBex.Model.Marker();
				// Default name numbered after the markers already added. With 3 markers it is
				// "Mark 4". A name child replaces it.
				mark.Name = "Mark " + (this.MarkerCount + 1);
				
				XPathNodeIterator attributes = aMarkerNode.Current.SelectChildren(XPathNodeType.Element);
				string marks = string.Empty;
				while (attributes.MoveNext())
				{
					marks = attributes.Current.Name.ToLower();
					
					if (marks == "name"){
						mark.Name = attributes.Current.Value;
					}
					if (marks == "comment"){
						mark.Description = attributes.Current.Value;
					}
					if (marks == "in"){
						double readTime = BraviBex.Model.HelperMethods.ConvertStringToDouble(attributes.Current.Value);
						// Both read and write times get the same millisecond value. For example,
						// in = 250 at 25 fps gives 10000 ms.
						mark.TimeRead = (readTime * 1000) / frameRateAsFloat;
						mark.TimeWrite = (readTime * 1000) / frameRateAsFloat;
					} else if (marks == "out"){
						double duration = BraviBex.Model.HelperMethods.ConvertStringToDouble(attributes.Current.Value);
						duration = (duration * 1000) / frameRateAsFloat;
						// The out time is compared with whatever TimeRead holds at that moment, so
						// the pairing depends on the in child coming before the out child.
						if (duration > mark.TimeRead){
							BraviBex.Model.Marker temp;
							if (aClipMarker) {
								mark.TypeRead = Marker.EnumMarkerRead.CLIP_START_MARK;
								mark.TypeWrite = Marker.EnumMarkerWrite.CLIP_START_MARK;
								temp = new BraviBex.Model.Marker();
								temp.Name = "Mark " + (this.MarkerCount + 1);
								temp.TimeRead = duration;
								temp.TimeWrite = duration;
								temp.TypeRead = Marker.EnumMarkerRead.CLIP_END_MARK;
								temp.TypeWrite = Marker.EnumMarkerWrite.CLIP_END_MARK;
								this.AddMarker(temp);
							} else {
								temp = new BraviBex.Model.Marker();
								temp.Name = "Mark " + (this.MarkerCount + 1);
								temp.TimeRead = duration;
								temp.TimeWrite = duration;
								temp.TypeRead = Marker.EnumMarkerRead.MARKER;
								temp.TypeWrite = Marker.EnumMarkerWrite.MARKER;
								// A negative in time leaves the main marker's type as created and
								// gives the second marker type MARKER, so no range is formed.
								if (mark.TimeRead >= 0) {
									mark.TypeRead = Marker.EnumMarkerRead.START_MARK;
									mark.TypeWrite = Marker.EnumMarkerWrite.START_MARK;
									temp.TypeRead = Marker.EnumMarkerRead.END_MARK;
									temp.TypeWrite = Marker.EnumMarkerWrite.END_MARK;
								}
								this.AddMarker(temp);
							}
						}
					}
				}
				// An empty description is replaced by the marker's name, whether that is the
				// default "Mark N" or a name read from the file.
				if (mark.Description == string.Empty) mark.Description = mark.Name;
				this.AddMarker(mark);
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, "Error: Project.AppleXMLMarker", true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Dispatches the format child and each track child in document order. The format should
		/// come first, because track and clip reading need this.SampleRate for sample positions and
		/// store -1 when it is still 0.
		/// </summary>
		private void ReadAudio(XPathNodeIterator aAudioNode)
		{
			try
			{
				XPathNodeIterator audioNodes = aAudioNode.Current.SelectChildren(XPathNodeType.Element);
				string nodeName = string.Empty;
				while (audioNodes.MoveNext()) {
					nodeName = audioNodes.Current.Name.ToLower();
					if (nodeName == Strings.Lookup(18214)) {
						ReadAudioFormat(audioNodes);
					}
					if (nodeName == Strings.Lookup(18248)) {
						ReadAudioTrack(audioNodes);
					}
				}
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(18262), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Sets the project BitRate and SampleRate from elements nested inside the format element.
		/// Every clip, fade and keyframe read afterwards computes its sample position as
		/// round(millis / 1000 * SampleRate).
		/// </summary>
		private void ReadAudioFormat(XPathNodeIterator aFormatNode)
		{
			try
			{
				XPathNodeIterator formatNodes = aFormatNode.Current.SelectChildren(XPathNodeType.Element);
				string nodeName = string.Empty;
				while (formatNodes.MoveNext()) {
					nodeName = formatNodes.Current.Name.ToLower();
					if (nodeName == Strings.Lookup(18332)) {
						XPathNodeIterator sampleNodes = formatNodes.Current.SelectChildren(XPathNodeType.Element);
						string sampleName = string.Empty;
						while (sampleNodes.MoveNext()) {
							sampleName = sampleNodes.Current.Name.ToLower();
							if (sampleName == Strings.Lookup(18378)) {
								// ValueAsInt throws on text that is not an integer. The catch
								// below logs it, and any value already set stays.
								this.BitRate = sampleNodes.Current.ValueAsInt;
							}
							if (sampleName == Strings.Lookup(18392)) {
								this.SampleRate = sampleNodes.Current.ValueAsInt;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(18416), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Builds one audio track from its children in document order. Clip elements go through
		/// ReadAudioClip. Transition elements become fades: a transition before a clip whose
		/// edit-in is -1 supplies its start and fade-in, and one after a clip whose edit-out is -1
		/// supplies its end and fade-out. A mute child sets Mute. The track is added to TrackList
		/// even if it has no clips.
		/// </summary>
		private void ReadAudioTrack(XPathNodeIterator aTrackNode)
		{
			try
			{
				Track track = new Track();
				// Numbers are 1-based and counted from TrackList, so the third audio track read
				// gets 3. NrOld and NrOrig start equal to Nr.
				track.Nr = this.TrackList.Count + 1;
				track.NrOld = track.Nr;
				track.NrOrig = track.Nr;
				XPathNodeIterator trackNodes = aTrackNode.Current.SelectChildren(XPathNodeType.Element);
				string nodeName = string.Empty;
				Clip clip = null;
				FadeInfo transition = null;
				
				while (trackNodes.MoveNext()) {
					nodeName = trackNodes.Current.Name.ToLower();
					if (nodeName == Strings.Lookup(18484)) {
						clip = ReadAudioClip(trackNodes, track);
						// ReadAudioClip can return a clip already in ClipList, either through a
						// name match or as a linked partner on an earlier track. That clip is
						// attached to this track as well, but is not timed or added again. A null
						// result (skipped or failed clip) is ignored.
						if (this.ClipList.Contains(clip)) {
							track.ClipList.Add(clip);
						} else if (clip != null) {
							// transition keeps the most recent transition read on this track. A
							// clip whose edit-in is -1 takes its start and fade-in from that
							// transition.
							if (transition != null && clip.EditInMillis == -1) {
								Fade fade = new Fade();
								double fadeLength = 0;
								// The fade length is transition out minus in, but only for four
								// looked-up FadeType values. Otherwise it is 0. For example, in
								// 100 and out 125 give 25 frames, which is 1000 ms at 25 fps.
								if (transition.FadeType.ToUpper() == Strings.Lookup(18504) || transition.FadeType.ToUpper() == Strings.Lookup(18530) || transition.FadeType.ToUpper() == Strings.Lookup(18544) || transition.FadeType.ToUpper() == Strings.Lookup(18560)) {
									fadeLength = transition.EditOut - transition.EditIn;
								}
								// Id 14 when the curve contains a looked-up substring, otherwise
								// 0. These are the same two kinds that ConvertFade produces.
								if (transition.Curve.ToUpper().IndexOf(Strings.Lookup(18570)) > -1) {
									fade.Id = 14;
								} else {
									fade.Id = 0;
								}
								// The sequence rate is used when known. Otherwise the transition's
								// BaseRate is used.
								if (frameRateAsFloat > 0) {
									fade.Millis = fadeLength * 1000 / frameRateAsFloat;
									// The clip starts where the transition starts. For example,
									// transition in 100 at 25 fps gives an edit-in of 4000 ms.
									clip.EditInMillis = transition.EditIn * 1000 / frameRateAsFloat;
								} else {
									fade.Millis = fadeLength * 1000 / transition.BaseRate;
									clip.EditInMillis = transition.EditIn * 1000 / transition.BaseRate;
								}
								fade.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fade.Millis, 0);
								clip.EditInTime = AudioCalculations.GetTimeMsecFromSamples(clip.EditInMillis, 0);
								if (this.SampleRate > 0) {
									// Samples = round(ms / 1000 * rate). For example, 4000 ms at
									// 48000 Hz gives 192000. With no project rate, both sample
									// values become -1.
									clip.EditInSamples = (long)Math.Round(clip.EditInMillis / 1000 * this.SampleRate);
									fade.Samples = (long)Math.Round(fade.Millis / 1000 * this.SampleRate);
								} else {
									clip.EditInSamples = -1;
									fade.Samples = -1;
								}
								clip.EditInFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.EditInMillis, this.FrameRateId);
								fade.TimeInFrames = AudioCalculations.GetTimeInFramesFromMillis(fade.Millis, this.FrameRateId);
								// EditInFirst keeps the smallest edit-in, in samples, seen so far.
								if (clip.EditInSamples < this.EditInFirst) this.EditInFirst = clip.EditInSamples;
								// CrossingMidnight is incremented once for each time value read
								// that exceeds AudioCalculations.CrossingMidnightCheck.
								if (clip.EditInMillis > AudioCalculations.CrossingMidnightCheck) this.CrossingMidnight += 1;
								clip.FadeIn = fade;
							}
							// The duration is recomputed for every new clip. If edit-out is still
							// -1 because a following transition will supply it, this duration is
							// temporary and is computed again when that transition is read.
							clip.DurationMillis = clip.EditOutMillis - clip.EditInMillis;
							clip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(clip.DurationMillis, 0);
							clip.DurationFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.DurationMillis, this.FrameRateId);
							if (this.SampleRate > 0) clip.DurationSamples = (long)Math.Round(clip.DurationMillis / 1000 * this.SampleRate); else clip.DurationSamples = -1;
							// The clip is added to both lists here, so a later transition changes
							// the same object that the track and the project already hold.
							track.AddClip(clip);
							this.AddClip(clip);
						}
					}
					if (nodeName == Strings.Lookup(18586)) {
						transition = ReadTransition(trackNodes);
						// A transition following a clip whose edit-out is -1 supplies that clip's
						// end and fade-out. For example, a transition from 400 to 425 at 25 fps
						// gives a 1000 ms fade and an edit-out of 17000 ms.
						if (clip != null && clip.EditOutMillis == -1) {
							double fadeLength = 0;
							Fade fade = new Fade();
							if (transition.FadeType.ToUpper() == Strings.Lookup(18618) || transition.FadeType.ToUpper() == Strings.Lookup(18640) || transition.FadeType.ToUpper() == Strings.Lookup(18654) || transition.FadeType.ToUpper() == Strings.Lookup(18670)) {
								fadeLength = transition.EditOut - transition.EditIn;
							}
							if (transition.Curve.ToUpper().IndexOf(Strings.Lookup(18680)) > -1) {
								fade.Id = 14;
							} else {
								fade.Id = 0;
							}
							if (frameRateAsFloat > 0) {
								fade.Millis = fadeLength * 1000 / frameRateAsFloat;
								// The clip ends where the transition ends, so the fade lies inside
								// the clip's last fade.Millis milliseconds.
								clip.EditOutMillis = transition.EditOut * 1000 / frameRateAsFloat;
							} else {
								fade.Millis = fadeLength * 1000 / transition.BaseRate;
								clip.EditOutMillis = transition.EditOut * 1000 / transition.BaseRate;
							}
							fade.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(fade.Millis, 0);
							clip.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(clip.EditOutMillis, 0);
							if (this.SampleRate > 0) {
								clip.EditOutSamples = (long)Math.Round(clip.EditOutMillis / 1000 * this.SampleRate);
								fade.Samples = (long)Math.Round(fade.Millis / 1000 * this.SampleRate);
							} else {
								clip.EditOutSamples = -1;
								fade.Samples = -1;
							}
							clip.EditOutFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.EditOutMillis, this.FrameRateId);
							fade.TimeInFrames = AudioCalculations.GetTimeInFramesFromMillis(fade.Millis, this.FrameRateId);
							// EditOutLastSamples is compared with and set from the edit-out value
							// in milliseconds.
							if (clip.EditOutMillis > this.EditOutLastSamples) this.EditOutLastSamples = clip.EditOutMillis;
							if (clip.EditOutMillis > AudioCalculations.CrossingMidnightCheck) this.CrossingMidnight += 1;
							clip.DurationMillis = clip.EditOutMillis - clip.EditInMillis;
							clip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(clip.DurationMillis, 0);
							clip.DurationFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.DurationMillis, this.FrameRateId);
							if (this.SampleRate > 0) clip.DurationSamples = (long)Math.Round(clip.DurationMillis / 1000 * this.SampleRate); else clip.DurationSamples = -1;
							clip.FadeOut = fade;
						}
					}
					if (nodeName == Strings.Lookup(18696)) {
						// Mute is true only when the upper-cased text equals a looked-up string.
						track.Mute = (trackNodes.Current.Value.ToUpper() == Strings.Lookup(18714));
					}
				}
				// The track joins the list after all its children are read, so clips read inside
				// it already used Count + 1 as their track number.
				this.TrackList.Add(track);
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(18784), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Reads one audio clip element, or returns null when it is skipped or fails. A clip whose
		/// id contains a looked-up substring is skipped unless readSlugs is set. A clip with the
		/// same name as an existing clip reuses that object. Times are frame counts divided by the
		/// clip's own timebase: source in 50 at timebase 25 gives 2000 ms. The file reference
		/// becomes a shared AudioFile. A link to an earlier track can return that track's clip in
		/// place of this one, making a two-track pair.
		/// </summary>
		private Clip ReadAudioClip(XPathNodeIterator aClipNode, Track aTrack)
		{
			double timeBase = 0;
			bool ntsc = false;
			string clipId = string.Empty;
			string realName = string.Empty;
			int channelIndex = -1;
			double frameRate = 0;
			double sourceIn = 0;
			double sourceOut = 0;
			ClipLink link = null;
			
			try
			{
				if (aClipNode.Current.HasAttributes) clipId = aClipNode.Current.GetAttribute(Strings.Lookup(18850), "");
				// Without an id attribute, clipId is empty, and a name child read later supplies
				// the name.
				if (!clipId.ToUpper().Contains(Strings.Lookup(18858)) || this.readSlugs) {
					Clip clip = new Clip();
					clip.TrackNr = aTrack.Nr;
					clip.TrackLeft = aTrack.Nr;
					clip.TrackRight = aTrack.Nr;
					clip.TrackName = aTrack.Name;
					clip.Name = clipId;
					// When a clip with this name already exists, that object is used from here on.
					// Every value read below overwrites its fields, and the track numbers just
					// assigned stay only on the discarded new clip.
					List<Clip> sameNameClips = FindClipsWithName(clip.Name);
					if (sameNameClips.Count > 0) {
						clip = sameNameClips[0];
					}
					
					// The rate child is read before the other children, so every conversion below
					// uses this clip's timebase wherever the rate element appears among them.
					XPathNodeIterator clipNodes = aClipNode.Current.Select(Strings.Lookup(18870));
					clipNodes.MoveNext();
					XPathNodeIterator rateNodes = clipNodes.Current.SelectChildren(XPathNodeType.Element);
					string nodeName = string.Empty;
					while (rateNodes.MoveNext()) {
						nodeName = rateNodes.Current.Name.ToLower();
						if (nodeName == Strings.Lookup(18882)) {
							ntsc = (rateNodes.Current.Value == Strings.Lookup(18894));
						}
						if (nodeName == Strings.Lookup(18906)) {
							timeBase = HelperMethods.ConvertStringToDouble(rateNodes.Current.Value);
						}
					}
					// The NTSC-adjusted frameRate is used only for file sample counts. All time
					// conversions below divide by the plain timeBase.
					if (ntsc) frameRate = timeBase / 1.001; else frameRate = timeBase;
					
					clipNodes = aClipNode.Current.SelectChildren(XPathNodeType.Element);
					while (clipNodes.MoveNext()) {
						nodeName = clipNodes.Current.Name.ToLower();
						if (nodeName == Strings.Lookup(18926) && clip.Name == string.Empty) {
							clip.Name = clipNodes.Current.Value;
							sameNameClips = FindClipsWithName(clip.Name);
							if (sameNameClips.Count > 0) {
								clip = sameNameClips[0];
							}
						}
						if (nodeName == Strings.Lookup(18958)) {
							sourceIn = HelperMethods.ConvertStringToDouble(clipNodes.Current.Value);
							clip.SourceInMillis = sourceIn * 1000 / timeBase;
							// The sample position uses the project SampleRate, so the audio format
							// must already have been read. Otherwise -1 is stored.
							if (this.SampleRate > 0) clip.SourceInSamples = (long)Math.Round(clip.SourceInMillis / 1000 * this.SampleRate); else clip.SourceInSamples = -1;
							clip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(System.Convert.ToDouble(clip.SourceInMillis), 0);
							if (clip.SourceInMillis > AudioCalculations.CrossingMidnightCheck) this.CrossingMidnight += 1;
							clip.SourceInFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.SourceInMillis, this.FrameRateId);
						}
						if (nodeName == Strings.Lookup(18966)) {
							sourceOut = HelperMethods.ConvertStringToDouble(clipNodes.Current.Value);
							clip.SourceOutMillis = sourceOut * 1000 / timeBase;
							if (this.SampleRate > 0) clip.SourceOutSamples = (long)Math.Round(clip.SourceOutMillis / 1000 * this.SampleRate); else clip.SourceOutSamples = -1;
							clip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(System.Convert.ToDouble(clip.SourceOutMillis), 0);
							if (clip.SourceOutMillis > AudioCalculations.CrossingMidnightCheck) this.CrossingMidnight += 1;
							clip.SourceOutFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.SourceOutMillis, this.FrameRateId);
						}
						if (nodeName == Strings.Lookup(18976)) {
							double editIn = HelperMethods.ConvertStringToDouble(clipNodes.Current.Value);
							// An edit value of -1 marks an edge that a neighbouring transition
							// defines. It is kept as -1 ms for ReadAudioTrack to fill in.
							if (editIn == -1) {
								clip.EditInMillis = -1;
							} else {
								clip.EditInMillis = editIn * 1000 / timeBase;
								if (this.SampleRate > 0) clip.EditInSamples = (long)Math.Round(clip.EditInMillis / 1000 * this.SampleRate); else clip.EditInSamples = -1;
								clip.EditInTime = AudioCalculations.GetTimeMsecFromSamples(clip.EditInMillis, 0);
								clip.EditInFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.EditInMillis, this.FrameRateId);
								if (clip.EditInMillis > AudioCalculations.CrossingMidnightCheck) this.CrossingMidnight += 1;
							}
						}
						if (nodeName == Strings.Lookup(18990)) {
							double editOut = HelperMethods.ConvertStringToDouble(clipNodes.Current.Value);
							if (editOut == -1) {
								clip.EditOutMillis = -1;
							} else {
								clip.EditOutMillis = editOut * 1000 / timeBase;
								if (this.SampleRate > 0) clip.EditOutSamples = (long)Math.Round(clip.EditOutMillis / 1000 * this.SampleRate); else clip.EditOutSamples = -1;
								clip.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(clip.EditOutMillis, 0);
								clip.EditOutFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.EditOutMillis, this.FrameRateId);
								if (clip.EditOutMillis > AudioCalculations.CrossingMidnightCheck) this.CrossingMidnight += 1;
							}
						}
						// Offset values are in frames. A positive in-offset is added to the source
						// in point and the milliseconds recomputed. For example, source in 50 plus
						// offset 10 at timebase 25 gives 2400 ms.
						if (nodeName == Strings.Lookup(19000)) {
							XPathNodeIterator offsetNodes = clipNodes.Current.SelectChildren(XPathNodeType.Element);
							string offsetName = string.Empty;
							while (offsetNodes.MoveNext()) {
								offsetName = offsetNodes.Current.Name.ToLower();
								if (offsetName == Strings.Lookup(19026)) {
									double inOffset = HelperMethods.ConvertStringToDouble(offsetNodes.Current.Value);
									if (inOffset > 0) {
										sourceIn += inOffset;
										clip.SourceInMillis = sourceIn * 1000 / timeBase;
										if (this.SampleRate > 0) clip.SourceInSamples = (long)Math.Round(clip.SourceInMillis / 1000 * this.SampleRate); else clip.SourceInSamples = -1;
										clip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(System.Convert.ToDouble(clip.SourceInMillis), 0);
										if (clip.SourceInMillis > AudioCalculations.CrossingMidnightCheck) this.CrossingMidnight += 1;
										clip.SourceInFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.SourceInMillis, this.FrameRateId);
									}
								}
								if (offsetName == Strings.Lookup(19052)) {
									double outOffset = HelperMethods.ConvertStringToDouble(offsetNodes.Current.Value);
									// A positive DurationSamples, which is present only on a
									// reused clip, refreshes DurationMillis first. Source out then
									// becomes source in plus duration plus the offset, all in
									// milliseconds.
									if (clip.DurationSamples > 0) clip.DurationMillis = AudioCalculations.GetMillisFromSamples(clip.DurationSamples, this.SampleRate);
									if (outOffset > 0) {
										sourceOut = clip.SourceInMillis + clip.DurationMillis + outOffset * 1000 / timeBase;
										clip.SourceOutMillis = sourceOut;
										if (this.SampleRate > 0) clip.SourceOutSamples = (long)Math.Round(clip.SourceOutMillis / 1000 * this.SampleRate); else clip.SourceOutSamples = -1;
										clip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(System.Convert.ToDouble(clip.SourceOutMillis), 0);
										if (clip.SourceOutMillis > AudioCalculations.CrossingMidnightCheck) this.CrossingMidnight += 1;
										clip.SourceOutFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.SourceOutMillis, this.FrameRateId);
									}
								}
							}
						}
						if (nodeName == Strings.Lookup(19092)) {
							realName = clipNodes.Current.Value;
						}
						// A file reference with attributes is resolved by its id against
						// fileListTemp. A reference without attributes is parsed inline with
						// GetFileLink. When readSlugs is false and the found entry's id contains a
						// looked-up substring, continue moves straight to the next child, leaving
						// the clip without a file.
						if (nodeName == Strings.Lookup(19120)) {
							MediaFileInfo fileInfo = null;
							if (clipNodes.Current.HasAttributes) {
								string fileId = clipNodes.Current.GetAttribute(Strings.Lookup(19132), "");
								fileInfo = this.fileListTemp.Find(delegate(MediaFileInfo item){ return item.OriginalPath == fileId; });
								if (fileInfo.OriginalPath.Contains(Strings.Lookup(19140)) && !this.readSlugs) {
									continue;
								}
							} else {
								XPathNodeIterator fileNodes = clipNodes.Current.SelectChildren(XPathNodeType.Element);
								fileInfo = GetFileLink(fileNodes);
							}
							if (fileInfo != null) {
								// An entry without an id uses its URL as OriginalPath, so it still
								// has a key for the lookup below.
								if (fileInfo.OriginalPath == null || fileInfo.OriginalPath == string.Empty) fileInfo.OriginalPath = fileInfo.FileUrl;
								// Clips that refer to the same path share one AudioFile. Only the
								// clip that creates it gets FileChannel and TrackChannel set here.
								AudioFile audioFile = FindAudioFileByPathInList(fileInfo.OriginalPath);
								if (audioFile == null) {
									audioFile = new AudioFile();
									audioFile.Nr = this.AudioFileList.Count + 1;
									audioFile.FileId = audioFile.Nr;
									audioFile.SampleRate = fileInfo.SampleRate;
									audioFile.BitRate = fileInfo.BitRate;
									if (frameRateAsFloat > 0) {
										// File samples = duration frames * sample rate / frames
										// per second, preferring the sequence rate over the clip's
										// own. For example, 250 frames at 48000 Hz and 25 fps give
										// 480000 samples.
										audioFile.SampleCount = fileInfo.Duration * audioFile.SampleRate / frameRateAsFloat;
									} else if (frameRate > 0) {
										audioFile.SampleCount = fileInfo.Duration * audioFile.SampleRate / frameRate;
									}
									// Data size in bytes is samples * bits / 8 when not already
									// positive. For example, 480000 * 24 / 8 = 1440000. It is
									// added to ProjectSize once for each new file.
									if (audioFile.DataSize <= 0) audioFile.DataSize = audioFile.SampleCount * audioFile.BitRate / 8d;
									this.ProjectSize += audioFile.DataSize;
									// With no project rate yet, the first new file's sample rate
									// becomes the project rate.
									if (this.SampleRate <= 0) this.SampleRate = System.Convert.ToInt32(audioFile.SampleRate);
									if (audioFile.BitRate == 8) this.Bit8 = true;
									else if (audioFile.BitRate == 16) this.Bit16 = true;
									else if (audioFile.BitRate == 24) this.Bit24 = true;
									else if (audioFile.BitRate == 32) this.Bit32 = true;
									audioFile.Channels = System.Convert.ToByte(fileInfo.ChannelCount);
									// Two channels give 'S' and track channel 2. One channel gives
									// 'M' and 1. Any other count gives '?' and -1.
									if (audioFile.Channels == 2) {
										audioFile.FileChannel = 'S';
										clip.FileChannel = audioFile.FileChannel;
										clip.TrackChannel = 2;
									} else if (audioFile.Channels == 1) {
										audioFile.FileChannel = 'M';
										clip.FileChannel = audioFile.FileChannel;
										clip.TrackChannel = 1;
									} else {
										audioFile.FileChannel = '?';
										clip.FileChannel = audioFile.FileChannel;
										clip.TrackChannel = -1;
									}
									audioFile.FilePathOriginal = fileInfo.OriginalPath;
									// OriginalPath keeps the document id, while FilePath is a
									// local path converted from the URL. GetHeader is called with
									// that path before the file joins AudioFileList.
									string filePath = HelperMethods.ConvertURLtoPath(fileInfo.FileUrl);
									audioFile.FilePath = filePath;
									audioFile.GetHeader(audioFile.FilePath);
									this.AudioFileList.Add(audioFile);
								}
								clip.File = audioFile;
							}
						}
						if (nodeName == Strings.Lookup(19152)) {
							ReadFilter(clipNodes, clip);
						}
						if (nodeName == Strings.Lookup(19168)) {
							XPathNodeIterator channelNodes = clipNodes.Current.SelectChildren(XPathNodeType.Element);
							string channelName = string.Empty;
							while (channelNodes.MoveNext()) {
								channelName = channelNodes.Current.Name.ToLower();
								// The channel index read here is used at the end to choose track
								// channel 21 or 22.
								if (channelName == Strings.Lookup(19194)) {
									channelIndex = channelNodes.Current.ValueAsInt;
								}
							}
						}
						if (nodeName == Strings.Lookup(19240)) {
							AppleXMLMarker(clipNodes, true);
						}
						// ReadLink gives the linked track and an index. If this clip sits on a
						// higher track and the link has an index into another track, the clip on
						// the linked track whose TempNr equals that index is returned in place of
						// this one, with TrackRight set to this track. The remaining children of
						// this element are then not read. For example, a clip on track 2 linked to
						// index 3 on track 1 returns the track-1 clip with TempNr 3, now spanning
						// tracks 1 and 2.
						if (nodeName == Strings.Lookup(19256)) {
							link = ReadLink(clipNodes, clip);
							if (link != null) {
								// When there is no usable index and the clip has two channels, the
								// partner on the earlier linked track is instead the clip whose
								// edit-in equals this one's.
								if (link.OtherTrackNr > 0 && clip.TrackNr > link.TrackNr) {
									foreach (Clip linkedClip in this.ClipList) {
										if (linkedClip.TrackNr == link.TrackNr) {
											if (linkedClip.TempNr == link.OtherTrackNr) {
												linkedClip.TrackRight = aTrack.Nr;
												return linkedClip;
											}
										}
									}
								} else if (clip.TrackChannel > 1 && aTrack.Nr > link.TrackNr) {
									foreach (Clip linkedClip in this.ClipList) {
										if (linkedClip.TrackNr == link.TrackNr) {
											if (linkedClip.EditInMillis == clip.EditInMillis) {
												linkedClip.TrackRight = aTrack.Nr;
												return linkedClip;
											}
										}
									}
								}
								// A link pointing to a later track makes this clip span from its
								// own track to that one.
								if (link.TrackNr > aTrack.Nr) {
									clip.TrackRight = link.TrackNr;
								}
								// A same-track index is kept in TempNr, so a clip read later on
								// another track can find this one as its partner.
								if (link.SameTrackNr > 0) {
									clip.TempNr = link.SameTrackNr;
								}
							}
						}
					}
					
					// The real file name is taken from the element unless it equals a looked-up
					// string, in which case another looked-up string is stored.
					if (realName != Strings.Lookup(19268)) {
						clip.FileRealName = realName;
					} else {
						clip.FileRealName = Strings.Lookup(19276);
					}
					// For a clip with a positive channel count that sits on a single track,
					// channel index 1 gives 21 and index 2 gives 22. Other indexes leave the value
					// unchanged.
					if (clip.TrackChannel > 0 && clip.TrackLeft == clip.TrackRight) {
						if (channelIndex == 1) clip.TrackChannel = 21;
						else if (channelIndex == 2) clip.TrackChannel = 22;
					}
					return clip;
				}
				return null;
			}
			catch(Exception ex)
			{
				// On failure the clip is logged and null is returned, and ReadAudioTrack then
				// ignores it.
				Fire_WriteLog(this, Strings.Lookup(19286), true);
				Fire_WriteLog(this, ex.Message, true);
				return null;
			}
		}
		
		/// <summary>
		/// Reads a transition's start and end (in frames), its FadeType text, and, from a nested
		/// effect element, its curve and comment. Fields not found keep their defaults: -1 for the
		/// edges and empty strings for the text. Null is returned on failure.
		/// </summary>
		private FadeInfo ReadTransition(XPathNodeIterator aTransitionNode)
		{
			FadeInfo transition = new FadeInfo();
			try
			{
				XPathNodeIterator transitionNodes = aTransitionNode.Current.SelectChildren(XPathNodeType.Element);
				string nodeName = string.Empty;
				while (transitionNodes.MoveNext()) {
					nodeName = transitionNodes.Current.Name.ToLower();
					if (nodeName == Strings.Lookup(19362)) {
						transition.EditIn = HelperMethods.ConvertStringToDouble(transitionNodes.Current.Value);
					}
					if (nodeName == Strings.Lookup(19376)) {
						transition.EditOut = HelperMethods.ConvertStringToDouble(transitionNodes.Current.Value);
					}
					if (nodeName == Strings.Lookup(19386)) {
						transition.FadeType = transitionNodes.Current.Value;
					}
					if (nodeName == Strings.Lookup(19408)) {
						XPathNodeIterator effectNodes = transitionNodes.Current.SelectChildren(XPathNodeType.Element);
						string effectName = string.Empty;
						while (effectNodes.MoveNext()) {
							effectName = effectNodes.Current.Name.ToLower();
							if (effectName == Strings.Lookup(19424)) {
								transition.Curve = effectNodes.Current.Value;
							}
							if (effectName == Strings.Lookup(19436)) {
								transition.Comment = effectNodes.Current.Value;
							}
						}
					}
				}
				return transition;
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(19460), true);
				Fire_WriteLog(this, ex.Message, true);
				return null;
			}
		}
		
		/// <summary>
		/// Moves to the filter's first child element and scans that element's children. An id
		/// element sets effectId, and each parameter element is passed to the volume or pan reader,
		/// depending on the effectId seen so far. The id must therefore come before the parameters
		/// it governs.
		/// </summary>
		private void ReadFilter(XPathNodeIterator aFilterNode, Clip aClip)
		{
			string effectId = string.Empty;
			try
			{
				XPathNodeIterator filterNodes = aFilterNode.Current.SelectChildren(XPathNodeType.Element);
				// Only the first child element of the filter is read. Any further children are
				// ignored.
				filterNodes.MoveNext();
				XPathNodeIterator effectNodes = filterNodes.Current.SelectChildren(XPathNodeType.Element);
				string nodeName = string.Empty;
				while (effectNodes.MoveNext()) {
					nodeName = effectNodes.Current.Name.ToLower();
					// effectId is compared with two looked-up values. Parameters of any other
					// effect are skipped.
					if (nodeName == Strings.Lookup(19600)) {
						effectId = effectNodes.Current.Value;
					}
					if (nodeName == Strings.Lookup(19646)) {
						if (effectId == Strings.Lookup(19668)) {
							ReadVolumeKeyframes(effectNodes, aClip);
						} else if (effectId == Strings.Lookup(19694)) {
							ReadPanKeyframes(effectNodes, aClip);
						}
					}
				}
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(19714), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Reads volume keyframes into the clip's VolumePointList, creating the list if needed.
		/// Each keyframe position is taken relative to the clip's source in point. A plain value
		/// element sets a fixed level for both sides instead. Values are stored as read, and
		/// MaxVolGain tracks the largest keyframe value in the project.
		/// </summary>
		private void ReadVolumeKeyframes(XPathNodeIterator aParameterNode, Clip aClip)
		{
			try
			{
				if (aClip.VolumePointList == null) aClip.VolumePointList = new List<VolumePoint>();
				XPathNodeIterator parameterNodes = aParameterNode.Current.SelectChildren(XPathNodeType.Element);
				string nodeName = string.Empty;
				while (parameterNodes.MoveNext()) {
					nodeName = parameterNodes.Current.Name.ToLower();
					if (nodeName == Strings.Lookup(19850)) {
						VolumePoint point = new VolumePoint();
						XPathNodeIterator keyframeNodes = parameterNodes.Current.SelectChildren(XPathNodeType.Element);
						string keyframeName = string.Empty;
						while (keyframeNodes.MoveNext()) {
							keyframeName = keyframeNodes.Current.Name.ToLower();
							if (keyframeName == Strings.Lookup(19870)) {
								double when = HelperMethods.ConvertStringToDouble(keyframeNodes.Current.Value);
								// For example, frame 300 at 25 fps is 12000 ms. With source in at
								// 10000 ms the point lies at 2000 ms, which is 96000 samples at
								// 48000 Hz.
								double whenMillis = when * 1000 / frameRateAsFloat;
								point.MixPositionInMsec = whenMillis - aClip.SourceInMillis;
								// Keyframes before the clip's source in point are clamped to
								// position 0.
								if (point.MixPositionInMsec < 0) point.MixPositionInMsec = 0;
								if (this.SampleRate > 0) point.MixPositionInSamples = Math.Round(point.MixPositionInMsec / 1000 * this.SampleRate); else point.MixPositionInSamples = -1;
							}
							if (keyframeName == Strings.Lookup(19882)) {
								point.Value = HelperMethods.ConvertStringToDouble(keyframeNodes.Current.Value);
								// MaxVolGain is only raised here, never lowered, so it holds the
								// largest value across all clips read.
								if (point.Value > this.MaxVolGain) this.MaxVolGain = point.Value;
							}
						}
						aClip.VolumePointList.Add(point);
					}
					if (nodeName == Strings.Lookup(19896)) {
						// The fixed level is applied equally to left and right, and its dB value
						// comes from AudioCalculations.GetGaindB.
						aClip.LevelFcL = HelperMethods.ConvertStringToDouble(parameterNodes.Current.Value);
						aClip.LevelFcR = aClip.LevelFcL;
						aClip.LeveldbL = AudioCalculations.GetGaindB(aClip.LevelFcL);
						aClip.LeveldbR = aClip.LeveldbL;
					}
				}
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(19910), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Reads pan keyframes into the clip's PanPointList. Positions are handled as in
		/// ReadVolumeKeyframes: relative to source in and clamped at 0.
		/// </summary>
		private void ReadPanKeyframes(XPathNodeIterator aParameterNode, Clip aClip)
		{
			try
			{
				if (aClip.PanPointList == null) aClip.PanPointList = new List<PanPoint>();
				XPathNodeIterator parameterNodes = aParameterNode.Current.SelectChildren(XPathNodeType.Element);
				string nodeName = string.Empty;
				while (parameterNodes.MoveNext()) {
					nodeName = parameterNodes.Current.Name.ToLower();
					if (nodeName == Strings.Lookup(20058)) {
						PanPoint point = new PanPoint();
						XPathNodeIterator keyframeNodes = parameterNodes.Current.SelectChildren(XPathNodeType.Element);
						string keyframeName = string.Empty;
						while (keyframeNodes.MoveNext()) {
							keyframeName = keyframeNodes.Current.Name.ToLower();
							if (keyframeName == Strings.Lookup(20078)) {
								double when = HelperMethods.ConvertStringToDouble(keyframeNodes.Current.Value);
								double whenMillis = when * 1000 / frameRateAsFloat;
								point.MixPositionInMsec = whenMillis - aClip.SourceInMillis;
								if (point.MixPositionInMsec < 0) point.MixPositionInMsec = 0;
								if (this.SampleRate > 0) point.MixPositionInSamples = Math.Round(point.MixPositionInMsec / 1000 * this.SampleRate); else point.MixPositionInSamples = -1;
							}
							if (keyframeName == Strings.Lookup(20090)) {
								double value = HelperMethods.ConvertStringToDouble(keyframeNodes.Current.Value);
								// Maps v to 1 - v: -1 becomes 2, 0 becomes 1 and 1 becomes 0.
								// WritePanFilter applies the same mapping, so a value read and
								// written again is unchanged.
								point.Value = value * -1 + 1;
							}
						}
						aClip.PanPointList.Add(point);
					}
				}
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(20104), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Reads a link element into a ClipLink whose fields start at -1. A track child sets
		/// TrackNr. An index child goes to SameTrackNr when TrackNr equals the clip's track,
		/// otherwise to OtherTrackNr. The index must follow the track child, because the comparison
		/// uses TrackNr as read so far.
		/// </summary>
		private ClipLink ReadLink(XPathNodeIterator aLinkNode, Clip aClip)
		{
			ClipLink link = new ClipLink();
			try
			{
				XPathNodeIterator linkNodes = aLinkNode.Current.SelectChildren(XPathNodeType.Element);
				string nodeName = string.Empty;
				while (linkNodes.MoveNext()) {
					nodeName = linkNodes.Current.Name.ToLower();
					if (nodeName == Strings.Lookup(20216)) {
						link.TrackNr = linkNodes.Current.ValueAsInt;
					}
					if (nodeName == Strings.Lookup(20240)) {
						// With no track child read before it, TrackNr is still -1, so the index is
						// stored as OtherTrackNr.
						if (link.TrackNr == aClip.TrackNr) {
							link.SameTrackNr = linkNodes.Current.ValueAsInt;
						} else {
							link.OtherTrackNr = linkNodes.Current.ValueAsInt;
						}
					}
				}
				return link;
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(20286), true);
				Fire_WriteLog(this, ex.Message, true);
				return null;
			}
		}
		
		/// <summary>
		/// Dispatches each track child to ReadVideoTrack. Other children of the video element are
		/// ignored.
		/// </summary>
		private void ReadVideo(XPathNodeIterator aVideoNode)
		{
			try
			{
				XPathNodeIterator videoNodes = aVideoNode.Current.SelectChildren(XPathNodeType.Element);
				string nodeName = string.Empty;
				while (videoNodes.MoveNext()) {
					nodeName = videoNodes.Current.Name.ToLower();
					if (nodeName == Strings.Lookup(20388)) {
						ReadVideoTrack(videoNodes);
					}
				}
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(20402), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Builds one video track from its clip children and mute flag. It is added to
		/// VideoTrackList only when at least one clip was added to it.
		/// </summary>
		private void ReadVideoTrack(XPathNodeIterator aTrackNode)
		{
			try
			{
				Track track = new Track();
				// The number is counted from the audio TrackList, not VideoTrackList, so it
				// reflects how many audio tracks were read before this point.
				track.Nr = this.TrackList.Count + 1;
				track.NrOld = track.Nr;
				track.NrOrig = track.Nr;
				XPathNodeIterator trackNodes = aTrackNode.Current.SelectChildren(XPathNodeType.Element);
				string nodeName = string.Empty;
				Clip clip = null;
				while (trackNodes.MoveNext()) {
					nodeName = trackNodes.Current.Name.ToLower();
					if (nodeName == Strings.Lookup(20624)) {
						clip = ReadVideoClip(trackNodes, track);
						track.AddClip(clip);
					}
					if (nodeName == Strings.Lookup(20676)) {
						track.Mute = (trackNodes.Current.Value.ToUpper() == Strings.Lookup(20694));
					}
				}
				// Tracks with no clips are dropped, and WriteVideo then writes a placeholder track
				// instead.
				if (track.ClipCount > 0) this.VideoTrackList.Add(track);
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(20762), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Reads one video clip element the same way ReadAudioClip reads audio, with these
		/// differences. No clip-id skip check is made. File references are resolved only by id
		/// attribute and become shared VideoFile objects. Offsets and links are not read. Null is
		/// returned on failure.
		/// </summary>
		private Clip ReadVideoClip(XPathNodeIterator aClipNode, Track aTrack)
		{
			double timeBase = 0;
			bool ntsc = false;
			string clipId = string.Empty;
			int channelIndex = -1;
			double frameRate = 0;
			
			try
			{
				Clip clip = new Clip();
				// A clip with the same name as an existing one reuses that object, so both video
				// and audio clips can end up sharing a single Clip.
				if (aClipNode.Current.HasAttributes) clipId = aClipNode.Current.GetAttribute(Strings.Lookup(20828), "");
				clip.Name = clipId;
				List<Clip> sameNameClips = FindClipsWithName(clip.Name);
				if (sameNameClips.Count > 0) {
					clip = sameNameClips[0];
				}
				
				XPathNodeIterator clipNodes = aClipNode.Current.Select(Strings.Lookup(20836));
				clipNodes.MoveNext();
				XPathNodeIterator rateNodes = clipNodes.Current.SelectChildren(XPathNodeType.Element);
				string nodeName = string.Empty;
				while (rateNodes.MoveNext()) {
					nodeName = rateNodes.Current.Name.ToLower();
					if (nodeName == Strings.Lookup(20848)) {
						ntsc = (rateNodes.Current.Value == Strings.Lookup(20860));
					}
					if (nodeName == Strings.Lookup(20872)) {
						timeBase = HelperMethods.ConvertStringToDouble(rateNodes.Current.Value);
					}
				}
				// As in ReadAudioClip, the NTSC-adjusted frameRate serves only the file sample
				// count, and time conversions divide by the plain timeBase.
				if (ntsc) frameRate = timeBase / 1.001; else frameRate = timeBase;
				
				clipNodes = aClipNode.Current.SelectChildren(XPathNodeType.Element);
				while (clipNodes.MoveNext()) {
					nodeName = clipNodes.Current.Name.ToLower();
					if (nodeName == Strings.Lookup(20892) && clip.Name == string.Empty) {
						clip.Name = clipNodes.Current.Value;
					}
					if (nodeName == Strings.Lookup(20924)) {
						double sourceIn = HelperMethods.ConvertStringToDouble(clipNodes.Current.Value);
						clip.SourceInMillis = sourceIn * 1000 / timeBase;
						if (this.SampleRate > 0) clip.SourceInSamples = (long)Math.Round(clip.SourceInMillis / 1000 * this.SampleRate); else clip.SourceInSamples = -1;
						clip.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(System.Convert.ToDouble(clip.SourceInMillis), 0);
						if (clip.SourceInMillis > AudioCalculations.CrossingMidnightCheck) this.CrossingMidnight += 1;
						clip.SourceInFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.SourceInMillis, this.FrameRateId);
					}
					if (nodeName == Strings.Lookup(20932)) {
						double sourceOut = HelperMethods.ConvertStringToDouble(clipNodes.Current.Value);
						clip.SourceOutMillis = sourceOut * 1000 / timeBase;
						if (this.SampleRate > 0) clip.SourceOutSamples = (long)Math.Round(clip.SourceOutMillis / 1000 * this.SampleRate); else clip.SourceOutSamples = -1;
						clip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(System.Convert.ToDouble(clip.SourceOutMillis), 0);
						if (clip.SourceOutMillis > AudioCalculations.CrossingMidnightCheck) this.CrossingMidnight += 1;
						clip.SourceOutFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.SourceOutMillis, this.FrameRateId);
					}
					if (nodeName == Strings.Lookup(20942)) {
						double editIn = HelperMethods.ConvertStringToDouble(clipNodes.Current.Value);
						if (editIn == -1) {
							clip.EditInMillis = -1;
						} else {
							clip.EditInMillis = editIn * 1000 / timeBase;
							if (this.SampleRate > 0) clip.EditInSamples = (long)Math.Round(clip.EditInMillis / 1000 * this.SampleRate); else clip.EditInSamples = -1;
							clip.EditInTime = AudioCalculations.GetTimeMsecFromSamples(clip.EditInMillis, 0);
							clip.EditInFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.EditInMillis, this.FrameRateId);
							if (clip.EditInMillis > AudioCalculations.CrossingMidnightCheck) this.CrossingMidnight += 1;
						}
					}
					if (nodeName == Strings.Lookup(20956)) {
						double editOut = HelperMethods.ConvertStringToDouble(clipNodes.Current.Value);
						if (editOut == -1) {
							clip.EditOutMillis = -1;
						} else {
							clip.EditOutMillis = editOut * 1000 / timeBase;
							if (this.SampleRate > 0) clip.EditOutSamples = (long)Math.Round(clip.EditOutMillis / 1000 * this.SampleRate); else clip.EditOutSamples = -1;
							clip.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(clip.EditOutMillis, 0);
							clip.EditOutFrames = AudioCalculations.GetTimeInFramesFromMillis(clip.EditOutMillis, this.FrameRateId);
							if (clip.EditOutMillis > AudioCalculations.CrossingMidnightCheck) this.CrossingMidnight += 1;
						}
					}
					// A file reference without attributes is ignored here, so an inline file
					// description does not attach a file to a video clip.
					if (nodeName == Strings.Lookup(21012)) {
						if (clipNodes.Current.HasAttributes) {
							string fileId = clipNodes.Current.GetAttribute(Strings.Lookup(21024), "");
							MediaFileInfo fileInfo = this.fileListTemp.Find(delegate(MediaFileInfo item){ return item.OriginalPath == fileId; });
							// When readSlugs is false, references whose id contains a looked-up
							// substring are skipped before any VideoFile is created.
							if (fileInfo.OriginalPath.Contains(Strings.Lookup(21032)) && !this.readSlugs) {
								continue;
							}
							VideoFile videoFile = FindVideoFileByPathInList(fileInfo.OriginalPath);
							if (videoFile == null) {
								videoFile = new VideoFile();
								videoFile.Nr = this.VideoFileList.Count + 1;
								videoFile.FileId = videoFile.Nr;
								videoFile.FileName = fileInfo.FileName;
								videoFile.SampleRate = fileInfo.SampleRate;
								videoFile.BitRate = fileInfo.BitRate;
								if (frameRateAsFloat > 0) {
									videoFile.SampleCount = fileInfo.Duration * videoFile.SampleRate / frameRateAsFloat;
								} else if (frameRate > 0) {
									videoFile.SampleCount = fileInfo.Duration * videoFile.SampleRate / frameRate;
								}
								if (videoFile.DataSize <= 0) videoFile.DataSize = videoFile.SampleCount * videoFile.BitRate / 8d;
								this.ProjectSize += videoFile.DataSize;
								if (this.SampleRate <= 0) this.SampleRate = System.Convert.ToInt32(videoFile.SampleRate);
								if (videoFile.BitRate == 8) this.Bit8 = true;
								else if (videoFile.BitRate == 16) this.Bit16 = true;
								else if (videoFile.BitRate == 24) this.Bit24 = true;
								else if (videoFile.BitRate == 32) this.Bit32 = true;
								videoFile.Channels = System.Convert.ToByte(fileInfo.ChannelCount);
								if (videoFile.Channels == 2) {
									videoFile.FileChannel = 'S';
									clip.FileChannel = videoFile.FileChannel;
									clip.TrackChannel = 2;
								} else if (videoFile.Channels == 1) {
									videoFile.FileChannel = 'M';
									clip.FileChannel = videoFile.FileChannel;
									clip.TrackChannel = 1;
								} else {
									videoFile.FileChannel = '?';
									clip.FileChannel = videoFile.FileChannel;
									clip.TrackChannel = -1;
								}
								videoFile.FilePathOriginal = fileInfo.OriginalPath;
								string filePath = HelperMethods.ConvertURLtoPath(fileInfo.FileUrl);
								videoFile.FilePath = filePath;
								videoFile.GetHeader(filePath);
								this.VideoFileList.Add(videoFile);
							}
							clip.File = videoFile;
						}
					}
					if (nodeName == Strings.Lookup(21044)) {
						ReadFilter(clipNodes, clip);
					}
					if (nodeName == Strings.Lookup(21060)) {
						XPathNodeIterator channelNodes = clipNodes.Current.SelectChildren(XPathNodeType.Element);
						string channelName = string.Empty;
						while (channelNodes.MoveNext()) {
							channelName = channelNodes.Current.Name.ToLower();
							if (channelName == Strings.Lookup(21086)) {
								channelIndex = channelNodes.Current.ValueAsInt;
							}
						}
					}
					if (nodeName == Strings.Lookup(21132)) {
						AppleXMLMarker(clipNodes, true);
					}
				}
				
				// Here the threshold is more than one channel, so only two-channel video clips on
				// a single track get 21 or 22.
				if (clip.TrackChannel > 1 && clip.TrackLeft == clip.TrackRight) {
					if (channelIndex == 1) clip.TrackChannel = 21;
					else if (channelIndex == 2) clip.TrackChannel = 22;
				}
				return clip;
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(21160), true);
				Fire_WriteLog(this, ex.Message, true);
				return null;
			}
		}
		
		/// <summary>
		/// Writes the sequence element: id and name from Title, a duration in frames from
		/// EditOutLast, rate, timecode, fixed elements, then a media element holding video followed
		/// by audio, and finally markers. ProjectLength is set as a side effect.
		/// </summary>
		private void WriteSequence(XmlWriter writer)
		{
			try
			{
				Fire_WriteLog(this, Strings.Lookup(21224), false);
				writer.WriteStartElement(Strings.Lookup(21434));
				writer.WriteAttributeString(Strings.Lookup(21454), this.Title);
				writer.WriteElementString(Strings.Lookup(21462), this.Title);
				// The duration comes from the project's last edit-out, converted with the current
				// FrameRateId.
				this.ProjectLength = AudioCalculations.GetFramesFromMillis(this.EditOutLast, this.FrameRateId);
				writer.WriteElementString(Strings.Lookup(21474), this.ProjectLength.ToString());
				WriteRate(writer);
				WriteTimecode(writer);
				writer.WriteElementString(Strings.Lookup(21494), Strings.Lookup(21502));
				writer.WriteElementString(Strings.Lookup(21510), Strings.Lookup(21520));
				writer.WriteStartElement(Strings.Lookup(21528));
				WriteVideo(writer);
				WriteAudio(writer);
				writer.WriteEndElement();
				writer.WriteElementString(Strings.Lookup(21542), Strings.Lookup(21570));
				WriteMarkers(writer);
				writer.WriteEndElement();
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(21584), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Writes a rate element whose timebase and NTSC text are chosen by FrameRateId, and
		/// returns the display-format string for that id. Ids outside 0 to 9 use a separate default
		/// set. It is called for the sequence, for the timecode, and again for each clip and
		/// transition, and it returns an empty string on failure.
		/// </summary>
		private string WriteRate(XmlWriter writer)
		{
			try
			{
				string timeBase, ntsc, displayFormat;
				// The ids are the same ones SetFrameRate assigns when reading, so the reading and
				// writing tables must stay in step.
				switch (this.FrameRateId) {
					case 0:
						timeBase = Strings.Lookup(21660);
						ntsc = Strings.Lookup(21672);
						displayFormat = Strings.Lookup(21680);
						break;
					case 1:
						timeBase = Strings.Lookup(21688);
						ntsc = Strings.Lookup(21702);
						displayFormat = Strings.Lookup(21710);
						break;
					case 2:
						timeBase = Strings.Lookup(21720);
						ntsc = Strings.Lookup(21732);
						displayFormat = Strings.Lookup(21740);
						break;
					case 3:
						timeBase = Strings.Lookup(21748);
						ntsc = Strings.Lookup(21762);
						displayFormat = Strings.Lookup(21770);
						break;
					case 4:
						timeBase = Strings.Lookup(21780);
						ntsc = Strings.Lookup(21792);
						displayFormat = Strings.Lookup(21800);
						break;
					case 5:
						timeBase = Strings.Lookup(21810);
						ntsc = Strings.Lookup(21822);
						displayFormat = Strings.Lookup(21830);
						break;
					case 6:
						timeBase = Strings.Lookup(21838);
						ntsc = Strings.Lookup(21852);
						displayFormat = Strings.Lookup(21860);
						break;
					case 7:
						timeBase = Strings.Lookup(21870);
						ntsc = Strings.Lookup(21884);
						displayFormat = Strings.Lookup(21892);
						break;
					case 8:
						timeBase = Strings.Lookup(21900);
						ntsc = Strings.Lookup(21912);
						displayFormat = Strings.Lookup(21920);
						break;
					case 9:
						timeBase = Strings.Lookup(21928);
						ntsc = Strings.Lookup(21942);
						displayFormat = Strings.Lookup(21950);
						break;
					default:
						timeBase = Strings.Lookup(21958);
						ntsc = Strings.Lookup(21972);
						displayFormat = Strings.Lookup(21980);
						break;
				}
				writer.WriteStartElement(Strings.Lookup(21990));
				writer.WriteElementString(Strings.Lookup(22002), timeBase);
				writer.WriteElementString(Strings.Lookup(22014), ntsc);
				writer.WriteEndElement();
				// Only WriteTimecode uses the returned display format. Other callers discard it.
				return displayFormat;
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(22034), true);
				Fire_WriteLog(this, ex.Message, true);
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Writes a timecode element: rate, then the start string and frame number, then two fixed
		/// elements and the display format. A positive SessionStart is converted to a timecode
		/// string and a frame count. Otherwise, fixed looked-up strings represent zero.
		/// </summary>
		private void WriteTimecode(XmlWriter writer)
		{
			string timecode = string.Empty;
			string displayFormat = string.Empty;
			int separatorIndex = -1;
			try
			{
				writer.WriteStartElement(Strings.Lookup(22102));
				displayFormat = WriteRate(writer);
				// SessionStart is in milliseconds, the same unit ReadTimecode stores.
				if (this.SessionStart > 0) {
					timecode = AudioCalculations.GetTimeInFramesFromMillis(this.SessionStart, this.FrameRateId);
					// For one display format, the last ':' is replaced by a looked-up separator.
					// For example, "01:00:00:00" becomes "01:00:00", then the separator, then
					// "00".
					if (displayFormat == Strings.Lookup(22122)) {
						separatorIndex = timecode.LastIndexOf(':');
						if (separatorIndex > -1) {
							timecode = timecode.Remove(separatorIndex, 1);
							timecode = timecode.Insert(separatorIndex, Strings.Lookup(22130));
						}
					}
					writer.WriteElementString(Strings.Lookup(22136), timecode);
					long frames = AudioCalculations.GetFramesFromMillis((double)this.SessionStart, this.FrameRateId);
					writer.WriteElementString(Strings.Lookup(22152), frames.ToString());
				} else {
					// With no session start, one of two fixed zero timecodes is chosen according
					// to the display format.
					if (displayFormat == Strings.Lookup(22166)) {
						timecode = Strings.Lookup(22174);
					} else {
						timecode = Strings.Lookup(22200);
					}
					writer.WriteElementString(Strings.Lookup(22226), timecode);
					writer.WriteElementString(Strings.Lookup(22242), Strings.Lookup(22256));
				}
				writer.WriteElementString(Strings.Lookup(22262), Strings.Lookup(22278));
				writer.WriteElementString(Strings.Lookup(22294), displayFormat);
				writer.WriteEndElement();
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(22324), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Writes the video element: the format, then the real video tracks, or a single
		/// placeholder track with two fixed children when there are none.
		/// </summary>
		private void WriteVideo(XmlWriter writer)
		{
			try
			{
				writer.WriteStartElement(Strings.Lookup(22400));
				WriteVideoFormat(writer);
				// VideoTrackCount is presumably the size of VideoTrackList. ReadVideoTrack adds
				// only tracks that have clips.
				if (this.VideoTrackCount > 0) {
					WriteVideoTracks(writer);
				} else {
					writer.WriteStartElement(Strings.Lookup(22414));
					writer.WriteElementString(Strings.Lookup(22428), Strings.Lookup(22446));
					writer.WriteElementString(Strings.Lookup(22458), Strings.Lookup(22474));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(22488), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Writes a fixed format description made entirely of looked-up strings, apart from the
		/// rate element written by WriteRate. Nothing here depends on the project's video files.
		/// </summary>
		private void WriteVideoFormat(XmlWriter writer)
		{
			try
			{
				writer.WriteStartElement(Strings.Lookup(22558));
				writer.WriteStartElement(Strings.Lookup(22574));
				writer.WriteElementString(Strings.Lookup(22620), Strings.Lookup(22634));
				writer.WriteElementString(Strings.Lookup(22644), Strings.Lookup(22660));
				writer.WriteElementString(Strings.Lookup(22670), Strings.Lookup(22694));
				writer.WriteElementString(Strings.Lookup(22708), Strings.Lookup(22744));
				writer.WriteElementString(Strings.Lookup(22772), Strings.Lookup(22804));
				WriteRate(writer);
				writer.WriteElementString(Strings.Lookup(22818), Strings.Lookup(22842));
				writer.WriteEndElement();
				writer.WriteStartElement(Strings.Lookup(22850));
				writer.WriteElementString(Strings.Lookup(22884), Strings.Lookup(22902));
				writer.WriteElementString(Strings.Lookup(22932), Strings.Lookup(22966));
				writer.WriteElementString(Strings.Lookup(23010), Strings.Lookup(23034));
				writer.WriteStartElement(Strings.Lookup(23044));
				writer.WriteStartElement(Strings.Lookup(23056));
				writer.WriteElementString(Strings.Lookup(23096), Strings.Lookup(23112));
				writer.WriteElementString(Strings.Lookup(23124), Strings.Lookup(23154));
				writer.WriteElementString(Strings.Lookup(23168), Strings.Lookup(23192));
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(23210), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// For each video track and clip, writes a clip element: id and name, duration in frames,
		/// rate, source in and out frames, edit in and out, fixed elements, extras, and a file
		/// element when the clip's file is a VideoFile. Fixed trailing elements and the track's
		/// closing children follow.
		/// </summary>
		private void WriteVideoTracks(XmlWriter writer)
		{
			try
			{
				for (int trackIndex = 0; trackIndex < this.VideoTrackCount; trackIndex++) {
					Track track = this.VideoTrackList[trackIndex];
					writer.WriteStartElement(Strings.Lookup(23294));
					for (int clipIndex = 0; clipIndex < track.ClipCount; clipIndex++) {
						Clip clip = track.ClipList[clipIndex];
						writer.WriteStartElement(Strings.Lookup(23308));
						writer.WriteAttributeString(Strings.Lookup(23328), clip.Name);
						writer.WriteElementString(Strings.Lookup(23336), clip.Name);
						writer.WriteElementString(Strings.Lookup(23348), clip.DurationFrames);
						WriteRate(writer);
						long sourceIn = AudioCalculations.GetFramesFromMillis(clip.SourceInMillis, this.FrameRateId);
						writer.WriteElementString(Strings.Lookup(23368), sourceIn.ToString());
						long sourceOut = AudioCalculations.GetFramesFromMillis(clip.SourceOutMillis, this.FrameRateId);
						writer.WriteElementString(Strings.Lookup(23376), sourceOut.ToString());
						long editIn = -1;
						// An edge that has a fade is written as -1, which is the same marker
						// ReadVideoClip treats as an edge defined by a transition.
						if (clip.FadeIn.FrameCount > 0) {
							writer.WriteElementString(Strings.Lookup(23386), editIn.ToString());
						} else {
							editIn = AudioCalculations.GetFramesFromMillis(clip.EditInMillis, this.FrameRateId);
							writer.WriteElementString(Strings.Lookup(23400), editIn.ToString());
						}
						long editOut = -1;
						if (clip.FadeOut.FrameCount > 0) {
							writer.WriteElementString(Strings.Lookup(23414), editOut.ToString());
						} else {
							editOut = AudioCalculations.GetFramesFromMillis(clip.EditOutMillis, this.FrameRateId);
							writer.WriteElementString(Strings.Lookup(23424), editOut.ToString());
						}
						writer.WriteElementString(Strings.Lookup(23434), Strings.Lookup(23470));
						writer.WriteElementString(Strings.Lookup(23486), Strings.Lookup(23504));
						writer.WriteElementString(Strings.Lookup(23516), Strings.Lookup(23540));
						writer.WriteElementString(Strings.Lookup(23554), Strings.Lookup(23576));
						writer.WriteElementString(Strings.Lookup(23588), clip.Name + Strings.Lookup(23616));
						WriteClipExtras(writer);
						// A clip whose file is not a VideoFile, including one with no file, is
						// written without a file element.
						if (clip.File is VideoFile) {
							VideoFile videoFile = (VideoFile)clip.File;
							writer.WriteStartElement(Strings.Lookup(23622));
							writer.WriteAttributeString(Strings.Lookup(23634), videoFile.FileBaseName);
							writer.WriteElementString(Strings.Lookup(23642), videoFile.FileBaseName);
							writer.WriteElementString(Strings.Lookup(23654), ToFileUrl(videoFile.FilePath));
							writer.WriteStartElement(Strings.Lookup(23672));
							writer.WriteElementString(Strings.Lookup(23684), videoFile.FrameRate.ToString());
							writer.WriteEndElement();
							writer.WriteElementString(Strings.Lookup(23704), videoFile.FrameCount.ToString());
							writer.WriteStartElement(Strings.Lookup(23724));
							writer.WriteStartElement(Strings.Lookup(23738));
							writer.WriteElementString(Strings.Lookup(23752), videoFile.FrameCount.ToString());
							writer.WriteStartElement(Strings.Lookup(23772));
							writer.WriteElementString(Strings.Lookup(23818), videoFile.Width.ToString());
							writer.WriteElementString(Strings.Lookup(23832), videoFile.Height.ToString());
							writer.WriteEndElement();
							writer.WriteEndElement();
							// The audio part of the file description is written only when the file
							// reports two streams. Missing rate, depth or channel values are
							// written as empty elements.
							if (videoFile.Streams == 2) {
								writer.WriteStartElement(Strings.Lookup(23848));
								writer.WriteStartElement(Strings.Lookup(23862));
								if (videoFile.SampleRate > 0) writer.WriteElementString(Strings.Lookup(23908), videoFile.SampleRate.ToString()); else writer.WriteElementString(Strings.Lookup(23932), "");
								if (videoFile.BitRate > 0) writer.WriteElementString(Strings.Lookup(23956), videoFile.BitRate.ToString()); else writer.WriteElementString(Strings.Lookup(23970), "");
								writer.WriteEndElement();
								if (videoFile.Channels > 0) writer.WriteElementString(Strings.Lookup(23984), videoFile.Channels.ToString()); else writer.WriteElementString(Strings.Lookup(24012), "");
								writer.WriteEndElement();
							}
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
						writer.WriteStartElement(Strings.Lookup(24040));
						writer.WriteStartElement(Strings.Lookup(24056));
						writer.WriteElementString(Strings.Lookup(24072), Strings.Lookup(24084));
						writer.WriteElementString(Strings.Lookup(24102), Strings.Lookup(24122));
						writer.WriteElementString(Strings.Lookup(24148), Strings.Lookup(24180));
						writer.WriteElementString(Strings.Lookup(24196), Strings.Lookup(24220));
						writer.WriteElementString(Strings.Lookup(24236), Strings.Lookup(24258));
						writer.WriteStartElement(Strings.Lookup(24272));
						writer.WriteElementString(Strings.Lookup(24294), Strings.Lookup(24320));
						writer.WriteElementString(Strings.Lookup(24336), Strings.Lookup(24348));
						writer.WriteElementString(Strings.Lookup(24364), Strings.Lookup(24384));
						writer.WriteElementString(Strings.Lookup(24400), Strings.Lookup(24420));
						writer.WriteElementString(Strings.Lookup(24434), Strings.Lookup(24448));
						writer.WriteEndElement();
						writer.WriteEndElement();
						writer.WriteEndElement();
						writer.WriteStartElement(Strings.Lookup(24466));
						writer.WriteElementString(Strings.Lookup(24492), Strings.Lookup(24514));
						writer.WriteEndElement();
						writer.WriteElementString(Strings.Lookup(24528), Strings.Lookup(24560));
						writer.WriteEndElement();
					}
					writer.WriteElementString(Strings.Lookup(24572), Strings.Lookup(24590));
					writer.WriteElementString(Strings.Lookup(24602), Strings.Lookup(24618));
					writer.WriteEndElement();
				}
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(24632), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Writes the audio element: format, two fixed elements, then all audio tracks.
		/// </summary>
		private void WriteAudio(XmlWriter writer)
		{
			try
			{
				writer.WriteStartElement(Strings.Lookup(24700));
				WriteAudioFormat(writer);
				writer.WriteElementString(Strings.Lookup(24714), Strings.Lookup(24722));
				writer.WriteElementString(Strings.Lookup(24730), Strings.Lookup(24740));
				WriteAudioTracks(writer);
				writer.WriteEndElement();
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(24748), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Writes fixed and empty elements that go into every video and audio clip element. None of
		/// them depend on the clip.
		/// </summary>
		private void WriteClipExtras(XmlWriter writer)
		{
			try
			{
				writer.WriteStartElement(Strings.Lookup(24818));
				writer.WriteElementString(Strings.Lookup(24844), "");
				writer.WriteElementString(Strings.Lookup(24858), "");
				writer.WriteElementString(Strings.Lookup(24878), "");
				writer.WriteElementString(Strings.Lookup(24896), Strings.Lookup(24908));
				writer.WriteEndElement();
				writer.WriteStartElement(Strings.Lookup(24922));
				writer.WriteElementString(Strings.Lookup(24938), "");
				writer.WriteEndElement();
				writer.WriteStartElement(Strings.Lookup(24954));
				writer.WriteElementString(Strings.Lookup(24974), "");
				writer.WriteElementString(Strings.Lookup(25006), "");
				writer.WriteElementString(Strings.Lookup(25038), "");
				writer.WriteElementString(Strings.Lookup(25070), "");
				writer.WriteEndElement();
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(25102), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Writes the project BitRate and SampleRate, followed by a fixed output description made
		/// of looked-up strings.
		/// </summary>
		private void WriteAudioFormat(XmlWriter writer)
		{
			try
			{
				writer.WriteStartElement(Strings.Lookup(25158));
				writer.WriteStartElement(Strings.Lookup(25174));
				writer.WriteElementString(Strings.Lookup(25220), this.BitRate.ToString());
				writer.WriteElementString(Strings.Lookup(25234), this.SampleRate.ToString());
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteStartElement(Strings.Lookup(25258));
				writer.WriteStartElement(Strings.Lookup(25276));
				writer.WriteElementString(Strings.Lookup(25290), Strings.Lookup(25304));
				writer.WriteElementString(Strings.Lookup(25310), Strings.Lookup(25336));
				writer.WriteElementString(Strings.Lookup(25342), Strings.Lookup(25360));
				writer.WriteStartElement(Strings.Lookup(25366));
				writer.WriteElementString(Strings.Lookup(25384), Strings.Lookup(25398));
				writer.WriteEndElement();
				writer.WriteStartElement(Strings.Lookup(25404));
				writer.WriteElementString(Strings.Lookup(25422), Strings.Lookup(25436));
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(25442), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// For each audio track, writes its clips in list order. Before a clip comes a standalone
		/// fade-in transition, when the clip has a fade-in and no incoming overlap. The clip
		/// element follows. After it comes either a crossfade shared with the next clip, or a
		/// standalone fade-out. Exceptions are caught per track and logged with ex.ToString, and
		/// writing goes on with the next track.
		/// </summary>
		private void WriteAudioTracks(XmlWriter writer)
		{
			for (int trackIndex = 0; trackIndex < this.TrackList.Count; trackIndex++) {
				try
				{
					Track track = this.TrackList[trackIndex];
					// Tracks with a non-zero TrackType are left out of the audio output.
					if (track.TrackType != 0) continue;
					writer.WriteStartElement(Strings.Lookup(25526));
					for (int clipIndex = 0; clipIndex < track.ClipCount; clipIndex++) {
						Clip clip = track.ClipList[clipIndex];
						// A fade-in on a clip that overlaps the previous one is covered by the
						// crossfade that the previous clip writes.
						if (clip.OverlapInMillis == 0 && clip.FadeIn.FrameCount > 0) {
							WriteFadeInTransition(writer, clip);
						}
						writer.WriteStartElement(Strings.Lookup(25540));
						// On the clip's own track, a clip spanning two tracks gets its name plus a
						// looked-up suffix as its id, so its two halves have distinct ids.
						if (clip.TrackLeft != clip.TrackRight && clip.TrackNr == track.Nr) {
							writer.WriteAttributeString(Strings.Lookup(25560), clip.Name + Strings.Lookup(25568));
						} else {
							writer.WriteAttributeString(Strings.Lookup(25574), clip.Name);
						}
						writer.WriteElementString(Strings.Lookup(25582), clip.Name);
						double remainder = 0;
						// Any positive remainder adds one frame, so the source in point rounds up.
						// If the conversion returns 50 with a remainder, 51 is written. The source
						// out point is used as returned.
						long sourceIn = AudioCalculations.GetFramesFromMillis(clip.SourceInMillis, this.FrameRateId, out remainder);
						if (remainder > 0) sourceIn++;
						long sourceOut = AudioCalculations.GetFramesFromMillis(clip.SourceOutMillis, this.FrameRateId);
						// Duration is the difference of the written frame values. For example,
						// source in 51 and source out 300 give 249.
						double durationFrames = sourceOut - sourceIn;
						long duration = (long)durationFrames;
						writer.WriteElementString(Strings.Lookup(25594), duration.ToString());
						WriteRate(writer);
						writer.WriteElementString(Strings.Lookup(25614), sourceIn.ToString());
						writer.WriteElementString(Strings.Lookup(25622), sourceOut.ToString());
						// An edge with a fade is written as a fixed looked-up value rather than a
						// frame. Otherwise the edit-in rounds up on any remainder, like source in.
						if (clip.FadeIn.FrameCount > 0) {
							writer.WriteElementString(Strings.Lookup(25632), Strings.Lookup(25646));
						} else {
							long editIn = AudioCalculations.GetFramesFromMillis(clip.EditInMillis, this.FrameRateId, out remainder);
							if (remainder > 0) editIn++;
							writer.WriteElementString(Strings.Lookup(25654), editIn.ToString());
						}
						// The edit-out is written as returned, without remainder rounding.
						if (clip.FadeOut.FrameCount > 0) {
							writer.WriteElementString(Strings.Lookup(25668), Strings.Lookup(25678));
						} else {
							long editOut = AudioCalculations.GetFramesFromMillis(clip.EditOutMillis, this.FrameRateId);
							writer.WriteElementString(Strings.Lookup(25686), editOut.ToString());
						}
						if (clip.Mute) writer.WriteElementString(Strings.Lookup(25696), Strings.Lookup(25714)); else writer.WriteElementString(Strings.Lookup(25728), Strings.Lookup(25746));
						// A clip spanning two tracks refers to its partner through a looked-up
						// suffix. Otherwise a fixed value is written.
						if (clip.TrackLeft != clip.TrackRight) writer.WriteElementString(Strings.Lookup(25758), clip.Name + Strings.Lookup(25786)); else writer.WriteElementString(Strings.Lookup(25792), Strings.Lookup(25820));
						WriteClipExtras(writer);
						// WriteAudioFile writes the full description only the first time a base
						// name appears in this save.
						WriteAudioFile(writer, (AudioFile)clip.File);
						WriteFilters(writer, clip);
						writer.WriteStartElement(Strings.Lookup(25828));
						writer.WriteElementString(Strings.Lookup(25854), Strings.Lookup(25876));
						writer.WriteElementString(Strings.Lookup(25890), Strings.Lookup(25914));
						writer.WriteEndElement();
						// A two-track clip gets two link elements. One names the clip on TrackLeft
						// and the other names the clip plus a suffix on TrackRight.
						if (clip.TrackLeft != clip.TrackRight) {
							writer.WriteStartElement(Strings.Lookup(25920));
							writer.WriteElementString(Strings.Lookup(25932), clip.Name);
							writer.WriteElementString(Strings.Lookup(25958), Strings.Lookup(25980));
							writer.WriteElementString(Strings.Lookup(25994), clip.TrackLeft.ToString());
							writer.WriteElementString(Strings.Lookup(26018), Strings.Lookup(26042));
							writer.WriteEndElement();
							writer.WriteStartElement(Strings.Lookup(26048));
							writer.WriteElementString(Strings.Lookup(26060), clip.Name + Strings.Lookup(26086));
							writer.WriteElementString(Strings.Lookup(26092), Strings.Lookup(26114));
							writer.WriteElementString(Strings.Lookup(26128), clip.TrackRight.ToString());
							writer.WriteElementString(Strings.Lookup(26152), Strings.Lookup(26176));
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
						// The crossfade pairs this clip with the next one in the same track's
						// list, so it relies on clips being kept in timeline order.
						if (clip.OverlapOutMillis > 0 && clip.FadeOut.FrameCount > 0) {
							WriteCrossFade(writer, clip, track.ClipList[clipIndex + 1]);
						} else if (clip.OverlapOutMillis == 0 && clip.FadeOut.FrameCount > 0) {
							WriteFadeOutTransition(writer, clip);
						}
					}
					if (track.Mute) writer.WriteElementString(Strings.Lookup(26182), Strings.Lookup(26200)); else writer.WriteElementString(Strings.Lookup(26214), Strings.Lookup(26232));
					writer.WriteElementString(Strings.Lookup(26244), Strings.Lookup(26260));
					writer.WriteElementString(Strings.Lookup(26274), Strings.Lookup(26314));
					writer.WriteEndElement();
				}
				catch(Exception ex)
				{
					// The full exception text, including the stack trace, is logged here, unlike
					// the other writers, which log only the message.
					Fire_WriteLog(this, Strings.Lookup(26320), true);
					Fire_WriteLog(this, ex.ToString(), true);
				}
			}
		}
		
		/// <summary>
		/// Writes a transition covering the last FadeOut.Millis of the clip, ending at its
		/// edit-out. Both ends are rounded to the nearest frame, with a remainder above 0.5 adding
		/// one. The curve value is chosen by fade id 14.
		/// </summary>
		private void WriteFadeOutTransition(XmlWriter writer, Clip aClip)
		{
			try
			{
				writer.WriteStartElement(Strings.Lookup(26388));
				WriteRate(writer);
				double remainder = 0;
				// The start is the edit-out minus the fade length. For example, 17000 ms minus
				// 1000 ms is 16000 ms, which is converted to frames.
				long start = AudioCalculations.GetFramesFromMillis(aClip.EditOutMillis - aClip.FadeOut.Millis, this.FrameRateId, out remainder);
				if (remainder > 0.5) start++;
				writer.WriteElementString(Strings.Lookup(26420), start.ToString());
				remainder = 0;
				long end = AudioCalculations.GetFramesFromMillis(aClip.EditOutMillis, this.FrameRateId, out remainder);
				if (remainder > 0.5) end++;
				writer.WriteElementString(Strings.Lookup(26434), end.ToString());
				writer.WriteElementString(Strings.Lookup(26444), Strings.Lookup(26466));
				writer.WriteStartElement(Strings.Lookup(26488));
				if (aClip.FadeOut.Id == 14) {
					writer.WriteElementString(Strings.Lookup(26504), Strings.Lookup(26516));
				} else {
					writer.WriteElementString(Strings.Lookup(26542), Strings.Lookup(26554));
				}
				writer.WriteElementString(Strings.Lookup(26578), Strings.Lookup(26602));
				writer.WriteElementString(Strings.Lookup(26626), Strings.Lookup(26648));
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(26662), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Writes one transition shared by two neighbouring clips. It starts FadeOut.Millis before
		/// this clip's edit-out and ends FadeIn.Millis after the next clip's edit-in. Both ends are
		/// rounded to the nearest frame.
		/// </summary>
		private void WriteCrossFade(XmlWriter writer, Clip aClip, Clip aNextClip)
		{
			try
			{
				writer.WriteStartElement(Strings.Lookup(26738));
				WriteRate(writer);
				double remainder = 0;
				long start = AudioCalculations.GetFramesFromMillis(aClip.EditOutMillis - aClip.FadeOut.Millis, this.FrameRateId, out remainder);
				if (remainder > 0.5) start++;
				writer.WriteElementString(Strings.Lookup(26770), start.ToString());
				remainder = 0;
				// The end point comes from the next clip, so the range spans the overlap of the
				// two clips.
				long end = AudioCalculations.GetFramesFromMillis(aNextClip.EditInMillis + aNextClip.FadeIn.Millis, this.FrameRateId, out remainder);
				if (remainder > 0.5) end++;
				writer.WriteElementString(Strings.Lookup(26784), end.ToString());
				writer.WriteElementString(Strings.Lookup(26794), Strings.Lookup(26816));
				writer.WriteStartElement(Strings.Lookup(26832));
				// The curve value uses id 14 if either side's fade uses it.
				if (aClip.FadeOut.Id == 14 || aNextClip.FadeIn.Id == 14) {
					writer.WriteElementString(Strings.Lookup(26848), Strings.Lookup(26860));
				} else {
					writer.WriteElementString(Strings.Lookup(26886), Strings.Lookup(26898));
				}
				writer.WriteElementString(Strings.Lookup(26922), Strings.Lookup(26946));
				writer.WriteElementString(Strings.Lookup(26970), Strings.Lookup(26992));
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(27006), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Writes a file element for an audio file: name, URL, timebase, duration in frames, and
		/// sample rate, bit depth and channels. A base name already written during this save gets
		/// only the id attribute.
		/// </summary>
		private void WriteAudioFile(XmlWriter writer, AudioFile aFile)
		{
			try
			{
				if (writtenFiles == null) writtenFiles = new List<string>();
				writer.WriteStartElement(Strings.Lookup(27074));
				writer.WriteAttributeString(Strings.Lookup(27086), aFile.FileBaseName);
				// A file already written in full is written again only as a reference: an element
				// with its id and nothing else. The list is reset at the start of each Save, so it
				// spans one output only.
				if (writtenFiles.Contains(aFile.FileBaseName)) {
					writer.WriteEndElement();
					return;
				}
				writer.WriteElementString(Strings.Lookup(27094), aFile.FileBaseName);
				writer.WriteElementString(Strings.Lookup(27106), ToFileUrl(aFile.FilePath));
				writer.WriteStartElement(Strings.Lookup(27124));
				// The rate here holds only the timebase text from GetTimeBaseString, not a full
				// rate element.
				writer.WriteElementString(Strings.Lookup(27136), GetTimeBaseString());
				writer.WriteEndElement();
				// Milliseconds = samples / rate * 1000 / channels. For example, 960000 samples at
				// 48000 Hz with 2 channels give 20000 / 2 = 10000 ms. The result is then rounded
				// to the nearest frame.
				double durationMillis = aFile.SampleCount / aFile.SampleRate * 1000 / aFile.Channels;
				double remainder = 0;
				long duration = AudioCalculations.GetFramesFromMillis(durationMillis, this.FrameRateId, out remainder);
				if (remainder > 0.5) duration++;
				writer.WriteElementString(Strings.Lookup(27156), duration.ToString());
				writer.WriteStartElement(Strings.Lookup(27176));
				writer.WriteStartElement(Strings.Lookup(27190));
				writer.WriteStartElement(Strings.Lookup(27204));
				writer.WriteElementString(Strings.Lookup(27250), aFile.SampleRate.ToString());
				writer.WriteElementString(Strings.Lookup(27274), aFile.BitRate.ToString());
				writer.WriteEndElement();
				writer.WriteElementString(Strings.Lookup(27288), aFile.Channels.ToString());
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
				writtenFiles.Add(aFile.FileBaseName);
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(27316), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Returns the timebase text for FrameRateId, using the same ids 0 to 9 and default as
		/// WriteRate.
		/// </summary>
		private string GetTimeBaseString()
		{
			string timeBase = string.Empty;
			switch (this.FrameRateId) {
				case 0:
					timeBase = Strings.Lookup(27396);
					break;
				case 1:
					timeBase = Strings.Lookup(27404);
					break;
				case 2:
					timeBase = Strings.Lookup(27412);
					break;
				case 3:
					timeBase = Strings.Lookup(27420);
					break;
				case 4:
					timeBase = Strings.Lookup(27428);
					break;
				case 5:
					timeBase = Strings.Lookup(27436);
					break;
				case 6:
					timeBase = Strings.Lookup(27444);
					break;
				case 7:
					timeBase = Strings.Lookup(27452);
					break;
				case 8:
					timeBase = Strings.Lookup(27460);
					break;
				case 9:
					timeBase = Strings.Lookup(27468);
					break;
				default:
					timeBase = Strings.Lookup(27476);
					break;
			}
			return timeBase;
		}
		
		/// <summary>
		/// Writes a transition starting at the clip's edit-in and lasting FadeIn.Millis. Both ends
		/// are rounded to the nearest frame, and the curve value is chosen by fade id 14.
		/// </summary>
		private void WriteFadeInTransition(XmlWriter writer, Clip aClip)
		{
			try
			{
				writer.WriteStartElement(Strings.Lookup(27484));
				WriteRate(writer);
				double remainder = 0;
				long start = AudioCalculations.GetFramesFromMillis(aClip.EditInMillis, this.FrameRateId, out remainder);
				if (remainder > 0.5) start++;
				writer.WriteElementString(Strings.Lookup(27516), start.ToString());
				remainder = 0;
				long end = AudioCalculations.GetFramesFromMillis(aClip.EditInMillis + aClip.FadeIn.Millis, this.FrameRateId, out remainder);
				if (remainder > 0.5) end++;
				writer.WriteElementString(Strings.Lookup(27530), end.ToString());
				writer.WriteElementString(Strings.Lookup(27540), Strings.Lookup(27562));
				writer.WriteStartElement(Strings.Lookup(27576));
				if (aClip.FadeIn.Id == 14) {
					writer.WriteElementString(Strings.Lookup(27592), Strings.Lookup(27604));
				} else {
					writer.WriteElementString(Strings.Lookup(27630), Strings.Lookup(27642));
				}
				writer.WriteElementString(Strings.Lookup(27666), Strings.Lookup(27690));
				writer.WriteElementString(Strings.Lookup(27714), Strings.Lookup(27736));
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(27750), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Every audio clip gets a level filter and then a pan filter, each written even when the
		/// clip has no keyframes.
		/// </summary>
		private void WriteFilters(XmlWriter writer, Clip aClip)
		{
			try
			{
				WriteLevelFilter(writer, aClip);
				WritePanFilter(writer, aClip);
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(27824), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Writes the level filter. When the clip has volume keyframes, each one is written as a
		/// frame position plus its value rounded to 12 decimals. Otherwise a single fixed level
		/// from LevelFcL is written.
		/// </summary>
		private void WriteLevelFilter(XmlWriter writer, Clip aClip)
		{
			try
			{
				writer.WriteStartElement(Strings.Lookup(27902));
				writer.WriteStartElement(Strings.Lookup(27918));
				writer.WriteElementString(Strings.Lookup(27934), Strings.Lookup(27946));
				writer.WriteElementString(Strings.Lookup(27974), Strings.Lookup(27994));
				writer.WriteElementString(Strings.Lookup(28020), Strings.Lookup(28052));
				writer.WriteElementString(Strings.Lookup(28078), Strings.Lookup(28102));
				writer.WriteElementString(Strings.Lookup(28128), Strings.Lookup(28150));
				// VolumePointList is used directly, so it must exist on every written clip.
				if (aClip.VolumePointList.Count > 0) {
					writer.WriteStartElement(Strings.Lookup(28164));
					writer.WriteElementString(Strings.Lookup(28186), Strings.Lookup(28198));
					writer.WriteElementString(Strings.Lookup(28212), Strings.Lookup(28238));
					writer.WriteElementString(Strings.Lookup(28252), Strings.Lookup(28272));
					writer.WriteElementString(Strings.Lookup(28278), Strings.Lookup(28298));
					for (int i = 0; i < aClip.VolumePointList.Count; i++) {
						VolumePoint point = aClip.VolumePointList[i];
						writer.WriteStartElement(Strings.Lookup(28316));
						// Positions come from MixPositionInFrames, not from the millisecond value
						// the reader stores.
						writer.WriteElementString(Strings.Lookup(28336), HelperMethods.ConvertDoubleToString(point.MixPositionInFrames));
						writer.WriteElementString(Strings.Lookup(28348), HelperMethods.ConvertDoubleToString(Math.Round(point.Value, 12)));
						writer.WriteEndElement();
					}
					// The extra element is added only when there are at least two keyframes.
					if (aClip.VolumePointList.Count > 1) {
						writer.WriteStartElement(Strings.Lookup(28362));
						writer.WriteElementString(Strings.Lookup(28392), Strings.Lookup(28404));
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				} else {
					// Without keyframes, only the left level is written, as the value for both
					// sides.
					writer.WriteStartElement(Strings.Lookup(28424));
					writer.WriteElementString(Strings.Lookup(28446), Strings.Lookup(28458));
					writer.WriteElementString(Strings.Lookup(28472), Strings.Lookup(28498));
					writer.WriteElementString(Strings.Lookup(28512), Strings.Lookup(28532));
					writer.WriteElementString(Strings.Lookup(28538), Strings.Lookup(28558));
					double level = Math.Round(aClip.LevelFcL, 12);
					writer.WriteElementString(Strings.Lookup(28576), HelperMethods.ConvertDoubleToString(level));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(28590), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Writes the pan filter with keyframes when there are any, otherwise a fixed default made
		/// of looked-up strings.
		/// </summary>
		private void WritePanFilter(XmlWriter writer, Clip aClip)
		{
			try
			{
				if (aClip.PanPointList.Count > 0) {
					writer.WriteStartElement(Strings.Lookup(28660));
					writer.WriteStartElement(Strings.Lookup(28676));
					writer.WriteElementString(Strings.Lookup(28692), Strings.Lookup(28704));
					writer.WriteElementString(Strings.Lookup(28726), Strings.Lookup(28746));
					writer.WriteElementString(Strings.Lookup(28766), Strings.Lookup(28798));
					writer.WriteElementString(Strings.Lookup(28818), Strings.Lookup(28842));
					writer.WriteElementString(Strings.Lookup(28862), Strings.Lookup(28884));
					writer.WriteStartElement(Strings.Lookup(28898));
					writer.WriteElementString(Strings.Lookup(28920), Strings.Lookup(28932));
					writer.WriteElementString(Strings.Lookup(28942), Strings.Lookup(28968));
					writer.WriteElementString(Strings.Lookup(28978), Strings.Lookup(28998));
					writer.WriteElementString(Strings.Lookup(29006), Strings.Lookup(29026));
					for (int i = 0; i < aClip.PanPointList.Count; i++) {
						PanPoint point = aClip.PanPointList[i];
						writer.WriteStartElement(Strings.Lookup(29032));
						writer.WriteElementString(Strings.Lookup(29052), HelperMethods.ConvertDoubleToString(point.MixPositionInFrames));
						// Applies the 1 - v mapping in reverse of ReadPanKeyframes, rounded to 12
						// decimals.
						double value = Math.Round(point.Value * -1 + 1, 12);
						writer.WriteElementString(Strings.Lookup(29064), HelperMethods.ConvertDoubleToString(value));
						writer.WriteEndElement();
					}
					if (aClip.PanPointList.Count > 1) {
						writer.WriteStartElement(Strings.Lookup(29078));
						writer.WriteElementString(Strings.Lookup(29108), Strings.Lookup(29120));
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndElement();
				} else {
					writer.WriteStartElement(Strings.Lookup(29140));
					writer.WriteStartElement(Strings.Lookup(29156));
					writer.WriteElementString(Strings.Lookup(29172), Strings.Lookup(29184));
					writer.WriteElementString(Strings.Lookup(29206), Strings.Lookup(29226));
					writer.WriteElementString(Strings.Lookup(29246), Strings.Lookup(29278));
					writer.WriteElementString(Strings.Lookup(29298), Strings.Lookup(29322));
					writer.WriteElementString(Strings.Lookup(29342), Strings.Lookup(29364));
					writer.WriteStartElement(Strings.Lookup(29378));
					writer.WriteElementString(Strings.Lookup(29400), Strings.Lookup(29412));
					writer.WriteElementString(Strings.Lookup(29422), Strings.Lookup(29448));
					writer.WriteElementString(Strings.Lookup(29458), Strings.Lookup(29478));
					writer.WriteElementString(Strings.Lookup(29486), Strings.Lookup(29506));
					writer.WriteElementString(Strings.Lookup(29512), Strings.Lookup(29526));
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(29532), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Writes markers in MarkerList order. TimeWrite is divided by SampleRate, so 96000 at
		/// 48000 Hz gives 2000 ms. Point types are written with a start frame and a fixed end. Each
		/// start type is paired with the first following end of the matching kind. Types not listed
		/// are not written.
		/// </summary>
		private void WriteMarkers(XmlWriter writer)
		{
			double startMillis = 0;
			double endMillis = 0;
			long startFrames = 0;
			long endFrames = 0;
			// lastEndMillis holds the end of the last range written, and is used to skip ranges
			// that start before it.
			double lastEndMillis = 0;
			try
			{
				for (int i = 0; i < this.MarkerCount; i++) {
					startMillis = 0;
					endMillis = 0;
					startFrames = 0;
					endFrames = 0;
					Marker marker = this.MarkerList[i];
					// MARKER and SYNC_MARK share one element kind. CUE, SCENE, CHAPTER and COMMENT
					// marks share another.
					if (marker.TypeWrite == Marker.EnumMarkerWrite.MARKER || marker.TypeWrite == Marker.EnumMarkerWrite.SYNC_MARK) {
						writer.WriteStartElement(Strings.Lookup(29596));
						writer.WriteElementString(Strings.Lookup(29612), marker.Name);
						writer.WriteElementString(Strings.Lookup(29624), marker.Description);
						startMillis = marker.TimeWrite / this.SampleRate * 1000;
						startFrames = AudioCalculations.GetFramesFromMillis(startMillis, this.FrameRateId);
						writer.WriteElementString(Strings.Lookup(29642), startFrames.ToString());
						writer.WriteElementString(Strings.Lookup(29650), Strings.Lookup(29660));
						writer.WriteEndElement();
					} else if (marker.TypeWrite == Marker.EnumMarkerWrite.CUE_MARK || marker.TypeWrite == Marker.EnumMarkerWrite.SCENE_MARK || marker.TypeWrite == Marker.EnumMarkerWrite.CHAPTER_MARK || marker.TypeWrite == Marker.EnumMarkerWrite.COMMENT_MARK) {
						writer.WriteStartElement(Strings.Lookup(29668));
						writer.WriteElementString(Strings.Lookup(29684), marker.Name);
						writer.WriteElementString(Strings.Lookup(29696), marker.Description);
						startMillis = marker.TimeWrite / this.SampleRate * 1000;
						startFrames = AudioCalculations.GetFramesFromMillis(startMillis, this.FrameRateId);
						writer.WriteElementString(Strings.Lookup(29714), startFrames.ToString());
						writer.WriteElementString(Strings.Lookup(29722), Strings.Lookup(29732));
						writer.WriteEndElement();
					} else if (marker.TypeWrite == Marker.EnumMarkerWrite.START_MARK) {
						// A range starting before the previous range's end is skipped entirely, so
						// overlapping ranges are dropped.
						startMillis = marker.TimeWrite / this.SampleRate * 1000;
						if (startMillis < lastEndMillis) continue;
						writer.WriteStartElement(Strings.Lookup(29740));
						writer.WriteElementString(Strings.Lookup(29756), marker.Name);
						writer.WriteElementString(Strings.Lookup(29768), marker.Description);
						startMillis = marker.TimeWrite / this.SampleRate * 1000;
						startFrames = AudioCalculations.GetFramesFromMillis(startMillis, this.FrameRateId);
						writer.WriteElementString(Strings.Lookup(29786), startFrames.ToString());
						// The end is the first END_MARK after this start, even if it belongs to a
						// later start.
						for (int j = i + 1; j < this.MarkerCount; j++) {
							Marker endMarker = this.MarkerList[j];
							if (endMarker.TypeWrite == Marker.EnumMarkerWrite.END_MARK) {
								endMillis = endMarker.TimeWrite / this.SampleRate * 1000;
								break;
							}
						}
						// An end at 0 ms, or no end found at all, is written as -1, and
						// lastEndMillis then keeps its previous value.
						if (endMillis > 0) {
							lastEndMillis = endMillis;
							endFrames = AudioCalculations.GetFramesFromMillis(endMillis, this.FrameRateId);
						} else {
							endFrames = -1;
						}
						writer.WriteElementString(Strings.Lookup(29794), endFrames.ToString());
						writer.WriteEndElement();
					} else if (marker.TypeWrite == Marker.EnumMarkerWrite.LOOP_START_MARK) {
						startMillis = marker.TimeWrite / this.SampleRate * 1000;
						if (startMillis < lastEndMillis) continue;
						writer.WriteStartElement(Strings.Lookup(29804));
						writer.WriteElementString(Strings.Lookup(29820), marker.Name);
						writer.WriteElementString(Strings.Lookup(29832), marker.Description);
						startMillis = marker.TimeWrite / this.SampleRate * 1000;
						startFrames = AudioCalculations.GetFramesFromMillis(startMillis, this.FrameRateId);
						writer.WriteElementString(Strings.Lookup(29850), startFrames.ToString());
						for (int j = i + 1; j < this.MarkerCount; j++) {
							Marker endMarker = this.MarkerList[j];
							if (endMarker.TypeWrite == Marker.EnumMarkerWrite.LOOP_END_MARK) {
								endMillis = endMarker.TimeWrite / this.SampleRate * 1000;
								break;
							}
						}
						if (endMillis > 0) {
							lastEndMillis = endMillis;
							endFrames = AudioCalculations.GetFramesFromMillis(endMillis, this.FrameRateId);
						} else {
							endFrames = -1;
						}
						writer.WriteElementString(Strings.Lookup(29858), endFrames.ToString());
						writer.WriteEndElement();
					} else if (marker.TypeWrite == Marker.EnumMarkerWrite.CLIP_START_MARK) {
						startMillis = marker.TimeWrite / this.SampleRate * 1000;
						if (startMillis < lastEndMillis) continue;
						writer.WriteStartElement(Strings.Lookup(29868));
						writer.WriteElementString(Strings.Lookup(29884), marker.Name);
						writer.WriteElementString(Strings.Lookup(29896), marker.Description);
						startMillis = marker.TimeWrite / this.SampleRate * 1000;
						startFrames = AudioCalculations.GetFramesFromMillis(startMillis, this.FrameRateId);
						writer.WriteElementString(Strings.Lookup(29914), startFrames.ToString());
						for (int j = i + 1; j < this.MarkerCount; j++) {
							Marker endMarker = this.MarkerList[j];
							if (endMarker.TypeWrite == Marker.EnumMarkerWrite.CLIP_END_MARK) {
								endMillis = endMarker.TimeWrite / this.SampleRate * 1000;
								break;
							}
						}
						if (endMillis > 0) {
							lastEndMillis = endMillis;
							endFrames = AudioCalculations.GetFramesFromMillis(endMillis, this.FrameRateId);
						} else {
							endFrames = -1;
						}
						writer.WriteElementString(Strings.Lookup(29922), endFrames.ToString());
						writer.WriteEndElement();
					}
				}
			}
			catch(Exception ex)
			{
				Fire_WriteLog(this, Strings.Lookup(29932), true);
				Fire_WriteLog(this, ex.Message, true);
			}
		}
		
		/// <summary>
		/// Sets the fixed limits of this format for the conversion code: up to 999 tracks, 999
		/// markers and 999-character clip names, 256-character file and source names, no splitting,
		/// and a maximum volume gain of 1.
		/// </summary>
		protected override void SetFormatSpecifications()
		{
			this.PointRef = 0;
			this.TimeBase = 1;
			this.Format = Strings.Lookup(30302);
			this.MaxVolumeGainAllowed = 1;
			this.MaxNrOfTracks = 999;
			this.MaxNrOfMarkers = 999;
			this.SplitOut = false;
			// SpanOut depends on FormatID, which Load sets from the sequence id. A project created
			// with the second constructor keeps the FormatID given to the base.
			if (this.FormatID == Strings.Lookup(30324)) this.SpanOut = true; else this.SpanOut = false;
			this.MaxFileNameLength = 256;
			this.MaxSourceFileLength = 256;
			this.MaxClipNameLength = 999;
		}
		
		/// <summary>
		/// Builds the URL written in file elements. Paths starting with a looked-up prefix are
		/// converted as they are. Other paths get a looked-up host. AbsoluteUri escapes characters
		/// such as spaces, which is the reverse of the unescaping done on load.
		/// </summary>
		private string ToFileUrl(string aPath)
		{
			string fileUrl = string.Empty;
			UriBuilder builder;
			// Both branches create the builder the same way. They differ only in the host
			// override.
			if (aPath.StartsWith(Strings.Lookup(30372))) {
				builder = new UriBuilder(aPath);
				fileUrl = builder.Uri.AbsoluteUri;
			} else {
				builder = new UriBuilder(aPath);
				builder.Host = Strings.Lookup(30378);
				fileUrl = builder.Uri.AbsoluteUri;
			}
			return fileUrl;
		}
		
		#endregion
		
		/// <summary>
		/// Transition values as read, in frames. An edge left at -1 was not present in the element.
		/// </summary>
		private class FadeInfo
		{
			public short Flags;
			public double BaseRate;
			public double EditIn;
			public double EditOut;
			public string FadeType;
			public string Curve;
			public string Comment;
			
			public FadeInfo()
			{
				// The -1 defaults let the readers tell a missing edge from frame 0, and the empty
				// strings make ToUpper and IndexOf safe on missing text.
				EditIn = -1;
				EditOut = -1;
				FadeType = string.Empty;
				Comment = string.Empty;
				Curve = string.Empty;
			}
		}
		
		/// <summary>
		/// One scanned file element. OriginalPath holds the id attribute and is the key the clip
		/// readers search by. Duration is kept as written and treated as a frame count.
		/// </summary>
		private class MediaFileInfo
		{
			/// <summary>
			/// Empty when the element has no id. LoadFileList then also uses the name as the file
			/// name only if the name is empty.
			/// </summary>
			public string OriginalPath;
			public string FileName;
			public string FileUrl;
			public string Label;
			/// <summary>
			/// Written either by a direct duration child or by a nested one, whichever GetFileLink
			/// reads last.
			/// </summary>
			public double Duration;
			public long SampleRate;
			public int BitRate;
			public int ChannelCount;
			public int Width;
			public int Height;
		}
		
		/// <summary>
		/// One clip link as read by ReadLink, holding the linked track and an index, the index
		/// placed by whether the track equals the clip's own.
		/// </summary>
		private class ClipLink
		{
			public int OtherTrackNr;
			public int SameTrackNr;
			public int TrackNr;
			
			/// <summary>
			/// -1 means not present. The link checks in ReadAudioClip test for values above 0, so
			/// an index of 0 read from the file is treated as not present too.
			/// </summary>
			public ClipLink()
			{
				OtherTrackNr = -1;
				TrackNr = -1;
				SameTrackNr = -1;
			}
		}
	}
}
