using System.Collections.Generic;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Launcher.Autodesk
{
    /// <summary>
    /// Autodesk specific build information.
    /// </summary>
    public interface IAutodeskConfigurationBuild : IConfigurationBuild, IHashable128Bit
    {
        /// <summary>
        /// Path to Autodesk Desktop Licensing Manager (ADLM) settings XML file.
        /// </summary>
        string AdlmSettingsFilePath { get; }

        /// <summary>
        /// Path to ADLM shared directory.
        /// </summary>
        string AdlmSharedDirectoryPath { get; }

        /// <summary>
        /// Path to application data directory.
        /// </summary>
        string AdlmAppDataDirectoryPath { get; }
    }

    /// <summary>
    /// Autodesk specific major build information.
    /// </summary>
    public interface IAutodeskConfigurationBuildMajor : IConfigurationBuildMajor, IHashable128Bit
    {
        /// <summary>
        /// Autodesk Desktop Licensing Manager (ADLM) product key.
        /// </summary>
        string AdlmProductKey { get; }
    }

    /// <summary>
    /// Autodesk specific minor build information.
    /// </summary>
    public interface IAutodeskConfigurationBuildMinor : IConfigurationBuildMinor, IHashable128Bit
    {
        /// <summary>
        /// Autodesk Desktop Licensing Manager (ADLM) license server.
        /// </summary>
        string LicenseServerOverride { get; }
    }

    /// <summary>
    /// Autodesk specific profile.
    /// </summary>
    public interface IAutodeskConfigurationProfile : IConfigurationProfile, IHashable128Bit
    {
        /// <summary>
        /// Project startup script file path.
        /// </summary>
        string ProjectStartupScriptFilePath { get; }

        /// <summary>
        /// Tech art startup script file path.
        /// </summary>
        string TechArtStartupScriptFilePath { get; }

        /// <summary>
        /// Assembly path.
        /// </summary>
        string AssemblyPath { get; }

        /// <summary>
        /// User configuration file path.
        /// </summary>
        string UserConfigurationPath { get; }

        /// <summary>
        /// User property override list
        /// </summary>
        IReadOnlyList<string> PropertyOverrideList { get; }

        /// <summary>
        /// User plugin path list
        /// </summary>
        IReadOnlyList<string> PluginPathList { get; }
    }
}
