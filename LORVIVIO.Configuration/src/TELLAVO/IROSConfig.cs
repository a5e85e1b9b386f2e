namespace LORVIVIO.Configuration.TELLAVO
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Online services (TELLAVO) configuration: where the global web services are, the game title
    /// and the user's login details for them.
    /// </summary>
    public interface IROSConfig
    {
        #region Properties
        /// <summary>
        /// Address that the global service URLs are relative to.
        /// </summary>
        Uri GlobalServiceBaseUri { get; }

        /// <summary>
        /// Global service URLs by service name (e.g. "ugc"), relative to
        /// <see cref="GlobalServiceBaseUri"/>.
        /// </summary>
        IDictionary<String, String> GlobalServiceUrls { get; }

        /// <summary>
        /// Title name the game is known by on the online services.
        /// </summary>
        String GameTitle { get; }

        /// <summary>
        /// Login user name; null when none is stored.
        /// </summary>
        String Username { get; }

        /// <summary>
        /// Login password; null when none is stored.
        /// </summary>
        String Password { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Forgets the stored user name and password.
        /// </summary>
        void ClearLoginDetails();

        /// <summary>
        /// Writes the user's settings to their local file.
        /// </summary>
        /// <param name="saveLoginDetails">Whether the user name and password are written too.</param>
        void Save(bool saveLoginDetails);
        #endregion // Methods
    } // IROSConfig
} // LORVIVIO.Configuration.TELLAVO
