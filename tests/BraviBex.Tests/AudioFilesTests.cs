/*
 * Tests that run Conversion and AudioConverter on real files written by a disposable TestFiles
 * folder, then read the results back from disk. Each test builds a source project through Prepare,
 * which links one clip per file on a single checked track and prepares the Conversion for a target
 * project. The test then calls a media step such as ConvertAll, HandleMedia, HandleDummyFiles or
 * HandleVideo. It asserts both the headers re-read with Header and how clips and file lists were
 * relinked. Error lines logged by the conversion collect in _errors for later assertions.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using BraviBex.Audio_Formats;
using BraviBex.Formats;
using BraviBex.Model;
using Xunit;

namespace BraviBex.Tests
{
    /// <summary>
    /// The audio steps of ProgressWindow.DoWork: ConvertAll, HandleDummyFiles, HandleMedia, on files
    /// the tests write.
    /// </summary>
    public class AudioFilesTests
    {
        /// <summary>
        /// Filled only by the WriteLog handler in Prepare, with the error texts alone. xUnit
        /// creates a new instance for each test, so the list starts empty in every test.
        /// </summary>
        private readonly List<string> _errors = new List<string>();

        /// <summary>
        /// A source project with one track holding a clip on each file, and a Conversion prepared for
        /// aTarget, as StartSilentConvert does.
        /// </summary>
        private Conversion Prepare(Project aTarget, UserSettings aSettings, params string[] aFiles)
        {
            // Uses a SAMplitude project as the source when the test does not need its own.
            return Prepare(new SAMplitude(), aTarget, aSettings, aFiles);
        }

        private Conversion Prepare(Project source, Project aTarget, UserSettings aSettings, params string[] aFiles)
        {
            source.SampleRate = 44100;
            Track track = new Track { Nr = 1, NrOrig = 1, Name = "A", Checked = true };
            foreach (string path in aFiles)
            {
                // Ids follow the order of aFiles, starting at 1, because each file is numbered
                // before it is added.
                AudioFile file = new AudioFile { FilePath = path, FileId = source.AudioFileList.Count + 1 };
                file.GetHeader(path);
                source.AudioFileList.Add(file);
                // Every file gets an identical 10 ms clip, so the files differ only in their own
                // headers.
                track.AddClip(new Clip { File = file, DurationMillis = 10, TrackLeft = 1, TrackRight = 1, TrackChannel = 2 });
            }
            source.TrackList.Add(track);
            Conversion conversion = new Conversion(source, aSettings);
            // Subscribed before PrepareConversion so that messages logged while preparing are also
            // caught.
            conversion.WriteLog += (sender, text, isError) => { if (isError) _errors.Add(text); };
            conversion.PrepareConversion(aTarget);
            return conversion;
        }

        /// <summary>
        /// Reads a file's header from disk into a new AudioFile, so assertions check what was
        /// written rather than the objects in memory.
        /// </summary>
        private static AudioFile Header(string aPath)
        {
            AudioFile file = new AudioFile();
            file.GetHeader(aPath);
            return file;
        }

        private static BackgroundWorker Worker()
        {
            // BackgroundWorker.ReportProgress throws an InvalidOperationException unless this is
            // set.
            return new BackgroundWorker { WorkerReportsProgress = true };
        }

        [Fact]
        public void ConvertAllWritesTheTargetDepthAndFormatAndRelinksTheClips()
        {
            using (TestFiles files = new TestFiles())
            {
                // 44.1 kHz stereo with 5000 samples, the count the assertions below expect to
                // survive each conversion.
                string wav = files.Wav("take.wav", 44100, 2, 5000);
                Conversion conversion = Prepare(new ProToolsv7("T", files.Folder, 44100, 1, 16, true, false, false), new UserSettings(), wav);
                Project target = conversion.TargetProject;
                string folder = files.Folder + "/Audio Files/";

                // Type 1 at 24 bits into the folder with a trailing slash; the asserted TypeId 1
                // confirms the type argument is written through.
                List<AudioFile> converted = new AudioConverter().ConvertAll(target, 1, 24, folder, Worker(), new DoWorkEventArgs(null), conversion.UserSettings);

                AudioFile wav24 = Header(folder + "take.wav");
                Assert.Equal(new[] { 24, 1, 2, 5000 }, new[] { wav24.BitRate, wav24.TypeId, wav24.Channels, (int)wav24.SampleCount });
                // The returned list holds the project's own AudioFile objects, not copies.
                Assert.Same(converted[0], target.AudioFileList[0]);
                Assert.Equal(folder + "take.wav", target.TrackList[0].ClipList[0].File.FilePath);

                // This folder has no trailing slash, yet the file lands inside it at
                // /aif/take.aif.
                new AudioConverter().ConvertAll(target, 4, 16, files.Folder + "/aif", Worker(), new DoWorkEventArgs(null), conversion.UserSettings);
                AudioFile aif = Header(files.Folder + "/aif/take.aif");
                Assert.Equal(new[] { 16, 4, 2, 5000 }, new[] { aif.BitRate, aif.TypeId, aif.Channels, (int)aif.SampleCount });
                // A missing file gets the type a present one of its kind has.
                Assert.Equal(aif.TypeId, Header(files.Folder + "/gone.aif").TypeId);

                // Type 2 is the fallback CheckConversionSettings picks: a WAV with a bext chunk.
                new AudioConverter().ConvertAll(target, 2, 24, files.Folder + "/bwf", Worker(), new DoWorkEventArgs(null), conversion.UserSettings);
                AudioFile bwf = Header(files.Folder + "/bwf/take.wav");
                Assert.Equal(new[] { 24, 2, 5000 }, new[] { bwf.BitRate, bwf.TypeId, (int)bwf.SampleCount });
                // Snapshot of the source so the next conversion can be shown not to touch it.
                byte[] before = File.ReadAllBytes(wav);
                // A freshly prepared target is used so this run starts from the original source
                // file and not from one written above.
                new AudioConverter().ConvertAll(Prepare(new ProToolsv7("T", files.Folder, 44100, 1, 16, true, false, false), new UserSettings(), wav).TargetProject, 2, 16, files.Folder + "/bwf2", Worker(), new DoWorkEventArgs(null), conversion.UserSettings);
                Assert.Equal(2, Header(files.Folder + "/bwf2/take.wav").TypeId);
                Assert.Equal(before, File.ReadAllBytes(wav));

                // Type 12 is the Soundscape take file (SscFormat), as Soundscape's only supported format.
                new AudioConverter().ConvertAll(target, 12, 16, files.Folder + "/tff", Worker(), new DoWorkEventArgs(null), conversion.UserSettings);
                // Its 16-bit samples are the top of the 24-bit ones (the last is 1999), after
                // their byte count.
                byte[] tff = File.ReadAllBytes(files.Folder + "/tff/take.tff");
                // The file ends with the last 16-bit sample.
                Assert.Equal(1999, System.BitConverter.ToInt16(tff, tff.Length - 2));
                // 5000 samples × 2 channels × 2 bytes = 20000 data bytes, so the Int32 byte count
                // sits 4 bytes before them, at Length − 20004.
                Assert.Equal(20000, System.BitConverter.ToInt32(tff, tff.Length - 20004));
            }
        }

        [Fact]
        public void HandleMediaSplitsStereoFilesForAMonoTarget()
        {
            using (TestFiles files = new TestFiles())
            {
                string wav = files.Wav("take.wav", 48000, 2, 3000);
                Soundscape target = new Soundscape("T", files.Folder, 48000, 1, 16, true, false, false);
                Conversion conversion = Prepare(target, new UserSettings(), wav);
                string folder = files.Folder + "/out";

                // The folder has no trailing slash; the split files are still found inside it.
                conversion.HandleMedia(folder, Worker(), new DoWorkEventArgs(null), 0);

                // Split halves are named from the base name plus the target's SplitLeftFormat or
                // SplitRightFormat suffix.
                AudioFile left = Header(folder + "/take" + target.SplitLeftFormat + ".wav");
                AudioFile right = Header(folder + "/take" + target.SplitRightFormat + ".wav");
                Assert.Equal(new[] { 1, 3000, 1, 3000 }, new[] { left.Channels, (int)left.SampleCount, right.Channels, (int)right.SampleCount });
                // The stereo entry is replaced by the two mono halves, left first.
                Assert.Equal(new[] { left.FileName, right.FileName }, target.AudioFileList.ConvertAll(f => f.FileName));
                // The clip is relinked to the first (left) half.
                Assert.Same(target.AudioFileList[0], target.TrackList[0].ClipList[0].File);
                Assert.Empty(_errors);
            }
        }

        [Fact]
        public void DummiesAreWrittenForMissingFilesWithTheirLength()
        {
            using (TestFiles files = new TestFiles())
            {
                ProToolsv7 target = new ProToolsv7("T", files.Folder, 48000, 1, 16, true, false, false);
                // The path does not exist, so this file is the one that needs a dummy.
                Conversion conversion = Prepare(target, new UserSettings(), files.Folder + "/gone.wav");

                // True here because a file in the list is missing.
                Assert.True(conversion.SetDummyFiles(target.AudioFileList));
                conversion.HandleDummyFiles();

                AudioFile dummy = Header(target.AudioFileList[0].FilePath);
                Assert.Equal(new[] { 1, 1, 16, 48000, 480000 }, new[] { dummy.StatusId, dummy.TypeId, dummy.BitRate, (int)dummy.SampleRate, (int)dummy.SampleCount });
                // The dummy keeps the missing file's name behind the ___DUMMY___ prefix.
                Assert.Equal("___DUMMY___gone.wav", dummy.FileName);
                // The RIFF size field at byte 4 counts everything after the 8-byte "RIFF" id and
                // size.
                Assert.Equal(dummy.FileSize - 8, System.BitConverter.ToInt32(File.ReadAllBytes(dummy.FilePath), 4));

                // 96000 data bytes in mono 16-bit are 96000 / 2 = 48000 samples, the count
                // asserted below.
                WAVEFile bwf = new WAVEFile { Channels = 1, BitRate = 16, SampleRate = 48000, DataSize = 96000 };
                bwf.SetHeader();
                // Set after SetHeader, and the assertions below expect it to be written.
                bwf.BWFTimeRefLow = 96000;
                bwf.CreateDummy(files.Folder + "/bwf.wav");
                AudioFile bwfDummy = Header(files.Folder + "/bwf.wav");
                // TypeId 2 marks a WAV with a bext chunk, as the ConvertAll test also shows.
                Assert.Equal(new[] { 2, 48000 }, new[] { bwfDummy.TypeId, (int)bwfDummy.SampleCount });
                WAVEFile bwfRead = new WAVEFile("RIFF", "WAVE", (int)new FileInfo(files.Folder + "/bwf.wav").Length);
                using (BinaryReader reader = new BinaryReader(File.OpenRead(files.Folder + "/bwf.wav")))
                {
                    // Skips the 12-byte RIFF header (id, size, form type) so GetInfo starts at the
                    // first chunk.
                    reader.BaseStream.Position = 12;
                    bwfRead.GetInfo(reader, 12);
                }
                Assert.Equal(96000, bwfRead.BWFTimeRefLow);
                Assert.Equal(1, bwfRead.BWFVersion);
                Assert.Equal(new byte[64], bwfRead.BWFSMPTE);
            }
        }

        [Fact]
        public void HandleMediaAndHandleVideoCopyIntoTheNewFolderAndRelinkButSkipFilesThatAreNotAudio()
        {
            using (TestFiles files = new TestFiles())
            {
                string wav = files.Wav("mono.wav", 44100, 1, 100);
                // Text with a .wav name, so only its content shows it is not audio.
                string text = files.Text("notes.wav", "not audio");
                Project source = new SAMplitude();
                VideoFile video = new VideoFile();
                // The header is read from a text file, yet the video is still copied below.
                video.GetHeader(files.Text("pic.avi", "x"));
                Track videoTrack = new Track { Nr = 1, Checked = true };
                videoTrack.AddClip(new Clip { File = video });
                source.VideoTrackList.Add(videoTrack);
                ProToolsv7 target = new ProToolsv7("T", files.Folder, 44100, 1, 16, true, false, false);
                // TranslateVideo is switched on for HandleVideo; both files go on the one audio
                // track.
                Conversion conversion = Prepare(source, target, new UserSettings { TranslateVideo = true }, wav, text);
                string folder = files.Folder + "/copies/";

                conversion.HandleMedia(folder, Worker(), new DoWorkEventArgs(null), 0);
                conversion.HandleVideo(files.Folder + "/Video Files", Worker(), new DoWorkEventArgs(null), 0);

                Assert.True(File.Exists(folder + "mono.wav"));
                Assert.Equal(folder + "mono.wav", target.TrackList[0].ClipList[0].File.FilePath);
                Assert.False(File.Exists(folder + "notes.wav"));
                // The invalid file logs three header errors and is then skipped, in this order,
                // rather than copied.
                Assert.Equal(new[] { "Invalid sample rate in audio file notes.wav!", "Invalid number of channels in audio file notes.wav!",
                    "Invalid bit rate in audio file notes.wav!", "Audio file notes.wav is skipped!" }, _errors);
                // The video clip now points to the copy in the new folder.
                Assert.Equal(files.Folder + "/Video Files/pic.avi", target.VideoTrackList[0].ClipList[0].File.FullFileName);
                Assert.True(File.Exists(files.Folder + "/Video Files/pic.avi"));

                VideoFile avi = new VideoFile();
                avi.GetHeader(files.Avi("clip.avi"));
                // The AVI written by TestFiles is read back as type 11, 320×240 with 3 frames at 1
                // frame per second.
                Assert.Equal(new[] { 11, 320, 240, 3, 1 }, new[] { avi.TypeId, (int)avi.Width, (int)avi.Height, (int)avi.FrameCount, (int)avi.FrameRate });
                // FileBaseName drops the extension.
                Assert.Equal("clip", avi.FileBaseName);
            }
        }
    }
}
