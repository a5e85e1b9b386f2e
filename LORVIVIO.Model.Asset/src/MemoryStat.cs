using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Asset
{
    /// <summary>
    /// Memory usage split into physical and virtual sizes; the parameterless constructor leaves
    /// both at zero.
    /// </summary>
    public class MemoryStat : IMemoryStat
    {
        #region Properties
        /// <summary>
        /// How much memory is used on the physical side.
        /// </summary>
        public uint PhysicalSize
        {
            get;
            set;
        }

        /// <summary>
        /// How much memory is used on the virtual side.
        /// </summary>
        public uint VirtualSize
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public MemoryStat()
        {
        }

        public MemoryStat(uint physicalSize, uint virtualSize)
        {
            this.PhysicalSize = physicalSize;
            this.VirtualSize = virtualSize;
        }
        #endregion // Constructor(s)
    } // MemoryStat
}
