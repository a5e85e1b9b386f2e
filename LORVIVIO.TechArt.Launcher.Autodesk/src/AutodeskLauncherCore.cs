using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Launcher.Exceptions;

namespace LORVIVIO.TechArt.Launcher.Autodesk
{
    /// <summary>
    /// Core functionality for launching Autodesk applications.
    /// </summary>
    public abstract class AutodeskLauncherCore : LauncherBase
    {
        #region Properties

        public override string AppDeveloperFriendlyName { get; } = "Autodesk";

        public override string AppDeveloperName { get; } = "autodesk";

        /// <summary>
        /// These casts assume ValidateConfiguration has already confirmed the Autodesk-specific
        /// types; the major-list loop and the build check there guarantee the cast only for those
        /// two.
        /// </summary>
        protected AutodeskConfigurationBuildMajor ActiveBuildMajor => (AutodeskConfigurationBuildMajor) base.ActiveBuildMajor;

        protected AutodeskConfigurationProfile ActiveProfile => (AutodeskConfigurationProfile) base.ActiveProfile;

        protected AutodeskConfigurationBuild Build => (AutodeskConfigurationBuild) base.Build;

        protected override bool ClearPythonEnvironmentVariables => true;

        #endregion // Properties

        #region Function Overrides

        /// <summary>
        /// Get list of paths for Git Sync.
        /// </summary>
        protected override IReadOnlyCollection<string> GetBuildSyncPaths()
        {
            List<string> buildPaths = new List<string>(base.GetBuildSyncPaths());

            string adlmSharedDirectoryPath = Build.ResolveAdlmSharedDirectoryPath();
            if (!string.IsNullOrEmpty(adlmSharedDirectoryPath))
            {
                // The shared ADLM directory is synced only when it is configured; an empty path
                // adds nothing to the list.
                buildPaths.Add(Path.Combine(adlmSharedDirectoryPath, "..."));
            }

            return buildPaths;
        }

        /// <summary>
        /// Setup the environment before launch
        /// </summary>
        protected override void PreLaunch()
        {
            // The base setup runs first so the environment variables set below are added after
            // anything it prepares.
            base.PreLaunch();

            LogAndDisplayProgressMessage("Disabling desktop analytics.");
            DisableDesktopAnalytics();

            // Fail if the build major has no product key
            if (string.IsNullOrEmpty(ActiveBuildMajor.AdlmProductKey))
            {
                throw new PreLaunchException("Missing product key for major build");
            }
            // The product key is checked again here because ValidateConfiguration covers the
            // configured major list, while this reads whichever major is active at launch.
            base.Process.StartInfo.EnvironmentVariables[AppFriendlyName.ToUpper() + "_LICENSE"] = ActiveBuildMajor.AdlmProductKey;
            // Both variable names derive from the tool's friendly name, so a name of "Maya" gives
            // MAYA_LICENSE and MAYA_LICENSE_METHOD.
            base.Process.StartInfo.EnvironmentVariables[AppFriendlyName.ToUpper() + "_LICENSE_METHOD"] = Parameters.UseLocalLicence ? "standalone" : "network";
            
            if (Parameters.UseLocalLicence)
            {
                Log.Warning("Set to use local licence information and not obtain a network licence - should only be used in special cases.");
            }
            else 
            {
                // A minor build's licence server override always replaces ADSKFLEX_LICENSE_FILE;
                // without one, a value already present in the process environment is kept and the
                // default server is only a fallback.
                if ((ActiveBuildMinor is AutodeskConfigurationBuildMinor minor) && (!string.IsNullOrEmpty(minor.LicenseServerOverride)))
                {
                    Process.StartInfo.EnvironmentVariables["ADSKFLEX_LICENSE_FILE"] = minor.LicenseServerOverride;
                }
                else if (!Process.StartInfo.EnvironmentVariables.ContainsKey("ADSKFLEX_LICENSE_FILE"))
                {
                    Process.StartInfo.EnvironmentVariables["ADSKFLEX_LICENSE_FILE"] = "27000@license-server.example";
                }
                base.Process.StartInfo.EnvironmentVariables["AUTODESK_ADLM_THINCLIENT_ENV"] = Build.ResolveAdlmSettingsFilePath();
                // SHARED_DIRECTORY_PATH and APPDATA_DIRECTORY_PATH are set with the resolved paths
                // as they come, so an unconfigured shared directory is passed on as an empty or
                // null value rather than being skipped as in GetBuildSyncPaths.
                base.Process.StartInfo.EnvironmentVariables["SHARED_DIRECTORY_PATH"] = Build.ResolveAdlmSharedDirectoryPath();
                base.Process.StartInfo.EnvironmentVariables["APPDATA_DIRECTORY_PATH"] = Build.ResolveAdlmAppDataDirectoryPath();
            }
        }

