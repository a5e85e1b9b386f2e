namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// When implemented adds extra functionality to a settings page to give it a priority rating. This
    /// may be important when ordering pages or when detecting pages that provide similiar functionality.
    /// </summary>
    public interface IPrioritisedSettingsPage : ISettingsPage
    {
        #region Properties

        /// <summary>
        /// Gets a medium value that provides extra information on the priority of this settings
        /// page. The higher the value the more important the page is.
        /// </summary>
        int Priority { get; }

        #endregion Properties
    } // LORVIVIO.Editor.Controls.Settings.IPrioritisedSettingsPage {Interface}
} // LORVIVIO.Editor.Controls.Settings {Namespace}
