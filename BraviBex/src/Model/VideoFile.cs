/*
 * Reads the header of an AVI file to fill media properties: file name parts and size, frame count,
 * stream count, picture size, a frame rate code, sample rate, sample count, channels, bits per
 * sample and an estimated audio data size. GetHeader first checks the 12-byte RIFF header, then
 * walks the chunk chain with a single offset, pos, stepping into LIST chunks instead of over them
 * so that the avih, strh and strf headers inside hdrl are met in file order. State found earlier
 * steers later steps: VideoAudio, set by a video stream header, decides the TypeId and sample rate
 * taken from audio headers that follow. When the file does not exist, only the extension is used
 * to pick a TypeId.
 */
using System;
using System.Text;
using System.IO;
namespace BraviBex.Model
{
    /// <summary>
    /// Adds picture size, stream count and the video flag to the file properties; GetHeader is what
    /// fills them.
    /// </summary>
    public class VideoFile : AbstractFile ,ICloneable
    {
        private long _width;
        private long _height;
        private byte _streams;
        /// <summary>
        /// Set true by GetHeader at a "vids" stream header; audio stream headers read afterwards
        /// then keep TypeId 11, and a later strf block stores its sample rate.
        /// </summary>
        private bool _videoAudio;
        private int _sourceId;

        public int SourceID
        {
            get { return _sourceId; }
            set { _sourceId = value; }
        }

        public bool VideoAudio
        {
            get { return _videoAudio; }
            set { _videoAudio = value; }
        }

        public byte Streams
        {
            get { return _streams; }
            set { _streams = value; }
        }

