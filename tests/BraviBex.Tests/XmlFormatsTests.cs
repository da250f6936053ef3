/*
 * Tests the Steinberg XML and Apple XML readers by writing small session files into a temporary
 * folder and checking what the format detection and the `Load` calls report. The helpers `L`, `A`,
 * `E`, `T` and `Lane` assemble element and attribute names from string-table ids, so the markup
 * matches the readers' own token lookups. `LoadAsTheProgramDoes` runs `Load` and then the
 * project's follow-up steps in a fixed order. Each test uses its own `TestFiles` instance, which
 * is disposed at the end of the test.
 */
using System.IO;
using System.Linq;
using BraviBex.Formats;
using BraviBex.Model;
using Xunit;

namespace BraviBex.Tests
{
    public class XmlFormatsTests
    {
        [Fact]
        public void SteinbergXmlDetectsThePtxVariantAndReadsGlobalSettings()
        {
            using (TestFiles files = new TestFiles())
            {
                // The same lines are written under both a .xml and a .ptx name, so only the
                // extension separates the two results that `GetType` returns.
                string[] lines = { FormatInfo.XMLFormat, "<session><!-- allocxml --><bin h=\"audio\" i=\"1\">",
                    "<property from=\"OutputAudioFormatDataSampleRate\" v=\"44100\"/>",
                    "<property from=\"OutputAudioFormatDataSampleSize\" v=\"24\"/>", "</bin></session>" };
                string xml = files.Text("session.xml", lines);
                string ptx = files.Text("session.ptx", lines);

                Assert.Equal(FormatInfo.FormatStringSteinbergXML, FormatInfo.GetType(xml));
                Assert.Equal(FormatInfo.SteinbergXMLptx, FormatInfo.GetType(ptx));

                // LoadProjectType: SteinbergXML(true) for the .ptx answer.
                SteinbergXML project = new SteinbergXML(true);
                // The second argument is null here, while `LoadAsTheProgramDoes` passes the
                // extension and the Apple tests pass a sequence id.
                Assert.True(project.Load(ptx, null));
                // Sample rate and bit depth come from the two properties in the audio bin.
                Assert.Equal(44100, project.SampleRate);
                Assert.Equal(24, project.BitRate);

                // The elements are left unclosed, and `Load` reports this with false rather than
                // by throwing.
                Assert.False(new SteinbergXML().Load(files.Text("broken.xml", FormatInfo.XMLFormat, "<session><bin h=\"audio\">"), null));
            }
        }

        /// <summary>
        /// Looks up a token string by its id, so the markup uses exactly the names the readers
        /// compare against.
        /// </summary>
        static string L(int id) { return StringTable.Strings.Lookup(id); }
        /// <summary>
        /// Builds ` name="value"` with a leading space, so the result can be appended straight
        /// after a tag name.
        /// </summary>
        static string A(int attr, string value) { return " " + L(attr) + "=\"" + value + "\""; }
        // An element named by a token whose key attribute holds a token, as the readers compare them.
        static string E(int tag, int attr, int value, string more, params string[] inner)
        {
            // With no inner content the element is written self-closing; otherwise the inner
            // strings are concatenated between the open and close tags.
            return "<" + L(tag) + A(attr, L(value)) + more + (inner.Length == 0 ? "/>" : ">" + string.Concat(inner) + "</" + L(tag) + ">");
        }

        static string Lane(int tag, int value, string id)
        {
            // Each lane holds one control point at time 0 with value 0.5 and a link duration of
            // 4800. The fade assertion further down expects 4800 samples for both fades.
            return E(tag, 138590, value, A(138630, id), "<component h=\"audioControlPoint\" from=\"LINK\"><link from=\"MEMBER\"><member>",
                "<time from=\"PointNodeTime\" v=\"0\"/><time from=\"PointNodeValue\" v=\"0.5\"/></member></link><time from=\"LinkMembDur\" v=\"4800\"/></component>");
        }

        static Project LoadAsTheProgramDoes(string path)
        {
            // Chooses the variant the same way the first test does, from what `GetType` reports
            // for the path.
            Project project = FormatInfo.GetType(path) == FormatInfo.SteinbergXMLptx ? new SteinbergXML(true) : new SteinbergXML();
            // The follow-up calls run only after a successful load, and in this order: resolving
            // audio files, then making clip names unique, then handling overlapping clips.
            Assert.True(project.Load(path, Path.GetExtension(path)));
            project.UpdateMissingAudioFiles();
            project.MakeClipNamesUnique();
            project.HandleOverlappingClips();
            return project;
        }

