/*
 * Extends BaseStats with per-drawable figures: a type, a Guid, a size, a shader count, a polygon
 * count and a polygon density, all set directly with no calculation between them.
 */
using System;

namespace LORVIVIO.SceneXml.Statistics
{
    public class DrawableStats : BaseStats
    {
        public ObjectTypes Type { get; set; }
        private Guid m_guid;
        public UInt32 m_size;
        public int m_shaderCount;
        private UInt32 m_polyCount = 0;
        private float m_polyDensity = 0;

        public Guid Guid
        {
            get { return m_guid; }
            set { m_guid = value; }
        }

        public uint Size
        {
            get { return m_size; }
            set { m_size = value; }
        }


        public int ShaderCount
        {
            get { return m_shaderCount; }
            set { m_shaderCount = value; }
        }

        public uint PolyCount
        {
            get { return m_polyCount; }
            set { m_polyCount = value; }
        }

        public float PolyDensity
        {
            get { return m_polyDensity; }
            set { m_polyDensity = value; }
        }

        /// <summary>
        /// A new instance starts at Guid.Empty, ObjectTypes.Unknown and zero for every numeric
        /// figure until callers assign values.
        /// </summary>
        public DrawableStats(string name, Scene scene)
            : base(name, scene)
        {
            Guid = Guid.Empty;
            Type = ObjectTypes.Unknown;
        }
    }
}
