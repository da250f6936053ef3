using System.Collections.Generic;
using System.IO;
using BraviBex.Formats;
using BraviBex.Model;
using Xunit;

namespace BraviBex.Tests
{
    public class ProToolsv7Tests
    {
        /// <summary>
        /// The hand-made EDL converted to ProToolsv7 the way StartSilentConvert runs it, and the saved file.
        /// </summary>
        private static Project Convert(TestFiles files, out string saved)
        {
            string folder = Directory.CreateDirectory(Path.Combine(files.Folder, "out")).FullName;
            Project target = SilentConversionTests.ConvertSilently(SoundscapeSamplitudeTests.HandMadeEdl(files), Path.Combine(folder, "Mix" + FormatInfo.ProToolsExtension), 1);
            saved = Assert.Single(Directory.GetFiles(folder, "Mix*"));
            return target;
        }

        [Fact]
        public void ConvertedSessionSavesAndLoadsBack()
        {
            using (TestFiles files = new TestFiles())
            {
                string saved;
                Project target = Convert(files, out saved);

                // Save writes no text line that FormatInfo.GetType knows, so the file is loaded
                // directly, as LoadProjectType does once the type is known.
                ProToolsv7 loaded = new ProToolsv7();
                List<int> progress = new List<int>();
                loaded.ProjectProgress += (sender, percent) => progress.Add(percent);
                Assert.True(loaded.Load(saved, null));

                // ProgressWindow's bar follows the load.
                Assert.NotEmpty(progress);
                Assert.Equal("Mix", loaded.Title);
                Assert.Equal(target.TrackList.ConvertAll(t => t.Name), loaded.TrackList.ConvertAll(t => t.Name));
                for (int t = 0; t < target.TrackList.Count; t++)
                {
                    Assert.Equal(target.TrackList[t].ClipCount, loaded.TrackList[t].ClipCount);
                    for (int c = 0; c < target.TrackList[t].ClipCount; c++)
                    {
                        Clip saved1 = target.TrackList[t].ClipList[c], read = loaded.TrackList[t].ClipList[c];
                        Assert.Equal(saved1.Name, read.Name);
                        Assert.Equal(saved1.EditInSamples, read.EditInSamples);
                        Assert.Equal(saved1.DurationSamples, read.DurationSamples);
                        Assert.Equal(saved1.SourceInSamples, read.SourceInSamples);
                        Assert.Equal(saved1.File.FileName, read.File.FileName);
                        Assert.Equal(saved1.FadeIn.Samples, read.FadeIn.Samples);
                        Assert.Equal(saved1.FadeIn.Id, read.FadeIn.Id);
                        Assert.Equal(saved1.FadeOut.Samples, read.FadeOut.Samples);
                    }
                }
                Marker marker = Assert.Single(loaded.MarkerList);
                Assert.Equal("Scene 2", marker.Name);
                Assert.Equal(target.MarkerList[0].TimeWrite, marker.TimeRead);
            }
        }

        [Fact]
        public void SecondSaveWritesTheSameFile()
        {
            using (TestFiles files = new TestFiles())
            {
                string saved;
                Project target = Convert(files, out saved);
                long firstLength = new FileInfo(saved).Length;

                // The rendered fade files get new random names, so the two files match in length
                // and content read back, not byte for byte. A Unix folder has no drive, and its
                // folder block is written without an error.
                List<string> errors = new List<string>();
                target.WriteLog += (sender, text, isError) => { if (isError) errors.Add(text); };
                Assert.True(target.Save(Path.GetDirectoryName(saved) + Path.DirectorySeparatorChar, "Mix" + FormatInfo.ProToolsExtension));
                Assert.DoesNotContain(StringTable.Strings.Lookup(34610), errors);
                Assert.Equal(firstLength, new FileInfo(saved).Length);
                ProToolsv7 loaded = new ProToolsv7();
                Assert.True(loaded.Load(saved, null));
                Assert.Equal(target.ClipList.Count, loaded.ClipList.Count);
                Assert.Single(loaded.MarkerList);

                // Audio from a second folder, also named "out", under a non-ASCII name: the folder
                // table places it under its own parent, and the fade references still name the fade files.
                string other = Path.Combine(files.Folder, "öther", "out");
                target.AudioFileList[2].FileDirectory = other;
                Assert.True(target.Save(Path.GetDirectoryName(saved) + Path.DirectorySeparatorChar, "Mix" + FormatInfo.ProToolsExtension));
                loaded = new ProToolsv7();
                Assert.True(loaded.Load(saved, null));
                Assert.Contains(other.TrimStart(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, loaded.AudioFileList.ConvertAll(f => f.FilePathOriginal));
                System.Collections.IList read = (System.Collections.IList)typeof(ProToolsv7).GetField("audioFiles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(loaded);
                Assert.Equal(target.AudioFileList.Count + 4, read.Count);
                for (int f = target.AudioFileList.Count; f < read.Count; f++)
                    Assert.StartsWith("BRAVIBEX_FADE", (string)read[f].GetType().GetField("FileName").GetValue(read[f]));

                // A clip whose file index lies past the session's audio files still loads.
                target.ClipList[0].File.FileId = 100;
                Assert.True(target.Save(Path.GetDirectoryName(saved) + Path.DirectorySeparatorChar, "Mix" + FormatInfo.ProToolsExtension));
                Assert.True(new ProToolsv7().Load(saved, null));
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
