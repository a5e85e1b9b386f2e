namespace LORVIVIO.Model.Weapon
{
    using LORVIVIO.Platform;
    using LORVIVIO.Model.Common;
    
    /// <summary>
    /// The resource sizes of one weapon on one platform, summed over its archive entries.
    /// </summary>
    public class WeaponPlatformStat : IWeaponPlatformStat
    {
        #region Constructor(s)
        /// <summary>
        /// Parameterless constructor; it leaves the platform and both sizes at their defaults.
        /// </summary>
        public WeaponPlatformStat() 
        { 
        }

        public WeaponPlatformStat(Platform platform, uint physicalSize, uint virtualSize)
        {
            this.Platform = platform;
            this.PhysicalSize = physicalSize;
            this.VirtualSize = virtualSize;
        }

        #endregion // Constructor(s)
        #region Properties
        /// <summary>
        /// Platform that this archetype has been exported for.
        /// </summary>
        public Platform Platform
        {
            get;
            set;
        }

        /// <summary>
        /// Total physical size of the weapon's resources
        /// </summary>
        public uint PhysicalSize
        {
            get;
            set;
        }

        /// <summary>
        /// Total virtual size of the weapon's resources
        /// </summary>
        public uint VirtualSize
        {
            get;
            set;
        }
        #endregion // Properties
    } // WeaponPlatformStat
}
