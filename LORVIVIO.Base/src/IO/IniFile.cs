using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LORVIVIO.Base.IO
{

    /// <summary>
    /// An INI file held in memory: sections of key-value entries, kept in file order. Section and
    /// key names match without regard to case, as Windows reads INI files.
    /// </summary>
    public class IniFile
    {
        #region Member Data
        /// <summary>
        /// Sections in file order, each with its entries in file order.
        /// </summary>
        private readonly List<KeyValuePair<String, List<KeyValuePair<String, String>>>> m_sections =
            new List<KeyValuePair<String, List<KeyValuePair<String, String>>>>();
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; an empty file.
        /// </summary>
        public IniFile()
        {
        }
        #endregion // Constructor(s)

        #region Static Controller Methods
        /// <summary>
        /// Reads an INI file. "[Section]" lines open a section; "key=value" lines are its entries
        /// (key and value trimmed); blank lines, comment lines (';' or '#') and lines before the
        /// first section are skipped.
        /// </summary>
        public static IniFile Load(String filename)
        {
            IniFile file = new IniFile();
            List<KeyValuePair<String, String>> section = null;
            foreach (String rawLine in File.ReadAllLines(filename))
            {
                String line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = file.GetOrCreateSection(line.Substring(1, line.Length - 2).Trim());
                    continue;
                }

                int equals = line.IndexOf('=');
                if (section == null || equals < 0)
                    continue;
                section.Add(new KeyValuePair<String, String>(
                    line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim()));
            }
            return (file);
        }
        #endregion // Static Controller Methods

        #region Controller Methods
        /// <summary>
        /// Keys of a section in file order; none for an unknown section.
        /// </summary>
        public IEnumerable<String> GetKeys(String section)
        {
            List<KeyValuePair<String, String>> entries = this.FindSection(section);
            return (entries == null ? Enumerable.Empty<String>() : entries.Select(e => e.Key).ToList());
        }

        /// <summary>
        /// Value of a key in a section; null when the section or key is not there.
        /// </summary>
        public String GetValue(String key, String section)
        {
            return (this.GetValue(key, section, null));
        }

        /// <summary>
        /// Value of a key in a section; defaultValue when the section or key is not there.
        /// </summary>
        public String GetValue(String key, String section, String defaultValue)
        {
            List<KeyValuePair<String, String>> entries = this.FindSection(section);
            int index = (entries == null ? -1 : FindKey(entries, key));
            return (index < 0 ? defaultValue : entries[index].Value);
        }

        /// <summary>
        /// Sets the value of a key, adding the section and the key when they are not there.
        /// </summary>
        public void SetValue(String key, String section, String value)
        {
            List<KeyValuePair<String, String>> entries = this.GetOrCreateSection(section);
            int index = FindKey(entries, key);
            KeyValuePair<String, String> entry = new KeyValuePair<String, String>(key, value);
            if (index < 0)
                entries.Add(entry);
            else
                entries[index] = entry;
        }

        /// <summary>
        /// Removes a key from a section; returns false when it was not there.
        /// </summary>
        public bool RemoveValue(String key, String section)
        {
            List<KeyValuePair<String, String>> entries = this.FindSection(section);
            int index = (entries == null ? -1 : FindKey(entries, key));
            if (index < 0)
                return (false);
            entries.RemoveAt(index);
            return (true);
        }

        /// <summary>
        /// Writes the file: each section's heading, then its entries, a blank line between
        /// sections.
        /// </summary>
        public void Save(String filename, IniFileSaveOption options = IniFileSaveOption.None)
        {
            String separator = options.HasFlag(IniFileSaveOption.SpacesBetweenKeysAndValues) ? " = " : "=";
            using (StreamWriter writer = new StreamWriter(filename, false))
            {
                for (int i = 0; i < m_sections.Count; ++i)
                {
                    if (i > 0)
                        writer.WriteLine();
                    writer.WriteLine("[" + m_sections[i].Key + "]");
                    foreach (KeyValuePair<String, String> entry in m_sections[i].Value)
                        writer.WriteLine(entry.Key + separator + entry.Value);
                }
            }
        }
        #endregion // Controller Methods

        #region Private Methods
        private List<KeyValuePair<String, String>> FindSection(String section)
        {
            foreach (KeyValuePair<String, List<KeyValuePair<String, String>>> item in m_sections)
            {
                if (String.Equals(item.Key, section, StringComparison.OrdinalIgnoreCase))
                    return (item.Value);
            }
            return (null);
        }

        private List<KeyValuePair<String, String>> GetOrCreateSection(String section)
        {
            List<KeyValuePair<String, String>> entries = this.FindSection(section);
            if (entries == null)
            {
                entries = new List<KeyValuePair<String, String>>();
                m_sections.Add(new KeyValuePair<String, List<KeyValuePair<String, String>>>(section, entries));
            }
            return (entries);
        }

        private static int FindKey(List<KeyValuePair<String, String>> entries, String key)
        {
            return (entries.FindIndex(e => String.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)));
        }
        #endregion // Private Methods
    } // IniFile

} // LORVIVIO.Base.IO namespace
