using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Xml;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Report.Reports.Cutscene
{
    /// <summary>
    /// Report that provides information about the ped and prop model usage in cutscenes
    /// </summary>
    public class CutsceneReport : HTMLReport, IDynamicLevelReport
    {
        #region Constants

        /// <summary>
        /// The name of the report.
        /// </summary>
        private const string ReportName = "Cutscene Ped Asset Usage";

        /// <summary>
        /// The description of the report
        /// </summary>
        private const string ReportDescription =
            "Provides lists detailing the ped asset usage in the cutscenes.";

        #endregion // Constants

        #region Private Memebers

        /// <summary>
        /// The task used to generate this report.
        /// </summary>
        private ITask _generationTask;

        /// <summary>
        /// Reference to a hash set containing all of the cutscene ped model names
        /// </summary>
        private HashSet<string> modelNames;

        /// <summary>
        /// Reference to a hash set containing all of the cutscene prop model names
        /// </summary>
        private HashSet<string> propNames;

        #endregion // Private Memebers

        #region Contructor

        /// <summary>
        /// Initialises a new instance of the <see cref="CutsceneReport"/> class.
        /// </summary>
        public CutsceneReport()
        {
            Name = ReportName;
            Description = ReportDescription;
        }

        #endregion // Contructor

        #region IDynamicLevelReport Properties

        /// <summary>
        /// Returns the task that can be used to generate the report even with just a basic context
        /// being passed in.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (_generationTask == null)
                {
                    // GenerateReport takes the general ITaskContext and checks the type itself, so
                    // the task can be handed any context.
                    _generationTask = new ActionTask("Generating report", GenerateReport);
                }
                return _generationTask;
            }
        }

        #endregion

        #region IDynamicLevelReport Methods

        /// <summary>
        /// The list of stats that are required for this report to be ran.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            get { return Enumerable.Empty<StreamableStat>(); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Generates the report based on the current contexts
        /// </summary>
        /// <param name="context">
        /// The context to operate under.
        /// </param>
        /// <param name="progress">
        /// Progress reporter.
        /// </param>
        private void GenerateReport(ITaskContext context, IProgress<TaskProgress> progress)
        {
            DynamicLevelReportContext levelContext = context as DynamicLevelReportContext;
            // Any context other than a level context produces no stream and no error.
            if (levelContext == null)
            {
                return;
            }

            // Start a stopwatch that will log how long this report takes to generate
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            
            Log.Log__Message("Generating Cutscene Report");

            // Generate the cutscene data that we are using.
            GenerateCutsceneData(levelContext.GameView);

            // Create a memory stream to store the generated HTML document in.
            MemoryStream stream = new MemoryStream();
            // The writers are not disposed because that would close the MemoryStream handed on
            // through Stream.
            StreamWriter writer = new StreamWriter(stream);

            // Write the opening html and body tags.
            HtmlTextWriter htmlWriter = new HtmlTextWriter(writer);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Html);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Head);
            htmlWriter.RenderEndTag();
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Body);

            // Now the rest of the summary data stuff             
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H1);
            htmlWriter.Write("Cutscene Report");
            htmlWriter.RenderEndTag(); // H1
            
            // Render the summary data
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H1);
            htmlWriter.Write("Summary");
            htmlWriter.RenderEndTag();
            // Counts are of distinct lower-cased names, not of occurrences across scenes.
            htmlWriter.Write("{0} cutscene ped models currently used", modelNames.Count);
            htmlWriter.Write("<br />");
            htmlWriter.Write("{0} cutscene prop models currently used", propNames.Count);
            htmlWriter.Write("<br />");

            // Render the ped/prop/scene usage data
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
            htmlWriter.Write("Ped Models");
            htmlWriter.RenderEndTag(); // H2
            RenderPedDetails(htmlWriter);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
            htmlWriter.Write("Prop Models");
            htmlWriter.RenderEndTag(); // H2
            RenderPropDetails(htmlWriter);

            // Write the closing body and html tags.
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            // Flushing pushes the buffered text into the MemoryStream before it is rewound.
            htmlWriter.Flush();
            // The stream is rewound so consumers read from the start.
            stream.Position = 0;

            Stream = stream;

            stopwatch.Stop();
            Log.Log__Message("Cutscene Report took {0}ms.", stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Generates all of the cutscene data that we are going to use.
        /// </summary>
        private void GenerateCutsceneData(ConfigGameView gameView)
        {
            // Create the new hashsets that we are going to be using
            modelNames = new HashSet<string>();
            propNames = new HashSet<string>();

            // Loop through each folder in the assets/cuts directory
            string cutsDirectory = Path.Combine(gameView.AssetsDir, "cuts");
            // Directory.GetDirectories throws if assets/cuts does not exist; only direct
            // subfolders are scanned.
            foreach (string sceneDirectory in Directory.GetDirectories(cutsDirectory))
            {
                // Grab the data.cutxml file.
                string dataPath = Path.Combine(sceneDirectory, "data.cutxml");
                // Scene folders without data.cutxml are silently skipped.
                if (File.Exists(dataPath))
                {
                    // Load the xml document
                    XmlDocument document = new XmlDocument();
                    // A null resolver stops the load from fetching external DTDs or entities.
                    document.XmlResolver = null;
                    document.Load(dataPath);

                    // Grab the ped objects from the cutscene
                    XmlNodeList pedObjectNode = document.SelectNodes("/rage__cutfCutsceneFile2/pCutsceneObjects/Item[@type='rage__cutfPedModelObject']");
                    foreach (XmlNode node in pedObjectNode)
                    {
                        // This throws if an Item lacks a cName child element.
                        string name = node["cName"].InnerText;
                        // Names containing '^' are excluded from both lists.
                        if (name.Contains("^") == false)
                        {
                            // Names are lowered so that names differing only in case count as one
                            // model.
                            modelNames.Add(name.ToLower());
                        }
                    }

                    XmlNodeList propObjectNode = document.SelectNodes("/rage__cutfCutsceneFile2/pCutsceneObjects/Item[@type='rage__cutfPropModelObject']");
                    foreach (XmlNode node in propObjectNode)
                    {
                        string name = node["cName"].InnerText;
                        if (name.Contains("^") == false)
                        {
                            propNames.Add(name.ToLower());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders the ped usage details to the writer.
        /// </summary>
        /// <param name="writer">
        /// The writer to use when writing the ped usage.
        /// </param>
        private void RenderPedDetails(HtmlTextWriter writer)
        {
            // HashSet order is not guaranteed, so the listed order is unsorted.
            foreach (string name in modelNames)
            {
                // Names are written raw, without HTML encoding.
                writer.Write(name);
                writer.Write("<br />");
            }
        }

        /// <summary>
        /// Renders the prop usage details to the writer.
        /// </summary>
        /// <param name="writer">
        /// The writer to use when writing the prop usage.
        /// </param>
        private void RenderPropDetails(HtmlTextWriter writer)
        {
            foreach (string name in propNames)
            {
                writer.Write(name);
                writer.Write("<br />");
            }
        }

        #endregion // Private Methods
    } // CutsceneReport
} // LORVIVIO.Model.Report.Reports.Cutscene
