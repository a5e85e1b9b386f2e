using System;
using System.IO;
using System.Text.RegularExpressions;
using LORVIVIO.TechArt.DirectoryManifest;
using Xunit;

namespace LORVIVIO.Tests.TechArtDirectoryManifest
{
    /// <summary>
    /// A manifest built from a folder, saved, loaded back and compared with the folder after it changed.
    /// </summary>
    public class ManifestDocumentTests : IDisposable
    {
        private readonly String _dir;

        public ManifestDocumentTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "148-scratch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_dir, "build", "sub"));
            File.WriteAllText(Path.Combine(_dir, "build", "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(_dir, "build", "sub", "b.txt"), "beta");
            File.WriteAllText(Path.Combine(_dir, "build", "sub", "c.log"), "log");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private String Build(params String[] parts)
        {
            return Path.Combine(_dir, "build", Path.Combine(parts));
        }

        [Fact]
        public void SavedManifestReportsMissingCorruptAndUnexpectedFiles()
        {
            ManifestDocument.CreateFromDirectory(Build()).Save(Path.Combine(_dir, "build"));
            ManifestDocument manifest = ManifestDocument.Load(Path.Combine(_dir, "build" + ManifestDocument.FILE_EXTENSION));
            Assert.Equal(new[] { "a.txt", Path.Combine("sub", "b.txt"), Path.Combine("sub", "c.log") },
                manifest.Items.ConvertAll(i => i.RelativeFilePath));

            File.Delete(Build("a.txt"));
            File.WriteAllText(Build("sub", "b.txt"), "beta, longer");
            File.WriteAllText(Build("d.txt"), "new");

            ValidationResults results = manifest.ValidateDirectory(Build(), findLocalFilesNotInManifest: true);

            Assert.Equal(new[] { Build("a.txt") }, results.MissingFiles);
            Assert.Equal(new[] { Build("sub", "b.txt") }, results.CorruptFiles);
            Assert.Equal(new[] { Build("d.txt") }, results.UnexpectedFiles);
            Assert.Equal("ValidationResults: 1 missing files, 1 corrupt files, 1 unexpected files", results.ToString());
        }

        [Fact]
        public void SameSizeEditIsCorruptOnlyWhenHashesAreCompared()
        {
            ManifestDocument manifest = ManifestDocument.CreateFromDirectory(Build());
            File.WriteAllText(Build("a.txt"), "ALPHA");

            Assert.False(manifest.ValidateDirectory(Build()).HasErrors());
            Assert.Equal(new[] { Build("a.txt") }, manifest.ValidateDirectory(Build(), compareHashes: true).CorruptFiles);
        }

        [Fact]
        public void ExcludedFilesStayOutOfTheManifest()
        {
            ManifestDocument manifest = ManifestDocument.CreateFromDirectory(Build(), excludeRegex: new Regex(@"\.log$"));

            Assert.DoesNotContain(manifest.Items, i => i.RelativeFilePath.EndsWith(".log"));
            Assert.Equal(2, manifest.Items.Count);
        }

        [Fact]
        public void RelativeRootGivesPathsRelativeToIt()
        {
            String root = "148-relative-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            try
            {
                File.WriteAllText(Path.Combine(root, "sub", "b.txt"), "beta");

                ManifestDocument manifest = ManifestDocument.CreateFromDirectory(root);

                Assert.Equal(new[] { Path.Combine("sub", "b.txt") }, manifest.Items.ConvertAll(i => i.RelativeFilePath));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void LoadRefusesAFileWithoutTheManifestExtension()
        {
            Assert.Throws<IOException>(() => ManifestDocument.Load(Build("a.txt")));
        }
    }
}
