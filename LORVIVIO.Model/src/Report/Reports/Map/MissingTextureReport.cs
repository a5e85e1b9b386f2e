/*
 * Builds a CSV that lists, for each exported XML asset file, the texture filenames it references
 * that do not exist on disk. GenerationTask runs three steps in order on one shared instance.
 * SynchronizeData syncs the art textures and exported XML through a P4 connection that opens on
 * first use. EnsureDataLoaded rebuilds the MissingTextures map from the synced XML. GenerateReport
 * then writes that map to Filename. The map is the only state passed from the second step to the
 * third, so GenerateReport relies on EnsureDataLoaded having run first in the same task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Tasks;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Model.Report.Reports.Map
{
    /// <summary>
    /// Report that lists any textures missing in asset content.
    /// </summary>
    public class MissingTextureReport : CSVReport, IDynamicReport
    {
        #region Constants

        private const string c_name = "Missing Texture Report";
        private const string c_description = "Exports a .csv file include all textures missing locally.";

        #endregion // Constants

        #region Protected Members

        /// <summary>
        /// The task used to generate this report.
        /// </summary>
        ITask m_task;

        /// <summary>
        /// Perforce connection used to sync the textures and assets.
        /// </summary>
        private P4 m_perforceConnection;

        #endregion // Protected Members

        #region Private Members

        /// <summary>
        /// Keyed by the full path of each exported XML file. The value holds the distinct missing
        /// texture filenames found in that file, and is empty when there are none or when the file
        /// failed to parse.
        /// </summary>
        private Dictionary<string, List<string>> MissingTextures;
        private IConfig Config;

        #endregion // Private Members

        #region Public Properties

        /// <summary>
        /// Returns the task that is used to generate this report.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                // Built once and cached, so repeated reads return the same task object with the
                // same three subtasks.
                if (m_task == null)
                {
                    CompositeTask task = new CompositeTask("Generate Report");
                    // Each lambda casts the context to DynamicReportContext, so a context of any
                    // other type throws InvalidCastException when that step runs.
                    task.AddSubTask(new ActionTask("Syncing data", (context, progress) => this.SynchronizeData((DynamicReportContext)context, progress)));
                    task.AddSubTask(new ActionTask("Loading data", (context, progress) => this.EnsureDataLoaded((DynamicReportContext)context, progress)));
                    task.AddSubTask(new ActionTask("Generating report", (context, progress) => this.GenerateReport((DynamicReportContext)context, progress)));
                    m_task = task;
                }

                return m_task;
            }
        }

        /// <summary>
        /// Perforce connection used to sync the textures and assets.
        /// </summary>
        private P4 PerforceConnection
        {
            get
            {
                // The connection is created and connected only on first use, so nothing is opened
                // until the sync step runs. The setter can replace it beforehand.
                if (m_perforceConnection == null)
                {
                    m_perforceConnection = new P4();
                    m_perforceConnection.Connect();
                }

                return m_perforceConnection;
            }
            set
            {
                m_perforceConnection = value;
            }
        }

        #endregion // Public Properties

        #region Constructor(s)

        public MissingTextureReport()
            : base(c_name, c_description)
        {
            this.Config = ConfigFactory.CreateConfig();
            this.MissingTextures = new Dictionary<string, List<string>>();
        }

        #endregion // Constructor(s)

        #region Protected Method(s)

        /// <summary>
        /// Synchronize as much data as possible from perforce.
        /// </summary>
        private void SynchronizeData(DynamicReportContext context, IProgress<TaskProgress> progress)
        {
            // Sync the required data from perforce
            List<string> paths = new List<string>();
            // The trailing "..." is the Perforce recursive wildcard, so this covers every file
            // under the textures folder. The "....xml" on the next line matches every .xml file at
            // any depth under Export.
            paths.Add(Path.Combine(this.Config.Project.DefaultBranch.Art, "textures", "..."));
            paths.Add(Path.Combine(this.Config.Project.DefaultBranch.Export, "....xml"));
            string taskMessage = String.Format("Syncing textures and assets...");
            // A single progress report of 0.0 is sent before the sync starts. The sync call itself
            // reports no further progress.
            progress.Report(new TaskProgress(0.0d, true, taskMessage));
            this.PerforceConnection.Run("sync", paths.ToArray());
        }

        /// <summary>
        /// Loads every exported xml file and collects the textures it references that are missing locally.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="progress"></param>
        private void EnsureDataLoaded(DynamicReportContext context, IProgress<TaskProgress> progress)
        {
            // Cleared first so that rerunning the task does not hit duplicate keys in the Add
            // below or keep stale entries.
            this.MissingTextures.Clear();
            String[] xmlFile = Directory.GetFiles(this.Config.Project.DefaultBranch.Export, "*.xml", SearchOption.AllDirectories);
            foreach (String file in xmlFile)
            {
                // The entry is added before parsing, so a file that fails to parse still appears
                // with an empty list, and GenerateReport later skips it.
                this.MissingTextures.Add(file, new List<string>());
                context.Token.ThrowIfCancellationRequested();
                // Each file reports the same value, 1 divided by the file count. With 4 files,
                // each report carries 0.25.
                float progressDiff = 1.0f / xmlFile.Length;
                string taskMessage = String.Format("Loading {0}", Path.GetFileName(file));
                progress.Report(new TaskProgress(progressDiff, true, taskMessage));
                try
                {
                    XDocument doc = XDocument.Load(file);
                    XPathNavigator nav = doc.CreateNavigator();
                    XPathNodeIterator textureIt = nav.Select("//material/textures/texture");
                    while (textureIt.MoveNext())
                    {
                        // The filename attribute is passed to File.Exists as written, so a
                        // relative name is checked against the process's current directory.
                        string availableTexFilename = textureIt.Current.GetAttribute("filename", "");
                        // The Contains check keeps each missing filename only once per XML file,
                        // even when several materials reference it.
                        if (!File.Exists(availableTexFilename) && !MissingTextures[file].Contains(availableTexFilename))
                        {
                            MissingTextures[file].Add(availableTexFilename);
                        }
                    }
                }
                catch (System.Xml.XmlException)
                {
                    // Malformed XML is skipped. Other exceptions, such as I/O errors or the
                    // cancellation above, propagate and stop the task.
                    continue;
                }
            }
        }

        /// <summary>
        /// Generates the report and dumps it out to a csv file.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="progress"></param>
        private void GenerateReport(DynamicReportContext context, IProgress<TaskProgress> progress)
        {
            // Opening a StreamWriter on a path replaces any existing file at Filename.
            using (StreamWriter writer = new StreamWriter(this.Filename))
            {
                string labelString = "Section Name,Missing Texture";
                writer.WriteLine(labelString);
                foreach (KeyValuePair<string, List<string>> entry in this.MissingTextures)
                {
                    // Files with no missing textures produce no rows. For foo.xml missing a.dds
                    // and b.dds, the rows are "foo," then ",a.dds" and ",b.dds". The name
                    // therefore appears once in the first column, with its textures listed below
                    // it in the second column.
                    if (entry.Value.Count != 0)
                    {
                        writer.WriteLine(Path.GetFileNameWithoutExtension(entry.Key)+",");
                        foreach(string text in entry.Value)
                        {
                            writer.WriteLine(","+text);
                        }
                    }
                }
            }
        }

        #endregion // Protected Method(s)
    } // MissingTextureReport
} // LORVIVIO.Model.Report.Reports.Map
