/*
 * Holds a mesh's materials, offsets, bounding sphere, box and blend target names, and serialises
 * them through a MeshSerialiser in a fixed order. Version and BlendTargetCount are static, so
 * every Mesh shares them and each serialise call leaves them set for the next. Material reads
 * Version to decide whether channels are present. Serialise settles the version before the block,
 * so the materials inside it see the right value.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.Rage.Mesh
{
    /// <summary>
    /// 
    /// </summary>
    public sealed class Mesh : IData
    {
        #region Properties & Associated Member Data
        /// <summary>
        /// 
        /// </summary>
        public static readonly int MAX_MATRICES_PER_VERTEX = 4;

        /// <summary>
        /// 
        /// </summary>
        public static readonly int MAX_FLOAT_BLIND_DATA = 4;

        /// <summary>
        /// 
        /// </summary>
        private static Byte m_Version;

        /// <summary>
        /// 
        /// </summary>
        public static Byte m_BlendTargetCount;

        /// <summary>
        /// 
        /// </summary>
        public static Byte Version
        {
            // Shared across all meshes; the constructor sets it to 11, and Serialise overwrites it
            // before materials are handled.
            get { return m_Version; }
            set { m_Version = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public static Byte BlendTargetCount
        {
            // Static like Version; Serialise fills it before the blend target name loop, which
            // runs this many times.
            get { return m_BlendTargetCount; }
            set { m_BlendTargetCount = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        private Byte m_Skinned;

        /// <summary>
        /// 
        /// </summary>
        public byte Skinned
        {
            get { return m_Skinned; }
            set { m_Skinned = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        private IEnumerable<Material> m_Mtls;

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<Material> Mtls
        {
            get { return m_Mtls; }
            set { m_Mtls = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        private IEnumerable<LORVIVIO.Base.Math.Vector3f> m_Offset;

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<LORVIVIO.Base.Math.Vector3f> Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        private LORVIVIO.Base.Math.Vector4f m_Sphere;
        
        /// <summary>
        /// 
        /// </summary>
        public LORVIVIO.Base.Math.Vector4f Sphere
        {
            get { return m_Sphere; }
            set { m_Sphere = value; }
        }
    
        /// <summary>
        /// 
        /// </summary>
        private LORVIVIO.Base.Math.Matrix34f m_BoxMatrix;

        /// <summary>
        /// 
        /// </summary>
        public LORVIVIO.Base.Math.Matrix34f BoxMatrix
        {
            get { return m_BoxMatrix; }
            set { m_BoxMatrix = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        private LORVIVIO.Base.Math.Vector3f m_BoxSize;

        /// <summary>
        /// 
        /// </summary>
        public LORVIVIO.Base.Math.Vector3f BoxSize
        {
            get { return m_BoxSize; }
            set { m_BoxSize = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        private IEnumerable<int> m_FloatBlindDataIds;

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<int> FloatBlindDataIds
        {
            get { return m_FloatBlindDataIds; }
            set { m_FloatBlindDataIds = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        private IEnumerable<string> m_BlendTargetNames;

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<string> BlendTargetNames
        {
            get { return m_BlendTargetNames; }
            set { m_BlendTargetNames = value; }
        }
        #endregion // Properties & Associated Member Data

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public Mesh()
        {
            m_FloatBlindDataIds = new List<int>();
            m_BlendTargetNames = new List<string>();

            m_Mtls = new List<Material>();
            m_Offset = new List<LORVIVIO.Base.Math.Vector3f>();
            m_BoxMatrix = new LORVIVIO.Base.Math.Matrix34f();

            // Four zero ids are added so Serialise can assign each of the MAX_FLOAT_BLIND_DATA
            // slots by index.
            for (int i = 0; i < Mesh.MAX_FLOAT_BLIND_DATA; ++i)
                ((List<int>)m_FloatBlindDataIds).Add(0);

            // Because this value is static, setting it in the constructor changes the version
            // every other Mesh sees.
            Mesh.Version = 11;
        }
        #endregion // Constructor(s)

        #region Methods
        public void Serialise(ref MeshSerialiser serialiser)
        {
            // The version is cleared first, so a text stream without a Version token is read as
            // version 0 and its materials skip channels.
            Mesh.Version = 0;
            if (!serialiser.Writing)
            {
                // A binary stream always carries the version byte; a text stream carries it only
                // when the Version token is present.
                if (serialiser.Tokenizer.IsBinary() || serialiser.Tokenizer.CheckToken("Version", true))
                {
                    Mesh.Version = (Byte)serialiser.Tokenizer.GetByte(true);
                }
            }
            else
            {
                // Writing always stamps version 12, whatever was read, so written materials
                // include channels.
                Mesh.Version = 12;
                serialiser.Serialise(ref m_Version, "Version");
            }
            
            serialiser.BeginBlock();
            // Reading and writing share this field order; BlendTargetCount comes before the names,
            // so the loop below knows how many to expect.
            serialiser.Serialise(ref m_Skinned, "Skinned");
            serialiser.Serialise(ref m_BlendTargetCount, "BlendTargetCount");
            serialiser.Serialise(ref m_Mtls, "Mtl", 0x0F);
            serialiser.Serialise(ref m_Offset, "Offset", 1);
            serialiser.Serialise(ref m_Sphere, "Sphere");
            // The four BoxMatrix members are serialised in place on the object that BoxMatrix
            // returns, in A, B, C, D order.
            serialiser.Serialise(ref this.BoxMatrix.A, "BoxMatrix.a");
            serialiser.Serialise(ref this.BoxMatrix.B, "BoxMatrix.b");
            serialiser.Serialise(ref this.BoxMatrix.C, "BoxMatrix.c");
            serialiser.Serialise(ref this.BoxMatrix.D, "BoxMatrix.d");
            serialiser.Serialise(ref m_BoxSize, "BoxSize");

            // Serialise float blind data.
            for (int i = 0; i < Mesh.MAX_FLOAT_BLIND_DATA; ++i)
            {
                // There are always four ids, with no count in the stream, and each slot is read or
                // written by index.
                int id = ((List<int>)FloatBlindDataIds)[i];
                serialiser.Serialise(ref id);
                ((List<int>)FloatBlindDataIds)[i] = id;
            }

            // BlendTargetNames is grown as needed, so a nonzero count on a fresh mesh can be read.
            for (int i = 0; i < Mesh.BlendTargetCount; ++i)
            {
                // Reading a count of 2 into an empty list appends two empty names and then fills
                // them; existing names beyond the count are kept but not serialised.
                if (((List<string>)BlendTargetNames).Count <= i)
                    ((List<string>)BlendTargetNames).Add(String.Empty);
                string name = ((List<string>)BlendTargetNames)[i];
                serialiser.Serialise(ref name);
                ((List<string>)BlendTargetNames)[i] = name;
            }
            serialiser.EndBlock();
        }
        #endregion // Methods
    } // End Class -- Mesh
}
