using System;
using System.Collections.Generic;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// A weapon model and its export statistics.
    /// </summary>
    public interface IWeapon : IAsset, IStreamableObject, IComparable<IWeapon>, IEquatable<IWeapon>
    {
        IWeaponCollection ParentCollection { get; }
        String FriendlyName { get; }
        String ModelName { get; }
        String StatName { get; }
        LORVIVIO.Model.Common.Weapon.WeaponCategory Category { get; }
        int PolyCount { get; }
        int CollisionCount { get; }
        int BoneCount { get; }
        bool HasLod { get; }
        int LodPolyCount { get; }
        int GripCount { get; }
        int MagazineCount { get; }
        int AttachmentCount { get; }
        ITexture[] Textures { get; }
        IShader[] Shaders { get; }
        IDictionary<LORVIVIO.Platform.Platform, IWeaponPlatformStat> PlatformStats { get; }
    } // IWeapon

    /// <summary>
    /// The weapons of a build.
    /// </summary>
    public interface IWeaponCollection : IAsset, ICollection<IWeapon>, IDisposable
    {
        ObservableCollection<IWeapon> Weapons { get; }
        void LoadAllStats();
        void LoadStats(IEnumerable<StreamableStat> statsToLoad);
    } // IWeaponCollection

    /// <summary>
    /// A weapon's resource sizes on one platform.
    /// </summary>
    public interface IWeaponPlatformStat
    {
        LORVIVIO.Platform.Platform Platform { get; set; }
        uint PhysicalSize { get; set; }
        uint VirtualSize { get; set; }
    } // IWeaponPlatformStat
} // LORVIVIO.Model.Common namespace
