using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.ZipMerge
{
    /// <summary>
    /// Single-file application output for the Zip Merging Utility; it takes a file path
    /// for two zips as inputs, and a third zip path for the output (necessary for XGE, as
    /// XGE can only support a single output). 
    /// 
    /// This tool takes the source zip and copies it to the destination zip. Leaving the
    /// destination zip open as soon as the first source zip is written to, proceeding to
    /// write to this stream, and then closing it for accessing on the next source.
    /// 
    /// This tool works with as many source zips as needed, provided that they are passed
    /// to the application at runtime.
    /// </summary>
    internal class Program
    {
        private const String LoggingContext = "LORVIVIO.Pipeline.ZipMerge";

        private const String OptionOutput = "output";
        private const String OptionTaskname = "taskname";
        private const String OptionReverse = "reverse";

        /// <summary>
        /// Main entry-point; parse command line arguments, construct and run application.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static int Main(string[] args)
        {
            LongOption[] options = new LongOption[] {
                new LongOption(OptionReverse, LongOption.ArgType.None, 
                    "Reverse the overwrite priority of supplied source zips."),
                new LongOption(OptionOutput, LongOption.ArgType.Required,
                    "Full file path of the resulting merge."),
                new LongOption(OptionTaskname, LongOption.ArgType.Required,
                    "XGE taskname; echoed to TTY for XGE error log parsing in AP3."),
            };

            LogFactory.Initialize(null, true);
            LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog log = LogFactory.CreateUniversalLog(LoggingContext);
            CommandOptions cmdOptions = new CommandOptions(args, options);

            if (cmdOptions.ContainsOption(OptionTaskname))
            {
                // Flushed immediately so the task name is printed before any later console or log
                // output.
                Console.WriteLine("TASK: {0}", cmdOptions[OptionTaskname]);
                Console.Out.Flush();
            }

            #region Help

            if (cmdOptions.ShowHelp)
            {
                Console.WriteLine(cmdOptions.GetUsage());
                return (Constants.Exit_Success);
            }

            #endregion // Help

            if (!cmdOptions.ContainsOption(OptionOutput))
            {
                Console.Error.WriteLine("'{0}' is a required option.", OptionOutput);
                Console.WriteLine(cmdOptions.GetUsage());
                return (Constants.Exit_Failure);
            }
            // Fewer than two sources leaves nothing to merge, so this is rejected.
            if (cmdOptions.TrailingArguments.Count() < 2)
            {
                Console.Error.WriteLine("Not enough arguments supplied. You have to supply two or more zip source.");
                return (Constants.Exit_Failure);
            }

            // At this point all of our runtime parameters have been validated.  Build
            // our assets out etc.
            IEnumerable<string> filenames = (cmdOptions.ContainsOption(OptionReverse) ?
                cmdOptions.TrailingArguments.Reverse().ToList() :
                cmdOptions.TrailingArguments.ToList());

            // Go through the source zips and validate that they are zips and exist.
            foreach (string sourceZip in filenames)
            {
                // An existing file without a .zip extension is reported but still checked no
                // further; a missing file gets its own error.
                if (File.Exists(sourceZip))
                {
                    if (!sourceZip.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                        log.ToolErrorCtx(LoggingContext, "File '{0}' is not a zip.", sourceZip);
                    continue;
                }
                log.ToolErrorCtx(LoggingContext, "File at {0} is missing.", sourceZip);
            }

            string output = (String)cmdOptions[OptionOutput];
            String outputDirectory = Path.GetDirectoryName(output);
            if (File.Exists(output))
                log.ToolErrorCtx(LoggingContext, "Output file '{0}' already exists. Aborting.", output);
            // All validation problems are logged before stopping, so one run reports every bad
            // source and an existing output together.
            if (log.HasErrors)
            {
                return (Constants.Exit_Failure);
            }

            // All sources are opened before copying begins; each stays open until the copy loop
            // finishes.
            IEnumerable<Tuple<String, ZipArchive>> zips = 
                filenames.Select(filename => 
                        new Tuple<string, ZipArchive>(filename, ZipFile.Open(filename, ZipArchiveMode.Read))
                    ).ToList();
            Stream outputStream = new MemoryStream();
            // The merged archive is built in memory and written to disk only at the end, so a
            // failure while reading a source leaves no partial output file; leaveOpen keeps the
            // stream usable after disposing the archive.
            ZipArchive merged = new ZipArchive(outputStream, ZipArchiveMode.Update, leaveOpen: true);
            foreach (Tuple<String, ZipArchive> zip in zips)
            {
                ZipArchive current = zip.Item2;
                foreach (ZipArchiveEntry entry in current.Entries)
                {
                    // Copy each entry; an existing entry with the same path is replaced.
                    String entryPath = entry.FullName;
                    // Entries with the same path from later sources replace earlier ones, so a
                    // path appears only once in the output.
                    ZipArchiveEntry existing = merged.GetEntry(entryPath);
                    if (existing != null)
                        existing.Delete();
                    ZipArchiveEntry newEntry = merged.CreateEntry(entryPath);
                    using (Stream destination = newEntry.Open(), source = entry.Open())
                    {
                        source.CopyTo(destination);
                    }
                }
            }
            foreach (Tuple<String, ZipArchive> zip in zips)
            {
                zip.Item2.Dispose();
            }

            // Disposing the archive is what writes the central directory into the memory stream;
            // copying before this would produce an unreadable zip.
            merged.Dispose();
            // GetDirectoryName returns null for a root path, so no directory can be created; this
            // is checked only after merging.
            if (outputDirectory == null)
            {
                log.ToolErrorCtx(LoggingContext, "Output path for specified output \"{0}\" is invalid.", output);
                outputStream.Close();
                return (Constants.Exit_Failure);
            }

            // Missing parent folders are created so the output path can be written on a fresh
            // build machine.
            if (!String.IsNullOrEmpty(outputDirectory) && !Directory.Exists(outputDirectory))
                Directory.CreateDirectory(outputDirectory);

            using (FileStream fileStream = new FileStream(output, FileMode.Create))
            {
                // The stream position sits at the end after the archive is written, so it must be
                // rewound before copying.
                outputStream.Seek(0, SeekOrigin.Begin);
                outputStream.CopyTo(fileStream);
            }

            outputStream.Close();
            return (Constants.Exit_Success);
        }
    }
}
