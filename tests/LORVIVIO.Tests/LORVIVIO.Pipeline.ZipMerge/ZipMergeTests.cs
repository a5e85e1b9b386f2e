/*
 * Calls the ZipMerge program's private Main in this process on small zips the tests build, then
 * reads the merged result. MakeZip fills each entry with "zipname:entry", so a test can tell which
 * source an entry came from. The tests cover source order, replacement of an entry that appears
 * twice, a bare output name, and failures that must not touch an existing output. Dispose ignores
 * deletion errors.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Ionic.Zip;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.ZipMerge
{
    /// <summary>
    /// Runs the program's entry point on zips the tests make.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ZipMergeTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "116-zipmerge-" + Path.GetRandomFileName());

        public ZipMergeTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Entries are added from strings, so no files on disk are needed for the zip's contents.
        /// </summary>
        private string MakeZip(string name, params string[] entries)
        {
            string path = Path.Combine(_folder, name);
            using (ZipFile zip = new ZipFile())
            {
                foreach (string entry in entries)
                    zip.AddEntry(entry, name + ":" + entry);
                zip.Save(path);
            }
            return (path);
        }

        /// <summary>
        /// The tools root on this process's environment is swapped for the run and restored in
        /// finally, so the class shares the "RS_TOOLSROOT" collection.
        /// </summary>
        private static int Run(params string[] args)
        {
            string saved = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            try
            {
                MethodInfo main = Type.GetType("LORVIVIO.Pipeline.ZipMerge.Program, LORVIVIO.Pipeline.ZipMerge", true)
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                return ((int)main.Invoke(null, new object[] { args }));
            }
            finally
            {
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", saved);
            }
        }

        [Fact]
        public void SourcesAreCopiedInOrderIntoANewOutputFolder()
        {
            string a = MakeZip("a.zip", "x.txt", "common.txt");
            string b = MakeZip("b.zip", "y.txt");
            string output = Path.Combine(_folder, "out", "merged.zip");

            // "--reverse" makes b's y.txt come first, followed by a's entries in their own order;
            // the "out" folder does not exist yet and must be created.
            Assert.Equal(0, Run("--output", output, "--reverse", a, b));

            using (ZipFile merged = ZipFile.Read(output))
            {
                Assert.Equal(new[] { "y.txt", "x.txt", "common.txt" }, merged.Entries.Select(e => e.FileName));
                using (StreamReader reader = new StreamReader(merged["x.txt"].OpenReader()))
                    Assert.Equal("a.zip:x.txt", reader.ReadToEnd());
            }
        }

        [Fact]
        public void EntryOfALaterSourceReplacesTheEntryWithTheSamePath()
        {
            string a = MakeZip("a.zip", "x.txt", "common.txt");
            string b = MakeZip("b.zip", "common.txt");
            string output = Path.Combine(_folder, "merged.zip");

            // Without reversing, a comes first and b's common.txt replaces a's, while still
            // keeping its original place after x.txt.
            Assert.Equal(0, Run("--output", output, a, b));

            using (ZipFile merged = ZipFile.Read(output))
            {
                Assert.Equal(new[] { "x.txt", "common.txt" }, merged.Entries.Select(e => e.FileName));
                using (StreamReader reader = new StreamReader(merged["common.txt"].OpenReader()))
                    Assert.Equal("b.zip:common.txt", reader.ReadToEnd());
            }
        }

        [Fact]
        public void OutputGivenAsABareFileNameIsWrittenToTheCurrentFolder()
        {
            string a = MakeZip("a.zip", "x.txt");
            string b = MakeZip("b.zip", "y.txt");

            string saved = Directory.GetCurrentDirectory();
            // Main runs in this process, so a bare output name resolves against the process's
            // current folder; that folder is restored in finally.
            Directory.SetCurrentDirectory(_folder);
            try
            {
                Assert.Equal(0, Run("--output", "merged.zip", a, b));
            }
            finally
            {
                Directory.SetCurrentDirectory(saved);
            }

            using (ZipFile merged = ZipFile.Read(Path.Combine(_folder, "merged.zip")))
                Assert.Equal(new[] { "x.txt", "y.txt" }, merged.Entries.Select(e => e.FileName));
        }

        [Fact]
        public void MissingSourceOrExistingOutputFailsAndLeavesTheOutput()
        {
            string a = MakeZip("a.zip", "x.txt");
            string output = Path.Combine(_folder, "merged.zip");
            File.WriteAllText(output, "old");

            // The second source does not exist, so the run fails and the old output file is not
            // overwritten.
            Assert.Equal(1, Run("--output", output, a, Path.Combine(_folder, "missing.zip")));
            // Here both sources exist, yet the run must still fail while the output file is
            // already on disk.
            Assert.Equal(1, Run("--output", output, a, a));
            Assert.Equal("old", File.ReadAllText(output));
        }
    }
}
