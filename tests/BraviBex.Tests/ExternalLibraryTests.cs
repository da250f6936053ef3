using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BraviBex.Formats;
using BraviBex.Model;
using Xunit;

namespace BraviBex.Tests
{
    /// <summary>
    /// Sonar and SteinbergNative through the stand-in libraries libCKPC.so and libSBPC.so
    /// (stubs/ExternalLibrary.c): a converted project is saved, then loaded by a new instance the
    /// way BraviBexWindow loads a source.
    /// </summary>
    public class ExternalLibraryTests
    {
        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string aFile, int aMode);

        /// <summary>
        /// xunit runs a shadow copy of BraviBex.dll, away from the libraries the build puts beside
        /// it in bin: loading them from bin first lets Mono's dlopen("libCKPC.so") find them by soname.
        /// </summary>
        static ExternalLibraryTests()
        {
            string bin = Path.GetDirectoryName(new Uri(typeof(ExternalLibraryTests).Assembly.CodeBase).LocalPath);
            foreach (string library in new[] { "libCKPC.so", "libSBPC.so" })
                Assert.NotEqual(IntPtr.Zero, dlopen(Path.Combine(bin, library), 0x102));
        }

        /// <summary>
        /// Fills aProject the way Conversion leaves a target: tracks numbered by position, clips
        /// numbered across the project, track automation (PointRef 1), markers.
        /// </summary>
        static void FillConverted(Project aProject, AudioFile aFile)
        {
            aProject.Title = "Mix";
            aProject.SampleRate = 44100;
            aProject.BitRate = 24;
            string[] names = { "Kick", "Kick", "Bass" };
            for (int t = 1; t <= 2; t++)
            {
                Track track = new Track { Nr = t, Name = "Track" + t, Gain = t, Solo = t == 2, Mute = t == 1 };
                aProject.AddAudioTrack(track);
                for (int c = 0; c < 3 - t; c++)
                {
                    int nr = aProject.ClipCount + 1;
                    Clip clip = new Clip { Nr = nr, Name = names[nr - 1], File = aFile, Locked = nr == 2,
                        SourceInSamples = 100 * nr, SourceOutSamples = 100 * nr + 44100,
                        EditInSamples = 88200 * nr, EditOutSamples = 88200 * nr + 44100 };
                    clip.FadeIn.Id = 21;
                    clip.FadeIn.Samples = 4410 * nr;
                    // The last clip has a fade-in and no fade-out.
                    if (nr < 3)
                    {
                        clip.FadeOut.Id = 13;
                        clip.FadeOut.Samples = 441 * nr;
                    }
                    track.AddClip(clip);
                    aProject.AddClip(clip);
                }
                track.VolumePointList.Add(new VolumePoint { MixPositionInSamples = 1000.5 * t, Value = 7 * t });
                track.PanPointList.Add(new PanPoint { MixPositionInSamples = 2000 * t, Value = 3 * t });
            }
            aProject.AddMarker(new Marker { Name = "Verse", Description = "first verse", TimeWrite = 88200, TypeWrite = 1,
                Locked = true, PQData = true, ISRC = "NLABC0100001", CopyPermit = 1, Preemphasis = 2 });
        }

        /// <summary>
        /// BraviBexWindow's load of a source: Load, then the clean-up calls in its order.
        /// </summary>
        static Project LoadAsWindow(Project aProject, string aPath)
        {
            Assert.True(aProject.Load(aPath, null));
            aProject.UpdateMissingAudioFiles();
            aProject.MakeClipNamesUnique();
            aProject.HandleOverlappingClips();
            return aProject;
        }

        static void AssertSameSession(Project aSaved, Project aLoaded)
        {
            Assert.Equal("Mix", aLoaded.Title);
            Assert.Equal(44100, aLoaded.SampleRate);
            Assert.Equal(24, aLoaded.BitRate);
            Assert.Equal(aSaved.TrackList.Select(t => t.Nr + t.Name + t.Gain + t.Solo + t.Mute + t.ClipCount),
                         aLoaded.TrackList.Select(t => t.Nr + t.Name + t.Gain + t.Solo + t.Mute + t.ClipCount));
            IEnumerable<string> Clips(Project p) => p.TrackList.SelectMany(t => t.ClipList).Select(c =>
                string.Join("|", c.Nr, c.TrackNr, c.SourceInSamples, c.SourceOutSamples, c.EditInSamples, c.EditOutSamples, c.Locked,
                            c.FadeIn.Id, c.FadeIn.Samples, c.FadeOut.Id, c.FadeOut.Samples));
            Assert.Equal(Clips(aSaved), Clips(aLoaded));
            // The window makes the repeated name unique.
            Assert.Equal(new[] { "Kick", "Kick:1", "Bass" }, aLoaded.TrackList.SelectMany(t => t.ClipList).Select(c => c.Name));
            // Milliseconds come from the sample rate read with the project: 4410 samples at 44.1 kHz.
            Assert.Equal(100, aLoaded.TrackList[0].ClipList[0].FadeIn.Millis);
            IEnumerable<string> Points(Project p) => p.TrackList.Select(t => string.Join("|",
                t.VolumePointList.Select(v => "v" + v.MixPositionInSamples + "=" + v.Value).Concat(
                t.PanPointList.Select(v => "p" + v.MixPositionInSamples + "=" + v.Value))));
            Assert.Equal(new[] { "v1000.5=7|p2000=3", "v2001=14|p4000=6" }, Points(aLoaded));
            Marker marker = Assert.Single(aLoaded.MarkerList);
            Assert.Equal("Verse|first verse|88200|1|True|True|NLABC0100001|1|2", string.Join("|", marker.Name, marker.Description,
                marker.TimeRead, marker.TypeRead, marker.Locked, marker.PQData, marker.ISRC, marker.CopyPermit, marker.Preemphasis));
        }

