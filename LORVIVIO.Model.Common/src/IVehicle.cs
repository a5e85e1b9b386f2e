/*
 * Declares the read-only view of a vehicle model, the collection that holds vehicles and loads
 * their stats, and the per-platform size record. Every vehicle property except ParentCollection
 * and Textures has a stat of the same name in StreamableVehicleStat. LoadStats takes those stats
 * to choose what to fill.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// A vehicle model and its export statistics.
    /// </summary>
    public interface IVehicle : IAsset, IStreamableObject, IComparable<IVehicle>, IEquatable<IVehicle>
    {
        IVehicleCollection ParentCollection { get; }
        String FriendlyName { get; }
        String GameName { get; }
        VehicleCategory Category { get; }
        int PolyCount { get; }
        int CollisionCount { get; }
        int BoneCount { get; }
        bool HasLod1 { get; }
        bool HasLod2 { get; }
        bool HasLod3 { get; }
        int WheelCount { get; }
        int SeatCount { get; }
        int DoorCount { get; }
        int LightCount { get; }
        int ExtraCount { get; }
        int RudderCount { get; }
        int RotorCount { get; }
        int PropellerCount { get; }
        int ElevatorCount { get; }
        int HandlebarCount { get; }
        /// <summary>
        /// Textures has no matching stat in StreamableVehicleStat.
        /// </summary>
        ITexture[] Textures { get; }
        IShader[] Shaders { get; }
        IDictionary<LORVIVIO.Platform.Platform, IVehiclePlatformStat> PlatformStats { get; }
    } // IVehicle

    /// <summary>
    /// The vehicles of a build.
    /// </summary>
    public interface IVehicleCollection : IAsset, ICollection<IVehicle>, IDisposable
    {
        ObservableCollection<IVehicle> Vehicles { get; }
        /// <summary>
        /// Mirrors CharacterCollectionBase: the first method loads everything, and the second loads
        /// only the stats passed in.
        /// </summary>
        void LoadAllStats();
        void LoadStats(IEnumerable<StreamableStat> statsToLoad);
    } // IVehicleCollection

    /// <summary>
    /// A vehicle's resource sizes on one platform.
    /// </summary>
    public interface IVehiclePlatformStat
    {
        LORVIVIO.Platform.Platform Platform { get; set; }
        uint PhysicalSize { get; set; }
        uint VirtualSize { get; set; }
        /// <summary>
        /// Besides the two sizes that the character and cutscene records carry, a vehicle record
        /// adds a Hi pair of physical and virtual sizes.
        /// </summary>
        uint HiPhysicalSize { get; set; }
        uint HiVirtualSize { get; set; }
    } // IVehiclePlatformStat
} // LORVIVIO.Model.Common namespace
