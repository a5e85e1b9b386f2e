/*
 * Tests the material preset converter by running it as a separate process over preset files the
 * test writes. Each test then checks which files remain in the input folder and what the output
 * zip holds. The constructor gives each test instance its own temporary folder with an empty in
 * subfolder, and Dispose deletes it afterwards. Preset is the source both tests feed in. Run
 * builds the command line and returns only the exit code.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Ionic.Zip;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.MaterialPresetConverter
{
    /// <summary>
    /// Runs the program's entry point on a preset folder the test makes; the parent template
    /// and the definitions come from toolsroot.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class MaterialPresetConverterTests : IDisposable
    {
        /// <summary>
        /// xunit makes a new instance for each test, so with a random name per instance no two
        /// tests share a folder.
        /// </summary>
        private readonly String _folder = Path.Combine(Path.GetTempPath(), "102-presetconv-" + Path.GetRandomFileName());

        public MaterialPresetConverterTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "in"));
        }

        public void Dispose()
        {
            // Only IO and access errors are swallowed, so cleanup never fails a test.
            try { Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Runs the program in a process of its own, so that errors other tests logged in this
        /// process do not count against it.
        /// </summary>
        private static int Run(params String[] args)
        {
            String exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LORVIVIO.Pipeline.MaterialPresetConverter.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            // Each argument is wrapped in quotes and joined with spaces, so a temporary path
            // containing spaces stays one argument.
            String arguments = String.Join(" ", args.Select(a => "\"" + a + "\""));
            // Under Mono the program is handed to mono, with its quoted path put before the
            // arguments.
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["RS_TOOLSROOT"] = ToolsRoot.Directory;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                System.Threading.Tasks.Task<String> errors = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Both streams are read before WaitForExit so the child cannot block; the error
                // text is awaited but not used, and only the exit code is returned.
                errors.Wait();
                return (process.ExitCode);
            }
        }

        /// <summary>
        /// A minimal preset: a parent template path, a friendly name, empty parameter groups and
        /// only the shader property.
        /// </summary>
        private const String Preset =
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<MaterialPreset>
  <Parent>templates/default.mpt</Parent>
  <FriendlyName>plain</FriendlyName>
  <TexMaps/><Floats/><Ints/><Vec4s/><Vec3s/><Vec2s/>
  <Properties><Shader>default.sps</Shader></Properties>
</MaterialPreset>";

        [Fact]
        public void PresetsAreConvertedToSvaAndPackedWithoutTheirSources()
        {
            String input = Path.Combine(_folder, "in");
            File.WriteAllText(Path.Combine(input, "plain.mpo"), Preset);
            String output = Path.Combine(_folder, "presets.zip");

            Assert.Equal(0, Run("--input", input, "--output", output));

            // The input folder ends up holding only plain.sva: the .mpo source is gone and the
            // converted file sits beside where it was. The zip packs just that file.
            Assert.Equal(new[] { "plain.sva" }, Directory.GetFiles(input).Select(Path.GetFileName));
            using (ZipFile zip = ZipFile.Read(output))
                Assert.Equal(new[] { "plain.sva" }, zip.Entries.Select(e => e.FileName));
        }

        [Fact]
        public void PresetsOfTheDrawablesSubfoldersArePackedUnderTheirFolders()
        {
            // The drawable archive holds the same file name under two subfolders, Grass and Rock,
            // so flattening them would make one entry overwrite the other.
            String drawable = Path.Combine(_folder, "drawable.idr.zip");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("Grass/plain.mpo", Preset);
                zip.AddEntry("Rock/plain.mpo", Preset);
                zip.Save(drawable);
            }
            String output = Path.Combine(_folder, "presets.zip");

            // The in folder is empty here, so every preset has to come from the drawable archive
            // named by --inputDrawable.
            Assert.Equal(0, Run("--input", Path.Combine(_folder, "in"), "--output", output, "--subdirs", "--inputDrawable", drawable));

            using (ZipFile zip = ZipFile.Read(output))
                Assert.Equal(new[] { "Grass/plain.sva", "Rock/plain.sva" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n, StringComparer.Ordinal));
        }
    }
}
