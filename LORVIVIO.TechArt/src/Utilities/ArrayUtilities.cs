/*
 * Joins arrays end to end into one new array, sized from the summed lengths, then fills it by
 * copying each array at a running offset.
 */
using System;
using System.Linq;

namespace LORVIVIO.TechArt.Utilities
{
    public static class ArrayUtilities
    {
        public static T[] Concatenate<T>(params T[][] input)
        {
            T[] result = new T[input.Sum(a => a.Length)];
            int offset = 0;
            foreach (var array in input)
            {
                array.CopyTo(result, offset);
                offset += array.Length;
            }

            return result;
        }
    }
}
