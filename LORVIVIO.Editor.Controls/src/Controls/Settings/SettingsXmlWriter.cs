using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using LORVIVIO.Editor.Controls.Settings.Serialisation;

namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// Provides a very simple interface to serialising a populated settings store to a xml
    /// settings file.
    /// </summary>
    internal class SettingsXmlWriter
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SettingsXmlWriter"/> class.
        /// </summary>
        public SettingsXmlWriter()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Writes the specified settings store to the specified path as an xml settings
        /// file.
        /// </summary>
        /// <param name="store">
        /// The settings store that contains all of the settings which are to be serialised.
        /// </param>
        /// <param name="path">
        /// The file where the settings are to be serialised to.
        /// </param>
        public void Write(SettingsStoreImpl store, string path)
        {
            // Settings from one group id are put together under one group element, in the order
            // the store lists them.
            var groupElements = new Dictionary<Guid, XmlSettingsGroup>();
            foreach (var kvp in store.AllSettings)
            {
                XmlSettingsGroup group;
                if (!groupElements.TryGetValue(kvp.Key.GroupId, out group))
                {
                    group = new XmlSettingsGroup();
                    // Group ids are written in upper-case hyphenated form, which Guid.TryParse
                    // accepts on read.
                    group.Id = kvp.Key.GroupId.ToString("D").ToUpper();
                    group.GroupSettings = new XmlGroupSetting[0];
                    groupElements.Add(kvp.Key.GroupId, group);
                }

                XmlGroupSetting[] oldSettings = group.GroupSettings;
                // The array grows by one for each setting because the serialised type holds a
                // plain array.
                XmlGroupSetting[] settings = new XmlGroupSetting[oldSettings.Length + 1];
                Array.Copy(oldSettings, settings, oldSettings.Length);

                string value = kvp.Value;
                // Only XElement settings are reformatted; all other values are written exactly as
                // stored.
                if (store.GetRegisteredType(kvp.Key) == typeof(System.Xml.Linq.XElement))
                {
                    // A null XElement is written as an empty string, which reads back as a null
                    // element.
                    value = kvp.Value != null ? FormatXElement(kvp.Value, "  ") : string.Empty;
                }

                settings[oldSettings.Length] = new XmlGroupSetting { Name = kvp.Key.Name, Value = value };
                group.GroupSettings = settings;
            }

            XmlSettings settingsStore = new XmlSettings();
            settingsStore.Groups = groupElements.Values.ToArray();
            // The type-only constructor is used so that the framework caches the generated
            // serializer assembly instead of building a new one on each save.
            XmlSerializer serializer = new XmlSerializer(typeof(XmlSettings));

            // The folder is created first so a first save on a new machine does not fail; this
            // throws if the path has no directory part.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Indenting with two spaces matches the indent that FormatXElement adds, so stored XML
            // lines up with its element.
            using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true, IndentChars = "  " }))
            {
                serializer.Serialize(writer, settingsStore);
            }
        }
        #endregion Methods

        /// <summary>
        /// Ensure the XElement which contains a literal string will deserialize correctly.
        /// The XElement string property setter trims white space from the XML literal.
        /// </summary>
        /// <returns>The XML formatted for saving.</returns>
        private static string FormatXElement(string input, string indent)
        {
            // WARNING! Keep these variables indented to the same tab depth.
            // [ |        string test        | ]
            const int IndentsOfIndent = 6;
            // With a two-space indent, the value lines get 12 spaces and the closing tag gets 10.
            const int IndentsOfClosing = 5;

            var foundation = Environment.NewLine;
            // Text that already starts with a newline was formatted by an earlier save and is
            // returned as it is, so repeated saves do not add indent again.
            if (input.StartsWith(foundation) || input.StartsWith("\n"))
            {
                return input;
            }

            var padOfIndent = string.Concat(Enumerable.Repeat(indent, IndentsOfIndent));
            var padOfClosing = string.Concat(Enumerable.Repeat(indent, IndentsOfClosing));
            // Every inner line is moved in by the same amount so it keeps its place relative to
            // the first line.
            var indentedValue = input.Replace(foundation, foundation + padOfIndent);

            // For "<a />" the result is a newline, 12 spaces, "<a />", a newline and 10 spaces;
            // the surrounding whitespace is trimmed again on read.
            var built = foundation + padOfIndent + indentedValue + foundation + padOfClosing;

            return built;
        }
    } // LORVIVIO.Editor.Controls.Settings.SettingsXmlWriter {Class}
} // LORVIVIO.Editor.Controls.Settings {Namespace}
