using System.IO;
using System.Xml.Serialization;
using BraviBex.Model;
using Xunit;

namespace BraviBex.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// A preset as BraviBexWindow.SaveUserSettings(path) writes it, read back as the shortcut list reads it.
        /// </summary>
        [Fact]
        public void PresetsReaderReadsTheTargetFormatTheWindowSaves()
        {
            using (TestFiles files = new TestFiles())
            {
                string path = Path.Combine(files.Folder, "preset.bbx");
                UserSettings settings = new UserSettings();
                settings.TargetFormatIndex = 3;
                XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));
                // The second argument false overwrites any file already there. Close flushes the
                // writer before the file is read back.
                StreamWriter writer = new StreamWriter(path, false);
                serializer.Serialize(writer, settings);
                writer.Close();

                Assert.Equal(3, HelperMethods.GetTargetFormatIndexFromSettingsFile(path));
                // Well-formed XML without the serialized settings gives -1, as does a missing
                // file.
                Assert.Equal(-1, HelperMethods.GetTargetFormatIndexFromSettingsFile(files.Text("other.bbx", "<settingFile/>")));
                Assert.Equal(-1, HelperMethods.GetTargetFormatIndexFromSettingsFile(Path.Combine(files.Folder, "missing.bbx")));
            }
        }
    }
}