        [Fact]
        public void SonarSessionComesBackThroughTheStandIn()
        {
            using (TestFiles files = new TestFiles())
            {
                Sonar saved = new Sonar();
                FillConverted(saved, null);
                Assert.True(saved.Save(files.Folder, "s"));

                // The window names the file by its first line and reads the loaded project's Format.
                string path = Path.Combine(files.Folder, "s.prfx");
                Assert.Equal(FormatInfo.FormatStringSonar, FormatInfo.GetType(path));
                Project loaded = LoadAsWindow(new Sonar(), path);
                AssertSameSession(saved, loaded);
                Assert.Equal(FormatInfo.FormatStringSonar, loaded.Format);
            }
        }

        [Fact]
        public void SteinbergNativeSessionComesBackThroughTheStandIn()
        {
            using (TestFiles files = new TestFiles())
            {
                AudioFile wav = new AudioFile();
                wav.GetHeader(files.Wav("a.wav", 44100, 1, 44100));
                SteinbergNative saved = new SteinbergNative();
                saved.Format = FormatInfo.SteinbergNativeNuendo;
                FillConverted(saved, wav);
                Assert.True(saved.Save(files.Folder, "n"));

                SteinbergNative loaded = new SteinbergNative();
                loaded.Format = FormatInfo.SteinbergNativeNuendo;
                AssertSameSession(saved, LoadAsWindow(loaded, Path.Combine(files.Folder, "n.npr")));
                // Clips find their file in the library's audio file list by name.
                Assert.All(loaded.ClipList, c => Assert.Equal(wav.FilePath, c.File.FilePath));
            }
        }

        /// <summary>
        /// A session saved through the stand-in, loaded as the window loads a source, then the core
        /// calls of its conversion to a SAMplitude target: the clips keep their files.
        /// </summary>
        [Fact]
        public void LoadedSessionConvertsWithItsClipsAndFiles()
        {
            foreach (Func<Project> make in new Func<Project>[] { () => new Sonar(), () => new SteinbergNative { Format = FormatInfo.SteinbergNativeNuendo } })
                using (TestFiles files = new TestFiles())
                {
                    Project saved = make(), source = make();
                    AudioFile wav = new AudioFile();
                    wav.GetHeader(files.Wav("a.wav", 44100, 1, 441000));
                    FillConverted(saved, wav);
                    // The first two clips overlap.
                    saved.TrackList[0].ClipList[0].EditOutSamples += 88200;
                    Assert.True(saved.Save(files.Folder, "s"));
                    LoadAsWindow(source, Path.Combine(files.Folder, source is Sonar ? "s.prfx" : "s.npr"));

                    UserSettings settings = new UserSettings { FileName = Path.Combine(files.Folder, "t"), ProjectFolder = source.Folder,
                        ProjectName = source.Title, SampleRate = (int)source.SampleRate, BitRate = source.BitRate, TargetAudioBitRate = source.BitRate,
                        FrameRateID = source.FrameRateId, UseSourceFoldersForAudioFiles = true, KeepFadeTimes = true };
                    Conversion conversion = new Conversion(source, settings);
                    SAMplitude target = new SAMplitude(source.Title, source.Folder, source.SampleRate, source.FrameRateId, source.BitRate, source.Bit16, source.Bit24, source.Bit32);
                    Assert.True(conversion.PrepareConversion(target));
                    BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
                    DoWorkEventArgs e = new DoWorkEventArgs(settings.FileName);
                    conversion.HandleMedia(files.Folder + Path.DirectorySeparatorChar, worker, e, 0);
                    Assert.True(conversion.StartConversion(settings, worker, e));
                    Assert.True(target.Save(files.Folder + Path.DirectorySeparatorChar, "t"));

                    Assert.Equal(new[] { "Kick", "Kick:1", "Bass" }, target.ClipList.Select(c => c.Name));
                    Assert.All(target.ClipList, c => Assert.Equal(wav.FilePath, c.File.FilePath));
                }
        }

        [Fact]
        public void AFileTheLibraryCannotReadGivesNoTracksAndAnError()
        {
            using (TestFiles files = new TestFiles())
            {
                string path = files.Text("x.prfx", "SONAR project");
                foreach (Project project in new Project[] { new Sonar(), new SteinbergNative() })
                {
                    List<string> errors = new List<string>();
                    project.WriteLog += (sender, text, isError) => errors.Add(text);
                    Assert.False(project.Load(path, null));
                    Assert.Empty(project.TrackList);
                    Assert.Contains(errors, e => e.StartsWith("Failed to re", System.StringComparison.OrdinalIgnoreCase));
                }
            }
        }
    }
}
