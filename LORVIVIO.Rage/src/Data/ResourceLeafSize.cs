using System;

namespace LORVIVIO.Rage.Data
{
    /// <summary>
    /// 
    /// </summary>
    public struct ResourceLeafSize
    {
        #region Member Data
        /// <summary>
        /// Both sizes are read-only, so a value can only be set through the constructor.
        /// </summary>
        public readonly Int64 Virtual;
        public readonly Int64 Physical;
        #endregion Member Data

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="virt"></param>
        /// <param name="phys"></param>
        public ResourceLeafSize(Int64 virt, Int64 phys)
        {
            // Values are stored as given, with no check on range or sign.
            Virtual = virt;
            Physical = phys;
        }
        #endregion Constructor(s)
    } // ResourceLeafSize
}
