/*
 * Holds one platform's physical and virtual sizes for a character. These are the values stored in
 * Character.PlatformStats under each platform. Unlike CutscenePlatformStat, it carries no
 * serialisation attributes.
 */
using System;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Character
{
    /// <summary>
    /// A character's resource sizes on one platform.
    /// </summary>
    public class CharacterPlatformStat : ICharacterPlatformStat
    {
        #region Properties
        public LORVIVIO.Platform.Platform Platform { get; set; }
        public uint PhysicalSize { get; set; }
        public uint VirtualSize { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public CharacterPlatformStat(LORVIVIO.Platform.Platform platform, uint physicalSize, uint virtualSize)
        {
            this.Platform = platform;
            this.PhysicalSize = physicalSize;
            this.VirtualSize = virtualSize;
        }
        #endregion // Constructor(s)
    } // CharacterPlatformStat
} // LORVIVIO.Model.Character
