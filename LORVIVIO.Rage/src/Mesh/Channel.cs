/*
 * Serialises a named channel of per-vertex values through a MeshSerialiser in either direction, as
 * VertexCount times FieldCount unsigned 32-bit values in one block. ChannelData holds each value;
 * only its U member is read or written, and S and F are set to zero on read. Reading replaces Data
 * with a fresh list filled in stream order. Writing takes U from the existing entries by index.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.Rage.Mesh
{
    /// <summary>
    /// 
    /// </summary>
    public class ChannelData
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="s"></param>
        /// <param name="u"></param>
        /// <param name="f"></param>
        public ChannelData(int s, UInt32 u, float f)
        {
            S = s;
            U = u;
            F = f;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public int S
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public UInt32 U
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public float F
        {
            get;
            set;
        }
        #endregion // Properties
    } // End Class -- Channel Data

    /// <summary>
    /// 
    /// </summary>
    public class Channel : IMeshComponent
    {
        #region Member Data
        private UInt32 m_Name;
        private UInt32 m_VertexCount;
        private UInt32 m_FieldCount;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        private UInt32 Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public UInt32 VertexCount
        {
            get { return m_VertexCount; }
            set { m_VertexCount = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public UInt32 FieldCount
        {
            get { return m_FieldCount; }
            set { m_FieldCount = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<ChannelData> Data
        {
            get;
            set;
        }
        #endregion // Properties
        
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public Channel()
        {
            this.Data = new List<ChannelData>();
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="serialiser"></param>
        public void Serialise(MeshSerialiser serialiser)
        {
            // The header order is name, a ':' separator, vertex count, then field count. Reading
            // and writing share this sequence, so both counts are known before the block starts.
            serialiser.Serialise(ref m_Name);

            string delim = ":";
            serialiser.Separator(ref delim);

            serialiser.Serialise(ref m_VertexCount);
            serialiser.Serialise(ref m_FieldCount);

            serialiser.BeginBlock();
            // Computed after both counts are serialised, so on read it uses the values just read;
            // for 3 vertices with 2 fields, 6 values follow.
            UInt32 total = this.VertexCount * this.FieldCount;

            if (!serialiser.Writing)
            {
                // Reading discards any earlier entries, so afterwards the list holds exactly total
                // values.
                this.Data = new List<ChannelData>();
            }

            for (int i = 0; i < total; i++)
            {
                if (serialiser.Writing)
                {
                    // Writing expects Data to hold at least total entries, in the order they were
                    // read.
                    UInt32 data = ((List<ChannelData>)this.Data)[i].U;
                    serialiser.Serialise(ref data);
                }
                else
                {
                    UInt32 data = 0;
                    serialiser.Serialise(ref data);
                    // Only the unsigned slot carries the value read from the stream.
                    ChannelData cd = new ChannelData(0, data ,0);

                    ((List<ChannelData>)this.Data).Add(cd);
                }
            }
            // The block closes after exactly total values, so the counts in the header must match
            // the number of entries written.
            serialiser.EndBlock();
        }
        #endregion // Methods
    } // End Class -- Channel
} // End Namespace -- LORVIVIO.Rage.Mesh
