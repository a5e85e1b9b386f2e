/*
 * Points RS_TOOLSROOT at a temporary copy of the repository's toolsroot folder, then builds the
 * testbed level and its map hierarchy from local data. The constructor finds the solution root and
 * copies only the top-level files of toolsroot. It then writes a content.xml that declares one
 * container map and a mapzip; the mapzip's filename points at the export zip in the original
 * toolsroot by absolute path. Dispose restores the variable and deletes the copy. The RS_TOOLSROOT
 * collection keeps tests that change that variable from running at the same time.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.Model.Asset.Level;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Map3;
using Xunit;

namespace LORVIVIO.Tests.Model.Map3
{
    /// <summary>
    /// The testbed level's map hierarchy built from the content tree, its section loading its
    /// archetypes, entities and textures from the section's SceneXml export data in toolsroot/.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class MapHierarchyTests : IDisposable
    {
        private readonly String m_original;
        private readonly String m_copy;

        public MapHierarchyTests()
        {
            String root = AppDomain.CurrentDomain.BaseDirectory;
            // This walks up from the test binary folder until a folder holds LORVIVIO.sln; at the
            // drive root GetDirectoryName returns null and the next Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "LORVIVIO.sln")))
                root = Path.GetDirectoryName(root);
            String toolsroot = Path.Combine(root, "toolsroot");

            // The content tree names the section's export zip; the SceneXml file lies beside it.
            m_copy = Path.Combine(Path.GetTempPath(), "map3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_copy);
            // Only files directly in toolsroot are copied, not subfolders, which is why the export
            // zip is referenced in its original place.
            foreach (String file in Directory.GetFiles(toolsroot))
                File.Copy(file, Path.Combine(m_copy, Path.GetFileName(file)));
            String zip = Path.Combine(toolsroot, "project", "assets", "export", "levels", "testbed", "testbed_01.zip");
            // WriteAllText replaces any content.xml that was just copied, so the level holds
            // exactly this one map section.
            File.WriteAllText(Path.Combine(m_copy, "content.xml"),
                "<group name=\"content\" path=\"\"><group name=\"levels\" path=\"levels\"><level name=\"testbed\" path=\"testbed\">" +
                "<map name=\"testbed_01\" type=\"container\" exportdefinitions=\"true\" exportinstances=\"true\" />" +
                "<mapzip name=\"testbed_01_zip\" inputs=\"testbed_01\" filename=\"" + zip + "\" />" +
                "</level></group></group>");
            // The previous value is kept for Dispose; if it was null, setting null there removes
            // the variable again.
            m_original = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", m_copy);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", m_original);
            Directory.Delete(m_copy, true);
        }

        [Fact]
        public void SectionLoadsArchetypesEntitiesAndTexturesFromExportData()
        {
            using (LevelFactory levelFactory = new LevelFactory(null, null))
            {
                ILevel level = levelFactory.CreateCollection(DataSource.Local).Single(item => item.Name == "testbed");
                IMapFactory mapFactory = new MapFactory(null, null, null);
                // The hierarchy is stored back on the level, and the next asserts check that the
                // section points to this same instance.
                level.MapHierarchy = mapFactory.CreateHierarchy(DataSource.Local, level);

                IMapSection section = level.MapHierarchy.AllSections.Single();
                Assert.Equal("testbed_01", section.Name);
                Assert.Same(level.MapHierarchy, section.MapHierarchy);

                // Archetypes and entities are filled only by LoadStats, so they must be loaded
                // before the asserts that read them.
                section.LoadStats(new StreamableStat[] { StreamableMapSectionStat.Archetypes, StreamableMapSectionStat.Entities });
                Assert.Equal(new[] { "tb_bench", "tb_rock", "tb_rock_lod" }, section.Archetypes.Select(item => item.Name).OrderBy(name => name));
                Assert.Equal(3, section.ChildEntities.Count);

                IMapArchetype rock = level.MapHierarchy.ArchetypeLookup["tb_rock"];
                Assert.Equal(new[] { "x:/project/assets/maps/textures/tb_rock_d.tif", "x:/project/assets/maps/textures/tb_rock_n.tif" },
                    rock.Textures.Select(item => item.Filename).OrderBy(name => name));
                Assert.Equal(150.0f, rock.LodDistance);
                // The entity's archetype is the same object as the one in the hierarchy's lookup,
                // not a separate copy.
                Assert.Same(rock, section.ChildEntities.Single(item => item.ReferencedArchetype.Name == "tb_rock").ReferencedArchetype);
            }
        }
    }
}
