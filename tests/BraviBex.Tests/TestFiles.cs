/*
 * Creates a uniquely named temporary folder and writes test fixtures into it: CRLF text files,
 * 16-bit PCM WAV files and a fixed video-only AVI header. Each writer returns the full path of the
 * file it wrote. Dispose deletes the whole folder, so those paths are gone afterwards.
 */
using System;
using System.IO;
using System.Text;

namespace BraviBex.Tests
{
    /// <summary>
    /// Files the tests write: a temporary folder, text files and PCM WAV files.
    /// </summary>
    public sealed class TestFiles : IDisposable
    {
        public readonly string Folder;

        public TestFiles()
        {
            // The GUID in "N" form is 32 hex digits without hyphens, giving each instance its own
            // folder.
            Folder = Path.Combine(Path.GetTempPath(), "bravibex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public string Text(string aName, params string[] aLines)
        {
            string path = Path.Combine(Folder, aName);
            // Every line, the last included, ends in CRLF, so with no lines the file holds just
            // "\r\n".
            File.WriteAllText(path, string.Join("\r\n", aLines) + "\r\n");
            return path;
        }

        /// <summary>
        /// A 16-bit PCM WAV file of aFrames frames holding a ramp.
        /// </summary>
        public string Wav(string aName, int aSampleRate, int aChannels, int aFrames)
        {
            string path = Path.Combine(Folder, aName);
            int dataSize = aFrames * aChannels * 2;
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts the bytes after this field: 4 for "WAVE", 24 for the fmt
                // chunk and 8 for the data header, hence 36 plus the data.
                w.Write(36 + dataSize);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)aChannels);
                w.Write(aSampleRate);
                // This is the byte rate: 44100 Hz stereo gives 176400.
                w.Write(aSampleRate * aChannels * 2);
                w.Write((short)(aChannels * 2));
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(dataSize);
                // Samples are interleaved and count 0 to 1999, then repeat.
                for (int i = 0; i < aFrames * aChannels; i++)
                    w.Write((short)(i % 2000));
            }
            return path;
        }

        /// <summary>
        /// A video-only AVI header: 320 x 240, 3 frames at 25 per second, ending with an empty idx1.
        /// </summary>
        public string Avi(string aName)
        {
            string path = Path.Combine(Folder, aName);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                // 212 is 4 for "AVI ", plus 8 + 192 for the hdrl LIST, plus 8 for the empty idx1.
                w.Write(212);
                w.Write(Encoding.ASCII.GetBytes("AVI LIST"));
                w.Write(192);
                w.Write(Encoding.ASCII.GetBytes("hdrlavih"));
                w.Write(56);
                // 40000 microseconds per frame gives 25 fps, with 3 frames, 1 stream and a 320 by
                // 240 frame.
                foreach (int value in new[] { 40000, 0, 0, 0, 3, 0, 1, 0, 320, 240, 0, 0, 0, 0 })
                    w.Write(value);
                w.Write(Encoding.ASCII.GetBytes("LIST"));
                w.Write(116);
                w.Write(Encoding.ASCII.GetBytes("strlstrh"));
                w.Write(56);
                w.Write(Encoding.ASCII.GetBytes("vidsDIB "));
                // Scale 1 and rate 25 give 25 fps, and the length is 3 frames.
                foreach (int value in new[] { 0, 0, 0, 1, 25, 0, 3, 0, 0, 0, 0, 0 })
                    w.Write(value);
                w.Write(Encoding.ASCII.GetBytes("strf"));
                w.Write(40);
                // 0x180001 packs 1 plane in the low 16 bits and 24 bits per pixel in the high 16
                // bits.
                foreach (int value in new[] { 40, 320, 240, 0x180001, 0, 0, 0, 0, 0, 0 })
                    w.Write(value);
                w.Write(Encoding.ASCII.GetBytes("idx1"));
                w.Write(0);
            }
            return path;
        }

        public void Dispose()
        {
            // Only IOException is swallowed; the folder then stays on disk.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
