/*
 * Holds one vehicle's geometry and part counts for a build in a table of its own, joined to the
 * shared GameAssetStatBase row, with per-platform sizes listed separately.
 */
using System.Collections.Generic;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// The stats of one vehicle in one build.
    /// </summary>
    public class VehicleStat : GameAssetStatBase
    {
        #region Constructor(s)
        public VehicleStat()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual Vehicle Vehicle { get; set; }
        /// <summary>
        /// Stored on each stat even though Vehicle also has a GameName, so every build keeps its
        /// own value.
        /// </summary>
        public virtual string GameName { get; set; }
        public virtual int PolyCount { get; set; }
        public virtual int CollisionCount { get; set; }
        public virtual int BoneCount { get; set; }
        public virtual int DoorCount { get; set; }
        public virtual int ElevatorCount { get; set; }
        public virtual int ExtraCount { get; set; }
        public virtual int HandlebarCount { get; set; }
        /// <summary>
        /// Three independent flags, HasLod1 to HasLod3, with no count field, so a vehicle can have
        /// any mix of them.
        /// </summary>
        public virtual bool HasLod1 { get; set; }
        public virtual bool HasLod2 { get; set; }
        public virtual bool HasLod3 { get; set; }
        public virtual int LightCount { get; set; }
        public virtual int PropellerCount { get; set; }
        public virtual int RotorCount { get; set; }
        public virtual int RudderCount { get; set; }
        public virtual int SeatCount { get; set; }
        public virtual int WheelCount { get; set; }
        /// <summary>
        /// Null on a new instance until assigned; because the mapping is inverse, each
        /// VehiclePlatformStat must set VehicleStat, or its VehicleStatId stays empty.
        /// </summary>
        public virtual IList<VehiclePlatformStat> VehiclePlatformStats { get; set; }
        #endregion // Properties
    } // VehicleStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
