namespace LORVIVIO.Interop.Bugstar
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using LORVIVIO.Base.Math;
    using LORVIVIO.Base.Net;
    using LORVIVIO.Interop.Bugstar.Common;
    using LORVIVIO.Interop.Bugstar.Organisation;

    /// <summary>
    /// Collects fields for a new bug with editable defaults, then posts it to the service through
    /// ToBug.
    /// </summary>
    public sealed class BugBuilder
    {
        /// <summary>
        /// Associated global Bugstar Project.
        /// </summary>
        public Project Project { get; private set; }
        public BugCategory Category { get; set; }
        public String Summary { get; set; }
        public String Description { get; set; }
        public uint DeveloperId { get; set; }
        public uint TesterId { get; set; }
        public uint ReviewerId { get; set; }
        public BugState State { get; set; }
        public BugPriority Priority { get; set; }
        public Vector3f Location { get; set; }
        public uint MissionId { get; set; }
        public uint ComponentId { get; set; }
        public DateTime DueDate { get; set; }
        public uint Grid { get; set; }

        public ICollection<uint> CCList { get; private set; }
        public ICollection<String> Tags { get; private set; }
        public ICollection<uint> Attachments { get; private set; }
        public ICollection<String> Comments { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BugBuilder(Project project)
        {
            this.Project = project;
            this.Summary = String.Empty;
            this.Description = String.Empty;
            this.Category = BugCategory.Todo;
            this.State = BugState.Dev;
            this.Priority = BugPriority.P3;
            this.Location = new Vector3f(0.0f, 0.0f, 0.0f);
            this.Tags = new List<String>();
            this.CCList = new List<uint>();
            this.Attachments = new List<uint>();
            this.Comments = new List<String>();
        }

        public Bug ToBug(BugstarConnection connection)
        {
            try
            {
                // Summary defaults to empty, so it has to be set before this call or the Bug
                // constructor throws ArgumentOutOfRangeException; that exception is not caught
                // here.
                Bug bug = new Bug(Project, Category, Summary, Description,
                    DeveloperId, TesterId, ReviewerId,
                    ComponentId, MissionId, Priority, this.Tags, this.CCList, this.Attachments, this.Comments);
                bug.State = State;
                bug.Location = Location;
                bug.DueDate = DueDate;
                bug.Grid = Grid;

                // The query is built from the project's own query; the connection argument only
                // runs it.
                BugstarQueryBuilder queryBuild = new BugstarQueryBuilder(Project.Query);
                queryBuild.Method = RequestMethod.POST;
                queryBuild.RelativeQuery = Commands.BugstarBugs;

                // We setup a copy of the Bug as it was we sent to the server, as we
                // are however missing the ID.  We no longer the store the test result
                // in this bug object itself.
                using (MemoryStream ms = new MemoryStream())
                {
                    var doc = bug.Serialise();
                    doc.Save(ms);

                    // The saved document starts with a UTF-8 BOM, which GetString keeps as a
                    // leading U+FEFF character in the posted text.
                    string data = Encoding.UTF8.GetString(ms.ToArray());
                    queryBuild.Data = data;
                    BugstarQuery query = queryBuild.ToQuery();

                    using (Stream result = connection.RunQuery(query))
                    {
                        if (result == null)
                        {
                            // Consider it a critical failure when we don't read back test data -
                            // the test case didn't get created presumably.
                            BugstarConnection.Log.Error("Failed to read back bug data.");
                            return (null);
                        }

                        // Slight hack; the server should be returning no data but currently its
                        // returning the bug if we enable the return results flag.
                        MemoryStream resultms = new MemoryStream();
                        Byte[] bytes = new Byte[2048];
                        Int32 count;
                        while ((count = result.Read(bytes, 0, bytes.Length)) > 0)
                        {
                            resultms.Write(bytes, 0, count);
                        }
                        result.Close();

                        // Create a new docucment from the stream its more efficient to read each byte
                        // twice than to toString it.
                        resultms.Seek(0, SeekOrigin.Begin);
                        // The returned bug replaces the local one, because only the server's copy
                        // has the Id needed by Attach.
                        bug = new Bug(Project, resultms);

                        // Tigger the attachements, which cannot be done before as there is no id.
                        foreach (uint fileid in Attachments)
                        {
                            // Attach results are ignored; the bug is returned even if some
                            // attachments fail to register.
                            Bug.Attach(bug, new Attachment(bug.Connection, fileid));
                        }

                        resultms.Close();
                    }
                }
                return (bug);
            }
            catch (BugstarException ex)
            {
                // Only BugstarException is wrapped; XML or argument failures from parsing the reply
                // pass through unchanged.
                throw new BugBuilderException("Failed to create Bug, see InnerException.", ex);
            }
        }
    } // BugBuilder
}
