/*
 * Groups one audio file's descriptive values as public fields; being a struct, each copy holds its
 * own values.
 */
namespace BraviBex.Audio_Formats
{
	internal struct AudioFileInfo
	{
		
		public string Title;

		public long DataOffset;

		public int ChannelCount;

		public long DataLength;

		public int BitsPerSample;

		public byte FormatCode;

		public byte Reserved;

		public int SampleRate;

		public int FrameCount;

		public int LoopCount;

		public int Version;
	}
}
