using System;
using System.Collections.Generic;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// A character (ped) model and its export statistics.
    /// </summary>
    public interface ICharacter : IAsset, IStreamableObject, IComparable<ICharacter>, IEquatable<ICharacter>
    {
        ICharacterCollection ParentCollection { get; }
        CharacterCategory Category { get; }
        int PolyCount { get; }
        int CollisionCount { get; }
        int BoneCount { get; }
        int ClothCount { get; }
        int ClothPolyCount { get; }
        ITexture[] Textures { get; }
        IShader[] Shaders { get; }
        IDictionary<LORVIVIO.Platform.Platform, ICharacterPlatformStat> PlatformStats { get; }
    } // ICharacter

    /// <summary>
    /// The characters of a build.
    /// </summary>
    public interface ICharacterCollection : IAsset, ICollection<ICharacter>, IDisposable
    {
        IEnumerable<ICharacter> AllCharacters { get; }
        void LoadAllStats();
        void LoadStats(IEnumerable<StreamableStat> statsToLoad);
    } // ICharacterCollection

    /// <summary>
    /// A character's resource sizes on one platform.
    /// </summary>
    public interface ICharacterPlatformStat
    {
        LORVIVIO.Platform.Platform Platform { get; set; }
        uint PhysicalSize { get; set; }
        uint VirtualSize { get; set; }
    } // ICharacterPlatformStat
} // LORVIVIO.Model.Common namespace
