/*
 * Orders CharacterCategory values by their names as strings rather than by their underlying
 * numeric values.
 */
using System.Collections.Generic;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// IComparer specialisation for the 'CharacterCategory' enumeration.
    /// </summary>
    public class CharacterCategoryComparer : IComparer<CharacterCategory>
    {
        #region IComparer<CharacterCategory> Interface Implementation
        public int Compare(CharacterCategory x, CharacterCategory y)
        {
            // String.CompareTo is culture-sensitive, so the order is alphabetical by enum name.
            return x.ToString().CompareTo(y.ToString());
        }
        #endregion // IComparer<CharacterCategory> Interface Implementation
    } // CharacterCategoryComparer
} // LORVIVIO.Model.Common
