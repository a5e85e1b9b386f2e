using System;

namespace LORVIVIO.TechArt.Data.Extensions
{
    /// <summary>
    /// Extension methods that compare data objects by their content.
    /// </summary>
    public static class DataObjectExtensions
    {
        /// <summary>
        /// Checks 128-bit hash codes for content equals check.
        /// This will ignore all read-only flags.
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="otherDataObject"></param>
        /// <returns></returns>
        public static Boolean ContentEquals<T>(this T dataObject, T otherDataObject)
            where T : DataObject
        {
            // A null receiver throws, while a null argument simply compares as unequal.
            if (dataObject == null)
                throw new NullReferenceException("Cannot preform ContentEquals with a null reference.");

            if (otherDataObject == null)
                return false;

            // Both objects are hashed with IgnoreReadOnly, so a locked object and an unlocked
            // object with the same content compare equal.
            return Equals(dataObject.GetHashCode128Bit(CustomHashFlags.IgnoreReadOnly), otherDataObject.GetHashCode128Bit(CustomHashFlags.IgnoreReadOnly));
        }
    }
} // LORVIVIO.TechArt.Data.Extensions
