/*
 * Reads and writes a BitArray as a set of flags, using two conventions: enum and object values are
 * used directly as bit indexes, while int flags are power-of-two values turned into indexes by
 * GetIndexFromFlag. SetAsEnumFlag, SetFromInt, GetAsInt and GetAsEnumFlag convert between the bits
 * and a packed integer, with bit i standing for 2^i.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Base.Extensions
{
    public static class BitArrayExtensions
    {
        public static bool AreAnySet(this BitArray bitArray)
        {
            for (int i = 0; i < bitArray.Length; i++)
            {
                if (bitArray[i])
                {
                    return true;
                }
            }
            return false;
        }

        public static bool AreAnySet(this BitArray bitArray, BitArray otherBitArray)
        {
            // Only the overlapping range is compared, so bits beyond the shorter array never count
            // as a match.
            int min = bitArray.Length < otherBitArray.Length ? bitArray.Length : otherBitArray.Length;
            for (int i = 0; i < min; i++)
            {
                if (otherBitArray[i] && bitArray[i]) return true;
            }
            return false;
        }

        public static bool AreAllSet(this BitArray bitArray, BitArray otherBitArray)
        {
            for (int i = 0; i < otherBitArray.Length; i++)
            {
                if (otherBitArray[i])
                {
                    // If we are trying to set what is outside the current one then return false
                    if (i >= bitArray.Length || !bitArray[i])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool HasOnlyFlag(this BitArray bitArray, Enum enumValue)
        {
            int singleFlagInt = Convert.ToInt32(enumValue);
            int currentBitValue = GetAsInt(bitArray);
            // Compares the whole packed value, so any other set bit makes this false; for an enum
            // value of 3 it is true only when GetAsInt returns 8.
            return currentBitValue == (1 << singleFlagInt);
        }

        public static bool HasFlag(this BitArray bitArray, Enum enumValue)
        {
            return bitArray[Convert.ToInt32(enumValue)];
        }

        public static bool HasFlag(this BitArray bitArray, int flag)
        {
            int index = GetIndexFromFlag(flag);
            return bitArray[index];
        }

        public static bool HasFlags<T>(this BitArray bitArray, IEnumerable<T> enumList)
        {
            bool result = true;
            foreach (T value in enumList)
            {
                // The & does not short-circuit, so every value is checked even after one fails.
                result &= bitArray.HasFlag(value as Enum);
            }

            return result;
        }

        public static bool HasFlags(this BitArray bitArray, BitArray otherBitArray)
        {
            return bitArray.AreAllSet(otherBitArray);
        }

        public static bool HasFlags(this BitArray bitArray, IEnumerable<int> intList)
        {
            bool result = true;
            foreach (int value in intList)
            {
                // Unlike HasFlag(int), these ints are bit indexes, not power-of-two flag values.
                result &= bitArray[value];
            }

            return result;
        }

        public static void Set(this BitArray bitArray, object enumValue)
        {
            // The value is converted to an int and used as an index, so an enum value of 3 sets
            // bit 3.
            bitArray.Set(Convert.ToInt32(enumValue), true);
        }

        public static void Unset(this BitArray bitArray, object enumValue)
        {
            bitArray.Set(Convert.ToInt32(enumValue), false);
        }

        public static void Set(this BitArray bitArray, int flag)
        {
            int index = GetIndexFromFlag(flag);
            bitArray.Set(index, true);
        }

        public static void Unset(this BitArray bitArray, int flag)
        {
            int index = GetIndexFromFlag(flag);
            bitArray.Set(index, false);
        }

        public static void Set<T>(this BitArray bitArray, IEnumerable<T> enumValues, bool value = true)
        {
            foreach (T t in enumValues)
            {
                if (value)
                {
                    // T is unconstrained here, so each element reaches the object overloads and is
                    // used as a bit index.
                    bitArray.Set(t);
                }
                else
                {
                    bitArray.Unset(t);
                }
            }
        }

        public static void Set(this BitArray bitArray, IEnumerable<int> intValues, bool value = true)
        {
            foreach (int flag in intValues)
            {
                int index = GetIndexFromFlag(flag);
                bitArray[index] = value;
            }
        }

        public static void Set(this BitArray bitArray, IEnumerable<short> intValues, bool value = true)
        {
            foreach (short shorty in intValues)
            {
                int flag = shorty;
                int index = GetIndexFromFlag(flag);
                bitArray[index] = value;
            }
        }

        public static void Set(this BitArray bitArray, IEnumerable<long> intValues, bool value = true)
        {
            foreach (long lony in intValues)
            {
                // The cast keeps only the low 32 bits of each long before the flag is turned into
                // an index.
                int flag = (int)lony;
                int index = GetIndexFromFlag(flag);
                bitArray[index] = value;
            }
        }

        public static void Set(this BitArray bitArray, IEnumerable<sbyte> intValues, bool value = true)
        {
            foreach (sbyte sbyty in intValues)
            {
                int flag = sbyty;
                int index = GetIndexFromFlag(flag);
                bitArray[index] = value;
            }
        }

        public static void ResetAsEnumFlag<T>(this BitArray bitArray, T flags)
        {
            // Clearing first matters because SetAsEnumFlag writes only up to the highest set bit
            // of the value and leaves higher bits as they were.
            bitArray.SetAll(false);
            bitArray.SetAsEnumFlag(flags);
        }

        public static void SetAsEnumFlag<T>(this BitArray bitArray, T flags)
        {
            int bits = Convert.ToInt32(flags);

            int flagIndex = 0;
            // The loop stops once no set bits remain; for 5 it writes true, false, true to indexes
            // 0 to 2 and stops. A negative value never enters the loop.
            while (bits > 0)
            {
                int flag = 1 << flagIndex;
                bool isSet = (bits & flag) == flag;
                bitArray[flagIndex] = isSet;
                bits = bits & ~flag;
                ++flagIndex;
            }
        }

        public static T GetAsEnumFlag<T>(this BitArray bitArray)
        {
            return (T)Enum.ToObject(typeof(T), bitArray.GetAsInt());
        }

        public static int GetAsInt(this BitArray bitArray)
        {
            int value = 0;
            for (int i = 0; i < bitArray.Length; ++i)
            {
                if (bitArray[i])
                {
                    // Bits 0 and 2 set give 1 + 4 = 5.
                    value += 1 << i;
                }
            }

            return value;
        }

        public static void SetFromInt(this BitArray bitArray, int bits)
        {
            int minByteBits = 32;
            if (minByteBits > bitArray.Length)
            {
                // All 32 bits of the int are written, so the array must hold at least 32 bits; any
                // bits above 31 are left unchanged.
                throw new ArgumentException("BitArray is too small.");
            }

            for (int i = 0; i < minByteBits; i++)
            {
                bool isSet = ((bits & (1 << i)) != 0);
                bitArray.Set(i, isSet);
            }
        }

        public static void Reset(this BitArray bitArray, Enum[] flags)
        {
            bitArray.SetAll(false);
            // The array goes through the generic overload and a single Enum goes through the
            // object overload, so both treat enum values as indexes.
            bitArray.Set(flags);
        }

        public static void Reset(this BitArray bitArray, Enum flags)
        {
            bitArray.SetAll(false);
            bitArray.Set(flags);
        }

        public static void Reset(this BitArray bitArray, BitArray otherBitArray)
        {
            bitArray.SetAll(false);
            int min = System.Math.Min(bitArray.Length, otherBitArray.Length);
            // Only the overlapping range is copied; positions past the other array's length stay
            // false after SetAll.
            for (int i = 0; i < min; i++)
            {
                bitArray[i] = otherBitArray[i];
            }
        }

        private static int GetIndexFromFlag(int value)
        {
            int flagSize = 0;
            // Gives the index of the highest set bit: 8 gives 3 and 6 gives 2. Values of 0, 1 or
            // below all map to index 0.
            while (value > 1)
            {
                value = value >> 1;
                flagSize++;
            }
            return flagSize;
        }
    }
}
