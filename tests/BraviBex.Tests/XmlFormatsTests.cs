using System.ComponentModel;
using System.IO;
using BraviBex.Formats;
using BraviBex.Model;
using Xunit;

namespace BraviBex.Tests
{
    public class XmlFormatsTests
    {
        /// <summary>
        /// A source session as a reader builds it: two tracks, a clip with fades on each, one marker.
        /// </summary>
        static Project Source(TestFiles files)
        {
            Project source = new AppleXML("Mix", files.Folder, 48000, 1, 16, true, false, false);
            AudioFile wav = new AudioFile();
            wav.GetHeader(files.Wav("tone.wav", 48000, 1, 96000));
            wav.FileId = 1;
            source.AudioFileList.Add(wav);
            for (int t = 1; t <= 2; t++)
            {
                Track track = new Track();
                track.Nr = t; track.NrOrig = t; track.Name = "Track " + t;
                Clip clip = new Clip();
                clip.Name = "Clip " + t; clip.File = wav; clip.TrackLeft = t; clip.TrackRight = t;
                clip.EditInMillis = 1000 * t; clip.EditInSamples = 48000 * t;
                clip.EditOutMillis = 1000 * t + 1500; clip.EditOutSamples = 48000 * t + 72000;
                clip.DurationMillis = 1500; clip.DurationSamples = 72000;
                clip.SourceOutMillis = 1500; clip.SourceOutSamples = 72000;
                clip.FadeIn = new Fade(); clip.FadeIn.Millis = 100; clip.FadeIn.Samples = 4800;
                clip.FadeOut = new Fade(); clip.FadeOut.Millis = 200; clip.FadeOut.Samples = 9600;
                track.AddClip(clip);
                source.AddAudioTrack(track);
                source.AddClip(clip);
            }
            Marker marker = new Marker();
            marker.Name = "Verse"; marker.TimeRead = 500; marker.TimeWrite = 500;
            source.AddMarker(marker);
            return source;
        }

        /// <summary>
        /// The core calls of ProgressWindow.StartSilentConvert and DoWork for a target.
        /// </summary>
        static string ConvertAndSave(Project source, Project target, string folder)
        {
            UserSettings settings = new UserSettings();
            settings.TranslateFades = true; settings.KeepFadeTimes = true; settings.UseMarkers = true;
            settings.IgnoreEmptyTracks = true; settings.UseSourceFoldersForAudioFiles = true;
            settings.ProjectName = source.Title; settings.ProjectFolder = source.Folder;
            Conversion conversion = new Conversion(source, settings);
            Assert.True(conversion.PrepareConversion(target));
            conversion.HandleMedia(string.Empty, new BackgroundWorker(), new DoWorkEventArgs(null), 0);
            Assert.True(conversion.StartConversion(settings, new BackgroundWorker(), new DoWorkEventArgs(null)));
            Assert.Equal(2, target.TrackList.Count);
            Assert.True(target.Save(folder, "out"));
            return Directory.GetFiles(folder, "out*")[0];
        }

        [Fact]
        public void ConvertedSessionIsSavedInBothXmlFormats()
        {
            using (TestFiles files = new TestFiles())
            {
                string appleFolder = Directory.CreateDirectory(Path.Combine(files.Folder, "apple")).FullName;
                string steinbergFolder = Directory.CreateDirectory(Path.Combine(files.Folder, "steinberg")).FullName;

                string apple = ConvertAndSave(Source(files), new AppleXML("Mix", appleFolder, 48000, 1, 16, true, false, false), appleFolder);
                string steinberg = ConvertAndSave(Source(files), new SteinbergXML("Mix", steinbergFolder, 48000, 1, 16, true, false, false), steinbergFolder);

                Assert.Contains("Clip 2", File.ReadAllText(apple));
                Assert.Contains("Clip 2", File.ReadAllText(steinberg));
                // BraviBexWindow refuses a Steinberg file when this answers non-empty.
                Assert.Equal(string.Empty, new SteinbergXML().DetectTimeSignature(steinberg));
            }
        }

        [Fact]
        public void SteinbergXmlDetectsThePtxVariantAndReadsGlobalSettings()
        {
            using (TestFiles files = new TestFiles())
            {
                string[] lines = { FormatInfo.XMLFormat, "<bin h=\"audio\" i=\"1\"><!-- allocxml -->",
                    "<property from=\"OutputAudioFormatDataSampleRate\" v=\"44100\"/>",
                    "<property from=\"OutputAudioFormatDataSampleSize\" v=\"24\"/>", "</bin>" };
                string xml = files.Text("session.xml", lines);
                string ptx = files.Text("session.ptx", lines);

                Assert.Equal(FormatInfo.FormatStringSteinbergXML, FormatInfo.GetType(xml));
                Assert.Equal(FormatInfo.SteinbergXMLptx, FormatInfo.GetType(ptx));

                // LoadProjectType: SteinbergXML(true) for the .ptx answer.
                SteinbergXML project = new SteinbergXML(true);
                Assert.True(project.Load(ptx, null));
                Assert.Equal(44100, project.SampleRate);
                Assert.Equal(24, project.BitRate);

                Assert.False(new SteinbergXML().Load(files.Text("broken.xml", FormatInfo.XMLFormat, "<bin h=\"audio\">"), null));
            }
        }

        [Fact]
        public void AppleXmlReadsTheChosenOfTwoSequences()
        {
            using (TestFiles files = new TestFiles())
            {
                string path = files.Text("two.xml", FormatInfo.XMLFormat, "<plist version=\"1.0\">",
                    "<sequence id=\"A\"><name>First</name><rate><timebase>25</timebase></rate></sequence>",
                    "<sequence id=\"B\"><name>Second</name><rate><timebase>25</timebase></rate>",
                    "<marker><name>Verse</name><in>250</in><out>-1</out></marker>",
                    "<marker><in>500</in><out>-1</out></marker></sequence>", "</plist>");

                Assert.Equal(FormatInfo.FormatStringAppleXML, FormatInfo.GetType(path));
                AppleXML project = new AppleXML();
                Assert.Equal(new[] { "A", "B" }, project.CheckNumberOfSequences(path));

                Assert.True(project.Load(path, "B"));
                Assert.Equal("Second", project.Title);
                Assert.Equal(3, project.FrameRateId);
                Assert.Equal("Verse", project.MarkerList[0].Name);
                Assert.Equal(10000, project.MarkerList[0].TimeRead);
                // A marker without a name is numbered after those read before it.
                Assert.Equal("Mark 2", project.MarkerList[1].Name);

                // Without a choice, a file with two sequences is not loaded.
                Assert.False(new AppleXML().Load(path, null));
            }
        }
    }
}
