/*
 * Writes a small SceneXml map section and a one-task configuration into a fresh temporary folder,
 * runs the combine program on it as a separate process, and reads back the XML it writes. The
 * scene constant becomes the file the configuration's Input names. The configuration path is the
 * only command-line argument. The assertions load the result from the output pathname set in the
 * configuration. The finally block removes the folder whatever the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.MapAssetCombine
{
    /// <summary>
    /// Runs the program, as its own process (it checks the log's error state at its end), on one
    /// map section whose LOD parent "rock_lod" has two children with their own texture
    /// dictionaries.
    /// </summary>
    public class MapAssetCombineTests
    {
        /// <summary>
        /// The container's children are linked both ways: rock_lod lists rock_a and rock_b by guid
        /// under its lod children, and each child points back to it through its lod parent guid.
        /// Only the children carry a real txd attribute, rocks_a and rocks_b, which the assertions
        /// expect as the texture dictionary's inputs.
        /// </summary>
        private const String Scene =
@"<scene version=""1.3"" filename="""" timestamp=""2020-01-01T00:00:00"" user=""artist"">
 <objects>
  <object name=""test_area"" class=""Container"" guid=""11111111-0000-0000-0000-0000000000ff"">
   <children>
    <object name=""rock_lod"" class=""Editable_Mesh"" attr_class=""Gta Object"" guid=""11111111-0000-0000-0000-000000000001"">
     <lod><children><child guid=""11111111-0000-0000-0000-000000000002""/><child guid=""11111111-0000-0000-0000-000000000003""/></children></lod>
    </object>
    <object name=""rock_a"" class=""Editable_Mesh"" attr_class=""Gta Object"" guid=""11111111-0000-0000-0000-000000000002"">
     <attributes><attribute name=""real txd"" type=""string"" value=""rocks_a""/></attributes>
     <lod><parent guid=""11111111-0000-0000-0000-000000000001""/></lod>
    </object>
    <object name=""rock_b"" class=""Editable_Mesh"" attr_class=""Gta Object"" guid=""11111111-0000-0000-0000-000000000003"">
     <attributes><attribute name=""real txd"" type=""string"" value=""rocks_b""/></attributes>
     <lod><parent guid=""11111111-0000-0000-0000-000000000001""/></lod>
    </object>
   </children>
  </object>
 </objects>
</scene>";

        [Fact]
        public void LodChildrenAreCombinedIntoOneDrawableAndOneTextureDictionary()
        {
            // A random file name makes the folder unique per run, so repeated or parallel runs
            // share no files; creating it inside the try lets the finally clause remove it even if
            // a later step throws.
            String folder = Path.Combine(Path.GetTempPath(), "100-combine-" + Path.GetRandomFileName());
            try
            {
                Directory.CreateDirectory(folder);
                String scene = Path.Combine(folder, "test_area.xml");
                File.WriteAllText(scene, Scene);
                // The output sits in an out subfolder that the test never creates, and the
                // assertions load this same path after the run.
                String output = Path.Combine(folder, "out", "test_combine.xml");
                String config = Path.Combine(folder, "config.xml");
                // One task named test_combine. Its Input names the scene, a zip path made by
                // swapping the extension (test_area.xml gives test_area.zip, a file never
                // written), the scene type and a false isDLC flag. Its Output names a cache folder
                // and the output pathname.
                new XDocument(new XElement("Root", new XElement("Tasks", new XElement("Task", new XAttribute("Name", "test_combine"),
                    new XElement("Input", new XAttribute("xmlPathname", scene), new XAttribute("zipPathname", Path.ChangeExtension(scene, ".zip")),
                        new XAttribute("sceneType", "map_container"), new XAttribute("isDLC", false)),
                    new XElement("Output", new XAttribute("CacheDirectory", Path.Combine(folder, "cache")), new XAttribute("Pathname", output))))))
                    .Save(config);

                // The program is looked for beside the test assembly; under Mono it is not started
                // directly, so mono becomes the executable and the quoted program path goes before
                // the arguments.
                String exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LORVIVIO.Pipeline.MapAssetCombine.exe");
                bool mono = Type.GetType("Mono.Runtime") != null;
                String arguments = "--config \"" + config + "\"";
                ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
                {
                    UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                // The child gets the tools root through RS_TOOLSROOT, and MONO_IOMAP set to all,
                // which under Mono makes file lookups ignore case and separator style.
                info.EnvironmentVariables["RS_TOOLSROOT"] = ToolsRoot.Directory;
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process process = Process.Start(info))
                {
                    // Standard error is read asynchronously while standard output is drained here;
                    // reading both before WaitForExit keeps the child from blocking on a full
                    // pipe, which would hang the test.
                    System.Threading.Tasks.Task<String> errors = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // The collected standard error becomes the failure message, so a nonzero exit
                    // shows what the program reported.
                    Assert.True(0 == process.ExitCode, errors.Result);
                }

                XElement map = XDocument.Load(output).Root.Element("Map");
                XElement drawable = map.Element("DrawableDictionary");
                // The drawable dictionary is named after the LOD parent with _children appended
                // and takes the parent's name as its txd. Its inputs are the children in scene
                // order. The texture dictionary takes the parent's name and lists the children's
                // real txd values.
                Assert.Equal("rock_lod_children", (String)drawable.Attribute("name"));
                Assert.Equal("rock_lod", (String)drawable.Attribute("txd"));
                Assert.Equal(new[] { "rock_a", "rock_b" }, drawable.Descendants("Input").Select(i => (String)i.Attribute("name")));
                XElement textures = map.Element("TextureDictionary");
                Assert.Equal("rock_lod", (String)textures.Attribute("name"));
                Assert.Equal(new[] { "rocks_a", "rocks_b" }, textures.Descendants("Input").Select(i => (String)i.Attribute("name")));
            }
            finally
            {
                // Only IO and access errors are swallowed, so a file still held open does not turn
                // a passing test into a failure.
                try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
