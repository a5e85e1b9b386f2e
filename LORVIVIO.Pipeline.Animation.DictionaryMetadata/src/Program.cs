/*
 * Builds an XML report comparing the byte size of each file in a source directory with the size of
 * its same-named counterpart in a processed directory. Main sets up console logging, reads the
 * command-line options and deletes any earlier report. It then indexes both directories by file
 * name without extension and writes one item per source file with its before and after sizes. Any
 * exception is logged and turns the exit code into 1, and logging is shut down on every path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;

using LORVIVIO.Base.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;

namespace LORVIVIO.Pipeline.Animation.Postprocess
{
    sealed class Program
    {
        private static readonly int EXIT_SUCCESS = 0;
        private static readonly int EXIT_ERROR = 1;
        /// <summary>
        /// These keys look up parsed values, so each must match a name given to the LongOption list
        /// in Main.
        /// </summary>
        private static readonly String OPTION_SOURCE_DIR = "sourcedir";
        private static readonly String OPTION_PROCESSED_DIR = "processeddir";
        private static readonly String OPTION_OUTPUTFILE = "outputfile";
        private static readonly String OPTION_TASK_NAME = "taskname";
        private static readonly String LOG_CTX = "Dictionary Metadata";

        /// <summary>
        /// Application entry-point.
        /// </summary>
        /// <param name="args"></param>
        [STAThread]
        static int Main(string[] args)
        {
            LogFactory.Initialize(null, true);
            LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog log = LogFactory.CreateUniversalLog("Postprocess");

            int result = Program.EXIT_SUCCESS;
            try
            {
                String[] extArgs = args;

                Getopt opts = new Getopt(extArgs, new LongOption[] {
                    new LongOption("sourcedir", LongOption.ArgType.Required, "Input directory."),
                    new LongOption("outputfile", LongOption.ArgType.Required, "Output filename."),
                    new LongOption("processeddir",LongOption.ArgType.Required,"Processed directory."),
                    new LongOption("taskname",LongOption.ArgType.Required,"Asset Pipeline 3 Task Name.")
                }, true);

                String sourceDir = opts[Program.OPTION_SOURCE_DIR] as String;
                String outputMetadata = opts[Program.OPTION_OUTPUTFILE] as String;
                String processedFolder = opts[Program.OPTION_PROCESSED_DIR] as String;

                // Removing the old report first means a run that fails before the writer opens
                // leaves no stale report behind.
                if (File.Exists(outputMetadata))
                {
                    File.Delete(outputMetadata);
                }

                // Task name is optional: a missing option becomes an empty string and nothing is
                // printed or logged.
                String taskName = (null == opts[Program.OPTION_TASK_NAME]) ? String.Empty : (opts[Program.OPTION_TASK_NAME] as String);
                if (String.Empty != taskName)
                {
                    Console.WriteLine("TASK: {0}", taskName);
                    log.MessageCtx(Program.LOG_CTX, "TASK: {0}", taskName);
                }

                // Both maps are keyed by file name without extension, so "clip.rpf" and "clip.zip"
                // share the key "clip"; Add throws on a repeated key and the whole run then fails
                // with exit code 1.
                Dictionary<string, string> beforeCDictionaries = new  Dictionary<string, string> (); //ALL DICTIONARIES
                Dictionary<string, string> afterCDictionaries = new  Dictionary<string, string> (); //PROCESSED DICTIONARIES

                // Directory.GetFiles lists only files directly inside the folder, not subfolders.
                foreach (String rpfFile in Directory.GetFiles(sourceDir))
                {
                    beforeCDictionaries.Add(Path.GetFileNameWithoutExtension(rpfFile), rpfFile);   
                }

                foreach (String rpfFile in Directory.GetFiles(processedFolder))
                {
                    afterCDictionaries.Add(Path.GetFileNameWithoutExtension(rpfFile), rpfFile);
                }

                XmlWriterSettings writerSettings = new XmlWriterSettings();
                writerSettings.Indent = true;
                using (XmlWriter writer = XmlWriter.Create(outputMetadata, writerSettings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("fwClipRpfBuildMetadata");

                    writer.WriteStartElement("name");
                    // The report name is the last segment of the processed folder's parent:
                    // "C:\anim\pack\processed" gives "pack", but with a trailing separator
                    // "C:\anim\pack\processed\" gives "processed".
                    writer.WriteString(Path.GetFileName(Path.GetDirectoryName(processedFolder)));
                    writer.WriteEndElement();

                    writer.WriteStartElement("dictionaries");

                    foreach (KeyValuePair<string, string> dictionary in beforeCDictionaries)
                    {
                        writer.WriteStartElement("Item");
                        // The key attribute keeps the extension, while matching below uses the
                        // extensionless name.
                        writer.WriteAttributeString("key", Path.GetFileName(dictionary.Value));

                        long rpfBeforeSize = 0L;
                        FileInfo info = new FileInfo(dictionary.Value);
                        if (info != null)
                        {
                            rpfBeforeSize = info.Length;
                        }

                        writer.WriteStartElement("sizeBefore");
                        writer.WriteAttributeString("value", rpfBeforeSize.ToString());
                        writer.WriteEndElement();

                        long rpfAfterSize = 0L;

                        // A source file with no processed counterpart reports a sizeAfter of 0;
                        // processed files with no source counterpart never appear.
                        if (afterCDictionaries.ContainsKey(dictionary.Key))
                        {
                            info = new FileInfo(afterCDictionaries[dictionary.Key]);
                        }
                        else
                        {
                            info = null;
                        }

                        if (info != null)
                        {
                            rpfAfterSize = info.Length;
                        }

                        writer.WriteStartElement("sizeAfter");
                        writer.WriteAttributeString("value", rpfAfterSize.ToString());
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                    }

                    // Closes the dictionaries element, then the root element.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad path or duplicate names, is logged here instead of
                // escaping Main.
                log.ToolExceptionCtx(Program.LOG_CTX, ex,
                    "Unhandled Exception building animation Dictionary Metadata");
                result = Program.EXIT_ERROR;
            }
            finally
            {
                // Runs on success and failure alike, so logging is always shut down before the
                // exit code is returned.
                LogFactory.ApplicationShutdown();
            }
            return (result);
        }
    }
}
