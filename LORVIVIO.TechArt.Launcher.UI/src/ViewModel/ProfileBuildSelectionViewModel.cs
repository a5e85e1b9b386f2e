using System.Linq;
using LORVIVIO.Editor.Controls.Settings;
using LORVIVIO.TechArt.UI;

namespace LORVIVIO.TechArt.Launcher.UI.ViewModel
{
    /// <summary>
    /// View-Model for the profile/build/options selection view.
    /// </summary>
    public class ProfileBuildSelectionViewModel : ViewModelBase
    {
        #region Fields

        private bool _keepLauncherVisible;
        private string _nativeArguments;
        private bool _perforceEnabled;
        private bool _fullBuildValidation;
        private ConfigurationBuildMajor _selectedBuildMajor;
        private ConfigurationBuildMinor _selectedBuildMinor;
        private ConfigurationProfile _selectedProfile;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Gets the configuration this selection data is being created for.
        /// </summary>
        public Configuration Configuration { get; set; }

        /// <summary>
        /// Gets the data for if a full build validation should be performed.
        /// </summary>
        public bool FullBuildValidation
        {
            get { return _fullBuildValidation; }
            set { SetProperty(ref _fullBuildValidation, value); }
        }

        /// <summary>
        /// Gets the data for if the launcher should stay visible after launching the game.
        /// </summary>
        public bool KeepLauncherVisible
        {
            get { return _keepLauncherVisible; }
            set { SetProperty(ref _keepLauncherVisible, value); }
        }

        public string Name { get; set; }

        /// <summary>
        /// Gets the native command line arguments to launch the game with.
        /// </summary>
        public string NativeArguments
        {
            get { return _nativeArguments; }
            set { SetProperty(ref _nativeArguments, value); }
        }

        /// <summary>
        /// Gets the data value that determines if the game should make use of perforce.
        /// </summary>
        public bool PerforceEnabled
        {
            get { return _perforceEnabled; }
            set { SetProperty(ref _perforceEnabled, value); }
        }

        /// <summary>
        /// Gets the currently selected build major branch.
        /// </summary>
        public ConfigurationBuildMajor SelectedBuildMajor
        {
            get { return _selectedBuildMajor; }
            set
            {
                if (SetProperty(ref _selectedBuildMajor, value))
                {
                    // Changing the major branch always resets the minor to the first minor in the
                    // new branch, or null if that branch has none, so a stale minor from another
                    // branch is never kept. This fires only when SetProperty reports a change, so
                    // setting the same major again leaves the current minor alone.
                    this.SelectedBuildMinor =
                        this.SelectedBuildMajor.BuildMinorList.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Gets the currently selected build minor branch.
        /// </summary>
        public ConfigurationBuildMinor SelectedBuildMinor
        {
            get { return _selectedBuildMinor; }
            set { SetProperty(ref _selectedBuildMinor, value); }
        }

        /// <summary>
        /// Gets the currently selected profile.
        /// </summary>
        public ConfigurationProfile SelectedProfile
        {
            get { return _selectedProfile; }
            set { SetProperty(ref _selectedProfile, value); }
        }

        /// <summary>
        /// Gets the value indicating if the startup process has been cancelled but entering
        /// incorrect environment data.
        /// </summary>
        public bool StartupCancelled { get; set; }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Loads the properties associated with this view-model using settings stored in the
        /// provided settings store.
        /// </summary>
        /// <param name="settingsStore">
        /// The settings store used to retrieve setting information relating to this view-model.
        /// </param>
        public void LoadSettings(ISettingsStore settingsStore)
        {
            // These three values are applied before the selections are resolved, and they do not
            // depend on the configuration.
            this.PerforceEnabled = settingsStore.GetSetting<bool>(SettingKeys.PerforceEnabled);
            this.KeepLauncherVisible = settingsStore.GetSetting<bool>(SettingKeys.KeepLauncherVisible);
            this.NativeArguments = settingsStore.GetSetting<string>(SettingKeys.NativeArguments);

            string selectedProfileId = settingsStore.GetSetting<string>(SettingKeys.SelectedProfileId);
            string selectedBuildMajorId = settingsStore.GetSetting<string>(SettingKeys.SelectedBuildMajorId);
            string selectedBuildMinorId = settingsStore.GetSetting<string>(SettingKeys.SelectedBuildMinorId);

            if (!string.IsNullOrEmpty(selectedProfileId))
            {
                // An id that matches no profile leaves SelectedProfile as it was, and the fallback
                // below then takes over whenever it is still null.
                foreach (ConfigurationProfile item in this.Configuration.AllProfiles)
                {
                    if (item.Id == selectedProfileId)
                    {
                        this.SelectedProfile = item;
                        break;
                    }
                }
            }

            // This covers both a missing stored id and a stored id that no longer matches a
            // profile in the configuration.
            if (this.SelectedProfile == null)
            {
                this.SelectedProfile = this.Configuration.ActiveProfile;
            }

            if (!string.IsNullOrEmpty(selectedBuildMajorId))
            {
                foreach (ConfigurationBuildMajor item in this.Configuration.BuildMajorList)
                {
                    if (item.Id == selectedBuildMajorId)
                    {
                        this.SelectedBuildMajor = item;
                        break;
                    }
                }
            }

            // The minor is set after the major here, because setting the major has already chosen
            // the first minor of that branch, and the active minor should override it. When a
            // stored major was found, the minor stays as the first minor of that branch unless the
            // lookup below finds the stored id.
            if (this.SelectedBuildMajor == null)
            {
                this.SelectedBuildMajor = this.Configuration.ActiveBuildMajor;
                this.SelectedBuildMinor = this.Configuration.ActiveBuildMinor;
            }

            // The stored minor is looked up only within the selected major's list, so a minor id
            // from a different branch is ignored. This lookup assumes SelectedBuildMajor is not
            // null by this point.
            if (!string.IsNullOrEmpty(selectedBuildMinorId))
            {
                foreach (ConfigurationBuildMinor item in this.SelectedBuildMajor.BuildMinorList)
                {
                    if (item.Id == selectedBuildMinorId)
                    {
                        this.SelectedBuildMinor = item;
                        // Returning here is the same as breaking, because this is the last step of
                        // the method.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the settings in the specified store using this view model.
        /// </summary>
        /// <param name="settingsStore">
        /// The settings store that the newly modified settings should be stored to.
        /// </param>
        public void UpdateSettings(ISettingsStore settingsStore)
        {
            // FullBuildValidation, Name and StartupCancelled are not written here, so they are not
            // restored between sessions.
            settingsStore.SetSetting(SettingKeys.PerforceEnabled, this.PerforceEnabled);
            settingsStore.SetSetting(SettingKeys.KeepLauncherVisible, this.KeepLauncherVisible);
            settingsStore.SetSetting(SettingKeys.NativeArguments, this.NativeArguments);
            // A missing selection is saved as an empty string. LoadSettings treats an empty id
            // like an absent one and falls back to the configuration's active values.
            settingsStore.SetSetting(
                SettingKeys.SelectedProfileId, this.SelectedProfile?.Id ?? string.Empty);
            settingsStore.SetSetting(
                SettingKeys.SelectedBuildMajorId, this.SelectedBuildMajor?.Id ?? string.Empty);
            settingsStore.SetSetting(
                SettingKeys.SelectedBuildMinorId, this.SelectedBuildMinor?.Id ?? string.Empty);
        }

        #endregion // Methods
    } // ProfileBuildSelectionViewModel
} // LORVIVIO.TechArt.Launcher.UI.ViewModel
