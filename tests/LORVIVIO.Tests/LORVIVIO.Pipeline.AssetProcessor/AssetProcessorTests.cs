/*
 * Builds input zips with System.IO.Compression, writes an XML configuration of one or more
 * AssetProcessorConfig blocks, runs the asset processor executable as a child process, and
 * inspects the output zips and the captured standard error. Zip fills each entry with its zip and
 * entry name, so the source input of any output entry can be told apart. The tests cover
 * RemoveFile and MaterialPresetConversion in one run, Merge with and without a duplicate entry,
 * and a configuration whose input is missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.AssetProcessor
{
    /// <summary>
    /// Runs the program, as its own process (it fails when anything logged an error), on a configuration that
    /// merges two input zips into one output zip.
    /// </summary>
    public class AssetProcessorTests
    {
        /// <summary>
        /// Starts the executable directly, or through mono when the tests themselves run on Mono
        /// (detected by the Mono.Runtime type), with the config path quoted; the child sees the
        /// shared tools root and MONO_IOMAP=all. It returns the exit code and hands back everything
        /// written to standard error.
        /// </summary>
        private static int Run(string config, out string errors)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LORVIVIO.Pipeline.AssetProcessor.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            string args = "--config \"" + config + "\"";
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args)
            {
                UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["RS_TOOLSROOT"] = ToolsRoot.Directory;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither pipe fills and blocks the child; Result is taken only after the
                // process has exited.
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                errors = error.Result;
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Creates folder/name as a zip with one entry per name, each holding "name/entry", e.g.
        /// first.zip/a.txt, and returns its file URI, the form used by the configuration's Input
        /// and Output elements.
        /// </summary>
        private static string Zip(string folder, string name, params string[] entries)
        {
            string path = Path.Combine(folder, name);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (string entry in entries)
                {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry).Open()))
                        writer.Write(name + "/" + entry);
                }
            }
            return new Uri(path).AbsoluteUri;
        }

        [Fact]
        public void RemoveFileTakesAnEntryOutAndPresetsAreConverted()
        {
            string folder = Path.Combine(Path.GetTempPath(), "083-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                // The drawable zip holds one material preset naming a parent template and a
                // shader, with empty parameter groups; after conversion its text must contain
                // texture default_d.
                string drawable = Path.Combine(folder, "plain.idr.zip");
                using (ZipArchive zip = ZipFile.Open(drawable, ZipArchiveMode.Create))
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("plain.mpo").Open()))
                    writer.Write("<MaterialPreset><Parent>templates/default.mpt</Parent><FriendlyName>plain</FriendlyName>" +
                        "<TexMaps/><Floats/><Ints/><Vec4s/><Vec3s/><Vec2s/><Properties><Shader>default.sps</Shader></Properties></MaterialPreset>");
                string removed = Path.Combine(folder, "out", "removed.zip");
                string converted = Path.Combine(folder, "out", "converted.zip");
                string config = Path.Combine(folder, "config.xml");
                // Two configurations in one file: the first merges first.zip and removes
                // dir/y.txt, the second converts the drawable's presets, and both must succeed for
                // exit 0.
                File.WriteAllText(config, "<AssetProcessorConfigs><AssetProcessorConfig><Inputs>" +
                    "<Input>" + Zip(folder, "first.zip", "a.txt", "dir/y.txt") + "</Input></Inputs><Output>" + new Uri(removed).AbsoluteUri + "</Output>" +
                    "<Operations><Operation name=\"Merge\" /><Operation name=\"RemoveFile\"><Elements><Element>dir/y.txt</Element></Elements></Operation>" +
                    "</Operations></AssetProcessorConfig><AssetProcessorConfig><Inputs><Input>" + new Uri(drawable).AbsoluteUri + "</Input></Inputs>" +
                    "<Output>" + new Uri(converted).AbsoluteUri + "</Output><Operations><Operation name=\"MaterialPresetConversion\" /></Operations>" +
                    "</AssetProcessorConfig></AssetProcessorConfigs>");

                string errors;
                Assert.Equal(0, Run(config, out errors));
                // Only a.txt remains, so RemoveFile matched the full entry path dir/y.txt, folder
                // included.
                using (ZipArchive zip = ZipFile.OpenRead(removed))
                    Assert.Equal(new[] { "a.txt" }, zip.Entries.Select(e => e.FullName).ToArray());
                using (ZipArchive zip = ZipFile.OpenRead(converted))
                using (StreamReader reader = new StreamReader(zip.GetEntry("plain.mpo").Open()))
                    Assert.Contains("texture default_d", reader.ReadToEnd());
            }
            finally
            {
                // Removes the temp folder and every zip in it even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The first row merges distinct entries and succeeds; the second repeats a.txt, so the run
        /// exits with 1 yet still writes an output that holds a.txt.
        /// </summary>
        [Theory]
        [InlineData("b.txt", 0, new[] { "a.txt", "b.txt" })]
        [InlineData("a.txt", 1, new[] { "a.txt" })]
        public void Merge_WritesEntriesOfAllInputs_FailsOnADuplicate(string secondEntry, int exitCode, string[] merged)
        {
            string folder = Path.Combine(Path.GetTempPath(), "083-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string output = Path.Combine(folder, "out", "merged.zip");
                string config = Path.Combine(folder, "config.xml");
                File.WriteAllText(config, "<AssetProcessorConfigs><AssetProcessorConfig><Inputs>" +
                    "<Input>" + Zip(folder, "first.zip", "a.txt") + "</Input><Input>" + Zip(folder, "second.zip", secondEntry) + "</Input>" +
                    "</Inputs><Output>" + new Uri(output).AbsoluteUri + "</Output>" +
                    "<Operations><Operation name=\"Merge\" /></Operations></AssetProcessorConfig></AssetProcessorConfigs>");

                string errors;
                Assert.Equal(exitCode, Run(config, out errors));
                using (ZipArchive zip = ZipFile.OpenRead(output))
                {
                    Assert.Equal(merged, zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray());
                    // a.txt always reads first.zip/a.txt, so on a duplicate the first input's
                    // entry is kept and the second's is not written.
                    using (StreamReader reader = new StreamReader(zip.GetEntry("a.txt").Open()))
                        Assert.Equal("first.zip/a.txt", reader.ReadToEnd());
                }
                // Only the failing row has to show the duplicate-entry message in standard error.
                if (exitCode != 0)
                    Assert.Contains("An entry with the same name is already present", errors);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SkippedConfigurationLeavesTheExistingOutputAsItWas()
        {
            string folder = Path.Combine(Path.GetTempPath(), "083-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                // Creates merged.zip holding old.txt and turns its URI back into a local path, so
                // one file is both the configured output and the one checked afterwards.
                string output = new Uri(Zip(folder, "merged.zip", "old.txt")).LocalPath;
                string config = Path.Combine(folder, "config.xml");
                // The only input, missing.zip, is never created, so the configuration is skipped:
                // the run exits with 1 and the old output is left holding only old.txt.
                File.WriteAllText(config, "<AssetProcessorConfigs><AssetProcessorConfig><Inputs>" +
                    "<Input>" + new Uri(Path.Combine(folder, "missing.zip")).AbsoluteUri + "</Input>" +
                    "</Inputs><Output>" + new Uri(output).AbsoluteUri + "</Output>" +
                    "<Operations><Operation name=\"Merge\" /></Operations></AssetProcessorConfig></AssetProcessorConfigs>");

                string errors;
                Assert.Equal(1, Run(config, out errors));
                using (ZipArchive zip = ZipFile.OpenRead(output))
                    Assert.Equal(new[] { "old.txt" }, zip.Entries.Select(e => e.FullName).ToArray());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