        [Fact]
        public void SteinbergXmlReadsTracksClipsFilesFadesAndAutomation()
        {
            using (TestFiles files = new TestFiles())
            {
                // The file name contains an ampersand, so finding this file tests the decoding of
                // the escaped name below.
                files.Wav("a&b.wav", 48000, 1, 96000);
                // The name is escaped twice. XML parsing leaves `a&amp;b`, and only the .ptx
                // reading decodes it once more to `a&b`.
                string name = "a&amp;amp;b";
                // The clip entry carries id 7, a name, a file-name and folder pair, and a nested
                // 24-bit, 96000 value that the .xml case keeps as its bit depth.
                string clip = E(138894, 138590, 138904, A(138630, "7"),
                    E(139298, 139272, 139314, A(139284, name)),
                    E(139326, 139272, 139336, "", E(139382, 139356, 139398, A(139368, name + ".wav")),
                        E(139410, 139356, 139426, A(139368, files.Folder + Path.DirectorySeparatorChar))),
                    E(139438, 139272, 139448, "", E(139478, 139466, 139490, "", E(139514, 139524, 139546, A(139538, "96000"),
                        E(139756, 139568, 139766, A(139580, "24"))))));
                string audioEvent = E(138020, 137998, 138030, A(138012, "11"),
                    E(138638, 138590, 138652, A(138602, "1.5")), E(138666, 138590, 138680, A(138602, "96000")),
                    E(138696, 138590, 138710, A(138602, "480")), E(138762, 138590, 138772, A(138602, "2")),
                    E(138792, 138590, 138802, A(138602, "3")), E(138852, 138590, 138868, A(138602, name)),
                    clip, Lane(138950, 138960, "5"), Lane(138976, 138986, "6"));
                string details = E(136398, 136188, 136408, "", E(136582, 136510, 136598, "", E(136682, 136634, 136698, "",
                    E(136758, 136710, 136774, A(136722, name)))));
                // The content element wraps the audio event, which holds timing values, the clip
                // entry and two automation lanes.
                string content = E(136322, 136188, 136332, A(136202, "0"), E(137944, 137836, 137956, "", audioEvent));
                string volume = E(136354, 136188, 136364, "", E(136868, 136856, 136880, "", E(136944, 136922, 136954, "",
                    E(137222, 137074, 137232, A(137086, "4")), E(137122, 137100, 137132, "", E(137354, 137342, 137366, "",
                        E(137430, 137408, 137440, "", E(137514, 137466, 137528, A(137478, "0.5")), E(137542, 137466, 137556, A(137478, "1"))))))));
                // The session rate of 48000 is what turns sample counts into milliseconds. For
                // example, the duration of 96000 samples reads as 2000 ms.
                string[] lines = { FormatInfo.XMLFormat, "<session><!-- allocxml -->",
                    "<bin h=\"audio\"><property from=\"OutputAudioFormatDataSampleRate\" v=\"48000\"/></bin>",
                    "<interchange from=\"Project\"><track from=\"Project\">" + details + content + volume + "</track></interchange>", "</session>" };

                Project ptx = LoadAsTheProgramDoes(files.Text("session.ptx", lines));
                Track track = ptx.TrackList.Single();
                Assert.Equal("a&b", track.Name);
                // The single volume point is expected at 500 ms.
                Assert.Equal(500, track.VolumePointList.Single().MixPositionInMsec);
                Clip read = ptx.ClipList.Single();
                Assert.Equal(new object[] { "a&b", 1500d, 2000d, 480L, 3, 2 },
                    new object[] { read.Name, read.EditInMillis, read.DurationMillis, read.SourceInSamples, (int)read.Layer, (int)read.Priority });
                // The path is joined from the folder entry, which ends in a separator, and the
                // decoded name plus ".wav". This is why the .ptx read finds the file.
                Assert.Equal(Path.Combine(files.Folder, "a&b.wav"), read.File.FilePath);
                Assert.Equal(7, read.File.OMFSourceId1);
                // Because the file is found, the depth read from the wav, 16, replaces the entry's
                // 24.
                Assert.Equal(16, read.File.BitRate);
                Assert.Equal(new long[] { 4800, 4800 }, new[] { read.FadeIn.Samples, read.FadeOut.Samples });
                Assert.Equal(0, ptx.AudioFilesInError);

                // The same file as .xml is read undecoded: its file is not found, and the clip entry's bit depth stands.
                Project xml = LoadAsTheProgramDoes(files.Text("session.xml", lines));
                Assert.Equal("a&amp;b", xml.TrackList.Single().Name);
                Assert.Equal(24, xml.ClipList.Single().File.BitRate);
                Assert.Equal(1, xml.AudioFilesInError);

                // An event whose audio file entry is missing makes ReadProject fail, and Load with it.
                Assert.False(new SteinbergXML().Load(files.Text("noentry.xml", lines.Select(l => l.Replace(clip, "")).ToArray()), null));
            }
        }

