/*
 * Gives read-only access to an AutodeskConfigurationBuildMinor. It locks the wrapped instance on
 * construction and reads its license server override through the interface getter, and ToEditable
 * hands back a separate deep copy.
 */
using System;

namespace LORVIVIO.TechArt.Launcher.Autodesk
{
    public class ReadOnlyAutodeskConfigurationBuildMinor : ReadOnlyConfigurationBuildMinor, IAutodeskConfigurationBuildMinor
    {
        #region  Constructors
        public ReadOnlyAutodeskConfigurationBuildMinor(AutodeskConfigurationBuildMinor autodeskConfigurationBuildMinor)
            : base(autodeskConfigurationBuildMinor)
        {
            // Locks the caller's own object, not a copy, after the base constructor has received
            // it.
            autodeskConfigurationBuildMinor.Lock();
            AutodeskConfigurationBuildMinor = autodeskConfigurationBuildMinor;
        }
        #endregion
        #region  IAutodeskConfigurationBuildMinor
        private AutodeskConfigurationBuildMinor AutodeskConfigurationBuildMinor { get; }

        public String LicenseServerOverride
        {
            // The cast selects the explicit interface getter, which returns the backing field.
            get { return (this.AutodeskConfigurationBuildMinor as IAutodeskConfigurationBuildMinor).LicenseServerOverride; }
        }
        #endregion // IAutodeskConfigurationBuildMinor

        #region  ReadOnlyAutodeskConfigurationBuildMinor: Extra Functionality
        public AutodeskConfigurationBuildMinor ToEditable()
        {
            // DeepCopy builds a new instance, so changes to it do not reach the locked original.
            return (this.AutodeskConfigurationBuildMinor.DeepCopy() as AutodeskConfigurationBuildMinor);
        }
        #endregion
    }

} // LORVIVIO.TechArt.Launcher.Autodesk namespace
