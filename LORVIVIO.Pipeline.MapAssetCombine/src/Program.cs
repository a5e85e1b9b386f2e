/*
 * Reads an asset-combine configuration and, for each task, loads scene XML inputs, pairs every DLC
 * input with a core input of the same zip file name, runs the combine processor and saves the
 * combined map assets to the task's output path. DLC inputs without a matching core input, and
 * core inputs not paired with any DLC input, are loaded and combined on their own. The status
 * starts as success and becomes failure when the processor reports failure, when the log factory
 * reports errors, or when an exception escapes. That status is returned from Main and also set as
 * the process exit code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Services.Map.AssetCombine;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport.AssetCombine;
using AssetCombineConfig = LORVIVIO.Pipeline.Services.AssetCombine.AssetCombineConfig;
using AssetCombineConfigTask = LORVIVIO.Pipeline.Services.AssetCombine.AssetCombineTask;
using AssetCombineConfigInput = LORVIVIO.Pipeline.Services.AssetCombine.AssetCombineInput;

namespace LORVIVIO.Pipeline.MapAssetCombine
{
    class Program
    {
        #region Constants
        // Command Line Options
        private static readonly String OPT_CONFIG = "config";
        private static readonly String LOG_CTX = "Asset Combine";
        #endregion // Constants

        #region Methods
        [STAThread]
        static int Main(String[] args)
        {
            int status = Constants.Exit_Success;
            LongOption[] lopts = new LongOption[] {
                new LongOption(OPT_CONFIG, LongOption.ArgType.Required, "Configuration filename."),
            };
            CommandOptions options = new CommandOptions(args, lopts);

            LogFactory.Initialize(null, true);
            IUniversalLog log = LogFactory.CreateUniversalLog("Map Asset Combine");
            LogFactory.CreateUniversalLogFile(log);
            LogFactory.CreateApplicationConsoleLogTarget();
            
            // A help request or a missing config option prints usage and returns failure early,
            // before the exit code is set at the end of Main.
            if (options.ShowHelp || !options.ContainsOption(OPT_CONFIG))
            {
                log.MessageCtx(LOG_CTX, options.GetUsage());
                return (Constants.Exit_Failure);
            }

            using (ProfileContext ctx = new ProfileContext(log, "LORVIVIO.Pipeline.MapAssetCombine Main"))
            {
                String configPath = (String)options[OPT_CONFIG];

                // The config is loaded outside the try, so an exception here is not caught by the
                // handler below.
                AssetCombineConfig config = AssetCombineConfig.Load(configPath);
                try
                {
                    foreach (AssetCombineConfigTask task in config.Tasks)
                    {
                        IList<AssetCombineInput> assetCombineInputs = new List<AssetCombineInput>();

                        // The DLC query is lazy and is enumerated once by the loop below. The core
                        // list is materialised so that lookups and the later Except run against a
                        // fixed list.
                        IEnumerable<AssetCombineConfigInput> dlcAssetCombineConfigInputs =
                            task.Inputs.Where(i => i.IsDLC);

                        List <AssetCombineConfigInput> coreAssetCombineConfigInputs =
                            task.Inputs.Where(i => !i.IsDLC).ToList();

                        List<AssetCombineConfigInput> alreadySelectedInputs = new List<AssetCombineConfigInput>();

                        foreach (var configInput in dlcAssetCombineConfigInputs)
                        {
                            // Matching uses only the file name, ignoring the directory and case.
                            // For example, "dlc/x/Foo.zip" matches "core/foo.zip". If several core
                            // inputs share a name, the first wins.
                            AssetCombineConfigInput coreSceneInput = coreAssetCombineConfigInputs.FirstOrDefault(i =>
                                string.Equals(Path.GetFileName(i.ZipPathname), Path.GetFileName(configInput.ZipPathname),
                                    StringComparison.OrdinalIgnoreCase));
                            if (coreSceneInput != null)
                            {
                                var sceneXmlPathname = configInput.SceneXmlPathname;
                                var sceneType = SceneTypeUtils.FromContentTreeSceneType(configInput.SceneType);
                                LORVIVIO.SceneXml.Scene sceneDlc = new Scene(sceneType,
                                    sceneXmlPathname,
                                    LoadOptions.Stream | LoadOptions.Export, true);

                                var coreSceneXmlPathname = coreSceneInput.SceneXmlPathname;
                                var coreSceneType = SceneTypeUtils.FromContentTreeSceneType(coreSceneInput.SceneType);
                                LORVIVIO.SceneXml.Scene scene = new Scene(coreSceneType,
                                    coreSceneXmlPathname, LoadOptions.Stream | LoadOptions.Export, true);

                                var assetCombineInput =
                                    AssetCombineInput.Create(coreSceneInput, scene, coreSceneType, configInput, sceneDlc,
                                        sceneType);

                                assetCombineInputs.Add(assetCombineInput);
                                // Records the paired core input so the loop at 104 does not add it
                                // a second time as a standalone input. One core input may pair
                                // with several DLC inputs. Duplicates here make no difference to
                                // Except.
                                alreadySelectedInputs.Add(coreSceneInput);
                            }
                            else
                            {
                                var sceneXmlPathname = configInput.SceneXmlPathname;
                                var sceneType = SceneTypeUtils.FromContentTreeSceneType(configInput.SceneType);
                                LORVIVIO.SceneXml.Scene scene = new Scene(sceneType,
                                    sceneXmlPathname, LoadOptions.Stream | LoadOptions.Export,
                                    true);
                                assetCombineInputs.Add(AssetCombineInput.Create(configInput, scene));
                            }
                        }

                        // Inputs end up ordered with DLC-derived entries first, in config order,
                        // followed by the remaining core inputs.
                        foreach (AssetCombineConfigInput assetCombineConfigInput in coreAssetCombineConfigInputs.Except(alreadySelectedInputs))
                        {
                            var sceneXmlPathname = assetCombineConfigInput.SceneXmlPathname;
                            var sceneType = SceneTypeUtils.FromContentTreeSceneType(assetCombineConfigInput.SceneType);
                            LORVIVIO.SceneXml.Scene scene = new Scene(sceneType,
                                sceneXmlPathname, LoadOptions.Stream | LoadOptions.Export,
                                true);
                            assetCombineInputs.Add(AssetCombineInput.Create(assetCombineConfigInput, scene));
                        }

                        // Creates the output folder before processing so the save below has a
                        // directory to write into.
                        CheckOutputDirectory(task.Output.Pathname);

                        MapAssetCollection[] combinedMapAssets;
                        // A failed Process marks the run as failed but does not stop the loop. The
                        // file is still saved from whatever combinedMapAssets holds, and the next
                        // task still runs.
                        if (!AssetCombineProcessor.Process(options.Branch, log, assetCombineInputs.ToArray(),
                            task.Output.CacheDirectory, task.Name, out combinedMapAssets))
                        {
                            status = Constants.Exit_Failure;
                        }

                        AssetFile file = new AssetFile(options.Branch, combinedMapAssets);
                        // The save mode follows the branch project's DLC flag, not whether any
                        // input of this task was DLC.
                        file.Save(task.Output.Pathname, options.Branch.Project.IsDLC);
                    }

                    // The error check runs once, after all tasks. Errors logged in any task turn
                    // the whole run into a failure.
                    if (LogFactory.HasError())
                    {
                        status = Constants.Exit_Failure;
                    }
                }
                catch (Exception ex)
                {
                    log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled exception during Asset Combine Processing.");
                    status = Constants.Exit_Failure;
                }
            } // ProfileContext
            
            Environment.ExitCode = status;
            return (status);
        }

        /// <summary>
        /// Does nothing for a null or empty path. Directory.CreateDirectory also creates any
        /// missing parent directories.
        /// </summary>
        private static void CheckOutputDirectory(string filepath)
        {
            if (String.IsNullOrEmpty(filepath))
                return;

            // A bare file name gives an empty directory name: the current directory.
            string directory = Path.GetDirectoryName(filepath);
            if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }
        #endregion // Methods
    }
}
