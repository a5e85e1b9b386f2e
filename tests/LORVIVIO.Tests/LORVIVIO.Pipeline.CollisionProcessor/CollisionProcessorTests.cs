using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.CollisionProcessor
{
    /// <summary>
    /// Runs the collision processor, as its own process (it checks the log for errors at its end), with
    /// an ambient scan over a ground plane whose left half is a raised step: a minimum height search
    /// flags only the cells whose collision all stands above the limit.
    /// </summary>
    public class CollisionProcessorTests
    {
        // Two flat quads (as triangles): x 0-20 at height 1, x 20-40 at height 5; 40 m deep.
        private const string Ground =
@"version: 1.10
type: bvh
verts: 8
cg: 20 20 3
margin: 0.04

materials: 1
materialcolors: 0
edges: 0
polys: 4
readedgenormals: 0

secondSurface: 0
secondSurfaceMaxHeight: 0

v 0 0 1
v 20 0 1
v 20 40 1
v 0 40 1
v 20 0 5
v 40 0 5
v 40 40 5
v 20 40 5

default

tri 0 2 1 0
tri 0 3 2 0
tri 4 6 5 0
tri 4 7 6 0
";

        private const string Meta =
@"<AmbientScannerConfiguration>
  <GridSize value=""10""/>
  <EventSearches>
    <Item>
      <Event>AMBIENT_EVENT_HILLTOP</Event>
      <SearchCriteria>
        <Item type=""SearchDefValue"">
          <SearchType>SearchDef_UseHeightMinimum</SearchType>
          <MinimumValue value=""2""/>
          <Radius value=""0""/>
          <SearchPrecision>PRECISION_ACCURATE</SearchPrecision>
        </Item>
      </SearchCriteria>
    </Item>
  </EventSearches>
</AmbientScannerConfiguration>";

        /// <summary>Runs an ambient scan of the given collision and returns its cell data.</summary>
        private static XDocument Scan(string ground)
        {
            string dir = Path.Combine(Path.GetTempPath(), "092-collision-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string bnd = Path.Combine(dir, "ground.bnd");
                File.WriteAllText(bnd, ground);
                string meta = Path.Combine(dir, "hilltop.meta");
                File.WriteAllText(meta, Meta);
                string output = Path.Combine(dir, "out");
                string config = Path.Combine(dir, "config.xml");
                new XElement("CollisionProcessorConfig",
                    new XElement("Inputs", new XElement("Input", bnd)),
                    new XElement("Tasks", new XElement("Task",
                        new XElement("Operation", "AmbientScan"),
                        new XElement("ConfigFilename", meta),
                        new XElement("Output", output)))).Save(config);

                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LORVIVIO.Pipeline.CollisionProcessor.exe");
                bool mono = Type.GetType("Mono.Runtime") != null;
                string args = "--config \"" + config + "\" --rebuild";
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
                    System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
                    string text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Assert.True(0 == process.ExitCode, text + errors.Result);
                }

                Assert.True(File.Exists(Path.Combine(output, "hilltop.bmp")));
                return XDocument.Load(Path.Combine(output, "hilltop.pso.meta"));
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        [Fact]
        public void AmbientScanFlagsTheCellsThatPassItsSearch()
        {
            XDocument cells = Scan(Ground);

            int[] flaggedColumns = cells.Descendants("CellData")
                .Where(c => c.Element("SearchResults").Value == "AMBIENT_EVENT_HILLTOP")
                .Select(c => (int)c.Element("CellX").Attribute("value"))
                .Distinct().OrderBy(x => x).ToArray();
            // Column 2 touches the low half (its edge at x 20), so only column 3 stands wholly above 2 m.
            Assert.Equal(new[] { 3 }, flaggedColumns);
            Assert.Equal("1", cells.Root.Element("MinZ").Value);
        }

        [Fact]
        public void GridStartsAtTheCellBoundaryBelowTheCollision()
        {
            // The same ground moved 5 m along x: it starts inside the cell from 0 to 10.
            XDocument cells = Scan(Ground.Replace("v 0 ", "v 5 ").Replace("v 20 ", "v 25 ").Replace("v 40 ", "v 45 "));

            Assert.Equal("0", (string)cells.Root.Element("Grid").Element("MinX").Attribute("value"));
        }
    }
}
