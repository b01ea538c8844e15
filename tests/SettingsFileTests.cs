/*
 * Writes typed settings through one SettingsFile, saves them to a temp file, and checks that a
 * second instance reads them back as the same types, with defaults for absent keys, sections or
 * files.
 */
using System.IO;
using Serenity.Functions;
using Xunit;

namespace Serenity.Tests
{
    public class SettingsFileTests
    {
        [Fact]
        public void SettingsComeBackTypedAndMissingOnesGiveTheDefault()
        {
            string path = Path.GetTempFileName();
            SettingsFile settings = new(path);
            settings.WriteSetting("Window", "Height", 512.5);
            settings.WriteSetting("Window", "Maximized", true);
            settings.WriteSetting("SPSettings", "Random", 2);
            // This value carries an equals sign, spaces and backslashes, and must come back
            // unchanged.
            settings.WriteSetting("SPSettings", "LastPath", @"C:\Music\A = B");
            settings.Save();

            SettingsFile read = new(path);
            Assert.Equal(512.5, read.ReadSetting("Window", "Height", 0.0));
            Assert.True(read.ReadSetting("Window", "Maximized", false));
            Assert.Equal(2, read.ReadSetting("SPSettings", "Random", 0));
            Assert.Equal(@"C:\Music\A = B", read.ReadSetting("SPSettings", "LastPath", string.Empty));
            Assert.Equal(7, read.ReadSetting("SPSettings", "Missing", 7));
            Assert.Equal("none", read.ReadSetting("Missing", "LastPath", "none"));
            // Reading from a path that was never written still yields the given default.
            Assert.Equal(300.0, new SettingsFile(path + ".absent").ReadSetting("Window", "Width", 300.0));
            File.Delete(path);
        }
    }
}
