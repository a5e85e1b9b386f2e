/*
 * Tests loading and saving of text .bnd collision bounds, and BoundObjectConverter's grouping of
 * composite children into BVHs. Each instance makes its own temporary folder in the constructor
 * and deletes it in Dispose, and xUnit builds a new instance for every test. Write puts text
 * fixtures into that folder. Round-trip tests load or build a bound, save it, load it back and
 * compare fields. Rejection tests feed bad text through a MemoryStream and expect the format or
 * the version exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Math;
using LORVIVIO.Bounds;
using Xunit;

namespace LORVIVIO.Tests.Bounds
{
    /// <summary>
    /// Loading, saving and BVH conversion of .bnd collision files.
    /// </summary>
    public class BNDFileTests : IDisposable
    {
        private readonly string m_dir;

        // A composite of a box (weapons+mover, moved by +10 in X) and a sphere (mover only).
        private const string CompositeText =
@"version: 1.10
type: composite

NumBounds: 2

boundflags: 3
boundflags: 2

bound: 0
version: 1.10
type: box

size: 2 4 6
centroid: 1 0 0

materials: 1
default

matrix: 1	0	0
0	1	0
0	0	1
10	0	0

bound: 1
version: 1.10
type: sphere

radius: 1.5

materials: 1
grass

matrix: 1	0	0
0	1	0
0	0	1
0	0	0
";

        public BNDFileTests()
        {
            m_dir = Path.Combine(Path.GetTempPath(), "bnd-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Writes the text as a file in the test folder and returns its full path for BNDFile.Load.
        /// </summary>
        private string Write(string name, string text)
        {
            string path = Path.Combine(m_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Load_ReadsCompositeChildrenFlagsAndMatrices()
        {
            BNDFile file = BNDFile.Load(Write("composite.bnd", CompositeText));

            Composite composite = Assert.IsType<Composite>(file.BoundObject);
            Assert.Equal(2, composite.Children.Length);

            Box box = Assert.IsType<Box>(composite.Children[0].BoundObject);
            // The first boundflags value, 3, belongs to child 0 and is read as Weapons | Mover.
            Assert.Equal(BNDFile.CollisionType.Weapons | BNDFile.CollisionType.Mover, composite.Children[0].CollisionType);
            Assert.Equal(6.0f, box.Size.Z);
            Assert.Equal(1.0f, box.Centroid.X);
            Assert.Equal(new[] { "default" }, box.Materials);
            // D holds the matrix's last row, 10 0 0, the child's offset in the parent.
            Assert.Equal(10.0f, composite.Children[0].BoundToParentTransform.D.X);

            Sphere sphere = Assert.IsType<Sphere>(composite.Children[1].BoundObject);
            Assert.Equal(1.5f, sphere.Radius);
            // The sphere text has no centroid line, so its centroid is expected to be zero.
            Assert.Equal(0.0f, sphere.Centroid.Magnitude());
        }

        [Fact]
        public void Save_CompositeLoadsBackTheSame()
        {
            Composite original = (Composite)BNDFile.Load(Write("in.bnd", CompositeText)).BoundObject;
            string saved = Path.Combine(m_dir, "out.bnd");
            original.Save(saved);

            Composite reloaded = (Composite)BNDFile.Load(saved).BoundObject;
            Assert.Equal(original.Children.Select(c => c.CollisionType), reloaded.Children.Select(c => c.CollisionType));
            Box box = (Box)reloaded.Children[0].BoundObject;
            Assert.Equal(4.0f, box.Size.Y);
            Assert.Equal(1.0f, box.Centroid.X);
            Assert.Equal(10.0f, reloaded.Children[0].BoundToParentTransform.D.X);
            Assert.Equal(new[] { "grass" }, ((Sphere)reloaded.Children[1].BoundObject).Materials);
        }

        /// <summary>
        /// A one-triangle Geometry built in code, with shrunk verts, must keep its shrunk verts,
        /// material and primitive kind through Save and Load.
        /// </summary>
        [Fact]
        public void Save_GeometryWithShrunkVertsLoadsBack()
        {
            VertexData[] verts =
            {
                new VertexData(new Vector3f(0, 0, 0)),
                new VertexData(new Vector3f(1, 0, 0)),
                new VertexData(new Vector3f(0, 1, 0)),
            };
            Vector3f[] shrunk = { new Vector3f(0.1f, 0.1f, 0), new Vector3f(0.9f, 0.1f, 0), new Vector3f(0.1f, 0.9f, 0) };
            Geometry geometry = new Geometry(verts, 0, new Vector3f(0.3f, 0.3f, 0), 0.04f, new[] { "concrete" },
                new Vector4i[0], new BVHPrimitive[] { new BVHTriangle(0, 1, 2, 0) }, 1, new float[0], 1.0f, shrunk);

            string path = Path.Combine(m_dir, "geometry.bnd");
            geometry.Save(path);
            Geometry loaded = Assert.IsType<Geometry>(BNDFile.Load(path).BoundObject);

            Assert.Equal(3, loaded.ShrunkVerts.Length);
            Assert.Equal(0.9f, loaded.ShrunkVerts[1].X);
            Assert.Equal(new[] { "concrete" }, loaded.Materials);
            Assert.IsType<BVHTriangle>(Assert.Single(loaded.Primitives));
        }

        /// <summary>
        /// Expects one BVH list per distinct flag set, with each child moved into parent space by
        /// its matrix before conversion.
        /// </summary>
        [Fact]
        public void CompositeToBVHMap_GroupsByFlagsAndMovesIntoParentSpace()
        {
            Composite composite = (Composite)BNDFile.Load(Write("composite.bnd", CompositeText)).BoundObject;

            Dictionary<BNDFile.CollisionType, List<BVH>> map = BoundObjectConverter.CompositeToBVHMap(composite);

            // The two children have different flags, so there are two keys.
            Assert.Equal(2, map.Count);
            BVH boxBvh = Assert.Single(map[BNDFile.CollisionType.Weapons | BNDFile.CollisionType.Mover]);
            Assert.IsType<BVHBox>(Assert.Single(boxBvh.Primitives));
            // Box centred on x = 1, half width 1, then moved by +10: corners at x = 10 and 12.
            Assert.Equal(new[] { 10.0f, 12.0f }, boxBvh.Verts.Select(v => v.Position.X).Distinct().OrderBy(x => x));
            BVH sphereBvh = Assert.Single(map[BNDFile.CollisionType.Mover]);
            Assert.Equal(1.5f, Assert.IsType<BVHSphere>(Assert.Single(sphereBvh.Primitives)).Radius);
        }

        // A triangle bound of the given type with no "cg:" line, followed by the given primitive lines.
        private const string TriangleText = "version: 1.10\ntype: {0}\nverts: 3\nmargin: 0.04\nmaterials: 1\nmaterialcolors: 0\n" +
            "edges: 0\npolys: {1}\nreadedgenormals: 1\nsecondSurface: 0\nsecondSurfaceMaxHeight: 1\n" +
            "v 0 0 0\nv 1 0 0\nv 0 1 0\ndefault\n{2}";

        /// <summary>
        /// The same text, read as both "bvh" and "geometry", must be rejected for its "cone" line
        /// even though a valid "tri" line follows; polys is 2 so that both lines are read.
        /// </summary>
        [Fact]
        public void Load_RejectsPrimitiveOfUnknownKind()
        {
            foreach (string type in new[] { "bvh", "geometry" })
            {
                // Fills in the type, the polys count and the primitive lines of TriangleText.
                string text = String.Format(TriangleText, type, 2, "cone 0 1 2\ntri 0 1 2 0\n");
                Assert.Throws<InvalidDataFormatException>(() => BNDFile.Load(new MemoryStream(Encoding.ASCII.GetBytes(text))));
            }
        }

        /// <summary>
        /// A bvh with no "cg:" line must save and load back with its single triangle.
        /// </summary>
        [Fact]
        public void Save_BVHWithoutCentreOfGravityLoadsBack()
        {
            BVH bvh = (BVH)BNDFile.Load(Write("in.bnd", String.Format(TriangleText, "bvh", 1, "tri 0 1 2 0\n"))).BoundObject;
            bvh.Save(Path.Combine(m_dir, "out.bnd"));

            Assert.IsType<BVHTriangle>(Assert.Single(((BVH)BNDFile.Load(Path.Combine(m_dir, "out.bnd")).BoundObject).Primitives));
        }

        /// <summary>
        /// An unknown type and version 1.09 raise different exceptions: InvalidDataFormatException
        /// for the type, and InvalidDataVersionException for the box text.
        /// </summary>
        [Fact]
        public void Load_RejectsUnknownTypeAndVersion()
        {
            Assert.Throws<InvalidDataFormatException>(() =>
                BNDFile.Load(new MemoryStream(Encoding.ASCII.GetBytes("version: 1.10\ntype: cone\n"))));
            Assert.Throws<InvalidDataVersionException>(() =>
                BNDFile.Load(new MemoryStream(Encoding.ASCII.GetBytes("version: 1.09\ntype: box\nsize: 1 1 1\nmaterials: 0\n"))));
        }
    }
}
