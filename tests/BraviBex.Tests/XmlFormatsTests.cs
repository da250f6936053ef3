using System.IO;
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
