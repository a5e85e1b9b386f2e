/*
 * Wraps a ConfigurationProfile as a read-only view that exposes the IConfigurationProfile members.
 * The constructor locks the given profile and keeps that same instance, so each property reads
 * straight through to it rather than from a snapshot. Edits go through ToEditable, which returns a
 * separate deep copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Launcher
{
    public class ReadOnlyConfigurationProfile : ReadOnlyDataObject, IConfigurationProfile, IHashable128Bit
    {
        #region Constructor(s)
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configurationProfile">ConfigurationProfile to copy properties from.</param>
        public ReadOnlyConfigurationProfile(ConfigurationProfile configurationProfile)
            : base(configurationProfile)
        {
            // The lock is applied to the caller's own object, so the caller's reference is locked
            // as well after construction. Because this runs after base(...), the base constructor
            // sees the profile before it is locked.
            configurationProfile.Lock();
            this.ConfigurationProfile = configurationProfile;
        }

        #endregion //Constructor(s)

        #region Properties

        /// <summary>
        /// Holds the wrapped instance itself; nothing in this class copies its values.
        /// </summary>
        private ConfigurationProfile ConfigurationProfile { get; }
        
        public String Id
        {
            // The cast reaches the interface implementation, which a class may implement
            // explicitly, separately from its public members.
            get { return ((IConfigurationProfile)this.ConfigurationProfile).Id; }
        }

        public String ActiveBuildMajorId
        {
            get { return ((IConfigurationProfile)this.ConfigurationProfile).ActiveBuildMajorId; }
        }

        public String ActiveBuildMinorId
        {
            get { return ((IConfigurationProfile)this.ConfigurationProfile).ActiveBuildMinorId; }
        }

        public String ExecutableFileNameOverride
        {
            get { return ((IConfigurationProfile)this.ConfigurationProfile).ExecutableFileNameOverride; }
        }

        public Boolean Selectable
        {
            get { return ((IConfigurationProfile)this.ConfigurationProfile).Selectable; }
        }

        public IReadOnlyList<String> DependencySyncList
        {
            get { return ((IConfigurationProfile)this.ConfigurationProfile).DependencySyncList; }
        }

        public IReadOnlyList<IConfigurationInstalledProductRequirement> InstalledProductRequirementList
        {
            get { return ((IConfigurationProfile)this.ConfigurationProfile).InstalledProductRequirementList; }
        }

        public IReadOnlyList<String> RequiredP4Depots
        {
            get { return ((IConfigurationProfile)this.ConfigurationProfile).RequiredP4Depots; }
        }

        public IReadOnlyList<IConfigurationProfile> SubProfileList
        {
            get { return ((IConfigurationProfile)this.ConfigurationProfile).SubProfileList; }
        }

        public IReadOnlyDictionary<String, String> EnvironmentVariables
        {
            get { return ((IConfigurationProfile)this.ConfigurationProfile).EnvironmentVariables; }
        }

        #endregion // Properties

        #region Conversion Methods

        /// <summary>
        /// Returns a deep copy of the read only object as a new editable variant
        /// </summary>
        public ConfigurationProfile ToEditable()
        {
            // Deep copying leaves the locked, wrapped profile untouched, so changes made to the
            // returned object do not show through this view.
            return this.ConfigurationProfile.DeepCopy();
        }

        #endregion // Conversion Methods
    }
}
