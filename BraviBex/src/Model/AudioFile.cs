/*
 * Reads an audio file's header into the inherited AbstractFile properties and builds a WAVEFile
 * description for conversion to WAV. GetHeader first probes the file through LibsndfileWrapper and
 * maps its format bits to a WAVEFile or AIFF object. If that probe fails it parses a RIFF header
 * into an SscFormat. Assigning any of these to Format copies its sample and data values into the
 * base properties, and SetDummyAudioFormat copies them back the other way. A path that does not
 * exist gets a TypeId guessed from its extension and StatusId -1.
 */
using System;
using System.IO;
using System.Text;
using BraviBex.Audio_Formats;

namespace BraviBex.Model
{
	public class AudioFile : AbstractFile, ICloneable
	{
		/// <summary>
		/// Backing field for Format; the constructor sets it to null, and SetDummyAudioFormat
		/// writes it directly without the Format setter's copy into the base properties.
		/// </summary>
		private BraviBex.Audio_Formats.AudioFormat audioFormat;

		/// <summary>
		/// Setting a non-null format overwrites eight base properties from it, narrowing BitRate
		/// and Channels to short; setting null stores null and leaves the base values as they were.
		/// </summary>
		public BraviBex.Audio_Formats.AudioFormat Format
		{
			get
			{
				return this.audioFormat;
			}
			set
			{
				this.audioFormat = value;
				if (this.audioFormat != null)
				{
					base.SampleCount = this.audioFormat.SampleCount;
					base.BitRate = (short)this.audioFormat.BitRate;
					base.Channels = (short)this.audioFormat.Channels;
					base.SampleRate = this.audioFormat.SampleRate;
					base.DataSize = this.audioFormat.DataSize;
					base.DataOffSet = this.audioFormat.DataOffset;
					base.DataSizeOriginal = this.audioFormat.DataSizeOrg;
					base.DataStart = this.audioFormat.DataStart;
				}
			}
		}

		/// <summary>
		/// Copies in the opposite direction to the Format setter, so aFormat must be non-null. The
		/// exact type test below skips subclasses of SscFormat, which receive no FrameRateId or
		/// TakeType.
		/// </summary>
		public void SetDummyAudioFormat(BraviBex.Audio_Formats.AudioFormat aFormat)
		{
			this.audioFormat = aFormat;
			this.audioFormat.SampleCount = (long)base.SampleCount;
			this.audioFormat.BitRate = (ushort)base.BitRate;
			this.audioFormat.Channels = (ushort)base.Channels;
			this.audioFormat.SampleRate = (uint)base.SampleRate;
			this.audioFormat.DataSize = (long)base.DataSize;
			this.audioFormat.DataOffset = base.DataOffSet;
			this.audioFormat.DataSizeOrg = base.DataSizeOriginal;
			this.audioFormat.DataStart = base.DataStart;
			if (aFormat.GetType() == typeof(SscFormat))
			{
				((SscFormat)this.audioFormat).FrameRateId = base.FrameRateId;
				((SscFormat)this.audioFormat).TakeType = 3;
			}
		}

		/// <summary>
		/// The -1 values mark fields not yet read from a header; DataStart starts at 1 and
		/// DataOffSet at 0.
		/// </summary>
		public AudioFile()
		{
			this.audioFormat = null;
			this.FileSize = -1L;
			this.Tag = -1;
			this.ByteOrder = 0;
			this.Channels = 0;
			this.SampleRate = -1.0;
			this.BitRate = -1;
			this.SampleCount = -1.0;
			this.DataSizeOriginal = -1L;
			this.DataSize = -1.0;
			this.DataStart = 1L;
			this.DataOffSet = 0L;
		}

