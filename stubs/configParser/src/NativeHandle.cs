// Stand-in for the native configParser library: how a "native" object is laid out. Each native struct is one
// pointer-sized slot in unmanaged memory holding a handle to the managed object that does the work.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace configParser
{
    internal static unsafe class NativeHandle
    {
        private static readonly Dictionary<string, IntPtr> s_Strings = new Dictionary<string, IntPtr>();

        /// <summary>Constructs in place: binds obj to the slot at block and returns block.</summary>
        public static void* Bind(void* block, object obj)
        {
            *(IntPtr*)block = GCHandle.ToIntPtr(GCHandle.Alloc(obj));
            return block;
        }

        /// <summary>Destructs in place: releases the handle held by the slot at block.</summary>
        public static void Unbind(void* block)
        {
            IntPtr handle = *(IntPtr*)block;
            if (handle != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(handle).Free();
                *(IntPtr*)block = IntPtr.Zero;
            }
        }

        /// <summary>Allocates a block of its own for obj (native new).</summary>
        public static void* New(object obj)
        {
            return Bind((void*)Marshal.AllocHGlobal(IntPtr.Size), obj);
        }

        /// <summary>Releases a block made by New (native delete).</summary>
        public static void Delete(void* block)
        {
            Unbind(block);
            Marshal.FreeHGlobal((IntPtr)block);
        }

        public static T Get<T>(IntPtr handle) where T : class
        {
            return (T)GCHandle.FromIntPtr(handle).Target;
        }

        public static T Get<T>(void* block) where T : class
        {
            return Get<T>(*(IntPtr*)block);
        }

        /// <summary>A NUL-terminated ANSI copy of s that lives as long as the process, as a native string table does.</summary>
        public static sbyte* Str(string s)
        {
            s = s ?? String.Empty;
            lock (s_Strings)
            {
                IntPtr p;
                if (!s_Strings.TryGetValue(s, out p))
                {
                    p = Marshal.StringToHGlobalAnsi(s);
                    s_Strings[s] = p;
                }
                return (sbyte*)p;
            }
        }
    }
}
