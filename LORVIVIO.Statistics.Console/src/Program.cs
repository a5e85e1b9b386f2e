/*
 * Runs a console, interactive or scripted, that takes text commands and drives statistics sync
 * jobs against a chosen server. Main reads the branch and server from the command line and sets up
 * logging. It then passes each line, from a script file or from typed input, to HandleCommand,
 * which splits it into a command word and arguments, and to ParseCommand, which sends it to one
 * Command* handler. The branch and server sit in static fields set once in Main and read by the
 * lazily built AssetSyncService, the build lookup and the prompt, so they must be set before any
 * command runs. Build-related commands first resolve a build through GetBuild, which creates the
 * build on the server when it is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Statistics.Client.Common;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Console.Util;

namespace LORVIVIO.Statistics.Console
{

    class Program
    {
        #region Command Results
        /// <summary>
        /// Outcome of one command line: Ignored for an empty line, Exit for the exit command and Ok
        /// for everything else, including unknown commands and handlers that logged an error; only
        /// Exit changes what the input loops do.
        /// </summary>
        private enum CommandResult
        {
            Ok,
            Ignored,
            Exit,
        };
        #endregion // Command Results

        #region Constants
        /// <summary>
        /// Context tag passed with every ErrorCtx and MessageCtx call in the command handlers.
        /// </summary>
        private static readonly String LOG_CTX = "Console";
        /// <summary>
        /// Long option names read in Main; both take an optional value, which Main casts to String.
        /// </summary>
        private static readonly String OPT_SERVER = "server";
        private static readonly String OPT_SCRIPT = "script";
        /// <summary>
        /// Each tab or space splits a token, and runs of them are not merged, so two spaces in a
        /// row yield an empty argument that counts toward the argument checks in the handlers.
        /// </summary>
        private static readonly char[] COMMAND_DELIMITERS = new char[] { '\t', ' ' };

        // Commands
        private const String CMD_HELP = "help";
        /// <summary>
        /// Command words are compared with the lowercased first token, so typed commands match in
        /// any letter case as long as these constants stay lowercase.
        /// </summary>
        private const String CMD_EXIT = "exit";
        private const String CMD_SYNC_ASSETS = "sync-assets";
        private const String CMD_SYNC_STATS = "sync-stats";
        private const String CMD_SYNC_PROFILE_STAT_DEFS = "sync-profilestatdefs";
        private const String CMD_SET_BUILD_FLAG = "build-flag";
        private const String CMD_PRESET = "preset";
        /// <summary>
        /// Lines printed by the help command, in this order, as the command word and its usage
        /// text; ParseCommand does not read this table, so a new command needs both a switch case
        /// there and an entry here.
        /// </summary>
        private static readonly KeyValuePair<String, String>[] CMD_INFORMATION = new KeyValuePair<String, String>[] {
                new KeyValuePair<String, String>(CMD_HELP, "Display this command/help information."),
                new KeyValuePair<String, String>(CMD_EXIT, "Exit console."),
                new KeyValuePair<String, String>(CMD_SYNC_ASSETS, "<ASSET> Syncs a particular asset type to the server."),
                new KeyValuePair<String, String>(CMD_SYNC_STATS, "<ASSET> <BUILD> Syncs per build stats for a particular asset type."),
                new KeyValuePair<String, String>(CMD_SYNC_PROFILE_STAT_DEFS, "Syncs profile stat definitions from social club services."),
                new KeyValuePair<String, String>(CMD_SET_BUILD_FLAG, "<BUILD> <FLAG> <VALUE> Sets a particular flag for a build."),
                new KeyValuePair<String, String>(CMD_PRESET, "<DAILY|WEEKLY> [DATE] Creates a particular type of preset with an optional date."),
            };

        /// <summary>
        /// Path to the local version file; the $(common) token is expanded through the branch
        /// environment in GetBuildVersion.
        /// </summary>
        private const String BUILD_VERSION_FILE = "$(common)\\data\\version.txt";
        /// <summary>
        /// Marker line in the version file; the version number is expected on the line right after
        /// it.
        /// </summary>
        private const String VERSION_NUMBER_TAG = "[VERSION_NUMBER]";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Universal log object for this application.
        /// </summary>
        private static IUniversalLog s_log;
        /// <summary>
        /// Log file target created from s_log in InitialiseConsole and held for the life of the
        /// process.
        /// </summary>
        private static IUniversalLogTarget s_logFile;
        /// <summary>
        /// Branch taken from the command-line options in Main; used to build the config, to expand
        /// the version file path and to construct AssetSyncService.
        /// </summary>
        private static IBranch s_branch;
        /// <summary>
        /// Server chosen in Main, either the configured default or the one named by the server
        /// option; every service client and the prompt use it.
        /// </summary>
        private static IServer s_server;
        #endregion // Member Data

        #region Member Functions
        private static AssetSyncService m_assetSyncService = null;
        /// <summary>
        /// Created on first use from s_branch and s_server and then reused by every later sync
        /// command, so it keeps the server that was set when the first sync ran.
        /// </summary>
        private static AssetSyncService AssetSyncService
        {
            get
            {
                if (m_assetSyncService == null)
                {
                    m_assetSyncService = new AssetSyncService(s_branch, s_server);
                }
                return m_assetSyncService;
            }
        }

        /// <summary>
        /// Application entry point.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            try
            {
                LongOption[] lopts = new LongOption[] {
                    new LongOption(OPT_SERVER, LongOption.ArgType.Optional, "Server to connect to."),
                    new LongOption(OPT_SCRIPT, LongOption.ArgType.Optional, "Command script filename to execute (e.g. for batching jobs)."),
                };

                // Parses the raw arguments against the long options; the branch comes from the
                // options object rather than from any option declared here.
                CommandOptions op = new CommandOptions(args, lopts);
                s_branch = op.Branch;

                // Sets s_log, so logging works from here on; any command handler or path that logs
                // must run after this call.
                InitialiseConsole();
                IStatisticsConfig config = new StatisticsConfig(op.Branch);
                // Without the server option the config's default server is used; with it, the
                // option's value names an entry in the config's server table.
                if (!op.ContainsOption(OPT_SERVER))
                {
                    s_server = config.DefaultServer;
                }
                else
                {
                    String serverName = (String)op[OPT_SERVER];
                    s_server = config.Servers[serverName];
                }

                // The following isn't terribly elegant but it works.
                if (op.ContainsOption(OPT_SCRIPT))
                {
                    String filename = (String)op[OPT_SCRIPT];
                    // A missing script file is logged, and Main still returns the success code.
                    if (File.Exists(filename))
                    {
                        CommandResult cmdResult = CommandResult.Ignored;
                        using (StreamReader fs = new StreamReader(filename))
                        {
                            String commandString = String.Empty;
                            // Each line runs as a command, in order, until Exit or end of file; an
                            // exception from a script command is not caught here, so it ends the
                            // whole run through the outer catch with the failure code.
                            while ((commandString = fs.ReadLine()) != null)
                            {
                                cmdResult = HandleCommand(op, commandString);
                                if (CommandResult.Exit == cmdResult)
                                {
                                    s_log.Message("Exiting...");
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        s_log.ErrorCtx(LOG_CTX, "Script file: {0} does not exist.  Exiting.", filename);
                    }
                }
                else
                {
                    // Each typed command runs inside its own try, so a failing command is logged
                    // and the prompt comes back.
                    bool continueExecution = true;
                    while (continueExecution)
                    {
                        PrettyPrintCaret();
                        // ReadLine returns null at end of input (redirected input): that ends the
                        // program as the end of a script does.
                        String commandString = System.Console.ReadLine();
                        if (null == commandString)
                            break;
                        // Starts as Ignored so that a command which throws leaves the loop
                        // running.
                        CommandResult commandResult = CommandResult.Ignored;
                        try
                        {
                            commandResult = HandleCommand(op, commandString);
                        }
                        catch (Exception e)
                        {
                            s_log.Exception(e, "Failed to run command.");
                        }

                        if (CommandResult.Exit == commandResult)
                        {
                            s_log.Message("Exiting...");
                            continueExecution = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The stack trace is written straight to the console as well as to the log.
                System.Console.WriteLine(ex.StackTrace);
                s_log.Exception(ex, "Statistics Console exception");
                return (LORVIVIO.Pipeline.Core.Constants.Exit_Failure);
            }
            finally
            {
                // Runs on both the success and the failure path, so logging is shut down before
                // either exit code is returned.
                Shutdown();
            }

            return (LORVIVIO.Pipeline.Core.Constants.Exit_Success);
        }

        private static void InitialiseConsole()
        {
            // The window title comes from the entry assembly's description attribute and stays
            // unchanged when the attribute is absent.
            System.Reflection.Assembly consoleAssembly = System.Reflection.Assembly.GetEntryAssembly();
            AssemblyDescriptionAttribute attrib = consoleAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false).OfType<AssemblyDescriptionAttribute>().FirstOrDefault();
            if (attrib != null)
                System.Console.Title = attrib.Description;

            // Logging is set up in this order: the factory, then the universal log, then its file
            // target, then the console target.
            LogFactory.Initialize();
            s_log = LogFactory.CreateUniversalLog("Statistics Console");
            s_logFile = LogFactory.CreateUniversalLogFile(s_log);
            LogFactory.CreateApplicationConsoleLogTarget();

            // Ctrl+C or Ctrl+Break runs ShutdownKill; since the handler leaves Cancel unset, the
            // process still terminates after it returns.
            System.Console.CancelKeyPress += new ConsoleCancelEventHandler(ShutdownKill);
        }

        /// <summary>
        /// Actually handle the incoming command.
        /// </summary>
        /// <param name="options"></param>
        /// <param name="commandString"></param>
        private static CommandResult HandleCommand(CommandOptions options, String commandString)
        {
            // Null or empty lines, such as blank script lines, do nothing; a line of only spaces
            // is not empty and reaches ParseCommand with an empty command word, which is reported
            // as not implemented.
            if (String.IsNullOrEmpty(commandString))
                return (CommandResult.Ignored);

            String[] commandTokens = commandString.Split(COMMAND_DELIMITERS);
            if (commandTokens.Length == 0)
                return (CommandResult.Ignored);

            // Only the command word is lowercased; arguments keep their case, and each handler
            // uppercases them where it compares them. For example "SYNC-ASSETS weapons" gives the
            // command "sync-assets" and the arguments ["weapons"].
            String base_command = commandTokens[0].ToLower();
            String[] arguments = new String[0];
            if (commandTokens.Length > 1)
            {
                // Copies every token after the first, so "build-flag local AssetStats true" gives
                // three arguments.
                arguments = new String[commandTokens.Length - 1];
                Array.Copy(commandTokens, 1, arguments, 0, (commandTokens.Length - 1));
            }

            return (ParseCommand(options, base_command, arguments));
        }

        private static void Shutdown()
        {
            // Also reached from ShutdownKill when the console is killed.
            s_log.Message("Shutting down Statistics Console");
            LogFactory.ApplicationShutdown();
        }

        /// <summary>
        /// Display help for this console application.
        /// </summary>
        /// <param name="options"></param>
        private static void ShowHelp(CommandOptions options)
        {
            // Prints the usage of the command-line options from CommandOptions, not the console
            // command list that CommandHelpHandler logs.
            System.Console.WriteLine(options.GetUsage());
        }

        /// <summary>
        /// Parse command and any subsequent arguments.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private static CommandResult ParseCommand(CommandOptions options, String command, String[] arguments)
        {
            // Every command other than exit yields Ok, whether or not its handler succeeded.
            CommandResult result = CommandResult.Ok;
            // Blank lines before and after frame each command's output.
            System.Console.WriteLine();
            switch (command)
            {
                case CMD_EXIT: result = CommandResult.Exit; break;
                case CMD_HELP: CommandHelpHandler(options, command, arguments); break;
                case CMD_SYNC_ASSETS: CommandSyncAsset(options, command, arguments); break;
                case CMD_SYNC_STATS: CommandSyncAssetStats(options, command, arguments); break;
                case CMD_SYNC_PROFILE_STAT_DEFS: CommandSyncProfileStatDefinitions(options, command, arguments); break;
                case CMD_SET_BUILD_FLAG: CommandSetBuildFlag(options, command, arguments); break;
                case CMD_PRESET: CommandGeneratePreset(options, command, arguments); break;
                // Unknown words end up here and are logged, not thrown, so a script keeps going
                // past them.
                default: CommandNotImplementedHandler(options, command, arguments); break;
            }
            System.Console.WriteLine();
            return (result);
        }

        private static void CommandNotImplementedHandler(CommandOptions options, String command, String[] arguments)
        {
            s_log.ErrorCtx(LOG_CTX, "Command '{0}' ({1} arguments) not implemented.  Ignoring.", command, arguments.Length);
        }

        private static void CommandHelpHandler(CommandOptions options, String command, String[] arguments)
        {
            // Lists CMD_INFORMATION; the argument handlers also call this after logging a bad
            // argument count.
            s_log.MessageCtx(LOG_CTX, "Available console commands:");
            foreach (KeyValuePair<String, String> pair in CMD_INFORMATION)
                s_log.MessageCtx(LOG_CTX, "{0}\t{1}", pair.Key, pair.Value);
        }

        private static void CommandSyncAsset(CommandOptions options, String command, String[] arguments)
        {
            // Exactly one argument, the asset type, is accepted.
            if (1 != arguments.Length)
            {
                s_log.ErrorCtx(LOG_CTX, "Invalid number of arguments ({0}); expecting 1: <ASSET>.", arguments.Length);
                CommandHelpHandler(options, command, arguments);
                return;
            }
            String argument = arguments[0];
            // The asset name matches in any letter case because it is uppercased first; each case
            // calls one sync method on the shared AssetSyncService, and an unknown name is only
            // logged.
            switch (argument.ToUpper())
            {
                case ("ARCHETYPES"): AssetSyncService.SyncArchetypes(); break;

                case ("CAPTURESTRINGS"): AssetSyncService.SyncCaptureRelatedStrings(); break;
                case ("CASHPACKS"): AssetSyncService.SyncCashPacks(); break;
                case ("CLIPDICTIONARIES"): AssetSyncService.SyncClipDictionaries(); break;
                case ("CHARACTERS"): AssetSyncService.SyncCharacters(); break;
                case ("CUTSCENES"): AssetSyncService.SyncCutscenes(); break;
                case ("DRAWLISTS"): AssetSyncService.SyncDrawLists(); break;
                
                case ("ENTITIES"): AssetSyncService.SyncEntities(); break;
                
                case ("LEVELS"): AssetSyncService.SyncLevels(); break;
                
                case ("MAPAREAS"): AssetSyncService.SyncMapAreas(); break;
                case ("MAPSECTIONS"): AssetSyncService.SyncMapSections(); break;
                case ("MEMORYNAMES"): AssetSyncService.SyncMemoryNames(); break;
                case ("MINIGAMEVARIANTS"): AssetSyncService.SyncMiniGameVariants(); break;
                case ("MISSIONS"): AssetSyncService.SyncMissions(); break;
                case ("MOVIES"): AssetSyncService.SyncMovies(); break;

                case ("PROPERTIES"): AssetSyncService.SyncProperties(); break;
                case ("RADIOSTATIONS"): AssetSyncService.SyncRadioStations(); break;
                case ("RANKS"): AssetSyncService.SyncRanks(); break;
                case ("ROOMS"): AssetSyncService.SyncRooms(); break;

                case ("SHOPS"): AssetSyncService.SyncShops(); break;
                case ("SHOPITEMS"): AssetSyncService.SyncShopItems(); break;

                case ("TVSHOWS"): AssetSyncService.SyncTVShows(); break;

                case ("UNLOCKS"): AssetSyncService.SyncUnlocks(); break;

                case ("VEHICLES"): AssetSyncService.SyncVehicles(); break;

                case ("WEAPONS"): AssetSyncService.SyncWeapons(); break;
                case ("WEBSITES"): AssetSyncService.SyncWebSites(); break;

                case ("XPCATEGORIES"): AssetSyncService.SyncXPCategories(); break;
                case ("XPTYPES"): AssetSyncService.SyncXPTypes(); break;

                default:
                    s_log.ErrorCtx(LOG_CTX, "Unknown asset type supplied: {0}.", argument);
                    break;
            }
        }

        private static void CommandSyncAssetStats(CommandOptions options, String command, String[] arguments)
        {
            // Accepts one or two arguments: the asset type and an optional build identifier.
            if (arguments.Length < 1 || arguments.Length > 2)
            {
                s_log.ErrorCtx(LOG_CTX, "Invalid number of arguments ({0}); expecting 2: <ASSET> [BUILD].", arguments.Length);
                CommandHelpHandler(options, command, arguments);
                return;
            }
            String argument = arguments[0];
            String buildIdentifier = null;
            if (arguments.Length > 1)
            {
                buildIdentifier = arguments[1];
            }
            else
            {
                // Try and determine from local filesystem.
                buildIdentifier = GetBuildVersion(options.Branch);
                // When no build is given, the version read from the local version file is used;
                // without a usable version the command stops before it touches the server.
                if (buildIdentifier == null)
                {
                    s_log.ErrorCtx(LOG_CTX, "Unable to determine the local build version from the {0} file.", BUILD_VERSION_FILE);
                    return;
                }
            }

            // GetBuild runs before the asset type is checked, so even an unknown asset type
            // fetches the build, or creates it on the server, first.
            BuildDto build = GetBuild(buildIdentifier);

            // Matching works as in CommandSyncAsset, and each case passes the resolved build to
            // one AssetSyncService method; MAPAREAS and MAPSECTIONS call Update methods, the rest
            // call Sync methods.
            switch (argument.ToUpper())
            {
                case ("ARCHETYPES"): AssetSyncService.SyncArchetypeStats(build); break;

                case ("CARGENS"): AssetSyncService.SyncCarGens(build); break;
                case ("CLIPDICTIONARIES"): AssetSyncService.SyncClipDictionaryStats(build); break;
                case ("CHARACTERS"): AssetSyncService.SyncCharacterStats(build); break;
                case ("CUTSCENES"): AssetSyncService.SyncCutsceneStats(build); break;

                case ("ENTITIES"): AssetSyncService.SyncEntityStats(build); break;

                case ("LEVELS"): AssetSyncService.SyncLevelStats(build); break;

                case ("MAPAREAS"): AssetSyncService.UpdateMapAreaStats(build); break;
                case ("MAPHIERARCHIES"): AssetSyncService.SyncMapHierarchy(build); break;
                case ("MAPSECTIONS"): AssetSyncService.UpdateMapSectionStats(build); break;

                case ("SPAWNPOINTS"): AssetSyncService.SyncSpawnPoints(build); break;

                case ("VEHICLES"): AssetSyncService.SyncVehicleStats(build); break;

                case ("WEAPONS"): AssetSyncService.SyncWeaponStats(build); break;

                default:
                    s_log.ErrorCtx(LOG_CTX, "Unknown asset type supplied: {0}.", argument);
                    break;
            }
        }

        /// <summary>
        /// Syncs all of the profile stat definitions we acquire from social club services
        /// </summary>
        private static void CommandSyncProfileStatDefinitions(CommandOptions options, String command, String[] arguments)
        {
            // Takes no arguments; any argument makes it print help and stop.
            if (0 != arguments.Length)
            {
                s_log.ErrorCtx(LOG_CTX, "Invalid number of arguments ({0}); expecting 0.", arguments.Length);
                CommandHelpHandler(options, command, arguments);
                return;
            }

            // A new processor is built for each run, bound to the current server.
            ProfileStatDefinitionProcessor processor = new ProfileStatDefinitionProcessor(s_server);
            processor.SyncProfileStatDefinitions();
        }

        /// <summary>
        /// Enables/Disables a particular flag of a particular build
        /// </summary>
        private static void CommandSetBuildFlag(CommandOptions options, String command, String[] arguments)
        {
            // Needs exactly three arguments: build identifier, flag name and value.
            if (3 != arguments.Length)
            {
                s_log.ErrorCtx(LOG_CTX, "Invalid number of arguments ({0}); expecting 3: <BUILD> <FLAG> <VALUE>.", arguments.Length);
                CommandHelpHandler(options, command, arguments);
                return;
            }

            String buildId = arguments[0];
            String flagName = arguments[1];
            bool flagValue;
            // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
            // whitespace; anything else, such as "1" or "yes", stops the command.
            if (!bool.TryParse(arguments[2], out flagValue))
            {
                s_log.ErrorCtx(LOG_CTX, "Invalid value argument ({0}); expecting a boolean (True/False).", arguments[2]);
                return;
            }

            // special case for when we specify Local and want to use the local build number
            if (buildId.ToLower() == "local")
            {
                // "local" in any letter case is replaced by the version from the local version
                // file, so "build-flag LOCAL AssetStats false" works on the local build.
                buildId = GetBuildVersion(options.Branch);
                if (buildId == null)
                {
                    s_log.ErrorCtx(LOG_CTX, "Unable to determine the local build version from the {0} file.", BUILD_VERSION_FILE);
                    return;
                }
            }

            // The build is fetched or created before the flag name is checked, so an unknown flag
            // can still leave a newly created build on the server.
            BuildDto build = GetBuild(buildId);
            bool madeChanges = false;

            // Flag names match in any letter case; ASSETSTATS is the only flag, and it sets
            // HasAssetStats.
            switch (flagName.ToUpper())
            {
                case ("ASSETSTATS"):
                    build.HasAssetStats = flagValue;
                    madeChanges = true;
                    break;

                default:
                    s_log.ErrorCtx(LOG_CTX, "Unknown build flag supplied: {0}.", flagName);
                    break;
            }

            // The build is written back only when a known flag changed it, keyed by its own
            // identifier.
            if (madeChanges)
            {
                using (BuildClient client = new BuildClient(s_server))
                {
                    client.PutAsset(build.Identifier, build);
                }
            }
        }

        /// <summary>
        /// Create weekly/daily presets if they don't already exist
        /// </summary>
        private static void CommandGeneratePreset(CommandOptions options, String command, String[] arguments)
        {
            // One or two arguments: the preset type and an optional date.
            if (arguments.Length < 1 || arguments.Length > 2)
            {
                s_log.ErrorCtx(LOG_CTX, "Invalid number of arguments ({0}); expecting 1 or 2: <DAILY|WEEKLY> [DATE].", arguments.Length);
                CommandHelpHandler(options, command, arguments);
                return;
            }

            String type = arguments[0].ToUpper();
            // Without a date argument, the current UTC time is the reference point.
            DateTime latestDataDate = DateTime.UtcNow;
            bool specifiedDate = false;
            if (arguments.Length > 1)
            {
                specifiedDate = true;
                // DateTime.TryParse reads the date with the current culture's rules; on failure
                // help is printed and nothing is created.
                if (!DateTime.TryParse(arguments[1], out latestDataDate))
                {
                    s_log.ErrorCtx(LOG_CTX, "Unparseable date supplied as second argument. Needs to be of format 2013-01-01.");
                    CommandHelpHandler(options, command, arguments);
                    return;
                }
            }

            DateTime start;
            DateTime end;
            
            string presetName;

            // Each branch yields a span from start up to end; a given date selects the span that
            // contains it, while no date selects the last full span before the current one.
            if (type == "DAILY")
            {
                if (specifiedDate)
                {
                    // A given date covers that whole day, from its midnight to the next midnight.
                    start = latestDataDate.Date;
                    end = latestDataDate.Date.AddDays(1);
                }
                else
                {
                    // With no date the span is yesterday: start is midnight of the previous UTC
                    // day and end is midnight of the current one.
                    start = latestDataDate.Date.AddDays(-1);
                    end = latestDataDate.Date;
                }

                // Daily presets are named by the start day in the current culture's short date
                // format.
                presetName = start.ToString("d");
            }
            else if (type == "WEEKLY")
            {
                if (specifiedDate)
                {
                    // A given date covers the week that StartOfWeek with Sunday places it in,
                    // seven days from that boundary.
                    start = latestDataDate.StartOfWeek(DayOfWeek.Sunday);
                    end = latestDataDate.StartOfWeek(DayOfWeek.Sunday).AddDays(7);
                }
                else
                {
                    // With no date the span is the previous full week: it ends at the current
                    // week's StartOfWeek(Sunday) boundary and starts seven days before it.
                    start = latestDataDate.StartOfWeek(DayOfWeek.Sunday).AddDays(-7);
                    end = latestDataDate.StartOfWeek(DayOfWeek.Sunday);
                }

                System.Globalization.Calendar cal = new System.Globalization.GregorianCalendar(System.Globalization.GregorianCalendarTypes.Localized);
                // The week number counts Sunday as the first day and uses the first-four-day-week
                // rule, so a partial week of fewer than four days at the start of a year counts as
                // the last week of the year before.
                int week = cal.GetWeekOfYear(start, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Sunday);
                // The name combines start's year, that week number and the start and end dates in
                // short date form; the year is taken from start even when the span crosses into a
                // new year.
                presetName = String.Format("{0} - Week {1} ({2:d} - {3:d})", start.Year, week, start, end);
            }
            else
            {
                // Any type other than DAILY or WEEKLY, in any letter case, is rejected here.
                s_log.ErrorCtx(LOG_CTX, "Invalid argument; expecting 1: <DAILY|WEEKLY>.");
                CommandHelpHandler(options, command, arguments);
                return;
            }
            

            // create the reports if they don't exist already
            PresetHelper helper = new PresetHelper(s_server, s_log);
            // Reports are cached for the span under the preset name; whether existing reports are
            // skipped is left to PresetHelper.
            helper.CacheReports(start, end, presetName);
        }

        /// <summary>
        /// Pretty print cursor.
        /// </summary>
        private static void PrettyPrintCaret()
        {
            // The prompt shows the local user name and the selected server's address, so s_server
            // must be set before the loop starts.
            System.Console.Write("{0}@{1} > ", Environment.UserName, s_server.Address);
        }

        /// <summary>
        /// Pretty-print a table (with colours).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="header"></param>
        /// <param name="objects"></param>
        /// <param name="formatter"></param>
        private static void PrettyPrintTable<T>(String header, IEnumerable<T> objects, Action<T> formatter)
        {
            // The current colours are saved first and restored in the finally block, even if the
            // formatter throws.
            ConsoleColor foregroundColour = System.Console.ForegroundColor;
            ConsoleColor backgroundColour = System.Console.BackgroundColor;
            try
            {
                ConsoleColor bgColour1 = ConsoleColor.DarkGray;
                ConsoleColor fgColour1 = ConsoleColor.Gray;
                System.Console.WriteLine(header);
                int n = 0;
                foreach (T obj in objects)
                {
                    System.Console.ForegroundColor = fgColour1;
                    System.Console.BackgroundColor = bgColour1;
                    // The formatter writes one row with the colours already set; the header above
                    // uses the console's original colours.
                    formatter(obj);
                    // Rows alternate: the first is printed gray on dark gray, and the colours swap
                    // after each row, so the second is dark gray on gray, the third gray on dark
                    // gray, and so on.
                    if (n % 2 == 0)
                    {
                        fgColour1 = ConsoleColor.DarkGray;
                        bgColour1 = ConsoleColor.Gray;
                    }
                    else
                    {
                        bgColour1 = ConsoleColor.DarkGray;
                        fgColour1 = ConsoleColor.Gray;
                    }
                    ++n;
                }
            }
            finally
            {
                System.Console.ForegroundColor = foregroundColour;
                System.Console.BackgroundColor = backgroundColour;
            }
        }

        /// <summary>
        /// Helper method to read the local build version from the version file.
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        private static String GetBuildVersion(IBranch branch)
        {
            // Expands $(common) through the branch environment; a missing file yields null.
            String filename = branch.Environment.Subst(BUILD_VERSION_FILE);
            if (!System.IO.File.Exists(filename))
                return (null);

            String version = null;
            using (System.IO.StreamReader sr = new System.IO.StreamReader(filename))
            {
                String line;
                // Lines are skipped until one contains the tag; only the single line after it is
                // then considered.
                bool readLine = false;
                while ((line = sr.ReadLine()) != null)
                {
                    if (!readLine)
                    {
                        if (line.Contains(VERSION_NUMBER_TAG))
                        {
                            readLine = true;
                        }
                        continue;
                    }

                    // That line must be digits, an optional dot and optional digits, such as "123"
                    // or "123.4"; a line that doesn't match ends the search with null, as does a
                    // tag with no line after it.
                    Regex regex = new Regex("^(?'major'\\d+)\\.?(?'minor'\\d+)?$");
                    if (!regex.IsMatch(line))
                    {
                        break;
                    }
                    else
                    {
                        // The matching line is returned as read, dot included, and callers use it
                        // as the build identifier.
                        version = line;
                        break;
                    }
                }
            }
            return (version);
        }

        /// <summary>
        /// Returns the build object with the specified identifier, creating it
        /// if it doesn't exist.
        /// </summary>
        /// <param name="buildIdentifier"></param>
        /// <returns></returns>
        private static BuildDto GetBuild(String buildIdentifier)
        {
            BuildDto build = null;
            // One client serves both the lookup and any creation.
            using (BuildClient client = new BuildClient(s_server))
            {
                try
                {
                    // The server answers a missing build with a fault, which falls through to
                    // creating the build; any other failure of the lookup (network, timeout) is
                    // thrown on, so no build that may exist is put again.
                    build = client.GetByIdentifier(buildIdentifier);
                }
                catch (System.ServiceModel.FaultException)
                {
                }

                // A null result, or a fault caught above, leads to a new build.
                if (build == null)
                {
                    Log.Log__Message("Creating new build with identifier '{0}'", buildIdentifier);
                    build = new BuildDto();
                    build.Identifier = buildIdentifier;
                    // The game version is derived from the identifier's digits; an identifier that
                    // isn't of the digits-and-dot form leaves it null.
                    build.GameVersion = GetGameVersionForBuild(buildIdentifier);
                    // The build kept is the object the server returns from the put, not the one
                    // built locally.
                    build = client.PutAsset(buildIdentifier, build);
                }
                else
                {
                    Log.Log__Message("Retrieved existing build with identifier '{0}'", buildIdentifier);
                }

            }

            return (build);
        }

        /// <summary>
        /// Returns a nullable uint holding the game version number encoded in the specified
        /// build identifier.
        /// </summary>
        /// <param name="buildIdentifier"></param>
        /// <returns></returns>
        static uint? GetGameVersionForBuild(String buildIdentifier)
        {
            // Same pattern as in GetBuildVersion: major digits, an optional dot and optional minor
            // digits.
            Regex regex = new Regex("^(?'major'\\d+)\\.?(?'minor'\\d+)?$");
            uint? gameVersion = null;
            Match match = regex.Match(buildIdentifier);
            if (match.Success)
            {
                Group majorGroup = match.Groups["major"];
                Group minorGroup = match.Groups["minor"];

                // uint.Parse throws an OverflowException when the digits exceed the range of uint.
                uint major = uint.Parse(majorGroup.Value);
                uint minor = 0;
                if (minorGroup.Success)
                {
                    minor = uint.Parse(minorGroup.Value);
                }

                // The major is shifted left four bits and combined with the minor by OR: "12.3"
                // gives 12 << 4 = 192, OR 3 = 195, and "12" alone gives 192.
                gameVersion = ((major << 4) | minor);
            }
            return gameVersion;
        }

        /// <summary>
        /// Event handler for cleaning up when console application killed (e.g. from ctrl+C).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void ShutdownKill(object sender, EventArgs e)
        {
            // Logs a warning, then shuts logging down through Shutdown before the process ends.
            s_log.Warning("Statistics Console being killed.  Attempting to clean up.");
            Shutdown();
        }

        #endregion // Member Functions
    }

} // LORVIVIO.Statistics.Console namespace
