/*
 * Assembles the argument string for the build console. A caller constructs it with a solution or
 * project filename, sets any of the write-only properties, then calls ToString, which is the only
 * reader of those properties. ToString writes the quoted filename, then exactly one action switch,
 * then one switch for each property that is set, in a fixed order, and ends with the verbatim
 * extra arguments. A null string or a false flag leaves its switch out entirely.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;

namespace LORVIVIO.Interop.Incredibuild.BuildConsole
{
    /// <summary>
    /// Command line argument builder.
    /// </summary>
    public class CommandLineArgBuilder
    {
        #region Properties

        /// <summary>
        /// Monitor file.
        /// </summary>
        public String MonitorFile { private get; set; }

        /// <summary>
        /// Rebuild flag.
        /// </summary>
        public bool Rebuild { private get; set; }

        /// <summary>
        /// Solution or Project filename.
        /// </summary>
        public String Filename { private get; set; }

        /// <summary>
        /// Platform.
        /// </summary>
        public String Platform { private get; set; }

        /// <summary>
        /// Build configuration (e.g. Debug, Release)
        /// </summary>
        public String BuildConfig { private get; set; }

        /// <summary>
        /// Unmarshalled command-line arguments (i.e. verbatim)
        /// </summary>
        public String UnmarshalledArgs { private get; set; }

        /// <summary>
        /// Use MSBuild to build
        /// </summary>
        public bool UseMsBuild { private get; set; }

        /// <summary>
        /// Additional MSBuild arguments
        /// </summary>
        public String MsBuildArgs { private get; set; }

        /// <summary>
        /// Specific VS compiler (e.g. vc11, vc10)
        /// </summary>
        public String VsVersion { private get; set; }

        /// <summary>
        /// Additional CL arguments
        /// </summary>
        public String ClAdd { private get; set; }

        /// <summary>
        /// Additional LINK arguments
        /// </summary>
        public String LinkAdd { private get; set; }

        /// <summary>
        /// Environment variables
        /// </summary>
        public String SetEnv { private get; set; }

        /// <summary>
        /// Project name.
        /// </summary>
        public String Project { private get; set; }

        /// <summary>
        /// Clean flag.
        /// </summary>
        public bool Clean { private get; set; }

        /// <summary>
        /// Standalone mode
        /// </summary>
        public bool Standalone { private get; set; }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        public CommandLineArgBuilder(String filename)
        {
            // Every option starts unset, so a fresh builder yields just the quoted filename
            // followed by /BUILD.
            Filename = filename;
            MonitorFile = null;
            Rebuild = false;            
            Platform = null;
            BuildConfig = null;
            UnmarshalledArgs = null;
            UseMsBuild = false;
            MsBuildArgs = null;
            VsVersion = null;
            LinkAdd = null;
            ClAdd = null;
            SetEnv = null;
            Project = null;
            Clean = false;
            Standalone = false;
        }

        #endregion

        #region External Methods

        /// <summary>
        /// Generate ToString.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            // The leading space keeps each appended piece uniform; the final Trim removes it
            // again.
            result.Append(" \"" + Filename + "\"");

            // Clean takes precedence over Rebuild, and /BUILD is the fallback, so exactly one
            // action switch is always written.
            if (this.Clean)
            {
                result.Append(" /CLEAN");
            }
            else if (this.Rebuild)
            {
                result.Append(" /REBUILD");
            }
            else
            {
                result.Append(" /BUILD");
            }

            // The configuration switch needs both values; if either is null, no /CFG is written at
            // all.
            if (Platform != null && BuildConfig != null)
            {
                StringBuilder sbConfig = new StringBuilder();
                // Both lists accept ';' or ',' as separators, and every platform is paired with
                // every configuration. For example, Platform "Win32;x64" and BuildConfig
                // "Debug,Release" give "Debug|Win32,Release|Win32,Debug|x64,Release|x64".
                var platforms = Platform.Split(new char[] { ';', ',' });
                var configs = BuildConfig.Split(new char[] { ';', ',' });
                foreach (var platform in platforms)
                {
                    foreach (var config in configs)
                    {
                        sbConfig.Append(config + "|" + platform + ",");
                    }
                }

                // Each pair is written with a trailing comma, so the Trim removes the last one
                // before the list is quoted.
                result.Append(" /CFG=\"" + sbConfig.ToString().Trim(new char[] { ',' }) + "\"");
            }

            if (MonitorFile != null)
            {
                // Any extension on the given path is replaced, so "out/log.txt" becomes
                // "out/log.ib_mon".
                result.Append(" /MON=\"" + Path.ChangeExtension(MonitorFile, "ib_mon") + "\"");
            }

            if (this.UseMsBuild)
            {
                result.Append(" /USEMSBUILD");
            }

            if (this.MsBuildArgs != null)
            {
                result.Append(" /MSBUILDARGS=\"" + this.MsBuildArgs + "\"");
            }

            if (this.VsVersion != null)
            {
                String msVcVersion = null;
                // The year is matched as a substring, checked from newest to oldest. Any text with
                // no listed year writes no /VSVERSION switch at all.
                if (this.VsVersion.Contains("2017"))
                    msVcVersion = "vc15";
                else if (this.VsVersion.Contains("2015"))
                    msVcVersion = "vc14";
                else if (this.VsVersion.Contains("2013"))
                    msVcVersion = "vc12";
                else if (this.VsVersion.Contains("2012"))
                    msVcVersion = "vc11";
                else if (this.VsVersion.Contains("2010"))
                    msVcVersion = "vc10";
                else if (this.VsVersion.Contains("2008"))
                    msVcVersion = "vc9";
                else if (this.VsVersion.Contains("2005"))
                    msVcVersion = "vc8";

                if (msVcVersion != null)
                    result.Append(" /VSVERSION=\"" + msVcVersion + "\"");
            }

            if (this.ClAdd != null)
            {
                result.Append(" /CL_ADD=\"" + this.ClAdd + "\"");
            }

            if (this.LinkAdd != null)
            {
                result.Append(" /LINK_ADD=\"" + this.LinkAdd + "\"");
            }

            if (this.SetEnv != null)
            {
                // A space also separates entries here, so "A=1;B=2" and "A=1 B=2" each produce two
                // /SETENV switches. Each piece is trimmed before it is quoted.
                foreach (String env in this.SetEnv.Split(new char[] { ';', ',', ' ' }))
                {
                    result.Append(" /SETENV=\"" + env.Trim() + "\"");
                }
            }

            if (this.Project != null)
            {
                result.Append(" /PRJ=\"" + this.Project + "\"");
            }

            if (this.Standalone)
            {
                // Standalone mode is expressed only as this fixed maximum-OS switch.
                result.Append(" /MaxWinVer=\"VISTA\"");
            }

            if (UnmarshalledArgs != null)
            {
                // Appended last and without quotes, so the caller controls the exact quoting of
                // these arguments.
                result.Append(" " + UnmarshalledArgs);
            }

            return (result.ToString().Trim());
        }
        #endregion

    } // CommandLineArgBuilder
} // LORVIVIO.Interop.Incredibuild.BuildConsole namespace
