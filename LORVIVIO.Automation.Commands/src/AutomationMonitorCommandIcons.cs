using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Automation.Commands
{
    /// <summary>
    /// Provides all the icons that are used by the custom commands defined in this assembly.
    /// </summary>
    public static class AutomationMonitorCommandIcons
    {
        #region Static Member Data

        /// <summary>
        /// Guards the lazy creation of both icons, so each bitmap is built at most once even when
        /// several threads ask for it together.
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// The bitmap image for the <see cref="AutomationMonitorCommands.DownloadJobOutput"/>
        /// command if it has already been created (otherwise null).
        /// </summary>
        private static BitmapSource _downloadJobOutput;

        /// <summary>
        /// The bitmap image for the <see cref="AutomationMonitorCommands.DownloadJobLog"/>
        /// command if it has already been created (otherwise null).
        /// </summary>
        private static BitmapSource _downloadJobLog;

        #endregion // Static Member Data

        #region Properties

        /// <summary>
        /// Gets the bitmap image for the
        /// <see cref="AutomationMonitorCommands.DownloadJobOutput"/> command.
        /// </summary>
        public static BitmapSource DownloadJobOutput
        {
            get
            {
                // The first check skips the lock once the bitmap exists; the second check inside
                // the lock stops a thread that waited from loading it again.
                if (_downloadJobOutput == null)
                {
                    lock (_syncRoot)
                    {
                        if (_downloadJobOutput == null)
                        {
                            _downloadJobOutput = EnsureLoaded("Download.png");
                        }
                    }
                }

                return _downloadJobOutput;
            }
        }

        /// <summary>
        /// Gets the bitmap image for the
        /// <see cref="AutomationMonitorCommands.DownloadJobLog"/> command.
        /// </summary>
        public static BitmapSource DownloadJobJog
        {
            // Same double-checked pattern as DownloadJobOutput, backed by a separate field.
            get
            {
                if (_downloadJobLog == null)
                {
                    lock (_syncRoot)
                    {
                        if (_downloadJobLog == null)
                        {
                            _downloadJobLog = EnsureLoaded("UniversalLog.png");
                        }
                    }
                }

                return _downloadJobLog;
            }
        }


        /// <summary>
        /// Builds a pack URI into this assembly's Resources folder, so the image must be compiled
        /// into the assembly as a resource under that name.
        /// </summary>
        private static BitmapSource EnsureLoaded(string resourceName)
        {
            // Uses this assembly's own name, so the URI keeps working if the assembly is loaded by
            // another application.
            String assemblyName = typeof(AutomationMonitorCommandIcons).Assembly.GetName().Name;
            string rawUri =
                String.Format(
                    CultureInfo.InvariantCulture,
                    "pack://application:,,,/{0};component/Resources/{1}",
                    assemblyName,
                    resourceName);
            Uri uri = new Uri(rawUri, UriKind.RelativeOrAbsolute);
            // A missing resource does not surface here, because the image is only decoded once
            // something reads it.
            return new BitmapImage(uri);
        }
        #endregion // Properties
    }
} // LORVIVIO.Automation.Commands namespace
