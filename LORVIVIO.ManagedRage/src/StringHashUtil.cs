using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.ManagedRage
{
    /// <summary>
    /// The engine's string hash (one-at-a-time).
    /// </summary>
    public static class StringHashUtil
    {
        /// <summary>
        /// Hash of the string from a zero seed.
        /// </summary>
        public static UInt32 atStringHash(String str)
        {
            return atStringHash(str, 0u);
        }

        /// <summary>
        /// Hash of the string (as ANSI text), starting from seed.
        /// </summary>
        public static unsafe UInt32 atStringHash(String str, UInt32 seed)
        {
            sbyte* ansiText = (sbyte*)Marshal.StringToHGlobalAnsi(str);
            UInt32 hash = rage.Globals.atStringHash(ansiText, seed);
            Marshal.FreeHGlobal((IntPtr)ansiText);
            return hash;
        }
    }
}
