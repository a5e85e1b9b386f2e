using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using LORVIVIO.Editor.Controls.Settings;
using LORVIVIO.Editor.Controls.Themes;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Loads the theme dictionaries of the <see cref="ApplicationTheme"/> values into resource
    /// dictionaries, and reads the chosen theme from the editor settings file.
    /// </summary>
    public static class RsApplicationThemeEngine
    {
        #region Fields
        /// <summary>
        /// The setting that holds the chosen theme in the editor settings file.
        /// </summary>
        public static readonly SettingStoreKey ThemeSetting =
            new SettingStoreKey(new Guid("5B0C8A6E-2F41-4C8B-9D0A-6E3F1B7C2D94"), "ApplicationTheme");

        /// <summary>
        /// The root of the pack URIs of this assembly's resources.
        /// </summary>
        private const string PackRoot = "pack://application:,,,/LORVIVIO.Editor.Controls;component/";

        /// <summary>
        /// The dictionary that styles the stock controls in the theme's colours.
        /// </summary>
        public const string StandardThemeUri = PackRoot + "Themes/theme.standard.xaml";

        /// <summary>
        /// The pack URI of each theme's dictionary, from its <see cref="ThemeRelativePathAttribute"/>.
        /// </summary>
        private static readonly Dictionary<ApplicationTheme, string> _availableThemeLookup = CreateThemeLookup();
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Gets the pack URI of each theme's dictionary.
        /// </summary>
        public static IReadOnlyDictionary<ApplicationTheme, string> AvailableThemeLookup
        {
            get { return _availableThemeLookup; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Removes every theme dictionary this engine merged into the specified dictionary.
        /// </summary>
        /// <param name="target">
        /// The dictionary to clear.
        /// </param>
        public static void ClearTheme(ResourceDictionary target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            HashSet<string> themeUris = new HashSet<string>(_availableThemeLookup.Values, StringComparer.OrdinalIgnoreCase);
            themeUris.Add(StandardThemeUri);
            foreach (ResourceDictionary merged in target.MergedDictionaries.ToArray())
            {
                if (merged.Source != null && themeUris.Contains(merged.Source.OriginalString))
                {
                    target.MergedDictionaries.Remove(merged);
                }
            }
        }

        /// <summary>
        /// Reads the chosen theme from the editor settings file.
        /// </summary>
        /// <param name="filepath">
        /// The path of the editor settings file.
        /// </param>
        /// <param name="defaultTheme">
        /// The theme used when the file is missing, unreadable or names no valid theme.
        /// </param>
        /// <returns>
        /// The chosen theme.
        /// </returns>
        public static ApplicationTheme ReadThemeFromSettingsFile(string filepath, ApplicationTheme defaultTheme)
        {
            if (String.IsNullOrEmpty(filepath) || !File.Exists(filepath))
            {
                return defaultTheme;
            }

            try
            {
                XDocument document = XDocument.Load(filepath);
                XElement setting = document.Root?
                    .Elements("Group")
                    .Where(g => Guid.TryParse((string)g.Attribute("Id"), out Guid id) && id == ThemeSetting.GroupId)
                    .Elements("Setting")
                    .FirstOrDefault(s => (string)s.Attribute("Name") == ThemeSetting.Name);
                ApplicationTheme theme;
                if (setting != null &&
                    Enum.TryParse(setting.Value.Trim(), true, out theme) &&
                    Enum.IsDefined(typeof(ApplicationTheme), theme))
                {
                    return theme;
                }
            }
            catch (System.Xml.XmlException)
            {
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            return defaultTheme;
        }

        /// <summary>
        /// Replaces the theme merged into the specified dictionary.
        /// </summary>
        /// <param name="target">
        /// The dictionary to theme.
        /// </param>
        /// <param name="theme">
        /// The theme to merge.
        /// </param>
        /// <param name="onlyThemeSupportedControls">
        /// True to merge only the theme's own dictionary, which the editor controls read; false
        /// to also merge the standard dictionary that restyles the stock controls.
        /// </param>
        public static void SetTheme(ResourceDictionary target, ApplicationTheme theme, bool onlyThemeSupportedControls)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            string themeUri;
            if (!_availableThemeLookup.TryGetValue(theme, out themeUri))
            {
                throw new ArgumentOutOfRangeException("theme");
            }

            ClearTheme(target);
            target.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(themeUri, UriKind.Absolute) });
            if (!onlyThemeSupportedControls)
            {
                target.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(StandardThemeUri, UriKind.Absolute) });
            }
        }

        /// <summary>
        /// Builds the pack URI of each theme from the path its enum field names.
        /// </summary>
        private static Dictionary<ApplicationTheme, string> CreateThemeLookup()
        {
            Dictionary<ApplicationTheme, string> lookup = new Dictionary<ApplicationTheme, string>();
            foreach (FieldInfo field in typeof(ApplicationTheme).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                ThemeRelativePathAttribute attribute = field.GetCustomAttribute<ThemeRelativePathAttribute>();
                if (attribute != null)
                {
                    lookup[(ApplicationTheme)field.GetValue(null)] = PackRoot + attribute.RelativePath;
                }
            }

            return lookup;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsApplicationThemeEngine {Class}
} // LORVIVIO.Editor.Controls {Namespace}
