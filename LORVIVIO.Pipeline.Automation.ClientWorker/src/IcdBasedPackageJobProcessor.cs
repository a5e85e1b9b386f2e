/*
 * Adds a master ICD list step to package jobs whose zip discovery a subclass supplies. The
 * constructor derives a local list path from the zip root. After the base upload, UploadData sends
 * one master_icd_list.xml per supported project, core and DLC. It reads each from that project's
 * expanded input directory and stores it under the project's name on the server. Each result is
 * folded into one flag, so one failure marks the whole upload failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Consumers;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    internal abstract class IcdBasedPackageJobProcessor : BasePackageProcessor
    {
        #region Constants
        /// <summary>
        /// Master Icd List name
        /// </summary>
        protected readonly string MASTER_ICD_LIST_NAME = "master_icd_list.xml";
        #endregion Constants

        protected string MasterIcdListPath { get; set; }

        public IcdBasedPackageJobProcessor(CommandOptions options, CapabilityType type, FileTransferServiceConsumer fileTransferConsumer)
            : base(options, type, fileTransferConsumer)
        {
            // Field initializers run before the base constructor, so both ZipRootDir and the list
            // name are set by this point.
            MasterIcdListPath = ZipRootDir + "\\" + MASTER_ICD_LIST_NAME;
        }


        #region Overrides
        /// <summary>
        /// Gets all the zip files inside the Input directory. This method needs to be separately overwritten in all the children classes depending on their use cases 
        /// </summary>
        /// <param name="AllZips"></param>
        protected override void GetZipFiles(ref Dictionary<string, List<string>> AllZips)
        {
            // Throws so a subclass without its own override fails on the first call rather than
            // packaging nothing.
            Log.ErrorCtx(LOG_CTX, "Calling GetZipFiles() directly in IcdBasedPackageJobProcessor.cs. This needs to be overwritten!");
            throw new System.Exception();
        }

        /// <summary>
        /// Uploads the packaged zips to the central serve updating symlinks and metadata files as needed. 
        /// </summary>
        /// <param name="job"></param>
        /// <param name="zipFiles"></param>
        /// <returns></returns>
        protected override bool UploadData(IJob job, Dictionary<string, List<string>> zipFiles)
        {
            // The base upload runs first and seeds the flag that every master list result is ANDed
            // into.
            bool success = base.UploadData(job, zipFiles);

            // A missing setting becomes an empty path, so the list is then looked for relative to
            // the branch environment's expansion of that empty string.
            string uploadPath = Parameters.ContainsKey(PARAM_INPUT_ZIP_DIR) ? (string)Parameters[PARAM_INPUT_ZIP_DIR] : "";
            string branch = Options.Branch.Name;

            if (SupportCore)
            {
                // The &= operator calls UploadMasterIcdList even after an earlier failure, so
                // every project's list is still attempted.
                success &= UploadMasterIcdList(
                    job,
                    Options.Project,
                    Path.Combine(Options.Branch.Environment.Subst(uploadPath), MASTER_ICD_LIST_NAME)
                    );
            }

            if (SupportDLC)
            {
                foreach (KeyValuePair<string, IProject> proj in Options.Config.DLCProjects)
                {
                    IBranch br = proj.Value.Branches[branch];
                    // DLC branches are matched by the core branch's name, as when collecting zips.
                    success &= UploadMasterIcdList(job, proj.Value, Path.Combine(br.Environment.Subst(uploadPath), MASTER_ICD_LIST_NAME));


                }
            }

            return success;
        }
        #endregion Overrides

        #region Private Methods
        private bool UploadMasterIcdList(IJob job, IProject project, string icdPath)
        {
            bool success = true;
            // The server name is the project name joined with the list name, e.g.
            // ProjA\master_icd_list.xml, which keeps each project's list separate.
            string fileName = Path.Combine(project.Name, MASTER_ICD_LIST_NAME);

            // An empty local path skips the upload and counts as success.
            if (!string.IsNullOrEmpty(icdPath))
            {
                success &= FileTransferServiceConsumer.UploadFile(job, icdPath, fileName);

                if (!success)
                {
                    Log.ErrorCtx(LOG_CTX, string.Format("Unable to upload {0} to the server.", fileName));
                    // On failure the error names the server-side file name rather than the local
                    // path.
                    return false;
                }
            }
            return success;
        }
        #endregion Private Methods
    }
}
