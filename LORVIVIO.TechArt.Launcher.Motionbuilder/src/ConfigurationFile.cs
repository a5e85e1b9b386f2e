#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

#endregion // Using Directives

namespace LORVIVIO.TechArt.Launcher.Motionbuilder
{
    /// <summary>
    /// A simple sectioned configuration file.
    /// </summary>
    public class ConfigurationFile
    {
        #region Properties and Associated Member Data

        /// <summary>
        /// Collection of configuration file sections.
        /// </summary>
        private Dictionary<String, Section> Sections { get; set; }

        #endregion // Properties and Associated Member Data

        #region Constructor(s)

        public ConfigurationFile()
        {
            this.Sections = new Dictionary<String, Section>();
        }

        #endregion // Constructor(s)

        #region Controller Methods

        /// <summary>
        /// Loads a particular config file into the configuration file overrider object.
        /// </summary>
        /// <param name="configurationFilePath"></param>
        public void Load(String configurationFilePath)
        {
            // A property line before any section header has no section to go into and is dropped;
            // the last header seen owns the lines after it.
            Section section = null;
            foreach (String line in File.ReadAllLines(configurationFilePath))
            {
                if (!String.IsNullOrWhiteSpace(line))
                {
                    // A line that starts with a bracketed run counts as a header; the name may
                    // hold any character except ']'.
                    if (Regex.IsMatch(line, @"^\s*\[[^\]]+\]"))
                    {
                        // The name is the first non-empty piece between brackets, so "[Python]"
                        // gives "Python"; text after ']' is ignored.
                        String sectionName = line.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries).First();
                        // Reusing ResolveSection means a header repeated in one file merges into
                        // the earlier section rather than replacing it.
                        section = ResolveSection(sectionName);
                        continue;
                    }

                    if (section == null)
                    {
                        continue;
                    }

                    // Else fill
                    String[] parts = line.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Count() == 2)
                    {
                        String name = parts[0].Trim(new char[] { ' ' });
                        String value = parts[1].Trim(new char[] { ' ' });
                        // A repeated name in the same section overwrites the earlier value; the
                        // last one in the file wins.
                        section.ResolveProperty(name).Value = value;
                    }
                }
            }
        }

        /// <summary>
        /// Removes a section from the config.
        /// </summary>
        /// <param name="sectionName"></param>
        public void RemoveSection(String sectionName)
        {
            // Section keys are upper-cased, so removal is case-insensitive; an absent name is a
            // no-op.
            if (this.Sections.ContainsKey(sectionName.ToUpper()))
            {
                this.Sections.Remove(sectionName.ToUpper());
            }
        }

        /// <summary>
        /// Resolves a section regardless or not of if it exists.
        /// </summary>
        /// <param name="sectionName"></param>
        public Section ResolveSection(String sectionName)
        {
            // Lookup is case-insensitive, but the stored Name keeps the casing of the first
            // caller, which is what Save writes out.
            if (!this.Sections.ContainsKey(sectionName.ToUpper()))
            {
                this.Sections[sectionName.ToUpper()] = new Section(sectionName);
            }
            return this.Sections[sectionName.ToUpper()];
        }

        /// <summary>
        /// Saves the underlying values out to an actual config file on disk.
        /// </summary>
        /// <param name="configurationFilePath"></param>
        public void Save(String configurationFilePath)
        {
            // CreateText truncates any existing file, so everything not held in memory is lost on
            // save.
            using (StreamWriter sw = File.CreateText(configurationFilePath))
            {
                sw.WriteLine("Config File Version 1");
                sw.WriteLine();

                // Sections and properties are written sorted by name, not in the order they were
                // loaded, so comments and blank-line layout of the source file are not preserved.
                foreach (var section in this.Sections.Values.OrderBy(s => s.Name))
                {
                    sw.WriteLine("[{0}]", section.Name);
                    foreach (var property in section.Properties.Values.OrderBy(p => p.Name))
                    {
                        sw.WriteLine("{0} = {1}", property.Name, property.Value);
                    }
                    sw.WriteLine();
                }
            }
        }

        #endregion // Controller Methods

        #region Internal Classes

        /// <summary>
        /// A named section of the configuration file.
        /// </summary>
        public class Section
        {
            /// <summary>
            /// Section name.
            /// </summary>
            public String Name { get; set; }

            /// <summary>
            /// Properties of this section, keyed by upper-case name.
            /// </summary>
            internal Dictionary<String, Property> Properties { get; set; }

            /// <param name="name"></param>
            internal Section(String name)
            {
                this.Name = name;
                this.Properties = new Dictionary<String, Property>();
            }

            /// <summary>
            /// Removes a property from the section.
            /// </summary>
            /// <param name="propertyName"></param>
            public void RemoveProperty(String propertyName)
            {
                if (this.Properties.ContainsKey(propertyName.ToUpper()))
                {
                    this.Properties.Remove(propertyName.ToUpper());
                }
            }

            /// <summary>
            /// Resolves a property regardless or not of if it exists.
            /// </summary>
            /// <param name="propertyName"></param>
            public Property ResolveProperty(String propertyName)
            {
                // Same case-insensitive scheme as sections; a new property starts with an empty
                // value.
                if (!this.Properties.ContainsKey(propertyName.ToUpper()))
                {
                    this.Properties[propertyName.ToUpper()] = new Property(propertyName);
                }
                return this.Properties[propertyName.ToUpper()];
            }

            /// <summary>
            /// A name/value property inside a section.
            /// </summary>
            public class Property
            {
                /// <summary>
                /// Property name.
                /// </summary>
                public String Name { get; set; }

                /// <summary>
                /// Property value.
                /// </summary>
                public String Value { get; set; }

                /// <param name="name"></param>
                internal Property(String name)
                {
                    this.Name = name;
                    this.Value = String.Empty;
                }
            }
        }

        #endregion // Internal Classes
    }
}
