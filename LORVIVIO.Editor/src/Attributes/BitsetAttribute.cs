using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies the type, number of bits and enum source to use on a generated model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BitsetAttribute : Attribute
    {
        /// <summary>
        /// EnumSourceName is derived from the type's full name, so both overloads expose a name. It
        /// is null when no enum type is given.
        /// </summary>
        public BitsetAttribute(string bitsetType, int numbits, Type enumSource = null)
        {
            this.Type = bitsetType;
            this.NumBits = numbits;
            this.EnumSource = enumSource;
            this.EnumSourceName = this.EnumSource?.FullName;
        }

        /// <summary>
        /// This overload names the enum by string only, so EnumSource stays null. Consumers needing
        /// the type must resolve it from EnumSourceName.
        /// </summary>
        public BitsetAttribute(string bitsetType, int numbits, string enumSourceName)
        {
            this.Type = bitsetType;
            this.NumBits = numbits;
            this.EnumSourceName = enumSourceName;
        }

        /// <summary>
        /// Gets the value representing the model bitset type.
        /// </summary>
        public string Type { get; }

        /// <summary>
        /// Gets the section count.
        /// </summary>
        public int NumBits { get; }

        /// <summary>
        /// Gets the enum source type.
        /// </summary>
        public Type EnumSource { get; }

        /// <summary>
        /// Gets the enum source type name.
        /// </summary>
        public string EnumSourceName { get; }
    } // LORVIVIO.Editor.Attributes.BitsetAttribute
} // LORVIVIO.Editor.Attributes