		public override void GetHeader(string aFileName)
		{
			BinaryReader binaryReader = null;
			if (File.Exists(aFileName))
			{
				try
				{
					base.ResetValues();
					FileInfo fileInfo = new FileInfo(aFileName);
					base.FileName = fileInfo.Name;
					base.FileDirectory = fileInfo.Directory.FullName;
					base.FileExt = fileInfo.Extension.ToUpper();
					// The base name is the file name minus its extension, e.g. "take.wav" gives
					// "take".
					base.FileBaseName = base.FileName.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
					base.FilePath = aFileName;
					base.FileSize = fileInfo.Length;
					// Both sizes start as the whole file length; the format branches below may
					// overwrite DataSize with the sample data size.
					base.DataSize = base.FileSize;
					base.DataSizeOriginal = base.FileSize;
					base.StatusId = 0;
					base.StatusOrig = 0;
					LibsndfileWrapper libsndfileWrapper = new LibsndfileWrapper();
					LibsndfileWrapper.SF_INFO sf_INFO = default(LibsndfileWrapper.SF_INFO);
					LibsndfileWrapper.SF_BROADCAST_INFO sf_BROADCAST_INFO = default(LibsndfileWrapper.SF_BROADCAST_INFO);
					int soundFileType = libsndfileWrapper.GetSoundFileType(aFileName, ref sf_INFO, ref sf_BROADCAST_INFO);
					libsndfileWrapper.Close();
					// The raw fallback runs when the wrapper returns a non-zero code or reports a
					// format value of 0.
					if (soundFileType != 0 || sf_INFO.format == 0)
					{
						// FileShare.ReadWrite lets the header be read while another process has
						// the file open for writing.
						binaryReader = new BinaryReader(fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
						// Reading the 4-byte tag, a 32-bit value and 4 more bytes leaves the
						// stream at byte 12 when SscFormat.GetInfo is called.
						byte[] bytes = binaryReader.ReadBytes(4);
						string @string = Encoding.UTF8.GetString(bytes);
						int num = binaryReader.ReadInt32();
						byte[] bytes2 = binaryReader.ReadBytes(4);
						if (@string.ToUpper() == "RIFF")
						{
							// "take(Part2).wav" gives base name "take" and FileExt "(Part2).wav";
							// this test is case-sensitive, while the "(RIFX" test uppercases the
							// name first.
							if (base.FileBaseName.IndexOf("(Part") > -1)
							{
								base.FileBaseName = base.FileBaseName.Substring(0, base.FileBaseName.IndexOf("(Part"));
								base.FileExt = base.FileName.Substring(base.FileBaseName.Length, base.FileName.Length - base.FileBaseName.Length);
							}
							else if (base.FileBaseName.ToUpper().IndexOf("(RIFX") > -1)
							{
								// The early return leaves StatusId at 0, and the finally block
								// still closes the reader.
								base.TypeId = -121;
								return;
							}
							SscFormat sscFormat = new SscFormat();
							sscFormat.GetInfo(binaryReader, 0L);
							this.Format = sscFormat;
							base.FileRealName = sscFormat.FileRealName;
							base.SSCFileStamp = sscFormat.SSCFileStamp;
							if (sscFormat.TakeType == 3)
							{
								base.TypeId = (int)FormatType.TFF;
								base.FileType = "SSFF";
								base.MediaType = "Stillstore framestore";
								base.ByteOrder = 0;
							}
							// DataStart is absolute: the format's data offset plus the stream
							// position where GetInfo left the reader.
							base.DataStart = sscFormat.DataOffset + binaryReader.BaseStream.Position;
							base.DataOffSet = sscFormat.DataOffset;
							base.DataSize = sscFormat.DataSize;
							base.SampleCount = sscFormat.SampleCount;
							base.StatusId = 1;
							base.StatusOrig = 1;
						}
					}
					else
					{
						bool isCompressed = false;
						ushort bitRate = 0;
						uint formatTag = 0U;
						// The type mask picks the container type (only WAV and AIFF are handled
						// below) and the subtype mask (the low 16 bits) picks the sample encoding.
						int majorFormat = (int)LibsndfileWrapper.soundFormat.SF_FORMAT_TYPEMASK & sf_INFO.format;
						int subFormat = (int)LibsndfileWrapper.soundFormat.SF_FORMAT_SUBMASK & sf_INFO.format;
						// The sample encoding sets the bit depth. Signed and unsigned 8-bit both
						// give 8, and float gives 32 with tag 3, which only the AIFF branch uses.
						// Any other encoding leaves bitRate 0 and marks an AIFF container as
						// compressed.
						switch (subFormat)
						{
						case (int)LibsndfileWrapper.soundFormat.SF_FORMAT_PCM_U8:
							bitRate = 8;
							break;
						case (int)LibsndfileWrapper.soundFormat.SF_FORMAT_PCM_S8:
							bitRate = 8;
							break;
						case (int)LibsndfileWrapper.soundFormat.SF_FORMAT_PCM_16:
							bitRate = 16;
							break;
						case (int)LibsndfileWrapper.soundFormat.SF_FORMAT_PCM_24:
							bitRate = 24;
							break;
						case (int)LibsndfileWrapper.soundFormat.SF_FORMAT_PCM_32:
							bitRate = 32;
							break;
						case (int)LibsndfileWrapper.soundFormat.SF_FORMAT_FLOAT:
							bitRate = 32;
							formatTag = 3U;
							break;
						default:
							if (majorFormat == (int)LibsndfileWrapper.soundFormat.SF_FORMAT_AIFF)
							{
								isCompressed = true;
							}
							break;
						}
						// Containers other than WAV and AIFF set no Format and leave StatusId at
						// 0.
						switch (majorFormat)
						{
						case (int)LibsndfileWrapper.soundFormat.SF_FORMAT_WAV:
						{
							WAVEFile waveFile = new WAVEFile();
							waveFile.SampleCount = sf_INFO.frames;
							// DataSize is frames times bytes per sample times channels, e.g. 1000
							// frames of 24-bit stereo give 1000 × 3 × 2 = 6000. When bitRate is 0,
							// no assignment runs.
							if (bitRate == 8)
							{
								waveFile.DataSize = waveFile.SampleCount * sf_INFO.channels;
							}
							else if (bitRate == 16)
							{
								waveFile.DataSize = waveFile.SampleCount * 2L * sf_INFO.channels;
							}
							else if (bitRate == 24)
							{
								waveFile.DataSize = waveFile.SampleCount * 3L * sf_INFO.channels;
							}
							else if (bitRate == 32)
							{
								waveFile.DataSize = waveFile.SampleCount * 4L * sf_INFO.channels;
							}
							waveFile.SampleRate = (uint)sf_INFO.samplerate;
							waveFile.BitRate = bitRate;
							waveFile.Channels = (ushort)sf_INFO.channels;
							// A non-null origination_time array is what marks the file as
							// broadcast WAV and fills the BWF text properties.
							if (sf_BROADCAST_INFO.origination_time != null)
							{
								this.BWFOriginator = new string(sf_BROADCAST_INFO.originator);
								this.BWFOriginatorReference = new string(sf_BROADCAST_INFO.originator_reference);
								this.BWFTime = new string(sf_BROADCAST_INFO.origination_time);
								this.BWFDate = new string(sf_BROADCAST_INFO.origination_date);
								this.BWFDescriptionPart1 = new string(sf_BROADCAST_INFO.description);
								waveFile.IsBWF = true;
								waveFile.Tag = WAVEFile.FORMAT_BWFTAG;
								base.TypeId = (int)FormatType.BWF;
							}
							else
							{
								waveFile.IsBWF = false;
								base.TypeId = (int)FormatType.WAV;
								waveFile.Tag = WAVEFile.FORMAT_WAVETAG;
							}
							this.Format = waveFile;
							base.StatusId = 1;
							break;
						}
						case (int)LibsndfileWrapper.soundFormat.SF_FORMAT_AIFF:
						{
							AIFF aiff = new AIFF();
							aiff.SampleCount = sf_INFO.frames;
							aiff.SampleRate = (uint)sf_INFO.samplerate;
							aiff.BitRate = bitRate;
							aiff.Channels = (ushort)sf_INFO.channels;
							aiff.Tag = formatTag;
							// File size is the fallback data size; only the PCM depths below
							// replace it, so compressed AIFF keeps the whole file length.
							aiff.DataSize = base.FileSize;
							if (bitRate == 8)
							{
								aiff.DataSize = aiff.SampleCount * sf_INFO.channels;
							}
							else if (bitRate == 16)
							{
								aiff.DataSize = aiff.SampleCount * 2L * sf_INFO.channels;
							}
							else if (bitRate == 24)
							{
								aiff.DataSize = aiff.SampleCount * 3L * sf_INFO.channels;
							}
							else if (bitRate == 32)
							{
								aiff.DataSize = aiff.SampleCount * 4L * sf_INFO.channels;
							}
							if (isCompressed)
							{
								// Compressed subformats other than these four keep the
								// CompressionCode that AIFF starts with.
								if (subFormat == (int)LibsndfileWrapper.soundFormat.SF_FORMAT_ULAW)
								{
									aiff.CompressionCode = 7;
								}
								else if (subFormat == (int)LibsndfileWrapper.soundFormat.SF_FORMAT_ALAW)
								{
									aiff.CompressionCode = 6;
								}
								else if (subFormat == (int)LibsndfileWrapper.soundFormat.SF_FORMAT_IMA_ADPCM)
								{
									aiff.CompressionCode = 17;
								}
								else if (subFormat == (int)LibsndfileWrapper.soundFormat.SF_FORMAT_MS_ADPCM)
								{
									aiff.CompressionCode = 2;
								}
								this.Format = aiff;
								base.TypeId = (int)FormatType.AIFC;
							}
							else
							{
								aiff.CompressionCode = 1;
								this.Format = aiff;
								base.TypeId = (int)FormatType.AIFF;
							}
							base.StatusId = 1;
							break;
						}
						}
					}
				}
				catch (FileNotFoundException ex)
				{
					throw ex;
				}
				catch (Exception ex2)
				{
					throw ex2;
				}
				finally
				{
					// A reader exists only when the raw RIFF fallback ran.
					if (binaryReader != null)
					{
						binaryReader.Close();
					}
				}
				return;
			}
			// For a missing path, the type comes from the text after the last dot; a path with no
			// dot yields an empty string and TypeId -1. StatusId -1 records that no header was
			// read.
			string text = string.Empty;
			int dotIndex = aFileName.LastIndexOf('.');
			if (dotIndex > -1)
			{
				text = aFileName.Substring(dotIndex + 1);
			}
			switch (text.ToUpper())
			{
			case "WAV":
				base.TypeId = 1;
				break;
			case "BWF":
				base.TypeId = 2;
				break;
			case "L16":
			case "R16":
				base.TypeId = 4;
				break;
			case "AIF":
			case "AIFF":
				base.TypeId = 4;
				break;
			case "UAIF":
				base.TypeId = 8;
				break;
			case "UAIFF":
				base.TypeId = 10;
				break;
			case "SDI":
				base.TypeId = 12;
				base.MediaType = "DPX frame";
				base.FileRealName = base.FileBaseName;
				break;
			case "MXF":
				base.TypeId = 13;
				break;
			case "DPX":
			case "SGI":
			case "CIN":
			case "TAR":
				base.TypeId = 22;
				break;
			default:
				base.TypeId = -1;
				break;
			}
			base.StatusId = -1;
			base.StatusOrig = -1;
		}

		/// <summary>
		/// Describes aNewAudioFile as PCM WAV, using that file's own channels, rate and bit depth.
		/// The data size comes from this file's samples, rounded up to whole frames.
		/// </summary>
		public bool ConvertToWAV(AudioFile aNewAudioFile, byte aBitRateOption)
		{
			double sampleTotal = 0.0;
			double dataBytes = 0.0;
			int frameSize = 0;
			WAVEFile waveFile = new WAVEFile("RIFF", "WAVE", 0);
			waveFile.ChunkSize = 16U;
			waveFile.Tag = (uint)aNewAudioFile.Tag;
			waveFile.Channels = (ushort)aNewAudioFile.Channels;
			waveFile.SampleRate = (uint)aNewAudioFile.SampleRate;
			waveFile.BitRate = (ushort)aNewAudioFile.BitRate;
			// E.g. 2 channels at 16 bits give a block align of 4, and at 48000 Hz BytesPerSecond
			// is 192000.
			waveFile.BlockAlign = Convert.ToUInt16(aNewAudioFile.Channels * aNewAudioFile.BitRate / 8);
			waveFile.BytesPerSecond = waveFile.SampleRate * (uint)waveFile.BlockAlign;
			// The setter copies the WAVEFile's values into aNewAudioFile now, before DataSize is
			// set at the end, so that later size lives on waveFile.
			aNewAudioFile.Format = waveFile;
			// Bytes per frame come from this file's bit depth, with 20-bit samples stored in 3
			// bytes. Other depths return false after aNewAudioFile.Format has already been
			// replaced.
			switch (base.BitRate)
			{
			case 8:
				frameSize = base.Channels;
				break;
			case 16:
				frameSize = 2 * base.Channels;
				break;
			case 20:
			case 24:
				frameSize = 3 * base.Channels;
				break;
			case 32:
				frameSize = 4 * base.Channels;
				break;
			default:
				return false;
			}
			if (base.TypeId == (int)FormatType.AIFF || base.TypeId == (int)FormatType.AIFC)
			{
				// For types 4 and 5 the size comes from SampleCount times bytes per frame rather
				// than DataSize, e.g. 48000 mono samples at 24 bits give 144000 bytes.
				dataBytes = (double)base.SampleCount * (double)frameSize;
			}
			else
			{
				dataBytes = base.DataSize;
			}
			// A partial trailing frame counts as a whole one. E.g. 16-bit stereo (frame 4 bytes)
			// with 10 data bytes gives trunc(2.5) = 2 frames, so 4 samples. The remainder of 2
			// adds 2 more samples, and DataSize becomes 6 × 4 / 2 = 12.
			sampleTotal = Math.Truncate(dataBytes / (double)frameSize);
			sampleTotal *= (double)base.Channels;
			if (dataBytes % (double)frameSize > 0.0)
			{
				sampleTotal += (double)base.Channels;
			}
			waveFile.DataSize = Convert.ToInt64(sampleTotal * (double)frameSize / (double)base.Channels);
			return true;
		}

		public bool ConvertToBWF(AudioFile aNewAudioFile)
		{
			return true;
		}

		public bool ConvertToAIFF(AudioFile aNewAudioFile)
		{
			return true;
		}

		public bool ConvertToAIFC(AudioFile aNewAudioFile)
		{
			return true;
		}

		public bool ConvertToTFF(AudioFile aNewAudioFile)
		{
			return true;
		}

		private struct BytePair
		{
			public byte FirstByte;
			public byte SecondByte;
		}

		public struct SSCSMPTE
		{
			public byte Hours;
			public byte Minutes;
			public byte Seconds;
			public byte Frames;
			public short Samples;
		}
	}
}
