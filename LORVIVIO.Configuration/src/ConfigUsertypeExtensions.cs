namespace LORVIVIO.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// User types and the project cache folder under the names the pipeline uses. User types are
    /// listed in Configuration.meta (Usertypes/Item with Name and Flags); the user's own flags are
    /// local.xml's User/Usertype. Both are optional: none listed, and flags 0.
    /// </summary>
    public static class ConfigUsertypeExtensions
    {
        extension(IConfig config)
        {
            /// <summary>
            /// User types defined by the tools configuration.
            /// </summary>
            public IEnumerable<IUsertype> Usertypes
            {
                get
                {
                    XElement root = LoadRoot(Path.Combine(config.ToolsRootDirectory, "Configuration.meta"));
                    if (null == root)
                        return (Enumerable.Empty<IUsertype>());
                    return (root.Elements("Usertypes").Elements("Item")
                        .Select(item => (IUsertype)new Usertype(
                            (String)item.Element("Name"), ParseFlags((String)item.Element("Flags"))))
                        .ToList());
                }
            }

            /// <summary>
            /// The current user's user type flags.
            /// </summary>
            public uint Usertype
            {
                get
                {
                    XElement root = LoadRoot(Path.Combine(config.ToolsRootDirectory, "local.xml"));
                    if (null == root)
                        return (0);
                    return (ParseFlags((String)root.Elements("User").Elements("Usertype").FirstOrDefault()));
                }
            }
        }

        extension(IProject project)
        {
            /// <summary>
            /// The project's cache folder.
            /// </summary>
            public string Cache
            {
                get { return (project.CacheDirectory); }
            }
        }

        #region Private Methods
        private static XElement LoadRoot(String filename)
        {
            return (File.Exists(filename) ? XDocument.Load(filename).Root : null);
        }

        /// <summary>
        /// Flags in decimal or 0x-prefixed hexadecimal; missing gives 0.
        /// </summary>
        private static uint ParseFlags(String value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return (0);
            value = value.Trim();
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return (Convert.ToUInt32(value.Substring(2), 16));
            return (UInt32.Parse(value));
        }
        #endregion // Private Methods

        #region Private Classes
        private sealed class Usertype : IUsertype
        {
            public Usertype(String name, uint flags)
            {
                this.Name = name;
                this.Flags = flags;
            }

            public String Name { get; private set; }

            public uint Flags { get; private set; }
        }
        #endregion // Private Classes
    }
}
