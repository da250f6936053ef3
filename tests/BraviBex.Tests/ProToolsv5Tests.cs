using System.IO;
using System.Text;
using BraviBex.Formats;
using BraviBex.Model;
using Xunit;

namespace BraviBex.Tests
{
    public class ProToolsv5Tests
    {
        // The folder table of a saved session gives each folder and file name a big-endian length
        // prefix that counts the bytes written for it.
        [Fact]
        public void FolderTableLengthsCountTheNameBytes()
        {
            using (TestFiles files = new TestFiles())
            {
                Directory.CreateDirectory(Path.Combine(files.Folder, "Dés"));
                AudioFile file = new AudioFile();
                file.GetHeader(files.Wav(Path.Combine("Dés", "Réa.wav"), 48000, 2, 4800));
                ProToolsv5 p = new ProToolsv5();
                p.Title = "Mix";
                p.SampleRate = 48000;
                p.Folder = files.Folder;
                p.AudioFileList.Add(file);
                Assert.True(p.Save(files.Folder, "Mix.ptx"));

                // Save scrambles each byte with a key that grows by 35.
                byte[] b = File.ReadAllBytes(Path.Combine(files.Folder, "Mix.ptx"));
                for (int i = 0; i < b.Length; i++)
                    b[i] ^= (byte)(i * 35);
                string text = Encoding.GetEncoding(28591).GetString(b);
                foreach (string name in new[] { "Dés", "Réa.wav" })
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(name);
                    int at = text.IndexOf(Encoding.GetEncoding(28591).GetString(bytes), System.StringComparison.Ordinal);
                    Assert.True(at >= 4, name);
                    Assert.Equal(new byte[] { 0, 0, 0, (byte)bytes.Length }, new[] { b[at - 4], b[at - 3], b[at - 2], b[at - 1] });
                }
            }
        }
    }
}
