using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LORVIVIO.Bounds;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.BoundsProcessor
{
    /// <summary>
    /// Runs the bounds processor, as its own process (it checks the static log for errors at its end),
    /// on a map section whose one collision mesh has a user property that turns weapon collision off.
    /// </summary>
    public class BoundsProcessorTests
    {
        private const string Bvh =
@"version: 1.10
type: bvh
verts: 4
cg: 5 5 0
margin: 0.04

materials: 1
materialcolors: 0
edges: 0
polys: 2
readedgenormals: 0

secondSurface: 0
secondSurfaceMaxHeight: 0

v 0 0 0
v 10 0 0
v 10 10 0
v 0 10 0

default

tri 0 1 2 0
tri 0 2 3 0
";

        // A third triangle from (0,0) to (10,0) with its third corner at (5,0) on that edge.
        private static readonly string WithLine = Bvh.Replace("verts: 4", "verts: 5").Replace("polys: 2", "polys: 3")
            .Replace("v 0 10 0\n", "v 0 10 0\nv 5 0 0\n").Replace("tri 0 2 3 0\n", "tri 0 2 3 0\ntri 0 1 4 0\n");

        /// <summary>Builds the map section whose one collision mesh is the given BVH and returns its composite.</summary>
        private static Composite Build(string bvhText)
        {
            string dir = Path.Combine(Path.GetTempPath(), "090-bounds-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string scene = Path.Combine(dir, "test_map.xml");
                File.WriteAllText(scene,
                    "<scene version=\"1.3\" filename=\"\" timestamp=\"2020-01-01T00:00:00\" user=\"artist\"><objects>" +
                    "<object name=\"test_map\" class=\"Container\" guid=\"11111111-0000-0000-0000-0000000000ff\"><children>" +
                    "<object name=\"ground\" class=\"Editable_Mesh\" attr_class=\"Gta Object\" guid=\"11111111-0000-0000-0000-000000000001\"><children>" +
                    "<object name=\"col_ground\" class=\"Col_Mesh\" attr_class=\"Gta Collision\" guid=\"11111111-0000-0000-0000-000000000002\">" +
                    "<properties><property name=\"weapons\" type=\"string\" value=\"false\"/></properties></object>" +
                    "</children></object></children></object></objects></scene>");
                string bounds = Path.Combine(dir, "test_map.zip");
                using (ZipArchive zip = ZipFile.Open(bounds, ZipArchiveMode.Create))
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("col_ground.bnd").Open()))
                    writer.Write(bvhText);
                string output = Path.Combine(dir, "out");
                string config = Path.Combine(dir, "config.xml");
                File.WriteAllText(config,
                    "<BoundsProcessor><Options><ArchiveOutput>true</ArchiveOutput></Options><Tasks><Task>" +
                    "<Input scenexml=\"" + scene + "\" scenetype=\"map_container\" bounds=\"" + bounds + "\" inputDir=\"null\" drawableList=\"null\"/>" +
                    "<Output name=\"test_map\" directory=\"" + output + "\" manifest_additions=\"" + Path.Combine(dir, "manifest.xml") + "\"/>" +
                    "</Task></Tasks></BoundsProcessor>");

                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LORVIVIO.Pipeline.BoundsProcessor.exe");
                bool mono = Type.GetType("Mono.Runtime") != null;
                string args = "--config \"" + config + "\"";
                ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    // Its own folder: the test host's working folder is process-wide, and other tests' content
                    // tree loads move it into scratch folders that they delete.
                    WorkingDirectory = dir,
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

                // Loose output is zipped one file a zip.
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(output, "test_map_0.ibn.zip")))
                using (Stream stream = zip.Entries.Single().Open())
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    memory.Position = 0;
                    return Assert.IsType<Composite>(BNDFile.Load(memory).BoundObject);
                }
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        [Fact]
        public void MapSectionCollisionIsBuiltIntoAZippedCompositeWithTheSceneCollisionType()
        {
            Composite composite = Build(Bvh);

            // The composite holds the section's one BVH.
            CompositeChild child = Assert.Single(composite.Children);
            BVH bvh = Assert.IsType<BVH>(child.BoundObject);
            Assert.Equal(2, bvh.Primitives.Length);
            // "weapons" false drops the weapon bit; mover and its horse, cover and vehicle stay.
            Assert.Equal(BNDFile.CollisionType.Mover | BNDFile.CollisionType.Horse |
                BNDFile.CollisionType.Cover | BNDFile.CollisionType.Vehicle, child.CollisionType);
        }

        [Fact]
        public void TriangleWhoseThirdCornerLiesBetweenTheOtherTwoIsLeftOut()
        {
            BVH bvh = Assert.IsType<BVH>(Assert.Single(Build(WithLine).Children).BoundObject);

            Assert.Equal(2, bvh.Primitives.Length);
        }

        [Fact]
        public void ShrunkVerticesStayOneAVertexWhenVerticesAreWeldedAndLeftOut()
        {
            // Shrunk vertices for the five vertices; the shared corners weld and (5,0) is left unused.
            string withShrunk = WithLine.Replace("\ndefault\n", "\nshrunk:\nv 0 0 0\nv 10 0 0\nv 10 10 0\nv 0 10 0\nv 5 0 0\n\ndefault\n");

            BVH bvh = Assert.IsType<BVH>(Assert.Single(Build(withShrunk).Children).BoundObject);

            Assert.Equal(bvh.Verts.Length, bvh.ShrunkVerts.Length);
        }
    }
}
