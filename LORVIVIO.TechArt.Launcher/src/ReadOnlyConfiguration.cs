/*
 * Wraps an editable Configuration in a view that exposes only the IConfiguration members. The
 * constructor locks the object it is given and keeps that same instance. Nothing is copied at
 * construction, so every getter reads the wrapped object's current value through an IConfiguration
 * cast. ToEditable is the route back to a modifiable object: it returns the result of DeepCopy
 * instead of the wrapped instance, which stays locked and owned by this view.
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
    /// Read-only class for Configuration.
    /// </summary>
    public class ReadOnlyConfiguration :
        ReadOnlyDataObject,
        IConfiguration,
        IHashable128Bit
    {
        #region Constructors
        /// <summary>
        /// Initialise an instance of the class given an editable object.
        /// </summary>
        /// <param name="configuration">Editable object to make read-only.</param>
        public ReadOnlyConfiguration(Configuration configuration)
            : base(configuration)
        {
            // This locks the caller's own object, not a copy, so the caller's reference is
            // affected too. Locking happens before the instance is stored, so the view never holds
            // an unlocked object.
            configuration.Lock();
            this.Configuration = configuration;
        }
        #endregion // Constructors

        #region Property Accessors
        /// <summary>
        /// This is the only reference to the wrapped data. It is private and get-only, so nothing
        /// outside this class can swap it or reach the editable object through it.
        /// </summary>
        private Configuration Configuration { get; }
        #endregion // Property Accessors

        #region IConfiguration Implementation
        public String DbServerName
        {
            // Each getter forwards on every call, so a value is read when asked for rather than
            // captured when the view was built.
            get { return ((IConfiguration)this.Configuration).DbServerName; }
        }

        public String DbUserName
        {
            get { return ((IConfiguration)this.Configuration).DbUserName; }
        }

        public String DbPassword
        {
            get { return ((IConfiguration)this.Configuration).DbPassword; }
        }

        public String ActiveProfileId
        {
            get { return ((IConfiguration)this.Configuration).ActiveProfileId; }
        }

        public IConfigurationBuild Build
        {
            get { return ((IConfiguration)this.Configuration).Build; }
        }

        /// <summary>
        /// Reading through the IConfiguration cast means callers get the interface's IReadOnlyList
        /// type, never a list type meant for editing.
        /// </summary>
        public IReadOnlyList<String> CrashReportMailRecipentList
        {
            get { return ((IConfiguration)this.Configuration).CrashReportMailRecipentList; }
        }

        public IReadOnlyList<IConfigurationBuildMajor> BuildMajorList
        {
            get { return ((IConfiguration)this.Configuration).BuildMajorList; }
        }

        public IReadOnlyList<IConfigurationProfile> ProfileList
        {
            get { return ((IConfiguration)this.Configuration).ProfileList; }
        }
        #endregion // IConfiguration Implementation

        #region Methods
        /// <summary>
        /// Create an editable instance of this object based on state.
        /// </summary>
        /// <returns>Editable instance.</returns>
        public Configuration ToEditable()
        {
            // This hands out the DeepCopy result rather than the wrapped instance, which stays
            // locked inside this view.
            return (this.Configuration.DeepCopy() as Configuration);
        }
        #endregion Methods
    } // ReadOnlyConfiguration
    #endregion // Read-Only Class
} // LORVIVIO.TechArt.Launcher namespace
