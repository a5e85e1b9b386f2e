namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// The per-platform sizes of a vehicle stat, with those of its high detail model.
    /// </summary>
    public class VehiclePlatformStat : GameAssetPlatformStatBase
    {
        #region Constructor(s)
        public VehiclePlatformStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual VehicleStat VehicleStat { get; set; }
        public virtual uint HiPhysicalSize { get; set; }
        public virtual uint HiVirtualSize { get; set; }
        #endregion // Properties
    } // VehiclePlatformStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
