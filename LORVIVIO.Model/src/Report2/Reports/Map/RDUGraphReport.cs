/*
 * Exports containers from a named bug graph as a CSV of bug counts and checkout state, and
 * prepares a mail with that CSV attached. GenerateReport logs into the bug tracker with read-only
 * credentials, finds the graph named GraphName among that user's graphs, and connects a P4 client.
 * GetExportStream then lists container files under four art areas, matches them by lower-cased
 * name to the graph's data points, and keeps only containers whose main file or "_props" file is
 * not checked out. The same in-memory stream is copied to Filename and attached to MailMessage,
 * and the P4 connection and working directory are restored at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.IO;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Report;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Search;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Model.Report2.Reports.Map
{
    /// <summary>
    /// Exports the containers of a bug graph with their bug counts and checkout state.
    /// </summary>
    public class RDUGraphReport : CSVReport, IDynamicReport, IReportMailProvider
    {
        #region Member Data
        private const string ReportName = "RDU Containers";

        private const string ReportDescription = "Bugstar Outsource Report";

        private string defaultEmailList;
        private string emailSender;
        private string graphName;
        private ITask generationTask;
        private MailMessage mailMessage;
        #endregion // Member Data

        #region Properties

        /// <summary>
        /// Mail message that can optionally be provided by the report.
        /// </summary>
        public MailMessage MailMessage
        {
            get { return this.mailMessage; }
            private set { this.mailMessage = value; }
        }

        /// <summary>
        /// Gets the task object useful to generating this report
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                // Created once and cached; the report runs as a single action with no separate
                // loading step.
                if (this.generationTask == null)
                {
                    this.generationTask = new ActionTask("Generating report",
                        (context, progress) => this.GenerateReport(context, progress));
                }
                
                return this.generationTask;
            }
        }

        public string DefaultEmailList
        {
            get { return this.defaultEmailList; }
            set { this.defaultEmailList = value; }
        }

        /// <summary>
        /// Gets sets the sender to use when mailing out this report.
        /// </summary>
        public string EmailSender
        {
            get { return this.emailSender; }
            set { this.emailSender = value; }
        }

        public string GraphName
        {
            get { return this.graphName; }
            set { this.graphName = value; }
        }
        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public RDUGraphReport()
            : base()
        {
            base.Name = ReportName;
            this.Description = ReportDescription;
        }
        #endregion // Constructor

        #region Methods

        /// <summary>
        /// Generates the report
        /// </summary>
        private void GenerateReport(ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicReportContext reportContext = context as DynamicReportContext;
            // Any other context type makes the task end without writing a file or building a mail.
            if (reportContext == null)
            {
                return;
            }

            // Saved here and put back in the finally block, whatever the P4 calls or export do to
            // the current directory in between.
            string cwd = System.IO.Directory.GetCurrentDirectory();
            P4 p4 = new P4();
            try
            {
                LORVIVIO.Interop.Bugstar.BugstarConnection bugstarConnection = null;
                LORVIVIO.Interop.Bugstar.Organisation.Project bugstarIndyProject = null;
                LORVIVIO.Interop.Bugstar.Organisation.User user = null;
                LORVIVIO.Interop.Bugstar.Search.Graph myGraph = null;
                Stream exportStream;
                Stream outputStream;

                try
                {
                    LORVIVIO.Configuration.Bugstar.IBugstarConfig bugstarConfig = LORVIVIO.Configuration.ConfigFactory.CreateBugstarConfig(Log.StaticLog, reportContext.Branch.Project);
                    bugstarConnection = new LORVIVIO.Interop.Bugstar.BugstarConnection(bugstarConfig.RESTService, bugstarConfig.AttachmentService);
                    // Logs in with the read-only account from the project's configuration, passing
                    // an empty string as the third argument.
                    bugstarConnection.Login(bugstarConfig.ReadOnlyUsername, bugstarConfig.ReadOnlyPassword, "");
                    bugstarIndyProject = LORVIVIO.Interop.Bugstar.Organisation.Project.GetProjectById(bugstarConnection, bugstarConfig.ProjectId);

                    // The user is matched by exact user name against the read-only account name;
                    // its Graphs list is searched next.
                    user = bugstarIndyProject.Users
                        .FirstOrDefault(u => u.UserName == bugstarConfig.ReadOnlyUsername);
                    myGraph = null;

                    // Takes the first graph whose name equals GraphName exactly; a null GraphName
                    // matches only a graph with a null name.
                    foreach (LORVIVIO.Interop.Bugstar.Search.Graph g in user.Graphs)
                    {
                        if (g.Name == this.GraphName)
                        {
                            myGraph  = g;
                            break;
                        }
                    }

                    if (myGraph == null)
                    {
                        // Returning inside the try still runs the outer finally, so P4 is
                        // disconnected and the directory restored when no graph matches.
                        return;
                    }

                    p4.Connect();
                    exportStream = this.GetExportStream( p4, myGraph );

                    // FileMode.Create replaces an existing file; the export stream is rewound
                    // first so the whole CSV is copied.
                    outputStream = new FileStream(this.Filename, FileMode.Create);
                    exportStream.Position = 0L;
                    exportStream.CopyTo( outputStream );
                    outputStream.Dispose();

                    // The export stream stays open for the mail attachment.
                    this.GenerateEmail(exportStream);
                }
                catch (Exception ex)
                {
                    Log.Log__Exception(ex, "Unhandled exception");
                }
            }
            finally
            {
                // Always make sure we disconnect from p4.
                if (p4 != null)
                {
                    p4.Disconnect();
                }
                System.IO.Directory.SetCurrentDirectory(cwd);
            }
        }

        private Stream GetExportStream(P4 p4, LORVIVIO.Interop.Bugstar.Search.Graph outsourceGraph)
        {
            // Keyed by lower-cased file name without extension, so lookups below use lower-cased
            // graph names.
            Dictionary<String, FileState> containers = new Dictionary<String, FileState>();
            LORVIVIO.Configuration.IConfig config = LORVIVIO.Configuration.ConfigFactory.CreateConfig();
            string artBranch = config.Project.DefaultBranch.Art;
            // Each area pattern is the art branch root plus the area folder, the "..." segment and
            // a *.maxc file mask, passed whole to FileState.Create.
            string cityEContainerPath = System.IO.Path.Combine(artBranch, "Models", "_CityE", "...", "*.maxc");
            string cityWContainerPath = System.IO.Path.Combine(artBranch, "Models", "_CityW", "...", "*.maxc");
            string hillsContainerPath = System.IO.Path.Combine(artBranch, "Models", "_Hills", "...", "*.maxc");
            string prologueContainerPath = System.IO.Path.Combine(artBranch, "Models", "_prologue", "...", "*.maxc");

            foreach (FileState state in FileState.Create(p4, cityEContainerPath))
            {
                // Skips files whose head revision is a delete or move-delete, and any path
                // containing "WIP" or "Old_Max_Files"; Contains is case-sensitive, so "wip" is not
                // skipped.
                if (state.HeadAction != FileAction.Delete && state.HeadAction != FileAction.MoveDelete
                    && !state.ClientFilename.Contains("WIP") && !state.ClientFilename.Contains("Old_Max_Files"))
                {
                    String name = System.IO.Path.GetFileNameWithoutExtension(state.ClientFilename);
                    // Keys are lower-cased file names; a container name found twice, even across
                    // areas, keeps the last one found.
                    containers[name.ToLower()] = state;
                }
            }

            foreach (FileState state in FileState.Create(p4, cityWContainerPath))
            {
                if (state.HeadAction != FileAction.Delete && state.HeadAction != FileAction.MoveDelete
                    && !state.ClientFilename.Contains("WIP") && !state.ClientFilename.Contains("Old_Max_Files"))
                {
                    String name = System.IO.Path.GetFileNameWithoutExtension(state.ClientFilename);
                    containers[name.ToLower()] = state;
                }
            }

            foreach (FileState state in FileState.Create(p4, hillsContainerPath))
            {
                if (state.HeadAction != FileAction.Delete && state.HeadAction != FileAction.MoveDelete
                    && !state.ClientFilename.Contains("WIP") && !state.ClientFilename.Contains("Old_Max_Files"))
                {
                    String name = System.IO.Path.GetFileNameWithoutExtension(state.ClientFilename);
                    containers[name.ToLower()] = state;
                }
            }

            foreach (FileState state in FileState.Create(p4, prologueContainerPath))
            {
                if (state.HeadAction != FileAction.Delete && state.HeadAction != FileAction.MoveDelete
                    && !state.ClientFilename.Contains("WIP") && !state.ClientFilename.Contains("Old_Max_Files"))
                {
                    String name = System.IO.Path.GetFileNameWithoutExtension(state.ClientFilename);
                    containers[name.ToLower()] = state;
                }
            }

            // Groups graph data points by bug count; the sorted keys let the output run from the
            // highest count down.
            SortedDictionary<int, List<string>> outsourceContainersLookup = new SortedDictionary<int,List<string>>(); // <bug count, container>
            foreach (KeyValuePair<string, int> kvp in outsourceGraph.DataPoints)
            {
                List<string> containerNames = null;
                if (!outsourceContainersLookup.TryGetValue(kvp.Value, out containerNames))
                {
                    containerNames = new List<string>();
                    outsourceContainersLookup.Add(kvp.Value, containerNames);
                }
                // Containers sharing a bug count keep the order in which the graph returned them.
                containerNames.Add(kvp.Key);
            }

            Stream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            string header = "Container Name,Bug Count,Container Checked Out,Prop Group Checked Out";
            writer.WriteLine(header);
            // Reverse walks the sorted keys from highest to lowest: data points a=3, b=7, c=3 give
            // rows for b, then a, then c.
            foreach (KeyValuePair<int, List<string>> kvp in outsourceContainersLookup.Reverse())
            {
                int bugCount = kvp.Key;
                foreach (string containerName in kvp.Value)
                {
                    string containerNameClean = containerName.ToLower();
                    // Each container is paired with a file of the same name plus "_props", looked
                    // up in the same table.
                    string propContainerName = containerNameClean + "_props";
                    string lineOfData = string.Format("{0},{1},", containerName, bugCount.ToString());

                    bool containerIsPresentAndCheckedOut = false;
                    FileState containerState = null;
                    // A container with no matching file counts as not checked out.
                    if (!containers.TryGetValue(containerNameClean, out containerState))
                    {
                        containerIsPresentAndCheckedOut = false;
                    }
                    else
                    {
                        // Checked out means opened by another user or opened for edit in this
                        // client.
                        containerIsPresentAndCheckedOut = (containerState.OtherOpen || containerState.OpenAction == FileAction.Edit);
                    }

                    bool propIsPresentAndCheckedOut = false;
                    FileState propState = null;
                    if (!containers.TryGetValue(propContainerName, out propState))
                    {
                        propIsPresentAndCheckedOut = false;
                    }
                    else
                    {
                        propIsPresentAndCheckedOut = (propState.OtherOpen || propState.OpenAction == FileAction.Edit);
                    }

                    // A row is written unless both files are checked out; a checked-out container
                    // with a free props file prints "name,7,True,False".
                    if (!propIsPresentAndCheckedOut || !containerIsPresentAndCheckedOut)
                    {
                        lineOfData += String.Format("{0},{1}", containerIsPresentAndCheckedOut.ToString(),
                        propIsPresentAndCheckedOut.ToString());

                        writer.WriteLine(lineOfData);
                    }
                }
            }
            // Flushes the writer so the CSV is in the MemoryStream; the stream is returned
            // unrewound and the caller sets its position.
            writer.Flush();
            return (stream);
        }

        /// <summary>
        /// Builds the mail message with the report attached as a CSV file.
        /// </summary>
        private void GenerateEmail(Stream stream)
        {
            // The current local date names the attachment, with month and day padded to two
            // digits, such as 03 for March.
            DateTime now = DateTime.Now;
            this.mailMessage = new MailMessage();
            this.mailMessage.From = new MailAddress(this.EmailSender);
            this.mailMessage.Subject = "Available containers with Bug Count";

            if (DefaultEmailList != null)
            {
                // Recipients are split on ';', empty entries are dropped and exact duplicates
                // removed before adding.
                foreach (String email in this.DefaultEmailList.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Distinct())
                {
                    this.mailMessage.To.Add(email);
                }
            }

            // Rewound so the attachment reads the CSV from the start; it is rewound again
            // afterwards for any later reader.
            stream.Position = 0L;
            this.mailMessage.Attachments.Add(new System.Net.Mail.Attachment(stream, String.Format("RDU_containers_{0}-{1:00}-{2:00}.csv", now.Year, now.Month, now.Day)));
            stream.Position = 0L;
        }
        #endregion // Methods
    } // RDUGraphReport
} // LORVIVIO.Model.Report2.Reports.Map
