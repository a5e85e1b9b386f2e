/*
 * Command-line tool that empties a project's cache directory. It sets up logging with a console
 * target, then parses the declared long options. It checks that the project's cache directory
 * exists and hands it to Cache.ClearDirectory. The outcome becomes the process exit code, and any
 * exception is logged and counted as failure.
 */
using System;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using System.IO;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Base.OS;

namespace LORVIVIO.Pipeline.ClearCache
{

    class Program
    {
        #region Constants
        /// <summary>
        /// Option names matched against the parsed command line; the wildcard option needs an
        /// argument, while no-recursive is a bare flag.
        /// </summary>
        private static readonly String OPTION_WILDCARD = "wildcard";
        private static readonly String OPTION_NORECURSIVE = "no-recursive";
        #endregion // Constants

        #region Controller Methods
        static int Main(string[] args)
        {
            LORVIVIO.Base.Logging.LogFactory.Initialize(null, true);
            IUniversalLog iLog = LORVIVIO.Base.Logging.LogFactory.ApplicationLog;
            LORVIVIO.Base.Logging.LogFactory.CreateApplicationConsoleLogTarget();

            LongOption[] opts = new LongOption[] {
                new LongOption(OPTION_WILDCARD, LongOption.ArgType.Required,
                    "Wildcard of files to delete (default: *.*)."),
                new LongOption(OPTION_NORECURSIVE, LongOption.ArgType.None,
                    "Disable cache directory recursion.")                
            };
            // Parses args against the declared options; the resulting object also supplies the
            // project whose cache directory is cleared.
            CommandOptions options = new CommandOptions(args, opts);

            // Check we have been given a cache directory to clear.
            if ( !Directory.Exists(options.Project.CacheDirectory) )
            {
                iLog.Warning("Project cache directory: {0} does not exist.  Exiting.", 
                    options.Project.CacheDirectory);
                // A missing cache directory means there is nothing to clear, so the tool exits
                // with success.
                return (Constants.Exit_Success);
            }
            iLog.Message("Clearing out project cache directory: {0}.",
                    options.Project.CacheDirectory);

            bool result = true;
            string wildcard = null;

            if (options.ContainsOption(OPTION_WILDCARD))
            {
                wildcard = (string)options[OPTION_WILDCARD];
            }
            bool recursive = !options.ContainsOption(OPTION_NORECURSIVE);            

            try
            {
                // Writes the directory as a prefix on the console, without a newline, before
                // clearing starts.
                Console.Write("[{0}] ", options.Project.CacheDirectory);
                result = Cache.ClearDirectory(iLog, options.Project.CacheDirectory);
            }
            catch (Exception ex)
            {
                // Logging the exception and setting failure lets Main still return an exit code
                // instead of ending with an unhandled exception.
                iLog.ToolException(ex, "Unhandled exception.");
                result = false;
            }

            // A false result from ClearDirectory, or a caught exception, gives Exit_Failure.
            if (!result)
            {
                return (Constants.Exit_Failure);
            }
            else
            {
                return (Constants.Exit_Success);
            }
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Pipeline.ClearCache namespace
