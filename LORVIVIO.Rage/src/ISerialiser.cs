using System;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Rage
{
    /// <summary>
    /// Reads or writes values through one code path: each Serialise call writes the value when
    /// writing and fills it in when reading, so the same calls in the same order give both.
    /// </summary>
    public interface ISerialiser
    {
        void Serialise(ref bool value, string tag);
        void Serialise(ref bool value);
        void Serialise(ref int value, string tag);
        void Serialise(ref int value);
        void Serialise(ref byte value, string tag);
        void Serialise(ref byte value);
        void Serialise(ref float value, string tag);
        void Serialise(ref float value);
        void Serialise(ref uint value, string tag);
        void Serialise(ref uint value);
        void Serialise(ref Vector2f value, string tag);
        void Serialise(ref Vector2f value);
        void Serialise(ref Vector3f value, string tag);
        void Serialise(ref Vector3f value);
        void Serialise(ref Vector4f value, string tag);
        void Serialise(ref Vector4f value);
        void Serialise(ref string value, string tag);
        void Serialise(ref string value);

        /// <summary>
        /// Starts a tagged value (writes the tag, or matches it when reading).
        /// </summary>
        void BeginValue(ref string tag);

        /// <summary>
        /// Ends a tagged value.
        /// </summary>
        void EndValue();

        /// <summary>
        /// Opens a braced block.
        /// </summary>
        void BeginBlock();

        /// <summary>
        /// Closes a braced block.
        /// </summary>
        void EndBlock();
    }
} // LORVIVIO.Rage namespace
