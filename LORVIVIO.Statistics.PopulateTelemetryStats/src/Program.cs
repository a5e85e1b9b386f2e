/*
 * Runs a command-line job that can first sync a fixed series of asset categories through
 * AssetSyncService, then pulls telemetry through TelemetrySyncService. Main parses the options and
 * checks that a file is given only with a platform. It then picks one of three telemetry paths: a
 * single file, an explicit date range, or the most recent hours, which default to 24. Exceptions
 * from the sync and telemetry calls are logged and give exit code 3. Parse and validation errors
 * are raised before the try block, so they leave Main unhandled.
 */
using System;
using System.Linq;

using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Client.Common;

namespace LORVIVIO.Statistics.PopulateTelemetryStats
{
    /// <summary>
    /// Main program class.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Exit s succes.
        /// </summary>
        private static readonly int EXIT_SUCCESS = 0;
        /// <summary>
        /// Exit s warning.
        /// </summary>
        private static readonly int EXIT_WARNING = 1;
        /// <summary>
        /// Exit s error.
        /// </summary>
        private static readonly int EXIT_ERROR = 2;
        /// <summary>
        /// Exit s critic.
        /// </summary>
        private static readonly int EXIT_CRITIC = 3;

        /// <summary>
        /// Default number of hours of telemetry to sync.
        /// </summary>
        private const int c_defaultMaxHours = 24;

        /// <summary>
        /// Command line options.
        /// </summary>
        private static readonly string OPTION_MAX_HOURS = "hours";
        /// <summary>
        /// Command line option.
        /// </summary>
        private static readonly string OPTION_PLATFORM = "platform";
        /// <summary>
        /// Command line option.
        /// </summary>
        private static readonly string OPTION_NO_SYNC = "nosync";
        /// <summary>
        /// Command line option.
        /// </summary>
        private static readonly string OPTION_DEV = "dev";
        /// <summary>
        /// Command line option.
        /// </summary>
        private static readonly string OPTION_FILE = "file";
        /// <summary>
        /// Command line option.
        /// </summary>
        private static readonly string OPTION_START_DATE = "start";
        /// <summary>
        /// Command line option.
        /// </summary>
        private static readonly string OPTION_END_DATE = "end";
        
        /// <summary>
        /// Application log.
        /// </summary>
        private static LORVIVIO.Base.Logging.Universal.IUniversalLog m_log;

