using System;
using System.IO;
using LORVIVIO.Editor.Controls.Settings;
using Xunit;

namespace LORVIVIO.Tests.EditorControls
{
    /// <summary>
    /// Registering and reading settings in the editor settings store.
    /// </summary>
    public class SingleFileSettingsStoreTests
    {
        [Fact]
        public void RegisteredSettingWithoutValueIsRegisteredAndDefault()
        {
            // As the most-recently-used lists do: a key is registered only when the store does not
            // know it yet, so a registered key with no value must count as registered.
            string path = Path.Combine(Path.GetTempPath(), "051-settings-" + Guid.NewGuid().ToString("N") + ".xml");
            SingleFileSettingsStore store = new SingleFileSettingsStore(path);
            SettingStoreKey key = new SettingStoreKey(Guid.NewGuid(), "RecentFiles");

            store.RegisterSetting(key, String.Empty);
            Assert.True(store.HasKeyRegistered(key));
            Assert.True(store.IsDefault(key));

            store.SetSetting(key, "scene.xml");
            Assert.True(store.HasKeyRegistered(key));
            Assert.False(store.IsDefault(key));
            Assert.Equal("scene.xml", store.GetSetting<string>(key));
        }
    }
}
