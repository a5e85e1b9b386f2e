/*
 * Presents a tools branch built only from an IConfig. Each tools directory and installer path is
 * read from that config on every access. The branch name is taken once, at construction, from the
 * last segment of the tools root directory, so it does not follow later changes to the config.
 * Description is always empty and FriendlyName repeats Name.
 */
using System;
using System.IO;
using LORVIVIO.Base;
using LORVIVIO.Configuration;

namespace LORVIVIO.TechArt.Launcher.MinimalConfig
{

    internal class ToolsBranchMinimal : IToolsBranch, ICanImportEnvironment
    {

        public IConfig Config { get; }

        public String Description
        {
            get { return (String.Empty); }
        }

        public String FriendlyName
        {
            get { return (Name); }
        }

        public String Name { get; }

        public String ToolsBinDirectory
        {
            get { return Config.ToolsBinDirectory; }
        }

        public String ToolsConfigDirectory
        {
            get { return Config.ToolsConfigDirectory; }
        }

        public String ToolsInstaller
        {
            get { return Config.ToolsInstaller; }
        }

        public String ToolsLogsDirectory
        {
            get { return Config.ToolsLogsDirectory; }
        }

        public String ToolsQuickInstaller
        {
            get { return Config.ToolsQuickInstaller; }
        }

        public String ToolsRootDirectory
        {
            get { return Config.ToolsRootDirectory; }
        }

        public ToolsBranchMinimal(IConfig config)
        {
            // A config is required because every path property reads through it.
            if (null == config)
                throw (new ArgumentNullException("config"));
            this.Config = config;
            // Path.GetFileName keeps the part after the last directory separator, so a root of
            // C:\tools\main gives "main". A root ending in a separator gives an empty name, and a
            // null root gives null.
            this.Name = Path.GetFileName(Config.ToolsRootDirectory);
        }

        public void Import(IEnvironment env)
        {
            throw (new NotImplementedException());
        }
    }

}
