using System;
using Microsoft.Win32;
using System.Runtime.Serialization;

namespace LORVIVIO.Base.Win32
{

    /// <summary>
    /// A static manager class for accessing the Win32 Registry.
    /// 
    /// Key can be any root key, and SubKeys are seperated by slashes.
    /// </summary>
    [Obsolete("Old and not required; don't think we need a replacement.",true)]
    public class cRegistry
    {
        /// <summary>
        /// Read registry key.
        /// </summary>
        /// <param name="root"> Registry key </param>
        /// <param name="sKey"> Subkeys seperated by either forwardslashes or backslashes.  IF UNSURE, USE FORWARD SLASHES </param>
        /// <param name="sValueName"> Name of value.  Required! </param>
        /// <returns> Null if sValueName does not exist, otherwise the value. </returns>
        public static object Read(Microsoft.Win32.RegistryKey root, string sKey, string sValueName)
        {
            // locate target key
            string[] sSubKeys = null;
            // Forward slashes are checked first, so a path holding both kinds splits only on '/'
            // and keeps backslashes inside segment names. A path with no separator at all, such as
            // a single top-level subkey name, leaves sSubKeys null and is rejected below.
            if (sKey.Contains("/"))
                sSubKeys = sKey.Split('/');
            else if (sKey.Contains("\\"))
                sSubKeys = sKey.Split('\\');

            if ((null == sSubKeys) || (0 == sSubKeys.Length))
                throw new exRegistryAccessException("Malformed registry key, use back or forward slashes for separating folders.");

            RegistryKey rKey = root;

            // Empty segments, for example from "Software//Tool" or a trailing slash, are handed to
            // OpenSubKey unchanged.
            for (uint i = 0; i < sSubKeys.Length; ++i)
            {

                // descend thru sub-keys
                rKey = rKey.OpenSubKey(sSubKeys[i]);

                // if we failed to locate the sub-key, throw an exRegistryAccessException
                if (null == rKey)
                    throw new exRegistryAccessException("Registry key does not exist.");

                // if this is the last key in the list, look for the value
                if ((sSubKeys.Length - 1) == i)
                {
                    // A missing value gives null, and REG_EXPAND_SZ data comes back with its %VAR%
                    // references unexpanded.
                    return rKey.GetValue(sValueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);

                }
            }
            throw new exRegistryAccessException("Registry key does not exist.");
        }

