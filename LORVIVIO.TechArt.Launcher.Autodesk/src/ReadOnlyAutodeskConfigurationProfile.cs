/*
 * Wraps an AutodeskConfigurationProfile in a read-only view. Construction locks the wrapped
 * profile, and every property reads through the explicit IAutodeskConfigurationProfile members, so
 * the lists come back as the cached read-only proxies.
 */
using System.Collections.Generic;

using LORVIVIO.TechArt.Data;

namespace LORVIVIO.TechArt.Launcher.Autodesk
{
    public class ReadOnlyAutodeskConfigurationProfile :
        ReadOnlyConfigurationProfile,
        IAutodeskConfigurationProfile
    {
        public ReadOnlyAutodeskConfigurationProfile(
            AutodeskConfigurationProfile autodeskConfigurationProfile) :
            base(autodeskConfigurationProfile)
        {
            // The lock is applied to the caller's instance, not a copy, so the profile passed in
            // can no longer be edited afterwards.
            autodeskConfigurationProfile.Lock();
            AutodeskConfigurationProfile = autodeskConfigurationProfile;
        }

        private AutodeskConfigurationProfile AutodeskConfigurationProfile { get; }

        public string ProjectStartupScriptFilePath =>
            ((IAutodeskConfigurationProfile)AutodeskConfigurationProfile).ProjectStartupScriptFilePath;

        public string TechArtStartupScriptFilePath =>
            ((IAutodeskConfigurationProfile)AutodeskConfigurationProfile).TechArtStartupScriptFilePath;

        public string AssemblyPath =>
            ((IAutodeskConfigurationProfile)AutodeskConfigurationProfile).AssemblyPath;

        public string UserConfigurationPath =>
            ((IAutodeskConfigurationProfile)AutodeskConfigurationProfile).UserConfigurationPath;

        public IReadOnlyList<string> PropertyOverrideList =>
            ((IAutodeskConfigurationProfile)AutodeskConfigurationProfile).PropertyOverrideList;

        public IReadOnlyList<string> PluginPathList =>
            ((IAutodeskConfigurationProfile)AutodeskConfigurationProfile).PluginPathList;

        /// <summary>
        /// Editing goes through a deep copy; the wrapped locked profile itself is never handed out.
        /// </summary>
        public AutodeskConfigurationProfile ToEditable() => AutodeskConfigurationProfile.DeepCopy();
    }
} // LORVIVIO.TechArt.Launcher.Autodesk
