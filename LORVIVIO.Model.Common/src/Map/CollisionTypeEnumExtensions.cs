/*
 * Adds naming, default-value and flag-decomposition helpers to the CollisionType enum, plus a
 * lazily computed, cached sequence of all its flag combinations.
 */
using System.Collections.Generic;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Model.Common.Map
{
    public static class CollisionTypeEnumExtensions
    {
        private static IEnumerable<CollisionType> m_allFlagCombinations = null;
        
        public static IEnumerable<CollisionType> AllFlagCombinations
        {
            get
            {
                // The sequence is computed on first access only, and later reads return the same
                // cached sequence.
                if (m_allFlagCombinations == null)
                {
                    m_allFlagCombinations = EnumExtensions.EnumerateAllFlags<CollisionType>();
                }

                return m_allFlagCombinations;
            }
        }
        
        public static string GetUserPropertyName(this CollisionType value)
        {
            return (value.GetDescriptionValue());
        }

        public static bool IsSetByDefault(this CollisionType value)
        {
            return ((bool)value.GetDefaultValue());
        }

        public static IEnumerable<string> GetDisplayNames(this CollisionType value)
        {
            foreach (CollisionType flag in System.Enum.GetValues(typeof(CollisionType)))
            {
                // Yields the name of each defined value that shares any bit with value, in
                // Enum.GetValues order. A defined zero value never matches.
                if ((value & flag) != 0)
                {
                    yield return flag.ToString();
                }
            }
        }
    } // CollisionTypeEnumExtensions
} // LORVIVIO.Model.Common.Map
