/*
 * Exposes an AutodeskConfigurationBuild through IAutodeskConfigurationBuild without setters. It
 * locks the wrapped instance and reads its three paths through the interface getters, and
 * ToEditable returns a separate deep copy for making changes.
 */
using System;

namespace LORVIVIO.TechArt.Launcher.Autodesk
{
    public class ReadOnlyAutodeskConfigurationBuild : ReadOnlyConfigurationBuild, IAutodeskConfigurationBuild
    {
        #region  Constructors
        public ReadOnlyAutodeskConfigurationBuild(AutodeskConfigurationBuild autodeskConfigurationBuild)
            : base(autodeskConfigurationBuild)
        {
            // The passed object is locked in place, not copied; the base constructor has already
            // received the same object.
            autodeskConfigurationBuild.Lock();
            AutodeskConfigurationBuild = autodeskConfigurationBuild;
        }
        #endregion
        #region  IAutodeskConfigurationBuild
        private AutodeskConfigurationBuild AutodeskConfigurationBuild { get; }

        public String AdlmSettingsFilePath
        {
            // The cast to the interface selects the explicit getter, which reads the backing field
            // directly.
            get { return (this.AutodeskConfigurationBuild as IAutodeskConfigurationBuild).AdlmSettingsFilePath; }
        }

        public String AdlmSharedDirectoryPath
        {
            get { return (this.AutodeskConfigurationBuild as IAutodeskConfigurationBuild).AdlmSharedDirectoryPath; }
        }

        public String AdlmAppDataDirectoryPath
        {
            get { return (this.AutodeskConfigurationBuild as IAutodeskConfigurationBuild).AdlmAppDataDirectoryPath; }
        }
        #endregion // IAutodeskConfigurationBuild

        #region  ReadOnlyAutodeskConfigurationBuild: Extra Functionality
        public AutodeskConfigurationBuild ToEditable()
        {
            // DeepCopy builds a new instance, so changes made to the result do not reach the
            // wrapped, locked object.
            return (this.AutodeskConfigurationBuild.DeepCopy() as AutodeskConfigurationBuild);
        }
        #endregion
    }

} // LORVIVIO.TechArt.Launcher.Autodesk namespace
