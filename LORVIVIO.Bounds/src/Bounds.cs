using System;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Contains methods for converting bound objects to and from certain data types
    /// </summary>
    internal static class DataConversion
    {
        /// <summary>
        /// Formats with the "R" round-trip specifier so that a value written out parses back to the
        /// same float, which keeps saved positions stable across a save and load.
        /// </summary>
        internal static string VectorToString(Vector3f vector)
        {
            return String.Format("{0} {1} {2}", vector.X.ToString("R"), vector.Y.ToString("R"), vector.Z.ToString("R"));
        }
    }

    /// <summary>
    /// A vertex position plus zero or more four-component integer attributes; the number of
    /// attributes a saved vertex carries should match the owning geometry's per-vertex attribute
    /// count.
    /// </summary>
    public sealed class VertexData
    {
        /// <summary>
        /// Contains an empty vertex
        /// </summary>
        public VertexData()
        {
            this.Position = new Vector3f();
            // Starts with an empty array rather than null so that Save can loop over the
            // attributes without a null check.
            this.AttributeData = new Vector4i[0];
        }

        /// <summary>
        /// The constructor for the BVH Geometry Vertex class.
        /// </summary>
        /// <param name="position">The position of the BVH Geometry Vertex</param>
        /// <param name="attributeData">Per vertex data attributes (max 2)</param>
        public VertexData(Vector3f position, Vector4i[] attributeData)
        {
            this.Position = position;
            this.AttributeData = attributeData;
        }

        /// <summary>
        /// The constructor for the BVH Geometry Vertex class.
        /// </summary>
        /// <param name="position">The position of the BVH Geometry Vertex</param>
        public VertexData(Vector3f position)
            : this(position, new Vector4i[0])
        {
        }

        /// <summary>
        /// Gets or sets the position of the vertex
        /// </summary>
        public Vector3f Position
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the data associated with each of the vertexes attributes
        /// </summary>
        public Vector4i[] AttributeData
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Contains a tmp file geometry tuple object
    /// </summary>
    public class Geometry : BoundObject
    {
        /// <summary>
        /// The main constructor for the Geometry data
        /// </summary>
        /// <param name="verts">The vertices to apply</param>
        /// <param name="numPerVertAttributes">The number of per-vertex attributes per vertex</param>
        /// <param name="centreOfGravity">The center of gravity</param>
        /// <param name="margin">The margin</param>
        /// <param name="materials">The list of materials</param>
        /// <param name="materialColours">The list of material colours</param>
        /// <param name="primitives">The list of primitives</param>
        /// <param name="readEdgeNormals">The number of edge normals we wish to read</param>
        /// <param name="secondSurfaceDisplacements">The second surface displacement distances</param>
        /// <param name="secondSurfaceMaxHeight">The second surfaces max height</param>
        /// <param name="shrunkVerts">The array of shrunk vertices</param>
        public Geometry(VertexData[] verts, uint numPerVertAttributes, Vector3f centreOfGravity, float margin, string[] materials, Vector4i[] materialColours, BVHPrimitive[] primitives, uint readEdgeNormals, float[] secondSurfaceDisplacements, float secondSurfaceMaxHeight, Vector3f[] shrunkVerts)
        {
            this.Verts = verts;
            this.NumPerVertAttributes = numPerVertAttributes;
            this.CentreOfGravity = centreOfGravity;
            this.Margin = margin;
            this.Materials = materials;
            this.MaterialColours = materialColours;
            this.Primitives = primitives;
            this.ReadEdgeNormals = readEdgeNormals;

            this.SecondSurfaceDisplacements = secondSurfaceDisplacements;
            this.SecondSurfaceMaxHeight = secondSurfaceMaxHeight;
            this.ShrunkVerts = shrunkVerts;

            // Runs last, after Verts is set, because the bounds are computed from the vertex
            // positions alone.
            CalculateBounds();
        }

        /// <summary>
        /// Saves the geometry bound to the specified stream
        /// </summary>
        /// <param name="streamWriter">The stream writer object to save the data to</param>
        public override void Save(StreamWriter streamWriter)
        {
            streamWriter.WriteLine("version: 1.10");
            streamWriter.WriteLine("type: geometry");
            // The header order here must match the order Parse reads the tags in, because every
            // read checks the exact name of the next token.
            streamWriter.WriteLine("verts: {0}", this.Verts.Length);
            streamWriter.WriteLine("cg: {0}", DataConversion.VectorToString(this.CentreOfGravity));
            streamWriter.WriteLine("margin: {0}", this.Margin);
            streamWriter.WriteLine();

            streamWriter.WriteLine("materials: {0}", this.Materials.Length);
            streamWriter.WriteLine("materialcolors: {0}", this.MaterialColours.Length);
            // The tag is written only when it is nonzero, and Parse treats a missing tag as zero,
            // so the two stay consistent.
            if (this.NumPerVertAttributes > 0)
            {
                streamWriter.WriteLine("pervertattribs: {0}", this.NumPerVertAttributes);
            }

            // Always zero because no edges are held here; Parse reads this value and then discards
            // it.
            streamWriter.WriteLine("edges: 0");
            streamWriter.WriteLine("polys: {0}", this.Primitives.Length);
            streamWriter.WriteLine("readedgenormals: {0}", this.ReadEdgeNormals);
            streamWriter.WriteLine();

            // Written as a flag (1 or 0) rather than a count; on load, a nonzero flag means one
            // "f" line is read per vertex, so the displacement array must be empty or as long as
            // Verts.
            streamWriter.WriteLine("secondSurface: {0}", this.SecondSurfaceDisplacements.Length > 0 ? 1 : 0);
            streamWriter.WriteLine("secondSurfaceMaxHeight: {0}", this.SecondSurfaceMaxHeight);
            streamWriter.WriteLine();

            // Write the vertex positions
            foreach (VertexData vertex in this.Verts)
            {
                streamWriter.WriteLine("v {0}", DataConversion.VectorToString(vertex.Position));
            }

            streamWriter.WriteLine();

            // Write the per-vertex attributes
            if (this.NumPerVertAttributes > 0)
            {
                // Each line carries all of a vertex's attributes with four integers apiece, for
                // example two attributes give "va 1 2 3 4 5 6 7 8 ". Parse expects
                // NumPerVertAttributes of them on each line.
                foreach (VertexData vertex in this.Verts)
                {
                    streamWriter.Write("va ");
                    foreach (Vector4i attribute in vertex.AttributeData)
                    {
                        streamWriter.Write("{0} {1} {2} {3} ", attribute.X, attribute.Y, attribute.Z, attribute.W);
                    }

                    streamWriter.WriteLine();
                }
            }

            streamWriter.WriteLine();

            // Write the second surface displacements
            foreach (float displacement in this.SecondSurfaceDisplacements)
            {
                streamWriter.WriteLine("f {0}", displacement);
            }

            streamWriter.WriteLine();

            // Write the shrunk vertices if there are any
            if (this.ShrunkVerts.Length > 0)
            {
                // Parse looks for a "shrunk:" token before this block and then reads one "v" per
                // vertex, so this array must be empty or exactly as long as Verts.
                streamWriter.WriteLine("shrunk:");
                foreach (Vector3f shrunkVert in this.ShrunkVerts)
                {
                    streamWriter.WriteLine("v {0}", DataConversion.VectorToString(shrunkVert));
                }

                streamWriter.WriteLine();
            }

            foreach (String material in this.Materials)
            {
                // Each material is written on a bare line; Parse reads it back as a token name,
                // with no tag checked.
                streamWriter.WriteLine(material);
            }

            streamWriter.WriteLine();

            foreach (Vector4i materialColour in this.MaterialColours)
            {
                streamWriter.WriteLine("materialcolor {0} {1} {2} {3}", materialColour.X, materialColour.Y, materialColour.Z, materialColour.W);
            }

            streamWriter.WriteLine();

            foreach (BVHPrimitive primitive in this.Primitives)
            {
                // The primitives must come last because Parse reads them after the material
                // colours and the optional vertexmaterial tag.
                primitive.Save(streamWriter);
            }
        }

        /// <summary>
        /// Attempts to parse the given geometry object
        /// </summary>
        /// <param name="tokenCollection">The token collection to parse from</param>
        internal static Geometry Parse(String version, TokenCollection tokenCollection)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            if (tokenCollection == null)
            {
                throw new ArgumentNullException("tokenCollection");
            }

            // Only version "1.10" is accepted; any other version is rejected before a single token
            // is consumed.
            if (version != "1.10")
            {
                throw new InvalidDataVersionException(String.Format("Encountered unsupported version of '{0}' when parsing geometry", version));
            }

            uint numVerts = tokenCollection.ReadUIntTokenValue("verts:");

            // Parse the center of gravity (optional tag, defaults to 0, 0, 0)
            Vector3f centreOfGravity = null;
            // Peeks rather than reads so that a missing cg: tag leaves the cursor in place for the
            // margin: read.
            if (tokenCollection.PeekTokenName() == "cg:")
            {
                centreOfGravity = tokenCollection.ReadVector3fTokenValue("cg:");
            }
            else
            {
                centreOfGravity = new Vector3f(0.0f, 0.0f, 0.0f);
            }

            float margin = tokenCollection.ReadFloatTokenValue("margin:");
            uint numMaterials = tokenCollection.ReadUIntTokenValue("materials:");
            uint numMaterialColours = tokenCollection.ReadUIntTokenValue("materialcolors:");

            // Parse the number of per-vertex attributes (optional tag)
            uint numPerVertAttributes = 0;
            // The per-vertex attribute tag is optional. When the next token has a different name,
            // the check throws before the cursor moves, so swallowing the exception leaves the
            // stream positioned for "edges:".
            try
            {
                numPerVertAttributes = tokenCollection.ReadUIntTokenValue("pervertattribs:");
            }
            catch (InvalidDataFormatException)
            {
            }

            // The edge count is read only to move the cursor past it; its value is discarded.
            tokenCollection.ReadUIntTokenValue("edges:");
            uint numPolys = tokenCollection.ReadUIntTokenValue("polys:");
            uint readEdgeNormals = tokenCollection.ReadUIntTokenValue("readedgenormals:");

            uint secondSurface = tokenCollection.ReadUIntTokenValue("secondSurface:");
            float secondSurfaceMaxHeight = tokenCollection.ReadFloatTokenValue("secondSurfaceMaxHeight:");

            // Now parse the vertexes
            VertexData[] verts = new VertexData[numVerts];
            for (uint i = 0; i < numVerts; i++)
            {
                verts[i] = new VertexData(tokenCollection.ReadVector3fTokenValue("v"));
            }

            // Parse the per-vertex attributes if required
            if (numPerVertAttributes > 0)
            {
                // If a "va" line is missing, the read throws without advancing the cursor, and
                // every vertex from that point on keeps its empty attribute array.
                try
                {
                    for (uint i = 0; i < numVerts; i++)
                    {
                        verts[i].AttributeData = tokenCollection.ReadMultipleVector4iTokenValues("va", numPerVertAttributes);
                    }
                }
                catch (InvalidDataFormatException)
                {
                }
            }

            float[] secondSurfaceDisplacements = null;
            if (secondSurface != 0)
            {
                // Displacements come one per vertex, so their number comes from the vertex count
                // rather than from the header flag.
                secondSurfaceDisplacements = new float[numVerts];

                for (uint i = 0; i < numVerts; i++)
                {
                    secondSurfaceDisplacements[i] = tokenCollection.ReadFloatTokenValue("f");
                }
            }
            else
            {
                secondSurfaceDisplacements = new float[0];
            }

            // Parse the optional shrunk vertices block
            Vector3f[] shrunkVerts = null;
            // The shrunk: header is skipped; it must be followed by exactly numVerts "v" lines.
            if (tokenCollection.PeekTokenName() == "shrunk:")
            {
                tokenCollection.SkipToken();
                shrunkVerts = new Vector3f[numVerts];
                for (uint i = 0; i < numVerts; i++)
                {
                    shrunkVerts[i] = tokenCollection.ReadVector3fTokenValue("v");
                }
            }
            else
            {
                shrunkVerts = new Vector3f[0];
            }

            // Now parse the materials list
            String[] materials = new String[numMaterials];
            for (uint i = 0; i < numMaterials; i++)
            {
                // Material names are read by position, without checking any tag name, so a wrong
                // material count in the header shifts every token read after it.
                materials[i] = tokenCollection.ReadTokenName();
            }

            // Now parse the material colours list
            Vector4i[] materialColours = new Vector4i[numMaterialColours];
            for (uint i = 0; i < numMaterialColours; i++)
            {
                materialColours[i] = tokenCollection.ReadVector4iTokenValue("materialcolor");
            }

            // Parse the vertexmaterial if required
            if (tokenCollection.PeekTokenName() == "vertexmaterial:")
            {
                // The value is consumed and discarded.
                tokenCollection.ReadIntTokenValue("vertexmaterial:");
            }

            // Now parse the primitives list
            BVHPrimitive[] primitives = new BVHPrimitive[numPolys];
            for (uint i = 0; i < numPolys; i++)
            {
                String primitiveType = tokenCollection.PeekTokenName();
                // Any token other than "tri" or "quad" is rejected, as no slot may stay null.
                if (primitiveType == "tri")
                {
                    primitives[i] = BVHTriangle.Parse(tokenCollection.ReadStringTokenValue("tri"));
                }
                else if (primitiveType == "quad")
                {
                    primitives[i] = BVHQuad.Parse(tokenCollection.ReadStringTokenValue("quad"));
                }
                else
                {
                    throw new InvalidDataFormatException(String.Format("Encountered unrecognised primitive '{0}' when parsing geometry", primitiveType));
                }
            }

            return new Geometry(verts, numPerVertAttributes, centreOfGravity, margin, materials, materialColours, primitives, readEdgeNormals, secondSurfaceDisplacements, secondSurfaceMaxHeight, shrunkVerts);
        }

        /// <summary>
        /// Gets or sets the verts object
        /// </summary>
        public VertexData[] Verts
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the number of per - vertex attributes per vertex
        /// </summary>
        public uint NumPerVertAttributes
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the center of gravity
        /// </summary>
        public Vector3f CentreOfGravity
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the margin
        /// </summary>
        public float Margin
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the list of materials
        /// </summary>
        public string[] Materials
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the list of material colours
        /// </summary>
        public Vector4i[] MaterialColours
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the list of primitives
        /// </summary>
        public BVHPrimitive[] Primitives
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the number of edge normals we wish to read
        /// </summary>
        public uint ReadEdgeNormals
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the Second surface displacement distances
        /// </summary>
        public float[] SecondSurfaceDisplacements
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the second surface max height
        /// </summary>
        public float SecondSurfaceMaxHeight
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the array of shrunk vertices
        /// </summary>
        public Vector3f[] ShrunkVerts
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the overall bounds of the geometry data
        /// </summary>
        public BoundingBox3f Bounds
        {
            get;
            private set;
        }

        /// <summary>
        /// Calculates the overall bounds of the vertex data
        /// </summary>
        private void CalculateBounds()
        {
            // Extremes start at the opposite limits so that the first vertex replaces them; with
            // no vertices, the box is left inverted, with min at MaxValue and max at MinValue.
            float minX = Single.MaxValue;
            float minY = Single.MaxValue;
            float minZ = Single.MaxValue;

            // Single.MinValue is the most negative finite float and not the smallest positive one,
            // so all-negative coordinates still raise the maxima.
            float maxX = Single.MinValue;
            float maxY = Single.MinValue;
            float maxZ = Single.MinValue;

            foreach (VertexData vertex in this.Verts)
            {
                if (vertex.Position.X < minX)
                {
                    minX = vertex.Position.X;
                }

                if (vertex.Position.Y < minY)
                {
                    minY = vertex.Position.Y;
                }

                if (vertex.Position.Z < minZ)
                {
                    minZ = vertex.Position.Z;
                }

                if (vertex.Position.X > maxX)
                {
                    maxX = vertex.Position.X;
                }

                if (vertex.Position.Y > maxY)
                {
                    maxY = vertex.Position.Y;
                }

                if (vertex.Position.Z > maxZ)
                {
                    maxZ = vertex.Position.Z;
                }
            }

            this.Bounds = new BoundingBox3f(new Vector3f(minX, minY, minZ), new Vector3f(maxX, maxY, maxZ));
        }
    }

    /// <summary>
    /// Represents a curved geometry bound object. Note that this object is not very well understood.
    /// </summary>
    public class GeometryCurved : BoundObject
    {
        /// <summary>
        /// Attempts to parse the given curved geometry object
        /// </summary>
        /// <param name="tokenCollection">The token collection to parse from</param>
        internal static GeometryCurved Parse(String version, TokenCollection tokenCollection)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            if (tokenCollection == null)
            {
                throw new ArgumentNullException("tokenCollection");
            }

            // Only version "1.10" is accepted; any other version is rejected before a single token
            // is consumed.
            if (version != "1.10")
            {
                throw new InvalidDataVersionException(String.Format("Encountered unsupported version of '{0}' when parsing GeometryCurved", version));
            }

            // Parse the bound tun object
            int numCurvedEdges = tokenCollection.ReadIntTokenValue("curved_edges:");
            int numCurvedFaces = tokenCollection.ReadIntTokenValue("curved_faces:");
            int numVerts = tokenCollection.ReadIntTokenValue("verts:");

            // Parse the center of gravity (optional tag)
            if (tokenCollection.PeekTokenName() == "cg:")
            {
                tokenCollection.ReadVector3fTokenValue("cg:");
            }

            tokenCollection.ReadFloatTokenValue("margin:");
            uint numMaterials = tokenCollection.ReadUIntTokenValue("materials:");
            uint numMaterialColours = tokenCollection.ReadUIntTokenValue("materialcolors:");

            tokenCollection.ReadUIntTokenValue("edges:");
            tokenCollection.ReadUIntTokenValue("polys:");
            tokenCollection.ReadUIntTokenValue("readedgenormals:");

            uint secondSurface = tokenCollection.ReadUIntTokenValue("secondSurface:");
            tokenCollection.ReadFloatTokenValue("secondSurfaceMaxHeight:");

            // Now parse the vertexes
            Vector3f[] verts = new Vector3f[numVerts];
            // If numVerts is negative, the array allocation above throws before this loop runs.
            for (uint i = 0; i < numVerts; i++)
            {
                verts[i] = tokenCollection.ReadVector3fTokenValue("v");
            }

            float[] secondSurfaceDisplacements = null;
            if (secondSurface != 0)
            {
                secondSurfaceDisplacements = new float[numVerts];

                for (uint i = 0; i < numVerts; i++)
                {
                    secondSurfaceDisplacements[i] = tokenCollection.ReadFloatTokenValue("f");
                }
            }
            else
            {
                secondSurfaceDisplacements = new float[0];
            }

            // Parse the optional shrunk vertices block
            Vector3f[] shrunkVerts = null;
            if (tokenCollection.PeekTokenName() == "shrunk:")
            {
                tokenCollection.SkipToken();
                shrunkVerts = new Vector3f[numVerts];
                for (uint i = 0; i < numVerts; i++)
                {
                    shrunkVerts[i] = tokenCollection.ReadVector3fTokenValue("v");
                }
            }
            else
            {
                shrunkVerts = new Vector3f[0];
            }

            // Now parse the materials list
            String[] materials = new String[numMaterials];
            for (uint i = 0; i < numMaterials; i++)
            {
                materials[i] = tokenCollection.ReadTokenName();
            }

            // Now parse the material colours list
            Vector4i[] materialColours = new Vector4i[numMaterialColours];
            for (uint i = 0; i < numMaterialColours; i++)
            {
                materialColours[i] = tokenCollection.ReadVector4iTokenValue("materialcolor");
            }

            // Parse the vertexmaterial if required
            if (tokenCollection.PeekTokenName() == "vertexmaterial:")
            {
                tokenCollection.ReadIntTokenValue("vertexmaterial:");
            }

            // Now parse the edges list
            for (int i = 0; i < numCurvedEdges; ++i)
            {
                ParseCurvedEdge(tokenCollection);
            }

            for (int i = 0; i < numCurvedFaces; ++i)
            {
                ParseCurvedFace(tokenCollection);
            }

            // The whole block is consumed so that the token stream stays aligned, but no object is
            // built and the caller receives null.
            return null;
        }

        private static void ParseCurvedEdge(TokenCollection tokenCollection)
        {
            // Each curved edge takes five tokens, skipped without any name checks.
            tokenCollection.SkipToken();
            tokenCollection.SkipToken();
            tokenCollection.SkipToken();
            tokenCollection.SkipToken();
            tokenCollection.SkipToken();
        }

        private static void ParseCurvedFace(TokenCollection tokenCollection)
        {
            // Each curved face takes eight tokens, skipped without any name checks.
            tokenCollection.SkipToken();
            tokenCollection.SkipToken();
            tokenCollection.SkipToken();
            tokenCollection.SkipToken();
            tokenCollection.SkipToken();
            tokenCollection.SkipToken();
            tokenCollection.SkipToken();
            tokenCollection.SkipToken();
        }
    }

    /// <summary>
    /// A class representing a sphere bound
    /// </summary>
    public class Sphere : PrimitiveBoundObject
    {
        /// <summary>
        /// The main constructor for the Sphere object
        /// </summary>
        /// <param name="centroid">The center position of the sphere</param>
        /// <param name="radius">The extent of the sphere</param>
        /// <param name="materials">Array of materials</param>
        public Sphere(float radius, Vector3f centroid, String[] materials)
            : base(centroid)
        {
            this.Radius = radius;
            this.Materials = materials;
        }

        /// <summary>
        /// Gets or sets the radius of the sphere
        /// </summary>
        public float Radius
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the materials
        /// </summary>
        public String[] Materials
        {
            get;
            private set;
        }

        /// <summary>
        /// Saves the sphere bound to the specified stream
        /// </summary>
        /// <param name="streamWriter">The stream writer object to save the data to</param>
        public override void Save(StreamWriter streamWriter)
        {
            streamWriter.WriteLine("version: 1.10");
            streamWriter.WriteLine("type: sphere");
            streamWriter.WriteLine();

            streamWriter.WriteLine("radius: {0}", Radius.ToString("R"));
            // An origin centroid is left out; since Parse defaults a missing centroid to 0, 0, 0,
            // the value round-trips.
            if (Centroid.Magnitude() != 0)
            {
                streamWriter.WriteLine("centroid: {0}", DataConversion.VectorToString(this.Centroid));
            }

            streamWriter.WriteLine();
            streamWriter.WriteLine("materials: {0}", Materials.Length);

            foreach (String material in Materials)
            {
                streamWriter.WriteLine(material);
            }

            streamWriter.WriteLine();
        }

        /// <summary>
        /// Attempts to parse the given sphere object
        /// </summary>
        /// <param name="tokenCollection">The token collection to parse from</param>
        internal static Sphere Parse(String version, TokenCollection tokenCollection)
        {
            // 1.10
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            if (tokenCollection == null)
            {
                throw new ArgumentNullException("tokenCollection");
            }

            if (version != "1.10")
            {
                throw new InvalidDataVersionException(String.Format("Encountered unsupported version of '{0}' when parsing Sphere", version));
            }

            // Parse the Sphere data
            float radius = tokenCollection.ReadFloatTokenValue("radius:");

            // Read the centroid
            // Parse the centroid (optional tag, defaults to 0, 0, 0)
            Vector3f centroid = null;
            // The centroid tag is optional and is only peeked, so when it is absent the cursor
            // stays on "materials:".
            if (tokenCollection.PeekTokenName() == "centroid:")
            {
                centroid = tokenCollection.ReadVector3fTokenValue("centroid:");
            }
            else
            {
                centroid = new Vector3f(0.0f, 0.0f, 0.0f);
            }

            uint numMaterials = tokenCollection.ReadUIntTokenValue("materials:");

            // Now parse the materials list
            String[] materials = new String[numMaterials];
            for (uint i = 0; i < numMaterials; i++)
            {
                materials[i] = tokenCollection.ReadTokenName();
            }

            return new Sphere(radius, centroid, materials);
        }
    }
}
