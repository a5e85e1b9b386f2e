using System.Collections.Generic;

namespace LORVIVIO.Model.Map3.Util
{

    /// <summary>
    /// Textures dictionary name comparer.
    /// </summary>
    public class TXDNameComparer : IEqualityComparer<string>
    {
        /// <summary>
        /// Determines whether the specified values are equal.
        /// </summary>
        /// <param name="x">The first string to compare.</param>
        /// <param name="y">The second string to compare.</param>
        public bool Equals(string x, string y)
        {
            // Case is ignored by lower-casing both strings; a null argument throws.
            if (string.Compare(x.ToLower(), y.ToLower()) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(string obj)
        {
            // The hash is taken from the lower-cased string so that names equal apart from case
            // land in the same bucket, which Equals requires.
            return obj.ToLower().GetHashCode();
        }
    } // TXDNameComparer

} // LORVIVIO.Model.Map3.Util namespace
