/*
 * Converts material preset files into .sva files and packs the input directory into a zip archive,
 * as a command-line tool. Main reads the options and may first extract a drawable archive into the
 * input location. It then collects preset files from the input directory or its immediate
 * subdirectories, loads, expands and fixes each one, writes an .sva beside it and deletes the
 * source only when that write succeeds. Last, it replaces any existing output zip with one built
 * from the input directory. A preset that fails is logged and skipped, and the exit code reports
 * failure if either log holds errors or an exception escaped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Model.MaterialPresets;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.MaterialPresetConverter
{
    class Program
    {
        #region Constants
        private static readonly String LOG_CTX = "Material Preset Converter";

        /// <summary>
        /// Long option names looked up through CommandOptions in Main; changing one changes the
        /// flag users must type.
        /// </summary>
        private static readonly String OPT_INPUT = "input";
        private static readonly String OPT_OUTPUT = "output";
        private static readonly String OPT_FORCE = "force";
        private static readonly String OPT_SUBDIRS = "subdirs";
        private static readonly String OPT_DRAWABLE = "inputDrawable";
        #endregion // Constants

        #region Main Method
        /// <summary>
        /// Entry function for the commandline application.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        static int Main(string[] args)
        {
            // Starts as success, so the usage path below returns success rather than failure.
            int retval = Constants.Exit_Success;
            LongOption[] lopts = new LongOption[] {
                new LongOption(OPT_INPUT, LongOption.ArgType.Required, "Input file or directory."),
                new LongOption(OPT_OUTPUT, LongOption.ArgType.Required, "Output .zip file."),
                new LongOption(OPT_FORCE, LongOption.ArgType.None, "Force converts; circumvents dependencies."),
                new LongOption(OPT_SUBDIRS, LongOption.ArgType.None, "Input directory has subdirs that need to be scanned."),
                new LongOption(OPT_DRAWABLE, LongOption.ArgType.Required, "Input drawable to be extracted.")
            };
            CommandOptions options = new CommandOptions(args, lopts);
            IUniversalLog log = LogFactory.CreateUniversalLog("Material Preset Converter");
            IUniversalLogFile logFile = LogFactory.CreateUniversalLogFile(log);
            ILogTarget consoleTarget = LogFactory.CreateApplicationConsoleLogTarget();

            try
            {
                // Usage is printed when help is asked for or either required option is absent, and
                // nothing else runs.
                if (options.ShowHelp || options.ContainsOption(OPT_INPUT) == false ||
                    options.ContainsOption(OPT_OUTPUT) == false)
                {
                    log.MessageCtx(LOG_CTX, options.GetUsage());
                    return (retval);
                }

                // Command-line args
                String expArg = options[OPT_INPUT] as String;
                String zipArg = options[OPT_OUTPUT] as String;
                List<String> inputFiles = new List<String>();
                bool hasSubdirs = options.ContainsOption(OPT_SUBDIRS);

                // The drawable is extracted into the input location before the scan below, so the
                // files it unpacks are included in the conversion list.
                if (options.ContainsOption(OPT_DRAWABLE))
                {
                    String drawable = options[OPT_DRAWABLE] as String;
                    Zip.ExtractNewer(drawable, expArg);
                }

                // Get list of files to convert
                if (Directory.Exists(expArg))
                {
                    // Directory.GetDirectories and GetFiles here search only the top level, so
                    // files sitting directly in the input directory, or nested deeper than one
                    // level, are not converted.
                    if (hasSubdirs)
                    {
                        foreach (String subdir in Directory.GetDirectories(expArg))
                        {
                            inputFiles.AddRange(Directory.GetFiles(subdir, "*" + MaterialPreset.MaterialObjectExtension));
                            inputFiles.AddRange(Directory.GetFiles(subdir, "*" + MaterialPreset.MaterialTemplateExportExtension));
                        }
                    }
                    else
                    {
                        inputFiles.AddRange(Directory.GetFiles(expArg, "*" + MaterialPreset.MaterialObjectExtension));
                        inputFiles.AddRange(Directory.GetFiles(expArg, "*" + MaterialPreset.MaterialTemplateExportExtension));
                    }
                }
                else
                {
                    // A path that is not a directory is taken as a single preset file.
                    inputFiles.Add(expArg);
                }

                foreach (String inputFile in inputFiles)
                {
                    MaterialPreset preset;
                    // A preset that fails to load is logged and skipped; its file is left in
                    // place.
                    if (!MaterialPreset.LoadPreset(options.Branch, log, inputFile, out preset, options.Config))
                    {
                        // This most likely means there's something wrong with the metadata.
                        log.ErrorCtx(LOG_CTX, "Unable to parse preset {0} within drawable {1}.", inputFile, zipArg);
                        continue;
                    }

                    // Expansion runs before shader index fixing, and both happen before the .sva
                    // is written from the preset.
                    preset.ExpandPreset();
                    preset.FixShaderIndices();

                    // The .sva sits next to its source with the same base name, e.g. "dir\a.ext"
                    // gives "dir\a.sva".
                    String svaFile = Path.Combine(Path.GetDirectoryName(inputFile), Path.GetFileNameWithoutExtension(inputFile) + ".sva");
                    if (!MaterialPreset.WriteSvaFile(svaFile, preset))
                    {
                        log.ErrorCtx(LOG_CTX, "Could not create sva file for template: {0} - Shader variables are probably mismatched.", inputFile);
                        // Skipping here leaves the source file undeleted, so it still gets packed
                        // into the archive.
                        continue;
                    }

                    // Delete the loose Material or MaterialTemplate file
                    File.Delete(inputFile);
                }

                // Any previous archive is removed first so the new zip is built from scratch.
                if (File.Exists(zipArg))
                {
                    File.Delete(zipArg);
                }

                if (hasSubdirs)
                {
                    ICollection<Pair<String, String>> inputZipFiles = new List<Pair<String, String>>();
                    // Each entry is stored under its parent folder's name, which keeps same-named
                    // files from different subdirectories apart in the archive.
                    foreach (String subdir in Directory.GetDirectories(expArg))
                    {
                        foreach (String file in Directory.GetFiles(subdir))
                        {
                            string folderName = Path.GetDirectoryName(file);
                            string materialName = Path.GetFileName(folderName);
                            // Entries are grouped by their source folder's name, so a file
                            // "expArg\Rock\a.sva" becomes the entry "Rock\a.sva" in the archive.
                            String zipPath = Path.Combine(materialName, Path.GetFileName(file));
                            inputZipFiles.Add(new Pair<String, String>(file, zipPath));
                        }
                    }

                    Zip.Create(options.Branch, zipArg, inputZipFiles, true);
                }
                else
                {
                    // Without subdirs the whole input tree is archived, including the new .sva
                    // files and any unconverted sources.
                    String[] inputZipFiles = Directory.GetFiles(expArg, "*", SearchOption.AllDirectories);
                    Zip.Create(options.Branch, zipArg, inputZipFiles);
                }
                
                // Either log counts, so an error recorded by any skipped preset still turns the
                // run into a failure.
                if (log.HasErrors || Log.StaticLog.HasErrors)
                {
                    retval = Constants.Exit_Failure;
                }
            }
            catch (Exception ex)
            {
                // Any exception aborts the remaining work and is reported as a failure exit code.
                log.ExceptionCtx(LOG_CTX, ex, "Unhandled exception during Material Preset Converter.");
                retval = Constants.Exit_Failure;
            }
            
            return (retval);
        }
        #endregion // Main Method
    }

} // LORVIVIO.Pipeline.MaterialPresetConverter namespace