        /// <summary>
        /// Program main entry point.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        [STAThread]
        static int Main(string[] args)
        {
            // Only the catch block below changes this value, and it sets it to the critic code.
            int exitCode = Program.EXIT_SUCCESS;
            m_log = LogFactory.CreateUniversalLog("Statistics_PopulateTelemetryStats");
            LogFactory.CreateApplicationConsoleLogTarget();
            LogFactory.CreateUniversalLogFile(m_log);

            // Hours, platform, file, start and end each need an argument; nosync and dev are
            // flags. Each option also has a one-letter short form.
            LORVIVIO.Base.OS.Getopt options = new LORVIVIO.Base.OS.Getopt(args,
                new LORVIVIO.Base.OS.LongOption[] {
                        new LORVIVIO.Base.OS.LongOption(OPTION_MAX_HOURS, LORVIVIO.Base.OS.LongOption.ArgType.Required, 'h'),
                        new LORVIVIO.Base.OS.LongOption(OPTION_PLATFORM, LORVIVIO.Base.OS.LongOption.ArgType.Required, 'p'),
                        new LORVIVIO.Base.OS.LongOption(OPTION_NO_SYNC, LORVIVIO.Base.OS.LongOption.ArgType.None, 'n'),
                        new LORVIVIO.Base.OS.LongOption(OPTION_DEV, LORVIVIO.Base.OS.LongOption.ArgType.None, 'd'),
                        new LORVIVIO.Base.OS.LongOption(OPTION_FILE, LORVIVIO.Base.OS.LongOption.ArgType.Required, 'f'),
                        new LORVIVIO.Base.OS.LongOption(OPTION_START_DATE, LORVIVIO.Base.OS.LongOption.ArgType.Required, 's'),
                        new LORVIVIO.Base.OS.LongOption(OPTION_END_DATE, LORVIVIO.Base.OS.LongOption.ArgType.Required, 'e')
                   });

            // Get options.
            uint maxHours = (options.HasOption(OPTION_MAX_HOURS) ?
                uint.Parse(options.Options[OPTION_MAX_HOURS] as string) : c_defaultMaxHours);
            // Sync is on by default. The nosync flag skips only the asset sync; telemetry still
            // runs. Any hours value uint.Parse rejects, such as "-5" or "abc", has already thrown
            // above, outside the try block.
            bool performSync = !(options.HasOption(OPTION_NO_SYNC));
            // Stays null when the option is absent, and null is then passed as is to the
            // date-range and recent-hours calls.
            TELLAVOPlatform? platform = null;
            if (options.HasOption(OPTION_PLATFORM))
            {
                TELLAVOPlatform parsedPlatform;
                // Enum.TryParse is case-sensitive in this overload and also accepts numeric
                // strings, so "3" parses even if no member has that value.
                if (Enum.TryParse<TELLAVOPlatform>(options.Options[OPTION_PLATFORM] as string, out parsedPlatform) == false)
                {
                    // Thrown outside the try block, so the catch below does not log it and the
                    // exit code is not set.
                    throw new ArgumentException(String.Format("Supplied platform is not a valid TELLAVO platform. Valid values: {0}",
                        String.Join(", ", Enum.GetNames(typeof(TELLAVOPlatform)))));
                }

                platform = parsedPlatform;
            }
            bool dev = options.HasOption(OPTION_DEV);
            string file = (options.HasOption(OPTION_FILE) ? options.Options[OPTION_FILE] as string : null);
            // The file path later reads platform.Value, so this check ensures the value exists
            // before any work starts.
            if (file != null && platform.HasValue == false)
            {
                throw new ArgumentException("Make sure the platform is provided when specifying the file to use.");
            }

            // DateTime.Parse uses the current culture, and a bad value throws here before the try
            // block.
            DateTime? startDate = (options.HasOption(OPTION_START_DATE) ?
                (DateTime?)DateTime.Parse(options.Options[OPTION_START_DATE] as string) : null);
            DateTime? endDate = (options.HasOption(OPTION_END_DATE) ?
                (DateTime?)DateTime.Parse(options.Options[OPTION_END_DATE] as string) : null);

            // In dev mode the run waits for Enter before starting and again before shutting down.
            if (dev)
            {
                Console.WriteLine("Press <enter> to start client.");
                Console.ReadLine();
                Console.WriteLine();
                Console.WriteLine("Client is now running...");
            }

            try
            {
                if (performSync)
                {
                    // The branch comes from the default project configuration, and the statistics
                    // server is taken from that branch's statistics config.
                    IBranch branch = ConfigFactory.CreateConfig().Project.DefaultBranch;
                    AssetSyncService assetService = new AssetSyncService(branch, new LORVIVIO.Statistics.Common.Config.StatisticsConfig(branch).DefaultServer);
                    assetService.SyncCaptureRelatedStrings();
                    assetService.SyncClipDictionaries();
                    assetService.SyncCutscenes();
                    assetService.SyncDrawLists();
                    assetService.SyncLevels();
                    assetService.SyncMemoryNames();
                    assetService.SyncMissions();
                    assetService.SyncMiniGameVariants();
                    assetService.SyncRadioStations();
                    assetService.SyncRanks();
                    assetService.SyncShops();
                    assetService.SyncShopItems();
                    assetService.SyncTVShows();
                    assetService.SyncUnlocks();
                    assetService.SyncVehicles();
                    assetService.SyncWeapons();
                    assetService.SyncWebSites();
                    // Reached only if every sync call succeeds. An exception from any of them
                    // jumps to the catch and skips Dispose.
                    assetService.Dispose();
                }

                // Telemetry runs whether or not the asset sync was performed.
                TelemetrySyncService telemetryService = new TelemetrySyncService();
                // A file takes precedence over dates. Both start and end must be given for the
                // range path; with only start, the run falls back to the last maxHours hours and
                // ignores the start date.
                if (file != null)
                {
                    telemetryService.ProcessTelemetryFile(file, platform.Value);
                }
                else if (startDate != null && endDate != null)
                {
                    telemetryService.SyncTelemetryForDateRange(startDate.Value, endDate.Value, platform);
                }
                else
                {
                    telemetryService.SyncRequiredTelemetry(platform, maxHours);
                }
            }
            catch (Exception ex)
            {
                // Any failure in asset sync or telemetry ends here, so a partial sync is possible
                // before the critic exit code is set.
                Log.Log__Exception(ex, "Unexpected exception occurred while populating telemetry stats.");
                exitCode = Program.EXIT_CRITIC;
            }

            if (dev)
            {
                Console.WriteLine("Press <enter> to stop client.");
                Console.ReadLine();
            }

			// Logging is shut down before the exit code is recorded. The code is set on
			// Environment.ExitCode and also returned from Main.
			LogFactory.ApplicationShutdown(LogFactory.ShutdownMode.HandleNewThreads);
            Environment.ExitCode = exitCode;

            return (exitCode);
        }
    } // Program
} // LORVIVIO.Statistics.PopulateTelemetryStats
