/*
 * Calls the ZipCreate program's private Main in this process with a file list the tests write,
 * then opens the zip it produced. The constructor makes folders "one" and "two" that both hold an
 * a.txt, so duplicate entry names can be tested. List overwrites list.txt inside that same folder,
 * which means list.txt itself can end up in a recursive wildcard. Dispose ignores deletion errors
 * so that cleanup never fails a test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Ionic.Zip;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.ZipCreate
{
    /// <summary>
    /// Runs the program's entry point on file lists the tests make.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ZipCreateTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "115-zipcreate-" + Path.GetRandomFileName());

        public ZipCreateTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "one"));
            Directory.CreateDirectory(Path.Combine(_folder, "two"));
            File.WriteAllText(Path.Combine(_folder, "one", "a.txt"), "one-a");
            File.WriteAllText(Path.Combine(_folder, "one", "b.txt"), "one-b");
            File.WriteAllText(Path.Combine(_folder, "two", "a.txt"), "two-a");
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private string List(params string[] lines)
        {
            string path = Path.Combine(_folder, "list.txt");
            File.WriteAllLines(path, lines);
            return (path);
        }

        /// <summary>
        /// The tools root is set on this process's own environment and restored in finally, which
        /// is why the class shares the "RS_TOOLSROOT" collection and never runs in parallel with
        /// other tests that change it.
        /// </summary>
        private static int Run(params string[] args)
        {
            string saved = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            try
            {
                // The type is loaded by its assembly-qualified name, throwing if it is absent, and
                // Main is found among the non-public static methods.
                MethodInfo main = Type.GetType("LORVIVIO.Pipeline.ZipCreate.Program, LORVIVIO.Pipeline.ZipCreate", true)
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                return ((int)main.Invoke(null, new object[] { args }));
            }
            finally
            {
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", saved);
            }
        }

        [Fact]
        public void WildcardAndFileLinesAreZippedAndTheLastDuplicateWins()
        {
            // The first line zips one's *.txt at the root (a.txt, b.txt); the second adds
            // two/a.txt under the name after the semicolon, "a.txt", so that name appears twice.
            string list = List(Path.Combine(_folder, "one") + ",*.txt", Path.Combine(_folder, "two", "a.txt") + ";a.txt");
            string output = Path.Combine(_folder, "out.zip");

            Assert.Equal(0, Run("--output", output, "--filelist", list, "--dupebehaviour", "LastFileWins"));

            using (ZipFile zip = ZipFile.Read(output))
            {
                Assert.Equal(new[] { "a.txt", "b.txt" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n));
                using (StreamReader reader = new StreamReader(zip["a.txt"].OpenReader()))
                    Assert.Equal("two-a", reader.ReadToEnd());
            }
        }

        [Fact]
        public void FolderLinesZipTheirFilesUnderTheFolderOrTheirRelativePaths()
        {
            // "textdir" puts one's files under that folder; "recursive" keeps paths relative to
            // the line's folder. So two gives "a.txt", and the scratch root gives "list.txt",
            // "one/a.txt", "one/b.txt" and "two/a.txt".
            string list = List(Path.Combine(_folder, "one") + ",*.txt,textdir", Path.Combine(_folder, "two") + ",*.txt,recursive",
                _folder + ",*.txt,recursive");
            string output = Path.Combine(_folder, "out.zip");

            Assert.Equal(0, Run("--output", output, "--filelist", list, "--dupebehaviour", "LastFileWins"));

            // Ordinal sorting puts "a.txt" and "list.txt" before the "one/" entries, since the
            // comparison goes character by character.
            using (ZipFile zip = ZipFile.Read(output))
                Assert.Equal(new[] { "a.txt", "list.txt", "one/a.txt", "one/b.txt", "textdir/a.txt", "textdir/b.txt", "two/a.txt" },
                    zip.Entries.Select(e => e.FileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void AbortOnDuplicateFailsWithoutWritingTheZip()
        {
            string list = List(Path.Combine(_folder, "one", "a.txt"), Path.Combine(_folder, "two", "a.txt"));
            string output = Path.Combine(_folder, "out.zip");

            // The two lines both yield "a.txt"; with AbortConstruction the exit code is 1 and no
            // zip is left on disk.
            Assert.Equal(1, Run("--output", output, "--filelist", list, "--dupebehaviour", "AbortConstruction"));
            Assert.False(File.Exists(output));
        }
    }
}
