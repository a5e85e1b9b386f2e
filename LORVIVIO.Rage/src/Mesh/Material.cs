/*
 * Describes one mesh material: its name, priority, primitives and vertices, plus channels from
 * mesh version 8, all moved through a MeshSerialiser in a fixed order. Atts is not passed to the
 * serialiser. On read it also derives TexSetCount and TanBiSetCount as the largest per-vertex
 * counts. The channel check reads the static Mesh.Version, so Mesh.Serialise must set the version
 * before its materials are serialised.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Rage.Mesh
{
    /// <summary>
    /// 
    /// </summary>
    public sealed class Material : IMeshComponent
    {
        #region Member Data
        private string m_Name;
        private IEnumerable<Primitive> m_Prims;
        private IDictionary<string, string> m_Atts;
        private IEnumerable<Channel> m_Channels;
        private IEnumerable<Vertex> m_Verts;
        private int m_Priority;
        private int m_TexSetCount;
        private int m_TanBiSetCount;
        #endregion Member Data
            
        #region Public Properties
        /// <summary>
        /// 
        /// </summary>
        public int Id
        {
            // Id treats Name as a prefix character followed by a number: setting Id to 5 stores
            // "#5", and reading "#5" strips the first character and parses 5. A Name not in that
            // form makes the getter throw.
            get { return Convert.ToInt32(m_Name.Remove(0,1)); }
            set { m_Name = string.Format("#{0}", value); }
        }

        /// <summary>
        /// 
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<Primitive> Prims
        {
            get { return m_Prims; }
            set { m_Prims = value; }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public IDictionary<string, string> Atts
        {
            get { return m_Atts; }
            set { m_Atts = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<Channel> Channels
        {
            get { return m_Channels; }
            set { m_Channels = value; }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<Vertex> Verts
        {
            get { return m_Verts; }
            set { m_Verts = value; }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public int Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public int TexSetCount
        {
            get { return m_TexSetCount; }
            set { m_TexSetCount = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public int TanBiSetCount
        {
            get { return m_TanBiSetCount; }
            set { m_TanBiSetCount = value; }
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public Material()
        {
            // Every collection starts empty and is a List, which the read-side code casts to.
            Prims = new List<Primitive>();
            Atts = new Dictionary<string, string>();
            Channels = new List<Channel>();
            Verts = new List<Vertex>();
        }
        #endregion Constructor(s)

        #region Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="serialiser"></param>
        public void Serialise(MeshSerialiser serialiser)
        {
            serialiser.BeginBlock();

            // Fields go name, priority, primitives, vertices, then channels, and reading and
            // writing share this order.
            serialiser.Serialise(ref m_Name, "Name");
            serialiser.Serialise(ref m_Priority, "Priority");
            serialiser.Serialise(ref m_Prims, "Prim", 0x0F);
            serialiser.Serialise(ref m_Verts, "Verts", 0x0F);
            
            if (!serialiser.Writing)
            {
                for (int i = 0; i < Verts.Count(); ++i)
                {
                    // The maxima start from whatever TexSetCount and TanBiSetCount already held,
                    // so a reread never lowers them. On a fresh material with vertices holding 2,
                    // 3 and 1 texture sets, TexSetCount becomes 3.
                    if (((List<Vertex>)Verts)[i].TexCount > TexSetCount)
                        TexSetCount = ((List<Vertex>)Verts)[i].TexCount;
                            
                    if (((List<Vertex>)Verts)[i].TanBiCount > TanBiSetCount)
                        TanBiSetCount = ((List<Vertex>)Verts)[i].TanBiCount;
                }
            }

            // Files below version 8 carry no channels, so Channels keeps its current contents when
            // one of them is read.
            if (Mesh.Version >= 8)
            {
                serialiser.Serialise(ref m_Channels, "Channels", 0x0F);
            }

            serialiser.EndBlock();
        }
        #endregion Methods
    } // End Class -- LORVIVIO.Rage.Mesh.Material
}
