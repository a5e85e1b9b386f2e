using System;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Launcher
{
    #region Read-Only Class
    /// <summary>
    /// Read-only class for ConfigurationBuildMinor.
    /// </summary>
    public class ReadOnlyConfigurationBuildMinor :
        ReadOnlyDataObject,
        IConfigurationBuildMinor,
        IHashable128Bit
    {
        #region Constructors
        /// <summary>
        /// Initialise an instance of the class given an editable object.
        /// </summary>
        /// <param name="configurationBuildMinor">Editable object to make read-only.</param>
        public ReadOnlyConfigurationBuildMinor(ConfigurationBuildMinor configurationBuildMinor)
            : base(configurationBuildMinor)
        {
            configurationBuildMinor.Lock();
            this.ConfigurationBuildMinor = configurationBuildMinor;
        }
        #endregion // Constructors

        #region Property Accessors
        private ConfigurationBuildMinor ConfigurationBuildMinor { get; }
        #endregion // Property Accessors

        #region IConfigurationBuildMinor Implementation
        public String Id
        {
            get { return ((IConfigurationBuildMinor)this.ConfigurationBuildMinor).Id; }
        }

        public String FriendlyName
        {
            get { return ((IConfigurationBuildMinor)this.ConfigurationBuildMinor).FriendlyName; }
        }
        #endregion // IConfigurationBuildMinor Implementation

        #region Methods
        /// <summary>
        /// Create an editable instance of this object based on state.
        /// </summary>
        /// <returns>Editable instance.</returns>
        public ConfigurationBuildMinor ToEditable()
        {
            return (this.ConfigurationBuildMinor.DeepCopy() as ConfigurationBuildMinor);
        }
        #endregion Methods
    } // ReadOnlyConfigurationBuildMinor
    #endregion // Read-Only Class
} // LORVIVIO.TechArt.Launcher namespace
