/*
 * Declares the entity-definition enums: LOD depth levels, streaming priority hints, and a bit-flag
 * set of per-entity options for matrix storage, streaming, collision, water, peds, light shadows
 * and render-pass visibility.
 */
using System;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Extensions;
using LORVIVIO.SceneXml.MapExport.Util;
using LORVIVIO.SceneXml.MapExport.Algorithm;

namespace LORVIVIO.SceneXml.MapExport.Framework
{   
    /// <summary>
    /// Entity definition LOD levels
    /// </summary>
    public enum fwEntityDef_eLodTypes
    {
        /// <summary>
        /// Values are implicit, 0 to 6 in declaration order, so LODTYPES_DEPTH_ORPHANHD is 5 and
        /// LODTYPES_DEPTH_SLOD4 is 6; numeric order does not follow SLOD depth past SLOD3.
        /// </summary>
        LODTYPES_DEPTH_HD,
        LODTYPES_DEPTH_LOD,
        LODTYPES_DEPTH_SLOD1,
        LODTYPES_DEPTH_SLOD2,
        LODTYPES_DEPTH_SLOD3,
        LODTYPES_DEPTH_ORPHANHD,
        LODTYPES_DEPTH_SLOD4,
    }

    /// <summary>
    /// Entity definition priority hints
    /// </summary>
    public enum fwEntityDef_ePriorityLevel
    {
        /// <summary>
        /// Implicit values 0 to 3, with PRI_REQUIRED as 0, the enum default.
        /// </summary>
        PRI_REQUIRED,
        PRI_OPTIONAL_HIGH,
        PRI_OPTIONAL_MEDIUM,
        PRI_OPTIONAL_LOW,
    }

    /// <summary>
    /// Entity definition flags
    /// </summary>
    [Flags]
    public enum fwEntityDef_Flags
    {
        /// <summary>
        /// FLAG_NONE is 0, so HasFlag(FLAG_NONE) is always true; bits 7 to 14 carry no named flag.
        /// </summary>
        FLAG_NONE = 0,
        FLAG_FULLMATRIX  = (1 << 0),
        FLAG_STREAM_LOW_PRIORITY = (1 << 1),
        FLAG_DONT_INSTANCE_COLLISION = (1 << 2),
        FLAG_ATTACH_LOD_IS_IN_PARENT_MAPDATA  = (1 << 3),
        FLAG_ADOPTME = (1 << 4),
        FLAG_IS_FIXED = (1 << 5),
        FLAG_IS_INTERIOR_LOD = (1 << 6),
        FLAG_DRAWABLELODUSEALTFADE = (1 << 15 ),
        FLAG_UNDERWATER = (1 << 16),
        FLAG_DOESNOTTOUCHWATER = (1 << 17),
        FLAG_DOESNOTSPAWNPEDS = (1 << 18),
        FLAG_LIGHTS_CAST_STATIC_SHADOWS = (1 << 19),
        FLAG_LIGHTS_CAST_DYNAMIC_SHADOWS = (1 << 20),
        FLAG_LIGHTS_IGNORE_DAY_NIGHT_SETTINGS = (1 << 21),

        /// <summary>
        /// The render-pass flags come in DONT/ONLY pairs on adjacent bits, 22 to 29.
        /// </summary>
        FLAG_DONT_RENDER_IN_SHADOWS = (1 << 22),
        FLAG_ONLY_RENDER_IN_SHADOWS = (1 << 23),
        FLAG_DONT_RENDER_IN_REFLECTIONS = (1 << 24),
        FLAG_ONLY_RENDER_IN_REFLECTIONS = (1 << 25),
        FLAG_DONT_RENDER_IN_WATER_REFLECTIONS = (1 << 26),
        FLAG_ONLY_RENDER_IN_WATER_REFLECTIONS = (1 << 27),
        FLAG_DONT_RENDER_IN_MIRROR_REFLECTIONS = (1 << 28),
        FLAG_ONLY_RENDER_IN_MIRROR_REFLECTIONS = (1 << 29),
    }
    
} // LORVIVIO.SceneXml.MapExport.Framework namespace
