using System;
using System.ComponentModel;
using System.IO;
using BraviBex.Formats;
using BraviBex.Model;
using Xunit;

namespace BraviBex.Tests
{
    public class ProToolsv7Tests
    {
        /// <summary>
        /// A source session of two mono tracks with a clip each on WAV files, a fade-in, a
        /// fade-out and one marker, built with the model's own classes.
        /// </summary>
        private static Project Source(TestFiles files)
        {
            SAMplitude source = new SAMplitude("Mix", files.Folder + Path.DirectorySeparatorChar, 48000, 1, 16, true, false, false);
            for (int t = 1; t <= 2; t++)
            {
                AudioFile file = new AudioFile();
                file.GetHeader(files.Wav("take" + t + ".wav", 48000, 1, 96000));
                file.FileId = t;
                file.FileIdOld = t;
                file.Nr = t;
                source.AudioFileList.Add(file);

                Clip clip = new Clip();
                clip.Name = "clip" + t;
                clip.Nr = t;
                clip.File = file;
                clip.TrackNr = t;
                clip.TrackLeft = t;
                clip.TrackRight = t;
                clip.TrackChannel = 1;
                clip.FileChannel = 'M';
                clip.PlayRate = 1;
                clip.LevelFcL = 1;
                clip.LevelFcR = 1;
                clip.EditInSamples = 48000 * t;
                clip.EditOutSamples = clip.EditInSamples + 72000;
                clip.SourceInSamples = 12000;
                clip.SourceOutSamples = 84000;
                clip.DurationSamples = 72000;
                clip.EditInMillis = clip.EditInSamples / 48.0;
                clip.EditOutMillis = clip.EditOutSamples / 48.0;
                clip.SourceInMillis = 250;
                clip.SourceOutMillis = 1750;
                clip.DurationMillis = 1500;
                Fade fade = new Fade();
                fade.Samples = 4800;
                fade.Millis = 100;
                fade.Power = 1;
                fade.Id = 21;
                if (t == 1) clip.FadeIn = fade; else clip.FadeOut = fade;

                Track track = new Track();
                track.Name = "Track " + t;
                track.Checked = true;
                track.ClipList.Add(clip);
                source.AddAudioTrack(track);
            }
            Marker marker = new Marker();
            marker.Name = "Verse";
            marker.TimeRead = 1000;
            marker.TimeWrite = 1000;
            source.AddMarker(marker);
            return source;
        }

        /// <summary>
        /// Converts the source to ProToolsv7 as ProgressWindow.StartSilentConvert and DoWork do.
        /// </summary>
        private static ProToolsv7 Convert(Project source, string folder)
        {
            UserSettings settings = new UserSettings();
            settings.ProjectName = source.Title;
            settings.ProjectFolder = folder;
            settings.TranslateFades = true;
            settings.UseMarkers = true;
            Conversion conversion = new Conversion(source, settings);
            ProToolsv7 target = new ProToolsv7(settings.ProjectName, settings.ProjectFolder, source.SampleRate, source.FrameRateId, source.BitRate, source.Bit16, source.Bit24, source.Bit32);
            Assert.True(conversion.PrepareConversion(target));
            conversion.StartConversion(conversion.UserSettings, new BackgroundWorker(), new DoWorkEventArgs(null));
            return target;
        }

        [Fact]
        public void ConvertedSessionSavesAndLoadsBack()
        {
            using (TestFiles files = new TestFiles())
            {
                ProToolsv7 target = Convert(Source(files), files.Folder);
                Assert.True(target.Save(files.Folder + Path.DirectorySeparatorChar, "Mix" + FormatInfo.ProToolsExtension));
                string saved = Assert.Single(Directory.GetFiles(files.Folder, "Mix*"));

                // Save writes no text line that FormatInfo.GetType knows, so the file is loaded
                // directly, as LoadProjectType does once the type is known.
                ProToolsv7 loaded = new ProToolsv7();
                Assert.True(loaded.Load(saved, null));

                Assert.Equal("Mix", loaded.Title);
                Assert.Equal(new[] { "Track 1", "Track 2" }, loaded.TrackList.ConvertAll(t => t.Name));
                Clip first = Assert.Single(loaded.TrackList[0].ClipList);
                Clip second = Assert.Single(loaded.TrackList[1].ClipList);
                Assert.Equal("clip1", first.Name);
                Assert.Equal("clip2", second.Name);
                Assert.Equal(48000, first.EditInSamples);
                Assert.Equal(96000, second.EditInSamples);
                Assert.Equal(72000, first.DurationSamples);
                Assert.Equal("take1.wav", first.File.FileName);
                Assert.Equal("take2.wav", second.File.FileName);
                Assert.Equal(12000, second.SourceInSamples);
                Assert.Equal(4800, first.FadeIn.Samples);
                Assert.Equal(21, first.FadeIn.Id);
                Assert.Equal(4800, second.FadeOut.Samples);
                Marker marker = Assert.Single(loaded.MarkerList);
                Assert.Equal("Verse", marker.Name);
                Assert.Equal(1000, marker.TimeRead);
            }
        }

        [Fact]
        public void SecondSaveWritesTheSameFile()
        {
            using (TestFiles files = new TestFiles())
            {
                ProToolsv7 target = Convert(Source(files), files.Folder);
                string folder = files.Folder + Path.DirectorySeparatorChar;
                Assert.True(target.Save(folder, "Mix" + FormatInfo.ProToolsExtension));
                string saved = Assert.Single(Directory.GetFiles(files.Folder, "Mix*"));
                long firstLength = new FileInfo(saved).Length;

                // The rendered fade files get new random names, so the two files match in length
                // and content read back, not byte for byte.
                Assert.True(target.Save(folder, "Mix" + FormatInfo.ProToolsExtension));
                Assert.Equal(firstLength, new FileInfo(saved).Length);
                ProToolsv7 loaded = new ProToolsv7();
                Assert.True(loaded.Load(saved, null));
                Assert.Equal(2, loaded.ClipList.Count);
                Assert.Single(loaded.MarkerList);
            }
        }

        [Fact]
        public void LoadRefusesAFileThatIsNoSession()
        {
            using (TestFiles files = new TestFiles())
            {
                Assert.False(new ProToolsv7().Load(files.Text("Notes" + FormatInfo.ProToolsExtension, "no session"), null));
            }
        }
    }
}
