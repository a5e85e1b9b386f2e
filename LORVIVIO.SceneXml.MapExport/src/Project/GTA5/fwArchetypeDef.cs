/*
 * Declares the archetype asset-type enum and a 32-bit flag set for base archetype definitions,
 * covering rendering, shadows, physics, AI cover, navigation, animation and debug options.
 */
using System;
using LORVIVIO.Base.Math;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport.Util;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5
{
    /// <summary>
    /// Enumerator of asset types.
    /// </summary>
    public enum fwArchetypeDef_eAssetType
    {
        /// <summary>
        /// Implicit values 0 to 4; ASSET_TYPE_UNINITIALIZED is 0, so a default-initialised value
        /// reads as uninitialised.
        /// </summary>
        ASSET_TYPE_UNINITIALIZED,
        ASSET_TYPE_FRAGMENT,
        ASSET_TYPE_DRAWABLE,
        ASSET_TYPE_DRAWABLEDICTIONARY,
        ASSET_TYPE_ASSETLESS
    }

    /// <summary>
    /// CBaseArchetypeDef flags enum.
    /// </summary>
    [Flags]
    public enum CBaseArchetype_Flags
    {
        /// <summary>
        /// Each flag takes one of the 32 bits, 0 through 31, with no gaps; F_NONE is 0.
        /// </summary>
        F_NONE = 0,
        F_WET_ROAD_REFLECTION = (1 << 0),
        F_DONT_FADE = (1 << 1),
        F_DRAW_LAST = (1 << 2),
        F_CLIMBABLE_BY_AI = (1 << 3),
        F_SUPPRESS_HD_TXDS = (1 << 4),
        F_IS_FIXED = (1 << 5),
        F_DONT_WRITE_ZBUFFER = (1 << 6),
        F_TOUGHFORBULLETS = (1 << 7),
        F_IS_GENERIC = (1 << 8),
        F_HAS_ANIM = (1 << 9),
        F_HAS_UVANIM = (1 << 10),
        F_SHADOW_ONLY = (1 << 11),
        F_DAMAGE_MODEL = (1 << 12),
        F_DONT_CAST_SHADOWS = (1 << 13),
        F_CAST_TEXTURE_SHADOWS = (1 << 14),
        F_DONT_COLLIDE_WITH_FLYER = (1 << 15),
        F_IS_TREE = (1 << 16),
        F_IS_TYPE_OBJECT = (1 << 17),
        F_OVERRIDE_PHYSICS_BOUNDS = (1 << 18),
        F_AUTOSTART_ANIM = (1 << 19),
        F_HAS_PRE_REFLECTED_WATER_PROXY = (1 << 20),
        F_HAS_DRAWABLE_PROXY_FOR_WATER_REFLECTIONS = (1 << 21),
        F_DOES_NOT_PROVIDE_COVER = (1 << 22),
        F_DOES_NOT_PROVIDE_PLAYER_COVER = (1 << 23),
        F_IS_LADDER = (1 << 24),
        F_HAS_CLOTH = (1 << 25),
        F_DOOR_PHYSICS = (1 << 26),
        F_IS_FIXED_FOR_NAVIGATION = (1 << 27),
        F_DONT_AVOID_BY_PEDS = (1 << 28),
        F_USE_AMBIENT_SCALE = (1 << 29),
        F_IS_DEBUG = (1 << 30),
        /// <summary>
        /// 1 &lt;&lt; 31 in a 32-bit int is the sign bit, so this value is int.MinValue, negative,
        /// and reads as 0x80000000 only when cast to uint.
        /// </summary>
        F_HAS_ALPHA_SHADOW = (1 << 31)
    }
    
} // LORVIVIO.SceneXml.MapExport.Project.GTA5 namespace
