using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Interop.Bugstar.Application
{
    /// <summary>
    /// Talks to the Bugstar desktop application running on this machine: tells whether it is
    /// running and hands it bugs to finish and submit. A bug is handed over as a folder in the
    /// pending bugs folder, holding bug.xml and the attachments; Bugstar picks such folders up.
    /// </summary>
    public class BugstarApplication
    {
        #region Constants
        /// <summary>
        /// The process name of the Bugstar desktop application.
        /// </summary>
        private const string ProcessName = "Bugstar";

        /// <summary>
        /// The name of the environment variable that names another pending bugs folder.
        /// </summary>
        private const string PendingBugsDirectoryVariable = "BUGSTAR_PENDING_BUGS_DIR";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Gets the folder Bugstar picks pending bugs up from: the folder named by the
        /// BUGSTAR_PENDING_BUGS_DIR variable, else Bugstar\PendingBugs in the temporary folder.
        /// </summary>
        public string PendingBugsDirectory
        {
            get
            {
                string directory = Environment.GetEnvironmentVariable(PendingBugsDirectoryVariable);
                if (String.IsNullOrEmpty(directory))
                {
                    directory = Path.Combine(Path.GetTempPath(), "Bugstar", "PendingBugs");
                }

                return directory;
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Determines whether the Bugstar desktop application is running for this user.
        /// </summary>
        /// <returns>
        /// True if it is running; otherwise false.
        /// </returns>
        public bool IsBugstarRunning()
        {
            Process[] processes = Process.GetProcessesByName(ProcessName);
            bool running = processes.Length > 0;
            foreach (Process process in processes)
            {
                process.Dispose();
            }

            return running;
        }

        /// <summary>
        /// Hands the specified bug to Bugstar. The file attachments are copied and the streamed
        /// attachments written beside the bug, so the originals may change afterwards.
        /// </summary>
        /// <param name="bug">
        /// The bug to hand over.
        /// </param>
        /// <returns>
        /// The folder the bug was written to.
        /// </returns>
        public string CreateBug(PendingBug bug)
        {
            if (bug == null)
            {
                throw new ArgumentNullException("bug");
            }

            string folder = Path.Combine(
                this.PendingBugsDirectory, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-") + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);

            XElement attachments = new XElement("Attachments");
            foreach (string path in bug.FileAttachments.Where(p => !String.IsNullOrEmpty(p) && File.Exists(p)))
            {
                string name = Path.GetFileName(path);
                File.Copy(path, Path.Combine(folder, name), true);
                attachments.Add(new XElement("Attachment", name));
            }

            foreach (var attachment in bug.StreamedAttachments)
            {
                string name = Path.GetFileName(attachment.Key);
                using (FileStream file = File.Create(Path.Combine(folder, name)))
                {
                    attachment.Value.CopyTo(file);
                }

                attachments.Add(new XElement("Attachment", name));
            }

            XElement root = new XElement(
                "PendingBug",
                new XElement("Project", bug.Project ?? String.Empty),
                new XElement("Summary", bug.Summary ?? String.Empty),
                new XElement("Description", bug.Description ?? String.Empty),
                new XElement("Category", bug.Category),
                new XElement("Owner", bug.Owner ?? String.Empty),
                new XElement("ComponentId", bug.ComponentId),
                new XElement("FoundIn", bug.FoundIn ?? String.Empty),
                new XElement("CCList", bug.CCList.Select(cc => new XElement("User", cc))),
                new XElement("Tags", bug.Tags.Select(tag => new XElement("Tag", tag))),
                attachments);
            root.Save(Path.Combine(folder, "bug.xml"));
            return folder;
        }
        #endregion // Methods
    } // LORVIVIO.Interop.Bugstar.Application.BugstarApplication {Class}
} // LORVIVIO.Interop.Bugstar.Application namespace
