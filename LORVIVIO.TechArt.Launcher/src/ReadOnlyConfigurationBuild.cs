/*
 * Gives a read-only view over a ConfigurationBuild that holds four path strings. The constructor
 * locks the given object and keeps it. Each getter forwards to the matching IConfigurationBuild
 * member of that locked instance, so values are read on demand rather than copied. ToEditable
 * returns a DeepCopy of the wrapped object for callers that need to change the paths.
 */
using System;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Launcher
{
    #region Read-Only Class
    /// <summary>
    /// Read-only class for ConfigurationBuild.
    /// </summary>
    public class ReadOnlyConfigurationBuild :
        ReadOnlyDataObject,
        IConfigurationBuild,
        IHashable128Bit
    {
        #region Constructors
        /// <summary>
        /// Initialise an instance of the class given an editable object.
        /// </summary>
        /// <param name="configurationBuild">Editable object to make read-only.</param>
        public ReadOnlyConfigurationBuild(ConfigurationBuild configurationBuild)
            : base(configurationBuild)
        {
            // Locking comes before storing and acts on the caller's instance itself, so any other
            // holder of that reference shares the locked state.
            configurationBuild.Lock();
            this.ConfigurationBuild = configurationBuild;
        }
        #endregion // Constructors

        #region Property Accessors
        /// <summary>
        /// This is private and get-only, so the wrapped build can be reached only through the
        /// getters below.
        /// </summary>
        private ConfigurationBuild ConfigurationBuild { get; }
        #endregion // Property Accessors

        #region IConfigurationBuild Implementation
        public String RootDirectoryPath
        {
            // Each path getter goes through the IConfigurationBuild cast, so only the interface's
            // members are reachable from this class.
            get { return ((IConfigurationBuild)this.ConfigurationBuild).RootDirectoryPath; }
        }

        public String WorkingDirectoryPath
        {
            get { return ((IConfigurationBuild)this.ConfigurationBuild).WorkingDirectoryPath; }
        }

        public String ExecutableFilePath
        {
            get { return ((IConfigurationBuild)this.ConfigurationBuild).ExecutableFilePath; }
        }

        public String AppDataLocalDirectoryPath
        {
            get { return ((IConfigurationBuild)this.ConfigurationBuild).AppDataLocalDirectoryPath; }
        }
        #endregion // IConfigurationBuild Implementation

        #region Methods
        /// <summary>
        /// Create an editable instance of this object based on state.
        /// </summary>
        /// <returns>Editable instance.</returns>
        public ConfigurationBuild ToEditable()
        {
            // Callers that need to change paths get this copy, because the wrapped instance was
            // locked in the constructor.
            return (this.ConfigurationBuild.DeepCopy() as ConfigurationBuild);
        }
        #endregion Methods
    } // ReadOnlyConfigurationBuild
    #endregion // Read-Only Class
} // LORVIVIO.TechArt.Launcher namespace
