/*
 * Drives the animation toolkit's view model through loading items, saving and reloading a
 * selection preset, and building the in-game zip. All of this happens inside a temp folder made
 * for each test and removed after it.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.AnimationToolkit.ViewModel;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.AnimationToolkit
{
    /// <summary>
    /// Items from a concat list and a source folder, kept in a preset and packed into a zip.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class AnimationToolkitViewModelTests : IDisposable
    {
        private readonly String _folder = Path.Combine(Path.GetTempPath(), "038-animtoolkit-" + Path.GetRandomFileName());

        public AnimationToolkitViewModelTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Cleanup failures are swallowed, so they cannot fail a test that has already passed.
            try { Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void PresetKeepsItemsAndSelectionAndTheZipPacksTheSelectedItems()
        {
            String source = Path.Combine(_folder, "source");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "walk.clip"), "clip");
            File.WriteAllText(Path.Combine(source, "walk.anim"), "anim");
            String concat = Path.Combine(_folder, "list.concatlist");
            // The comment line and the blank line add no item, while the path is listed even
            // though it does not exist.
            File.WriteAllLines(concat, new[] { "# cutscenes", "", Path.Combine(_folder, "missing_cut") });

            AnimationToolkitViewModel vm = new AnimationToolkitViewModel();
            vm.Branch = ToolsRoot.Config.Projects.Single().Branches["dev"];
            vm.OutputFolder = Path.Combine(_folder, "out");
            vm.OpenConcatListFile(concat, false);
            vm.OpenRPFFolder(new[] { source, Path.Combine(_folder, "no_folder") }, true);
            // no_folder gives no item, and passing true keeps the concat item ahead of the source
            // folder.
            Assert.Equal(new[] { Path.Combine(_folder, "missing_cut"), source }, vm.Items.Select(i => i.Path));

            vm.SelectItems(false);
            vm.Items[1].IsSelected = true;
            String preset = Path.Combine(_folder, "preset.animtoolkit");
            vm.SavePreset(preset);
            // Opening no folders without keeping items empties the list, so loading the preset
            // must bring back both items and their selection.
            vm.OpenRPFFolder(new String[0], false);
            vm.LoadPreset(preset);
            Assert.Equal(new[] { false, true }, vm.Items.Select(i => i.IsSelected));

            vm.PreviewIngameClipZip(null);
            Assert.Equal(Path.Combine(source, "walk.clip"), vm.PreviewText);
            vm.CreateIngameZip(null);
            using (ZipFile zip = ZipFile.Read(Path.Combine(vm.OutputFolder, "ingame.zip")))
                Assert.Equal(new[] { "walk.anim", "walk.clip" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n));
        }
    }
}
