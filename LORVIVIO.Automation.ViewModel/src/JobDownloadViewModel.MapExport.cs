using System;
using System.IO;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common.Export;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.SourceControl.Perforce;
using P4API;

namespace LORVIVIO.Automation.ViewModel
{
    /// <summary>
    /// Output download of network map export jobs.
    /// </summary>
    public partial class JobDownloadViewModel
    {
        #region Private Methods

        /// <summary>
        /// Downloads the export files of a network map export job, which the worker uploads under
        /// their file names, and puts each one back at its export path; then drops the user's
        /// empty network export changelists.
        /// </summary>
        /// <returns>true if every export file was downloaded and put in place.</returns>
        private bool DownloadMapExportNetwork(IBranch branch, FileTransferServiceConsumer consumer, MapExportJob job)
        {
            bool result = true;
            string clientFileDir = consumer.GetClientFileDirectory(job);
            if (!Directory.Exists(clientFileDir))
            {
                Directory.CreateDirectory(clientFileDir);
            }

            foreach (ExportProcess exportProcess in job.ExportProcesses)
            {
                foreach (string exportFile in exportProcess.ExportFiles)
                {
                    string fileBaseName = Path.GetFileName(exportFile);
                    string destFilename = branch.Environment.Subst(exportFile);
                    string downFilename = Path.Combine(clientFileDir, fileBaseName);
                    if (DownloadCopyAndDeleteFile(consumer, job, fileBaseName, downFilename, destFilename))
                    {
                        Files.Add(destFilename);
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            using (P4 p4 = _config.Project.SCMConnect())
            {
                DeleteEmptyPendingChangelists(p4, NetworkExportChangelistDescription);
            }
            return result;
        }

        #endregion // Private Methods
    }
} // LORVIVIO.Automation.ViewModel namespace
