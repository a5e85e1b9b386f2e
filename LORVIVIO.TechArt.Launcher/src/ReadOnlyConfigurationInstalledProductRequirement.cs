/*
 * Read-only view of a ConfigurationInstalledProductRequirement that exposes its Name, RegexName
 * and RegexVersion strings. The constructor locks the supplied object and keeps that instance.
 * Each getter reads through an IConfigurationInstalledProductRequirement cast. ToEditable hands
 * back a DeepCopy when a modifiable object is needed. Nothing is copied at construction, so each
 * read reflects the wrapped object's current values rather than a snapshot.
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
    /// Read-only class for ConfigurationInstalledProductRequirement.
    /// </summary>
    public class ReadOnlyConfigurationInstalledProductRequirement :
        ReadOnlyDataObject,
        IConfigurationInstalledProductRequirement,
        IHashable128Bit
    {
        #region Constructors
        /// <summary>
        /// Initialise an instance of the class given an editable object.
        /// </summary>
        /// <param name="configurationInstalledProductRequirement">Editable object to make read-only.</param>
        public ReadOnlyConfigurationInstalledProductRequirement(ConfigurationInstalledProductRequirement configurationInstalledProductRequirement)
            : base(configurationInstalledProductRequirement)
        {
            // The object the caller passed is locked, not a copy of it, and it is locked before it
            // is stored, so the view never keeps an unlocked instance.
            configurationInstalledProductRequirement.Lock();
            this.ConfigurationInstalledProductRequirement = configurationInstalledProductRequirement;
        }
        #endregion // Constructors

        #region Property Accessors
        /// <summary>
        /// This is private and get-only, so the wrapped requirement cannot be replaced or reached
        /// from outside after construction.
        /// </summary>
        private ConfigurationInstalledProductRequirement ConfigurationInstalledProductRequirement { get; }
        #endregion // Property Accessors

        #region IConfigurationInstalledProductRequirement Implementation
        public String Name
        {
            // Every getter goes through the interface cast, so only the members declared on
            // IConfigurationInstalledProductRequirement are read.
            get { return ((IConfigurationInstalledProductRequirement)this.ConfigurationInstalledProductRequirement).Name; }
        }

        public String RegexName
        {
            // This returns the stored string as is. The view does not compile it or check that it
            // is a valid pattern.
            get { return ((IConfigurationInstalledProductRequirement)this.ConfigurationInstalledProductRequirement).RegexName; }
        }

        public String RegexVersion
        {
            get { return ((IConfigurationInstalledProductRequirement)this.ConfigurationInstalledProductRequirement).RegexVersion; }
        }
        #endregion // IConfigurationInstalledProductRequirement Implementation

        #region Methods
        /// <summary>
        /// Create an editable instance of this object based on state.
        /// </summary>
        /// <returns>Editable instance.</returns>
        public ConfigurationInstalledProductRequirement ToEditable()
        {
            // Callers that need to edit the requirement get this copy, while the wrapped instance
            // stays locked inside the view.
            return (this.ConfigurationInstalledProductRequirement.DeepCopy() as ConfigurationInstalledProductRequirement);
        }
        #endregion Methods
    } // ReadOnlyConfigurationInstalledProductRequirement
    #endregion // Read-Only Class
} // LORVIVIO.TechArt.Launcher namespace