        // An element named by a token around its content.
        static string T(int tag, params string[] inner) { return "<" + L(tag) + ">" + string.Concat(inner) + "</" + L(tag) + ">"; }

        [Fact]
        public void AppleXmlReadsTracksClipsTransitionsMarkersAndFiles()
        {
            using (TestFiles files = new TestFiles())
            {
                files.Wav("a.wav", 48000, 1, 96000);
                // On the 25 frame timebase, the transition from 0 to 25 becomes a 1000 ms fade-in,
                // and the one from 100 to 125 a 1000 ms fade-out.
                string transitionIn = T(18586, T(19362, "0"), T(19376, "25"), T(19386, L(18504)), T(19408, T(19424, L(18570))));
                string transitionOut = T(18586, T(19362, "100"), T(19376, "125"), T(19386, L(18618)));
                // The clip is named Take and refers to file id F1. Its values of 0 and 125 frames
                // at 25 per second give the 0 and 5000 ms edit points.
                string clip = "<" + L(18484) + A(18850, "Take") + ">" + T(18870, T(18906, "25")) + T(18958, "0") + T(18966, "125")
                    + T(18976, "-1") + T(18990, "-1") + "<" + L(19120) + A(19132, "F1") + "/></" + L(18484) + ">";
                string path = files.Text("edit.xml", FormatInfo.XMLFormat, "<plist version=\"1.0\">",
                    "<sequence id=\"S\"><name>Edit</name><rate><timebase>25</timebase></rate>",
                    T(17198, T(17226, T(18214, T(18332, T(18378, "24"), T(18392, "48000"))),
                        T(18248, transitionIn, clip, transitionOut, T(18696, L(18714))))),
                    "<marker><name>Verse</name><in>25</in><out>50</out></marker></sequence>",
                    // ConvertURLtoPath cuts "file://localhost/", the leading "/" of a Unix path with it.
                    "<file id=\"F1\"><name>a.wav</name><pathurl>file://localhost/" + files.Folder + "/a.wav</pathurl><duration>50</duration>",
                    T(17476, T(17600, T(17614, T(17660, "16"), T(17674, "48000")), T(17698, "1"))) + "</file></plist>");

                Assert.Equal(FormatInfo.FormatStringAppleXML, FormatInfo.GetType(path));
                AppleXML project = new AppleXML();
                Assert.True(project.Load(path, null));
                Assert.Equal(48000, project.SampleRate);
                Track track = project.TrackList.Single();
                // Mute comes from the token element written after the clip items.
                Assert.True(track.Mute);
                Clip read = project.ClipList.Single();
                Assert.Equal(new object[] { "Take", 0d, 5000d, 5000d, 14, 1000d, 1000d },
                    new object[] { read.Name, read.EditInMillis, read.EditOutMillis, read.SourceOutMillis, read.FadeIn.Id, read.FadeIn.Millis, read.FadeOut.Millis });
                Assert.Equal(Path.Combine(files.Folder, "a.wav"), read.File.FilePath);
                // The bit depth and channel count are taken from the file element's nested media
                // description.
                Assert.Equal(new[] { 16, 1 }, new[] { read.File.BitRate, (int)read.File.Channels });
                // The one marker, with in 25 and out 50, yields two entries: Verse as a start mark
                // at 1000 ms, and a generated "Mark 1" end mark at 2000 ms. The ordering puts
                // Verse first whatever the list order is.
                Assert.Equal(new[] { "Verse:1000:" + (int)Marker.EnumMarkerRead.START_MARK, "Mark 1:2000:" + (int)Marker.EnumMarkerRead.END_MARK },
                    project.MarkerList.Select(m => m.Name + ":" + m.TimeRead + ":" + m.TypeRead).OrderByDescending(m => m.StartsWith("V")));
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
                // Lists the sequence ids in document order, which lets the caller pick one before
                // loading.
                Assert.Equal(new[] { "A", "B" }, project.CheckNumberOfSequences(path));

                // Here the second argument selects sequence B by id, so sequence A's name and
                // settings are ignored.
                Assert.True(project.Load(path, "B"));
                Assert.Equal("Second", project.Title);
                // The id is derived from B's timebase of 25.
                Assert.Equal(3, project.FrameRateId);
                Assert.Equal("Verse", project.MarkerList[0].Name);
                // 250 frames at 25 per second is 10000 ms. An out value of -1 adds no end mark, so
                // the next entry is the unnamed marker.
                Assert.Equal(10000, project.MarkerList[0].TimeRead);
                // A marker without a name is numbered after those read before it.
                Assert.Equal("Mark 2", project.MarkerList[1].Name);

                // Without a choice, a file with two sequences is not loaded.
                Assert.False(new AppleXML().Load(path, null));
            }
        }
    }
}
