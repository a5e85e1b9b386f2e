using System;

namespace LORVIVIO.Base.Extensions
{

    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/system.flagsattribute(v=vs.110).aspx
    /// 
    /// These functions are workaround for when attempting to work with enumerations with a flag.
    /// They avoid doing bitwise ANDS and ORs on Enums, saving me remembering how to do it.
    /// </summary>
    public static class EnumerationExtentions
    {
        #region Public functions
        /// <summary>
        /// Copied this function from https://msdn.microsoft.com/en-us/library/system.flagsattribute(v=vs.110).aspx
        /// Accepts any enumeration.
        /// </summary>
        /// <param name="value">enumeration to append to.</param>
        /// <param name="toAdd">enumeration to add</param>
        /// <returns>new enumeration value</returns>
        public static Enum AddFlag(this Enum value, Enum toAdd)
        {
            // The unboxing casts to int only work for enums whose underlying type is int; any
            // other underlying type throws InvalidCastException.
            return (Enum)Enum.ToObject(value.GetType(), (int)(object)value | (int)(object)toAdd);
        }

        /// <summary>
        /// Copied this function from https://msdn.microsoft.com/en-us/library/system.flagsattribute(v=vs.110).aspx
        /// Accepts any enumeration.
        /// </summary>
        /// <param name="value">enumeration to take from</param>
        /// <param name="toRemove">enumeration to remove</param>
        /// <returns>new enumeration value</returns>
        public static Enum RemoveFlag(this Enum value, Enum toRemove)
        {
            // Clears the bits of toRemove, e.g. 0b0111 with 0b0010 removed gives 0b0101; bits not
            // set in value are left alone.
            return (Enum)Enum.ToObject(value.GetType(), (int)(object)value & ~((int)(object)toRemove));
        }
        #endregion
    } // EnumerationExtentions
} // LORVIVIO.Base.Extensions namespace
