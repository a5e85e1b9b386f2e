/*
 * Collects the files to package for cutscene jobs, grouped by project name. It reads the input
 * directory setting, expands it for the core project's branch and for each DLC project's branch of
 * the same name, and scans each expanded directory. Only files sitting directly inside the
 * immediate subfolders of that directory are kept. The resulting map feeds the packaging and
 * upload steps of the base processors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Consumers;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Cutscene DLC Package Job Processor.
    /// </summary>
    internal class CutscenePackageJobProcessor : IcdBasedPackageJobProcessor
    {
        #region constants

        protected readonly string LOG_CTX = "Cutscene Package Job Processor";

        #endregion Constants

        public CutscenePackageJobProcessor(CommandOptions options, FileTransferServiceConsumer fileTransferConsumer)
            : base(options, CapabilityType.Cutscene, fileTransferConsumer)
        { }

        /// <summary>
        /// Gets all the zip files that need to be packaged. 
        /// In this case these are the cutscene export folders under the input zip directory that contain all the built cutscene data
        /// </summary>
        /// <param name="AllZips"></param>
        protected override void GetZipFiles(ref Dictionary<string, List<string>> AllZips)
        {
            // A missing or empty setting is only logged here; execution continues to the cast and
            // lookup below.
            if (!Parameters.ContainsKey(PARAM_INPUT_ZIP_DIR) || ((string)Parameters[PARAM_INPUT_ZIP_DIR] == String.Empty))
                Log.ErrorCtx(LOG_CTX, "Input Zip Directory must be defined for Cutscene Packaging. See Processor settings .xml");

            string paramPath = (string)Parameters[PARAM_INPUT_ZIP_DIR];

            string branch = Options.Branch.Name;

            if (SupportCore)
            {
                // The core project is keyed by its own name, so its file list sits beside the DLC
                // lists in the same map.
                GetZipFilesForPath(Options.Branch.Environment.Subst(paramPath), ref AllZips, Options.Project.Name);
            }

            if (SupportDLC)
            {
                foreach (KeyValuePair<string, IProject> proj in Options.Config.DLCProjects)
                {
                    // Each DLC project is looked up by the current branch name, so every DLC
                    // project must define a branch with that name.
                    var br = proj.Value.Branches[branch];
                    GetZipFilesForPath(br.Environment.Subst(paramPath), ref AllZips, proj.Value.Name);
                }
            }
        }

        /// <summary>
        /// Scans one level of subfolders: for a path holding x.zip, A/a.zip and A/B/b.zip, only
        /// A/a.zip is collected. Dictionary.Add throws if two projects share a name.
        /// </summary>
        private void GetZipFilesForPath(string path, ref Dictionary<string, List<string>> AllZips, string projectName)
        {
            List<string> potentialZips = new List<string>();
            // Add all files from all subdirectories
            foreach (string directory in Directory.GetDirectories(path))
            {
                foreach (string fileName in Directory.GetFiles(directory))
                {
                    potentialZips.Add(fileName);
                }
            }
            AllZips.Add(projectName, potentialZips);
        }
    }
}
