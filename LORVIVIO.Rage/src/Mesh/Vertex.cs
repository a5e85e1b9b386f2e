using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Rage.Mesh
{
    /// <summary>
    /// Single vertex data for model mesh geometry.
    /// </summary>
    public class Vertex : IMeshComponent
    {
        private byte m_MeshVersion;
        private byte m_BlendTargetCount;
        private Vector3f m_Pos;
        private Binding m_Binding;
        private Vector3f m_Norm;
        private Vector4f m_Cpv0;
        private Vector4f m_Cpv1;
        private Vector4f m_Cpv2;
        private int m_TexCount;
        private int m_TanBiCount;
        private IEnumerable<Vector2f> m_Tex;
        private IEnumerable<TangentBinormal> m_TanBi;
        private int m_FloatBlindDataCount;
        private IEnumerable<float> m_FloatBlindData;
        private IEnumerable<BlendTargetDelta> m_BlendTargetDeltas;

        /// <summary>
        /// Version of per-vertex data (not sure this is ever used)
        /// </summary>
        public byte MeshVersion
        {
            get { return this.m_MeshVersion; }
            set { this.m_MeshVersion = value; }
        }

        /// <summary>
        /// Number of Blend Targets
        /// </summary>
        public byte BlendTargetCount
        {
            get { return this.m_BlendTargetCount; }
            set { this.m_BlendTargetCount = value; }
        }

        /// <summary>
        /// Vertex position.
        /// </summary>
        public Vector3f Pos
        {
            get { return this.m_Pos; }
            set { this.m_Pos = value; }
        }

        /// <summary>
        /// Per-vertex bone weights.
        /// </summary>
        public Binding Binding
        {
            get { return this.m_Binding; }
            set { this.m_Binding = value; }
        }

        /// <summary>
        /// Normal.
        /// </summary>
        public Vector3f Norm
        {
            get { return this.m_Norm; }
            set { this.m_Norm = value; }
        }

        /// <summary>
        /// Colour (stream 0, 0xRRGGBBAA)
        /// </summary>
        public Vector4f Cpv0
        {
            get { return this.m_Cpv0; }
            set { this.m_Cpv0 = value; }
        }

        /// <summary>
        /// Colour (stream 1, 0xRRGGBBAA)
        /// </summary>
        public Vector4f Cpv1
        {
            get { return this.m_Cpv1; }
            set { this.m_Cpv1 = value; }
        }

        /// <summary>
        /// Colour (stream 2, 0xRRGGBBAA)
        /// </summary>
        public Vector4f Cpv2
        {
            get { return this.m_Cpv2; }
            set { this.m_Cpv2 = value; }
        }


        /// <summary>
        /// Number of texture coordinates
        /// </summary>
        public int TexCount
        {
            get { return this.m_TexCount; }
            set { this.m_TexCount = value; }
        }

        /// <summary>
        /// Number of tangent+binormal sets.
        /// </summary>
        public int TanBiCount
        {
            get { return this.m_TanBiCount; }
            set { this.m_TanBiCount = value; }
        }

        /// <summary>
        /// Texture coordinates.
        /// </summary>
        /// <remarks>
        /// List contents: (u,v)
        /// </remarks>
        public IEnumerable<Vector2f> Tex
        {
            get { return this.m_Tex; }
            set { this.m_Tex = value; }
        }

        /// <summary>
        /// Tangent and binormal vectors.
        /// </summary>
        /// <remarks>
        /// List contents: (T,B)
        /// </remarks>
        public IEnumerable<TangentBinormal> TanBi
        {
            get { return this.m_TanBi; }
            set { this.m_TanBi = value; }
        }

        /// <summary>
        /// Number of floating point blind data components
        /// </summary>
        public int FloatBlindDataCount
        {
            get { return this.m_FloatBlindDataCount; }
            set { this.m_FloatBlindDataCount = value; }
        }

        /// <summary>
        /// Blind data floats.
        /// </summary>
        /// <remarks>
        /// Default size: MAX_FLOAT_BLIND_DATA
        /// </remarks>
        public IEnumerable<float> FloatBlindData
        {
            get { return this.m_FloatBlindData; }
            set { this.m_FloatBlindData = value; }
        }

        /// <summary>
        /// Collection of blend target deltas.
        /// </summary>
        public IEnumerable<BlendTargetDelta> BlendTargetDeltas
        {
            get { return this.m_BlendTargetDeltas; }
            set { this.m_BlendTargetDeltas = value; }
        }

        /// <summary>
        /// Constructor; setup nested types and mesh version.
        /// </summary>
        public Vertex()
        {
            // Initialise collections (C# automatic initialisation doesn't work
            // with the 'new' keyword, and onwards so we initialise in the 
            // constructor)
            this.TanBi = new List<TangentBinormal>();
            this.FloatBlindData = new List<float>();
            this.BlendTargetDeltas = new List<BlendTargetDelta>();

            // Initialise member variables that aren't primitives.
            this.Binding = new Binding();
            this.Norm = new Vector3f();
            this.Cpv0 = new Vector4f();
            this.Cpv1 = new Vector4f();
            this.Cpv2 = new Vector4f();

            // Initialise FloatBlindData collection to 0.0
            for (int n = 0; n < Mesh.MAX_FLOAT_BLIND_DATA; ++n)
            {
                (this.m_FloatBlindData as List<float>).Add(0.0f);
            }

            this.Tex = new List<Vector2f>();
        }
        #region IO methods
        /// <summary>
        /// Serialises the vertex.
        /// </summary>
        public void Serialise(MeshSerialiser serialiser)
        {
            // Position.
            serialiser.Serialise(ref this.m_Pos);
            // One separator string serves every stream boundary. On read it must match the file
            // exactly, so each Separator call below has to line up with the one that wrote it.
            string cStreamSeparator = "/";
            serialiser.Separator(ref cStreamSeparator);

            // Per-Vertex bone weights
            this.Binding.Serialise(serialiser);
            serialiser.Separator(ref cStreamSeparator);

            // Normal
            serialiser.SerialiseNrm(ref this.m_Norm);
            serialiser.Separator(ref cStreamSeparator);

            // [Diffuse] Colour
            serialiser.Serialise(ref this.m_Cpv0);

            // Colour streams 1 and 2 only exist from version 10 and 11 on. With version 10, Cpv1
            // is followed by a separator and Cpv2 is skipped. With version 11 both are written,
            // each followed by a separator.
            if (Mesh.Version >= 10)
            {
                // Colour stream 1 for mesh version 10 and later
                serialiser.Separator(ref cStreamSeparator );
                serialiser.Serialise(ref this.m_Cpv1);
                serialiser.Separator(ref cStreamSeparator);

                // Colour stream 2 for mesh version 11 and later
                if (Mesh.Version >= 11)
                {
                    serialiser.Serialise(ref this.m_Cpv2);
                    serialiser.Separator(ref cStreamSeparator);
                }
            }

            // Texture Coords
            serialiser.Serialise(ref this.m_TexCount);
            // On write, TexCount must not exceed the number of entries in Tex, or the list index
            // throws. On read, coordinates are appended to whatever Tex already holds, so a reused
            // vertex keeps its old entries.
            for (int n = 0; n < this.m_TexCount; ++n)
            {
                if (serialiser.Writing)
                {
                    Vector2f tex = (this.m_Tex as List<Vector2f>)[n];
                    serialiser.Serialise(ref tex);
                }
                else
                {
                    Vector2f tex = new Vector2f();
                    serialiser.Serialise(ref tex);
                    (this.m_Tex as List<Vector2f>).Add(tex);
                }
            }
            serialiser.Separator(ref cStreamSeparator);

            // Tangents and Binormals
            serialiser.Serialise(ref this.m_TanBiCount);
            // The same rule applies as for texture coordinates: on write TanBiCount must not
            // exceed TanBi's length, and on read entries are appended. No separator follows this
            // stream unless the version is above 6.
            for (int n = 0; n < this.m_TanBiCount; ++n)
            {
                if (serialiser.Writing)
                {
                    Vector3f t = (this.m_TanBi as List<TangentBinormal>)[n].T;
                    Vector3f b = (this.m_TanBi as List<TangentBinormal>)[n].B;
                    // Tangents and binormals go through SerialiseNrm like the normal, with the
                    // tangent always before the binormal.
                    serialiser.SerialiseNrm(ref t);
                    serialiser.SerialiseNrm(ref b);
                }
                else
                {
                    Vector3f t = new Vector3f();
                    Vector3f b = new Vector3f();
                    serialiser.SerialiseNrm(ref t);
                    serialiser.SerialiseNrm(ref b);
                    TangentBinormal tan_bi = new TangentBinormal(t, b);
                    (this.m_TanBi as List<TangentBinormal>).Add(tan_bi);
                }
                
            }

            // Blind data exists only after version 6. The count is stored, but the loop always
            // handles MAX_FLOAT_BLIND_DATA floats, the size the constructor fills in. If the list
            // is shorter than that, indexing throws.
            if (Mesh.Version > 6)
            {
                serialiser.Separator(ref cStreamSeparator);
                serialiser.Serialise(ref this.m_FloatBlindDataCount);
                for (int n = 0; n < Mesh.MAX_FLOAT_BLIND_DATA; ++n)
                {
                    float v = (this.m_FloatBlindData as List<float>)[n];
                    serialiser.Serialise(ref v);
                    (this.m_FloatBlindData as List<float>)[n] = v;
                }
            }

            if (Mesh.Version >= 9)
            {
                serialiser.Separator(ref cStreamSeparator);
                // The number of deltas comes from Mesh.BlendTargetCount, not this vertex's own
                // BlendTargetCount. When that count is 0, only the separator is written.
                if (Mesh.BlendTargetCount > 0)
                {
                    // Fix up delta collection if we are loading, or writing with no deltas set
                    if (!serialiser.Writing || this.m_BlendTargetDeltas.Count() == 0)
                    {
                        // On read, or on write with an empty list, the list is rebuilt with
                        // placeholder deltas, so indexing by n below is valid even for a freshly
                        // built vertex.
                        this.m_BlendTargetDeltas = new List<BlendTargetDelta>((int)Mesh.BlendTargetCount);
                        for (int n = 0; n < Mesh.BlendTargetCount; ++n)
                        {
                            (this.m_BlendTargetDeltas as List<BlendTargetDelta>).Add(new BlendTargetDelta(
                                new Vector4f(), new Vector4f(), new Vector4f(), new Vector4f()));
                        }
                    }

                    // Now assert we have the right collection size to work with
                    int nDeltaCount = (this.m_BlendTargetDeltas.Count());
                    // An empty delta list has been filled with placeholders above. A non-empty list
                    // must hold at least Mesh.BlendTargetCount entries.
                    if (nDeltaCount > 0)
                    {
                        for (int n = 0; n < Mesh.BlendTargetCount; ++n)
                        {
                            Vector4f pos = (this.m_BlendTargetDeltas as List<BlendTargetDelta>)[n].Position;
                            Vector4f nrm = (this.m_BlendTargetDeltas as List<BlendTargetDelta>)[n].Normal;
                            Vector4f tan = (this.m_BlendTargetDeltas as List<BlendTargetDelta>)[n].Tangent;
                            Vector4f bi = (this.m_BlendTargetDeltas as List<BlendTargetDelta>)[n].BiNormal;

                            serialiser.Serialise(ref pos);
                            serialiser.Serialise(ref nrm);
                            serialiser.Serialise(ref tan);
                            serialiser.Serialise(ref bi);

                            // A new delta replaces the old entry, so on write the list ends up
                            // holding fresh objects carrying the same values.
                            BlendTargetDelta bt_delta = new BlendTargetDelta(pos, nrm, tan, bi);
                            (this.m_BlendTargetDeltas as List<BlendTargetDelta>)[n] = bt_delta;
                        }
                    }
                }
            }
        }
        #endregion // IO methods

    }
} // LORVIVIO.Rage.Mesh namespace
