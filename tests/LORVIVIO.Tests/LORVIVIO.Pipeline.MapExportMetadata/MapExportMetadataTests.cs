/*
 * Writes two SceneXml sections into a fresh temporary folder and builds a configuration with two
 * tasks: a serialiser task over one section and a merge task over both. It then runs the metadata
 * program as a separate process and checks the files it wrote into each task's output folder.
 * Scene builds the section text and the local Task function builds each task element. The
 * assertions read from the output folders named in the configuration. The finally block deletes
 * the folder whether the run passes or not.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.MapExportMetadata
{
    /// <summary>
    /// Runs the program, as its own process (it checks the log for errors at its end), on a
    /// configuration with one serialiser task and one merge task over small SceneXml exports.
    /// </summary>
    public class MapExportMetadataTests
    {
        /// <summary>
        /// A container with an object and its LOD (the LOD stays in the section's own map data).
        /// </summary>
        private static string Scene(string area, string rock, int x)
        {
            // Fresh guids on every call keep the two sections' objects distinct; the lod and hd
            // pair is what links parent and child inside one section.
            string lod = Guid.NewGuid().ToString(), hd = Guid.NewGuid().ToString();
            // Mesh captures x from the enclosing method, so both objects of a section share one
            // position, for example (10, 20, 0) for area_a. Only the name, guid, LOD distance and
            // lod link differ, and both name the TXD rocks.
            string Mesh(string name, string guid, float lodDistance, string link) =>
                "<object name=\"" + name + "\" class=\"Editable_Mesh\" attr_class=\"Gta Object\" guid=\"" + guid + "\">" +
                "<attributes><attribute name=\"LOD distance\" type=\"float\" value=\"" + lodDistance + "\"/><attribute name=\"TXD\" type=\"string\" value=\"rocks\"/></attributes>" +
                "<transform><node><position x=\"" + x + "\" y=\"20\" z=\"0\"/></node></transform>" +
                "<boundingbox><min x=\"-2\" y=\"-2\" z=\"0\"/><max x=\"2\" y=\"2\" z=\"3\"/></boundingbox><lod>" + link + "</lod></object>";
            // The LOD object gets distance 500 and lists the hd guid as its child; the detailed
            // object gets 150 and names the LOD's guid as its parent, so the link runs both ways.
            return "<scene version=\"1.3\" filename=\"\" timestamp=\"2020-01-01T00:00:00\" user=\"artist\"><objects>" +
                "<object name=\"" + area + "\" class=\"Container\" guid=\"" + Guid.NewGuid() + "\"><children>" +
                Mesh(rock + "_lod", lod, 500, "<children><child guid=\"" + hd + "\"/></children>") +
                Mesh(rock, hd, 150, "<parent guid=\"" + lod + "\"/>") +
                "</children></object></objects></scene>";
        }

        [Fact]
        public void SectionsAreWrittenAloneAndMergedIntoOneTypeFile()
        {
            // A random name keeps each run's folder apart; it is made inside the try so the
            // finally clause always removes it.
            string dir = Path.Combine(Path.GetTempPath(), "101-metadata-" + Path.GetRandomFileName());
            try
            {
                Directory.CreateDirectory(dir);
                // The sections differ in container name, object names and x position, so the
                // merged output can be told apart from either section.
                File.WriteAllText(Path.Combine(dir, "area_a.xml"), Scene("area_a", "rock", 10));
                File.WriteAllText(Path.Combine(dir, "area_b.xml"), Scene("area_b", "stone", 40));
                string single = Path.Combine(dir, "single"), merged = Path.Combine(dir, "merged");
                // Each task element carries its name, its output folder, an additions file inside
                // that folder and one Input element per scene file as a full path. The same
                // function builds both Task and MergeTask; only the element name differs.
                XElement Task(string element, string name, string output, params string[] inputs) =>
                    new XElement(element, new XAttribute("name", name), new XAttribute("output", output),
                        new XAttribute("mapexportadditions", Path.Combine(output, "additions.xml")),
                        inputs.Select(i => new XElement("Input", Path.Combine(dir, i))));
                string config = Path.Combine(dir, "config.xml");
                // The sceneoverrides option points at a folder that the test never creates.
                new XDocument(new XElement("MapMetadataSerialiser",
                    new XElement("Options", new XAttribute("sceneoverrides", Path.Combine(dir, "overrides"))),
                    new XElement("Tasks", Task("Task", "area_a", single, "area_a.xml"),
                        Task("MergeTask", "area_merged", merged, "area_a.xml", "area_b.xml")))).Save(config);

                // Under Mono the program cannot be started directly, so mono is the executable and
                // the quoted program path leads the arguments.
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LORVIVIO.Pipeline.MapExportMetadata.exe");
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
                // Both output streams are read before WaitForExit so the child never blocks on a
                // full pipe; standard error becomes the failure message on a nonzero exit.
                using (Process process = Process.Start(info))
                {
                    System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Assert.True(0 == process.ExitCode, errors.Result);
                }

                // The single task writes an ityp named after the task that holds both archetypes
                // of area_a; sorting the names makes the check independent of write order.
                Assert.Equal(new[] { "rock", "rock_lod" }, XDocument.Load(Path.Combine(single, "area_a.ityp"))
                    .Descendants("archetypes").Elements("Item").Select(i => i.Element("name").Value).OrderBy(n => n));
                // Its additions file has an IMAPDependency2 whose itypNames is the task name,
                // area_a.
                Assert.Equal("area_a", XDocument.Load(Path.Combine(single, "additions.xml")).Root.Element("IMAPDependency2").Attribute("itypNames").Value);

                // The merge task writes one ityp named after the task with _001 appended, holding
                // all four archetypes from both sections.
                Assert.Equal(new[] { "rock", "rock_lod", "stone", "stone_lod" }, XDocument.Load(Path.Combine(merged, "area_merged_001.ityp"))
                    .Descendants("archetypes").Elements("Item").Select(i => i.Element("name").Value).OrderBy(n => n));
                // The merged additions file holds one IMAPDependency2 per input section, both
                // pointing at that same merged ityp.
                Assert.Equal(new[] { "area_merged_001", "area_merged_001" }, XDocument.Load(Path.Combine(merged, "additions.xml"))
                    .Root.Elements("IMAPDependency2").Select(d => d.Attribute("itypNames").Value));
            }
            finally
            {
                // Only IO and access errors are swallowed, so a lingering file lock cannot fail a
                // passing test.
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