        /// <summary>
        /// Write registry key.  This is the static way to write registry key values by nature of the operating system.
        /// </summary>
        /// <param name="root"> Registry key </param>
        /// <param name="sKey"> Subkeys seperated by either forwardslashes or backslashes.  IF UNSURE, USE FORWARD SLASHES </param>
        /// <param name="sValueName"> Name of value.  Required. </param>
        /// <param name="value"> Value of key.  Currently only int, string, GUID, and Enums are tested. Registry only reliably supports DWord, Binary, and String. </param>
        public static void Write(Microsoft.Win32.RegistryKey root, string sKey, string sValueName, object value)
        {
            // locate target key
            string[] sSubKeys = null;
            if (sKey.Contains("/"))
                sSubKeys = sKey.Split('/');
            else if (sKey.Contains("\\"))
                sSubKeys = sKey.Split('\\');
            if ((null == sSubKeys) || (0 == sSubKeys.Length))
                throw new exRegistryAccessException("Malformed registry key, use back or forward slashes for separating folders.");

            // previousKey tracks the parent so that a missing segment can be created under it; on
            // the first pass that parent is root itself.
            RegistryKey nextKey = root;
            RegistryKey previousKey = nextKey;
            for (uint i = 0; i < sSubKeys.Length; ++i)
            {
                // descend thru sub-keys
                nextKey = nextKey.OpenSubKey(sSubKeys[i], true);

                // if we failed to locate - create key!
                if (null == nextKey)
                    nextKey = previousKey.CreateSubKey(sSubKeys[i]);

                // if this is the last key in the list, set it's value as required!
                if ((sSubKeys.Length - 1) == i)
                {
                    // try to guess what we're trying to store
                    if (value is string)
                    {
                        nextKey.SetValue(sValueName, value.ToString());
                    }
                    else if (value is Guid)
                    {
                        // The "B" format stores the GUID in braces, such as
                        // "{00000000-0000-0000-0000-000000000000}".
                        nextKey.SetValue(sValueName, ((Guid)value).ToString("B"));
                    }
                    else if (value is uint || value is int || value.GetType().IsEnum)
                    {
                        // A value that does not exist yet is always created as a DWORD. An
                        // existing value keeps its current kind and is rewritten in that kind
                        // below.
                        if (null == nextKey.GetValue(sValueName, null))
                        {
                            nextKey.SetValue(sValueName, value, RegistryValueKind.DWord);
                        }
                        else
                        {
                            #region "Legacy Support"
                            RegistryValueKind type = nextKey.GetValueKind(sValueName);
                            // legacy support for "binary" based registries (Visual Studio stores out of prefs as "decimal-as-binary" so...)
                            if (type == RegistryValueKind.DWord)
                            {
                                nextKey.SetValue(sValueName, value, RegistryValueKind.DWord);
                            }
                            else if (type == RegistryValueKind.Binary)
                            {
                                uint val = unchecked((uint)Convert.ToInt64(value));
                                byte[] out32bit = new byte[4];
                                // assign crappy endian stored values
                                out32bit[0] = (byte)(val & 0x000000FF);
                                out32bit[1] = (byte)((val & 0x0000FF00) >> 8);
                                out32bit[2] = (byte)((val & 0x00FF0000) >> 16);
                                out32bit[3] = (byte)((val & 0xFF000000) >> 24);
                                nextKey.SetValue(sValueName, out32bit, RegistryValueKind.Binary);
                            }
                            else if (type == RegistryValueKind.String)
                            {
                                // assume app that cares about this set it as a hex value.  I hope!
                                nextKey.SetValue(sValueName, "x" + unchecked((uint)Convert.ToInt64(value)).ToString("X8"));
                            }
                            #endregion // Legacy Support
                        }
                    }
                }

                // The key just opened or created becomes the parent of the next segment.
                previousKey = nextKey;
            }
            if (null != nextKey) nextKey.Close();
        }

        /// <summary>
        /// Delete the specified value from the given registry key.
        /// </summary>
        /// <param name="root">Registry key</param>
        /// <param name="sKey"> Subkeys seperated by either forward slashes or backslashes.  IF UNSURE, USE FORWARD SLASHES </param>
        /// <param name="sValueName"> Name of value to delete.  Required. </param>
        public static void Delete(Microsoft.Win32.RegistryKey root, string sKey, string sValueName)
        {
            // locate target key
            string[] sSubKeys = null;
            if (sKey.Contains("/"))
                sSubKeys = sKey.Split('/');
            else if (sKey.Contains("\\"))
                sSubKeys = sKey.Split('\\');

            if ((null == sSubKeys) || (0 == sSubKeys.Length))
                throw new exRegistryAccessException("Malformed registry key, use back or forward slashes for separating folders.");

            RegistryKey rKey = root;

            for (uint i = 0; i < sSubKeys.Length; ++i)
            {

                // descend thru sub-keys
                rKey = rKey.OpenSubKey(sSubKeys[i], true);

                // if we failed to locate the sub-key, throw an exRegistryAccessException
                if (null == rKey)
                    throw new exRegistryAccessException("Registry key does not exist.");

                // if this is the last key in the list, delete the value specified.
                if ((sSubKeys.Length - 1) == i)
                {
                    // Passing false means a value that is already absent is ignored, while a
                    // missing key still throws above.
                    rKey.DeleteValue(sValueName, false);
                }
            }
        }
    }

    #region Registry Exceptions
    /// <summary>
    /// Specifies that the key (or value) we're trying to read from does not exist.
    /// </summary>
    public class exRegistryAccessException : Exception
    {
        public exRegistryAccessException()
            : base()
        {

        }

        public exRegistryAccessException(string sMessage)
            : base(sMessage)
        {

        }

        public exRegistryAccessException(string sMessage, Exception InnerException)
            : base(sMessage, InnerException)
        {

        }

        /// <summary>
        /// This constructor lets the exception be rebuilt during deserialization.
        /// </summary>
        public exRegistryAccessException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
    #endregion Registry Exceptions

} // LORVIVIO.Base.Win32 namespace
