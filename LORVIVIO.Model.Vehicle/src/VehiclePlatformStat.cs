/*
 * A plain data holder: the constructor copies one platform and four unsigned sizes into public
 * settable properties, which callers may change afterwards.
 */
using System;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Vehicle
{
    /// <summary>
    /// A vehicle's resource sizes on one platform, and those of its high-detail (_hi) resources.
    /// </summary>
    public class VehiclePlatformStat : IVehiclePlatformStat
    {
        #region Properties
        public LORVIVIO.Platform.Platform Platform { get; set; }
        public uint PhysicalSize { get; set; }
        public uint VirtualSize { get; set; }
        /// <summary>
        /// The high-detail sizes are stored apart from PhysicalSize and VirtualSize, and nothing
        /// here adds them together.
        /// </summary>
        public uint HiPhysicalSize { get; set; }
        public uint HiVirtualSize { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Arguments are stored as given, with no checks; being unsigned, no size can be negative.
        /// </summary>
        public VehiclePlatformStat(LORVIVIO.Platform.Platform platform, uint physicalSize, uint virtualSize, uint hiPhysicalSize, uint hiVirtualSize)
        {
            this.Platform = platform;
            this.PhysicalSize = physicalSize;
            this.VirtualSize = virtualSize;
            this.HiPhysicalSize = hiPhysicalSize;
            this.HiVirtualSize = hiVirtualSize;
        }
        #endregion // Constructor(s)
    } // VehiclePlatformStat
} // LORVIVIO.Model.Vehicle
