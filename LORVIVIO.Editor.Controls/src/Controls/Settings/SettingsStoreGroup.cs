using System;
using System.Collections.Generic;

namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// Represents a settings group stored within a settings store.
    /// </summary>
    internal class SettingsStoreGroup
    {
        #region Fields

        /// <summary>
        /// The group id that all of the settings in this group are stored in.
        /// </summary>
        private readonly Guid _id;

        /// <summary>
        /// The list of setting values that together make up this setting group.
        /// </summary>
        private readonly List<GroupSetting> _groupSettings;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsStoreGroup"/> class.
        /// </summary>
        /// <param name="id">
        /// The group id that all of the settings stored within this group relate to.
        /// </param>
        public SettingsStoreGroup(Guid id)
        {
            // The id is fixed for the life of the group; every setting added to it is keyed under
            // this id.
            _id = id;
            // Starts empty; ProcessGroup fills it after the id parses, so a group that fails to
            // parse never reaches the store.
            _groupSettings = new List<GroupSetting>();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the group id that all of the settings in this group are stored in.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets the collection of settings that together make up this setting group.
        /// </summary>
        public IList<GroupSetting> GroupSettings
        {
            // This is the live list, not a copy, so callers that add to it change the group
            // directly.
            get { return _groupSettings; }
        }

        #endregion Properties
    } // LORVIVIO.Editor.Controls.Settings.SettingsStoreGroup {Class}
} // LORVIVIO.Editor.Controls.Settings {Namespace}
