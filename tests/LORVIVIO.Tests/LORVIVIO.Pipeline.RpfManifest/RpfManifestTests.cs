/*
 * Builds small manifest inputs in a fresh temporary folder, runs the manifest program as a child
 * process on them and reads back the XML it saves. The constructor writes a map file, an instance
 * placement file, a listing that names that placement file by its absolute path, and an asset
 * binding file. Each test picks its own arguments and output path, and Dispose deletes the folder
 * with everything the program wrote into it. Run gives the child process the tools root through
 * its environment and hands back only its exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.RpfManifest
{
    /// <summary>
    /// Runs the program as its own process (it sets up the application log) on additions, listing and asset
    /// binding files made here.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class RpfManifestTests : IDisposable
    {
        private readonly string _dir;

        public RpfManifestTests()
        {
            // A random name per instance gives every test its own folder, because xUnit builds a
            // new instance for each test.
            _dir = Path.Combine(Path.GetTempPath(), "111-scratch-" + Path.GetRandomFileName());
            Directory.CreateDirectory(_dir);
            Write("map.xml", "<ManifestData><IMAPDependency2 imapName=\"tb_strm_0\" itypName=\"tb\" packFileName=\"tb\" />" +
                "<ITYPDependency2 isInterior=\"False\" itypName=\"tb\" itypNames=\"\" /></ManifestData>");
            Write("ipl.xml", "<ManifestData><IMAPDependency2 imapName=\"tb_grass_0\" itypName=\"tb\" packFileName=\"tb\" />" +
                "<ITYPDependency2 isInterior=\"False\" itypName=\"tb\" itypNames=\"\" /></ManifestData>");
            // The listing points at ipl.xml by its full path, so the program finds it whatever
            // working folder it is started in.
            Write("listing.xml", "<InstancePlacementManifest><File>" + Path.Combine(_dir, "ipl.xml") + "</File></InstancePlacementManifest>");
            Write("bindings.xml", "<HDTxdAssetBindings><Item><assetType>HTD</assetType><targetAsset>tb_txd</targetAsset>" +
                "<HDTxd>tb_txd+hi</HDTxd></Item></HDTxdAssetBindings>");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// With a null working directory the child starts in the test assembly's folder, which is
        /// also where the program's exe is looked for.
        /// </summary>
        private static int Run(string arguments, string workingDirectory = null)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LORVIVIO.Pipeline.RpfManifest.exe");
            // Under Mono the exe cannot be started directly, so "mono" is launched with the quoted
            // exe path placed in front of the other arguments.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + arguments)
            {
                UseShellExecute = false, WorkingDirectory = workingDirectory ?? AppDomain.CurrentDomain.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Only the child's environment gets the tools root; this process's own environment is
            // left unchanged.
            info.EnvironmentVariables["RS_TOOLSROOT"] = ToolsRoot.Directory;
            using (Process process = Process.Start(info))
            {
                // Standard error is drained asynchronously while standard output is read to its
                // end, so neither pipe can fill up and block the child before it exits.
                System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                errors.Wait();
                return process.ExitCode;
            }
        }

        [Fact]
        public void ManifestHoldsTheDependenciesOnceAndTheAssetBindings()
        {
            string output = Path.Combine(_dir, "out", "tb.imf");

            // The "out" subfolder does not exist yet, so success here also shows that the program
            // creates the output's folder.
            Assert.Equal(0, Run(String.Format("--map {0} --instancePlacement {1} --assetbindings {2} --output {3}",
                Path.Combine(_dir, "map.xml"), Path.Combine(_dir, "listing.xml"), Path.Combine(_dir, "bindings.xml"), output)));

            XElement manifest = XDocument.Load(output).Root;
            // Both files declare an ITYPDependency2 named "tb": the map's IMAP comes first, then
            // the placement file's, and the shared ITYP must appear only once.
            Assert.Equal(new[] { "tb_strm_0", "tb_grass_0" },
                manifest.Elements("IMAPDependency2").Select(e => (string)e.Attribute("imapName")));
            Assert.Single(manifest.Elements("ITYPDependency2"));
            Assert.Equal("tb_txd+hi", (string)manifest.Element("HDTxdAssetBindings").Element("Item").Element("HDTxd"));
        }

        [Fact]
        public void MissingInputFailsButTheManifestIsStillSaved()
        {
            string output = Path.Combine(_dir, "tb.imf");

            // The bounds input does not exist, so the exit code is 1, yet the binding item is
            // still written to the output.
            Assert.Equal(1, Run(String.Format("--bounds {0} --assetbindings {1} --output {2}",
                Path.Combine(_dir, "missing.xml"), Path.Combine(_dir, "bindings.xml"), output)));

            Assert.Single(XDocument.Load(output).Root.Element("HDTxdAssetBindings").Elements("Item"));
        }

        [Fact]
        public void OutputGivenAsABareFileNameIsSavedInTheCurrentFolder()
        {
            // The child's working directory is the scratch folder, so the bare name "tb.imf" must
            // resolve to that folder.
            Assert.Equal(0, Run(String.Format("--assetbindings {0} --output tb.imf", Path.Combine(_dir, "bindings.xml")), _dir));

            Assert.Single(XDocument.Load(Path.Combine(_dir, "tb.imf")).Root.Element("HDTxdAssetBindings").Elements("Item"));
        }
    }
}
