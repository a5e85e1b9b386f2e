using System;
using Microsoft.Win32;

namespace LORVIVIO.TechArt.Launcher
{
    /// <summary>
    /// Base description of one registry value to apply; the string fields let settings of different
    /// value types sit in one collection.
    /// </summary>
    public abstract class RegistrySetting
    {
        /// <summary>Indicates the registry key that will be taken into account when applying the registry setting</summary>
        public string KeyName { get; set; }

        /// <summary>Indicates the value that was in the registry before the registry settings were applied</summary>
        public string PreviousValue { get; set; }

        /// <summary>Indicates the root registry key over which the setting will be made</summary>
        public RegistryKey RootKey { get; set; }

        /// <summary>Indicates the type that the registry value should be checked for</summary>
        public string Type { get; set; }

        /// <summary>Indicates the value that will be assigned to the registry key</summary>
        public string Value { get; set; }

        /// <summary>Indicates the value name within the registry key that will be changed. If you want to keep the registry key's default value leave this property as an empty string.</summary>
        public string ValueName { get; set; }
    }

    /// <summary>
    /// Typed front end that turns a string, int or long into the string Value plus the matching
    /// registry type name.
    /// </summary>
    public class RegistrySetting<T> : RegistrySetting
    {
        public RegistrySetting(RegistryKey root, string keyName, string valueName, T value)
        {
          this.RootKey = root;
          this.KeyName = keyName;
          this.ValueName = valueName;
          // Value is stored as text from ToString, so an int of 1 becomes "1"; a null value of a
          // reference type throws here before the type check runs.
          this.Value = value.ToString();
          // Only string, int and long map to a registry type; any other T, including uint or bool,
          // throws NotSupportedException after the fields above are already set.
          if (typeof (T) == typeof (string))
            this.Type = "REG_SZ";
          else if (typeof (T) == typeof (int))
            this.Type = "REG_DWORD";
          else if (typeof (T) == typeof (long))
            this.Type = "REG_QWORD";
          else
            throw new NotSupportedException(typeof (T).FullName + " is not supported");
        }
    }
}
