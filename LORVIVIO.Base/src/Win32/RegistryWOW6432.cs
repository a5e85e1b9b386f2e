/*
 * Reads a string registry value from an explicitly chosen 32-bit or 64-bit registry view by
 * calling the native registry API directly. The extension methods split a RegistryKey's full name
 * into a hive name and a path, map the hive name to a handle, and pass both with a view flag to
 * the core overload. The core overload opens the key, queries the value, and closes the handle.
 */
using System;
using Microsoft.Win32;
using System.Text;

namespace LORVIVIO.Base.Win32
{
    [Obsolete("Old and not required; don't think we need a replacement.",true)]
    public static class RegistryWOW6432
    {
        public static string GetRegKey64(this RegistryKey inKey, string inPropertyName) 
        { // no association with .net registry key crap; just utility functions
            // For "HKEY_LOCAL_MACHINE\SOFTWARE\X" the hive is "HKEY_LOCAL_MACHINE" and the path is
            // "SOFTWARE\X". For a name with no backslash, IndexOf returns -1, so the path becomes
            // the whole name.
            string fullPathKey = inKey.ToString();
            string[] split = fullPathKey.Split('\\');
            string mainKeyName = split[0];
            string pathKey = fullPathKey.Substring(fullPathKey.IndexOf('\\')+1);

            return GetRegKey64(GetRegHiveFromString(mainKeyName), pathKey, RegSAM.WOW64_64Key, inPropertyName); 
        }
        
        public static string GetRegKey32(this RegistryKey inKey, string inPropertyName) {
            string fullPathKey = inKey.ToString();
            string[] split = fullPathKey.Split('\\');
            string mainKeyName = split[0];
            string pathKey = fullPathKey.Substring(fullPathKey.IndexOf('\\')+1);

            // Uses the same core overload as the 64-bit variant and differs only in passing the
            // 32-bit view flag.
            return GetRegKey64(GetRegHiveFromString(mainKeyName), pathKey, RegSAM.WOW64_32Key, inPropertyName); 
        }

        public static string GetRegKey64(UIntPtr inHive, string inKeyName, RegSAM in32or64key, string inPropertyName)
        {
            int hkey = 0;

            try {
                // The access mask combines value-query rights with the chosen view bit. Any
                // nonzero result means the open failed, and the method then returns null.
                uint lResult = API.RegOpenKeyEx(inHive, inKeyName, 0, ((int)RegSAM.QueryValue | (int)in32or64key), out hkey);

                if (0 != lResult) { return null; }
                    uint lpType = 0;
                    // The buffer has room for 1024 characters, and its contents are returned as a
                    // string.
                    uint lpcbData = 1024;

                    StringBuilder lpData = new StringBuilder(1024);
                    API.RegQueryValueEx(hkey, inPropertyName, 0, ref lpType, lpData, ref lpcbData);

                    return lpData.ToString();
                }
            finally {
                // The handle is closed only if the open call set it, and this also runs after the
                // early null return.
                if (0 != hkey) { API.RegCloseKey(hkey); }
                }
            }

        private static UIntPtr GetRegHiveFromString(string inString) {
            // Hive names are compared case-insensitively, and only these two hives are recognised.
            // Any other name yields UIntPtr.Zero.
            if (0 == string.Compare(inString, "HKEY_LOCAL_MACHINE", true))
                return API.HKEY_LOCAL_MACHINE;

            if (0 == string.Compare(inString, "HKEY_CURRENT_USER", true))
                return API.HKEY_CURRENT_USER;

            return UIntPtr.Zero;
        }

        /// <summary>
        /// Flag values follow the Win32 registry access-mask constants. WOW64_64Key and WOW64_32Key
        /// select the registry view, and Read, Write and AllAccess are composite masks.
        /// </summary>
        public enum RegSAM {
            QueryValue        = 0x0001,
            SetValue          = 0x0002,  
            CreateSubKey      = 0x0004,  
            EnumerateSubKeys  = 0x0008, 
            Notify            = 0x0010,  
            CreateLink        = 0x0020,  
            WOW64_32Key       = 0x0200, 
            WOW64_64Key       = 0x0100,
            WOW64_Res         = 0x0300,  

            Read        =     0x20019,
    
            Write       =     0x20006,
    
            Execute     =     Read,  
    
            AllAccess   =     0xF003F
        }
    }
}
