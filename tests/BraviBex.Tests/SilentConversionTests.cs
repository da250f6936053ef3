using System.ComponentModel;
using System.IO;
using BraviBex.Audio_Formats;
using BraviBex.Formats;
using BraviBex.Model;
using Xunit;

namespace BraviBex.Tests
{
    /// <summary>
    /// The core calls of ProgressWindow.StartSilentConvert, LoadProjectType and DoWork, in their order.
    /// </summary>
    public class SilentConversionTests
    {
        /// <summary>
        /// Returns null when the source is not a SAMplitude EDL or does not load; later failures
        /// are asserts. aTargetFormat picks the target class in the switch, from 0 to 5.
        /// </summary>
        internal static Project ConvertSilently(string aSourcePath, string aTargetPath, int aTargetFormat)
        {
            if (FormatInfo.GetType(aSourcePath) != FormatInfo.FormatStringSSamplitude)
                return null;
            Project source = new SAMplitude();
            if (!source.Load(aSourcePath, null))
                return null;
            source.UpdateMissingAudioFiles();
            source.MakeClipNamesUnique();
            source.HandleOverlappingClips();

            UserSettings settings = new UserSettings();
            settings.IgnoreEmptyTracks = true;
            settings.IgnoreAlternativeTracksOrLayers = true;
            settings.UseMarkers = true;
            settings.UsePQData = true;
            settings.TranslateVolumeCurves = true;
            settings.TranslatePanoramaCurves = true;
            settings.FrameRateID = source.FrameRateId;
            settings.BitRate = source.BitRate;
            settings.AllFilesToNewFolder = false;
            settings.UseSourceFoldersForAudioFiles = true;
            settings.DummyLengthInSeconds = 0;
            settings.KeepFadeTimes = true;
            settings.FileName = aTargetPath;
            // NewFolderForAudioFiles is built from this folder before ProjectFolder is replaced by
            // source.Folder further down.
            settings.ProjectFolder = Path.GetDirectoryName(aTargetPath) + Path.DirectorySeparatorChar;
            settings.NewFolderForAudioFiles = settings.ProjectFolder + "Audio Files" + Path.DirectorySeparatorChar;
            settings.ProjectName = source.Title;
            settings.SampleRate = (int)source.SampleRate;
            settings.SplitAudioFiles = true;
            settings.TargetAudioBitRate = source.BitRate;
            // Starts as the target index and is replaced by audioType when a file's format is
            // unsupported.
            settings.TargetAudioFormat = aTargetFormat;
            // The value the target constructors below receive.
            settings.ProjectFolder = source.Folder;

            Conversion conversion = new Conversion(source, settings);
            Project target = null;
            switch (aTargetFormat)
            {
                case 0: target = new Soundscapev6x(settings.ProjectName, settings.ProjectFolder, source.SampleRate, source.FrameRateId, source.BitRate, source.Bit16, source.Bit24, source.Bit32); break;
                case 1: target = new ProToolsv7(settings.ProjectName, settings.ProjectFolder, source.SampleRate, source.FrameRateId, source.BitRate, source.Bit16, source.Bit24, source.Bit32); break;
                case 2: target = new AppleXML(settings.ProjectName, settings.ProjectFolder, source.SampleRate, source.FrameRateId, source.BitRate, source.Bit16, source.Bit24, source.Bit32); break;
                case 3: target = new SAMplitude(settings.ProjectName, settings.ProjectFolder, source.SampleRate, source.FrameRateId, source.BitRate, source.Bit16, source.Bit24, source.Bit32); break;
                case 4: target = new Soundscape(settings.ProjectName, settings.ProjectFolder, source.SampleRate, source.FrameRateId, source.BitRate, source.Bit16, source.Bit24, source.Bit32); break;
                case 5: target = new SteinbergXML(settings.ProjectName, settings.ProjectFolder, source.SampleRate, source.FrameRateId, source.BitRate, source.Bit16, source.Bit24, source.Bit32); break;
            }
            Assert.True(conversion.PrepareConversion(target));

            // CheckConversionSettings(false): an unsupported depth or format turns conversion on.
            int audioType = 0;
            foreach (AudioFile audioFile in target.AudioFileList)
            {
                if (!target.SupportedBitRates.Contains(audioFile.BitRate))
                    settings.ConvertAudioFiles = true;
                if (!target.SupportedAudioFormats.Contains((int)audioFile.Format.Tag))
                {
                    settings.ConvertAudioFiles = true;
                    audioType = target is Soundscape ? 12 : 2;
                    settings.TargetAudioFormat = audioType;
                }
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            DoWorkEventArgs e = new DoWorkEventArgs(aTargetPath);
            // Taken from the target path, so it can differ from settings.ProjectFolder, which now
            // holds the source folder.
            string projectFolder = Path.GetDirectoryName(aTargetPath) + Path.DirectorySeparatorChar;
            if (settings.ConvertAudioFiles)
            {
                // Dummy files are handled before the audio files are converted, and both happen
                // before HandleMedia.
                conversion.HandleDummyFiles();
                new AudioConverter().ConvertAll(conversion.TargetProject, audioType, 0, projectFolder + "Audio Files" + Path.DirectorySeparatorChar, worker, e, settings);
            }
            conversion.HandleMedia(projectFolder, worker, e, 0);
            Assert.True(conversion.StartConversion(settings, worker, e));
            Assert.True(target.Save(projectFolder, Path.GetFileName(aTargetPath)));
            return target;
        }

        /// <summary>
        /// Gives null for targets 2 and 5, whose output the test then checks as text.
        /// </summary>
        private static Project ReadBack(int aTarget, string aSaved)
        {
            Project again = null;
            switch (aTarget)
            {
                case 0: again = new Soundscapev6x(); break;
                case 1: again = new ProToolsv7(); break;
                case 3: again = new SAMplitude(); break;
                case 4: again = new Soundscape(); break;
                default: return null;
            }
            // ProTools names its file with a hidden extension; Load wants FormatInfo.ProToolsExtension.
            if (aTarget == 1)
                File.Copy(aSaved, aSaved = aSaved + FormatInfo.ProToolsExtension);
            Assert.True(again.Load(aSaved, null));
            return again;
        }

        // The target's own Load reads back the clips of the EDL (Soundscape keeps them stereo: its
        // files are converted to take files first, which are not split); GetType names the formats
        // whose files it knows.
        [Theory]
        [InlineData(0, 4, FormatInfo.FormatStringSSoundScape_Native)]
        [InlineData(1, 4, null)]
        [InlineData(2, 2, null)]
        [InlineData(3, 2, FormatInfo.FormatStringSSamplitude)]
        [InlineData(4, 2, FormatInfo.FormatStringSSoundScape)]
        [InlineData(5, 2, null)]
        public void SessionIsConvertedToEachTarget(int aTarget, int aTracks, string aType)
        {
            using (TestFiles files = new TestFiles())
            {
                string edl = SoundscapeSamplitudeTests.HandMadeEdl(files);
                string folder = Path.Combine(files.Folder, "out");
                Directory.CreateDirectory(folder);
                Project target = ConvertSilently(edl, Path.Combine(folder, "result"), aTarget);

                // The mono targets get the stereo tracks split in two.
                Assert.Equal(aTracks, target.TrackList.Count);
                // When the tracks are split, each of the 3 clips becomes two.
                Assert.Equal(aTracks == 4 ? 6 : 3, target.ClipList.Count);
                // The saved name starts with "result", whatever extension the target adds.
                string saved = Directory.GetFiles(folder, "result*")[0];
                if (aType != null)
                    Assert.Equal(aType, FormatInfo.GetType(saved));
                Project again = ReadBack(aTarget, saved);
                if (again == null)
                {
                    string text = File.ReadAllText(saved);
                    Assert.Contains("Line one", text);
                    Assert.Contains("Line two", text);
                    Assert.Contains("Bed", text);
                    // BraviBexWindow refuses a Steinberg file when this answers non-empty.
                    if (aTarget == 5)
                        Assert.Equal(string.Empty, new SteinbergXML().DetectTimeSignature(saved));
                    // "Line two" lasts 24000 samples from 12000 into its file: 0.5 s from 0.25 s,
                    // or 11 frames from its in point 6 to its out point 17.
                    if (aTarget == 5)
                        Assert.Contains("<length unit=\"seconds\" value=\"0.5000000000\" />", text);
                    if (aTarget == 5)
                        Assert.Contains("<offset unit=\"seconds\" value=\"0.2500000000\" />", text);
                    if (aTarget == 2)
                        Assert.Contains("<" + StringTable.Strings.Lookup(25594) + ">11<", text);
                }
                else
                {
                    Assert.Equal(aTracks, again.TrackList.Count);
                    Assert.Equal(target.ClipList.Count, again.ClipList.Count);
                    Clip two = again.TrackList[0].ClipList[1];
                    Assert.StartsWith("Line two", two.Name);
                    // At 48 kHz, clip two starts at 1 s and lasts 0.5 s.
                    Assert.Equal(48000, two.EditInSamples);
                    Assert.Equal(24000, two.DurationSamples);
                    Assert.Equal(12000, two.SourceInSamples);
                    // The fades are 50 ms out and 100 ms in at 48 kHz.
                    Assert.Equal(2400, two.FadeOut.Samples);
                    Assert.Equal(4800, again.TrackList[0].ClipList[0].FadeIn.Samples);
                    // Soundscape looks its audio up by the stamps of the session folder's files.
                    if (aTarget != 4)
                        Assert.Equal(target.TrackList[0].ClipList[1].File.FileName, two.File.FileName);
                    Marker marker = Assert.Single(again.MarkerList);
                    // Trailing NUL characters are stripped first, so a padded name still matches.
                    Assert.Equal("Scene 2", marker.Name.TrimEnd('\0'));
                    Assert.Equal(24000, marker.TimeRead);
                }
            }
        }

        [Fact]
        public void AnUnknownSourceGivesNoProject()
        {
            using (TestFiles files = new TestFiles())
            {
                // The first line is no SAMplitude EDL, so nothing is loaded or converted.
                Assert.Null(ConvertSilently(files.Text("notes.txt", "no session"), Path.Combine(files.Folder, "result"), 3));
            }
        }
    }
}
