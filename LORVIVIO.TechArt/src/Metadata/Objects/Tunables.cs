using System;

namespace LORVIVIO.TechArt.Metadata.Objects
{
    /// <summary>
    /// A 32-bit integer member of a metadata structure; in the file it is an element with a
    /// "value" attribute.
    /// </summary>
    public class Int32Tunable
    {
        public Int32 Value { get; set; }
    }

    /// <summary>
    /// A single-precision member of a metadata structure; in the file it is an element with a
    /// "value" attribute.
    /// </summary>
    public class FloatTunable
    {
        public Single Value { get; set; }
    }

    /// <summary>
    /// A boolean member of a metadata structure; in the file it is an element with a "value"
    /// attribute.
    /// </summary>
    public class BoolTunable
    {
        public Boolean Value { get; set; }
    }

    /// <summary>
    /// A three-component vector member of a metadata structure; in the file it is an element
    /// with "x", "y" and "z" attributes.
    /// </summary>
    public class Vector3Tunable
    {
        public Double X { get; set; }
        public Double Y { get; set; }
        public Double Z { get; set; }
    }
}
