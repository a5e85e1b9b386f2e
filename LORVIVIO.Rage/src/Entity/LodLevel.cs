using System;

namespace LORVIVIO.Rage.Entity
{
    /// <summary>
    /// Detail levels of a LOD group; a mask of levels is a combination of them.
    /// </summary>
    [Flags]
    public enum LodLevel
    {
        High = 1,
        Medium = 2,
        Low = 4,
        VeryLow = 8,
        All = High | Medium | Low | VeryLow
    }

    /// <summary>
    /// Which mesh of a LOD group: the main one or the damaged one.
    /// </summary>
    public enum LodType
    {
        Main,
        Damaged
    }

    /// <summary>
    /// Kind of LOD group, written as "lodgroup" or "lodgroupcloth".
    /// </summary>
    public enum LodGroupType
    {
        Normal,
        Cloth
    }
} // LORVIVIO.Rage.Entity namespace
