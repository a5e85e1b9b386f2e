/*
 * Presents a ConfigurationBuildMajor only through IConfigurationBuildMajor. The constructor locks
 * the wrapped object. After that, its Id and list setters throw ObjectLockedException, and the Id
 * and both lists are also locked through their controllers. The instance is then kept and read on
 * each access. ToEditable deep-copies it back into a new ConfigurationBuildMajor.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Launcher
{
    #region Read-Only Class
    /// <summary>
    /// Read-only class for ConfigurationBuildMajor.
    /// </summary>
    public class ReadOnlyConfigurationBuildMajor :
        ReadOnlyDataObject,
        IConfigurationBuildMajor,
        IHashable128Bit
    {
        #region Constructors
        /// <summary>
        /// Initialise an instance of the class given an editable object.
        /// </summary>
        /// <param name="configurationBuildMajor">Editable object to make read-only.</param>
        public ReadOnlyConfigurationBuildMajor(ConfigurationBuildMajor configurationBuildMajor)
            : base(configurationBuildMajor)
        {
            // The passed object is locked in place, so the caller's own reference can no longer
            // set Id or replace either list.
            configurationBuildMajor.Lock();
            this.ConfigurationBuildMajor = configurationBuildMajor;
        }
        #endregion // Constructors

        #region Property Accessors
        private ConfigurationBuildMajor ConfigurationBuildMajor { get; }
        #endregion // Property Accessors

        #region IConfigurationBuildMajor Implementation
        public String Id
        {
            get { return ((IConfigurationBuildMajor)this.ConfigurationBuildMajor).Id; }
        }

        public IReadOnlyList<IConfigurationBuildMinor> BuildMinorList
        {
            // The cast reaches the explicit interface member. That member returns the read-only
            // proxy made by AsReadOnly when the list was assigned, not the LockableList itself.
            get { return ((IConfigurationBuildMajor)this.ConfigurationBuildMajor).BuildMinorList; }
        }

        public IReadOnlyList<IConfigurationInstalledProductRequirement> InstalledProductRequirementList
        {
            // This uses the same proxy route as the minor list. The proxy is rebuilt in the list
            // setter whenever a different list reference is assigned.
            get { return ((IConfigurationBuildMajor)this.ConfigurationBuildMajor).InstalledProductRequirementList; }
        }
        #endregion // IConfigurationBuildMajor Implementation

        #region Methods
        /// <summary>
        /// Create an editable instance of this object based on state.
        /// </summary>
        /// <returns>Editable instance.</returns>
        public ConfigurationBuildMajor ToEditable()
        {
            // DeepCopy builds a new ConfigurationBuildMajor and fills Id and both lists through
            // their controllers' DeepCopy, so the result is a different object from the locked
            // one.
            return (this.ConfigurationBuildMajor.DeepCopy() as ConfigurationBuildMajor);
        }
        #endregion Methods
    } // ReadOnlyConfigurationBuildMajor
    #endregion // Read-Only Class
} // LORVIVIO.TechArt.Launcher namespace
