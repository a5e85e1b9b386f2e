using System;
using System.IO;
using LORVIVIO.Editor.Controls;
using Xunit;

namespace LORVIVIO.Tests.EditorControls
{
    /// <summary>
    /// The theme read from the editor settings file.
    /// </summary>
    public class ThemeSettingsTests
    {
        [Fact]
        public void ThemeIsReadFromItsGroupInTheSettingsFile()
        {
            // The settings store loads only where WPF runs, so the file is written here in the
            // store's format: one Group element per group id, one Setting element per name.
            string path = Path.Combine(Path.GetTempPath(), "051-settings-" + Guid.NewGuid().ToString("N") + ".xml");
            string groupId = RsApplicationThemeEngine.ThemeSetting.GroupId.ToString("D").ToUpper();
            File.WriteAllText(
                path,
                "<Settings>" +
                "<Group Id=\"" + Guid.NewGuid().ToString("D") + "\"><Setting Name=\"ApplicationTheme\">Dark</Setting></Group>" +
                "<Group Id=\"" + groupId + "\"><Setting Name=\"ApplicationTheme\">LightAlternative</Setting></Group>" +
                "</Settings>");
            try
            {
                Assert.Equal(
                    ApplicationTheme.LightAlternative,
                    RsApplicationThemeEngine.ReadThemeFromSettingsFile(path, ApplicationTheme.Light));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UnreadableSettingsFileGivesTheDefaultTheme()
        {
            string path = Path.Combine(Path.GetTempPath(), "051-settings-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, "<Settings><Group Id=");
            try
            {
                Assert.Equal(
                    ApplicationTheme.Dark,
                    RsApplicationThemeEngine.ReadThemeFromSettingsFile(path, ApplicationTheme.Dark));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
