/*
 * Tests FormatInfo's format detection, its format lists and its conversion rule, and the reading
 * of wave headers by AudioFile and WAVEFile. Tests that need files take paths from a TestFiles
 * instance held in a using block. The WAVEFile checks edit a written header by byte offset to
 * reach chunk layouts beyond the plain one.
 */
using System.Collections.Generic;
using System.IO;
using BraviBex.Audio_Formats;
using BraviBex.Model;
using Xunit;

namespace BraviBex.Tests
{
    public class FormatInfoTests
    {
        [Fact]
        public void GetTypeNamesTheFormatFromTheFirstLines()
        {
            using (TestFiles files = new TestFiles())
            {
                string edl = files.Text("a.txt", FormatInfo.SamplitudeEdlIdentifier + " [M.3]");
                string sonar = files.Text("b.txt", "SONAR project");
                string steinberg = files.Text("c.xml", FormatInfo.XMLFormat, "<allocxml>");
                string apple = files.Text("d.xml", FormatInfo.XMLFormat, "<plist version=\"1.0\">");
                string unknown = files.Text("e.txt", "nothing known");

                Assert.Equal(FormatInfo.FormatStringSSamplitude, FormatInfo.GetType(edl));
                Assert.Equal(FormatInfo.FormatStringSonar, FormatInfo.GetType(sonar));
                Assert.Equal(FormatInfo.FormatStringSteinbergXML, FormatInfo.GetType(steinberg));
                Assert.Equal(FormatInfo.FormatStringAppleXML, FormatInfo.GetType(apple));
                Assert.Equal("unknown filetype", FormatInfo.GetType(unknown));
                // Unknown first line: only the extension is left to go by.
                Assert.Equal(FormatInfo.FormatStringSSamplitude, FormatInfo.GetType(files.Text("f.edl", "x")));

                // The index is the position of the same description in the known list.
                Assert.Equal(FormatInfo.GetKnownFileFormatDescriptions().IndexOf(FormatInfo.FormatStringAppleXML), FormatInfo.GetFileFormatDescriptionIndex(apple));
                Assert.Equal(-1, FormatInfo.GetFileFormatDescriptionIndex(unknown));
                // A missing file gives -1 even though an existing file with the .edl extension is
                // named by its extension.
                Assert.Equal(-1, FormatInfo.GetFileFormatDescriptionIndex(files.Folder + "/missing.edl"));
            }
        }

        [Fact]
        public void FormatListsAndConversionRules()
        {
            // All three lists hold six entries.
            Assert.Equal(6, FormatInfo.GetConversionTargetFormats().Length);
            Assert.Equal(6, FormatInfo.GetTargetExtensions().Length);
            Assert.Equal(6, FormatInfo.GetKnownFileFormatDescriptions().Count);
            // A format index paired with itself is refused, and the rule is not symmetric: 0 with
            // 4 fails while 4 with 0 passes.
            Assert.False(FormatInfo.CanConvert(2, 2));
            Assert.False(FormatInfo.CanConvert(0, 4));
            Assert.True(FormatInfo.CanConvert(4, 0));
            Assert.True(FormatInfo.CanConvert(1, 3));
        }

        [Fact]
        public void GetHeaderReadsAWaveFile()
        {
            using (TestFiles files = new TestFiles())
            {
                AudioFile audioFile = new AudioFile();
                // This is 16-bit stereo at 48 kHz with 4800 frames, so DataSize is 4800 × 2
                // channels × 2 bytes = 19200.
                audioFile.GetHeader(files.Wav("tone.wav", 48000, 2, 4800));

                Assert.Equal(48000, audioFile.SampleRate);
                Assert.Equal(16, audioFile.BitRate);
                Assert.Equal(2, audioFile.Channels);
                Assert.Equal(4800, audioFile.SampleCount);
                Assert.Equal(4800 * 2 * 2, audioFile.DataSize);
                Assert.Equal(1, audioFile.TypeId);
                Assert.Equal("tone", audioFile.FileBaseName);

                // A PCM "fmt " chunk of 18 bytes (with an empty extension) read by WAVEFile, in an
                // 8-bit mono file of 19 samples whose data chunk ends with the pad byte.
                byte[] wav = File.ReadAllBytes(files.Wav("ext.wav", 44100, 1, 10));
                // In the canonical 44-byte header, offset 28 is the byte rate: 44100 × 1 channel ×
                // 1 byte for 8-bit mono.
                System.BitConverter.GetBytes(44100).CopyTo(wav, 28);
                wav[32] = 1;
                wav[34] = 8;
                // The data size at offset 40 becomes an odd 19. The 20 data bytes already there
                // then hold those 19 bytes plus one pad byte.
                wav[40] = 19;
                List<byte> bytes = new List<byte>(wav);
                // Two zero bytes after the 16 standard fmt bytes form an empty extension and shift
                // every later offset by 2.
                bytes.InsertRange(36, new byte[2]);
                // The fmt chunk size at 16 grows to 18 to cover the extension.
                bytes[16] = 18;
                WAVEFile wave = new WAVEFile("RIFF", "WAVE", bytes.Count);
                BinaryReader reader = new BinaryReader(new MemoryStream(bytes.ToArray()));
                reader.BaseStream.Position = 12;
                wave.GetInfo(reader, 12);
                // These values come from the edited fields: DataSize is the declared 19, not the
                // 20 bytes present.
                Assert.Equal(new long[] { 1, 44100, 1, 8, 19 }, new long[] { wave.Channels, wave.SampleRate, wave.BlockAlign, wave.BitRate, wave.DataSize });

                // Text tags inside a LIST INFO chunk after the data.
                bytes.AddRange(System.Text.Encoding.ASCII.GetBytes("LIST\x0e\0\0\0INFOICRD\x02\0\0\0ab"));
                // The appended LIST chunk is 14 bytes long: "INFO", the ICRD id, its size and the
                // text "ab". GetInfo gives that text back as ListComments.
                wave = new WAVEFile("RIFF", "WAVE", bytes.Count);
                reader = new BinaryReader(new MemoryStream(bytes.ToArray()));
                reader.BaseStream.Position = 12;
                wave.GetInfo(reader, 12);
                Assert.Equal("ab", wave.ListComments);
            }
        }
    }
}
