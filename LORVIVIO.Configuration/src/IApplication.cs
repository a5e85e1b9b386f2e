namespace LORVIVIO.Configuration
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using LORVIVIO.Configuration.Sources;

    /// <summary>
    /// A tool application, as configured by its file in the tools config Applications
    /// directory.
    /// </summary>
    public interface IApplication
    {
        #region Properties
        /// <summary>
        /// Application name (the name of its configuration file).
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Full path to the application executable.
        /// </summary>
        string ExecutablePath { get; }

        /// <summary>
        /// Arguments used when the application is launched without any.
        /// </summary>
        string DefaultArguments { get; }

        /// <summary>
        /// Help link (may be null).
        /// </summary>
        string HelpLink { get; }

        /// <summary>
        /// File extensions the application handles.
        /// </summary>
        IReadOnlyCollection<IFileExtension> FileExtensions { get; }

        /// <summary>
        /// Where the application is installed from.
        /// </summary>
        IEnumerable<IApplicationSource> Sources { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Launch the application with the specified arguments.
        /// </summary>
        Process LaunchApplication(string arguments);
        #endregion // Methods
    } // IApplication
} // LORVIVIO.Configuration
