using System;
using System.ComponentModel;

namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// Collision flags of a map object, as set by its user properties. The description of each
    /// flag is the user property that sets it and the default value is its state when the
    /// property is absent. Bits match LORVIVIO.Bounds.BNDFile.CollisionType.
    /// </summary>
    [Flags]
    public enum CollisionType
    {
        [Description("none")]
        [DefaultValue(false)]
        None = 0,

        [Description("weapons")]
        [DefaultValue(true)]
        Weapons = 1 << 0,

        [Description("mover")]
        [DefaultValue(true)]
        Mover = 1 << 1,

        [Description("river")]
        [DefaultValue(false)]
        River = 1 << 2,

        [Description("deep_material_surface")]
        [DefaultValue(false)]
        DeepMaterialSurface = 1 << 3,

        [Description("foliage")]
        [DefaultValue(false)]
        Foliage = 1 << 4,

        [Description("horse")]
        [DefaultValue(true)]
        Horse = 1 << 5,

        [Description("cover")]
        [DefaultValue(true)]
        Cover = 1 << 6,

        [Description("vehicle")]
        [DefaultValue(true)]
        Vehicle = 1 << 7,

        [Description("stair_slope")]
        [DefaultValue(false)]
        StairSlope = 1 << 8,

        [Description("material")]
        [DefaultValue(false)]
        MaterialOnly = 1 << 9,

        [Description("no_collision")]
        [DefaultValue(false)]
        NoCollision = 1 << 10,
    } // CollisionType
} // LORVIVIO.Model.Common.Map namespace
