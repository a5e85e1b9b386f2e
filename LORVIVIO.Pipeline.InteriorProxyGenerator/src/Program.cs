/*
 * For DLC projects only, this command-line tool finds interior map names and writes them to a
 * file. It syncs content.xml, optionally narrows the processed metadata files to those the content
 * file enables, then syncs the matching "_metadata" files from Perforce. Each synced file is
 * opened as a zip archive, and interior IMAP names are read from its mapexportadditions.xml
 * manifests. Each distinct name is written as an Item line to the output file. Main runs these
 * steps in order; P4AltSync keeps only paths Perforce reports at head under the processed folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.InteriorProxyGenerator
{
    class Program
    {
        private const String ArgOutput = "output";
        private const String ArgForceSync = "forcesync";
        private const String ArgContentFilter = "filter";
        private const String LoggingContext = "Interior Proxies Generation";

        /// <summary>
        /// Set once at the start of Main; every later option lookup in Main reads it.
        /// </summary>
        private static CommandOptions Options;

        [STAThread]
        static int Main(string[] args)
        {
            LongOption[] lopts = new LongOption[] {
                new LongOption(ArgOutput, LongOption.ArgType.Required, 
                    "Output file list of metadata gathered interiors"),
                new LongOption(ArgForceSync, LongOption.ArgType.Required,
                    "if you want to force sync the metadata for that one"),
                new LongOption(ArgContentFilter, LongOption.ArgType.Required,
                    "filter through content.xml file"),
            };

            Options = new CommandOptions(args, lopts);
            LogFactory.Initialize();

            IUniversalLog log = LogFactory.CreateUniversalLog("InteriorProxiesUpdater");

            // Outside a DLC project the tool reports success without creating or touching the
            // output file.
            if (!Options.Branch.Project.IsDLC)
            {
                log.MessageCtx(LoggingContext, "Not in a DLC context, exiting.");
                return Constants.Exit_Success;
            }

            log.MessageCtx(LoggingContext, "Retrieving metadata");
            IContentTree tree = LORVIVIO.Pipeline.Content.Factory.CreateTree(Options.Branch);
            ContentTreeHelper contentHelper = new ContentTreeHelper(tree);

            string contentXml = Path.Combine(Options.Branch.Build, "content.xml");
            using (P4 p4 = Options.Branch.Project.SCMConnect())
            {
                // content.xml is synced even when no filter is requested, so the filter below
                // always reads the depot's current copy.
                p4.Run("sync", false, contentXml);
            }
            // Three states matter below: null means keep every file; a list keeps only listed
            // names; this empty array, left in place when the filter finds no items, removes every
            // file.
            IEnumerable<String> validMapProcessed = new String[0];
            // bool.Parse accepts only "true" or "false", in any case, and throws on anything else.
            if (Options.ContainsOption(ArgContentFilter) && bool.Parse((String)Options[ArgContentFilter]))
            {
                using (FileStream st = System.IO.File.OpenRead(contentXml))
                {
                    XDocument doc = XDocument.Load(st);
                    // If the root element is missing, Element returns null and the next call
                    // throws; missing deeper levels just yield an empty sequence.
                    IEnumerable<XElement> filesToEnable = doc.Element("CDataFileMgr__ContentsOfDataFileXml")
                        .Elements("contentChangeSets")
                        .Elements("Item")
                        .Elements("mapChangeSetData")
                        .Elements("Item")
                        .Elements("filesToEnable")
                        .Elements("Item");
                    if (filesToEnable.Any())
                    {
                        // Only items ending in metadata.rpf count, in any case; an item
                        // "maps/abc_metadata.rpf" contributes the name "abc_metadata".
                        validMapProcessed = filesToEnable
                            .Where(i => i.Value.EndsWith("metadata.rpf", StringComparison.OrdinalIgnoreCase))
                            .Select(i => Path.GetFileNameWithoutExtension(i.Value))
                            .ToList();
                    }
                }
            }
            else
            {
                validMapProcessed = null;
            }

            IEnumerable<IContentNode> metadataNodes = contentHelper.GetMetadataNodes();

            log.MessageCtx(LoggingContext, "Filtering metadata.");
            // The prefix test ignores case, so the processed folder may differ in case from the
            // node paths.
            List<LORVIVIO.Pipeline.Content.File> processedMetadataFiles = metadataNodes.
                OfType<LORVIVIO.Pipeline.Content.File>().
                Where(node => node.AbsolutePath.StartsWith(Options.Branch.Processed, StringComparison.OrdinalIgnoreCase)).
                ToList();

            // filter depending on filter list
            for (int i = processedMetadataFiles.Count - 1; i >= 0; i--)
            {
                string filename = processedMetadataFiles[i].Basename;
                // Walking from the end lets RemoveAt run without shifting entries not yet visited.
                // The name lookup uses default string equality, so it is case-sensitive.
                if (validMapProcessed != null && !validMapProcessed.Contains(filename))
                {
                    processedMetadataFiles.RemoveAt(i);
                }
            }

            List<String> syncFilenames;
            using (P4 p4 = Options.Branch.Project.SCMConnect())
            {
                log.Message("Building sync list of required Metadata.");

                List<String> filenames = processedMetadataFiles.Select(n => n.AbsolutePath).ToList();
                syncFilenames = P4AltSync(Options.Branch, p4, filenames);
                // The sort ignores case; it fixes both the order of the sync arguments and the
                // order in which the archives are parsed.
                syncFilenames.Sort((String a, String b) => { return String.Compare(a, b, StringComparison.OrdinalIgnoreCase); });

                bool forceSync = Options.ContainsOption(ArgForceSync) && bool.Parse((String)Options[ArgForceSync]);
                // Prepending "-f" makes Perforce refetch the files even when the workspace already
                // has the head revision.
                String[] syncList = forceSync ? new String[] { "-f" }.Concat(syncFilenames).ToArray() : syncFilenames.ToArray();
                log.Message("Syncing Metadata.");
                // Skipping an empty list avoids a sync with no file arguments, which Perforce
                // would apply to the whole client workspace.
                if (syncFilenames.Count > 0)
                    p4.Run("sync", false, syncList);
            }

            log.Message("Parsing files...");
            List<String> interiorImapNames = new List<String>();
            foreach (String depFilename in syncFilenames)
            {
                // Every synced file must be a zip archive, or the constructor throws. Entry Name
                // is the last path segment, so a manifest is matched at any folder depth, with
                // case-sensitive comparison.
                using (Stream stream = System.IO.File.OpenRead(depFilename))
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
                foreach (ZipArchiveEntry manifestEntry in archive.Entries.Where(e => e.Name == "mapexportadditions.xml"))
                {
                    using (Stream mexaStream = manifestEntry.Open())
                    {
                        XDocument mexaXML = XDocument.Load(mexaStream);
                        IEnumerable<XElement> dependencies = mexaXML.Element("ManifestData").Elements("IMAPDependency2");
                        // A dependency without isInterior or imapName throws here; only the exact
                        // value "True" marks an interior.
                        IEnumerable<String> hdList = dependencies.Where(d => d.Attribute("isInterior").Value == "True").
                            Select(d => d.Attribute("imapName").Value);
                        interiorImapNames.AddRange(hdList);
                    }
                }
            }

            // FileMode.Create replaces any existing file, so earlier output is lost.
            using (Stream stream = new FileStream((Options[ArgOutput] as String), FileMode.Create, FileAccess.Write))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                // Distinct keeps the first occurrence of each name in order. Names are written
                // unescaped, and no enclosing element is added.
                foreach (String hdname in interiorImapNames.Distinct())
                {
                    writer.WriteLine("\t<Item>" + hdname + "</Item>");
                }
            }

            return Constants.Exit_Success;
        }
        /// <summary>
        /// A single FileState query covers everything under the processed folder at head; each
        /// client path is then matched case-insensitively against those states. A path is kept when
        /// its name without extension ends with "_metadata" (case-sensitive), so "abc_metadata.zip"
        /// stays and "abc.zip" is dropped. A path repeated in the input is returned once per
        /// occurrence.
        /// </summary>
        static List<string> P4AltSync(IBranch branch, P4 p4, IEnumerable<String> clientFilenames)
        {
            List<string> metadataFilenames = new List<string>();

            FileState[] fileStates = FileState.Create(p4, new string[] { branch.Processed + "...#head" });
            foreach (String filename in clientFilenames)
            {
                foreach (FileState state in fileStates)
                {
                    if (state.ClientFilename.Equals(filename, StringComparison.OrdinalIgnoreCase))
                    {
                        string fn = Path.GetFileNameWithoutExtension(filename);
                        if (fn != null && fn.EndsWith("_metadata"))
                        {
                            metadataFilenames.Add(filename);
                        }
                    }
                }
            }
            return metadataFilenames;
        }
    }
} // LORVIVIO.Pipeline.InteriorProxyGenerator namespace
