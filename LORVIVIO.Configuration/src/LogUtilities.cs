using System;
using System.IO;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Class which holds logging constants and utilities.
    /// </summary>
    public static class LogUtilities
    {
        #region Constants
        /// <summary>
        /// The format used when printing the context logged.
        /// </summary>
        public const String ContextStringFormat = "Context: {0}";
        #endregion // Constants

        #region Methods
        /// <summary>
        /// Start a universal log viewer and load the specified file.
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="cfgProvider"></param>
        public static void OpenLog(String filepath, IConfigProvider cfgProvider)
        {
            // The file is checked first so that a missing log gives FileNotFoundException rather
            // than a viewer launch failure.
            if (!File.Exists(filepath))
            {
                throw (new FileNotFoundException("Log file " + filepath + " does not exist."));
            }

            IApplicationCollection appCollection = cfgProvider.ApplicationCollection;
            IApplication viewerApp;
            if (appCollection.TryGetApplication(SolvitraApplication.UniversalLogViewer, out viewerApp))
            {
                try
                {
                    // The path is quoted so that paths with spaces reach the viewer as one
                    // argument.
                    viewerApp.LaunchApplication(String.Format("\"{0}\"", filepath));
                }
                catch (Exception ex)
                {
                    // The launch failure is wrapped and rethrown with the path; the original
                    // exception is kept as InnerException.
                    throw new Exception("Could not launch ULogViewer with log " + filepath + ".", ex);
                }
            }
            else
            {
                throw (new Exception("Could not obtain ULogViewer from application collection."));
            }
        }

        #endregion // Methods
    }

} // LORVIVIO.Configuration namespace