        public long Height
        {
            get { return _height; }
            set { _height = value; }
        }
        public long Width
        {
            get { return _width; }
            set { _width = value; }
        }
        /// <summary>
        /// For an existing file, fills properties from the file system and, if the file starts with
        /// a RIFF "AVI " header, from its chunks. Properties are assigned as they are read, so a
        /// file that ends early or fails a check keeps whatever was set before that point.
        /// </summary>
        public override void GetHeader(string aFileName)
        {
            // Offset of the next chunk tag to read; each chunk is a 4-byte tag, a 4-byte
            // little-endian size and its data, and pos moves on by that size.
            long pos = 0;
            long pos2 = 0;
            int size = 0;
            int i = 0;
            short s = 0;
            if(File.Exists(aFileName))
            {
                // Any exception thrown inside, such as EndOfStreamException when a read runs past
                // the end of a short file or DivideByZeroException from a zero dwScale, is caught
                // below and ignored, and the properties set up to then stay as they are.
                try
                {
                    FileInfo fileInf = new FileInfo(aFileName);
                    FileName = fileInf.Name;
                    FileDirectory = fileInf.Directory.FullName;
                    FileExt = fileInf.Extension.ToUpper();
                    // Strips the extension by its length: "clip.avi" has Extension ".AVI", four
                    // characters, leaving "clip".
                    FileBaseName = FileName.Substring(0,FileName.Length - FileExt.Length);
                    FilePath = fileInf.DirectoryName;
                    FileSize = fileInf.Length;
                    StatusId = (int)StatusType.New;
                    StatusOrig = StatusId;
                    // open file for reading
                    BinaryReader reader = new BinaryReader(fileInf.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                    // start byte stream reading
                    // and get the 12 bytes
                    byte[] tag = reader.ReadBytes(4);
                    // BinaryReader reads integers little-endian, as RIFF stores them, so the
                    // header is read as tag, total size, then form type.
                    string head = System.Text.Encoding.UTF8.GetString(tag);
                    Int64 headSize = reader.ReadInt32();
                    byte[] tag2 = reader.ReadBytes(4);
                    string type = System.Text.Encoding.UTF8.GetString(tag2);
                    // Both checks ignore case; a file that fails them keeps only the file-system
                    // properties set above.
                    if (head.ToUpper().Equals("RIFF") && type.ToUpper().Equals("AVI "))
                    {
                        ByteOrder = 0;
                        TypeId = 1;
                        // FileInfo.Extension is empty for a name without a dot, so such a file
                        // gets a default extension and ".avi" is appended to FileName.
                        if (FileExt == null || FileExt == string.Empty)
                        {
                            FileExt = "AVI";
                            FileName += ".avi";
                        }
                        // The walk starts at the first chunk tag, just after the 12-byte header,
                        // and goes on while pos lies inside the file.
                        pos = 12;

                        // Each pass starts at pos, reads a tag and then skips plain chunks, steps
                        // into a LIST, or stops at idx1.
                        while (pos < reader.BaseStream.Length && pos > 0)
                        {
                            // reel position in stream
                            reader.BaseStream.Position = pos;
                            byte[] taigs = reader.ReadBytes(4);
                            string tagt = System.Text.Encoding.UTF8.GetString(taigs).ToLower();

                            // Skips each chunk that is neither a LIST nor idx1, such as JUNK
                            // padding, by reading its size and jumping over its data: a tag at
                            // offset 12 with size 11 leaves the size field ending at 20, the size
                            // rounds up to 12, and the next tag is read at 32.
                            while (tagt != "list" && tagt != "idx1")
                            {
                                // get 4 bytes size
                                size = reader.ReadInt32();
                                // An odd size is raised by one for the pad byte, so the jump lands
                                // on the next chunk's word-aligned tag.
                                if (size % 2 != 0) size++;
                                // set last position end data
                                pos = reader.BaseStream.Position + size;

                                // A size that runs past the end stops the scan; pos is left beyond
                                // the end, so the outer loop ends too.
                                if (pos > reader.BaseStream.Length)
                                {
                                    break;
                                }
                                // set new position at start data
                                reader.BaseStream.Position = pos;
                                // get 4 bytes tag
                                taigs = reader.ReadBytes(4);
                                tagt = System.Text.Encoding.UTF8.GetString(taigs).ToLower();

                            }
                            // pos is set just after the LIST size, at the list type, so the walk
                            // goes into the list's children instead of jumping over them.
                            if (tagt == "list")
                            {
                                // get 4 bytes size
                                size = reader.ReadInt32();
                                if (size % 2 != 0) size++;
                                // set last position end data
                                pos = reader.BaseStream.Position;
                                pos2 = reader.BaseStream.Position + size;

                                // get 4 bytes tag
                                taigs = reader.ReadBytes(4);
                                tagt = System.Text.Encoding.UTF8.GetString(taigs).ToLower();

                                // In hdrl the first child is read as avih; pos is set past that
                                // child whatever its tag, so the next pass starts at the child
                                // that follows it.
                                if (tagt == "hdrl")
                                {
                                    //get 4 bytes avih tag
                                    taigs = reader.ReadBytes(4);
                                    tagt = System.Text.Encoding.UTF8.GetString(taigs).ToLower();
                                    // get 4 bytes size
                                    size = reader.ReadInt32();
                                    if (size % 2 != 0) size++;
                                    // set new position at start data
                                    pos = reader.BaseStream.Position + size;
                                    // Reads the main AVI header in its standard order:
                                    // microseconds per frame, max bytes per second, padding
                                    // granularity and flags are skipped, then come total frames,
                                    // initial frames (skipped), stream count, suggested buffer
                                    // size (skipped), width, height and four reserved values.
                                    if (tagt == "avih")
                                    {
                                        reader.ReadInt32();
                                        reader.ReadInt32();
                                        reader.ReadInt32();
                                        reader.ReadInt32();
                                        //hdrl.avih.dwTotalFrames;
                                        FrameCount = reader.ReadInt32();
                                        reader.ReadInt32();
                                        i = reader.ReadInt32();
                                        // Convert.ToByte throws for a count above 255, which ends
                                        // the parse through the catch.
                                        Streams = Convert.ToByte(i);
                                        reader.ReadInt32();
                                        Width = reader.ReadInt32();
                                        Height = reader.ReadInt32();
                                        reader.ReadInt32();
                                        reader.ReadInt32();
                                        reader.ReadInt32();
                                        reader.ReadInt32();
                                    }
                                    continue;
                                }
                                // A strl list describes one stream: a strh header followed by a
                                // strf format block.
                                if (tagt == "strl")
                                {
                                    // get 4 bytes strh tag
                                    taigs = reader.ReadBytes(4);
                                    tagt = System.Text.Encoding.UTF8.GetString(taigs).ToLower();
                                    // get 4 bytes size
                                    size = reader.ReadInt32();
                                    if (size % 2 != 0) size++;

                                    // set new position at start data
                                    pos = reader.BaseStream.Position + size;
                                    // pos already points past the strh data, at the chunk that
                                    // follows it.
                                    if (tagt == "strh")
                                    {
                                        // get 4 bytes data type
                                        taigs = reader.ReadBytes(4);
                                        tagt = System.Text.Encoding.UTF8.GetString(taigs).ToLower();
                                        // A "vids" stream header marks the file as video with
                                        // audio, and an audio stream found afterwards keeps TypeId
                                        // 11 because VideoAudio is set. Every other stream is read
                                        // as audio.
                                        if (tagt != "vids")
                                        {
                                            if (VideoAudio) TypeId = 11;
                                            else TypeId = 21;
                                            FileType = "avi audio";
                                            MediaType = "audio";
                                            // hdrl.strl.strh
                                            taigs = reader.ReadBytes(4);
                                            reader.ReadInt32();
                                            reader.ReadInt32();
                                            reader.ReadInt32();
                                            int dwScale = reader.ReadInt32();
                                            int dwRate = reader.ReadInt32();
                                            // get from audio stream  hdrl.strl.strh.dwRate / hdrl.strl.strh.dwScale 
                                            SampleRate = dwRate / dwScale;
                                            reader.ReadInt32();
                                            // After dwStart is skipped, dwLength becomes
                                            // SampleCount; the five reads after it step over
                                            // dwSuggestedBufferSize, dwQuality, dwSampleSize and
                                            // the two halves of rcFrame.
                                            SampleCount = reader.ReadInt32();
                                            reader.ReadInt32();
                                            reader.ReadInt32();
                                            reader.ReadInt32();
                                            reader.ReadInt32();
                                            reader.ReadInt32();
                                            // Its strf is stepped over from pos.
                                            continue;
                                        }
                                        else
                                        {
                                            TypeId = 11;
                                            FileType = "avi video";
                                            MediaType = "video";
                                            VideoAudio = true;
                                            // hdrl.strl.strh
                                            taigs = reader.ReadBytes(4);
                                            reader.ReadInt32();
                                            reader.ReadInt32();
                                            reader.ReadInt32();
                                            int dwScale = reader.ReadInt32();
                                            int dwRate = reader.ReadInt32();
                                            // Frames per second as a double, from rate over scale:
                                            // 25 over 1 gives 25.0.
                                            double audrt = (double)dwRate / (double)dwScale;

                                            // The ratios are compared exactly, so only a double
                                            // equal to one of these values picks its code: 25.0
                                            // gives 1 and 24.0 gives 0, while 12, 12.5, 15 and any
                                            // unmatched ratio give -1.
                                            if (audrt == 12 || audrt == 12.5 || audrt == 15)
                                                FrameRate = -1;
                                            else if (audrt == 23.976 || audrt == 23.97602)
                                                FrameRate = 10;
                                            else if (audrt == 24)
                                                FrameRate = 0;
                                            else if (audrt == 25)
                                                FrameRate = 1;
                                            else if (audrt == 29.97003)
                                                FrameRate = 2;
                                            else if (audrt == 30)
                                                FrameRate = 4;
                                            else
                                                FrameRate = -1;
                                            reader.ReadInt32();
                                            int dwLength = reader.ReadInt32();
                                            // The stream's dwLength is used only when avih gave no
                                            // total frame count.
                                            if (FrameCount == 0) FrameCount = dwLength;
                                            reader.ReadInt32();
                                            reader.ReadInt32();
                                            reader.ReadInt32();
                                            reader.ReadInt32();
                                            reader.ReadInt32();
                                            // Returns to pos, the start of this stream's format
                                            // chunk, and reads that chunk's header only to set pos
                                            // past it; the video format data itself is not parsed.
                                            reader.BaseStream.Position = pos;

                                            //get 4 bytes tag (the picture format, stepped over)
                                            taigs = reader.ReadBytes(4);
                                            tagt = System.Text.Encoding.UTF8.GetString(taigs).ToLower();
                                            // get 4 bytes size
                                            size = reader.ReadInt32();
                                            if (size % 2 != 0) size++;
                                            // set new position at start data
                                            pos = reader.BaseStream.Position + size;
                                            continue;
                                        }
                                    }
                                    // set next tag seq
                                    reader.BaseStream.Position = pos;
                                    // get 4 bytes data type
                                    taigs = reader.ReadBytes(4);
                                    tagt = System.Text.Encoding.UTF8.GetString(taigs).ToLower();
                                    // get 4 bytes size
                                    size = reader.ReadInt32();
                                    if (size % 2 != 0) size++;
                                    // set new position at start data
                                    pos = reader.BaseStream.Position + size;

                                    // Reads the audio format in the order of a WAVEFORMATEX:
                                    // format tag, channels, samples per second, average bytes per
                                    // second, block align and bits per sample.
                                    if (tagt == "strf")
                                    {
                                        // get 2 bytes tag (1 = audio pcm, 3 format ieee float)
                                        s = reader.ReadInt16();
                                        // Any other format tag marks the file with TypeId -1 and
                                        // an undefined tag, but reading goes on.
                                        if (s == 1 || s == 3)
                                        {
                                            Tag = s;
                                        }
                                        else
                                        {
                                            TypeId = -1;
                                            Tag = (int)TagTypes.Undefined;
                                        }
                                        // channels
                                        s = reader.ReadInt16();
                                        Channels = Convert.ToByte(s);
                                        // SampleCount becomes a count over all channels: 1000 in
                                        // stereo gives 2000.
                                        if (SampleCount > 0 && Channels > 0)
                                        {
                                            SampleCount = SampleCount * Channels;
                                        }
                                        i = reader.ReadInt32();
                                        // The rate from the format block replaces the strh value
                                        // only once a video stream has been seen.
                                        if (VideoAudio) SampleRate = i;
                                        reader.ReadInt32();
                                        reader.ReadInt16(); // nBlockAlign=dwChannels*wBitsPerSample/8;
                                        // BitRate holds wBitsPerSample, the bits in one sample,
                                        // not a rate per second.
                                        BitRate = reader.ReadInt16();
                                        // calc datasize = nSampleRate * (wBitsPerSample/8) * dwChannels
                                        if (SampleCount > 0 && DataSize < 1)
                                        {
                                            switch (BitRate)
                                            {
                                                case 8:
                                                    DataSize = SampleCount;
                                                    break;
                                                case 16:
                                                    DataSize = SampleCount * 2;
                                                    break;
                                                case 20:
                                                case 24:
                                                    DataSize = SampleCount * 3;
                                                    break;
                                                case 32:
                                                    DataSize = SampleCount * 4;
                                                    break;
                                                default:
                                                    DataSize = -1;
                                                    break;
                                            }
                                        }

                                    }
                                    // pos now lies past strf, so the next pass reads the chunk
                                    // after this stream list.
                                    continue;
                                }
                                // For the movi list, the first two child headers are read and pos
                                // is set past each; the 16 bytes read inside a child LIST are
                                // discarded and don't move pos, which comes only from the sizes.
                                // The walk then resumes at pos, and the inner loop skips the
                                // remaining data chunks until idx1 or another LIST.
                                if (tagt == "movi")
                                {
                                    //get 4 bytes LIST tag
                                    taigs = reader.ReadBytes(4);
                                    tagt = System.Text.Encoding.UTF8.GetString(taigs).ToLower();
                                    // get 4 bytes size
                                    size = reader.ReadInt32();
                                    if (size % 2 != 0) size++;
                                    // set last position end data
                                    pos = reader.BaseStream.Position + size;
                                    if (tagt == "list")
                                    {
                                        reader.ReadInt32();
                                        reader.ReadInt32();
                                        reader.ReadBytes(4);
                                        reader.ReadInt32();
                                    }
                                    // set new position at start data
                                    reader.BaseStream.Position = pos;

                                    // get 4 bytes tag
                                    taigs = reader.ReadBytes(4);
                                    tagt = System.Text.Encoding.UTF8.GetString(taigs).ToLower();
                                    // get 4 bytes size
                                    size = reader.ReadInt32();
                                    if (size % 2 != 0) size++;
                                    // set new position at start data
                                    pos = reader.BaseStream.Position + size;

                                    if (tagt == "list")
                                    {
                                        reader.ReadInt32();
                                        reader.ReadInt32();
                                        reader.ReadBytes(4);
                                        reader.ReadInt32();
                                    }
                                    continue;
                                }
                                // For a list typed indx, a following vprp chunk's size and bytes
                                // are read and dropped; pos is not changed here, so the next pass
                                // reads again from the list type field.
                                if (tagt == "indx")
                                {
                                    //get 4 bytes LIST tag
                                    taigs = reader.ReadBytes(4);
                                    tagt = System.Text.Encoding.UTF8.GetString(taigs).ToLower();
                                    if (tagt == "vprp")
                                    {
                                        i = reader.ReadInt32();
                                        byte[] rawString = reader.ReadBytes(i);
                                    }
                                }
                            }
                            else
                            {
                                if (tagt == "junk")
                                {
                                    continue;
                                }
                                // "idx1", the index after the movi list, ends the walk.
                                break;
                            }
                        }

                    }                 
                    reader.Close();
                }

                catch (Exception)
                {
                }
            }
            else
            {
                // For a path that does not exist, the type comes from the text after the last dot,
                // kept without the dot, and both status values are set to -1 in every case.
                string ffnExt = string.Empty;
                int lastIndex = aFileName.LastIndexOf('.');
                if (lastIndex > -1) ffnExt=aFileName.Substring(lastIndex + 1);
                FileExt = ffnExt;
                // Matching ignores case: "clip.mov" gives "mov" and TypeId 22, and a name with no
                // dot gives an empty extension and TypeId -1.
                switch(ffnExt.ToUpper())
                {
                    case "AVI":
                        TypeId = 11;
                        StatusId = -1;
                        StatusOrig = -1;
                        break;
                    case "3G2":
                    case "3GP": 
                    case "XDV":
                    case "DV":
                    case "MOV":
                    case "QT":
                    case "MP4":
                    case "M4V":
                    case "M4P":
                    case "OGG":
                    case "OGM":
                    case "FLV":
                    case "SWF":
                    case "WMV":
                    case "ASF":
                    case "WMA":
                    case "ASX":
                        TypeId = 22;
                        StatusId = -1;
                        StatusOrig = -1;
                        break;
                    case "VP6":
                        TypeId = 23;
                        StatusId = -1;
                        StatusOrig = -1;
                        break;
                    default:
                        TypeId = -1;
                        StatusId = -1;
                        StatusOrig = -1;
                        break;

                }
            }
        }
        public VideoFile()
        {
        }
    }
}
