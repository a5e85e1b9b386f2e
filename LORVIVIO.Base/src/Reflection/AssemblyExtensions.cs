using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LORVIVIO.Base.Reflection
{
    /// <summary>
    /// Reads the product details of an assembly: its version, names, copyright, build time and
    /// build configuration.
    /// </summary>
    public static class AssemblyExtensions
    {
        #region Public Static Methods
        /// <summary>
        /// Gets the copyright of the assembly, or the default when it names none.
        /// </summary>
        public static String GetCopyright(this Assembly assembly, String defaultValue)
        {
            AssemblyCopyrightAttribute copyright = GetAttribute<AssemblyCopyrightAttribute>(assembly);
            return (copyright != null && !String.IsNullOrWhiteSpace(copyright.Copyright)) ? copyright.Copyright : defaultValue;
        }

        /// <summary>
        /// Gets the description of the assembly, or the default when it names none.
        /// </summary>
        public static String GetDescription(this Assembly assembly, String defaultValue)
        {
            AssemblyDescriptionAttribute description = GetAttribute<AssemblyDescriptionAttribute>(assembly);
            return (description != null && !String.IsNullOrWhiteSpace(description.Description)) ? description.Description : defaultValue;
        }

        /// <summary>
        /// Gets the edition (processor architecture) the assembly was built for.
        /// </summary>
        public static String GetEdition(this Assembly assembly)
        {
            return AssemblyInfo.GetEdition(assembly);
        }

        /// <summary>
        /// Gets the address of the assembly's help pages; null when it names none.
        /// </summary>
        public static String GetHelpLink(this Assembly assembly)
        {
            return AssemblyInfo.GetHelpLink(assembly);
        }

        /// <summary>
        /// Gets the product name of the assembly, or the default when it names none.
        /// </summary>
        public static String GetProductName(this Assembly assembly, String defaultValue)
        {
            return AssemblyInfo.GetProductName(assembly, defaultValue);
        }

        /// <summary>
        /// Gets the time the assembly file was built, in the specified time zone.
        /// </summary>
        /// <exception cref="InvalidTimeZoneException">
        /// The time zone is not known on this machine or its data is invalid.
        /// </exception>
        public static DateTime GetBuildTime(this Assembly assembly, String timeZoneId)
        {
            TimeZoneInfo zone;
            try
            {
                zone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
            }
            catch (TimeZoneNotFoundException ex)
            {
                throw new InvalidTimeZoneException(ex.Message, ex);
            }

            return TimeZoneInfo.ConvertTimeFromUtc(assembly.GetUtcBuildTime(), zone);
        }

        /// <summary>
        /// Gets the time, in UTC, the assembly file was built: the time stamp the linker wrote
        /// into its header, or the file's last write time when that stamp is not a time
        /// (deterministic builds write a hash there).
        /// </summary>
        public static DateTime GetUtcBuildTime(this Assembly assembly)
        {
            string path = assembly.Location;
            if (String.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return DateTime.MinValue;
            }

            byte[] header = new byte[2048];
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Read(header, 0, header.Length);
            }

            int peOffset = BitConverter.ToInt32(header, 0x3C);
            DateTime fileTime = File.GetLastWriteTimeUtc(path);
            if (peOffset > 0 && peOffset + 12 <= header.Length)
            {
                int seconds = BitConverter.ToInt32(header, peOffset + 8);
                DateTime linkTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((uint)seconds);
                if (linkTime <= fileTime.AddDays(1) && linkTime.Year >= 2000)
                {
                    return linkTime;
                }
            }

            return fileTime;
        }

        /// <summary>
        /// Gets the version of the assembly.
        /// </summary>
        public static Version GetVersion(this Assembly assembly)
        {
            return assembly.GetName().Version;
        }

        /// <summary>
        /// Determines whether the assembly is a debug build: one compiled with the JIT
        /// optimiser turned off.
        /// </summary>
        public static bool IsAssemblyDebugBuild(this Assembly assembly)
        {
            DebuggableAttribute debuggable = GetAttribute<DebuggableAttribute>(assembly);
            return debuggable != null && debuggable.IsJITOptimizerDisabled;
        }
        #endregion // Public Static Methods

        #region Private Static Methods
        private static T GetAttribute<T>(Assembly assembly) where T : Attribute
        {
            return assembly.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
        #endregion // Private Static Methods
    } // LORVIVIO.Base.Reflection.AssemblyExtensions
} // LORVIVIO.Base.Reflection