        /// <summary>
        /// Validate the configuration
        /// </summary>
        protected override void ValidateConfiguration(Configuration launcherConfig)
        {
            base.ValidateConfiguration(launcherConfig);

            // Every other override casts Build to this type, so a build of any other type is
            // rejected here rather than failing later with an invalid cast.
            if (!(launcherConfig.Build is AutodeskConfigurationBuild build))
                throw new ConfigurationException("Build is not of type AutodeskConfigurationBuild");

            // Only the settings file and root directory paths are required; the shared and
            // app-data directories may be left unset.
            if (build.AdlmSettingsFilePath == null || build.RootDirectoryPath == null)
            {
                throw new ConfigurationException(
                    "Missing critical information from configuration file. Contact technical art for support.");
            }

            // Every major in the list must carry a product key, not just the active one, so a bad
            // entry fails validation even when it is not selected.
            foreach (ConfigurationBuildMajor major in launcherConfig.BuildMajorList)
            {
                if (!(major is AutodeskConfigurationBuildMajor adskMajor))
                    throw new ConfigurationException($"Build major with Id [{major.Id}] is not of type AutodeskConfigurationBuildMajor");

                if (string.IsNullOrEmpty(adskMajor.AdlmProductKey))
                {
                    throw new ConfigurationException(
                        $"AdlmProductKey is not set for major build with Id [{adskMajor.Id}]");
                }
            }
        }

        #endregion // Function Overrides

        #region Private Methods

        /// <summary>
        /// Registry settings to always force disable analytics on launch for desktop apps
        /// </summary>
        private void DisableDesktopAnalytics()
        {
            List<RegistrySetting> settings = new List<RegistrySetting>();

            // Analytics settings as of 2020
            string[] valueSettings = {
                "ADAOptIn",         // (int) autodesk analytics for user/current machine
                "MC3OptIn",         // (int) core analytics for general/all releases
                "MC3OptInBeta",     // (int) (date stored as string in %m%d%Y format) opt in beta / last remind date
                "MC3OptInPreview",  // (int) as with beta above for preview
                "MC3ParticipationType",     //  (int)
                "MC3ParticipationTypeBeta", // (int)
                "MC3ParticipationTypePreview", // (int)
                "NotificationRemindOn",     // (int) (date stored as string in &H%m%d%Y format) opt in notification remind on for release
                "NotificationRemindOnBeta", // (int)
                "NotificationRemindOnPreview", // (int)

            };
            // Register all value settings as zero (disable)
            foreach (string valueSetting in valueSettings)
            {
                settings.Add(new RegistrySetting<int>(Registry.CurrentUser, @"Software\Autodesk\MC3", valueSetting, 0));
            }

            // Reprompt analytics
            foreach (string valueSetting in new [] {
                "ADARePrompted",    // (int) whether to reprompt in autodesk analytics
                "MC3RePrompted"     // (int) whether to reprompt in core analytics
            })
            {
                // The reprompt flags are set to 1, not 0, unlike the opt-in values, which are all
                // forced to zero.
                settings.Add(new RegistrySetting<int>(Registry.CurrentUser, @"Software\Autodesk\MC3", valueSetting, 1));
            }

            // From the wiki enterprise admins can modify the following keys for global (pc wide) instances
            // https://help.autodesk.com/view/ARNOVA/2021/ENU/?guid=GUID-F26A3FDC-4EA4-4777-802A-DAF5B92B70A2
            // Local Machine keys
            foreach (string valueSetting in new[] {
                "HKLMADAOptIn",     // (int) autodesk analytics for global settings not user/current machine
                "MC3Enabled"        // (int) master disable for all analytics
            })
            {
                // These two values live under LocalMachine and apply to every user of the machine,
                // unlike the CurrentUser values above.
                settings.Add(new RegistrySetting<int>(Registry.LocalMachine, @"Software\Autodesk\MC3", valueSetting, 0));
            }
            
            // A non-zero return code is only logged, so failing to write these keys, for example
            // under HKLM without enough rights, never stops the launch.
            int returnCode = SetRegistryValues(settings.ToArray(), false);
            if (returnCode != 0)
            {
                Log.Error($"Failed to disable Autodesk Desktop Analytics, exit code {returnCode}");
            }
            else
            {
                Log.Message($"Disabled Autodesk Desktop Analytics");
            }
        }
        #endregion // Private Methods
    }
}
