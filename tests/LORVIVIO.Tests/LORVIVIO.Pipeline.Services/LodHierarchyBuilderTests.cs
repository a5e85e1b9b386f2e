/*
 * Checks that LodHierarchyBuilder merges the exports of separate LOD levels into one destination
 * folder. WriteLevel writes, per level folder under "src", an entity.type whose mesh group names
 * body.mesh, along with a body.mesh holding level-specific text. The test maps High to "hi" and
 * Medium to "med", builds into "dest", and then reads the merged files. The collection attribute
 * keeps it from running in parallel with other tests that share the log factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Services.Rage;
using LORVIVIO.Rage.Entity;
using Xunit;

namespace LORVIVIO.Tests.PipelineServices
{
    [Collection("LogFactory")]
    public class LodHierarchyBuilderTests : IDisposable
    {
        private readonly String m_dir;

        public LodHierarchyBuilderTests()
        {
            m_dir = Path.Combine(Path.GetTempPath(), "lodbuilder-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Every level writes the same file names, so the builder must resolve the clash between
        /// them.
        /// </summary>
        private void WriteLevel(String level, String meshContent)
        {
            String dir = Path.Combine(m_dir, "src", level);
            Directory.CreateDirectory(dir);
            // Only the high slot names a mesh file; the lower slots are "none" and carry only
            // their distances (60, 90, 120).
            File.WriteAllText(Path.Combine(dir, "entity.type"),
                "Version: 103\n" +
                "shadinggroup {\n\tshadinggroup {\n\t\tShaders 1 {\n\t\t\tVers: 1\n\t\t\tdefault.sps 0\n\t\t}\n\t}\n}\n" +
                "lodgroup {\n\tmesh {\n\t\thigh 1 body.mesh 0 30.0\n" +
                "\t\tmed none 60.0\n\t\tlow none 90.0\n\t\tvlow none 120.0\n\t\tradius 1.5\n\t}\n}\n");
            File.WriteAllText(Path.Combine(dir, "body.mesh"), meshContent);
        }

        [Fact]
        public void FabricateJoinsEachLevelsExportIntoOneFragment()
        {
            WriteLevel("hi", "high mesh");
            WriteLevel("med", "medium mesh");
            IDictionary<LodLevel, String> levels = new Dictionary<LodLevel, String>()
            {
                { LodLevel.High, "hi" },
                { LodLevel.Medium, "med" },
            };
            // Only the levels in the dictionary are merged; the others are absent from the map.
            LodDescription description = new LodDescription("pc", Mode.Default, Split.Default, levels);
            String dest = Path.Combine(m_dir, "dest");

            LodHierarchyBuilder builder = new LodHierarchyBuilder(description, Path.Combine(m_dir, "src"), dest,
                LogFactory.CreateUniversalLog("test"));
            // Fabricate reports success as a bool rather than throwing.
            Assert.True(builder.Fabricate());

            // The medium level's mesh is renamed so it does not clash with the high one.
            Assert.Equal("high mesh", File.ReadAllText(Path.Combine(dest, "body.mesh")));
            Assert.Equal("medium mesh", File.ReadAllText(Path.Combine(dest, "med_body.mesh")));
            String type = File.ReadAllText(Path.Combine(dest, "entity.type"));
            // The merged type file must reference both the renamed medium mesh and the original
            // high mesh.
            Assert.Contains("med_body.mesh", type);
            Assert.Contains("body.mesh", type);
        }
    }
}
