/*
 * Gives read-only access to an AutodeskConfigurationBuildMajor. It locks the wrapped instance on
 * construction and reads its product key through the interface getter, and ToEditable returns a
 * separate deep copy.
 */
using System;

namespace LORVIVIO.TechArt.Launcher.Autodesk
{
    public class ReadOnlyAutodeskConfigurationBuildMajor : ReadOnlyConfigurationBuildMajor, IAutodeskConfigurationBuildMajor
    {
        #region  Constructors
        public ReadOnlyAutodeskConfigurationBuildMajor(AutodeskConfigurationBuildMajor autodeskConfigurationBuildMajor)
            : base(autodeskConfigurationBuildMajor)
        {
            // The caller's object is locked in place, not copied, after the base constructor has
            // received it.
            autodeskConfigurationBuildMajor.Lock();
            AutodeskConfigurationBuildMajor = autodeskConfigurationBuildMajor;
        }
        #endregion
        #region  IAutodeskConfigurationBuildMajor
        private AutodeskConfigurationBuildMajor AutodeskConfigurationBuildMajor { get; }

        public String AdlmProductKey
        {
            // The cast selects the explicit interface getter, which returns the backing field.
            get { return (this.AutodeskConfigurationBuildMajor as IAutodeskConfigurationBuildMajor).AdlmProductKey; }
        }
        #endregion // IAutodeskConfigurationBuildMajor

        #region  ReadOnlyAutodeskConfigurationBuildMajor: Extra Functionality
        public AutodeskConfigurationBuildMajor ToEditable()
        {
            // Returns a new instance built by DeepCopy, so edits to it leave the locked original
            // untouched.
            return (this.AutodeskConfigurationBuildMajor.DeepCopy() as AutodeskConfigurationBuildMajor);
        }
        #endregion
    }

} // LORVIVIO.TechArt.Launcher.Autodesk namespace
