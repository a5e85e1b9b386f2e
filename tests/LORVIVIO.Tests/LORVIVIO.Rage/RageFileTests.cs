/*
 * Tests that Rage file formats survive a round trip or are parsed to the expected values: ASCII
 * mesh files, entity type files with lod, shading and cloth blocks, and the RSC7 resource header.
 * Each test gets its own temporary folder, made in the constructor and deleted with its contents
 * in Dispose. Mesh round trips go through SaveAndLoad, and type file round trips through
 * FragmentType's load, save and reload in SaveAndReload. One test changes the static
 * Mesh.BlendTargetCount and must reset it, since that value is shared by every test in the
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LORVIVIO.Base.Math;
using LORVIVIO.ManagedRage.File;
using LORVIVIO.Rage;
using LORVIVIO.Rage.Data;
using LORVIVIO.Rage.Entity;
using LORVIVIO.Rage.Mesh;
using LORVIVIO.Rage.TypeFile;
using Xunit;

namespace LORVIVIO.Tests.Rage
{
    public class RageFileTests : IDisposable
    {
        /// <summary>
        /// The random name keeps runs apart; xUnit makes a new instance for each test, so each test
        /// also gets its own folder.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "rage-" + Path.GetRandomFileName());

        public RageFileTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        /// <summary>
        /// Saves the mesh as an ASCII file and reads it back into a new mesh.
        /// </summary>
        private static Mesh SaveAndLoad(Mesh mesh, string filename)
        {
            // The writer is saved and disposed before the reader opens the same file. The same
            // MeshSerialiser type writes when its flag is true and reads when it is false.
            BaseTokenizer writer = TokenUtility.CreateTokenizedFile(filename, TokenizerType.ASCII);
            MeshSerialiser save = new MeshSerialiser(ref writer, true);
            mesh.Serialise(ref save);
            writer.Save();
            writer.Dispose();

            Mesh loaded = new Mesh();
            using (BaseTokenizer reader = TokenUtility.OpenTokenizedFile(filename))
            {
                // A using variable cannot be passed by ref, so the reader is copied into a local
                // first.
                BaseTokenizer tokenizer = reader;
                MeshSerialiser load = new MeshSerialiser(ref tokenizer, false);
                loaded.Serialise(ref load);
            }
            return loaded;
        }

        /// <summary>
        /// x sets both the position's X and the texture's U, so vertices can be told apart after
        /// reading. The binding puts the full weight on matrix 2, which makes the matrix index
        /// something the read-back can check.
        /// </summary>
        private static Vertex MakeVertex(float x)
        {
            Vertex vertex = new Vertex();
            vertex.Pos = new Vector3f(x, 2.0f, -3.5f);
            vertex.Norm = new Vector3f(0.0f, 0.0f, 1.0f);
            vertex.Binding.Weights = new List<float> { 1.0f, 0.0f, 0.0f, 0.0f };
            vertex.Binding.Matrices = new List<int> { 2, 0, 0, 0 };
            vertex.TexCount = 1;
            vertex.Tex = new List<Vector2f> { new Vector2f(x, 0.25f) };
            return vertex;
        }

        /// <summary>
        /// One material holds three vertices and a single triangle over indices 0, 1 and 2.
        /// Checking the last vertex (x = 0.5) shows that vertex order is kept.
        /// </summary>
        [Fact]
        public void MeshWrittenIsReadBack()
        {
            Material material = new Material();
            material.Name = "#0";
            Primitive triangles = new Primitive();
            triangles.Type = PrimType.mshTRIANGLES;
            triangles.Idx = new List<int> { 0, 1, 2 };
            ((List<Primitive>)material.Prims).Add(triangles);
            ((List<Vertex>)material.Verts).AddRange(new[] { MakeVertex(0.0f), MakeVertex(1.0f), MakeVertex(0.5f) });
            Mesh mesh = new Mesh();
            mesh.Skinned = 1;
            ((List<Material>)mesh.Mtls).Add(material);
            mesh.Sphere = new Vector4f(0.5f, 1.0f, -3.5f, 2.0f);
            mesh.BoxSize = new Vector3f(1.0f, 0.0f, 0.0f);

            string filename = Path.Combine(m_Dir, "body.mesh");
            Mesh loaded = SaveAndLoad(mesh, filename);

            // Version is static and not read from the file; the test pins the format version it
            // was written against.
            Assert.Equal(12, Mesh.Version);
            Assert.Equal(1, loaded.Skinned);
            Assert.Equal(2.0f, loaded.Sphere.W);
            Material readMaterial = loaded.Mtls.Single();
            Assert.Equal("#0", readMaterial.Name);
            Primitive readPrim = readMaterial.Prims.Single();
            Assert.Equal(PrimType.mshTRIANGLES, readPrim.Type);
            Assert.Equal(new[] { 0, 1, 2 }, readPrim.Idx);
            Vertex last = readMaterial.Verts.Last();
            Assert.Equal(0.5f, last.Pos.X);
            Assert.Equal(-3.5f, last.Pos.Z);
            Assert.Equal(2, last.Binding.Matrices.First());
            Assert.Equal(0.25f, last.Tex.Single().Y);
            // Each vertex has TexCount 1, so the material read back reports one texture set.
            Assert.Equal(1, readMaterial.TexSetCount);
        }

        [Fact]
        public void MeshWithBlendTargetsIsReadBackIntoANewMesh()
        {
            Material material = new Material();
            material.Name = "#0";
            ((List<Vertex>)material.Verts).Add(MakeVertex(0.5f));
            Mesh mesh = new Mesh();
            ((List<Material>)mesh.Mtls).Add(material);
            mesh.Sphere = new Vector4f(0.5f, 2.0f, -3.5f, 1.0f);
            mesh.BoxSize = new Vector3f(0.0f, 0.0f, 0.0f);
            ((List<string>)mesh.BlendTargetNames).Add("smile");

            string filename = Path.Combine(m_Dir, "face.mesh");
            // BlendTargetCount is static, so the finally block puts it back to 0; otherwise other
            // mesh tests would read or write blend targets they did not set up.
            Mesh.BlendTargetCount = 1;
            try
            {
                Mesh loaded = SaveAndLoad(mesh, filename);

                Assert.Equal(new[] { "smile" }, loaded.BlendTargetNames);
                Vertex vertex = loaded.Mtls.Single().Verts.Single();
                Assert.Equal(0.5f, vertex.Pos.X);
                // With one blend target, the single vertex carries exactly one delta.
                Assert.Single(vertex.BlendTargetDeltas);
            }
            finally
            {
                Mesh.BlendTargetCount = 0;
            }
        }

        [Fact]
        public void TypeFileLodGroupIsParsed()
        {
            string filename = Path.Combine(m_Dir, "entity.type");
            // The high level line gives a count of 1, the file body_high.mesh, bone index 3, mask
            // 0F and a threshold of 30. The other three levels are none with thresholds 60, 90 and
            // 120, followed by the cull centre, radius and box.
            File.WriteAllText(filename,
                "Version: 103\n" +
                "shadinggroup {\n\tshadinggroup {\n\t\tShaders 1 {\n\t\t\tVers: 1\n\t\t\tdefault.sps 0\n\t\t}\n\t}\n}\n" +
                "lodgroup {\n\tmesh {\n" +
                "\t\thigh 1 body_high.mesh 3 mask 0F 30.0\n" +
                "\t\tmed none 60.0\n\t\tlow none 90.0\n\t\tvlow none 120.0\n" +
                "\t\tcenter 0.5 1 2\n\t\tradius 1.5\n\t\tbox -1 -1 -1 1 1 1\n\t}\n}\n");

            LodGroup lodGroup = new LodGroup(0, LodType.Main);
            TypeFileParser parser = new TypeFileParser();
            // Only the mesh block inside lodgroup gets a loader, and it fills lodGroup directly
            // from the parse.
            parser.RegisterLoader("lodgroup", "mesh", lodGroup.LoadLodGroup, false);
            using (AsciiTokenizer tokenizer = (AsciiTokenizer)TokenUtility.OpenTokenizedFile(filename))
            {
                Assert.True(parser.ProcessTypeFile(tokenizer, false));
            }

            // All four levels exist even though three are none; GetAllModels still yields only the
            // high level's one model.
            Assert.Equal(4, lodGroup.Lods.Count);
            IModel model = lodGroup.GetAllModels().Single();
            Assert.Equal("body_high.mesh", model.Name);
            Assert.Equal(3, model.BondIdx);
            Assert.Equal(0x0F, model.BoneMask);
            Assert.Equal(120.0f, ((Lod)lodGroup.Lods[LodLevel.VeryLow]).Threshold);
            Assert.Equal(1.5f, lodGroup.CullRadius);
            Assert.Equal(2.0f, lodGroup.CullSphere.z);
            Assert.Equal(1.0f, lodGroup.BoxMax.x);
        }

        [Fact]
        public void ModelSetOnALodIsAddedToItsModels()
        {
            // A model set by name alone is added with bone index 0.
            Lod lod = new Lod(LodLevel.Medium, "med", 3);
            lod.SetModel("body_med.mesh");

            IModel model = lod.Models.Single();
            Assert.Equal("body_med.mesh", model.Name);
            Assert.Equal(0, model.BondIdx);
        }

        [Fact]
        public void TypeFileSavedIsLoadedAgain()
        {
            string source = Path.Combine(m_Dir, "source.type");
            // The shader list has two entries, and the second names an sva file that must survive
            // saving.
            File.WriteAllText(source,
                "Version: 103\n" +
                "shadinggroup {\n\tshadinggroup {\n\t\tCount 2\n\t\tShaders 2 {\n\t\t\tVers: 1\n" +
                "\t\t\tdefault.sps 0\n\t\t\tglass.sps 1 glass.sva\n\t\t}\n\t}\n}\n" +
                "lodgroup {\n\tmesh {\n\t\thigh 1 body_high.mesh 3 30.0\n" +
                "\t\tmed none 60.0\n\t\tlow none 90.0\n\t\tvlow none 120.0\n\t\tradius 1.5\n\t}\n}\n");

            FragmentType loaded = new FragmentType(LORVIVIO.Base.Logging.Log.StaticLog);
            Assert.True(loaded.LoadFromFile(source));
            // The folder path plus "entity" and the extension "type" give entity.type, which is
            // the file read back below.
            loaded.SaveToFile(Path.Combine(m_Dir, "entity"), "type");
            FragmentType reloaded = new FragmentType(LORVIVIO.Base.Logging.Log.StaticLog);
            Assert.True(reloaded.LoadFromFile(Path.Combine(m_Dir, "entity"), "type"));

            Assert.Equal(2, reloaded.ShadingGroup.Count);
            Assert.Equal(new[] { "default.sps", "glass.sps" }, reloaded.ShadingGroup.Shaders.Select(s => s.PresetName));
            Assert.Equal("glass.sva", reloaded.ShadingGroup.Shaders.Last().SvaFile);
            // The saved text must keep the mesh name followed by its bone index.
            Assert.Contains("body_high.mesh 3", File.ReadAllText(Path.Combine(m_Dir, "entity.type")));
        }

        /// <summary>
        /// Writes the text to source.type, loads it, saves it as entity.type and returns a fresh
        /// load of that save, so callers can assert on either the object or the file.
        /// </summary>
        private FragmentType SaveAndReload(string typeFile)
        {
            string source = Path.Combine(m_Dir, "source.type");
            File.WriteAllText(source, typeFile);
            FragmentType loaded = new FragmentType(LORVIVIO.Base.Logging.Log.StaticLog);
            Assert.True(loaded.LoadFromFile(source));
            loaded.SaveToFile(Path.Combine(m_Dir, "entity"), "type");
            FragmentType reloaded = new FragmentType(LORVIVIO.Base.Logging.Log.StaticLog);
            Assert.True(reloaded.LoadFromFile(Path.Combine(m_Dir, "entity"), "type"));
            return (reloaded);
        }

        /// <summary>
        /// A minimal lod group with no models, so the tests that use it only exercise their other
        /// blocks.
        /// </summary>
        private const string LodGroupText =
            "lodgroup {\n\tmesh {\n\t\thigh none 30.0\n\t\tmed none 60.0\n\t\tlow none 90.0\n\t\tvlow none 120.0\n\t\tradius 1.5\n\t}\n}\n";

        [Fact]
        public void ShadingGroupOfVersionTwoIsLoadedAgainAfterSaving()
        {
            // A version 2 shader entry written as a preset line with an empty block; its preset
            // name must come back after saving.
            FragmentType reloaded = SaveAndReload(
                "Version: 103\n" +
                "shadinggroup {\n\tshadinggroup {\n\t\tShaders 1 {\n\t\t\tVers: 2\n" +
                "\t\t\tpreset Template default Bucket 0 default.sps 0 {\n\t\t\t}\n\t\t}\n\t}\n}\n" +
                LodGroupText);

            Assert.Equal("default.sps", reloaded.ShadingGroup.Shaders.Single().PresetName);
        }

        [Fact]
        public void ClothPieceWithoutAMeshBlockIsSavedWithItsBoneCount()
        {
            SaveAndReload(
                "Version: 103\n" + LodGroupText +
                "cloth {\n\tClothPiece {\n\t\tboneCount 12\n\t}\n}\n");

            // The regex allows any whitespace between the key and the count that the saver writes.
            Assert.Matches(@"boneCount\s+12", File.ReadAllText(Path.Combine(m_Dir, "entity.type")));
        }

        [Fact]
        public void TypeFileEndingInsideAnUnhandledEntityIsParsedToTheEnd()
        {
            string source = Path.Combine(m_Dir, "truncated.type");
            // The text ends inside the extra block with no closing braces.
            File.WriteAllText(source, "Version: 103\nlodgroup {\n\textra {\n\t\t1 2");
            FragmentType loaded = new FragmentType(LORVIVIO.Base.Logging.Log.StaticLog);

            // The load runs on a task with a ten second limit, so a parse that never reaches the
            // end fails the test instead of hanging it. Only completion is checked, not the load's
            // result.
            Task<bool> load = Task.Run(() => loaded.LoadFromFile(source));

            Assert.True(load.Wait(TimeSpan.FromSeconds(10)));
        }

        /// <summary>
        /// The magic's characters go in as one byte each, then each word as BitConverter gives it,
        /// in the machine's byte order.
        /// </summary>
        private static byte[] Header(string magic, params uint[] words)
        {
            List<byte> bytes = new List<byte>(magic.Select(c => (byte)c));
            foreach (uint word in words)
                bytes.AddRange(BitConverter.GetBytes(word));
            return bytes.ToArray();
        }

        [Fact]
        public void Rsc7HeaderSizesAreRead()
        {
            // Virtual: one 16-leaf head, three base leaves and a half-leaf tail. Physical: two
            // 4-leaf heads and one base leaf.
            byte[] header = Header("7CSR", 37u, 0x08000310u, 0x10400100u);
            ResourceReader7 reader = new ResourceReader7(new MemoryStream(header), LORVIVIO.Platform.Platform.Win64);

            Assert.Equal(37, reader.Version);
            // A base leaf is 0x2000 bytes (8192). Virtual size: 19 × 8192 + 4096 = 159744.
            // Physical size: 9 × 8192 = 73728.
            Assert.Equal((16 + 3) * 0x2000 + 0x1000, reader.VirtualSize);
            Assert.Equal((2 * 4 + 1) * 0x2000, reader.PhysicalSize);
        }

        [Fact]
        public void Rsc7HeaderOfTheWrongByteOrderOrKindIsRefused()
        {
            // "RSC7" is the accepted magic "7CSR" reversed, and "RSC8" differs in its last
            // character; the constructor must throw for both.
            Assert.Throws<ResourceReadException>(() =>
                new ResourceReader7(new MemoryStream(Header("RSC7", 37u, 0u, 0u)), LORVIVIO.Platform.Platform.Win64));
            Assert.Throws<ResourceReadException>(() =>
                new ResourceReader7(new MemoryStream(Header("RSC8", 37u, 0u, 0u)), LORVIVIO.Platform.Platform.Win64));
        }
    }
}
