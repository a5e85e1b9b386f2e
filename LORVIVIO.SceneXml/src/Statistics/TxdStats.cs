using System;

namespace LORVIVIO.SceneXml.Statistics
{
    /// <summary>
    /// Per-texture-dictionary figures: size and how many objects use the dictionary.
    /// </summary>
    public class TxdStats : BaseStats
    {
        private Guid m_guid;
        private UInt32 m_size = 0;
        private int m_usage = 0;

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

        /// <summary>
        /// Number of objects that use this texture dictionary.
        /// </summary>
        public int Usage
        {
            get { return m_usage; }
            set { m_usage = value; }
        }

        public TxdStats(string name, Scene scene)
            : base(name, scene)
        {
            Guid = Guid.Empty;
        }
    }
}
