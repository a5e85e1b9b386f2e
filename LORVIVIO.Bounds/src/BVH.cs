/*
 * Holds a bound made of a vertex array and primitives that refer to vertices and materials by
 * index, along with material names and colours, optional per-vertex attributes, second-surface
 * displacements and shrunk vertices. Parse reads these sections from a TokenCollection in a fixed
 * order, once the version and type tokens have been taken, and Save writes the version and type
 * lines and then the same sections in that same order. The constructor stores the arrays it is
 * given and computes Bounds from the vertex positions. ScaleContents and TransformVerts later pass
 * vertex positions to Matrix34f.Transform and do not recompute Bounds.
 */
using System;
using System.IO;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Bound volume hierarchy
    /// </summary>
    public class BVH : BoundObject
    {
        #region Properties

        /// <summary>
        /// Vertex positions, together with attribute data when per-vertex attributes were read.
        /// Primitives refer to these entries by index, and Bounds is computed from their positions.
        /// </summary>
        public VertexData[] Verts
        {
            get;
            private set;
        }

        /// <summary>
        /// Number of attribute quads per vertex. When it is zero, Save writes neither a
        /// "pervertattribs:" line nor any "va" lines.
        /// </summary>
        public uint NumPerVertAttributes
        {
            get;
            private set;
        }

        /// <summary>
        /// Null when the parsed data had no "cg:" token.
        /// </summary>
        public Vector3f CentreOfGravity
        {
            get;
            private set;
        }

        public float Margin
        {
            get;
            private set;
        }

        /// <summary>
        /// Material names that the primitives' material indices point into. Save writes each name
        /// as a bare line, and Parse reads it back as a token name.
        /// </summary>
        public string[] Materials
        {
            get;
            private set;
        }

        /// <summary>
        /// Each entry is written as "materialcolor X Y Z W". The array can be empty, as it is for
        /// the bvhs that the converter builds from simple shapes.
        /// </summary>
        public Vector4i[] MaterialColours
        {
            get;
            private set;
        }

        public BVHPrimitive[] Primitives
        {
            get;
            private set;
        }

        /// <summary>
        /// Written back unchanged as the "readedgenormals:" value.
        /// </summary>
        public uint ReadEdgeNormals
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds one displacement per vertex when a second surface is present, or an empty array
        /// otherwise. Save derives the "secondSurface:" flag from the length of this array.
        /// </summary>
        public float[] SecondSurfaceDisplacements
        {
            get;
            private set;
        }

        public float SecondSurfaceMaxHeight
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds either one position per vertex, read from under a "shrunk:" header, or an empty
        /// array, in which case Save writes no shrunk block.
        /// </summary>
        public Vector3f[] ShrunkVerts
        {
            get;
            private set;
        }

        /// <summary>
        /// Bounding box determined from the verts within this geometry
        /// </summary>
        public BoundingBox3f Bounds
        {
            get;
            private set;
        }

        #endregion Properties

        #region Write Methods

        /// <summary>
        /// Save this bvh data to disk
        /// </summary>
        public override void Save(StreamWriter streamWriter)
        {
            // Add a few wrapper bits around the data
            streamWriter.WriteLine("version: 1.10");
            streamWriter.WriteLine("type: bvh");

            // On reading, this count also sizes the "v" section and the optional "va", "f" and
            // shrunk sections.
            streamWriter.WriteLine("verts: {0}", this.Verts.Length);
            // A null CentreOfGravity, which Parse allows when "cg:" is absent, writes no "cg:" line.
            if (this.CentreOfGravity != null)
            {
                streamWriter.WriteLine("cg: {0}", DataConversion.VectorToString(this.CentreOfGravity));
            }
            streamWriter.WriteLine("margin: {0}", this.Margin);
            streamWriter.WriteLine();

            streamWriter.WriteLine("materials: {0}", this.Materials.Length);
            streamWriter.WriteLine("materialcolors: {0}", this.MaterialColours.Length);
            // Omitting the line when the count is zero matches Parse, which treats
            // "pervertattribs:" as optional and then defaults the count to 0.
            if (this.NumPerVertAttributes > 0)
            {
                streamWriter.WriteLine("pervertattribs: {0}", this.NumPerVertAttributes);
            }
            // Always written as zero. Parse reads "edges:" but discards its value.
            streamWriter.WriteLine("edges: 0");
            streamWriter.WriteLine("polys: {0}", this.Primitives.Length);
            streamWriter.WriteLine("readedgenormals: {0}", this.ReadEdgeNormals);
            streamWriter.WriteLine();

            // Any non-empty displacement array becomes 1. On reading, any non-zero value makes
            // Parse expect one "f" token per vertex.
            streamWriter.WriteLine("secondSurface: {0}", this.SecondSurfaceDisplacements.Length > 0 ? 1 : 0);
            streamWriter.WriteLine("secondSurfaceMaxHeight: {0}", this.SecondSurfaceMaxHeight);
            streamWriter.WriteLine();

            // Add the verts
            foreach (VertexData vertex in this.Verts)
            {
                streamWriter.WriteLine("v {0}", DataConversion.VectorToString(vertex.Position));
            }
            streamWriter.WriteLine();

            // Attributes
            if (this.NumPerVertAttributes > 0)
            {
                foreach (VertexData vertex in Verts)
                {
                    streamWriter.Write("va ");
                    // All of a vertex's attribute quads go on one "va" line as four integers each,
                    // so a vertex with two quads writes eight numbers.
                    foreach (Vector4i attributeQuad in vertex.AttributeData)
                    {
                        streamWriter.Write("{0} {1} {2} {3} ", attributeQuad.X, attributeQuad.Y, attributeQuad.Z, attributeQuad.W);
                    }
                    streamWriter.WriteLine();
                }
            }
            streamWriter.WriteLine();

            // When there is no second surface this loop writes nothing, and only the blank line
            // follows.
            foreach (float f in this.SecondSurfaceDisplacements)
            {
                streamWriter.WriteLine("f {0}", f);
            }
            streamWriter.WriteLine();


            // Shrunk Verts
            if (this.ShrunkVerts.Length > 0)
            {
                streamWriter.WriteLine("shrunk:");
                foreach (Vector3f vector in ShrunkVerts)
                {
                    streamWriter.WriteLine("v {0}", DataConversion.VectorToString(vector));
                }
                streamWriter.WriteLine();
            }

            // Add the material names
            foreach (string materialName in this.Materials)
            {
                // Each name is written on its own bare line, so the whole line becomes a token
                // name when read back.
                streamWriter.WriteLine(materialName);
            }
            streamWriter.WriteLine();

            // Add the material colours
            foreach (Vector4i materialColour in this.MaterialColours)
            {
                streamWriter.WriteLine("materialcolor {0} {1} {2} {3}", materialColour.X, materialColour.Y, materialColour.Z, materialColour.W);
            }
            streamWriter.WriteLine();

            // Add the BVH primitive data
            foreach (BVHPrimitive primitive in this.Primitives)
            {
                // Each primitive writes its own line. For example, a cylinder writes "cylinder e0
                // e1 radius material", which the primitive loop in Parse dispatches on by its
                // first word.
                primitive.Save(streamWriter);
            }
        }

        #endregion Write Methods

        #region Tokeniser Methods

        /// <summary>
        /// Expects the collection to be positioned just after the "version:" and "type:" tokens.
        /// Required tokens are read by name in order, and the optional ones ("cg:",
        /// "pervertattribs:", "shrunk:", "vertexmaterial:") are detected by peeking or by catching
        /// InvalidDataFormatException.
        /// </summary>
        internal static BVH Parse(String version, TokenCollection tokenCollection)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            if (tokenCollection == null)
            {
                throw new ArgumentNullException("tokenCollection");
            }

            // Only version "1.10" is accepted, which is the same string that Save writes.
            if (version != "1.10")
            {
                throw new InvalidDataVersionException(String.Format(
                    "Encountered unsupported version of '{0}' when parsing BVH", version));
            }

            uint numVerts = tokenCollection.ReadUIntTokenValue("verts:");

            Vector3f centreOfGravity = null;
            // "cg:" is optional. If the next token has any other name, the centre of gravity stays
            // null.
            if (tokenCollection.PeekTokenName() == "cg:")
            {
                centreOfGravity = tokenCollection.ReadVector3fTokenValue("cg:");
            }

            float margin = tokenCollection.ReadFloatTokenValue("margin:");

            uint materials = tokenCollection.ReadUIntTokenValue("materials:");
            uint materialColours = tokenCollection.ReadUIntTokenValue("materialcolors:");

            uint vertAttributes = 0;
            // If reading "pervertattribs:" raises InvalidDataFormatException, the attribute count
            // stays 0 and no "va" section is read.
            try
            {
                vertAttributes = tokenCollection.ReadUIntTokenValue("pervertattribs:");
            }
            catch (InvalidDataFormatException ex)
            {
            }

            // These tag is redundant as we can infer it from primitives read
            tokenCollection.ReadUIntTokenValue("edges:");

            uint polys = tokenCollection.ReadUIntTokenValue("polys:");
            uint readEdgeNormals = tokenCollection.ReadUIntTokenValue("readedgenormals:");

            uint secondSurface = tokenCollection.ReadUIntTokenValue("secondSurface:");
            float secondSurfaceMaxHeight = tokenCollection.ReadFloatTokenValue("secondSurfaceMaxHeight:");

            // Verts
            VertexData[] verts = new VertexData[numVerts];
            for (uint vert = 0; vert < numVerts; ++vert)
            {
                // Each "v" token's value is parsed as a three-component vector and wrapped in a
                // new VertexData.
                verts[vert] = new VertexData(tokenCollection.ReadVector3fTokenValue("v"));
            }

            // Attributes
            if (vertAttributes > 0)
            {
                // If the read fails at some vertex, the vertices before it keep the attribute data
                // already read, and that vertex and all later ones get none.
                try
                {
                    for (uint vert = 0; vert < numVerts; ++vert)
                    {
                        verts[vert].AttributeData = tokenCollection.ReadMultipleVector4iTokenValues("va", vertAttributes);
                    }
                }
                catch (InvalidDataFormatException ex)
                {
                    // Don't worry if no attribute data is specified
                }
            }

            // Second Vert Heights
            float[] secondSurfaceDisplacements = null;
            // With numVerts = 8 and a non-zero flag, exactly eight "f" tokens are read.
            if (secondSurface != 0)
            {
                secondSurfaceDisplacements = new float[numVerts];
                for (uint vert = 0; vert < numVerts; ++vert)
                {
                    secondSurfaceDisplacements[vert] = (float)tokenCollection.ReadFloatTokenValue("f");
                }
            }
            else
            {
                secondSurfaceDisplacements = new float[0];
            }

            // Shrunk Verts
            Vector3f[] shrunkVerts = null;
            if (tokenCollection.PeekTokenName() == "shrunk:")
            {
                // SkipToken consumes the "shrunk:" header itself, so that the next token is the
                // first shrunk "v".
                tokenCollection.SkipToken();
                shrunkVerts = new Vector3f[numVerts];
                for (uint vert = 0; vert < numVerts; ++vert)
                {
                    shrunkVerts[vert] = tokenCollection.ReadVector3fTokenValue("v");
                }
            }
            else
            {
                shrunkVerts = new Vector3f[0];
            }

            // Materials
            string[] materialNames = new string[materials];
            for (uint material = 0; material < materials; ++material)
            {
                // Each material name is the name part of its own token line.
                materialNames[material] = tokenCollection.ReadTokenName();
            }

            // Material Colours
            Vector4i[] materialColoursA = new Vector4i[materialColours];
            for (uint materialColour = 0; materialColour < materialColours; ++materialColour)
            {
                materialColoursA[materialColour] = tokenCollection.ReadVector4iTokenValue("materialcolor");
            }

            // Optional vertex material tag, skipped
            if (tokenCollection.PeekTokenName() == "vertexmaterial:")
            {
                // The "vertexmaterial:" value is read and dropped, so Save never writes it back.
                tokenCollection.ReadIntTokenValue("vertexmaterial:");
            }

            // Primitives
            BVHPrimitive[] primitives = new BVHPrimitive[polys];
            for (uint primitive = 0; primitive < polys; ++primitive)
            {
                // A primitive token with no matching case is rejected, as no slot may stay null.
                String tokenName = tokenCollection.PeekTokenName();
                // The name of the next token chooses the parser, and ReadStringTokenValue passes
                // that parser the rest of the line. For example, "cylinder 0 1 0.5 2" passes "0 1
                // 0.5 2" to BVHCylinder.Parse.
                switch (tokenName)
                {
                    case "tri":
                        primitives[primitive] = BVHTriangle.Parse(tokenCollection.ReadStringTokenValue("tri"));
                        break;
                    case "quad":
                        primitives[primitive] = BVHQuad.Parse(tokenCollection.ReadStringTokenValue("quad"));
                        break;
                    case "sphere":
                        primitives[primitive] = BVHSphere.Parse(tokenCollection.ReadStringTokenValue("sphere"));
                        break;
                    case "capsule":
                        primitives[primitive] = BVHCapsule.Parse(tokenCollection.ReadStringTokenValue("capsule"));
                        break;
                    case "cylinder":
                        primitives[primitive] = BVHCylinder.Parse(tokenCollection.ReadStringTokenValue("cylinder"));
                        break;
                    case "box":
                        primitives[primitive] = BVHBox.Parse(tokenCollection.ReadStringTokenValue("box"));
                        break;
                    default:
                        throw new InvalidDataFormatException(String.Format(
                            "Encountered unrecognised primitive '{0}' when parsing BVH", tokenName));
                }
            }

            // The per-vertex attribute count is passed on even when reading the "va" lines failed
            // partway through.
            return new BVH(verts, vertAttributes, centreOfGravity, margin, materialNames, materialColoursA,
                primitives, readEdgeNormals, secondSurfaceDisplacements, secondSurfaceMaxHeight, shrunkVerts);
        }

        #endregion Tokeniser Methods

        #region Constructors

        /// <summary>
        /// Initialising a new instance of the Bound Volume Hierarchy class
        /// </summary>
        public BVH(VertexData[] verts, uint numPerVertAttributes, Vector3f centreOfGravity, float margin,
            string[] materials, Vector4i[] materialColours, BVHPrimitive[] primitives, uint readEdgeNormals,
            float[] secondSurfaceDisplacements, float secondSurfaceMaxHeight, Vector3f[] shrunkVerts)
        {
            // The arrays are stored by reference, so later changes made through the caller's
            // arrays, or through these properties' elements, are shared.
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
            // Runs last so that it sees the final vertex array.
            this.CalculateBounds();
        }
        #endregion

        #region Bound Methods

        /// <summary>
        /// Scales the contents of this bvh by a certain amount.
        /// </summary>
        public void ScaleContents(Vector3f scale)
        {
            // Check if we actually want to apply a scale.
            if (scale.X == 1.0f && scale.Y == 1.0f && scale.Z == 1.0f)
            {
                // A scale of exactly (1, 1, 1) changes nothing, so the method returns before
                // building a matrix.
                return;
            }

            // Compose a scale matrix
            Matrix34f        composedTransformMatrix     = new Matrix34f(new Vector3f(scale.X, 0, 0), new Vector3f(0, scale.Y, 0), new Vector3f(0, 0, scale.Z), new Vector3f(0, 0, 0));

            // Apply that transformation matrix to all the verts
            foreach (VertexData vert in this.Verts)
            {
                // The composed matrix has the scale on its diagonal and a zero translation, so
                // each position is scaled about the origin.
                composedTransformMatrix.Transform(vert.Position);
            }

            // Apply the scale to primitives
            foreach (BVHPrimitive primitive in this.Primitives)
            {
                // Primitives adjust their own non-vertex sizes. For example, a cylinder scaled by
                // (1, 2, 3) multiplies its radius by the average, 2.
                primitive.ScaleInternal(scale);
            }
        }

        /// <summary>
        /// Transforms all of the verts by the supplied transformation matrix.
        /// </summary>
        public void TransformVerts(Matrix34f transformationMatrix)
        {
            // Apply that transformation matrix to all the verts
            foreach (VertexData vert in this.Verts)
            {
                // Unlike ScaleContents, this touches only vertex positions and leaves primitive
                // radii unchanged.
                transformationMatrix.Transform(vert.Position);
            }
        }

        #endregion Bound Methods

        #region Private Methods

        /// <summary>
        /// Calculates the minimum bounds that this bvh occupies in world space (without transformations applied).
        /// </summary>
        private void CalculateBounds()
        {
            // The minimums start at the largest float and the maximums at Single.MinValue, the
            // most negative float, so the first vertex sets all six values. With no vertices, the
            // result is a box whose minimum is larger than its maximum.
            float minX = Single.MaxValue;
            float minY = Single.MaxValue;
            float minZ = Single.MaxValue;
            float maxX = Single.MinValue;
            float maxY = Single.MinValue;
            float maxZ = Single.MinValue;

            foreach (VertexData vert in this.Verts)
            {
                if (vert.Position.X < minX)
                {
                    minX = vert.Position.X;
                }
                if (vert.Position.Y < minY)
                {
                    minY = vert.Position.Y;
                }
                if (vert.Position.Z < minZ)
                {
                    minZ = vert.Position.Z;
                }
                if (vert.Position.X > maxX)
                {
                    maxX = vert.Position.X;
                }
                if (vert.Position.Y > maxY)
                {
                    maxY = vert.Position.Y;
                }
                if (vert.Position.Z > maxZ)
                {
                    maxZ = vert.Position.Z;
                }
            }

            // For vertices (1, 2, 3) and (-1, 5, 0), the box runs from (-1, 2, 0) to (1, 5, 3).
            Bounds = new BoundingBox3f(new Vector3f(minX, minY, minZ), new Vector3f(maxX, maxY, maxZ));
        }

        #endregion // Private Methods
    }
}
