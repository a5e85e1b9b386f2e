using System;
using System.Collections.Generic;

namespace LORVIVIO.Rage.Mesh
{
    /// <summary>
    /// Model primitive
    /// </summary>
    public class Primitive : IMeshComponent
    {
        private PrimType m_Type;
        private int m_Priority;
        private IEnumerable<int> m_Idx;

        /// <summary>
        /// Primitive type as per the enum value.
        /// </summary>
        public PrimType Type
        {
            get { return this.m_Type; }
            set { this.m_Type = value; }
        }

        /// <summary>
        /// Priority of the primitive to be drawn
        /// </summary>
        public int Priority
        {
            get { return this.m_Priority; }
            set { this.m_Priority = value; }
        }

        /// <summary>
        /// Primitive indicies into the model's vertex buffer; size is dependent on primitive type.
        /// </summary>
        public IEnumerable<int> Idx
        {
            get { return this.m_Idx; }
            set { this.m_Idx = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Primitive()
        {
            // Starts with an empty index list so that Idx is never null before Serialise runs.
            this.Idx = new List<int>();
        }

        #region Controller Methods
        /// <summary>
        /// Serialises the model (from library to file or vice versa.)
        /// </summary>
        public void Serialise(MeshSerialiser serialiser)
        {
            // The same order of fields is used for both reading and writing, so the file layout is
            // fixed by the order of the Serialise calls below; swapping two of them breaks
            // existing files.
            serialiser.BeginBlock();

            serialiser.Serialise(ref this.m_Type, "Type");
            serialiser.Serialise(ref this.m_Priority, "Priority");
            // The trailing 15 is passed straight to the serialiser for the index list; what it
            // limits is decided there.
            serialiser.Serialise(ref this.m_Idx, "Idx", 15);
            
            serialiser.EndBlock();
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Rage.Mesh namespace
