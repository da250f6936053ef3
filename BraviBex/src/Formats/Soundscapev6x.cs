/*
 * Reads and writes a binary multitrack arrangement. Load parses the file, plus an optional
 * DescriptorFile beside it and the take and effect files it points to, into the shared Project
 * model of tracks, clips, audio files, markers and volume/pan points. Save turns that model back
 * into the version-3 layout. Both directions share one layout: a 12-byte header, one 48-byte
 * header per track slot, a table of each slot's first part, and 128-byte part records chained by
 * NextIndex. After these come 88-byte marker slots, a file section of 8-byte stamps with a
 * folder/file string tree, and a 168-byte trailer. Save must build, sort and link its events
 * before WriteArrangement runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using BraviBex.Model;
using BraviBex.Interface;

namespace BraviBex.Formats
{
	/// <summary>
	/// Load keeps its parse state in the private lists below, and Save keeps its own in
	/// trackHeaders, events and trackFirstEvent. stringPool and the two node lists are filled by
	/// Load and rebuilt by Save.
	/// </summary>
	public class Soundscapev6x : Project, ISoundscape
	{
		/// <summary>
		/// Track banking width read by CreateEvent when saving. The values 16 and 24 move tracks
		/// into banked slots, and any other value maps track N to slot N. SetFormatSpecifications
		/// sets it to 0.
		/// </summary>
		private byte unitSize;
		private List<Marker> markers;
		/// <summary>
		/// Entries from the DescriptorFile, where a stereo entry becomes a left and a right entry.
		/// When this list is not empty, Load matches effect parts to these entries by SourceId
		/// instead of reading take files.
		/// </summary>
		private List<SourceEntry> sourceEntries;
		/// <summary>
		/// Every part record of the loaded file, kept in file order so that NextIndex values can be
		/// used directly as list indices.
		/// </summary>
		private List<PartRecord> parts;
		/// <summary>
		/// One entry per file in the file section, with FileIndex equal to its position there. Take
		/// files read later may add entries with FileIndex -1 or with appended indices.
		/// </summary>
		private List<StampedFile> stampedFiles;
		/// <summary>
		/// Volume and pan points gathered from effect files during the part walk. They are placed
		/// on tracks only after every slot has been walked, so the target tracks exist by then.
		/// </summary>
		private List<MixPoint> mixPoints;
		/// <summary>
		/// Save-side list of effect tracks, one per track that got an .eff file. Its order fixes
		/// both the extra track headers and the extra file stamps written after the audio files.
		/// </summary>
		private List<TrackHeader> trackHeaders;
		/// <summary>
		/// Save-side part records. LinkEvents sorts nothing itself; it runs after the sort and sets
		/// each Index to the event's position in this list.
		/// </summary>
		private List<EventRecord> events;
		/// <summary>
		/// Holds, per slot, the index of the first event on that slot, or -1. It is written as the
		/// slot table that Load reads back as trackFirstParts.
		/// </summary>
		private int[] trackFirstEvent;
		/// <summary>
		/// Paths of the .eff files written during Save, null until the first one exists. Their
		/// count sets the SourceFileId of each new effect part.
		/// </summary>
		private List<string> effectFiles;
		/// <summary>
		/// Nodes of the path tree in the file section. Each node points at a NUL-terminated name in
		/// stringPool and, through NextIndex, at its parent folder node; -1 ends the chain.
		/// </summary>
		private List<StringNode> fileNodes;
		private List<StringNode> folderNodes;
		/// <summary>
		/// All path segments, each followed by a NUL. Node Offsets index into this string, so text
		/// may only be appended while nodes still refer to it.
		/// </summary>
		private string stringPool;
		/// <summary>
		/// Chooses how Load maps parts to tracks. It holds one of the Layout constants below.
		/// </summary>
		private byte layouting;
		private bool ignoreUnassignedParts;
		private bool ignoreMutedParts;
		/// <summary>
		/// Both counts are filled during Load for the log lines at its end, and Reset zeroes them.
		/// A part is counted even when the matching Ignore flag then drops it.
		/// </summary>
		private int nrUnassignedParts;
		private int nrMutedParts;
		/// <summary>
		/// Picks which frame-rate code table Load uses.
		/// </summary>
		private bool isVersion6;
		/// <summary>
		/// Number of track slots in the file: 1024 for version 3 and 256 for version 6. It fixes
		/// the size of the header area and of the slot table, so every section offset in Load and
		/// Save depends on it.
		/// </summary>
		private int trackSlotCount = 1024;
		/// <summary>
		/// A stored track number above this value marks a part as muted, and Save adds the offset
		/// to a muted clip's track number. Example with offset 512: muted track 3 is stored as 515
		/// and read back as 515 - 512 = 3.
		/// </summary>
		private int muteTrackOffset;

		/// <summary>
		/// LayoutAudio puts a part on the track number stored in the part and drops unassigned
		/// parts. LayoutVocal and LayoutSeparate put it on its slot number plus one. For unassigned
		/// parts, LayoutVocal marks the clip muted and LayoutSeparate does not.
		/// </summary>
		private const int LayoutAudio = 0;
		private const int LayoutVocal = 1;
		private const int LayoutSeparate = 2;

		public override List<int> SupportedAudioFormats
		{
			// File type ids this format accepts as clip sources. A new list is built on each call.
			get { return new List<int> { (int)FileTypes.TFFV, (int)FileTypes.WAVE, (int)FileTypes.BWFWAVE }; }
		}
		
		public byte UnitSize
		{
			get { return this.unitSize; }
			set { this.unitSize = value; }
		}

		public byte Layouting
		{
			get { return this.layouting; }
			set { this.layouting = value; }
		}
		/// <summary>
		/// Read by Load while walking parts. A muted part dropped because of this flag is still
		/// counted in NrMutedParts.
		/// </summary>
		public bool IgnoreMutedParts
		{
			get { return ignoreMutedParts; }
			set { ignoreMutedParts = value; }
		}

		public bool IgnoreUnassignedParts
		{
			get { return ignoreUnassignedParts; }
			set { ignoreUnassignedParts = value; }
		}
		
		public int NrMutedParts
		{
			get { return nrMutedParts; }
		}

		public int NrUnassignedParts
		{
			get { return this.nrUnassignedParts; }
		}

		/// <summary>
		/// Used when reading a file. Load replaces the slot count, mute offset and version flag
		/// once it has seen the version header.
		/// </summary>
		public Soundscapev6x()
		{
			this.effectFiles = null;
			this.stringPool = string.Empty;
			this.layouting = LayoutAudio;
			this.ignoreUnassignedParts = false;
			this.ignoreMutedParts = false;
			this.nrUnassignedParts = 0;
			this.nrMutedParts = 0;
			this.isVersion6 = true;
            this.trackSlotCount = 1024;
            this.muteTrackOffset = 512;
		}

		/// <summary>
		/// A new, empty project of this format, as the conversion creates its target.
		/// </summary>
		public Soundscapev6x(string aTitle, string aFolder, double aSampleRate, int aFrameRateId, int aBitRate, bool aBit16, bool aBit24, bool aBit32)
			: base(FileTypesHelper.VasoFormatIdV3, aTitle, aFolder, aSampleRate, aFrameRateId)
		{
			this.BitRate = aBitRate;
			this.Bit16 = aBit16;
			this.Bit24 = aBit24;
			this.Bit32 = aBit32;
			this.effectFiles = null;
			this.stringPool = string.Empty;
			this.layouting = LayoutAudio;
			this.ignoreUnassignedParts = false;
			this.ignoreMutedParts = false;
			this.nrUnassignedParts = 0;
			this.nrMutedParts = 0;
			this.isVersion6 = true;
			this.trackSlotCount = 1024;
			this.muteTrackOffset = 512;
		}

		protected override void SetFormatSpecifications()
		{
			this.MaxClipGainAllowed = 0;
			this.MaxVolumeGainAllowed = 2;
			this.TrackChannelDefault = 1; // 1.... Mono , 2 ... Stereo
			this.MaxClipNameLength = 63;
			this.MaxFileNameLength = 63;
			this.MaxSourceFileLength = 439;
			this.SplitLeftFormat = FileTypesHelper.SplitLeftSuffix;
			this.SplitRightFormat = FileTypesHelper.SplitRightSuffix;
			this.Allow32BitFiles = false;
            // The field initializer of trackSlotCount runs before any base constructor, so this
            // reads 1024 even during construction. WriteArrangement writes MaxNrOfTracks track
            // headers while Load skips trackSlotCount of them, so the two must agree for a saved
            // file to read back.
            this.MaxNrOfTracks = this.trackSlotCount;
			this.PointRef = 1;
			// A UnitSize of 0 makes CreateEvent map track N straight to slot N.
			this.UnitSize = 0;
			this.Format = FileTypesHelper.VASOFormatInfoV3;
		}

		public override List<int> SupportedSampleRates
		{
			get
			{
				return new List<int>
				{
						22050,
						32000,
						44056,
						44100,
						47952,
						48000,
						64000,
						88112,
						88200,
						95904,
						96000
				};
			}
		}

		public override List<FrameRateClass> SupportedFrameRates
		{
			get
			{
				// The number paired with each name is the FrameRateId that Load stores. Ids 0, 1
				// and 3 to 7 are the ones MapInternalIdToFrameRate writes back unchanged.
				return new List<FrameRateClass>
				{
					new FrameRateClass(FormatInfo.VASOAbsoluteTimeCode , 0),
					new FrameRateClass(FormatInfo.VASOMinuteTimeCode , 1),
					new FrameRateClass(FormatInfo.VASOTimeCode23_976 , 2),
					new FrameRateClass(FormatInfo.VASOTimeCode23_98 , 3),
					new FrameRateClass(FormatInfo.VASOTimeCode24 , 4),
					new FrameRateClass(FormatInfo.VASOTimeCode25 , 5),
					new FrameRateClass(FormatInfo.VASOTimeCode29_97Drop , 6),
					new FrameRateClass(FormatInfo.VASOTimeCode29_97NonDrop , 7),
					new FrameRateClass(FormatInfo.VASOTimeCode30 , 8),
					new FrameRateClass(FormatInfo.VASOHDTimeCode30Drop , 9),
					new FrameRateClass(FormatInfo.VASOHDTimeCode30NonDrop , 10),
					new FrameRateClass(FormatInfo.VASOTimeCode47_95 , 11),
					new FrameRateClass(FormatInfo.VASOTimeCode60Drop , 12),
					new FrameRateClass(FormatInfo.VASOTimeCode60 , 13),
					new FrameRateClass("Unknown" , 14),
				};
			}
		}

		public override List<int> SupportedBitRates
		{
			get
			{
				// Only 16- and 24-bit output is offered, in line with Allow32BitFiles being false.
				List<int> list = new List<int>();
				list.Add(16);
				list.Add(24);
				return list;
			}
		}

		/// <summary>
		/// Returns true after a full parse, and returns false after any exception, which is logged.
		/// The reader seeks out of order: first the trailer, then the part count at offset 8, then
		/// the markers and file section that follow the part records, then back to the slot table
		/// and the parts. Effect mix points are collected during the part walk and placed on tracks
		/// last.
		/// </summary>
		public override bool Load(string aFileName , string aSequence)
		{
			// Clears tracks, clips, files and counters left from an earlier load. The lists below
			// are then recreated, so each load starts empty.
			this.Reset();
			this.FileName = aFileName;
			this.markers = new List<Marker>();
			this.sourceEntries = new List<SourceEntry>();
			this.parts = new List<PartRecord>();
			this.stampedFiles = new List<StampedFile>();
			this.mixPoints = new List<MixPoint>();

			BinaryReader binaryReader = null;
      
			long length;
			long num2;
			long num3;
			long nrOfParts;
			long num5;
			long num6;
			long num7;
			long num8;
			long num9;
			int num10;
			// Stays 0 when the file section holds no files. Every part then fails the SourceFileId
			// < nrOfClips test in the walk, and no clips are made.
			long nrOfClips = 0L;
			char[] chars;
			List<long> trackFirstParts;
			int trackNumber;
			// Target track number for the current part, chosen by the layout rules in the walk.
			int num14 = 0;
			double num15 = 0d;
			// Smallest EditInSamples of any new clip. It becomes EditInFirstSamples at the end.
			double num16 = 0d;
			int num17 = 0;

			try
			{
				FileInfo aFileInfo = new FileInfo(aFileName);
				String aDirectory = aFileInfo.DirectoryName;
				// A DescriptorFile in the same folder is optional. When present, its entries
				// change how effect parts are matched later in the walk.
				String[] files = Directory.GetFiles(aDirectory, "DescriptorFile");
				if (files.Length > 0)
				{
					this.ReadDescriptorFile(files[0]);
				}
				length = aFileInfo.Length;

				String aExtension = aFileInfo.Extension;
				// Removes the extension from the name. For example, Show.arr with extension .arr
				// gives the title Show.
				Title = aFileInfo.Name.Replace(aExtension, "");

				// The whole file is read into memory so the parser can seek back and forth freely.
				MemoryStream aStream = LoadFileIntoMemory(aFileName);
				binaryReader = new BinaryReader(aStream);
				// The first 8 bytes hold the format version string.
				char[] chars2 = Encoding.UTF8.GetChars(binaryReader.ReadBytes(8));
				Version = new string(chars2);

				// The version picks the slot count and mute offset, and every offset computed
				// below depends on them. If the header matches neither version string, the current
				// values stay.
				if (Version.Contains(FormatInfo.VasoFileFormatV66))
				{
					this.Format = FileTypesHelper.VASOFormatInfoV6;
					this.FormatID = FileTypesHelper.VasoFormatIdV6;
					this.trackSlotCount = 256;
					this.muteTrackOffset = 192;
					this.isVersion6 = true;
				}
				else if (Version.Contains(FormatInfo.SoundScapeFileFormatV3))
				{
					this.isVersion6 = false;

					this.Format = FileTypesHelper.VASOFormatInfoV3;
					this.FormatID = FileTypesHelper.VasoFormatIdV3;
					this.trackSlotCount = 1024;
					this.muteTrackOffset = 512;
				}
				if (this.Layouting == LayoutAudio)
				{
					this.Fire_WriteLog(this, "Translating Music tracks as part of Audio tracks:" , false);
				}
				else if (this.Layouting == LayoutVocal)
				{
					this.Fire_WriteLog(this, "Translating Music tracks as part of Vocal tracks:", false);
				}
				// The last 168 bytes form a trailer: the sample rate, the frame-rate code, six
				// ints, the session start in samples, thirteen ints and 80 padding bytes. These
				// are the same sizes WriteArrangement writes at the end.
				binaryReader.BaseStream.Position = length - 168;
				SampleRate = binaryReader.ReadInt32();
				SampleRateOriginal = SampleRate;
				num2 = binaryReader.ReadInt32();
				// Maps the stored frame-rate code to the project's FrameRateId. Version-6 files
				// accept only a subset of the codes, and an unknown code gives -1.
				// MapInternalIdToFrameRate reverses this mapping for ids 0, 1 and 3 to 7.
				if (this.isVersion6)
				{
					switch (num2)
					{
						case 24:
							FrameRateId = 1;
							break;
						case 25:
							FrameRateId = 3;
							break;
						case 28:
							FrameRateId = 4;
							break;
						case 29:
							FrameRateId = 5;
							break;
						case 30:
							FrameRateId = 6;
							break;
						case 31:
							FrameRateId = 7;
							break;
						default:
							FrameRateId = -1;
							break;
					}
				}
				else
				{
					switch (num2)
					{
						case 23:
							FrameRateId = 0;
							break;
						case 24:
							FrameRateId = 1;
							break;
						case 25:
							FrameRateId = 3;
							break;
						case 28:
							FrameRateId = 4;
							break;
						case 29:
							FrameRateId = 5;
							break;
						case 30:
							FrameRateId = 6;
							break;
						case 31:
							FrameRateId = 7;
							break;
						case 47:
							FrameRateId = 8;
							break;
						case 48:
							FrameRateId = 9;
							break;
						case 50:
							FrameRateId = 10;
							break;
						case 58:
							FrameRateId = 11;
							break;
						case 59:
							FrameRateId = 12;
							break;
						case 60:
							FrameRateId = 13;
							break;
						case 61:
							FrameRateId = 14;
							break;
						default:
							FrameRateId = -1;
							break;
					}
				}
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				num3 = binaryReader.ReadInt32();
				// Converts samples to milliseconds: 480000 samples at 48000 Hz give 10000 ms. A
				// non-positive sample count or a zero sample rate leaves the session start at 0.
				if (num3 > 0 && SampleRate > 0)
					SessionStart = Convert.ToInt64(num3 / SampleRate * 1000d);
				else
					SessionStart = 0L;
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				binaryReader.ReadBytes(80);
				// Moves back to just after the version string, where the part count sits.
				binaryReader.BaseStream.Position = 8;

				nrOfParts = binaryReader.ReadInt32();
				// Section offsets follow from fixed record sizes: 12 header bytes, 48 bytes per
				// slot header, 4 bytes per slot in the first-part table and 128 bytes per part.
				// With 1024 slots and 10 parts, the slot table starts at 12 + 49152 = 49164. The
				// parts then start at 49164 + 4096 = 53260, and the markers at 53260 + 1280 =
				// 54540.
				num5 = 12 + this.trackSlotCount * 0x30;
				num6 = num5 + this.trackSlotCount * 4;
				num7 = num6 + nrOfParts * 0x80;
				binaryReader.BaseStream.Position = num7;
				// num8 is the number of marker slots. num9 is the slot of the first marker; the
				// loop below reads every slot in order instead of following it.
				num8 = binaryReader.ReadInt32();
				num9 = binaryReader.ReadInt32();
				
        //
        // Parse Markers
        //
        for (int markerNr = 0; markerNr < num8; markerNr++)
				{
					// Each slot is 88 bytes: a time, a 64-byte name, 16 skipped bytes and one more
					// int. A negative time marks an empty slot, which is skipped.
					num10 = binaryReader.ReadInt32();
					chars = Encoding.UTF8.GetChars(binaryReader.ReadBytes(0x40));
					binaryReader.ReadBytes(0x10);
					binaryReader.ReadInt32();
					if (num10 >= 0)
					{
						// MarkerChunck counts the slots that hold a marker.
						MarkerChunck++;
						Marker aMarker = new Marker();

						// The slot number sets the marker type: slots 0-99 are plain markers,
						// 100-199 PQ beginnings, 200-299 PQ ends and 300-1000 PQ switches. Slots
						// above 1000 keep the Marker defaults for these fields.
						if (markerNr >= 0 && markerNr <= 99)
						{
							aMarker.MarkerData = true;
							aMarker.PQData = false;
							aMarker.TypeRead = PQType.Switch;
							aMarker.TypeWrite = BraviBex.Model.PQType.Switch;
						}
						else if (markerNr >= 100 && markerNr <= 199)
						{
							aMarker.MarkerData = false;
							aMarker.PQData = true;
							aMarker.TypeRead = PQType.Beginning;
							aMarker.TypeWrite = BraviBex.Model.PQType.Beginning;
						}
						else if (markerNr >= 200 && markerNr <= 299)
						{
							aMarker.MarkerData = false;
							aMarker.PQData = true;
							aMarker.TypeRead = PQType.End;
							aMarker.TypeWrite = BraviBex.Model.PQType.End;
						}
						else if (markerNr >= 300 && markerNr <= 1000)
						{
							aMarker.MarkerData = false;
							aMarker.PQData = true;
							aMarker.TypeRead = PQType.Switch;
							aMarker.TypeWrite = BraviBex.Model.PQType.Switch;
						}
						aMarker.CopyPermit = 1;
						aMarker.Preemphasis = 0;
						aMarker.ISRC = "";
						aMarker.Locked = false;
						// num10 is not negative here, so the unsigned conversion keeps its value.
						aMarker.TimeRead = Convert.ToDouble(Convert.ToUInt32(num10));
						aMarker.TimeWrite = aMarker.TimeRead;
						aMarker.Name = new string(chars);
						if (aMarker.Name == string.Empty)
							aMarker.Name = "PQ#-" + (markerNr + 1);
						aMarker.Description = string.Empty;
						this.AddMarker(aMarker);
					}
				}
				long position = binaryReader.BaseStream.Position;
				// The file section is a count, one 8-byte stamp per file, then the folder nodes,
				// the file nodes and the string pool.
				nrOfClips = binaryReader.ReadInt32();
				if (nrOfClips > 0)
				{
					int num13;
					// Each stamp's FileIndex is its position here. Parts refer to files by this
					// index through SourceFileId.
					for (num13 = 0; num13 < nrOfClips; num13++)
					{
						byte num14_0 = binaryReader.ReadByte();
						byte num15_0 = binaryReader.ReadByte();
						byte num16_0 = binaryReader.ReadByte();
						byte num17_0 = binaryReader.ReadByte();
						byte num18 = binaryReader.ReadByte();
						byte num19 = binaryReader.ReadByte();
						byte num20 = binaryReader.ReadByte();
						byte num21 = binaryReader.ReadByte();
						SSCStamp ssStamp;
						ssStamp.day = num14_0;
						ssStamp.month = num15_0;
						ssStamp.year = num16_0;
						ssStamp.hour = num17_0;
						ssStamp.min = num18;
						ssStamp.sec = num19;
						ssStamp.tick = num20;
						ssStamp.xtra = num21;

						StampedFile item = new StampedFile();
						item.Stamp = ssStamp;
						item.FileIndex = num13;
						this.stampedFiles.Add(item);
					}
					// Folder and file nodes are 12 bytes each: Kind, NextIndex (the parent folder,
					// or -1) and Offset into the string pool.
					int num22 = binaryReader.ReadInt32();
					this.folderNodes = new List<StringNode>();
					int num23;
					for (num23 = 0; num23 < num22; num23++)
					{
						StringNode item2 = new StringNode();
						item2.Kind = binaryReader.ReadInt32();
						item2.NextIndex = binaryReader.ReadInt32();
						item2.Offset = binaryReader.ReadInt32();
						this.folderNodes.Add(item2);
					}
					int num24 = binaryReader.ReadInt32();
					this.fileNodes = new List<StringNode>();
					for (num23 = 0; num23 < num24; num23++)
					{
						StringNode item3 = new StringNode();
						item3.Kind = binaryReader.ReadInt32();
						item3.NextIndex = binaryReader.ReadInt32();
						item3.Offset = binaryReader.ReadInt32();
						this.fileNodes.Add(item3);
					}
					int count = binaryReader.ReadInt32();
					// The stated pool length is clamped to the bytes left in the stream.
					long remaining = binaryReader.BaseStream.Length - binaryReader.BaseStream.Position;
					if (count > remaining)
						count = (int)remaining;
					byte[] buffer3 = binaryReader.ReadBytes(count);
					this.stringPool = Encoding.UTF8.GetString(buffer3);
					List<string> list = new List<string>();
					string[] strArray2 = this.stringPool.Split(new char[] { '\0' });
					StringBuilder builder = new StringBuilder();
					for (num23 = 0; num23 < strArray2.Length; num23++)
					{
						list.Add(strArray2[num23]);
						builder.Append(strArray2[num23]);
					}
					string str = builder.ToString();
					// The file node right after the clip files is the project path entry that
					// WriteArrangement adds after all clip and effect paths.
					string str2 = this.stringPool.Substring(this.fileNodes[((int)nrOfClips)].Offset);
					string str3 = str2;
					num23 = this.fileNodes[((int)nrOfClips)].NextIndex;
					int folderSteps = 0;
					// The step count bounds the walk by the number of folder nodes, so a cyclic
					// NextIndex chain ends.
					while (num23 != -1 && folderSteps++ < this.folderNodes.Count)
					{
						string str4 = this.stringPool.Substring(this.folderNodes[num23].Offset);
						str3 = str4.Replace('\0', Path.DirectorySeparatorChar);
						num23 = this.folderNodes[num23].NextIndex;
					}
					string str5 = list[((int)nrOfClips)];
					// Resolves each stamped file's full path from the node tree. GetFolePath needs
					// fileNodes, folderNodes and stringPool, which are filled above.
					for (num17 = 0; num17 < this.stampedFiles.Count; num17++)
					{
						StampedFile stampedFile = this.stampedFiles[num17];
						stampedFile.Info.FilePath = this.GetFolePath(stampedFile.FileIndex);
					}
				}
				// The slot table holds one int per slot: the index of the slot's first part, or a
				// negative value for an empty slot.
				binaryReader.BaseStream.Position = num5;
				trackFirstParts = new List<long>();
				for (int slot = 0; slot < this.trackSlotCount; slot++)
				{
					long firstPart = binaryReader.ReadInt32();
					trackFirstParts.Add(firstPart);
				}
				// Parts are 128-byte records. The read order here must match the write order in
				// WriteArrangement field for field.
				binaryReader.BaseStream.Position = num6;
				if (nrOfParts > 0)
				{
					this.parts = new List<PartRecord>();
					for (int i = 0; i < nrOfParts; i++)
					{
						PartRecord item = new PartRecord();
						item.EditInSamples = binaryReader.ReadInt32();
						byte[] nameBytes = binaryReader.ReadBytes(0x40);
						// The name keeps all 64 bytes, trailing NULs included.
						item.Name = Encoding.UTF8.GetString(nameBytes);
						item.Flags = binaryReader.ReadInt32();
						item.TrackNumber = binaryReader.ReadInt32();
						item.FadeInCurve = binaryReader.ReadByte();
						item.FadeInLength = binaryReader.ReadByte();
						item.FadeOutCurve = binaryReader.ReadByte();
						item.FadeOutLength = binaryReader.ReadByte();
						item.LevelLeft = binaryReader.ReadInt32();
						item.LevelRight = binaryReader.ReadInt32();
						item.SourceFileId = binaryReader.ReadInt32();
						item.SourceInSamples = binaryReader.ReadInt32();
						item.DurationSamples = binaryReader.ReadInt32();
						item.Kind = binaryReader.ReadInt16();
						item.Subtype = binaryReader.ReadInt16();
						item.GroupId = binaryReader.ReadInt16();
						item.Layer = binaryReader.ReadInt16();
						item.FadeInFlag = binaryReader.ReadInt16();
						item.FadeInCut = binaryReader.ReadByte();
						item.FadeInFrames = binaryReader.ReadByte();
						item.FadeOutFlag = binaryReader.ReadInt16();
						item.FadeOutCut = binaryReader.ReadByte();
						item.FadeOutFrames = binaryReader.ReadByte();
						item.ReservedA = binaryReader.ReadInt32();
						item.ReservedB = binaryReader.ReadInt32();
						item.NextIndex = binaryReader.ReadInt32();
						this.parts.Add(item);
					}
					// The reader is closed here. Everything after this point works on the parts
					// list in memory.
					binaryReader.Close();
                
        //
        // Parse Tracks and their clips
        //
        for (int trackNr = 0; trackNr <= trackSlotCount - 1; trackNr++)
					{
						bool flag;
						// A negative head means the slot holds no parts.
						if (trackFirstParts[trackNr] < 0)
							continue;

						Predicate<StampedFile> predicate = null;
						Predicate<StampedFile> match = null;
						// The cursor holds the current part. The Find predicates created from it
						// read cursor.part when they are called, so they always match the part
						// being handled.
						PartCursor cursor = new PartCursor();
						cursor.part = this.parts[(int)trackFirstParts[trackNr]];

						int partSteps = 0;
						// Follows NextIndex through the slot's chain, and a part with a null name
						// ends the walk. The step counter stops after as many steps as there are
						// parts, which also ends a cyclic chain.
						while (cursor.part.Name != null && partSteps++ < this.parts.Count)
						{
							// Parts with a negative timeline position are skipped. Here a
							// NextIndex of 0 also ends the walk.
							if (cursor.part.EditInSamples < 0)
							{
								if (cursor.part.NextIndex > 0 && cursor.part.NextIndex < parts.Count)
								{
									cursor.part = this.parts[cursor.part.NextIndex];
									continue;
								}
								else
									break;
							}

							// Kind 3 parts whose source lies inside the file section become clips,
							// and kind 20 parts below carry effect automation. Other kinds are
							// passed over.
							if (cursor.part.Kind == 3 && cursor.part.SourceFileId < nrOfClips)
							{
								// This first pass chooses the target track number num14. The same
								// three cases (muted, unassigned, assigned) are checked again when
								// the clip is built.
								if (cursor.part.TrackNumber > this.muteTrackOffset)
								{
									nrMutedParts++;
									if (this.IgnoreMutedParts)
									{
										if (cursor.part.NextIndex >= 0)
										{
											cursor.part = this.parts[cursor.part.NextIndex];
											continue;
										}
										else
											break;
									}
									// In the audio layout, a muted part goes to its stored track
									// number minus the offset. The other layouts use the slot
									// number plus one. Example: a stored 515 with offset 512 gives
									// track 3 under LayoutAudio, and a part on slot 7 gives track
									// 8 under the other layouts.
									if (this.Layouting == LayoutAudio)
										num14 = cursor.part.TrackNumber - this.muteTrackOffset;
									else if (this.Layouting == LayoutVocal)
										num14 = trackNr + 1;
									else if (this.Layouting == LayoutSeparate)
										num14 = trackNr + 1;
								}
								else if (cursor.part.TrackNumber == 0)
								{
									nrUnassignedParts++;
									if (this.IgnoreUnassignedParts)
									{
										if (cursor.part.NextIndex >= 0)
										{
											cursor.part = this.parts[cursor.part.NextIndex];
											continue;
										}
										else
											break;
									}
									// The audio layout has no track for an unassigned part, so the
									// part is dropped even when IgnoreUnassignedParts is false. It
									// was still counted above.
									if (this.Layouting == LayoutAudio)
									{
										if (cursor.part.NextIndex >= 0)
										{
											cursor.part = this.parts[cursor.part.NextIndex];
											continue;
										}
										else
											break;
									}
									else if (this.Layouting == LayoutVocal)
										num14 = trackNr + 1;
									else if (this.Layouting == LayoutSeparate)
										num14 = trackNr + 1;

								}
								else
								{
									// A negative track number drops the part. A NextIndex of 0
									// also ends the walk here.
									if (cursor.part.TrackNumber < 0)
									{
										if (cursor.part.NextIndex > 0)
										{
											cursor.part = this.parts[cursor.part.NextIndex];
											continue;
										}
										else
											break;
									}
									if (this.Layouting == LayoutAudio)
										num14 = cursor.part.TrackNumber;
									else if (this.Layouting == LayoutVocal)
										num14 = trackNr + 1;
									else if (this.Layouting == LayoutSeparate)
										num14 = trackNr + 1;
								}
								// A missing track is created together with every missing
								// lower-numbered track. With 2 tracks and num14 = 5, tracks 3, 4
								// and 5 are added, and aTrack ends as track 5.
								Track aTrack = this.FindTrackByNr(num14);
								if (aTrack == null)
								{
									while (this.TrackList.Count != num14)
									{
										aTrack = new Track();
										aTrack.Nr = this.TrackList.Count + 1;
										aTrack.NrOld = aTrack.Nr;
										aTrack.NrOrig = aTrack.Nr;
										aTrack.Name = "Audio " + aTrack.Format;
										aTrack.TmpNr = 0;
										// Tracks with the same name and original number get TmpNr
										// values so they can be told apart. If the found track has
										// TmpNr 0, it becomes 1 and the new track 2; otherwise the
										// new track gets the found value plus one.
										if (aTrack.Name != string.Empty)
										{
											Track track2 = this.FindTrackByNameAndOriginalNumber(aTrack.Name, aTrack.NrOld);
											if (track2 != null)
											{
												if (track2.TmpNr == 0)
												{
													track2.TmpNr = 1;
													aTrack.TmpNr = 2;
												}
												else if (track2.TmpNr >= aTrack.TmpNr)
											aTrack.TmpNr = track2.TmpNr + 1;
											}
										}
 										this.TrackList.Add(aTrack);
									}
								}

								// Looks for a clip on this track that the part continues without a
								// gap. The clip must end where the part starts, both on the
								// timeline and in the source, use the same file, share its mute
								// state and match the part's left level. The part must not be a
								// fade-in ramp or carry a fade-in flag; parts split when saving
								// meet these tests.
								flag = false;
								for (trackNumber = 0; trackNumber < aTrack.ClipCount; trackNumber++)
								{
									Clip aClip = aTrack.ClipList[trackNumber];
									if (aClip.EditOutSamples != cursor.part.EditInSamples)
										continue;
									if (aClip.SourceOutSamples != cursor.part.SourceInSamples)
										continue;
									if (aClip.SourceFileId != cursor.part.SourceFileId)
										continue;
									if (!aClip.Mute && cursor.part.TrackNumber > this.muteTrackOffset)
										continue;
									if (aClip.Mute && cursor.part.TrackNumber <= this.muteTrackOffset)
										continue;
									if ((cursor.part.LevelLeft <= 3 && cursor.part.LevelLeft < cursor.part.LevelRight) || cursor.part.FadeInFlag > 0)
										continue;
									if (aClip.LevelFcL != (cursor.part.LevelLeft / 32768d) )
										continue;
									
									flag = true;
									// Extends the clip by the part. A clip at 1000 with 500
									// samples ends at 1500; a following 300-sample part makes it
									// 800 samples long, ending at 1800 on the timeline and in the
									// source.
									aClip.DurationSamples += cursor.part.DurationSamples;
									aClip.DurationMillis = aClip.DurationSamples / SampleRate * 1000d;
									aClip.DurationTime = AudioCalculations.GetTimeMsecFromSamples(aClip.DurationSamples, SampleRate);
									aClip.DurationFrames = "0";
									aClip.EditOutSamples = aClip.EditInSamples + aClip.DurationSamples;
									aClip.EditOutMillis = aClip.EditOutSamples / SampleRate * 1000d;
									aClip.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(aClip.EditOutSamples, SampleRate);
									aClip.EditOutFrames = "0";
									if (aClip.EditOutSamples > EditOutLastSamples)
										EditOutLastSamples = aClip.EditOutSamples;
									aClip.SourceOutSamples = aClip.SourceInSamples + aClip.DurationSamples;
									aClip.SourceOutMillis = aClip.SourceOutSamples / SampleRate * 1000d;
									aClip.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(aClip.SourceOutSamples, SampleRate);
									aClip.SourceOutFrames = ("0");
									if (aClip.SourceOutMillis > AudioCalculations.CrossingMidnightCheck)
										CrossingMidnight++;

									// A part ramping down to a right level of 3 or less becomes
									// the clip's fade-out, spanning the whole part. Its left
									// level, divided by 32768, becomes the clip's linear level, so
									// 32768 gives 1.0.
									if ((cursor.part.LevelRight <= 3 && cursor.part.LevelLeft > cursor.part.LevelRight))
									{
										Fade aFade = new Fade();
										aFade.Id = AudioCalculations.GetInternalFadeId(cursor.part.FadeInCurve);
										aFade.Samples = (long)AudioCalculations.GetUsgLong(cursor.part.DurationSamples);
										aFade.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(aFade.Samples, SampleRate);
										aFade.Millis = aFade.Samples / SampleRate * 1000d;
										aFade.MixGaindb = AudioCalculations.GetGaindB(cursor.part.LevelLeft / 32768d);
										aClip.FadeOut = aFade;

										aClip.LevelFcL = cursor.part.LevelLeft / 32768d;
										aClip.LevelFcR = aClip.LevelFcL;
										aClip.LeveldbL = AudioCalculations.GetGaindB(aClip.LevelFcL);
										aClip.LeveldbR = aClip.LeveldbL;
									}
									else if (cursor.part.FadeOutFlag > 0)
									{
										// When the part is not a ramp but has a set fade-out flag,
										// the stored curve, cut and frame count are copied,
										// without a length.
										Fade aFade = new Fade();
										aFade.Id = AudioCalculations.GetInternalFadeId(cursor.part.FadeOutCurve);
										aFade.CutMillis = cursor.part.FadeOutCut;
										aFade.FrameCount = cursor.part.FadeOutFrames;
										aClip.FadeOut = aFade;

										aClip.LevelFcL = cursor.part.LevelLeft / 32768d;
										aClip.LevelFcR = aClip.LevelFcL;
										aClip.LeveldbL = AudioCalculations.GetGaindB(aClip.LevelFcL);
										aClip.LeveldbR = aClip.LeveldbL;
									}
									break;
								}
								
								// A merged part is used up here and the walk moves on, so no new
								// clip is made for it.
								if (flag)
								{
									if (cursor.part.NextIndex != -1)
									{
										cursor.part = this.parts[cursor.part.NextIndex];
										continue;
									}
									else
										break;
								}
								// The new clip is numbered after all existing clips. Every time is
								// derived from samples at the project rate, so 96000 samples at
								// 48000 Hz give 2000 ms. The frame fields are left as "0".
								Clip item = new Clip();
								item.Nr = ClipCount + 1;
								item.NrOrig = item.Nr;
								item.Id = item.Nr;
								item.Name = cursor.part.Name;
								item.Layer = cursor.part.Layer;
								item.EditInSamples = cursor.part.EditInSamples;
								item.EditInMillis = item.EditInSamples / SampleRate * 1000d;
								item.EditInTime = AudioCalculations.GetTimeMsecFromSamples(item.EditInSamples, SampleRate);
								item.EditInFrames = ("0");
								// CrossingMidnight grows once for each time value above
								// AudioCalculations.CrossingMidnightCheck. This check runs for
								// edit in, edit out and both source times.
								if (item.EditInMillis > AudioCalculations.CrossingMidnightCheck)
									CrossingMidnight++;
								// ClipCount still counts the clips before this one, so the first
								// clip always sets the minimum.
								if (ClipCount == 0 || item.EditInSamples < num16)
									num16 = item.EditInSamples;

								item.SourceInSamples = cursor.part.SourceInSamples;
								item.SourceInMillis = item.SourceInSamples / SampleRate * 1000d;
								item.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(item.SourceInSamples, SampleRate);
								item.SourceInFrames = ("0");
								if (item.SourceInMillis > AudioCalculations.CrossingMidnightCheck)
									CrossingMidnight++;

								item.DurationSamples = cursor.part.DurationSamples;
								item.DurationMillis = item.DurationSamples / SampleRate * 1000d;
								item.DurationTime = AudioCalculations.GetTimeMsecFromSamples(item.DurationSamples, SampleRate);
								item.DurationFrames = ("0");

								item.EditOutSamples = item.EditInSamples + item.DurationSamples;
								item.EditOutMillis = item.EditOutSamples / SampleRate * 1000d;
								item.EditOutTime = AudioCalculations.GetTimeMsecFromSamples(item.EditOutSamples, SampleRate);
								item.EditOutFrames = ("0");
								if (item.EditOutMillis > AudioCalculations.CrossingMidnightCheck)
									CrossingMidnight++;
								if (item.EditOutSamples > EditOutLastSamples)
									EditOutLastSamples = item.EditOutSamples;
								
								item.SourceOutSamples = item.SourceInSamples + item.DurationSamples;
								item.SourceOutMillis = item.SourceOutSamples / SampleRate * 1000d;
								item.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(item.SourceOutSamples, SampleRate);
								item.SourceOutFrames = ("0");
								if (item.SourceOutMillis > AudioCalculations.CrossingMidnightCheck)
									CrossingMidnight++;

								// Repeats the muted, unassigned and negative cases to set the
								// clip's mute state. The track number set in each branch is
								// replaced by aTrack.Nr right after.
								if (cursor.part.TrackNumber > this.muteTrackOffset)
								{
									if (this.IgnoreMutedParts)
									{
										if (cursor.part.NextIndex >= 0)
										{
											cursor.part = this.parts[cursor.part.NextIndex];
											continue;
										}
										else
											break;
									}
									if (this.Layouting == LayoutAudio)
									{
										item.TrackNr = cursor.part.TrackNumber - this.muteTrackOffset;
										item.Mute = true;
									}
									else if (this.Layouting == LayoutVocal)
									{
										item.TrackNr = trackNr + 1;
										item.Mute = true;
									}
									else if (this.Layouting == LayoutSeparate)
									{
										item.TrackNr = trackNr + 1;
										item.Mute = true;
									}
								}
								else if (cursor.part.TrackNumber == 0)
								{
									if (this.IgnoreUnassignedParts)
									{
										if (cursor.part.NextIndex >= 0)
										{
											cursor.part = this.parts[cursor.part.NextIndex];
											continue;
										}
										else
											break;
									}
									if (this.Layouting == LayoutAudio)
									{
										if (cursor.part.NextIndex >= 0)
										{
											cursor.part = this.parts[cursor.part.NextIndex];
											continue;
										}
										else
											break;
									}
									else if (this.Layouting == LayoutVocal)
									{
										// The vocal layout marks unassigned parts muted, while the
										// separate layout keeps them audible.
										item.TrackNr = trackNr + 1;
										item.Mute = true;
									}
									else if (this.Layouting == LayoutSeparate)
									{
										item.TrackNr = trackNr + 1;
										item.Mute = false;
									}

								}
								else
								{
									if (cursor.part.TrackNumber < 0)
									{
										if (cursor.part.NextIndex > 0)
										{
											cursor.part = this.parts[cursor.part.NextIndex];
											continue;
										}
										else
											break;
									}
									item.Mute = false;
									if (this.Layouting == LayoutAudio)
									{
										item.TrackNr = cursor.part.TrackNumber;
									}
									else if (this.Layouting == LayoutVocal)
									{
										item.TrackNr = trackNr + 1;
									}
									else if (this.Layouting == LayoutSeparate)
									{
										item.TrackNr = trackNr + 1;
									}
								}
								// The track found or created above sets all of the clip's track
								// fields.
								item.TrackNr = aTrack.Nr;
								item.TrackNrOld = aTrack.Nr;
								item.TrackLeft = aTrack.Nr;
								item.TrackRight = aTrack.Nr;
								item.TrackName = aTrack.Name;
								item.TrackMute = aTrack.Mute;
								item.TrackSolo = aTrack.Solo;
								if (item.TrackNr != aTrack.Nr)
								{
									aTrack = this.FindTrackByNr(item.TrackNr);
								}
								// Audio files are shared by SourceFileId. The first part creates
								// the AudioFile, and later parts only raise its ReferenceCount.
								AudioFile audioFile = this.FindAudioFileByIdOldInList(cursor.part.SourceFileId);
								if (audioFile == null)
								{
									audioFile = new AudioFile();
									if (cursor.part.SourceFileId > nrOfClips - 1)
									{
										audioFile.FileId = AudioFileCount + 1;
										audioFile.FilePath = this.Folder + Path.DirectorySeparatorChar + "FXAudio" + string.Format("{0:000000}", cursor.part.SourceFileId + 1) + ".wav";

									}
									else
									{
										// The stamped file whose FileIndex equals the part's
										// SourceFileId supplies the path. Its header is read from
										// disk, and a file with TypeId 12 also has its take info
										// read.
										if (predicate == null)
										{
											predicate = cursor.MatchesSourceId;
										}
										StampedFile source = this.stampedFiles.Find(predicate);
										if (source != null)
										{
											audioFile.GetHeader(source.Info.FilePath);
											audioFile.FilePath = source.Info.FilePath;
											if (audioFile.TypeId == 12)
											{
												this.ReadTakeFileInfo(source.Info.FilePath);
											}
											audioFile.Nr = AudioFileCount + 1;
											audioFile.FileId = audioFile.Nr;
											audioFile.FileIdOld = cursor.part.SourceFileId;
											if (audioFile.DataSize > 0)
												ProjectSize += audioFile.DataSize;
										}
										else
										{
											// Without a stamped file, the path is built under
											// Folder. For example, SourceFileId 4 gives
											// Music\Music000005.wav, numbered from 1 with six
											// digits.
											audioFile.FilePath = this.Folder + Path.DirectorySeparatorChar + "Music" + Path.DirectorySeparatorChar + "Music" + string.Format("{0:000000}", cursor.part.SourceFileId + 1) + ".wav";
											audioFile.GetHeader(audioFile.FilePath);
											audioFile.Nr = AudioFileCount + 1;
											audioFile.FileId = audioFile.Nr;
											audioFile.FileIdOld = cursor.part.SourceFileId;
										}
									}
									audioFile.ReferenceCount = 1;
									this.AudioFileList.Add(audioFile);
								}
								else
								{
									audioFile.ReferenceCount++;
								}
								item.File = audioFile;
								// Each bit depth seen sets its flag. BitRate ends as the depth of
								// the last file handled.
								if (audioFile.BitRate == 8)
								{
									Bit8 = true;
									BitRate = 8;
								}
								else if (audioFile.BitRate == 16)
								{
									Bit16 = true;
									BitRate = 16;
								}
								else if (audioFile.BitRate == 24)
								{
									Bit24 = true;
									BitRate = 24;
								}
								else if (audioFile.BitRate == 32)
								{
									Bit32 = true;
									BitRate = 32;
								}
								if (item.SourceFileChannel == 2)
								{
									audioFile.FileChannel = 'S';
									item.TrackChannel = 2;
								}
								else if (item.SourceFileChannel == 1)
								{
									audioFile.FileChannel = 'M';
									item.TrackChannel = 1;
								}
								else
								{
									audioFile.FileChannel = '?';
									item.TrackChannel = -1;
								}
								item.FileSampleCount = audioFile.SampleCount;
								item.FileSampleRate = audioFile.SampleRate;
								item.FileBitRate = audioFile.BitRate;
								item.FileStatusId = audioFile.StatusId;
								item.SourceFileRealName = audioFile.FileRealName;
								if (item.Name == string.Empty)
									item.Name = audioFile.FileBaseName;

								// Clips with the same name get TempNr values. The first duplicate
								// found is set to 1 and the new clip to 2; a third clip with that
								// name sees 1 and then 2 and ends at 3.
								List<Clip> lstFindClips = FindClipsWithName(item.Name);
								foreach (Clip aItem in lstFindClips)
								{
									if ((aItem != null) && (aItem != item))
									{
										if (aItem.TempNr == 0)
										{
											aItem.TempNr = 1;
											item.TempNr = 2;
										}
										else if (aItem.TempNr >= item.TempNr)
											item.TempNr = aItem.TempNr + 1;
									}
								}

								// Source times are recomputed at the file's own rate when it is
								// known. A 44100 Hz file in a 48000 Hz project turns 44100 source
								// samples into 1000 ms.
								if (item.FileSampleRate > 0)
								{
									item.SourceInMillis = item.SourceInSamples / item.FileSampleRate * 1000d;
									item.SourceInTime = AudioCalculations.GetTimeMsecFromSamples(item.SourceInSamples, item.FileSampleRate);
									if (item.SourceInMillis > AudioCalculations.CrossingMidnightCheck)
										CrossingMidnight++;

									item.SourceOutMillis = item.SourceOutSamples / item.FileSampleRate * 1000d;
									item.SourceOutTime = AudioCalculations.GetTimeMsecFromSamples(item.SourceOutSamples, item.FileSampleRate);
									if (item.SourceOutMillis > AudioCalculations.CrossingMidnightCheck)
										CrossingMidnight++;
								}

								
								// Flag bit 0x10 is the lock bit. CreateEvent adds 16 when it saves
								// a locked clip.
								item.Locked = (cursor.part.Flags & 0x10) > 0;
								// A part ramping up from a left level of 3 or less is a fade-in
								// spanning the whole part, and its right level becomes the clip
								// level. SetFadeInPart writes this shape with LevelLeft = 0.
								// Example: left 0 and right 16384 give a fade-in of the part's
								// length at level 0.5.
								if ((cursor.part.LevelLeft <= 3 && cursor.part.LevelRight > cursor.part.LevelLeft))
								{
									Fade aFade = new Fade();
									aFade.Id = MapFadeToInternalId(null, cursor.part.FadeInCurve);
									aFade.Alpha = 0;
									aFade.Power = 1;
									aFade.Samples = item.DurationSamples;
									aFade.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(aFade.Samples, SampleRate);
									aFade.Millis = aFade.Samples / SampleRate * 1000d;

									aFade.MixGaindb = AudioCalculations.GetGaindB(cursor.part.LevelRight / 32768d);
									item.FadeIn = aFade;

									if (cursor.part.FadeOutFlag >= 0)
									{
										aFade = new Fade();
										aFade.Id = MapFadeToInternalId(null, cursor.part.FadeOutCurve);
										aFade.CutMillis = cursor.part.FadeOutCut;
										aFade.FrameCount = cursor.part.FadeOutFrames;
										aFade.MixGaindb = 0;
										item.FadeOut = aFade;
									}
									item.LevelFcL = cursor.part.LevelRight / 32768d;
									item.LevelFcR = item.LevelFcL;
									item.LeveldbL = AudioCalculations.GetGaindB(item.LevelFcL);
									item.LeveldbR = item.LeveldbL;
								}
								else if ((cursor.part.LevelRight <= 3 && cursor.part.LevelLeft > cursor.part.LevelRight))
								{
									// This is the mirror case: a ramp down to a right level of 3
									// or less is a fade-out spanning the whole part. It matches
									// SetFadeOutPart, which writes LevelRight = 0 and keeps the
									// shape in FadeInCurve.
									Fade aFade = new Fade();
									aFade.Id = MapFadeToInternalId(null, cursor.part.FadeInCurve);
									aFade.Samples = item.DurationSamples;
									aFade.TimeInMillis = AudioCalculations.GetTimeMsecFromSamples(aFade.Samples, SampleRate);
									aFade.Millis = aFade.Samples / SampleRate * 1000d;

									aFade.MixGaindb = AudioCalculations.GetGaindB(cursor.part.LevelLeft / 32768d);
									item.FadeOut = aFade;

									if (cursor.part.FadeInFlag >= 0)
									{
										aFade = new Fade();
										aFade.Id = MapFadeToInternalId(null, cursor.part.FadeInLength);
										aFade.CutMillis = cursor.part.FadeInCut;
										aFade.FrameCount = cursor.part.FadeInFrames;
										item.FadeIn = aFade;
									}
									item.LevelFcL = cursor.part.LevelLeft / 32768d;
									item.LevelFcR = item.LevelFcL;
									item.LeveldbL = AudioCalculations.GetGaindB(item.LevelFcL);
									item.LeveldbR = item.LeveldbL;
								}
								else if (cursor.part.FadeInFlag >= 0 && cursor.part.FadeOutFlag >= 0)
								{
									// When both fade flags are non-negative, the part carries
									// short fades stored as curve, cut and frame count. The level
									// is the mean of both sides: 32768 and 16384 give 0.75.
									Fade aFade = new Fade();
									aFade.Id = MapFadeToInternalId(null, cursor.part.FadeInLength);
									aFade.CutMillis = cursor.part.FadeInCut;
									aFade.FrameCount = cursor.part.FadeInFrames;
									aFade.MixGaindb = 0;
									item.FadeIn = aFade;

									aFade = new Fade();
									aFade.Id = MapFadeToInternalId(null, cursor.part.FadeOutCurve);
									aFade.CutMillis = cursor.part.FadeOutCut;
									aFade.FrameCount = cursor.part.FadeOutFrames;
									aFade.MixGaindb = 0;
									item.FadeOut = aFade;

									item.LevelFcL = (cursor.part.LevelLeft + cursor.part.LevelRight) / 2d / 32768d;
									item.LevelFcR = item.LevelFcL;
									item.LeveldbL = AudioCalculations.GetGaindB(item.LevelFcL);
									item.LeveldbR = item.LeveldbL;
								}
								else if (cursor.part.FadeInFlag >= 0 && cursor.part.FadeOutFlag < 0)
								{
									Fade aFade = new Fade();
									aFade.Id = MapFadeToInternalId(null, cursor.part.FadeInLength);
									aFade.CutMillis = cursor.part.FadeInCut;
									aFade.FrameCount = cursor.part.FadeInFrames;
									aFade.MixGaindb = 0;
									item.FadeIn = aFade;

									item.LevelFcL = cursor.part.LevelRight / 32768d;
									item.LevelFcR = item.LevelFcL;
									item.LeveldbL = AudioCalculations.GetGaindB(item.LevelFcL);
									item.LeveldbR = item.LeveldbL;
								}
								else if (cursor.part.FadeInFlag < 0 && cursor.part.FadeOutFlag > 0)
								{
									Fade aFade = new Fade();
									aFade.Id = MapFadeToInternalId(null, cursor.part.FadeOutCurve);
									aFade.CutMillis = cursor.part.FadeOutCut;
									aFade.FrameCount = cursor.part.FadeOutFrames;
									aFade.MixGaindb = 0;
									item.FadeOut = aFade;

									item.LevelFcL = cursor.part.LevelLeft / 32768d;
									item.LevelFcR = item.LevelFcL;
									item.LeveldbL = AudioCalculations.GetGaindB(item.LevelFcL);
									item.LeveldbR = item.LeveldbL;
								}
								else
								{
									// With no fades, the level is the mean of the two sides.
									item.LevelFcL = (cursor.part.LevelLeft + cursor.part.LevelRight) / 2d / 32768d;
									item.LevelFcR = item.LevelFcL;
									item.LeveldbL = AudioCalculations.GetGaindB(item.LevelFcL);
									item.LeveldbR = item.LeveldbL;
								}
								// MaxClipGain keeps the highest clip level in dB seen during the
								// load.
								if (item.LeveldbL > MaxClipGain)
									MaxClipGain = item.LeveldbL;

								// The clip is added to both the track's list and the project's
								// list.
								aTrack.AddClip(item);
								this.AddClip(item);
							}
							else if (((cursor.part.Kind == 20)) && cursor.part.SourceFileId < nrOfClips)
							{
								// Kind 20 parts refer to effect files that hold volume and pan
								// curves; their points are read now and placed later. With
								// descriptor entries, the part's TrackNumber selects the entry by
								// SourceId. A stereo entry (SourceKind 2) makes every point apply
								// to the next track as well.
								if (this.sourceEntries.Count > 0)
								{
									for (int i = 0; i < this.sourceEntries.Count; i++)
									{
										if (this.sourceEntries[i].SourceId == cursor.part.TrackNumber)
										{
											bool tmpIsLeftRight = false;

											for (int j = 0; j < stampedFiles.Count; j++)
											{
												StampedFile fad = stampedFiles[j];

												// Only a stamped file whose Kind is 20 is used. Kind
												// comes from a take file's header, or from the
												// branch below.
												if (fad.FileIndex == cursor.part.SourceFileId && fad.Kind == 20)
												{
													if (this.sourceEntries[i].SourceKind == 2)
													{
														tmpIsLeftRight = true;
													}
													else
													{
														tmpIsLeftRight = false;
													}

													this.ReadEffectMixPoints(
																fad.Info.FilePath,
																fad.Stamp,
																cursor.part.TrackNumber,
																cursor.part.EditInSamples,
																cursor.part.SourceInSamples,
																tmpIsLeftRight);
													break;
												}
											}

											break;
										}
									}
								}
								else
								{
									// Without descriptor entries, the effect file's header is read
									// and appended as a new stamped file. Find then returns the
									// first stamped file whose FileIndex equals SourceFileId; it
									// is marked as kind 20 before its points are read.
									String aPath = this.GetFolePath(cursor.part.SourceFileId);
									this.AddTakeFile(aPath);

									if (match == null)
									{
										match = cursor.MatchesSourceIdAlt;
									}
									StampedFile fad = stampedFiles.Find(match);

									if (fad != null)
									{
										fad.Kind = 0x14;
										this.ReadEffectMixPoints(fad.Info.FilePath, fad.Stamp, cursor.part.TrackNumber, cursor.part.EditInSamples, cursor.part.SourceInSamples, false);
										// This ends the walk of the current slot's chain.
										break;
									}
								}
							}

							// Moves to the next part in the chain. A NextIndex of -1, or one past
							// the list, ends the slot.
							if (cursor.part.NextIndex != -1 && cursor.part.NextIndex < parts.Count)
								cursor.part = this.parts[cursor.part.NextIndex];
							else
								break;
						}
					}
				}
				
        //
        // Volume / Gain Paramters
        //
        foreach (MixPoint aCtrl in this.mixPoints)
				{
					// Mix points go only to tracks that exist after the walk. Type 1 becomes a
					// volume point and type 2 a pan point; any other type is dropped.
					Track tTrack = this.FindTrackByNr(aCtrl.TrackNr);
					if (tTrack != null)
					{
						if (aCtrl.MixType == 1)
						{
							VolumePoint aVolumePoint = new VolumePoint();
							aVolumePoint.MixType = aCtrl.MixType;
							aVolumePoint.Value = aCtrl.Value;
							aVolumePoint.MixPositionInSamples = aCtrl.PositionSamples;
							// Only the sample position is set; the millisecond position stays 0.
							aVolumePoint.MixPositionInMsec = 0;
							tTrack.VolumePointList.Add(aVolumePoint);
							
							if (aVolumePoint.Value > MaxVolGain)
								MaxVolGain = aVolumePoint.Value;
						}
						else if (aCtrl.MixType == 2)
						{
							PanPoint aPanPoint = new PanPoint();
							aPanPoint.MixType = aCtrl.MixType;
							aPanPoint.Value = aCtrl.Value;
							aPanPoint.MixPositionInSamples = aCtrl.PositionSamples;
							aPanPoint.MixPositionInMsec = 0;
							tTrack.PanPointList.Add(aPanPoint);
						}
					}
				}

				// num16 stays 0 when no clip was created.
				EditInFirstSamples = num16;
				EditInFirst = EditInFirstSamples / SampleRate * 1000d;
				// Sorting and the first/last event calculation need every clip in place, so they
				// run last.
				this.SortEverything();
				this.CalculateFirstAndLastEvent();
				
				if (nrMutedParts > 0)
				{
					this.Fire_WriteLog(this, "Muted Parts found " + nrMutedParts + " ... ", false);
				}
				if (this.nrUnassignedParts > 0)
				{
					this.Fire_WriteLog(this, "Parts without Track assignment found " + nrUnassignedParts + " ... ", false);
				}
				return true;
			}
			catch (FileNotFoundException ex)
			{
				// Both handlers log the exception and return false, and the finally block closes
				// the reader.
				this.Fire_WriteLog(this, "Division, OpenLocationFile; " + ex, false);
				return false;
			}
			catch (Exception ex)
			{
				this.Fire_WriteLog(this, "Soundscape, Load File Exception: " + ex, false);
				return false;
			}
			finally
			{
				if (binaryReader != null)
					binaryReader.Close();
			}
		}

		private struct FileHeader
		{
			public char[] Magic;
			public long DataSize;
			public byte FlagA;
			public byte FlagB;
			public byte FlagC;
			public long DataOffset;
			public byte[] Payload;
		}

		/// <summary>
		/// Title and comment read from a take file's header, together with the file's full path.
		/// </summary>
		private struct SoundFileInfo
		{
			public long Size;
			public string Title;
			public string Comment;
			public string FilePath;
		}

		/// <summary>
		/// A file known by its 8-byte stamp. FileIndex is its position in the file section, or -1
		/// until one is assigned. Kind is read from offset 250 of a take file, and Sequence comes
		/// from the file's name.
		/// </summary>
		private class StampedFile
		{
			public int FileIndex;
			public SSCStamp Stamp;
			public int Kind;
			public Soundscapev6x.SoundFileInfo Info;
			public int Sequence;
		}

		/// <summary>
		/// One 88-byte marker slot as WriteArrangement writes it: the time, a 64-character name,
		/// four reserved ints, and the slot of the next marker or -1.
		/// </summary>
		private class MarkerEntry
		{
			public int Time;
			public string Name;
			public int ReservedA;
			public int ReservedB;
			public int ReservedC;
			public int ReservedD;
			public int NextIndex;
		}

		/// <summary>
		/// A part to be written, together with its sort key. Position is the timeline start in
		/// samples, and TrackIndex is the zero-based slot.
		/// </summary>
		private class EventRecord : IComparable<Soundscapev6x.EventRecord>
		{
			public short Index;
			public short TrackIndex;
			public double Position;
			public Soundscapev6x.PartRecord Part;

			/// <summary>
			/// Orders by position, then by slot. Events at 1000 on slot 5 and at 1000 on slot 2 put
			/// slot 2 first, and an event at 500 comes before both.
			/// </summary>
			public int CompareTo(Soundscapev6x.EventRecord other)
			{
				int num = 0;
				if (this.Position == other.Position)
					num = this.TrackIndex.CompareTo(other.TrackIndex);
				else
					num = this.Position.CompareTo(other.Position);
				return num;
			}
		}

		/// <summary>
		/// A mutable holder of the current part, so the Find predicates bound to it see the part in
		/// hand at the moment they are called.
		/// </summary>
		private sealed class PartCursor
		{
			public Soundscapev6x.PartRecord part;

			/// <summary>
			/// Both predicates match a stamped file whose FileIndex equals the current part's
			/// SourceFileId.
			/// </summary>
			public bool MatchesSourceId(Soundscapev6x.StampedFile p)
			{
				return p.FileIndex == part.SourceFileId;
			}

			public bool MatchesSourceIdAlt(Soundscapev6x.StampedFile p)
			{
				return p.FileIndex == part.SourceFileId;
			}
		}

		/// <summary>
		/// Matches a stamped file whose eight stamp bytes all equal the given stamp.
		/// </summary>
		private sealed class StampMatcher
		{
			public SSCStamp stamp;

			public bool MatchesStamp(Soundscapev6x.StampedFile t)
			{
				return t.Stamp.day == stamp.day && t.Stamp.month == stamp.month && t.Stamp.year == stamp.year && t.Stamp.hour == stamp.hour && t.Stamp.min == stamp.min && t.Stamp.sec == stamp.sec && t.Stamp.tick == stamp.tick && stamp.xtra == t.Stamp.xtra;
			}
		}

		/// <summary>
		/// MixType 1 is volume, with Value as a linear gain where 32768 in the file means 1.0.
		/// MixType 2 is pan, with Value from 0 to 2 and stored 64 mapped to 1.
		/// </summary>
		private struct MixPoint
		{
			public int TrackNr;
			public int MixType;
			public long PositionSamples;
			public double Value;
		}

		/// <summary>
		/// A descriptor entry. SourceId counts from 1 and is matched against an effect part's
		/// TrackNumber; SourceKind 2 marks one side of a stereo pair.
		/// </summary>
		private struct SourceEntry
		{
			public int SourceId;
			public int Flags;
			public string FileName;
			public byte SourceKind;
		}

		/// <summary>
		/// An effect track created during Save: the number of the audio track it serves and the
		/// stamp shared by its .eff file and the file section.
		/// </summary>
		private class TrackHeader
		{
			public int TrackNr;
			public SSCStamp Stamp;
		}
        
		/// <summary>
		/// A 12-byte node of the path tree. Kind is 0 for a root folder, 1 for a nested folder and
		/// 2 for a file, as the Add methods set it. NextIndex points to the parent folder or is -1,
		/// and Offset points into stringPool.
		/// </summary>
		private struct StringNode
		{
			public int Kind;
			public int NextIndex;
			public int Offset;
		}

		/// <summary>
		/// The 128-byte part record, with fields in file order. Levels use 32768 for 1.0, NextIndex
		/// chains the parts of one slot with -1 ending the chain, and the fade flags are -1 when
		/// unused. After LinkEvents, FadeInFlag and FadeOutFlag hold the index of the crossfade
		/// partner.
		/// </summary>
		private struct PartRecord
		{
			public int EditInSamples;
			public string Name;
			public int Flags;
			public int TrackNumber;
			public byte FadeInCurve;
			public byte FadeInLength;
			public byte FadeOutCurve;
			public byte FadeOutLength;
			public int LevelLeft;
			public int LevelRight;
			public int SourceFileId;
			public int SourceInSamples;
			public int DurationSamples;
			public short Kind;
			public short Subtype;
			public short GroupId;
			public short Layer;
			public short FadeInFlag;
			public byte FadeInCut;
			public byte FadeInFrames;
			public short FadeOutFlag;
			public byte FadeOutCut;
			public byte FadeOutFrames;
			public int ReservedA;
			public int ReservedB;
			public int NextIndex;
		}

		// Utility Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetFolePath(int anIndex)
		{
			// Returns null when no file section was read or the index is out of range.
			if (fileNodes == null || anIndex >= fileNodes.Count || anIndex < 0)
				return null;

			// Starts from the file's own name and moves up through its parent folders, putting
			// each folder name with its NUL in front. Example: file kick.wav under Audio under
			// root C: grows to Audio NUL kick.wav, then to C: NUL Audio NUL kick.wav. With NULs
			// turned into separators, this gives C:\Audio\kick.wav on Windows.
			string str = this.stringPool.Substring(this.fileNodes[anIndex].Offset);
			string path = str.Remove(str.IndexOf('\0'));
			int num = this.fileNodes[anIndex].NextIndex;
			int depth = 0;
			// The depth counter, bounded by the folder count, ends a cyclic chain.
			while (num != -1 && depth++ < this.folderNodes.Count)
			{
				string str3 = this.stringPool.Substring(this.folderNodes[num].Offset);
				int index = str3.IndexOf('\0');
				str3 = str3.Remove(index + 1);
				path = path.Insert(0, str3);
				num = this.folderNodes[num].NextIndex;
			}
			path = path.Replace('\0', Path.DirectorySeparatorChar);
			return path;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadDescriptorFile(string aPath)
		{
			// Reads the optional descriptor into sourceEntries. A wrong magic returns quietly; a
			// read error is logged and keeps the entries read so far.
			int num = 0;
			FileStream fileStream = File.OpenRead(aPath);
			if (fileStream != null)
			{
				try
				{
					BinaryReader reader = new BinaryReader(fileStream);
					reader.BaseStream.Position = 0;
					char[] chars = Encoding.UTF8.GetChars(reader.ReadBytes(4));
					string str = new string(chars);
					// The first four bytes must read HDR followed by a NUL, compared without
					// regard to case.
					if (!str.ToUpper().Equals("HDR\0"))
						return;
					// The entry count sits at offset 40, and the entries start at offset 60.
					reader.BaseStream.Position = 40;
					num = reader.ReadInt32();
					reader.BaseStream.Position = 60;
					for (int i = 0; i < num; i++)
					{
						SourceEntry item = new SourceEntry();
						item.SourceKind = 1;
						item.Flags = reader.ReadInt32();
						chars = Encoding.UTF8.GetChars(reader.ReadBytes(0x40));
						item.FileName = new string(chars);
						int index = item.FileName.IndexOf('\0');
						if (index > -1)
							item.FileName = item.FileName.Remove(index);
						int num4 = reader.ReadInt32();
						reader.ReadBytes(0x10);
						// Each entry has num4 sub-records of variable length, and only their type
						// is kept; two listed type values mark the entry as stereo. Each
						// sub-record carries its own payload length and a count of 32-byte items,
						// both of which are skipped.
						for (int j = 0; j < num4; j++)
						{
							int num7 = reader.ReadInt32();
							if ((num7 == 0xca) || (num7 == 0x386))
							{
								item.SourceKind = 2;
							}
							reader.ReadInt32();
							reader.ReadInt32();
							reader.ReadInt32();
							reader.ReadInt32();
							reader.ReadInt32();
							int count = reader.ReadInt32();
							int num9 = reader.ReadInt32();
							reader.ReadInt32();
							reader.ReadBytes(8);
							// The skip is clamped to the bytes left in the file.
							reader.ReadBytes((int)Math.Min(count, reader.BaseStream.Length - reader.BaseStream.Position));
							for (int k = 0; k < num9; k++)
							{
								reader.ReadInt32();
								reader.ReadInt32();
								reader.ReadBytes(0x18);
							}
						}
						// SourceId is one more than the number of entries so far. An empty name
						// becomes PGM- plus two digits, such as PGM-03.
						item.SourceId = this.sourceEntries.Count + 1;
						if (item.FileName == string.Empty)
							item.FileName = "PGM-" + string.Format("{0:00}", item.SourceId);
						// A stereo entry becomes two entries: the right one, numbered one higher,
						// is added first and the left one after it. Example: a first entry Mix
						// gives Mix R with id 2 at index 0 and Mix L with id 1 at index 1; the
						// next entry gets id 3.
						if (item.SourceKind == 2)
						{
							SourceEntry rightEntry = new SourceEntry();
							rightEntry.FileName = item.FileName;
							rightEntry.FileName += " R";
							item.FileName += " L";
							rightEntry.SourceId = this.sourceEntries.Count + 2;
							rightEntry.SourceKind = 2;
							rightEntry.Flags = item.Flags;
							this.sourceEntries.Add(rightEntry);
						}
						this.sourceEntries.Add(item);
					}
				}
				catch (Exception exception)
				{
					this.Fire_WriteLog(this, "Error reading sidecar descriptor file from: " + aPath, true);
					this.Fire_WriteLog(this, exception.Message, true);
				}
				finally
				{
					fileStream.Close();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadTakeFileInfo(string aPath)
		{
			// Reads a take file's header into the stamped file with the same stamp, adding one
			// with FileIndex -1 if none matches. Files not starting with SSC/120 are left alone,
			// and any error is logged.
			try
			{
				FileInfo aFileInfo = new FileInfo(aPath);
				if (aFileInfo.Exists)
				{
					string str = aFileInfo.Name.Substring(aFileInfo.Name.IndexOf("_") + 1);

					BinaryReader binaryReader = new BinaryReader(aFileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read));
					binaryReader.BaseStream.Position = 0;
					char[] chars = Encoding.UTF8.GetChars(binaryReader.ReadBytes(8));
					string str2 = new string(chars);
					if (str2.StartsWith("SSC/120"))
					{
						StampMatcher matcher = new StampMatcher();
						// The 8-byte stamp sits at offset 216, after the version, the 64-byte
						// title, the 128-byte comment and two 8-byte times.
						binaryReader.BaseStream.Position = 0xd8;
						matcher.stamp = default(SSCStamp);
						matcher.stamp.day = binaryReader.ReadByte();
						matcher.stamp.month = binaryReader.ReadByte();
						matcher.stamp.year = binaryReader.ReadByte();
						matcher.stamp.hour = binaryReader.ReadByte();
						matcher.stamp.min = binaryReader.ReadByte();
						matcher.stamp.sec = binaryReader.ReadByte();
						matcher.stamp.tick = binaryReader.ReadByte();
						matcher.stamp.xtra = binaryReader.ReadByte();
						StampedFile tmpFad = this.stampedFiles.Find(matcher.MatchesStamp);

						if (tmpFad == null)
						{
							tmpFad = new StampedFile();
							tmpFad.Stamp = matcher.stamp;
							tmpFad.FileIndex = -1;
							this.stampedFiles.Add(tmpFad);
						}

						SoundFileInfo tmpIfa = new SoundFileInfo();
						tmpIfa.FilePath = aFileInfo.FullName;

						binaryReader.BaseStream.Position = 0x8;
						chars = Encoding.UTF8.GetChars(binaryReader.ReadBytes(0x40));
						String str3 = new string(chars);
						if (str3.IndexOf('\0') > -1)
							str3 = str3.Remove(str3.IndexOf('\0'));
						tmpIfa.Title = str3;
						chars = Encoding.UTF8.GetChars(binaryReader.ReadBytes(0x80));
						String str4 = new string(chars);
						if (str4.IndexOf('\0') > -1)
							str4 = str4.Remove(str4.IndexOf('\0'));
						tmpIfa.Comment = str4;

						tmpFad.Info = tmpIfa;
						// The Kind int at offset 250 is the value that Load's effect branch
						// compares with 20.
						binaryReader.BaseStream.Position = 0xfa;
						tmpFad.Kind = binaryReader.ReadInt32();

						binaryReader.Close();

						// When the name contains CASTANets_LL in any case, Sequence is the digit
						// second from the end of the text after the first underscore; otherwise it
						// is 0. Example: take_CASTANets_LL42 gives 4.
						if (aFileInfo.Name.ToUpper().Contains("CASTANets_LL".ToUpper()))
						{
							if (str.Length > 4)
							{
								String str5 = str.Substring(str.Length - 2, 1);
								int tmpIntValue;
								if (int.TryParse(str5, out tmpIntValue))
									tmpFad.Sequence = tmpIntValue;
								else
									tmpFad.Sequence = 0;
							}
							else
							{
								tmpFad.Sequence = 0;
							}
						}
						else
						{
							tmpFad.Sequence = 0;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, ex.Message, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddTakeFile(string aPath)
		{
			// Works like ReadTakeFileInfo but always appends a new stamped file, whose FileIndex
			// becomes its position in stampedFiles. Errors are logged.
			try
			{
				FileInfo aFileInfo = new FileInfo(aPath);
				string str = aFileInfo.Name.Substring(aFileInfo.Name.IndexOf("_") + 1);

				BinaryReader binaryReader = new BinaryReader(aFileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read));
				binaryReader.BaseStream.Position = 0;
				char[] chars = Encoding.UTF8.GetChars(binaryReader.ReadBytes(8));
				string str2 = new string(chars);
				if (str2.StartsWith("SSC/120"))
				{
					binaryReader.BaseStream.Position = 0xd8;
					SSCStamp sSCStamp;
					sSCStamp.day = binaryReader.ReadByte();
					sSCStamp.month = binaryReader.ReadByte();
					sSCStamp.year = binaryReader.ReadByte();
					sSCStamp.hour = binaryReader.ReadByte();
					sSCStamp.min = binaryReader.ReadByte();
					sSCStamp.sec = binaryReader.ReadByte();
					sSCStamp.tick = binaryReader.ReadByte();
					sSCStamp.xtra = binaryReader.ReadByte();
					StampedFile item = new StampedFile();
					item.Stamp = sSCStamp;
					item.FileIndex = -1;

					SoundFileInfo ssBackupFile = new SoundFileInfo();
					ssBackupFile.FilePath = aFileInfo.FullName;
					
					binaryReader.BaseStream.Position = 8;
					chars = Encoding.UTF8.GetChars(binaryReader.ReadBytes(0x40));
					String str3 = new string(chars);
					if (str3.IndexOf('\0') > -1)
						str3 = str3.Remove(str3.IndexOf('\0'));
					ssBackupFile.Title = str3;
					chars = Encoding.UTF8.GetChars(binaryReader.ReadBytes(0x80));
					String str4 = new string(chars);
					if (str4.IndexOf('\0') > -1)
						str4 = str4.Remove(str4.IndexOf('\0'));
					ssBackupFile.Comment = str4;

					item.Info = ssBackupFile;
					binaryReader.BaseStream.Position = 0xfa;
					item.Kind = binaryReader.ReadInt32();
					binaryReader.Close();

					item.FileIndex = this.stampedFiles.Count;
					this.stampedFiles.Add(item);
				}
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadEffectMixPoints(string path, SSCStamp speSStamp, int trackNr, long clip_timeEvent, long clip_posSource, bool isLeftRight)
		{
			// Reads one effect file's control points into mixPoints, shifted to the part's
			// timeline position. The file is used only if its first 8 bytes contain SSC/125 and it
			// carries the same stamp as its file-section entry. An error is logged and ends
			// reading this file.
			string str = string.Empty;
			int num = 0;
			double num2 = 0;
			int num3 = 0;
			int num4 = 0;
			int num5 = 0;
			int num6 = -1;
			int num7 = -1;
			try
			{
				char[] chars;
				MemoryStream aStream = LoadFileIntoMemory(path);
				BinaryReader binaryReader = new BinaryReader(aStream);
				chars = Encoding.UTF8.GetChars(binaryReader.ReadBytes(8));
				str = new string(chars);
				if (str.ToUpper().IndexOf("SSC/125") > -1)
				{
					binaryReader.BaseStream.Position = 0xd8;
					SSCStamp sSCStamp;
					sSCStamp.day = binaryReader.ReadByte();
					sSCStamp.month = binaryReader.ReadByte();
					sSCStamp.year = binaryReader.ReadByte();
					sSCStamp.hour = binaryReader.ReadByte();
					sSCStamp.min = binaryReader.ReadByte();
					sSCStamp.sec = binaryReader.ReadByte();
					sSCStamp.tick = binaryReader.ReadByte();
					sSCStamp.xtra = binaryReader.ReadByte();
					if ((((sSCStamp.day == speSStamp.day) && (sSCStamp.month == speSStamp.month)) && ((sSCStamp.year == speSStamp.year) && (sSCStamp.hour == speSStamp.hour))) && ((((sSCStamp.min == speSStamp.min) && (sSCStamp.sec == speSStamp.sec)) && (sSCStamp.tick == speSStamp.tick)) && (sSCStamp.xtra == speSStamp.xtra)))
					{
						// Skips the header fields in the order WriteEffectFile writes them, up to
						// the block count num3 and the record count num4.
						binaryReader.BaseStream.Position = 8;
						chars = Encoding.UTF8.GetChars(binaryReader.ReadBytes(0x40));
						chars = Encoding.UTF8.GetChars(binaryReader.ReadBytes(0x80));
						num2 = binaryReader.ReadDouble();
						num2 = binaryReader.ReadDouble();
						binaryReader.ReadBytes(8);
						binaryReader.ReadBytes(8);
						num = binaryReader.ReadInt32();
						num = binaryReader.ReadInt32();
						num = binaryReader.ReadInt32();
						binaryReader.ReadBytes(6);
						num = binaryReader.ReadInt32();
						num = binaryReader.ReadInt32();
						num = binaryReader.ReadInt32();
						num3 = binaryReader.ReadInt32();
						num4 = binaryReader.ReadInt32();
						binaryReader.ReadBytes(0xf8);
						binaryReader.ReadInt32();
						// Each control block is 3 ints, a type, an int, a 64-byte string, 3 ints,
						// a 64-byte name, 3 ints and 84 bytes. The type's hundreds digit is kept
						// in num5, so the 901 that WriteEffectFile writes gives 9.
						for (int i = 0; i < num3; i++)
						{
							binaryReader.ReadInt32();
							binaryReader.ReadInt32();
							binaryReader.ReadInt32();
							num = binaryReader.ReadInt32();
							if (num >= 900)
							{
								num5 = 9;
							}
							else if (num >= 800)
							{
								num5 = 8;
							}
							else if (num >= 700)
							{
								num5 = 7;
							}
							else if (num >= 600)
							{
								num5 = 6;
							}
							else if (num >= 500)
							{
								num5 = 5;
							}
							else if (num >= 400)
							{
								num5 = 4;
							}
							else if (num >= 300)
							{
								num5 = 3;
							}
							else if (num >= 200)
							{
								num5 = 2;
							}
							else if (num >= 100)
							{
								num5 = 1;
							}
							binaryReader.ReadInt32();
							chars = Encoding.UTF8.GetChars(binaryReader.ReadBytes(0x40));
							binaryReader.ReadInt32();
							binaryReader.ReadInt32();
							binaryReader.ReadInt32();
							chars = Encoding.UTF8.GetChars(binaryReader.ReadBytes(0x40));

							str = new string(chars);
							// Names are checked for blocks in the 900 range, and for 600-range
							// blocks while no left block has been found. A matching block's
							// position becomes the tag that marks its records.
							if ((num5 == 6 && num6 == -1) || num5 == 9)
							{
                if (str.ToUpper().Contains("LeftGainSplineData".ToUpper()))
						      num6 = i;
                else if (str.ToUpper().Contains("RightGainSplineData".ToUpper()))
						      num7 = i;

							}
							binaryReader.ReadInt32();
							binaryReader.ReadInt32();
							num = binaryReader.ReadInt32();
							binaryReader.ReadBytes(0x24);
							binaryReader.ReadBytes(0x30);
						}
						// Each record is 4 ints: tag, source position, value and one more int.
						// Records that lie before the part's source start are skipped.
						for (int j = 0; j < num4; j++)
						{
							num = binaryReader.ReadInt32();
							if (num == num6)
							{
								num = binaryReader.ReadInt32();
								if (num >= clip_posSource)
								{
									MixPoint item = new MixPoint();
									item.MixType = 1;
									item.TrackNr = trackNr;
									// Turns a source position into a timeline position: a point at
									// 48000, in a part starting at source 12000 and timeline
									// 96000, lands at 132000. The value is a linear gain, so 16384
									// gives 0.5.
									item.PositionSamples = ((num - clip_posSource) + clip_timeEvent);
									num = binaryReader.ReadInt32();
									item.Value = num / 32768d;
									this.mixPoints.Add(item);
									// For a stereo descriptor entry, each point is copied to the
									// next track number.
									if (isLeftRight)
									{
										MixPoint item2 = new MixPoint();
										item2.Value = item.Value;
										item2.MixType = item.MixType;
										item2.PositionSamples = item.PositionSamples;
										item2.TrackNr = item.TrackNr + 1;
										this.mixPoints.Add(item2);
									}
								}
								else
								{
									binaryReader.ReadInt32();
								}
								binaryReader.ReadInt32();
							}
							else if (num == num7)
							{
								num = binaryReader.ReadInt32();
								if (num >= clip_posSource)
								{
									MixPoint item3 = new MixPoint();
									item3.MixType = 2;
									item3.TrackNr = trackNr;
									item3.PositionSamples = ((num - clip_posSource) + clip_timeEvent);
									num = binaryReader.ReadInt32();
									// Maps stored pan 0..128 to 2..0, with 64 giving 1: 32 gives
									// 1.5 and 96 gives 0.5. Results are clamped to 0..2, and
									// MapInternalPanIdToPan does the reverse.
									if (num < 0x40)
									{
										num2 = 2d - (num / 64d);
										if (num2 > 2)
											num2 = 2;
									}
									else if (num > 0x40)
									{
										num2 = 1d - ((num - 64d) / 64d);
										if (num2 < 0)
											num2 = 0;
									}
									else
										num2 = 1;
									item3.Value = num2;
									this.mixPoints.Add(item3);
									if (isLeftRight)
									{
										MixPoint item4 = new MixPoint();
										item4.Value = item3.Value;
										item4.MixType = item3.MixType;
										item4.PositionSamples = item3.PositionSamples;
										item4.TrackNr = item3.TrackNr + 1;
										this.mixPoints.Add(item4);
									}
								}
								else
								{
									binaryReader.ReadInt32();
								}
								binaryReader.ReadInt32();
							}
							else
							{
								// Records of other blocks are skipped whole.
								binaryReader.ReadInt32();
								binaryReader.ReadInt32();
								binaryReader.ReadInt32();
							}
						}
					}
				}
				binaryReader.Close();
				aStream.Close();
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

        #region Save new File

        //
        // Mapping
        //
        [MethodImpl(MethodImplOptions.NoInlining)]
		protected override int MapFadeToInternalId(String aFormat, double aParameter)
		{
			// Maps a stored curve number from 0 to 7 to an internal fade id; any other value gives
			// 0. MapFadeTypeToShape maps the ids back: 1 becomes 33 and returns as 1, 2 becomes 13
			// and returns as 2, and so on.
			switch (System.Convert.ToInt32(aParameter))
			{
				case 0:
						return 0;
				case 1:
						return 33;
				case 2:
						return 13;
				case 3:
						return 23;
				case 4:
						return 14;
				case 5:
						return 24;
				case 6:
						return 16;
				case 7:
						return 26;
				default:
					return 0;
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected int MapInternalIdToFrameRate()
		{
			// Reverses Load's code table for FrameRateId 0, 1 and 3 to 7. Every other id,
			// including -1, is written as code 25, which Load reads back as id 3.
			int tmpFrameRateId = 0;

			switch (this.FrameRateId)
			{
				case 0:
						tmpFrameRateId = 23;
						break;
				case 1:
						tmpFrameRateId = 24;
						break;
				case 3:
						tmpFrameRateId = 25;
						break;
				case 4:
						tmpFrameRateId = 28;
						break;
				case 5:
						tmpFrameRateId = 29;
						break;
				case 6:
						tmpFrameRateId = 30;
						break;
				case 7:
						tmpFrameRateId = 31;
						break;
				default:
						tmpFrameRateId = 25;
						break;
			}
			return tmpFrameRateId;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected int MapInternalPanIdToPan(double anID)
		{
			// Maps pan 0..2 to stored 128..0, with 1 giving 64: 0.5 gives 96 and 1.5 gives 32. The
			// result is clamped to 0..128.
			int panID = 0;
			if (anID == 0)
				panID = 128;
			else if (anID == 1)
				panID = 64;
			else if (anID == 2)
				panID = 0;
			else if (anID < 1)
				panID = 128 - Convert.ToInt32(64 * anID);
			else if (anID > 1)
				panID = 64 - Convert.ToInt32(64 * (anID - 1));

			if (panID < 0)
				panID = 0;
			if (panID > 128)
				panID = 128;

			return panID;
		}
		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Boolean Save(String aFolder, String aFileName)
		{
			// Writes the model as a version-3 arrangement under aFolder, adding the extension when
			// it is missing. Any exception is logged and returns false. BuildAutomationEvents
			// writes the .eff files along the way.
			this.Folder = aFolder;

			if (!aFileName.EndsWith(FileTypesHelper.VasoExtensionFileNameV3))
			{
				aFileName = aFileName + FileTypesHelper.VasoExtensionFileNameV3;
			}
			this.FileName = aFileName;
			// Save-side state is fresh on each call.
			this.trackHeaders = new List<TrackHeader>();
			this.events = new List<EventRecord>();
			// Save always writes the version-3 layout.
			this.trackSlotCount = 1024;
			this.muteTrackOffset = 512;
			// Sized after trackSlotCount is set, since LinkEvents indexes it by slot.
			this.trackFirstEvent = new int[this.trackSlotCount];

			MemoryStream memoryStream = null;
			BinaryWriter writer = null;
			Stream stream = null;
			try
			{
				// Order matters. All clip and automation events must exist before the sort, the
				// sort fixes each event's index, LinkEvents turns those indices into chains and
				// slot heads, and WriteArrangement writes them out.
				this.BuildClipEvents();
				this.BuildAutomationEvents();
				this.events.Sort();
				this.LinkEvents();
				// The arrangement is built in memory first, so the file is created only after
				// WriteArrangement has succeeded.
				memoryStream = new MemoryStream();
				writer = new BinaryWriter(memoryStream, Encoding.UTF8);
				this.WriteArrangement(writer);
				String completeFilePath = Path.Combine(aFolder, aFileName);
				stream = File.Create(completeFilePath);
				memoryStream.WriteTo(stream);
				return true;
			}
			catch (Exception ex)
			{
				Fire_WriteLog(this, ex.Message, true);
				return false;
			}
			finally
			{
				if (memoryStream != null)
					memoryStream.Close();
				if (writer != null)
					writer.Close();
				if (stream != null)
					stream.Close();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private byte MapFadeTypeToShape(int typ)
		{
			// Maps an internal fade id to a stored curve number from 0 to 7. Ids outside the
			// listed groups give 0.
			byte shape = 0;
			if (typ == 12 || typ == 13)
				shape = 2;
			else if (typ == 14 || typ == 15)
				shape = 4;
			else if (typ == 16 || typ == 17)
				shape = 6;
			else if (typ == 22 || typ == 23 || typ == 42 || typ == 43)
				shape = 3;
			else if (typ == 24 || typ == 25 || typ == 44 || typ == 45)
				shape = 5;
			else if (typ == 26 || typ == 27 || typ == 46 || typ == 47)
				shape = 7;
			else if (typ >= 32 && typ <= 37)
				shape = 1;
			else
				shape = 0;
			return shape;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void BuildClipEvents()
		{
			// Splits each clip into one to three part records according to its fades. A fade
			// counts as a crossfade when its overlap is positive: crossfades stay inside one part
			// as flags, while plain fades become separate parts. Presence is tested on Millis, and
			// lengths come from Samples. Example: a clip at 0 with 10000 samples and fades of 1000
			// and 2000 gives parts 0-1000, 1000 lasting 7000, and 8000 lasting 2000.
			for (int i = 0; i < this.TrackList.Count; i++)
			{
				Track aTrack = this.TrackList[i];
				for (int j = 0; j < aTrack.ClipList.Count; j++)
				{
					Clip aClip = aTrack.ClipList[j];
					if (aClip.FadeIn.Millis > 0 && aClip.OverlapInMillis <= 0)
					{
						if (aClip.FadeOut.Millis > 0 && aClip.OverlapOutMillis <= 0)
						{
							EventRecord record = this.CreateEvent(aClip, aTrack.Nr);
							this.SetFadeInPart(aClip, ref record);
							this.events.Add(record);

							EventRecord record2 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetBodyBetweenFades(aClip, ref record2);
							this.events.Add(record2);

							EventRecord record3 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetFadeOutPart(aClip, ref record3);
							this.events.Add(record3);
						}
						else if (aClip.FadeOut.Millis > 0 && aClip.OverlapOutMillis > 0)
						{
							EventRecord record4 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetFadeInPart(aClip, ref record4);
							this.events.Add(record4);

							EventRecord record5 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetBodyAfterFadeInWithCrossfadeOut(aClip, ref record5);
							this.events.Add(record5);
						}
						else if (aClip.FadeOut.Millis <= 0)
						{
							EventRecord record6 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetFadeInPart(aClip, ref record6);
							this.events.Add(record6);

							EventRecord record7 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetBodyBetweenFades(aClip, ref record7);
							this.events.Add(record7);
						}
					}
					else if (aClip.FadeIn.Millis > 0 && aClip.OverlapInMillis > 0)
					{
						if (aClip.FadeOut.Millis > 0 && aClip.OverlapOutMillis <= 0)
						{
							EventRecord record8 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetCrossfadeInBeforeFadeOut(aClip, ref record8);
							this.events.Add(record8);

							EventRecord record9 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetFadeOutPart(aClip, ref record9);
							this.events.Add(record9);
						}
						else if (aClip.FadeOut.Millis > 0 && aClip.OverlapOutMillis > 0)
						{
							EventRecord record10 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetCrossfadeBothPart(aClip, ref record10);
							this.events.Add(record10);
						}
						else if (aClip.FadeOut.Millis <= 0)
						{
							EventRecord record11 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetCrossfadeInPart(aClip, ref record11);
							this.events.Add(record11);
						}
					}
					else if (aClip.FadeIn.Millis <= 0)
					{
						if (aClip.FadeOut.Millis > 0 && aClip.OverlapOutMillis <= 0)
						{
							EventRecord record12 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetBodyBeforeFadeOut(aClip, ref record12);
							this.events.Add(record12);

							EventRecord record13 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetFadeOutPart(aClip, ref record13);
							this.events.Add(record13);
						}
						else if (aClip.FadeOut.Millis > 0 && aClip.OverlapOutMillis > 0)
						{
							EventRecord record14 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetCrossfadeOutPart(aClip, ref record14);
							this.events.Add(record14);
						}
						else if (aClip.FadeOut.Millis <= 0)
						{
							EventRecord record15 = this.CreateEvent(aClip, aTrack.Nr);
							this.SetPlainPart(aClip, ref record15);
							this.events.Add(record15);
						}
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void BuildAutomationEvents()
		{
			// Calls AddEffectTrack once a track with more than one volume or pan point has been
			// seen. The two flags are passed on as they stand. Running after BuildClipEvents gives
			// each effect event an index after the clip events.
			bool hasVolPoints = false;
			bool hasPanPoints = false;
			for (int i = 0; i < TrackList.Count; i++)
			{
				Track aTrack = TrackList[i];

				if (aTrack.VolumePointCount > 1)
					hasVolPoints = true;
				if (aTrack.PanPointCount > 1)
					hasPanPoints = true;
				if (hasVolPoints || hasPanPoints)
					this.AddEffectTrack(aTrack, hasVolPoints, hasPanPoints);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LinkEvents()
		{
			// Expects sorted events. It sets each Index to the event's position, records the first
			// event of each slot, and links each event to the next one on its slot through
			// NextIndex. numArray holds the last event seen on each slot.
			int[] numArray = new int[this.trackSlotCount];
			int i = 0;
			for (; i < this.trackSlotCount; i++)
				numArray[i] = -1;
			i = 0;
			for (; i < this.trackSlotCount; i++)
				this.trackFirstEvent[i] = -1;
			for (short j = 0; j < this.events.Count; j ++)
			{
				EventRecord tmpClip = events[(int)j];
				tmpClip.Index = j;
				if (this.trackFirstEvent[(int)tmpClip.TrackIndex] == -1)
				{
					this.trackFirstEvent[(int)tmpClip.TrackIndex] = j;
				}
				else
				{
					this.events[numArray[(int)this.events[(int)j].TrackIndex]].Part.NextIndex = this.events[(int)j].Index;
					// A crossfade-in part is paired with the previous part on its slot. Example:
					// with events 4 and 9 on slot 0 and event 9 having FadeInFlag 1, event 4 gets
					// FadeOutFlag 9 and event 9 gets FadeInFlag 4. The layer then steps 0 to 1, 1
					// to 2 and 2 to 0 from the previous part's layer.
					if (tmpClip.Part.FadeInFlag == 1)
					{
						this.events[numArray[(int)tmpClip.TrackIndex]].Part.FadeOutFlag = tmpClip.Index;
						tmpClip.Part.FadeInFlag = this.events[numArray[(int)tmpClip.TrackIndex]].Index;
						switch (this.events[numArray[(int)tmpClip.TrackIndex]].Part.Layer)
						{
							case 0:
								tmpClip.Part.Layer = 1;
								break;
							case 1:
								tmpClip.Part.Layer = 2;
								break;
							case 2:
								tmpClip.Part.Layer = 0;
								break;
							default:
								tmpClip.Part.Layer = 0;
								break;
						}
					}
				}
				numArray[(int)tmpClip.TrackIndex] = j;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private EventRecord CreateEvent(Clip aClip, int trackNr)
		{
			// Builds the part fields shared by all pieces of a clip. The Set methods then fill in
			// position, length and fades.
			int tmpValue = 0;
			EventRecord aPart = new EventRecord();
			aPart.Part = default(PartRecord);
			// Names are padded to 64 characters, the width of the name field WriteArrangement
			// writes.
			aPart.Part.Name = aClip.Name.PadRight(64, '\0');
			// The flags start from a fixed base value. An L or R channel file adds 2 or 4, and a
			// locked clip adds 16, the bit Load reads as Locked.
			tmpValue = 10330880;
			if (aClip.FileChannel == 'L')
				tmpValue += 2;
			else if (aClip.FileChannel == 'R')
				tmpValue += 4;
			if (aClip.Locked)
				tmpValue += 16;
			aPart.Part.Flags = tmpValue;

			// With a unit size of 16, each further bank of 16 tracks skips 16 slots: track 17
			// lands in slot 33 and track 33 in slot 65. Tracks beyond 80 follow the same
			// pattern.
			if (this.UnitSize == 16)
			{
				if (trackNr >= 1 && trackNr <= 16)
				{
					tmpValue = trackNr;
				}
				else if (trackNr >= 17 && trackNr <= 32)
				{
					tmpValue = trackNr + 16;
				}
				else if (trackNr >= 33 && trackNr <= 48)
				{
					tmpValue = trackNr + 32;
				}
				else if (trackNr >= 49 && trackNr <= 64)
				{
					tmpValue = trackNr + 48;
				}
				else if (trackNr >= 65 && trackNr <= 80)
				{
					tmpValue = trackNr + 64;
				}
				else
				{
					tmpValue = trackNr + 16 * ((trackNr - 1) / 16);
				}
			}
			else if (this.UnitSize == 24)
			{
				if (trackNr >= 1 && trackNr <= 24)
				{
					tmpValue = trackNr;
				}
				else if (trackNr >= 25 && trackNr <= 48)
				{
					tmpValue = trackNr + 8;
				}
				else if (trackNr >= 49 && trackNr <= 72)
				{
					tmpValue = trackNr + 16;
				}
				else if (trackNr >= 73 && trackNr <= 96)
				{
					tmpValue = trackNr + 24;
				}
				else if (trackNr >= 97 && trackNr <= 120)
				{
					tmpValue = trackNr + 32;
				}
				else
				{
					tmpValue = trackNr + 8 * ((trackNr - 1) / 24);
				}
			}
			else
			{
				tmpValue = trackNr;
			}
			// TrackIndex is the zero-based slot. Muting changes only the stored track number, not
			// the slot.
			aPart.TrackIndex = Convert.ToInt16(tmpValue - 1);

			if (aClip.Mute) 
				tmpValue += this.muteTrackOffset;

			// FileId counts from 1, while the stored id counts from 0, matching the position of
			// the file's stamp in the file section.
			aPart.Part.TrackNumber = tmpValue;
			aPart.Part.Kind = 3;
			aPart.Part.SourceFileId = aClip.File.FileId - 1;
			aPart.Part.Subtype = -1;
			aPart.Part.GroupId = 0;
			aPart.Part.Layer = 0;
			aPart.Part.ReservedA = 0;
			aPart.Part.ReservedB = 0;
			aPart.Part.NextIndex = -1;
			// Converts the linear level to a stored level, capped at 32768: 0.5 gives 16384, and
			// 1.2 gives 32768.
			int tmpLevel = Convert.ToInt32(32768 * aClip.LevelFcL);
			if (tmpLevel > 32768)
				tmpLevel = 32768;
			aPart.Part.LevelLeft = tmpLevel;
			aPart.Part.LevelRight = tmpLevel;
			return aPart;
		}		

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetPlainPart(Clip aClip, ref EventRecord aPart)
		{
			// A clip without fades is one part covering the whole clip; the fade flags of -1 are
			// what Load reads as no fade. A value outside the int range makes Convert.ToInt32
			// throw, and the exception is logged, so the record keeps only the fields set so far.
			try
			{
				aPart.Position = aClip.EditInSamples;
				aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
				aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
				aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples);
				aPart.Part.FadeInCurve = 0;
				aPart.Part.FadeInLength = 0;
				aPart.Part.FadeOutCurve = 0;
				aPart.Part.FadeOutLength = 0;
				aPart.Part.FadeInFlag = -1;
				aPart.Part.FadeInCut = 0;
				aPart.Part.FadeInFrames = 255;
				aPart.Part.FadeOutFlag = -1;
				aPart.Part.FadeOutCut = 0;
				aPart.Part.FadeOutFrames = 255;
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetBodyBeforeFadeOut(Clip aClip, ref EventRecord aPart)
		{
			try
			{
				// Covers the clip up to its fade-out. A 10000-sample clip with a 2000-sample
				// fade-out gives a body of 8000, and SetFadeOutPart writes the rest.
				aPart.Position = aClip.EditInSamples;
				aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
				aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
				aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples - aClip.FadeOut.Samples);
				aPart.Part.FadeInCurve = 0;
				aPart.Part.FadeInLength = 0;
				aPart.Part.FadeOutCurve = 0;
				aPart.Part.FadeOutLength = 0;
				aPart.Part.FadeInFlag = -1;
				aPart.Part.FadeInCut = 0;
				aPart.Part.FadeInFrames = 255;
				aPart.Part.FadeOutFlag = -1;
				aPart.Part.FadeOutCut = 0;
				aPart.Part.FadeOutFrames = 255;
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetCrossfadeOutPart(Clip aClip, ref EventRecord aPart)
		{
			try
			{
				// Puts the whole clip in one part, with the fade-out as a crossfade shape and
				// FadeOutFlag 1. LinkEvents replaces that flag with the partner's index when the
				// next part on the slot is a crossfade-in.
				aPart.Position = aClip.EditInSamples;
				aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
				aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
				aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples);
				aPart.Part.FadeInCurve = 0;
				aPart.Part.FadeInLength = 0;
				aPart.Part.FadeOutCurve = this.MapFadeTypeToShape(aClip.FadeOut.Id);
				aPart.Part.FadeOutLength = 0;
				aPart.Part.FadeInFlag = -1;
				aPart.Part.FadeInCut = 0;
				aPart.Part.FadeInFrames = 255;
				aPart.Part.FadeOutFlag = 1;
				aPart.Part.FadeOutCut = 0;
				aPart.Part.FadeOutFrames = 255;
				aPart.Part.Subtype = 1;
				aPart.Part.Layer = 0;
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetBodyWithCrossfadeOut(Clip aClip, ref EventRecord aPart)
		{
			try
			{
				aPart.Position = aClip.EditInSamples + aClip.FadeIn.Samples;
				aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples + aClip.FadeIn.Samples);
				aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples + aClip.FadeIn.Samples);
				aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples - aClip.FadeIn.Samples);
				aPart.Part.FadeInCurve = 0;
				aPart.Part.FadeInLength = 0;
				aPart.Part.FadeOutCurve = this.MapFadeTypeToShape(aClip.FadeOut.Id); 
				aPart.Part.FadeOutLength = 0;
				aPart.Part.FadeInFlag = -1;
				aPart.Part.FadeInCut = 0;
				aPart.Part.FadeInFrames = 255;
				aPart.Part.FadeOutFlag = 1;
				aPart.Part.FadeOutCut = 0;
				aPart.Part.FadeOutFrames = 255;
				aPart.Part.Subtype = 1;
				aPart.Part.Layer = 0;
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetBodyBetweenFades(Clip aClip, ref EventRecord aPart)
		{
			try
			{
				// Starts after the fade-in, both on the timeline and in the source, and leaves out
				// both fade lengths. BuildClipEvents gives a worked split.
				aPart.Position = aClip.EditInSamples + aClip.FadeIn.Samples;
				aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples + aClip.FadeIn.Samples);
				aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples + aClip.FadeIn.Samples);
				aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples - aClip.FadeIn.Samples - aClip.FadeOut.Samples);
				aPart.Part.FadeInCurve = 0;
				aPart.Part.FadeInLength = 0;
				aPart.Part.FadeOutCurve = 0;
				aPart.Part.FadeOutLength = 0;
				aPart.Part.FadeInFlag = -1;
				aPart.Part.FadeInCut = 0;
				aPart.Part.FadeInFrames = 255;
				aPart.Part.FadeOutFlag = -1;
				aPart.Part.FadeOutCut = 0;
				aPart.Part.FadeOutFrames = 255;
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetBodyAfterFadeInWithCrossfadeOut(Clip aClip, ref EventRecord aPart)
		{
			try
			{
				// Runs from the end of the fade-in to the end of the clip and carries the
				// crossfade-out shape. A 10000-sample clip with a 1000-sample fade-in gives a part
				// at 1000 lasting 9000.
				aPart.Position = aClip.EditInSamples + aClip.FadeIn.Samples;
				aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples + aClip.FadeIn.Samples);
				aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples + aClip.FadeIn.Samples);
				aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples - aClip.FadeIn.Samples);
				aPart.Part.FadeInCurve = 0;
				aPart.Part.FadeInLength = 0;
				aPart.Part.FadeOutCurve = this.MapFadeTypeToShape(aClip.FadeOut.Id);
				aPart.Part.FadeOutLength = 0;
				aPart.Part.FadeInFlag = -1;
				aPart.Part.FadeInCut = 0;
				aPart.Part.FadeInFrames = 255;
				aPart.Part.FadeOutFlag = 1;
				aPart.Part.FadeOutCut = 0;
				aPart.Part.FadeOutFrames = 255;
				aPart.Part.Subtype = 1;
				aPart.Part.Layer = 0;
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetCrossfadeInPart(Clip aClip, ref EventRecord aPart)
		{
			try
			{
				// Puts the whole clip in one part, with the crossfade-in shape in FadeInLength and
				// FadeInFlag 1, so LinkEvents pairs it with the previous part on the slot.
				// LinkEvents also replaces layer 1 with a layer derived from that partner.
				aPart.Position = aClip.EditInSamples;
				aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
				aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
				aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples);
				aPart.Part.FadeInCurve = 0;
				aPart.Part.FadeInLength = this.MapFadeTypeToShape(aClip.FadeIn.Id); 
				aPart.Part.FadeOutCurve = 0;
				aPart.Part.FadeOutLength = 0;
				aPart.Part.FadeInFlag = 1;
				aPart.Part.FadeInCut = 0;
				aPart.Part.FadeInFrames = 255;
				aPart.Part.FadeOutFlag = -1;
				aPart.Part.FadeOutCut = 0;
				aPart.Part.FadeOutFrames = 255;
				aPart.Part.Subtype = 0;
				aPart.Part.Layer = 1;
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetCrossfadeInBeforeFadeOut(Clip aClip, ref EventRecord aPart)
		{
			try
			{
				// The crossfade-in piece, running up to the plain fade-out that SetFadeOutPart
				// writes.
				aPart.Position = aClip.EditInSamples;
				aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
				aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
				aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples - aClip.FadeOut.Samples);
				int tmpLevel = Convert.ToInt32(aClip.LevelFcL * 32768);
				aPart.Part.LevelLeft = tmpLevel;
				aPart.Part.LevelRight = tmpLevel;
				aPart.Part.FadeInCurve = 0;
				aPart.Part.FadeInLength = this.MapFadeTypeToShape(aClip.FadeIn.Id); 
				aPart.Part.FadeOutCurve = 0;
				aPart.Part.FadeOutLength = 0;
				aPart.Part.FadeInFlag = 1;
				aPart.Part.FadeInCut = 0;
				aPart.Part.FadeInFrames = 255;
				aPart.Part.FadeOutFlag = -1;
				aPart.Part.FadeOutCut = 0;
				aPart.Part.FadeOutFrames = 255;
				aPart.Part.Subtype = 0;
				aPart.Part.Layer = 1;
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetCrossfadeBothPart(Clip aClip, ref EventRecord aPart)
		{
			try
			{
				// Puts the whole clip in one part with both crossfade shapes and both flags set to
				// 1. LinkEvents replaces FadeInFlag with the previous part's index, and replaces
				// FadeOutFlag when the next part on the slot is a crossfade-in.
				aPart.Position = aClip.EditInSamples;
				aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
				aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
				aPart.Part.DurationSamples = Convert.ToInt32(aClip.DurationSamples);
				aPart.Part.FadeInCurve = 0;
				aPart.Part.FadeInLength = this.MapFadeTypeToShape(aClip.FadeIn.Id); 
				aPart.Part.FadeOutCurve = this.MapFadeTypeToShape(aClip.FadeOut.Id); 
				aPart.Part.FadeOutLength = 0;
				aPart.Part.FadeInFlag = 1;
				aPart.Part.FadeInCut = 0;
				aPart.Part.FadeInFrames = 255;
				aPart.Part.FadeOutFlag = 1;
				aPart.Part.FadeOutCut = 0;
				aPart.Part.FadeOutFrames = 255;
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetFadeInPart(Clip aClip, ref EventRecord aPart)
		{
			try
			{
				// The fade-in piece. LevelLeft 0, with the clip level left on the right side,
				// forms the upward ramp Load reads as a fade-in; the shape goes in FadeInCurve.
				aPart.Position = aClip.EditInSamples;
				aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditInSamples);
				aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceInSamples);
				aPart.Part.DurationSamples = Convert.ToInt32(aClip.FadeIn.Samples);
				aPart.Part.LevelLeft = 0;
				aPart.Part.FadeInCurve = this.MapFadeTypeToShape(aClip.FadeIn.Id); 
				aPart.Part.FadeInLength = 0;
				aPart.Part.FadeOutCurve = 0;
				aPart.Part.FadeOutLength = 0;
				aPart.Part.FadeInFlag = -1;
				aPart.Part.FadeInCut = 0;
				aPart.Part.FadeInFrames = 255;
				aPart.Part.FadeOutFlag = -1;
				aPart.Part.FadeOutCut = 0;
				aPart.Part.FadeOutFrames = 255;
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetFadeOutPart(Clip aClip, ref EventRecord aPart)
		{
			try
			{
				// The fade-out piece starts FadeOut.Samples before the clip end, on the timeline
				// and in the source: an end of 10000 with a 2000-sample fade gives 8000.
				// LevelRight 0 forms the downward ramp Load reads as a fade-out. The shape goes in
				// FadeInCurve, the field Load reads for ramp fades.
				aPart.Position = aClip.EditOutSamples - aClip.FadeOut.Samples;
				aPart.Part.EditInSamples = Convert.ToInt32(aClip.EditOutSamples - aClip.FadeOut.Samples);
				aPart.Part.SourceInSamples = Convert.ToInt32(aClip.SourceOutSamples - aClip.FadeOut.Samples);
				aPart.Part.DurationSamples = Convert.ToInt32(aClip.FadeOut.Samples);
				aPart.Part.LevelRight = 0;
				aPart.Part.FadeInCurve = this.MapFadeTypeToShape(aClip.FadeOut.Id); 
				aPart.Part.FadeInLength = 0;
				aPart.Part.FadeOutCurve = 0;
				aPart.Part.FadeOutLength = 0;
				aPart.Part.FadeInFlag = -1;
				aPart.Part.FadeInCut = 0;
				aPart.Part.FadeInFrames = 255;
				aPart.Part.FadeOutFlag = -1;
				aPart.Part.FadeOutCut = 0;
				aPart.Part.FadeOutFrames = 255;
			}
			catch (Exception exception)
			{
				this.Fire_WriteLog(this, exception.Message, true);
			}
		}

		// Adding one Track With an EFF automation part
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddEffectTrack(Track aTrack, Boolean isVol, Boolean isPan)
		{
			string tmpName = "Track-" + (aTrack.Nr);
			string tmpAudioPath = this.Folder + tmpName + ".eff";
 
			// The stamp identifies the .eff file in the file section. It takes the date and time
			// fields from now, the year as two digits, and two random bytes from 1 to 254.
			Random rnd = new Random();
			TrackHeader item = new TrackHeader();
			item.TrackNr = aTrack.Nr;
			item.Stamp.day = Convert.ToByte(DateTime.Now.Day);
			item.Stamp.month = Convert.ToByte(DateTime.Now.Month);
			item.Stamp.year = Convert.ToByte(DateTime.Now.Year.ToString().Substring(2, 2));
			item.Stamp.hour = Convert.ToByte(DateTime.Now.Hour);
			item.Stamp.min = Convert.ToByte(DateTime.Now.Minute);
			item.Stamp.sec = Convert.ToByte(DateTime.Now.Second);
			item.Stamp.tick = Convert.ToByte(rnd.Next(0, 0xfe) + 1);
			item.Stamp.xtra = Convert.ToByte(rnd.Next(0, 0xfe) + 1);
			// The header's position in trackHeaders fixes where its stamp is written: right after
			// the audio file stamps.
			this.trackHeaders.Add(item);
			
			int fadeIndex = this.AudioFileCount + this.trackHeaders.Count;

			EventRecord record = new EventRecord();
			record.Index = Convert.ToInt16(this.events.Count);
			record.Position = 0;
			// The automation event's slot comes after the regular tracks, shifted by the number of
			// effect tracks added so far.
			record.TrackIndex = Convert.ToInt16(this.TrackList.Count + this.trackHeaders.Count - 1);

			// The part's length is the value WriteEffectFile returns: one past the last point's
			// sample position, or 0 if writing fails before that value is set.
			Int32 tmpClipLength = WriteEffectFile(tmpAudioPath, tmpName, aTrack, item, isVol, isPan);
			if (this.effectFiles == null)
				effectFiles = new List<string>();
			effectFiles.Add(tmpAudioPath);

			record.Part.DurationSamples = tmpClipLength;
			record.Part.EditInSamples = 0;
			record.Part.Name = tmpName.PadRight(64, '\0');
			record.Part.Flags = 0x0060;
			record.Part.TrackNumber = aTrack.Nr;
			record.Part.FadeInCurve = 0;
			record.Part.FadeInLength = 0;
			record.Part.FadeOutCurve = 0;
			record.Part.FadeOutLength = 0;
			record.Part.LevelLeft = 32768;
			record.Part.LevelRight = 32768;
			// Effect files are numbered after the audio files. With 5 audio files, the first
			// effect part gets SourceFileId 5, the position of its stamp in the file section.
			record.Part.SourceFileId = AudioFileCount + effectFiles.Count - 1;
			record.Part.SourceInSamples = 0;
			// Kind 20 marks an effect part, the kind for which Load's walk reads mix points.
			record.Part.Kind = 0x14;
			record.Part.Subtype = 0;
			record.Part.GroupId = 0;
			record.Part.Layer = 0;
			record.Part.FadeInFlag = -1;
			record.Part.FadeInCut = 0;
			record.Part.FadeInFrames = 255;
			record.Part.FadeOutFlag = -1;
			record.Part.FadeOutCut = 0;
			record.Part.FadeOutFrames = 255;
			record.Part.ReservedA = 0;
			record.Part.ReservedB = 0;
			record.Part.NextIndex = -1;
			this.events.Add(record);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteArrangement(BinaryWriter writer)
		{
			// Writes the sections in the order Load expects: version, event count, track headers,
			// slot table, parts, markers, file section and trailer. Errors are passed on to Save.
			int tmpValue = 0, tmpCounterClips = 0, tmpTrackNr = 0, trackCounter = 0, tmpTrackCount = 0;
			string tmpName = BraviBex.Model.FormatInfo.ArrangeFileFormatVersion_30;
			string tmpTrackName;
			
			try
			{
				// The version is padded to 8 characters, the width Load reads.
				tmpName = tmpName.PadRight(8, '\0');
				writer.Write(tmpName.ToCharArray());
				
				tmpTrackName = null;
				tmpValue = this.events.Count;
				writer.Write(tmpValue);

				//
				// Normal Tracks
				//
				if (TrackList.Count > MaxNrOfTracks)
					tmpTrackCount = MaxNrOfTracks;
				else
					tmpTrackCount = TrackList.Count;
				// Each track header is 48 bytes: a 32-character name, the track number, four zero
				// bytes, the int 3 and four more zero bytes.
				for (trackCounter = 0; trackCounter < tmpTrackCount; trackCounter++)
				{
					Track aTrack = TrackList[trackCounter];

					tmpName = "Track " + aTrack.Nr;
					tmpName = tmpName.PadRight(0x20, '\0');
					writer.Write(tmpName.ToCharArray());

					writer.Write(aTrack.Nr);
					writer.Write((byte)0);
					writer.Write((byte)0);
					writer.Write((byte)0);
					writer.Write((byte)0);
					writer.Write(3);
					writer.Write((byte)0);
					writer.Write((byte)0);
					writer.Write((byte)0);
					writer.Write((byte)0);
				}
				//
				// Track With EFF Clip
				//
				tmpCounterClips = this.MaxNrOfTracks - tmpTrackCount;
				// Effect tracks take the slots left over after the audio tracks, with 20 in place
				// of 3.
				if (this.trackHeaders.Count <= tmpCounterClips)
					tmpCounterClips = this.trackHeaders.Count;
				for (trackCounter = 0; trackCounter < tmpCounterClips; trackCounter++)
				{
					TrackHeader aStampItem = this.trackHeaders[trackCounter];
					tmpName = "Track-" + aStampItem.TrackNr;
					tmpName = tmpName.PadRight(0x20, '\0');
					writer.Write(tmpName.ToCharArray());
					writer.Write(aStampItem.TrackNr);
					writer.Write((byte)0);
					writer.Write((byte)0);
					writer.Write((byte)0);
					writer.Write((byte)0);
					writer.Write(20);
					writer.Write((byte)0);
					writer.Write((byte)0);
					writer.Write((byte)0);
					writer.Write((byte)0);
				}
				//
				// Rest - empty tracks
				// 
				trackCounter = tmpTrackCount + tmpCounterClips;
				// Blank headers fill the area up to MaxNrOfTracks records. With 10 audio tracks
				// and 2 effect tracks, 1012 blank headers follow.
				for (; trackCounter < this.MaxNrOfTracks; trackCounter++)
				{
					tmpTrackName = string.Empty;
					tmpTrackName = tmpTrackName.PadRight(0x20, '\0');
					writer.Write(tmpTrackName.ToCharArray());
					// tmpValue is an int, so these writes take 4 bytes each and the blank record
					// stays 48 bytes.
					tmpValue = (byte)0;
					writer.Write(tmpValue);
					byte b = (byte)0;
					writer.Write(b);
					writer.Write(b);
					writer.Write(b);
					writer.Write(b);
					tmpValue = (byte)0;
					writer.Write(tmpValue);
					writer.Write(b);
					writer.Write(b);
					writer.Write(b);
					writer.Write(b);
				}
				trackCounter = 0;
				// Writes the slot table built by LinkEvents: trackSlotCount ints.
				while (trackCounter < this.trackSlotCount)
				{
					writer.Write(this.trackFirstEvent[trackCounter]);
					trackCounter++;
				}

				trackCounter = 0;
				while (trackCounter < this.events.Count)
				{
					PartRecord aPart = this.events[trackCounter].Part;
					writer.Write((uint)aPart.EditInSamples);
					// Names are written one byte per character across 64 bytes, which keeps the
					// record at 128 bytes.
					char[] chArray = aPart.Name.PadRight(0x40, '\0').ToCharArray();
					for (tmpTrackNr = 0; tmpTrackNr < chArray.Length; tmpTrackNr++)
					{
						writer.Write((byte)chArray[tmpTrackNr]);
					}
					writer.Write((uint)aPart.Flags);
					writer.Write((uint)aPart.TrackNumber);
					writer.Write(aPart.FadeInCurve);
					writer.Write(aPart.FadeInLength);
					writer.Write(aPart.FadeOutCurve);
					writer.Write(aPart.FadeOutLength);
					writer.Write(aPart.LevelLeft);
					writer.Write(aPart.LevelRight);
					writer.Write(aPart.SourceFileId);
					writer.Write(aPart.SourceInSamples);
					writer.Write(aPart.DurationSamples);
					writer.Write(aPart.Kind);
					writer.Write(aPart.Subtype);
					writer.Write(aPart.GroupId);
					writer.Write(aPart.Layer);
					writer.Write(aPart.FadeInFlag);
					writer.Write(aPart.FadeInCut);
					writer.Write(aPart.FadeInFrames);
					writer.Write(aPart.FadeOutFlag);
					writer.Write(aPart.FadeOutCut);
					writer.Write(aPart.FadeOutFrames);
					writer.Write(aPart.ReservedA);
					writer.Write(aPart.ReservedB);
					writer.Write(aPart.NextIndex);
					trackCounter++;
				}

				//
				// Markers
				//
				int tmpCounterCD = 0;
				int tmpCounterPQ_Start = 0;
				int tmpCounterPQ_End = 0;
				int tmpCounterPQ_Sub = 0;
				int tmpCounterNoPQ = 0;
				// Counts markers by type, to size the slot area.
				for (int i = 0; i < this.MarkerList.Count; i++)
				{
					Marker aMarker = this.MarkerList[i];
					switch (aMarker.TypeWrite)
					{
						case BraviBex.Model.PQType.Beginning:
							tmpCounterPQ_Start++;
							break;
						case BraviBex.Model.PQType.End:
							tmpCounterPQ_Sub++;
							break;
						case BraviBex.Model.PQType.Sub:
						case BraviBex.Model.PQType.Index:
							tmpCounterPQ_End++;
							break;
						default:
							tmpCounterNoPQ++;
							break;
					}
				}
				int tmpMarkerNr = 0;
				int indxPQ_Start = 0;
				int indxPQ_End = 0;
				int indxPQ_Sub = 0;
				int indxNoPQ = 0;
				// Each PQ type gets a block of slots starting at 100, 200 or 300, unless the
				// earlier slots already reach past that mark, in which case the block follows
				// directly. Example: 3 plain markers and 2 Beginning markers put the plain ones at
				// 0-2 and the Beginning ones at 100-101, and 102 slots are written.
				if (tmpCounterPQ_Start > 0 && tmpCounterNoPQ > 100)
				{
					indxPQ_Start = tmpCounterNoPQ;
					tmpCounterNoPQ += tmpCounterPQ_Start;
				}
				else if (tmpCounterPQ_Start > 0 && tmpCounterNoPQ <= 100)
				{
					indxPQ_Start = 100;
					tmpCounterNoPQ = tmpCounterPQ_Start + 100;
				}
				if (tmpCounterPQ_End > 0 && tmpCounterNoPQ > 200)
				{
					indxPQ_End = tmpCounterNoPQ;
					tmpCounterNoPQ += tmpCounterPQ_End;
				}
				else if (tmpCounterPQ_End > 0 && tmpCounterNoPQ <= 200)
				{
					indxPQ_End = 200;
					tmpCounterNoPQ = tmpCounterPQ_End + 200;
				}
				if (tmpCounterPQ_Sub > 0 && tmpCounterNoPQ > 300)
				{
					indxPQ_Sub = tmpCounterNoPQ;
					tmpCounterNoPQ += tmpCounterPQ_Sub;
				}
				else if (tmpCounterPQ_Sub > 0 && tmpCounterNoPQ <= 300)
				{
					indxPQ_Sub = 300;
					tmpCounterNoPQ = tmpCounterPQ_Sub + 300;
				}
				// The slot count is written first, and Load reads this many 88-byte entries.
				writer.Write(tmpCounterNoPQ);
				if (tmpCounterNoPQ > 0)
				{
					// One entry per slot, as Load reads them: slots without a marker keep a negative
					// time, which Load skips.
					List<MarkerEntry> list = new List<MarkerEntry>();
					for (tmpTrackNr = 0; tmpTrackNr < tmpCounterNoPQ; tmpTrackNr++)
						list.Add(new MarkerEntry { Time = -1, Name = string.Empty.PadRight(0x40, '\0'), NextIndex = -1 });
					// Markers are linked in list order. The first marker's slot is written as the
					// head, and each later marker's slot is stored as NextIndex of the marker
					// before it.
					int tmpIndexActual = 0;
					int tmpIndexBefore = 0;
					for (tmpTrackNr = 0; tmpTrackNr < this.MarkerList.Count; tmpTrackNr++)
					{
						Marker aMarker = this.MarkerList[tmpTrackNr];
						tmpIndexActual = tmpIndexBefore;
						if (aMarker.TypeWrite < BraviBex.Model.PQType.Beginning || aMarker.TypeWrite > BraviBex.Model.PQType.Index)
						{
							tmpIndexBefore = indxNoPQ;
							indxNoPQ++;
						}
						else if (aMarker.TypeWrite == BraviBex.Model.PQType.Beginning)
						{
							tmpIndexBefore = indxPQ_Start;
							indxPQ_Start++;
						}
						else if (aMarker.TypeWrite == BraviBex.Model.PQType.Sub || aMarker.TypeWrite == BraviBex.Model.PQType.Index)
						{
							tmpIndexBefore = indxPQ_End;
							indxPQ_End++;
						}
						else if (aMarker.TypeWrite == BraviBex.Model.PQType.End)
						{
							tmpIndexBefore = indxPQ_Sub;
							indxPQ_Sub++;
						}
						MarkerEntry entry = new MarkerEntry();
						entry.Time = Convert.ToInt32(aMarker.TimeWrite);
						entry.Name = aMarker.Name.PadRight(0x40, '\0');
						entry.ReservedA = 0;
						entry.ReservedB = 0;
						entry.ReservedC = 0;
						entry.ReservedD = 0;
						entry.NextIndex = -1;
						if (tmpTrackNr == 0)
						{
							tmpValue = tmpIndexBefore;
							writer.Write(tmpIndexBefore);
						}
						else
						{
							list[tmpIndexActual].NextIndex = tmpIndexBefore;
						}
						// Each marker replaces the empty entry at its assigned slot.
						list[tmpIndexBefore] = entry;
					}
					tmpTrackNr = 0;
					while (tmpTrackNr < list.Count)
					{
						MarkerEntry entry2 = list[tmpTrackNr];
						writer.Write(entry2.Time);
						writer.Write(entry2.Name.ToCharArray());
						writer.Write(entry2.ReservedA);
						writer.Write(entry2.ReservedB);
						writer.Write(entry2.ReservedC);
						writer.Write(entry2.ReservedD);
						writer.Write(entry2.NextIndex);
						tmpTrackNr++;
					}
				}
				else
				{
					// With no markers, a zero count is followed by -1 as the head.
					tmpValue = -1;
					writer.Write(tmpValue);
				}
				// The node lists are rebuilt from the current files, and AddPath appends to
				// stringPool as it goes.
				if (this.fileNodes != null)
					this.fileNodes.Clear();
				else
					this.fileNodes = new List<StringNode>();
				if (this.folderNodes != null)
					this.folderNodes.Clear();
				else
					this.folderNodes = new List<StringNode>();

				// The file count is the audio files plus the effect tracks. The stamps follow in
				// the same order, audio files first, matching the SourceFileIds set by CreateEvent
				// and AddEffectTrack.
				int counterClipWavFile = trackHeaders.Count + this.AudioFileCount;
				writer.Write(counterClipWavFile);
				trackCounter = 0;
				while (trackCounter < this.AudioFileCount)
				{
					AudioFile tmpAudioFileInList = this.AudioFileList[trackCounter];

					writer.Write(tmpAudioFileInList.SSCFileStamp.day);
					writer.Write(tmpAudioFileInList.SSCFileStamp.month);
					writer.Write(tmpAudioFileInList.SSCFileStamp.year);
					writer.Write(tmpAudioFileInList.SSCFileStamp.hour);
					writer.Write(tmpAudioFileInList.SSCFileStamp.min);
					writer.Write(tmpAudioFileInList.SSCFileStamp.sec);
					writer.Write(tmpAudioFileInList.SSCFileStamp.tick);
					writer.Write(tmpAudioFileInList.SSCFileStamp.xtra);
					this.AddPath(tmpAudioFileInList.FilePath);
					trackCounter++;
				}
				trackCounter = 0;
				while (trackCounter < trackHeaders.Count)
				{
					TrackHeader item = this.trackHeaders[trackCounter];
					writer.Write(item.Stamp.day);
					writer.Write(item.Stamp.month);
					writer.Write(item.Stamp.year);
					writer.Write(item.Stamp.hour);
					writer.Write(item.Stamp.min);
					writer.Write(item.Stamp.sec);
					writer.Write(item.Stamp.tick);
					writer.Write(item.Stamp.xtra);
					trackCounter++;
				}
				if (effectFiles != null)
				{
					foreach (string custom in effectFiles)
					{
						this.AddPath(custom);
					}
				}
				// The project file path and its folder come after the clip files. Load finds the
				// project path at the node index equal to the file count.
				this.AddPath(Folder + FileName);
				this.AddPath(Folder);

				if (this.folderNodes != null)
				{
					writer.Write(this.folderNodes.Count);
					foreach (StringNode folderNode in this.folderNodes)
					{
						writer.Write(folderNode.Kind);
						writer.Write(folderNode.NextIndex);
						writer.Write(folderNode.Offset);
					}
				}
				if (this.fileNodes != null)
				{
					writer.Write(this.fileNodes.Count);
					foreach (StringNode fileNode in this.fileNodes)
					{
						writer.Write(fileNode.Kind);
						writer.Write(fileNode.NextIndex);
						writer.Write(fileNode.Offset);
					}
				}
				// The pool is written with its length first, as Load reads it.
				if (stringPool != null)
				{
					writer.Write(stringPool.Length);
					writer.Write(stringPool.ToCharArray());
				}

				// Writes the 168-byte trailer that Load reads from the end of the file: the sample
				// rate, the frame code, six ints, the session start in samples, thirteen ints and
				// 80 zero bytes.
				tmpValue = (int)SampleRate;
				writer.Write(tmpValue);
				tmpValue = this.MapInternalIdToFrameRate();
				writer.Write(tmpValue);
				tmpValue = 4;
				writer.Write(tmpValue);
				tmpValue = 4;
				writer.Write(tmpValue);
				tmpValue = 80 * 150;
				writer.Write(tmpValue);
				tmpValue = 0;
				writer.Write(tmpValue);
				tmpValue = 0;
				writer.Write(tmpValue);

				tmpValue = 1;
				writer.Write(tmpValue);

				// Converts milliseconds back to samples: 10000 ms at 48000 Hz gives 480000.
				if (SessionStart > 0 && SampleRate > 0)
				{
					tmpValue = (int)Math.Round((SessionStart / 1000.0) * SampleRate);
				}
				else
				{
					tmpValue = 0;
				}
				writer.Write(tmpValue);
				tmpValue = 0;
				writer.Write(tmpValue);
				tmpValue = 0;
				writer.Write(tmpValue);
				tmpValue = 0;
				writer.Write(tmpValue);

				// Edit Info of Session
				tmpValue = Convert.ToInt32(Math.Round(this.EditInFirst / 1000.0d * this.SampleRate));
				// EditInFirst and EditOutLast, held in milliseconds, are written as rounded sample
				// counts.
				writer.Write(tmpValue);
				tmpValue = Convert.ToInt32(Math.Round(this.EditOutLast / 1000.0d * this.SampleRate));
				writer.Write(tmpValue);

				// Fixed
				tmpValue = 1000;
				writer.Write(tmpValue);
				tmpValue = 1000;
				writer.Write(tmpValue);
				
				// Fixed
				tmpValue = 0;
				writer.Write(tmpValue);
				// Fixed
				tmpValue = 0;
				writer.Write(tmpValue);
				// Fixed
				tmpValue = 44100;
				writer.Write(tmpValue);
				// Fixed
				tmpValue = 0;
				writer.Write(tmpValue);
				// Fixed
				tmpValue = 0;
				writer.Write(tmpValue);
				// Fixed
				tmpValue = 0;
				writer.Write(tmpValue);

				byte blank = 0;
				for (tmpCounterClips = 0; tmpCounterClips < 80; tmpCounterClips++)
					writer.Write(blank);
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Int32 WriteEffectFile(String aPath, String aFile, Track aTrack, TrackHeader aStampItem, bool isVol, bool isPan)
		{
			// Writes one .eff file with a track's volume and/or pan points, in the exact layout
			// ReadEffectMixPoints expects. It returns one past the last point's sample position.
			// Any error is caught without logging, and the value reached so far is returned.
			DateTime tmpNow = System.DateTime.Now.ToLocalTime();
			long fileTimeUtc = tmpNow.ToFileTime();
			string tmpString = string.Empty;
			byte tmpValueByte;
			int tmpValueInt;
			Int16 tmpValueInt16;
			long tmpFilePosLastControlBlockSize = 0;
			long tmpFilePosAfterControlBlockSize = 0;
			long tmpFilePosAfterWrtingControlBlock = 0;
			int tmpFXLastPos = 0, tmpNrOfCTRLBlocks = 0, tmpRecordCount = 0, defLeft = 0, defRight = 0, defVol = 0, tmpPanPosEnd = 0, tmpTimeIn = 0;
			MemoryStream aStreamWrite = null;
			BinaryWriter writer = null;
			Stream stream = null;

			try
			{
				aStreamWrite = new MemoryStream();
				writer = new BinaryWriter(aStreamWrite);
				writer.Write(FormatInfo.TakeFileFormatVersion.ToCharArray()); // Version
				tmpString = aFile;
				writer.Write((tmpString.PadRight(0x40, '\0')).ToCharArray());
				tmpString = string.Empty;
				writer.Write(tmpString.PadRight(0x80, '\0').ToCharArray());
				// The current time is written twice, as a file time.
				writer.Write(fileTimeUtc);
				writer.Write(fileTimeUtc);
				// The stamp comes next. It lands at offset 216 when the version string is 8
				// characters, which is where the take-file readers look for it.
				writer.Write(aStampItem.Stamp.day);
				writer.Write(aStampItem.Stamp.month);
				writer.Write(aStampItem.Stamp.year);
				writer.Write(aStampItem.Stamp.hour);
				writer.Write(aStampItem.Stamp.min);
				writer.Write(aStampItem.Stamp.sec);
				writer.Write(aStampItem.Stamp.tick);
				writer.Write(aStampItem.Stamp.xtra);
				tmpValueByte = 0;
				writer.Write(tmpValueByte);
				writer.Write(tmpValueByte);
				writer.Write(tmpValueByte);
				writer.Write(tmpValueByte);
				writer.Write(tmpValueByte);
				writer.Write(tmpValueByte);
				writer.Write(tmpValueByte);
				writer.Write(tmpValueByte);
				tmpValueInt = 100;
				writer.Write(tmpValueInt);
				writer.Write((int)this.SampleRate);

				// Frame rate
				writer.Write(MapInternalIdToFrameRate());
				writer.Write(tmpValueByte);
				writer.Write(tmpValueByte);
				writer.Write(tmpValueByte);
				writer.Write(tmpValueByte);
				tmpValueInt16 = (short)0;
				writer.Write(tmpValueInt16);
				// With an 8-character version, this 20 lands at offset 250, the Kind field that
				// the take-file readers read and Load compares with 20.
				tmpValueInt = 20;
				writer.Write(tmpValueInt);
				// This position is remembered so the final length can be written in once all
				// points are out.
				tmpFilePosLastControlBlockSize = writer.BaseStream.Position;

				tmpValueInt = Convert.ToInt32((this.EditOutLast / 1000d * this.SampleRate));
				writer.Write(tmpValueInt);
				tmpValueInt = 0;
				writer.Write(tmpValueInt);

				// Sets up the control blocks. With volume and pan, the left block is 0 and the
				// right block is 1, two blocks in all. With only one kind, there is a single block
				// 0 and the other index is -1. defVol holds the block count.
				if ((isVol) && (isPan))
				{
					defLeft = 0;
					defRight = 1;
					defVol = 2;
				}
				else if ((isVol) && (!isPan))
				{
					defLeft = 0;
					defRight = -1;
					defVol = 1;
				}
				else if ((!isVol) && (isPan))
				{
					defLeft = -1;
					defRight = 0;
					defVol = 1;
				}

				writer.Write(defVol);
				//
				// Nr of Control-Points
				//
				if (isVol)
					tmpRecordCount = tmpRecordCount + aTrack.VolumePointCount;
				// Total record count across both kinds.
				if (isPan)
					tmpRecordCount = tmpRecordCount + aTrack.PanPointCount;
				writer.Write(tmpRecordCount);

				// 248 Bytes
				tmpValueByte = 0;
				for (tmpFXLastPos = 0; tmpFXLastPos < 0xF8; tmpFXLastPos++)
				{
					writer.Write(tmpValueByte);
				}

				//
				// Write SPLINE!
				//
				tmpFilePosAfterControlBlockSize = writer.BaseStream.Position;
				// A placeholder for the block size, written in at the end.
				tmpValueInt = 0;
				writer.Write(tmpValueInt);

				// Each control block is 256 bytes, in the layout ReadEffectMixPoints skips. Type
				// 901 is what makes the reader check the block's name.
				for (tmpFXLastPos = 0; tmpFXLastPos < defVol; tmpFXLastPos++)
				{
					// LinePosX (32Bit)
					tmpValueInt = 0;
					writer.Write(tmpValueInt);
					// LinePosY (32Bit)
					writer.Write(tmpValueInt);
					tmpValueInt = 2;
					writer.Write(tmpValueInt);
					//Type: 901
					tmpValueInt = 901;
					writer.Write(tmpValueInt);
					tmpValueInt = 0;
					writer.Write(tmpValueInt);
					
					tmpString = "SCAPE_EffV1.0\0";
					tmpString = tmpString.PadRight(64, '\0');
					writer.Write(tmpString.ToCharArray());
					
					if (defLeft == tmpFXLastPos)
						tmpValueInt = 2;
					else if (defRight == tmpFXLastPos)
						tmpValueInt = 0;

					writer.Write(tmpValueInt);
					tmpValueInt = 120;
					writer.Write(tmpValueInt);
					tmpValueInt = 0;
					writer.Write(tmpValueInt);

					// The block name tells the reader which block holds volume and which holds
					// pan.
					if (defLeft == tmpFXLastPos)
						tmpString = "LeftGainSplineData";
					else if (defRight == tmpFXLastPos)
						tmpString = "RightGainSplineData";
					else
						tmpString = string.Empty;
					tmpString = tmpString.PadRight(0x40, '\0');
					writer.Write(tmpString.ToCharArray());

					tmpValueInt = 0;
					writer.Write(tmpValueInt);
					writer.Write(tmpValueInt);

					if (defLeft == tmpFXLastPos)
						tmpValueInt = 65536;
					else if (defRight == tmpFXLastPos)
						tmpValueInt = 128;
					writer.Write(tmpValueInt);
					tmpValueByte = 0;
					for (tmpNrOfCTRLBlocks = 0; tmpNrOfCTRLBlocks < 84; tmpNrOfCTRLBlocks++)
						writer.Write(tmpValueByte);
				}

				if (isVol)
				{
					// Volume records are tagged with the left block index. The value is the linear
					// gain times 32768, so 0.5 gives 16384.
					for (int x = 0; x < aTrack.VolumePointCount; x++)
					{
						VolumePoint aVolPoint = aTrack.VolumePointList[x];
						
						// Tag
						writer.Write(defLeft);

						// TimeStampIn 4 Byte.
						tmpValueInt = Convert.ToInt32(aVolPoint.MixPositionInSamples);
						if (tmpValueInt > tmpPanPosEnd)
							tmpPanPosEnd = tmpValueInt;
						writer.Write(tmpValueInt);

						tmpValueInt = Convert.ToInt32(32768 * aVolPoint.Value);
						writer.Write(tmpValueInt);

						// Not used 
						tmpValueInt = 0;
						writer.Write(tmpValueInt);
					}
				}
				if (isPan)
				{
					// Pan records are tagged with the right block index and carry the stored
					// 0..128 pan value.
					for (int x = 0; x < aTrack.PanPointCount; x++)
					{
						PanPoint aPanPoint = aTrack.PanPointList[x];
						
						// Tag
						writer.Write(defRight);

						// TimeStampIn 4 Byte.
						tmpValueInt = Convert.ToInt32(aPanPoint.MixPositionInSamples);
						if (tmpValueInt > tmpPanPosEnd)
							tmpPanPosEnd = tmpValueInt;
						writer.Write(tmpValueInt);

						tmpValueInt = MapInternalPanIdToPan(aPanPoint.Value);
						writer.Write(tmpValueInt);

						// Not used 
						tmpValueInt = 0;
						writer.Write(tmpValueInt);
					}
				}
				// Set FX Blocksize
				tmpFilePosAfterWrtingControlBlock = writer.BaseStream.Position;
				writer.BaseStream.Position = tmpFilePosAfterControlBlockSize;
				tmpValueInt = Convert.ToInt32(tmpFilePosAfterWrtingControlBlock - 522);
				writer.Write(tmpValueInt);
				writer.BaseStream.Position = tmpFilePosLastControlBlockSize;
				tmpTimeIn = Convert.ToInt32(tmpPanPosEnd + 1);
				writer.Write(tmpTimeIn);

				if (System.IO.File.Exists(Folder + Path.DirectorySeparatorChar + aPath))
					System.IO.File.Delete(Folder + Path.DirectorySeparatorChar + aPath);
				// The file is written to aPath exactly as given.
				stream = System.IO.File.Create(aPath);
				aStreamWrite.WriteTo(stream);
			}
			catch (Exception)
			{
			}
			finally
			{
				if (aStreamWrite != null)
					aStreamWrite.Close();
				if (writer != null)
					writer.Close();
				if (stream != null)
					stream.Close();
			}

			return tmpTimeIn;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int AddFileNode(int a, String aItem)
		{
			// Appends a file node that points at the name's position in stringPool under parent
			// folder a, then appends the name and a NUL. Returns the new node's index.
			int tmpIndex = this.fileNodes.Count;
			StringNode item = new StringNode();
			item.Kind = 2;
			item.NextIndex = a;
			item.Offset = this.stringPool.Length;
			this.fileNodes.Add(item);
			this.stringPool = this.stringPool + aItem + '\0';
			return tmpIndex;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int AddFolderNode(int a, int b, String aPath)
		{
			// Reuses a folder node with the same parent and the same name, ignoring case, so a
			// shared folder is stored once. Otherwise it appends a node of kind a. Returns the
			// node's index.
			String tmpString = string.Empty;
			int tmpInt = 0;
			int count = this.folderNodes.Count;
			for (int i = 0; i < count; i ++)
			{
				StringNode tmpStruct = this.folderNodes[i];
				tmpString = stringPool.Substring(tmpStruct.Offset);
				tmpInt = tmpString.IndexOf('\0');
				tmpString = tmpString.Substring(0, tmpInt);
				if ((tmpStruct.NextIndex == b) && tmpString.ToLower().Equals(aPath.ToLower()))
					return i;
			}
			StringNode item = new StringNode();
			item.Kind = a;
			item.NextIndex = b;
			item.Offset = this.stringPool.Length;
			this.folderNodes.Add(item);
			this.stringPool = this.stringPool + aPath + '\0';
			return count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool AddPath(String a)
		{
			// Splits a path on backslashes into a chain of folder nodes, each the parent of the
			// next, and adds the last segment as a file node. On an empty tree, D:\Proj\a.wav
			// gives folder D: (kind 0, parent -1), folder Proj (kind 1, parent 0) and file a.wav
			// under Proj. Empty segments are passed over, and the scan stops at a NUL character.
			String path;
			int tmpResult = -1;
			int tmpStart = 0;
			int i = 0;
			while (a[i] != 0)
			{
				if (a[i] == '\\')
				{
					path = a.Substring(tmpStart, i - tmpStart);
					if ((path != string.Empty) && (path != null))
					{
						tmpResult = AddFolderNode((tmpStart == 0 ? 0 : 1), tmpResult, path);
						if (tmpResult == -1)
							return false;
						tmpStart = i + 1;
					}
				}
				i++;
				if (i >= a.Length)
				{
					break;
				}
			}
			if (AddFileNode(tmpResult, a.Substring(tmpStart, i - tmpStart)) == -1)
				return false;
			return true;

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ConvertFade(Fade aFade)
		{

		}

		/// <summary>
		/// Not used in this module
		/// </summary>
		public override bool LoadNewProject(Project aProject)
		{
		    return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override String DetectTimeSignature(String aFileName)
		{
			return string.Empty;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Reset()
		{
			// Clears the counters and every model list. The point lists of the dropped tracks and
			// clips are cleared and released before the track and clip lists are emptied.
			nrMutedParts = 0;
			nrUnassignedParts = 0;

			CrossingMidnight = 0;
			OverlapCount = 0;
			EditInFirst = 0;
			EditOutLast = 0;
			ProjectLength = 0;
			ProjectSize = 0;
			SessionStart = 0;

			PQCount = 0;
			MarkerCount = 0;
			if (this.MarkerList != null)
			{
				this.MarkerList.Clear();
			}

			foreach (Track aTrack in TrackList)
			{
				if (aTrack.ClipList != null)
				{
					aTrack.ClipList.Clear();
					aTrack.ClipList = null;
				}
				if (aTrack.VolumePointList != null)
				{
					aTrack.VolumePointList.Clear();
					aTrack.VolumePointList = null;
				}
				if (aTrack.PanPointList != null)
				{
					aTrack.PanPointList.Clear();
					aTrack.PanPointList = null;
				}
			}
			foreach (Clip aClip in ClipList)
			{
				if (aClip.VolumePointList != null)
				{
					aClip.VolumePointList.Clear();
					aClip.VolumePointList = null;
				}
				if (aClip.PanPointList != null)
				{
					aClip.PanPointList.Clear();
					aClip.PanPointList = null;
				}
			}
			if (this.TrackList != null)
			{
				this.TrackList.Clear();
			}
			if (this.ClipList != null)
			{
				this.ClipList.Clear();
			}
			if (this.AudioFileList != null)
			{
				this.AudioFileList.Clear();
			}
			if (this.VideoClipList != null)
			{
				this.VideoClipList.Clear();
			}
			if (this.VideoFileList != null)
			{
				this.VideoFileList.Clear();
			}
		}
	}
}
