namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// The links an application offers its users from the help menu.
    /// </summary>
    public interface IApplicationConfig
    {
        /// <summary>
        /// Gets the address of the application's help pages; null or empty for none.
        /// </summary>
        string HelpLink { get; }

        /// <summary>
        /// Gets the address of the application's release notes; null or empty for none.
        /// </summary>
        string ReleaseNotesLink { get; }

        /// <summary>
        /// Gets the address of the application's usage statistics; null or empty for none.
        /// </summary>
        string TelemetryLink { get; }
    } // LORVIVIO.Editor.Controls.IApplicationConfig {Interface}
} // LORVIVIO.Editor.Controls {Namespace}
