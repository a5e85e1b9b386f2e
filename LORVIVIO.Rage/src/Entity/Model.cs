namespace LORVIVIO.Rage.Entity
{
    /// <summary>
    /// A mesh a LOD level draws, with the bone it is bound to.
    /// </summary>
    public interface IModel
    {
        /// <summary>
        /// Mesh name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Index of the bone the mesh is bound to.
        /// </summary>
        int BondIdx { get; }

        /// <summary>
        /// Bone mask; 255 when the file gives none.
        /// </summary>
        byte BoneMask { get; }
    }

    public class Model : IModel
    {
        public string Name { get; private set; }

        public int BondIdx { get; private set; }

        public byte BoneMask { get; private set; }

        public Model(string name, int bondIdx, byte boneMask)
        {
            this.Name = name;
            this.BondIdx = bondIdx;
            this.BoneMask = boneMask;
        }
    }
} // LORVIVIO.Rage.Entity namespace
