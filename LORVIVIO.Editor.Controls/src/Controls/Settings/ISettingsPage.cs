using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// When implemented represents a settings page that is to be displayed in the
    /// <see cref="SettingsWindow" />.
    /// </summary>
    public interface ISettingsPage
    {
        #region Properties

        /// <summary>
        /// Gets the full path to the category this settings page should appear in.
        /// </summary>
        string CategoryPath { get; }

        /// <summary>
        /// Gets the user control instance that will be displayed on the settings page.
        /// </summary>
        UserControl Control { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Called when the apply settings command is executed. This method applies the settings
        /// to the specified settings store.
        /// </summary>
        /// <param name="store">
        /// The settings store to apply the settings to.
        /// </param>
        void ApplySettings(ISettingsStore store);

        /// <summary>
        /// Called when the <see cref="Control" /> and <see cref="CategoryPath" /> have been set. This
        /// method should initialise the user control to display the settings contained within the
        /// specified settings store.
        /// </summary>
        /// <param name="store">
        /// The settings store containing the settings that should be bound to the user control.
        /// </param>
        void BindSettings(ISettingsStore store);

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Settings.ISettingsPage {Interface}
} // LORVIVIO.Editor.Controls.Settings {Namespace}
