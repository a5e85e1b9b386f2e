/*
 * Runs the map exporters on small SceneXml scenes written into a temporary folder, reads back the
 * written ITYP, IMAP, IDE or IPL output, and checks chosen fields. The constructor builds the
 * shared scene: a container with rock, its LOD rock_lod and a car generator. It also points the
 * static Archetype and Entity branches at the configured dev branch, which must be set before any
 * serialiser runs. Dispose deletes the folder along with every file the tests wrote. Tests that
 * change process-wide state (the thread culture, the override integrator singleton, the
 * RS_TOOLSROOT variable) put it back in a finally block, so later tests see the usual state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Map.SceneOverride;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.Util;
using LORVIVIO.Tests.Configuration;
using Xunit;
using NG = LORVIVIO.SceneXml.MapExport.Project.GTA5_NG;

namespace LORVIVIO.Tests.SceneXml.MapExport
{
    /// <summary>
    /// A small SceneXml export (a container with a rock, its LOD and a car generator) written out
    /// as ITYP/IMAP metadata and as IDE/IPL files.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class MapExportTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder, because xUnit builds a new instance of the class for
        /// every test; all scene and export files of that test go here.
        /// </summary>
        private readonly String m_dir;
        private readonly Scene m_scene;
        private readonly IBranch m_branch;

        public MapExportTests()
        {
            m_dir = Path.Combine(Path.GetTempPath(), "mapexport-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
            String filename = Path.Combine(m_dir, "test_area.xml");
            // The LOD link is written from both sides: children on rock_lod and parent on rock.
            // The car generator at (11, 21) lies inside the rock's box, which spans x 8 to 12 and
            // y 18 to 22 around its position (10, 20).
            File.WriteAllText(filename,
                "<scene version=\"1.3\" filename=\"\" timestamp=\"2020-01-01T00:00:00\" user=\"artist\">\n" +
                " <objects>\n" +
                "  <object name=\"test_area\" class=\"Container\" guid=\"11111111-0000-0000-0000-0000000000ff\">\n" +
                "   <children>\n" +
                "    <object name=\"rock_lod\" class=\"Editable_Mesh\" attr_class=\"Gta Object\" guid=\"11111111-0000-0000-0000-000000000001\">\n" +
                "     <attributes><attribute name=\"LOD distance\" type=\"float\" value=\"500\"/><attribute name=\"TXD\" type=\"string\" value=\"rocks_lod\"/></attributes>\n" +
                "     <transform><node><position x=\"10\" y=\"20\" z=\"0\"/></node></transform>\n" +
                "     <boundingbox><min x=\"-5\" y=\"-5\" z=\"0\"/><max x=\"5\" y=\"5\" z=\"4\"/></boundingbox>\n" +
                "     <lod><children><child guid=\"11111111-0000-0000-0000-000000000002\"/></children></lod>\n" +
                "    </object>\n" +
                "    <object name=\"rock\" class=\"Editable_Mesh\" attr_class=\"Gta Object\" guid=\"11111111-0000-0000-0000-000000000002\">\n" +
                "     <attributes><attribute name=\"LOD distance\" type=\"float\" value=\"150.5\"/><attribute name=\"TXD\" type=\"string\" value=\"rocks\"/></attributes>\n" +
                "     <transform><node><position x=\"10\" y=\"20\" z=\"0\"/><rotation x=\"0\" y=\"0\" z=\"0\" w=\"1\"/></node></transform>\n" +
                "     <boundingbox><min x=\"-2\" y=\"-2\" z=\"0\"/><max x=\"2\" y=\"2\" z=\"3\"/></boundingbox>\n" +
                "     <lod><parent guid=\"11111111-0000-0000-0000-000000000001\"/></lod>\n" +
                "    </object>\n" +
                "    <object name=\"cargen01\" class=\"Point\" attr_class=\"Gta CarGen\" guid=\"11111111-0000-0000-0000-000000000003\">\n" +
                "     <attributes><attribute name=\"model\" type=\"string\" value=\"taxi\"/><attribute name=\"police\" type=\"bool\" value=\"true\"/></attributes>\n" +
                "     <transform><node><position x=\"11\" y=\"21\" z=\"0\"/></node></transform>\n" +
                "    </object>\n" +
                "   </children>\n" +
                "  </object>\n" +
                " </objects>\n" +
                "</scene>\n");
            // Single() requires the test configuration to hold exactly one project; its dev branch
            // is passed to every serialiser and to the static properties below.
            m_branch = ToolsRoot.Config.Projects.Single().Branches["dev"];
            m_scene = new Scene(SceneType.EnvironmentContainer, filename, LORVIVIO.SceneXml.LoadOptions.All, false);
            // Archetype and Entity keep the branch in static properties rather than per scene, so
            // it must be assigned before any serialiser runs.
            Archetype.Branch = m_branch;
            Entity.Branch = m_branch;
        }

        public void Dispose()
        {
            // The recursive delete also removes streamed outputs such as test_area_0.ipl, which
            // the tests never name when they create them.
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void SceneIsWrittenAsITYPAndIMAPMetadata()
        {
            Scene[] scenes = new[] { m_scene };
            String ityp = Path.Combine(m_dir, "test_area.ityp");
            String imap = Path.Combine(m_dir, "test_area.imap");
            // Process must run before Serialise. The ITYP pass runs first because the IMAP
            // serialiser below is built from its Container and StreamedContainer.
            NG.SceneSerialiserITYP itypSerialiser = new NG.SceneSerialiserITYP(m_branch, scenes, false, null,
                new NG.InteriorContainerNameMap(), null, null);
            Assert.True(itypSerialiser.Process(ityp));
            Assert.True(itypSerialiser.Serialise(ityp));
            NG.SceneSerialiserIMAP imapSerialiser = new NG.SceneSerialiserIMAP(m_branch, scenes,
                itypSerialiser.Container, itypSerialiser.StreamedContainer, m_dir, m_dir,
                new NG.InteriorContainerNameMap(), new String[0]);
            Assert.True(imapSerialiser.Process(imap));
            Assert.True(imapSerialiser.Serialise(imap));

            // lodDist comes from the rock's LOD distance attribute (150.5) and bbMin.x from its
            // box min (-2), both written with a dot as decimal separator.
            XElement rockDef = XDocument.Load(ityp).Descendants("archetypes").Elements("Item")
                .Single(i => (String)i.Element("name") == "rock");
            Assert.Equal("150.5", (String)rockDef.Element("lodDist").Attribute("value"));
            Assert.Equal("-2", (String)rockDef.Element("bbMin").Attribute("x"));

            // The LOD stays in the static map data; its HD child is streamed into a map data of its
            // own whose parent is the static one, with the car generator that stands in its box.
            XDocument staticMap = XDocument.Load(imap);
            // Single() asserts that the static map holds only the LOD; numChildren 1 counts the
            // rock that moved into the streamed map.
            XElement lodEntity = staticMap.Descendants("entities").Elements("Item").Single();
            Assert.Equal("rock_lod", (String)lodEntity.Element("archetypeName"));
            Assert.Equal("1", (String)lodEntity.Element("numChildren").Attribute("value"));

            // Streamed maps carry the container name plus a suffix; the one holding the rock is
            // picked by its content, not by its file name.
            XDocument streamed = Directory.GetFiles(m_dir, "test_area_*.imap").Select(f => XDocument.Load(f))
                .Single(d => d.Descendants("archetypeName").Any(n => n.Value == "rock"));
            Assert.Equal("test_area", (String)streamed.Root.Element("parent"));
            XElement rock = streamed.Descendants("entities").Elements("Item").Single();
            // parentIndex 0 points at rock_lod, which is entity 0 and the only entity of the
            // parent map test_area.
            Assert.Equal("0", (String)rock.Element("parentIndex").Attribute("value"));
            Assert.Equal("10", (String)rock.Element("position").Attribute("x"));
            // The car generator is found here rather than in the static map because its position
            // falls inside the rock's box.
            XElement carGen = streamed.Descendants("carGenerators").Elements("Item").Single();
            Assert.Equal("taxi", (String)carGen.Element("carModel"));
            Assert.Equal("2", (String)carGen.Element("flags").Attribute("value"));
        }

        [Fact]
        public void ForcedITYPDependencyIsWrittenToTheManifestOfAContainerWithoutDependencies()
        {
            String ityp = Path.Combine(m_dir, "test_area.ityp");
            NG.SceneSerialiserITYP itypSerialiser = new NG.SceneSerialiserITYP(m_branch, new[] { m_scene }, false, null,
                new NG.InteriorContainerNameMap(), null, null);
            // Only Process runs before WriteManifestData; the manifest needs no Serialise call and
            // no file on disk.
            Assert.True(itypSerialiser.Process(ityp));
            XDocument manifest = new XDocument(new XElement("ManifestData"));
            Assert.True(itypSerialiser.WriteManifestData(manifest, new[] { "parent_ityp" }));

            // Single() fails if the forced name produced no ITYPDependency2 element or more than
            // one.
            XElement dependency = manifest.Root.Elements("ITYPDependency2").Single();
            Assert.Equal("parent_ityp", (String)dependency.Attribute("itypNames"));
        }

        [Fact]
        public void DoorTargetRatioIsWrittenToTheITYPAsSet()
        {
            String filename = Path.Combine(m_dir, "doors.xml");
            // The door is a 2dfx child of the gate object. It is expected in the ITYP as an Item
            // of type CExtensionDefDoor, carrying the attribute value 0.5 unchanged.
            File.WriteAllText(filename,
                "<scene version=\"1.3\" filename=\"\" timestamp=\"2020-01-01T00:00:00\" user=\"artist\">\n" +
                " <objects>\n" +
                "  <object name=\"doors\" class=\"Container\" guid=\"44444444-0000-0000-0000-0000000000ff\">\n" +
                "   <children>\n" +
                "    <object name=\"gate\" class=\"Editable_Mesh\" attr_class=\"Gta Object\" guid=\"44444444-0000-0000-0000-000000000001\">\n" +
                "     <attributes><attribute name=\"LOD distance\" type=\"float\" value=\"100\"/><attribute name=\"TXD\" type=\"string\" value=\"gates\"/></attributes>\n" +
                "     <transform><node><position x=\"0\" y=\"0\" z=\"0\"/></node></transform>\n" +
                "     <boundingbox><min x=\"-1\" y=\"-1\" z=\"0\"/><max x=\"1\" y=\"1\" z=\"2\"/></boundingbox>\n" +
                "     <children>\n" +
                "      <object name=\"gate_door\" class=\"Point\" attr_class=\"Gta 2dfx Door\" guid=\"44444444-0000-0000-0000-000000000002\">\n" +
                "       <attributes><attribute name=\"Door Door Target Ratio\" type=\"float\" value=\"0.5\"/></attributes>\n" +
                "       <transform><node><position x=\"0\" y=\"0\" z=\"0\"/></node></transform>\n" +
                "      </object>\n" +
                "     </children>\n" +
                "    </object>\n" +
                "   </children>\n" +
                "  </object>\n" +
                " </objects>\n" +
                "</scene>\n");
            Scene doors = new Scene(SceneType.EnvironmentContainer, filename, LORVIVIO.SceneXml.LoadOptions.All, false);
            String ityp = Path.Combine(m_dir, "doors.ityp");
            NG.SceneSerialiserITYP itypSerialiser = new NG.SceneSerialiserITYP(m_branch, new[] { doors }, false, null,
                new NG.InteriorContainerNameMap(), null, null);
            Assert.True(itypSerialiser.Process(ityp));
            Assert.True(itypSerialiser.Serialise(ityp));

            XElement door = XDocument.Load(ityp).Descendants("Item")
                .Single(i => (String)i.Attribute("type") == "CExtensionDefDoor");
            Assert.Equal("0.5", (String)door.Element("doorTargetRatio").Attribute("value"));
        }

        [Fact]
        public void IMAPFileIsReadAlikeInACultureWithADecimalComma()
        {
            String imap = Path.Combine(m_dir, "area.imap");
            File.WriteAllText(imap, "<CMapData><name>area</name>" +
                "<entitiesExtentsMin x=\"-1.5\" y=\"0\" z=\"0\"/><entitiesExtentsMax x=\"1.5\" y=\"2\" z=\"3\"/>" +
                "<streamingExtentsMin x=\"-2.5\" y=\"0\" z=\"0\"/><streamingExtentsMax x=\"2.5\" y=\"2\" z=\"3\"/>" +
                "<entities/></CMapData>");
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma for decimals and a dot for grouping, so parsing the extents with
            // the thread culture would not give 1.5 and -2.5.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                NG.IMAPFile file = NG.IMAPFile.Load(imap, null);
                Assert.Equal(1.5f, file.EntityExtents.Max.X);
                Assert.Equal(-2.5f, file.StreamingExtents.Min.X);
            }
            finally
            {
                // Runs even when an assertion throws; otherwise de-DE would stay on the thread for
                // the tests that run after this one.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SceneIsWrittenAsIDEAndIPL()
        {
            Scene[] scenes = new[] { m_scene };
            String ide = Path.Combine(m_dir, "test_area.ide");
            String ipl = Path.Combine(m_dir, "test_area.ipl");
            Assert.True(new SceneSerialiserIDE(m_branch, scenes).Write(ide));
            Assert.True(new SceneSerialiserIPL6(m_branch, scenes, m_dir, m_dir, false).Write(ipl));

            String[] ideLines = File.ReadAllLines(ide);
            // Takes the lines between objs and end, with rock listed before rock_lod. After the
            // box min and max each line holds the box centre and a radius from it to a corner:
            // rock has centre (0, 0, 1.5) and sqrt(2²+2²+1.5²) = 3.201562, and rock_lod has (0, 0,
            // 2) and sqrt(5²+5²+2²) = 7.348469. The last field names the LOD parent, or null for
            // the top object.
            String[] objs = ideLines.SkipWhile(l => l != "objs").Skip(1).TakeWhile(l => l != "end").ToArray();
            Assert.Equal(new[] {
                "rock, rocks, 150.5, 0, 0, -2, -2, 0, 2, 2, 3, 0, 0, 1.5, 3.201562, rock_lod",
                "rock_lod, rocks_lod, 500, 0, 0, -5, -5, 0, 5, 5, 4, 0, 0, 2, 7.348469, null" }, objs);

            // The main IPL holds the LOD and the block; the HD object is streamed with the LOD's
            // index as its parent, and the car generator goes into the streamed file's cars.
            String[] main = File.ReadAllLines(ipl);
            // The field after the rotation (0, 0, 0, 1) is the LOD parent index. It is -1 here for
            // the top-level LOD and 0 in the streamed rock line below, pointing at rock_lod; 500
            // and 150.5 are the LOD distances.
            Assert.Equal("rock_lod, 0, 10, 20, 0, 0, 0, 0, 1, -1, 0, 500",
                main.SkipWhile(l => l != "inst").Skip(1).First());
            // StartsWith compares only the leading fields of the block line (container name, an
            // empty filename, the user and the timestamp); the rest is not checked.
            Assert.StartsWith("test_area, , artist, 2020-01-01T00:00:00, 4",
                main.SkipWhile(l => l != "blok").Skip(1).First());
            // The first streamed file takes the container name with the suffix _0.
            String[] streamed = File.ReadAllLines(Path.Combine(m_dir, "test_area_0.ipl"));
            Assert.Equal("rock, 0, 10, 20, 0, 0, 0, 0, 1, 0, 0, 150.5",
                streamed.SkipWhile(l => l != "inst").Skip(1).First());
            // The cars line opens with the car generator's position (11, 21, 0) and carries its
            // model name taxi.
            Assert.StartsWith("11, 21, 0, 0, taxi, ", streamed.SkipWhile(l => l != "cars").Skip(1).First());
        }

        [Fact]
        public void StreamedInstancesCrowdedAtOneEndAreSplitWithinThePerFileLimit()
        {
            // 499 HD objects lie between x 0 and 10 and one lies at x 1000, all under one LOD.
            System.Text.StringBuilder objects = new System.Text.StringBuilder();
            // The HD objects are hd0 to hd498, 0.02 apart up to x 9.96, plus hd499 at x 1000.
            // Halving the x span at 500 would leave 499 in one half, above the 400 checked below,
            // so the split has to follow how the instances are spread.
            for (int i = 0; i < 500; ++i)
            {
                float x = (i < 499) ? i * 0.02f : 1000.0f;
                // The invariant culture keeps the dot in x. {0:D12} pads the index to twelve
                // digits, so each object gets its own Guid, while every lod parent names the Guid
                // of dense_lod.
                objects.AppendFormat(System.Globalization.CultureInfo.InvariantCulture,
                    "    <object name=\"hd{0}\" class=\"Editable_Mesh\" attr_class=\"Gta Object\" guid=\"33333333-0000-0000-0000-{0:D12}\">" +
                    "<transform><node><position x=\"{1}\" y=\"0\" z=\"0\"/></node></transform>" +
                    "<lod><parent guid=\"33333333-0000-0000-0000-0000000fffff\"/></lod></object>\n", i, x);
            }
            String filename = Path.Combine(m_dir, "dense.xml");
            File.WriteAllText(filename,
                "<scene version=\"1.3\" filename=\"\" timestamp=\"2020-01-01T00:00:00\" user=\"artist\">\n" +
                " <objects>\n" +
                "  <object name=\"dense\" class=\"Container\" guid=\"33333333-0000-0000-0000-0000000000ff\">\n" +
                "   <children>\n" +
                "    <object name=\"dense_lod\" class=\"Editable_Mesh\" attr_class=\"Gta Object\" guid=\"33333333-0000-0000-0000-0000000fffff\">" +
                "<transform><node><position x=\"0\" y=\"0\" z=\"0\"/></node></transform></object>\n" +
                objects.ToString() +
                "   </children>\n" +
                "  </object>\n" +
                " </objects>\n" +
                "</scene>\n");
            Scene dense = new Scene(SceneType.EnvironmentContainer, filename, LORVIVIO.SceneXml.LoadOptions.All, false);
            Assert.True(new SceneSerialiserIPL6(m_branch, new[] { dense }, m_dir, m_dir, false).Write(Path.Combine(m_dir, "dense.ipl")));

            // The main dense.ipl does not match dense_*.ipl, so only the streamed files are
            // counted. A sum of 500 shows no instance was lost or duplicated, and each count of 1
            // to 400 shows no file is empty or over the limit.
            int[] counts = Directory.GetFiles(m_dir, "dense_*.ipl").Select(f => File.ReadAllLines(f)
                .SkipWhile(l => l != "inst").Skip(1).TakeWhile(l => l != "end").Count()).ToArray();
            Assert.Equal(500, counts.Sum());
            Assert.All(counts, c => Assert.InRange(c, 1, 400));
        }

        [Fact]
        public void VehicleLinksPointAtTheVehicleNodesWrittenToTheIPL()
        {
            // The first node is not exported, so the written nodes are node_a (0) and node_b (1).
            String filename = Path.Combine(m_dir, "roads.xml");
            // link_ab names its end nodes by Guid in its paramblock; the export has to turn those
            // Guids into indices among the nodes it actually writes.
            File.WriteAllText(filename,
                "<scene version=\"1.3\" filename=\"\" timestamp=\"2020-01-01T00:00:00\" user=\"artist\">\n" +
                " <objects>\n" +
                "  <object name=\"roads\" class=\"Container\" guid=\"22222222-0000-0000-0000-0000000000ff\">\n" +
                "   <children>\n" +
                "    <object name=\"node_old\" class=\"Point\" attr_class=\"Gta VehicleNode\" guid=\"22222222-0000-0000-0000-000000000001\">\n" +
                "     <attributes><attribute name=\"Dont Export\" type=\"bool\" value=\"true\"/></attributes>\n" +
                "    </object>\n" +
                "    <object name=\"node_a\" class=\"Point\" attr_class=\"Gta VehicleNode\" guid=\"22222222-0000-0000-0000-000000000002\">\n" +
                "     <transform><node><position x=\"10\" y=\"0\" z=\"0\"/></node></transform>\n" +
                "    </object>\n" +
                "    <object name=\"node_b\" class=\"Point\" attr_class=\"Gta VehicleNode\" guid=\"22222222-0000-0000-0000-000000000003\">\n" +
                "     <transform><node><position x=\"20\" y=\"0\" z=\"0\"/></node></transform>\n" +
                "    </object>\n" +
                "    <object name=\"link_ab\" class=\"Point\" attr_class=\"Gta VehicleLink\" guid=\"22222222-0000-0000-0000-000000000004\">\n" +
                "     <paramblocks><paramblock><parameter name=\"node a\" type=\"string\" value=\"22222222-0000-0000-0000-000000000002\"/>" +
                "<parameter name=\"node b\" type=\"string\" value=\"22222222-0000-0000-0000-000000000003\"/></paramblock></paramblocks>\n" +
                "    </object>\n" +
                "   </children>\n" +
                "  </object>\n" +
                " </objects>\n" +
                "</scene>\n");
            Scene roads = new Scene(SceneType.EnvironmentContainer, filename, LORVIVIO.SceneXml.LoadOptions.All, false);
            String ipl = Path.Combine(m_dir, "roads.ipl");
            Assert.True(new SceneSerialiserIPL6(m_branch, new[] { roads }, m_dir, m_dir, false).Write(ipl));

            String[] main = File.ReadAllLines(ipl);
            // Only two vnod lines appear, because node_old is marked Dont Export.
            Assert.Equal(2, main.SkipWhile(l => l != "vnod").Skip(1).TakeWhile(l => l != "end").Count());
            // The link starts with 0, 1 rather than the 1, 2 that indices over all three scene
            // nodes would give.
            Assert.StartsWith("0, 1, ", main.SkipWhile(l => l != "link").Skip(1).First());
        }

        [Fact]
        public void IDELineWithTooFewFieldsIsSkippedWhenTheIPLSerialiserReadsTheBuildFolder()
        {
            // A valid IDE for the scene is written next to the broken one, so the test can show
            // that good data is still read from the same folder.
            Assert.True(new SceneSerialiserIDE(m_branch, new[] { m_scene }).Write(Path.Combine(m_dir, "test_area.ide")));
            // The broken line has 10 fields where a full objs line has 16, so it stops before the
            // box max's z and lacks everything after it.
            File.WriteAllText(Path.Combine(m_dir, "short.ide"), "objs\nbroken, rocks, 10, 0, 0, -1, -1, 0, 1, 1\nend\n");

            SceneSerialiserIPL6 serialiser = new SceneSerialiserIPL6(m_branch, new[] { m_scene }, m_dir, m_dir, false);
            // IDEData is read without any Write call; the folder passed to the constructor is
            // enough for it to be filled.
            Assert.False(serialiser.IDEData.HasBoundingBox("broken"));
            // The rock's 150.5 from the valid file still comes through, although the broken line
            // lies beside it.
            Assert.Equal(150.5f, serialiser.IDEData.GetLODDistance("rock"));
        }

        [Fact]
        public void LODDistanceOverrideOfTheSceneIsWrittenToTheMapData()
        {
            // An override stored for the rock (scene "test_area", attribute Guid 0, name hash of
            // "rock") replaces its LOD distance attribute.
            String overrides = Path.Combine(m_dir, "overrides");
            // XmlSceneOverrideRepository is created through its non-public constructor, and
            // NameHash is reached by reflection because it is not public; the repository stores
            // its records under the overrides folder.
            Assembly assembly = typeof(ISceneOverrideRepository).Assembly;
            ISceneOverrideRepository writer = (ISceneOverrideRepository)Activator.CreateInstance(
                assembly.GetType("LORVIVIO.Model.Map.SceneOverride.XmlSceneOverrideRepository", true),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { overrides }, null);
            uint hash = (uint)assembly.GetType("LORVIVIO.Model.Map.SceneOverride.SceneOverrideManager", true)
                .GetMethod("NameHash", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "rock" });
            int contentId = writer.CreateProcessedContent(new ProcessedContentRecord(0, "test_area"));
            // The record is keyed by the content id of scene test_area and the name hash of rock;
            // 75 is the distance meant to replace the rock's 150.5 attribute.
            writer.CreateOrUpdateLODOverride(new LODOverrideRecord(contentId, hash, 0u, "rock", 10f, 20f, 0f, 0, 75.0f, -1.0f, 0L));

            // The integrator is a process-wide singleton. Initialising it with this folder makes
            // the stored override visible to GetObjectLODDistance and to IPL export.
            SceneOverrideIntegrator.Instance.Initialise(m_branch, null, overrides);
            try
            {
                TargetObjectDef rock = m_scene.FindObjectSlow("rock");
                Assert.Equal(75.0f, SceneOverrideIntegrator.Instance.GetObjectLODDistance(rock));
                // Built with a null parent, the instance writes -1 after the rotation, and it ends
                // with the overridden 75 instead of 150.5.
                Assert.Equal("rock, 0, 10, 20, 0, 0, 0, 0, 1, -1, -1, 75", new Instance6(m_scene, rock, null).ToIPLInst(null, true));
                // rock_lod keeps its own 500, because the override is keyed to the name hash of
                // rock only.
                Assert.Equal(500.0f, SceneOverrideIntegrator.Instance.GetObjectLODDistance(m_scene.FindObjectSlow("rock_lod")));
            }
            finally
            {
                // Re-initialises from a folder that is never created, so tests that run later do
                // not pick up the override.
                SceneOverrideIntegrator.Instance.Initialise(m_branch, null, Path.Combine(m_dir, "none"));
            }
        }

        [Fact]
        public void EffectsOfABranchTheCoreProjectLacksAreReadFromItsTitleUpdateData()
        {
            // A copy of toolsroot/ with a second project whose only branch, "release", is not a branch of the
            // core project; the title-update effect list of that branch lies under the core project.
            String root = Path.Combine(m_dir, "toolsroot");
            // RS_TOOLSROOT is process-wide, so its old value is kept here and put back in finally;
            // otherwise later tests would load the copied configuration.
            String saved = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            try
            {
                ToolsRoot.CopyWithSecondProject(root);
                // The effects data goes under the core project's titleupdate folder for branch
                // release, a branch that only the second project has.
                String effects = Path.Combine(root, "project", "titleupdate", "release", "common", "data", "effects");
                Directory.CreateDirectory(effects);
                File.WriteAllText(Path.Combine(effects, "entityfx.dat"), "# effect asset\nAMB_BARREL_FIRE fire_bin_a\n");

                Environment.SetEnvironmentVariable("RS_TOOLSROOT", root);
                // The configuration is built only after the variable points at the copy, so it
                // reads the second project.
                IConfig config = ConfigFactory.CreateConfig(LORVIVIO.Base.Logging.NullLog.Default);
                EffectCollection collection = new EffectCollection(config.Projects.Single(p => p.Name == "second").Branches["release"]);

                // The lookup uses lower case while the file lists the name in upper case, so the
                // assertion also requires the name to match regardless of case.
                Assert.Equal("fire_bin_a", collection.GetAssetNameForEffect("amb_barrel_fire"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", saved);
            }
        }
    }
}
