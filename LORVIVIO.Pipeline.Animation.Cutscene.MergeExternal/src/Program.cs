/*
 * Merges a cutscene file with a matching game-data file and replay-edit file by running an
 * external merge tool, or copies the input unchanged when neither file exists. Main reads the
 * options and then chooses the name used to look up the game and replay files. It uses the scene
 * itself when a concatlist names it as a concatenation, the concatenation's name when a concatlist
 * lists the scene as a part, and the scene otherwise. RunProcess launches the tool and relays its
 * output to the log. A nonzero exit or a missing input deletes the whole output directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Animation.Cutscene.MergeExternal
{
    class Program
    {
        static readonly string OPTION_INPUTFILE = "inputfile";
        static readonly string OPTION_OUTPUTFILE = "outputfile";
        static readonly string OPTION_SCENENAME = "scenename";
        static readonly string OPTION_ERRORCHECK = "errorcheck";
        static readonly string OPTION_EXTERNAL_MERGE = "cutfmergeexternal";
        static readonly string OPTION_ASSETS_DIR = "assets";
        static readonly string OPTION_TASK_NAME = "taskname";
        static readonly String LOG_CTX = "Merge External";

        /// <summary>
        /// Starts the tool hidden and without the shell, with stdout redirected, and returns its
        /// exit code. Stdout is read to the end before WaitForExit, so the child cannot block on a
        /// full pipe while this process waits for it to exit. Stderr is not captured.
        /// </summary>
        static int RunProcess(string strExe, string strArgs, IUniversalLog log)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.Arguments = strArgs;
            processStartInfo.FileName = strExe;
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processStartInfo.CreateNoWindow = true;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.UseShellExecute = false;

            log.MessageCtx(LOG_CTX, strExe + " " + strArgs);

            Process process = Process.Start(processStartInfo);
            string strDataOutputted = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // Silent runs add no empty log entry.
            if (strDataOutputted != string.Empty)
            {
                log.MessageCtx(LOG_CTX, strDataOutputted);
            }

            return (process.ExitCode);
        }

        /// <summary>
        /// Scans each *.concatlist in dir, in the order GetFiles returns them, and stops at the
        /// first file where a part filename matches name and a path node exists. It then sets
        /// concatName and returns true. A missing directory or no match sets concatName to empty
        /// and returns false. A parse exception logs the error and returns false at once: it skips
        /// the remaining files and leaves concatName unchanged.
        /// </summary>
        static bool GetConcatNameForPart(string name, string dir, IUniversalLog log, ref string concatName)
        {
            if (Directory.Exists(dir))
            {
                string[] files = Directory.GetFiles(dir, "*.concatlist");

                foreach (string file in files)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(file);

                        XmlNodeList subPartScenes = doc.SelectNodes("/RexRageCutscenePartFile/parts/Item/filename");
                        foreach (XmlNode subPartSceneNode in subPartScenes)
                        {
                            // This is a case-insensitive substring test, not an equality test. For
                            // example, the name "scene_a" also matches a part named "scene_ab".
                            if (subPartSceneNode.InnerText.ToLower().Contains(name.ToLower()))
                            {
                                XmlNode concatSceneNameNode = doc.SelectSingleNode("/RexRageCutscenePartFile/path");

                                if (concatSceneNameNode != null)
                                {
                                    // Only the last path segment is kept, lowercased. For example,
                                    // ".../Cuts/Big_Scene" gives "big_scene", which Main uses to
                                    // build the concatenation's file names.
                                    concatName = Path.GetFileName(concatSceneNameNode.InnerText.ToLower());
                                    return true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.ToolExceptionCtx(LOG_CTX, ex, "Error while parsing file: {0}", file);
                        return false;
                    }
                }
            }

            concatName = String.Empty;
            return false;
        }

        /// <summary>
        /// Returns true when any concatlist's path file name equals name, ignoring case. Unlike the
        /// part lookup, this needs an exact match. A parse error logs, stops the scan and reports
        /// false.
        /// </summary>
        static bool IsConcatScene(string name, string dir, IUniversalLog log)
        {
            if (Directory.Exists(dir))
            {
                string[] files = Directory.GetFiles(dir, "*.concatlist");

                foreach (string file in files)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(file);

                        XmlNode concatSceneNameNode = doc.SelectSingleNode("/RexRageCutscenePartFile/path");
                        if (concatSceneNameNode != null)
                        {
                            if (Path.GetFileName(concatSceneNameNode.InnerText.ToLower()).ToLower() == name.ToLower())
                            {
                                return true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.ToolExceptionCtx(LOG_CTX, ex, "Error while parsing file: {0}", file);
                        return false;
                    }
                }
            }
            return false;
        }

		[STAThread]
        static int Main(string[] args)
        {
            // Logging is set up before the try block, so the catch block and the finally shutdown
            // can always use it.
            LogFactory.Initialize();
            LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog log = LogFactory.CreateUniversalLog("MergeExternal");

            try
            {
                // Process command line.
				LongOption[] opts = new LongOption[] {
                    new LongOption(OPTION_INPUTFILE, LongOption.ArgType.Required, "Input filename."),
                    new LongOption(OPTION_OUTPUTFILE, LongOption.ArgType.Required, "Output filename."),
					new LongOption(OPTION_SCENENAME, LongOption.ArgType.Required, ""),
					new LongOption(OPTION_ERRORCHECK, LongOption.ArgType.Required, ""),
					new LongOption(OPTION_EXTERNAL_MERGE, LongOption.ArgType.Required, ""),
					new LongOption(OPTION_ASSETS_DIR, LongOption.ArgType.Required, ""),
					new LongOption(OPTION_TASK_NAME, LongOption.ArgType.Required, "Asset Pipeline 3 Task Name.")
                };

				CommandOptions options;
				options = new CommandOptions(args, opts);
                string inputFilename = (options[OPTION_INPUTFILE] as string);
                string outputFilename = (options[OPTION_OUTPUTFILE] as string);
				string scenename = (options[OPTION_SCENENAME] as string);
				// Only the option's presence matters; its value is ignored.
				bool errorcheck = options.ContainsOption(OPTION_ERRORCHECK);
				string externalCutFMerge = (options[OPTION_EXTERNAL_MERGE] as string);
				string assetsDir = (options[OPTION_ASSETS_DIR] as string);
				// A missing task name becomes empty, so the TASK line below is printed only when a
				// name was given.
				string taskName = (options[OPTION_TASK_NAME] == null ? String.Empty : options[OPTION_TASK_NAME] as string);
				bool noShadows = false;

                if (String.Empty != taskName)
                {
                    // This is so that the asset_pipeline3 can capture the output of the tool.
                    Console.WriteLine("TASK: {0}", taskName);
                    log.MessageCtx(LOG_CTX, "TASK: {0}", taskName);
                }

                String outputPath = Path.GetDirectoryName(outputFilename);

                if (File.Exists(inputFilename))
                {
					string concatName = String.Empty;
					string gameFile = String.Empty;
					string metaFile = String.Empty;

					// The concatenation check runs first. A name that is both a concatenation path
					// and a part of another concatenation is treated as a concatenation and uses
					// its own files.
					if (IsConcatScene(scenename, Path.Combine(assetsDir, "cuts", "!!Cutlists"), log))
					{
						gameFile = String.Format("{0}/cuts/!!game_data//{1}.cutxml", assetsDir, scenename);
						metaFile = String.Format("{0}/metadata/animation/replayedits//{1}.meta", assetsDir, scenename);
					}
					else if (GetConcatNameForPart(scenename, Path.Combine(assetsDir, "cuts", "!!Cutlists"), log, ref concatName))
					{
						gameFile = String.Format("{0}/cuts/!!game_data//{1}.cutxml", assetsDir, concatName);
						metaFile = String.Format("{0}/metadata/animation/replayedits//{1}.meta", assetsDir, concatName);

						// A part whose concatenation has no game file falls back to the part's own
						// game file. Only this case sets noShadows. The replay file below falls
						// back on its own, so the two files can come from different names.
						if (!File.Exists(gameFile))
						{
							gameFile = String.Format("{0}/cuts/!!game_data//{1}.cutxml", assetsDir, scenename);
							noShadows = true;
						}

						if (!File.Exists(metaFile))
						{
							metaFile = String.Format("{0}/metadata/animation/replayedits//{1}.meta", assetsDir, scenename);
						}
					}
					else
					{
						gameFile = String.Format("{0}/cuts/!!game_data//{1}.cutxml", assetsDir, scenename);
						metaFile = String.Format("{0}/metadata/animation/replayedits//{1}.meta", assetsDir, scenename);
                    }

					// When neither file exists and no error has been logged, the input is copied
					// over any existing output and the run succeeds without calling the tool.
					if (!File.Exists(gameFile) && !File.Exists(metaFile) && !log.HasErrors)
					{
						log.MessageCtx(LOG_CTX, "Game/Replay files '{0}' not found, no concat dropback found, copying file '{1}' to '{2}'", String.Format("{0}/cuts/!!game_data//{1}.cutxml", assetsDir, scenename), inputFilename, outputFilename);
                        File.Copy(inputFilename, outputFilename, true);
                        return (Constants.Exit_Success);
                    }

					// Errors recorded while scanning the concatlists stop the run here, before any
					// merge or copy.
					if (log.HasErrors)
					{
                        return (Constants.Exit_Failure);
                    }

					log.MessageCtx(LOG_CTX, "Merging game file '{0}' / Replay file '{1}'", gameFile, metaFile);

					// Run the CUT f merge.
					String mergeArgs = String.Format("-cutFile \"{0}\" -outputCutfile \"{1}\" -hideAlloc -nopopups", inputFilename, outputFilename, metaFile);

					if (File.Exists(gameFile))
					{
						mergeArgs += String.Format(" -cutGame \"{0}\"", gameFile);
					}
					if (File.Exists(metaFile))
					{
						mergeArgs += String.Format(" -cutReplay \"{0}\"", metaFile);
					}

					// The tool's error-check mode and shadow suppression are both controlled by
					// flags appended here.
					if (errorcheck)
					{
						mergeArgs += " -errorCheck";
					}

					if (noShadows)
					{
						mergeArgs += " -noShadows";
					}
                    // A failed merge removes the whole output directory recursively, not just the
                    // output file. This keeps a partial result out of the output directory.
                    if (0 != RunProcess(externalCutFMerge, mergeArgs, log))
                    {
						if (Directory.Exists(Path.GetDirectoryName(outputFilename)))
						{
							Directory.Delete(Path.GetDirectoryName(outputFilename), true);
						}
						return (Constants.Exit_Failure);
                    }
                    return (Constants.Exit_Success);
                }
                else
                {
                    // A missing input is an error. It also clears the output directory, the same
                    // way a failed merge does.
                    log.ErrorCtx(LOG_CTX, "File '{0}' does not exist", inputFilename);
                    if (Directory.Exists(Path.GetDirectoryName(outputFilename)))
                    {
                        Directory.Delete(Path.GetDirectoryName(outputFilename), true);
                    }
                    return (Constants.Exit_Failure);
                }
            }
            catch (Exception ex)
            {
				// Any exception not handled elsewhere becomes a failure exit code instead of a
				// crash.
				log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled Exception during Merge External Process");
                return (Constants.Exit_Failure);
            }
            finally
            {
                // The finally block runs on every return path, including the early returns, so
                // logging is always shut down.
                LogFactory.ApplicationShutdown();
            }
        }
    }
}
