using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// Represents a unique key for identifying a setting in the app wide settings store.
    /// </summary>
    public struct SettingStoreKey
    {
        #region Private Member Data
        /// <summary>
        /// Private field for the <see cref="GroupId"/> property.
        /// </summary>
        private readonly Guid _groupId;

        /// <summary>
        /// Private field for the <see cref="Name"/> property.
        /// </summary>
        private readonly string _name;
        #endregion

        #region Constructor
        public SettingStoreKey(Guid groupId, string name)
        {
            // Null, empty and whitespace-only names are rejected before the pattern check, so
            // Regex.IsMatch never receives null.
            if (String.IsNullOrWhiteSpace(name) || !Regex.IsMatch(name, @"[a-zA-Z]{1}[0-9a-zA-Z_]*"))
            {
                throw new ArgumentException(@"Setting name needs to be of the form [a-zA-Z]{1}[0-9a-zA-Z_]*");
            }

            _groupId = groupId;
            _name = name;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the unique guid to the store group containing the associated setting.
        /// </summary>
        public Guid GroupId
        {
            get { return _groupId; }
        }
        /// <summary>
        /// Gets the name of the setting this key represents within the store.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }
        #endregion

        #region Operator Overriding Methods
        /// <summary>
        /// Delegates to Equals, so both operators follow its case-insensitive name rule.
        /// </summary>
        public static bool operator ==(SettingStoreKey key1, SettingStoreKey key2)
        {
            return key1.Equals(key2);
        }

        public static bool operator !=(SettingStoreKey key1, SettingStoreKey key2)
        {
            return !key1.Equals(key2);
        }
        #endregion

        #region Equality Overriding Methods
        public override bool Equals(object obj)
        {
            // Null and values of any other type are never equal to a key.
            if (!(obj is SettingStoreKey))
            {
                return false;
            }

            return Equals((SettingStoreKey)obj);
        }

        public bool Equals(SettingStoreKey other)
        {
            return EqualGroupId(other) && EqualName(other);
        }

        /// <summary>
        /// Hashes the name with the same case-insensitive comparer EqualName uses, so keys that
        /// differ only in letter case hash alike. A default-constructed key has a null name and
        /// hashes to its group's hash alone.
        /// </summary>
        public override int GetHashCode()
        {
            // This shouldn't ever be set to blank so it is ok to refered to the internal
            // field instead of the public property
            return _groupId.GetHashCode() ^ (_name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_name));
        }

        public override string ToString()
        {
            return "[" + _groupId.ToString() + " : " + _name.ToString() + "]";
        }
        #endregion

        #region Private Methods
        private bool EqualGroupId(SettingStoreKey other)
        {
            return EqualityComparer<Guid>.Default.Equals(_groupId, other._groupId);
        }

        /// <summary>
        /// Ordinal and case-insensitive, so "FontSize" and "fontsize" in the same group are the
        /// same key.
        /// </summary>
        private bool EqualName(SettingStoreKey other)
        {
            return String.Equals(_name, other._name, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Settings.SettingStoreKey {Struct}
}
