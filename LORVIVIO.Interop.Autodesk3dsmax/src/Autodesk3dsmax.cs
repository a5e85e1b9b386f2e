/*
 * Locates 3ds Max installations and per-user settings through the Windows registry, and edits the
 * INI files that hold their plug-in and directory paths. Each lookup starts from a MaxVersion and
 * a bitness flag. The version's registry key and user config path come from its enum attributes
 * and select HKLM and HKCU keys in the matching registry view. GetConfigDirectory turns these into
 * a language folder, which the INI filename helpers and the plug-in config copier build on. INI
 * edits all follow the same steps: load the file, change keys in the "Directories" section, then
 * save. Failures inside the try blocks are wrapped in Autodesk3dsmaxException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using LORVIVIO.Base.IO;

namespace LORVIVIO.Interop.Autodesk3dsmax
{
    public static class Autodesk3dsmax
    {
        #region Constants
        private static readonly String MAX_EXE = "3dsmax.exe";
        private static readonly String DIRECTORIES_SECTION = "Directories";
        private static readonly String MAX_REGISTRY_LANG_KEYNAME = "CurrentLanguage";
        private static readonly String CONFIG_DIRNAME = "plugcfg";
        /// <summary>
        /// Lookups go through Path.GetExtension, so the stored extensions include the dot, and the
        /// default HashSet comparer is case-sensitive: "scene.max" matches but "scene.MAX" does
        /// not.
        /// </summary>
        private static readonly ISet<String> EXTENSIONS = new HashSet<String>() { ".max" };
        private static readonly ISet<string> CONTAINER_EXTENSIONS = new HashSet<String>() { ".maxc" };
        #endregion

        #region Registry Methods
        /// <summary>
        /// True if any version other than None has an install path in either the 64-bit or 32-bit
        /// view. None is skipped because it has no RegistryKey attribute, and the lookup would
        /// throw ArgumentException for it.
        /// </summary>
        public static bool IsInstalled()
        {
            bool isInstalled = false;
            IEnumerable<MaxVersion> versions = ((MaxVersion[])Enum.GetValues(typeof(MaxVersion))).Cast<MaxVersion>();
            foreach (MaxVersion ver in versions)
            {
                if (MaxVersion.None == ver)
                    continue;

                isInstalled |= (IsVersionInstalled(ver, true) || IsVersionInstalled(ver, false));
            }
            return (isInstalled);
        }

        /// <summary>
        /// Installed means only that an Installdir value exists and is not empty or whitespace; the
        /// executable itself is not checked.
        /// </summary>
        public static bool IsVersionInstalled(MaxVersion version, bool is64bit)
        {
            String path = GetInstallPath(version, is64bit);
            return (!String.IsNullOrWhiteSpace(path));
        }

        /// <summary>
        /// HKLM is opened in the requested view, so one key path from the enum can resolve to
        /// different registry data for 32- and 64-bit. Returns null when neither the suffixed key
        /// nor the plain version key exists.
        /// </summary>
        public static String GetInstallPath(MaxVersion version, bool is64bit)
        {
            RegistryKey localMachineKey;
            if (is64bit)
                localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            else
                localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            // First: try specific install path (for multi-version installs).
            String key = String.Format("{0}\\MAX-1:409", version.RegistryKey(is64bit));
            RegistryKey subKey = localMachineKey.OpenSubKey(key);
            if (null == subKey)
            {
                // Second: try install path for latest installed version.
                subKey = localMachineKey.OpenSubKey(version.RegistryKey(is64bit));
                if (null == subKey)
                    return (null);
            }

            // If the suffixed key exists but has no Installdir value, the cast yields null and the
            // plain version key is not tried.
            return (String)subKey.GetValue("Installdir");
        }

        /// <returns>Path.Combine(installPath, MAX_EXE).</returns>
        public static String GetExecutablePath(MaxVersion version, bool is64bit)
        {
            // A missing install path becomes Autodesk3dsmaxException here instead of reaching
            // Path.Combine. Example: Installdir "C:\Max\" gives "C:\Max\3dsmax.exe".
            if (!IsVersionInstalled(version, is64bit))
                throw new Autodesk3dsmaxException("3dsmax version not installed.");

            String path = GetInstallPath(version, is64bit);
            return (Path.Combine(path, MAX_EXE));
        }
        #endregion

        #region Process Methods
        /// <summary>
        /// Processes named "3dsmax", ordered by ascending process id.
        /// </summary>
        public static IEnumerable<MaxInstance> GetRunningInstances()
        {
            return (MaxInstance.GetRunningInstances());
        }

        #endregion

        #region Misc Methods

        /// <returns>Directory string e.g. "%LOCALAPPDATA%\Autodesk\3dsmax\2009 - 64bit\enu".</returns>
        public static String GetConfigDirectory(MaxVersion version, bool is64bit, bool localised=false)
        {
            RegistryKey localMachineKey;
            RegistryKey userKey;
            if (is64bit)
            {
                localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                userKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            }
            else
            {
                localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                userKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            }

            // For a version with no HKCU key (never run by this user) the default language is used.
            RegistryKey rootKey = userKey.OpenSubKey(version.RegistryKey(is64bit));
            // Used only when the user key or its CurrentLanguage value is missing. Example: no value gives
            // "...\2009 - 64bit\enu".
            String langKey = "enu"; // Default: U.S. English.
            // The CurrentLanguage value replaces "enu" only when the HKCU version key exists and
            // lists that value name; the value is then cast to String as is.
            if (null != rootKey && rootKey.GetValueNames().Contains(MAX_REGISTRY_LANG_KEYNAME))
                langKey = (String)rootKey.GetValue(MAX_REGISTRY_LANG_KEYNAME);
            String userPathValue = version.UserConfigPath(is64bit);
            // Example: user config path "...\2011 - 32bit" with CurrentLanguage "fra" gives
            // "...\2011 - 32bit\fra".
            String dir = Path.Combine(userPathValue, langKey);

            if (localised)
            {
                // No null check here, so this throws if HKLM lacks the version key even
                // though HKCU has it.
                RegistryKey maxRootKey = localMachineKey.OpenSubKey(version.RegistryKey(is64bit));
                RegistryKey langKey3dsmax = maxRootKey.OpenSubKey(@"LanguagesInstalled\"+langKey);
                // If HKLM has no LanguagesInstalled entry for the language, dir stays unlocalised
                // and no error is raised.
                if (null != langKey3dsmax)
                {
                    String langSubDirName = (string)langKey3dsmax.GetValue("LangSubDir");
                    dir = Path.Combine(dir, langSubDirName);
                }
            }

            return (dir);
        }

        /// <summary>
        /// A missing file gives an empty dictionary. GetPluginConfigFilename runs before the try,
        /// so its exceptions (unsupported version, or ArgumentException for None) reach the caller
        /// unwrapped. Load failures, and duplicate keys rejected by Dictionary.Add, are wrapped.
        /// </summary>
        public static IDictionary<String, String> GetAdditionalPluginPaths(MaxVersion version, bool is64bit)
        {
            String filename = Autodesk3dsmax.GetPluginConfigFilename(version, is64bit);
            IDictionary<String, String> plugins = new Dictionary<string, string>();
            try
            {
                if (File.Exists(filename))
                {
                    IniFile file = IniFile.Load(filename);
                    IEnumerable<String> keys = file.GetKeys(DIRECTORIES_SECTION);
                    foreach (String key in keys)
                        plugins.Add(key, file.GetValue(key, DIRECTORIES_SECTION));
                }
            }
            catch (Exception ex)
            {
                throw new Autodesk3dsmaxException("Failed to get plugin paths.", ex);
            }
            return (plugins);
        }

        /// <summary>
        /// Only the keys in pluginPaths are written; other Directories keys are left as loaded.
        /// When the INI file does not exist, nothing is created and the call returns without error.
        /// </summary>
        public static void SetAdditionalPluginPaths(MaxVersion version, bool is64bit, IDictionary<String, String> pluginPaths)
        {
            String filename = Autodesk3dsmax.GetPluginConfigFilename(version, is64bit);
            try
            {
                if (File.Exists(filename))
                {
                    IniFile file = IniFile.Load(filename);
                    foreach (KeyValuePair<String, String> item in pluginPaths)
                    {
                        file.SetValue(item.Key, DIRECTORIES_SECTION, item.Value);
                    }
                    file.Save(filename);
                }
            }
            catch (Exception ex)
            {
                throw new Autodesk3dsmaxException("Failed to set plugin paths.", ex);
            }
        }

        /// <summary>
        /// Removes every entry containing "outsource" from the semicolon-separated "Additional Max
        /// plug-ins" value. Unlike the other INI methods, it loads without a File.Exists test and
        /// always saves.
        /// </summary>
        public static void ValidateAdditionalPluginPaths(MaxVersion ver, bool is64bit)
        {
            String filename = Autodesk3dsmax.GetPluginConfigFilename(ver, is64bit);
            IEnumerable<String> allowedTokens = new List<String>() { "Additional Max plug-ins" };
            try
            {
                IniFile file = IniFile.Load(filename);
                foreach (String token in allowedTokens)
                {
                    if (0 == String.Compare(token, "Additional Max plug-ins", true))
                    {
                        // "outsource" is the default when the key is absent, so a missing key
                        // filters down to an empty list and takes the RemoveValue branch. Example:
                        // "C:\plug;D:\outsource\a" is written back as "C:\plug". Contains is
                        // case-sensitive, so "Outsource" entries stay.
                        String value = file.GetValue(token, DIRECTORIES_SECTION, "outsource");
                        IEnumerable<String> tokens = value.Split(';');
                        List<String> paths = new List<String>();
                        foreach (String token2 in tokens)
                        {
                            if (!token2.Contains("outsource"))
                                paths.Add(token2);
                        }

                        if (paths.Any())
                            file.SetValue(token, DIRECTORIES_SECTION, String.Join(";", paths));
                        else
                            file.RemoveValue(token, DIRECTORIES_SECTION);
                    }
                }
                file.Save(filename);
            }
            catch (Exception ex)
            {
                throw new Autodesk3dsmaxException("Failed to validate plugin paths.", ex);
            }
        }

        /// <summary>
        /// Set the 3dsmax.ini configuration file paths.
        /// </summary>
        public static void SetAdditionalConfigPaths(MaxVersion version, bool is64bit, String plugCfgDir, String scriptsDir, String startupDir, String macrosDir, String iconsDir)
        {
            String filename = Autodesk3dsmax.GetIniConfigFilename(version, is64bit);
            try
            {
                if (File.Exists(filename))
                {
                    IniFile file = IniFile.Load(filename);
                    file.SetValue("PlugCFG", DIRECTORIES_SECTION, plugCfgDir);
                    file.SetValue("Scripts", DIRECTORIES_SECTION, scriptsDir);
                    file.SetValue("Startup Scripts", DIRECTORIES_SECTION, startupDir);
                    file.SetValue("Additional Macros", DIRECTORIES_SECTION, macrosDir);
                    file.SetValue("Additional Icons", DIRECTORIES_SECTION, iconsDir);
                    file.Save(filename);
                }
            }
            catch (Exception ex)
            {
                throw new Autodesk3dsmaxException("Failed to set plugin paths.", ex);
            }
        }

        /// <param name="plugCfgDir">
        /// PlugCfg directory to copy to e.g. "X:\Common\plugcfg_ln"
        /// </param>
        public static bool CopyDefaultPlugCfg(MaxVersion version, bool is64bit, string plugCfgDir)
        {
            // The source is the localised config directory plus "plugcfg". It is resolved outside
            // the try, so registry or version errors propagate instead of returning false.
            String pluginCfgDir = Autodesk3dsmax.GetConfigDirectory(version, is64bit, true);
            String configDir = Path.Combine(pluginCfgDir, CONFIG_DIRNAME);
            try
            {
                String[] sourceFiles = Directory.GetFiles(configDir, "*.*", SearchOption.AllDirectories);
                foreach (String sourceFile in sourceFiles)
                {
                    // Removing the source root plus a backslash leaves the relative path. Example:
                    // configDir "C:\U\enu\plugcfg" and source "C:\U\enu\plugcfg\sub\a.ini" give
                    // "sub\a.ini", which is copied to plugCfgDir\sub\a.ini.
                    String relativePath = sourceFile.Replace(configDir + "\\", String.Empty);
                    String destFile = Path.Combine(plugCfgDir, relativePath);
                    // Existing destination files are kept, so a rerun only adds missing files and
                    // never overwrites edited ones.
                    if (!File.Exists(destFile))
                    {
                        String destDir = Path.GetDirectoryName(destFile);
                        if (!Directory.Exists(destDir))
                            Directory.CreateDirectory(destDir);

                        File.Copy(sourceFile, destFile);
                    }
                }
            }
            catch
            {
                // Any failure while listing or copying returns false; files already copied stay in
                // place.
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Get the Autodesk 3dsmax plugin configuration settings filename.
        /// </summary>
        public static String GetPluginConfigFilename(MaxVersion version, bool is64bit)
        {
            // GetConfigDirectory throws for None before the switch, so among the named versions
            // only Autodesk3dsmax2013 reaches the default case. Example: 2009 64-bit gives
            // "...\2009 - 64bit\enu\plugin.ini", while 2012 gives "...\Plugin.UserSettings.ini".
            String configDir = GetConfigDirectory(version, is64bit, false);
            String configFilename = configDir;

            switch (version)
            {
                case MaxVersion.Autodesk3dsmax2014:
                case MaxVersion.Autodesk3dsmax2010:
                case MaxVersion.Autodesk3dsmax2011:
                case MaxVersion.Autodesk3dsmax2012:
                case MaxVersion.Autodesk3dsmax2015:
                    configFilename = Path.Combine(configFilename, "Plugin.UserSettings.ini");
                    break;
                case MaxVersion.Autodesk3dsmax2009:
                    configFilename = Path.Combine(configFilename, "plugin.ini");
                    break;
                default:
                    throw new Autodesk3dsmaxException(String.Format("Unknown 3dsmax version: '{0}'.", version));
            }
            return (configFilename);
        }

        /// <summary>
        /// Get the Autodesk 3dsmax configuration settings filename.
        /// </summary>
        public static String GetIniConfigFilename(MaxVersion version, bool is64bit)
        {
            // Builds the same folder as GetPluginConfigFilename but always ends in "3dsmax.ini";
            // Autodesk3dsmax2013 shares the default branch and is rejected.
            String configDir = GetConfigDirectory(version, is64bit, false);
            String configFilename = configDir;

            switch (version)
            {
                case MaxVersion.Autodesk3dsmax2014:
                case MaxVersion.Autodesk3dsmax2009:
                case MaxVersion.Autodesk3dsmax2010:
                case MaxVersion.Autodesk3dsmax2011:
                case MaxVersion.Autodesk3dsmax2012:
                case MaxVersion.Autodesk3dsmax2015:
                    configFilename = Path.Combine(configFilename, "3dsmax.ini");
                    break;
                case MaxVersion.Autodesk3dsmax2013:
                default:
                    throw new Autodesk3dsmaxException(String.Format("Unknown 3dsmax version: '{0}'.", version));
            }
            return (configFilename);
        }

        /// <summary>
        /// Returns whether the specified filename represents a Autodesk 3dsmax file.
        /// </summary>
        public static bool Is3dsmaxFile(String filename)
        {
            String extension = Path.GetExtension(filename);
            return (EXTENSIONS.Contains(extension));
        }

        /// <summary>
        /// Returns whether the specific filename represents a 3dsmax container file.
        /// </summary>
        public static bool Is3dsmaxContainerFile(String filename)
        {
            // Same case-sensitive rule for ".maxc"; a container file is not a 3dsmax file under
            // Is3dsmaxFile.
            String extension = Path.GetExtension(filename);
            return (CONTAINER_EXTENSIONS.Contains(extension));
        }
        #endregion
    } // Autodesk3dsmax class
} // LORVIVIO.Interop.Autodesk3dsmax namespace
