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
                fade.Id = 1;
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
                target.WriteLog += (s, text, err) => Console.WriteLine((err ? "ERR " : "") + text);
                Assert.True(target.Save(files.Folder + Path.DirectorySeparatorChar, "Mix" + FormatInfo.ProToolsExtension));
                string[] saved = Directory.GetFiles(files.Folder, "Mix*");
                Assert.Single(saved);

                ProToolsv7 loaded = new ProToolsv7();
                loaded.WriteLog += (s, text, err) => Console.WriteLine((err ? "ERR " : "") + text);
                Assert.True(loaded.Load(saved[0], null));
                Assert.Equal(2, loaded.TrackList.Count);
                foreach (Track t in loaded.TrackList) foreach (Clip c in t.ClipList) Console.WriteLine("DBG " + t.Name + " " + c.Name + " " + c.EditInSamples + " " + c.EditOutSamples + " " + c.SourceInSamples + " " + ((AudioFile)c.File).FileName + " fi=" + (c.FadeIn == null ? "-" : c.FadeIn.Samples + "/" + c.FadeIn.Id) + " fo=" + (c.FadeOut == null ? "-" : c.FadeOut.Samples + "/" + c.FadeOut.Id));
                foreach (Marker m in loaded.MarkerList) Console.WriteLine("DBG m " + m.Name + " " + m.TimeRead);
            }
        }
    }
}
