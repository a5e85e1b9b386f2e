/*
 * Checks the pieces the instance placement job rests on against small inputs. A bounds file is
 * zipped into a scratch folder, parsed and partitioned so ground heights can be probed. The
 * processor's texture metadata from the tools root maps pixel colours to definitions and material
 * exclusions. The texture splicer is given a bounds manifest that lacks the output's collision.
 * Lists of entities are split by KDTree and BatchSplitter. xUnit builds a new instance per test,
 * so each test gets its own temporary folder and a fresh log whose error state some tests assert.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.InstancePlacementProcessor;
using LORVIVIO.Pipeline.Services.InstancePlacement;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.InstancePlacement
{
    /// <summary>
    /// The rules the placement job rests on: where an instance stands on the collision, which pixels
    /// place which definition, how instances are batched, and what the texture splicer refuses.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class PlacementRulesTests : IDisposable
    {
        // Ground (x 0-20, height 0), a bridge over its middle (x 5-15, height 8) and a 45 degree ramp
        // (x 20-30, height 0 to 10); all 20 deep.
        private const string Bounds =
@"version: 1.10
type: bvh
verts: 12
cg: 15 10 4
margin: 0.04

materials: 1
materialcolors: 0
edges: 0
polys: 6
readedgenormals: 0

secondSurface: 0
secondSurfaceMaxHeight: 0

v 0 0 0
v 20 0 0
v 20 20 0
v 0 20 0
v 5 0 8
v 15 0 8
v 15 20 8
v 5 20 8
v 20 0 0
v 30 0 10
v 30 20 10
v 20 20 0

default

tri 0 2 1 0
tri 0 3 2 0
tri 4 6 5 0
tri 4 7 6 0
tri 8 10 9 0
tri 8 11 10 0
";

        /// <summary>
        /// Scratch folder for this test alone, made in the constructor and deleted in Dispose.
        /// </summary>
        private readonly string m_dir;
        private readonly IBranch m_branch;
        private readonly IUniversalLog m_log = new LORVIVIO.Base.Logging.UniversalLog("097-test");

        public PlacementRulesTests()
        {
            m_dir = Path.Combine(Path.GetTempPath(), "097-rules-" + Path.GetRandomFileName());
            Directory.CreateDirectory(m_dir);
            // Single() throws unless the tools root configuration holds exactly one project, and
            // the indexer needs a branch named dev.
            m_branch = ToolsRoot.Config.Projects.Single().Branches["dev"];
        }

        public void Dispose()
        {
            // Cleanup errors are swallowed, so a locked file left behind does not turn a passing
            // test into a failure.
            try { Directory.Delete(m_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void InstancesStandOnTheTopSurfaceAndOffSteepGround()
        {
            // ProcessBounds reads a zip, so the bounds text is written as its one entry,
            // section.bnd.
            string zip = Path.Combine(m_dir, "section_collision.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("section.bnd").Open()))
                writer.Write(Bounds);

            List<OptimisedBound> bounds = new List<OptimisedBound>();
            BoundingBox3f extents = new BoundingBox3f();
            // The order matters: ProcessBounds fills the list and grows the extents, the partition
            // is built over those extents, then primitives are added and sorted, and only then
            // queried.
            Assert.True(BoundsProcessing.ProcessBounds(zip, bounds, extents, m_log));
            BoundsPartition partition = new BoundsPartition(extents, false);
            partition.AddBoundPrimitives(bounds, false);
            partition.SortPartitions();

            OptimisedPrimitive primitive;
            // Z starts at float.MinValue and TestCollision writes the hit height back into it. At
            // x 10 both the ground (0) and the bridge (8) lie under the point, and the expected 8
            // is the top surface.
            Vector3f underBridge = new Vector3f(10, 10, float.MinValue);
            Assert.True(partition.TestCollision(underBridge, out primitive));
            Assert.Equal(8.0f, underBridge.Z, 3);
            // At x 2 the bridge, which spans x 5 to 15, is not overhead, so only the ground at
            // height 0 is hit.
            Vector3f beside = new Vector3f(2, 10, float.MinValue);
            Assert.True(partition.TestCollision(beside, out primitive));
            Assert.Equal(0.0f, beside.Z, 3);

            // The ramp rises 10 over x 20 to 30, so at x 25 the height is (25 - 20) * 10 / 10 = 5.
            Vector3f onRamp = new Vector3f(25, 10, float.MinValue);
            Assert.True(partition.TestCollision(onRamp, out primitive));
            Assert.Equal(5.0f, onRamp.Z, 3);
            // The 45 degree ramp sits between the two thresholds, so 30 and 60 land on opposite
            // sides of the rejection test.
            Assert.False(partition.TestForRejection(30.0f, primitive));
            Assert.True(partition.TestForRejection(60.0f, primitive));

            // The geometry ends at x 30, so at x 40 nothing is hit and the primitive comes back
            // null.
            Assert.False(partition.TestCollision(new Vector3f(40, 10, 0), out primitive));
            Assert.Null(primitive);

            // A missing zip makes ProcessBounds return false and log an error, which HasErrors
            // reports.
            Assert.False(BoundsProcessing.ProcessBounds(Path.Combine(m_dir, "missing.zip"), bounds, extents, m_log));
            Assert.True(m_log.HasErrors);
        }

        [Fact]
        public void PixelsPlaceTheDefinitionsOfTheirColourAndExclusionsKeepThemOffMaterials()
        {
            // The metadata is the processor's own XML from the tools root, read for the dev
            // branch.
            TextureMetadata metadata = TextureMetadata.Load(Path.Combine(ToolsRoot.Directory, "etc", "processors",
                "LORVIVIO.Pipeline.InstancePlacementProcessor.xml"), m_branch, m_log);

            // This configuration refuses Generic and accepts Grass; the pixel lookups below use
            // Grass.
            Assert.False(metadata.SetSelectedCategory(InstancePlacementType.Generic));
            Assert.True(metadata.SetSelectedCategory(InstancePlacementType.Grass));
            // The alpha carries no meaning in a placement texture.
            Assert.Equal("tb_grass", metadata.GetObjectsFromPixel(Color.FromArgb(0, 0, 255, 0)).Single().Name);
            // White matches no definition and yields an empty list, not null.
            Assert.Empty(metadata.GetObjectsFromPixel(Color.White));

            // Road excludes TARMAC but not grass. With an empty first argument, even tarmac is not
            // excluded.
            Assert.True(metadata.CheckForExclusion("Road", "TARMAC"));
            Assert.False(metadata.CheckForExclusion("Road", "grass"));
            Assert.False(metadata.CheckForExclusion("", "tarmac"));
        }

        [Fact]
        public void SplicerRefusesAnOutputWhoseCollisionIsNotInTheBoundsManifest()
        {
            // The source texture is a real asset from the tools root.
            string texture = Path.Combine(ToolsRoot.Directory, "project", "assets", "metadata", "terrain", "instance_placement", "grass_global.png");
            string manifest = Path.Combine(m_dir, "bounds_manifest.xml");
            // The manifest lists only a_collision.zip with an 8 by 8 box, while the output below
            // names b_collision.zip.
            new XDocument(new XElement("BoundsManifestData", new BoundsEntry(Path.Combine(m_dir, "a_collision.zip"),
                new BoundingBox3f(new Vector3f(0, 0, 0), new Vector3f(8, 8, 0))).ToXElement("BoundsEntry"))).Save(manifest);
            string output = Path.Combine(m_dir, "b.png");

            TextureSplicer splicer = new TextureSplicer(m_branch, null, null, m_log);
            // With the output's collision missing from the manifest, SpliceTextures returns false,
            // logs an error and writes no output file.
            Assert.False(splicer.SpliceTextures(texture, manifest, new[] {
                new InstancePlacementTextureSerialiserOutput(output, Path.Combine(m_dir, "b_collision.zip")) }));
            Assert.False(File.Exists(output));
            Assert.True(m_log.HasErrors);
        }

        [Fact]
        public void KDTreeSplitsEntitiesUntilEveryLeafIsUnderTheInstanceLimit()
        {
            InstancedEntityList entities = new InstancedEntityList();
            for (int i = 0; i < 10; ++i)
                entities.Add(new InstancedPropEntity("tree", "", new Plane(), new Vector3f(i, 0, 0), new Quaternionf(), 1, 1));
            InstancePlacementSerialiserOptions options = new InstancePlacementSerialiserOptions { MaxInstancesPerBatch = 4 };

            // Ten entities at x 0 to 9 with a limit of 4; the leaves are read only after
            // ProcessEntities.
            KDTree tree = new KDTree(2, entities, options);
            tree.ProcessEntities();
            List<InstancedEntityList> leaves = tree.GetEntityLeaves();

            // Each leaf must hold strictly fewer than 4, so the 10 entities need at least ceil(10
            // / 3) = 4 leaves.
            Assert.All(leaves, leaf => Assert.True(leaf.Count < 4));
            // Reading the leaves in order gives back x 0 to 9 in order, so no entity is lost,
            // duplicated or reordered along x.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => (float)i), leaves.SelectMany(l => l).Select(e => e.Position.X));
        }

        [Fact]
        public void BatchSplitterDropsBatchesUnderTheInstanceMinimum()
        {
            InstancedEntityList entities = new InstancedEntityList();
            foreach (float x in new[] { 0f, 1f, 2f, 3f, 100f })
                entities.Add(new InstancedGrassEntity("grass", "", new Vector3f(x, 0, 1), new Quaternionf(), 1, 1,
                    new Plane(), new Vector3f(), new Vector3f(), 0));
            // Process runs on the list before Split, as in the next test.
            entities.Process(new BoundingBox3f(), -1, 0, 0, 0, new Vector3f(), 0);
            // The gap from x 3 to x 100 is 97, beyond MaxBoundLength 50, so the far instance
            // cannot share a bound with the others. MinInstancesPerBatch 2 then drops its batch of
            // one.
            InstancePlacementSerialiserOptions options = new InstancePlacementSerialiserOptions
            {
                MaxBoundLength = 50, MinInstancesPerBatch = 2
            };

            List<InstancedEntityList> batches = new List<InstancedEntityList>();
            // Split fills the list passed by ref.
            new BatchSplitter(options, m_log).Split(entities, ref batches);

            // The lone instance far east is a batch of one and is dropped; the flat four stay together.
            Assert.Equal(new[] { 0f, 1f, 2f, 3f }, batches.Single().Select(e => e.Position.X));
        }

        [Fact]
        public void BatchSplitterKeepsInstancesOfOnePositionInOneBatch()
        {
            InstancedEntityList entities = new InstancedEntityList();
            for (int i = 0; i < 4; ++i)
                entities.Add(new InstancedGrassEntity("grass", "", new Vector3f(5, 5, 1), new Quaternionf(), 1, 1,
                    new Plane(), new Vector3f(), new Vector3f(), 0));
            entities.Process(new BoundingBox3f(), -1, 0, 0, 0, new Vector3f(), 0);
            InstancePlacementSerialiserOptions options = new InstancePlacementSerialiserOptions { MaxInstancesPerBatch = 4 };

            List<InstancedEntityList> batches = new List<InstancedEntityList>();
            new BatchSplitter(options, m_log).Split(entities, ref batches);

            // Four coincident instances come back as one batch of 4, although 4 is not under the
            // limit KDTree kept to above.
            Assert.Equal(4, batches.Single().Count);
        }
    }
}
