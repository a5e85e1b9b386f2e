using System;
using System.IO;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Perforce settings (P4PORT, P4USER, P4CLIENT) from the P4CONFIG file found in a directory or
    /// the nearest directory above it.
    /// </summary>
    public class P4Config
    {
        #region Properties
        /// <summary>
        /// Directory the search started from (the workspace working directory).
        /// </summary>
        public String Directory { get; private set; }

        /// <summary>
        /// P4CONFIG file found; null when none.
        /// </summary>
        public String Filename { get; private set; }

        public String Port { get; private set; }
        public String User { get; private set; }
        public String Client { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; the file name is P4CONFIG from the environment, else from the registry.
        /// </summary>
        public P4Config(String directory)
        {
            this.Directory = directory;
            String name = Environment.GetEnvironmentVariable("P4CONFIG");
            if (String.IsNullOrEmpty(name))
            {
                try
                {
                    name = PerforceRegistry.P4Config;
                }
                catch (Exception)
                {
                    // No registry here: no P4CONFIG name.
                }
            }
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(directory))
                return;

            for (DirectoryInfo dir = new DirectoryInfo(directory); null != dir; dir = dir.Parent)
            {
                String file = Path.Combine(dir.FullName, name);
                if (!File.Exists(file))
                    continue;
                this.Filename = file;
                foreach (String line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq <= 0)
                        continue;
                    String value = line.Substring(eq + 1).Trim();
                    switch (line.Substring(0, eq).Trim())
                    {
                        case "P4PORT": this.Port = value; break;
                        case "P4USER": this.User = value; break;
                        case "P4CLIENT": this.Client = value; break;
                    }
                }
                break;
            }
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.Interop.Perforce namespace
