/*
 * Builds an HTML report that compares the procedural types declared in the procedural metadata
 * file with the types actually placed in a level's map sections. A two-step task loads the data
 * first. GetTypesFromMeta fills m_metadataTypes from the XML, and GatherProceduralTypeInformation
 * reads each section's scene XML and runs an external helper on the section's zip to fill
 * m_typeMap. The second step reads both fields and renders three things: types that are defined
 * but unused, types that are used but undefined, and a per-type usage table. The page is handed to
 * the base class through Stream, so generation depends on loading having already run on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Extensions;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.SceneXml;

namespace LORVIVIO.Model.Report.Reports.Map
{

    public class ProcTypeMissingReport :
        HTMLReport,
        IDynamicLevelReport
    {
        #region Constants
        private static readonly String c_name = "ProcType Missing Report";

        private static readonly String c_description = "List all the proctypes and the sections they are/are not used in.";

        /// <summary>
        /// The "common:" prefix is replaced with the game view's common directory before the file
        /// is opened.
        /// </summary>
        private static readonly String c_metaFile = "common:/data/materials/procedural.meta";

        private static readonly String c_boundZipExtension = ".ibn.zip";

        private static readonly String c_boundFileExtension = ".bnd";
        #endregion // Constants

        #region Private Members
        /// <summary>
        /// Maps a procedural type key to the set of sections that use it. Keys come from
        /// lower-cased scene attributes and from helper output lines, which are used exactly as
        /// printed. Being a set, a section is recorded once per type however many objects use that
        /// type.
        /// </summary>
        IDictionary<String, HashSet<IMapSection>> m_typeMap;

        /// <summary>
        /// Lower-cased metadata tag to its type entry. Because the dictionary is sorted, the unused
        /// list and the usage table both come out in key order.
        /// </summary>
        SortedDictionary<String, MetadataType> m_metadataTypes;

        private ITask m_task;
        #endregion // Private Members

        #region Properties
        public ITask GenerationTask
        {
            get
            {
                // The composite task is built on first access and cached, so every caller gets the
                // same instance, with loading always ordered before generation.
                if (m_task == null)
                {
                    CompositeTask task = new CompositeTask("Generate Report");
                    task.AddSubTask(new ActionTask("Loading data", (context, progress) => EnsureDataLoaded((DynamicLevelReportContext)context, progress)), 50);
                    task.AddSubTask(new ActionTask("Generating report", (context, progress) => GenerateReport((DynamicLevelReportContext)context, progress)));
                    m_task = task;
                }

                return m_task;
            }
        }

        /// <summary>
        /// When processing this report which stats are required to be loaded.
        /// </summary>
        public IEnumerable<StreamableStat> RequiredStats
        {
            // Returns null, so no streamable stats are requested for this report.
            get { return null; }
        }
        #endregion // Properties

        #region Constructor(s)
        public ProcTypeMissingReport()
            : base(c_name, c_description)
        {
        }
        #endregion // Constructor(s)

        #region Private Functions

        private void EnsureDataLoaded(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            // If the metadata file is missing, or the level has no hierarchy, m_typeMap is left
            // empty for the generating step.
            m_typeMap = new Dictionary<String, HashSet<IMapSection>>();
            // GetTypesFromMeta resets m_metadataTypes before it checks that the file exists. On an
            // early return the generating step therefore sees two empty collections rather than
            // null.
            if (!GetTypesFromMeta(context, c_metaFile))
            {
                return;
            }

            IMapHierarchy mapHierarchy = context.Level.GetMapHierarchy();
            if (mapHierarchy == null)
            {
                return;
            }

            // Replaces m_typeMap with the per-section results once every section has been visited.
            GatherProceduralTypeInformation(context, progress, mapHierarchy);
        }

        private void GenerateReport(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            // A metadata type counts as unused only when neither its own name nor any of its
            // lookup names appears as a key in m_typeMap.
            IList<String> unusedProcTypes = new List<String>();

            foreach (MetadataType mType in this.m_metadataTypes.Values)
            {
                Boolean additionalFound = false;
                // Any lookup-name hit is enough to treat the type as used. In that case its own
                // name is not checked at all.
                foreach (String addTag in mType.AdditionalLookupNames)
                {
                    if (m_typeMap.ContainsKey(addTag))
                    {
                        additionalFound = true;
                    }
                }

                if (!additionalFound)
                {
                    if (!m_typeMap.ContainsKey(mType.Name))
                    {
                        unusedProcTypes.Add(mType.Name);
                    }
                }
            }

            IList<String> missingProcTypes = new List<String>();
            // A key counts as defined if it matches any metadata type's name or one of its lookup
            // names. The match is exact and case-sensitive; metadata names and scene tags are
            // lower-cased.
            foreach (KeyValuePair<String, HashSet<IMapSection>> kvp in this.m_typeMap)
            {

                Boolean found = false;
                foreach (MetadataType mType in this.m_metadataTypes.Values)
                {
                    if (mType.Name == kvp.Key)
                    {
                        found = true;
                        break;
                    }

                    foreach (String addTag in mType.AdditionalLookupNames)
                    {
                        if (addTag == kvp.Key)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        break;
                    }
                }

                if (!found)
                {
                    // Builds an entry such as "grassclump - sec_a,sec_b,", ending with a trailing
                    // comma. Section order follows HashSet enumeration and is not sorted.
                    String type = kvp.Key + " - ";

                    foreach (IMapSection section in kvp.Value)
                    {
                        type += section.Name + ",";
                    }

                    missingProcTypes.Add(type);
                }
            }
            // Both operands are doubles, so an empty metadata set gives 0.0/0.0 = NaN instead of
            // throwing. For example, 12 unused out of 48 defined gives 25.00%.
            Double percent = ((Double)unusedProcTypes.Count / (Double)this.m_metadataTypes.Count) * 100;

            // Everything is rendered into memory, and the finished stream is assigned to Stream at
            // the end.
            MemoryStream output = new MemoryStream();
            StreamWriter writer = new StreamWriter(output);
            HtmlTextWriter html = new HtmlTextWriter(writer);

            html.RenderBeginTag(HtmlTextWriterTag.Html);
            html.RenderBeginTag(HtmlTextWriterTag.Head);
            html.RenderEndTag();
            html.RenderBeginTag(HtmlTextWriterTag.Body);

            html.RenderBeginTag("h1");
            html.Write("Summary");
            html.RenderEndTag();
            html.RenderBeginTag("h3");
            html.Write(String.Format("Number of Defined Procedual Types: {0}", this.m_metadataTypes.Count));
            // Line breaks are written as raw markup because Write emits the text unchanged.
            html.Write("<br />");
            html.Write(String.Format("Number of Unused Procedual Types: {0}, {1:0.00}%", unusedProcTypes.Count, percent));
            html.Write("<br />");
            html.Write(String.Format("Number of Missing Procedual Types: {0}", missingProcTypes.Count));
            html.RenderEndTag();

            html.RenderBeginTag("h1");
            html.Write("Unused ProcTypes");
            html.RenderEndTag();

            html.RenderBeginTag("h3");
            html.Write("These are the procedual types defined in the metadata but are not being used in any of the map data.");
            html.RenderEndTag();

            foreach (String unusedType in unusedProcTypes)
            {
                html.Write(unusedType);
                html.Write("<br />");
            }

            html.RenderBeginTag("h1");
            html.Write("Missing ProcTypes");
            html.RenderEndTag();

            html.RenderBeginTag("h3");
            html.Write("These are the procedual types being used in the map data but are not defined in the metadata.");
            html.RenderEndTag();

            foreach (String missingType in missingProcTypes)
            {
                html.Write(missingType);
                html.Write("<br />");
            }

            html.RenderBeginTag("h1");
            html.Write("ProcType Usage");
            html.RenderEndTag();

            html.AddAttribute(HtmlTextWriterAttribute.Width, "80%");
            html.AddAttribute(HtmlTextWriterAttribute.Border, "1");
            html.RenderBeginTag(HtmlTextWriterTag.Table);
            html.RenderBeginTag(HtmlTextWriterTag.Thead);
            html.RenderBeginTag(HtmlTextWriterTag.Tr);
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.RenderBeginTag(HtmlTextWriterTag.B);
            html.Write("ProcType");
            html.RenderEndTag();
            html.RenderEndTag();
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.RenderBeginTag(HtmlTextWriterTag.B);
            html.Write("Number of Sections");
            html.RenderEndTag();
            html.RenderEndTag();
            html.RenderBeginTag(HtmlTextWriterTag.Td);
            html.RenderBeginTag(HtmlTextWriterTag.B);
            html.Write("Sections");
            html.RenderEndTag();
            html.RenderEndTag();
            html.RenderEndTag();
            html.RenderEndTag();

            // A row appears only when the metadata name itself is a key in m_typeMap. Types that
            // are matched only through a lookup name are counted as used but get no row.
            foreach (String procType in this.m_metadataTypes.Keys)
            {
                if (m_typeMap.ContainsKey(procType))
                {
                    html.RenderBeginTag(HtmlTextWriterTag.Tr);
                    html.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.Write(procType);
                    html.RenderEndTag();
                    html.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);
                    html.Write(this.m_typeMap[procType].Count);
                    html.RenderEndTag();
                    html.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
                    html.RenderBeginTag(HtmlTextWriterTag.Td);

                    // Copies the section names into a SortedList so they are listed alphabetically
                    // rather than in HashSet order. SortedList.Add throws if the same key is added
                    // twice.
                    SortedList<String, String> tempSort = new SortedList<String, String>();
                    foreach (IMapSection section in this.m_typeMap[procType])
                    {
                        tempSort.Add(section.Name, section.Name);
                    }

                    foreach (String collItem in tempSort.Keys)
                    {
                        html.Write(collItem);
                        html.Write("<br />");
                    }
                    html.RenderEndTag();
                    html.RenderEndTag();
                }
            }
            html.RenderEndTag();
            html.RenderEndTag();


            // Flushing pushes the buffered text into output, and rewinding lets whoever reads
            // Stream start from the beginning.
            html.Flush();
            output.Position = 0;
            Stream = output;
        }

        private void GatherProceduralTypeInformation(DynamicLevelReportContext context, IProgress<TaskProgress> progress, IMapHierarchy mapHierarchy)
        {
            // Results collect in a local dictionary and are assigned to m_typeMap only after the
            // loop finishes.
            IDictionary<String, HashSet<IMapSection>> procTypes = new Dictionary<String, HashSet<IMapSection>>();

            // The total counts every section, but current advances only for sections whose zip was
            // found. The reported fraction is therefore processed sections over all sections.
            int total = mapHierarchy.AllSections.Count();
            int current = 0;
            foreach (IMapSection section in mapHierarchy.AllSections)
            {
                // The section is matched to its zip by looking up a "mapzip" content node with the
                // section's name. The first match is used.
                ContentNodeMapZip mapZipNode = context.GameView.Content.Root.FindAll(section.Name, "mapzip").FirstOrDefault() as ContentNodeMapZip;
                String zipPath = (mapZipNode != null) ? Path.GetFullPath(mapZipNode.Filename) : null;

                if (mapZipNode != null && File.Exists(zipPath))
                {
                    // The scene XML is expected to sit next to the zip, under the same path with
                    // the extension changed to .xml.
                    Scene scene = new Scene(Path.ChangeExtension(zipPath, ".xml"), LORVIVIO.SceneXml.LoadOptions.Objects, true);
                    foreach (TargetObjectDef target in scene.Walk(Scene.WalkMode.DepthFirst))
                    {
                        if (target.Is2dfxProcObject())
                        {
                            String procType = target.GetAttribute<String>(AttrNames.TWODFX_PROC_OBJECT, null);
                            if (procType == null)
                            {
                                continue;
                            }
                            // Scene attribute values are lower-cased so they match the lower-cased
                            // metadata tags.
                            procType = procType.ToLower();

                            HashSet<IMapSection> sections;
                            if (!procTypes.TryGetValue(procType, out sections))
                            {
                                sections = new HashSet<IMapSection>();
                                procTypes.Add(procType, sections);
                            }
                            sections.Add(section);
                        }
                    }


                    // A helper executable from the tools bin directory is run on the zip with its
                    // stdout redirected. Each non-empty line it prints becomes a type key for this
                    // section.
                    ProcessStartInfo archiveProcessStartInfo = new ProcessStartInfo();
                    archiveProcessStartInfo.CreateNoWindow = true;
                    archiveProcessStartInfo.UseShellExecute = false;
                    archiveProcessStartInfo.FileName = Path.Combine(context.GameView.ToolsBinDir, "ReportGenerator", "BNDZipHelper.exe");
                    archiveProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    archiveProcessStartInfo.Arguments = String.Format("--input \"{0}\"", zipPath);
                    archiveProcessStartInfo.RedirectStandardOutput = true;

                    try
                    {
                        using (Process archiveProcess = new Process())
                        {
                            // The process is configured here and started once.
                            archiveProcess.StartInfo = archiveProcessStartInfo;
                            archiveProcess.Start();
                            // Reading the stream to its end before WaitForExit stops the child
                            // from blocking on a full output pipe.
                            String output = archiveProcess.StandardOutput.ReadToEnd();
                            if (!String.IsNullOrEmpty(output))
                            {
                                // Splits only on "\r\n" and drops empty entries, so a trailing
                                // newline adds no blank key. The lines are not lower-cased, so
                                // they match metadata names only when their case already agrees.
                                String[] filenames = output.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (String proceduralFilename in filenames)
                                {
                                    HashSet<IMapSection> sections;

                                    if (!procTypes.TryGetValue(proceduralFilename, out sections))
                                    {
                                        sections = new HashSet<IMapSection>();
                                        procTypes.Add(proceduralFilename, sections);
                                    }

                                    sections.Add(section);
                                }
                            }
                            archiveProcess.WaitForExit();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure while starting the helper or reading its output is logged, and
                        // the loop moves on to the next section. Keys already added for this
                        // section from the scene XML and from earlier output lines are kept.
                        Log.Log__Exception(e, "Unable to load the {0} processed zip file.", mapZipNode.Filename);
                    }

                    current = current + 1;
                    progress.Report(new TaskProgress((Single)current / ((Single)total), "Processing " + section.Name));
                }
            }

            m_typeMap = procTypes;
        }

        /// <summary>
        /// Reads the procedural types and their lookup names from the metadata file.
        /// </summary>
        private Boolean GetTypesFromMeta(DynamicLevelReportContext context, String metaFile)
        {
            this.m_metadataTypes = new SortedDictionary<String, MetadataType>();
            // Looks the file up in the game view's common directory and returns false if it is
            // absent, which makes EnsureDataLoaded stop before reading any map data.
            String fullPath = c_metaFile.Replace("common:", context.GameView.CommonDir);

            if (!System.IO.File.Exists(fullPath))
            {
                return false;
            }

            XDocument xmlDoc = XDocument.Load(fullPath);

            // Every Tag under procObjInfos becomes a metadata type. Tags are lower-cased, and a
            // repeated tag keeps its first entry.
            foreach (XElement procObj in xmlDoc.XPathSelectElements("/CProceduralInfo/procObjInfos/Item"))
            {
                XElement procObjTagElem = procObj.Element("Tag");
                XElement modelNameElem = procObj.Element("ModelName");

                if (procObjTagElem == null)
                {
                    continue;
                }

                String tag = procObjTagElem.Value.ToLower();
                if (!m_metadataTypes.ContainsKey(tag))
                {
                    m_metadataTypes.Add(tag, new MetadataType()
                    {
                        Name = tag
                    });
                }
            }

            // Plant tags go into the same dictionary, so a plant tag that equals an object tag
            // shares one entry with it.
            foreach (XElement plantInfo in xmlDoc.XPathSelectElements("/CProceduralInfo/plantInfos/Item"))
            {
                XElement plantTagElem = plantInfo.Element("Tag");
                XElement modelNameElem = plantInfo.Element("ModelName");
                if (plantTagElem == null)
                {
                    continue;
                }

                String tag = plantTagElem.Value.ToLower();
                if (!m_metadataTypes.ContainsKey(tag))
                {
                    m_metadataTypes.Add(tag, new MetadataType()
                    {
                        Name = tag
                    });
                }
            }

            // Runs after both tag lists are loaded. Each procTagTable name is attached as a lookup
            // name to whichever existing type its procObjTag or plantTag points at. For example,
            // name "Grass" with procObjTag "GrassTuft" adds "grass" to the type "grasstuft".
            foreach (XElement tagElement in xmlDoc.XPathSelectElements("/CProceduralInfo/procTagTable/Item"))
            {
                XElement nameElem = tagElement.Element("name");
                if (nameElem == null)
                {
                    continue;
                }

                String name = nameElem.Value.ToLower();
                // Entries whose name is "null" in any case are skipped entirely.
                if (name == "null")
                {
                    continue;
                }
                
                XElement procObjTagElem = tagElement.Element("procObjTag");
                if (procObjTagElem != null)
                {
                    String procObjTag = procObjTagElem.Value.ToLower();
                    if (!String.IsNullOrEmpty(procObjTag))
                    {
                        MetadataType mType;
                        if (m_metadataTypes.TryGetValue(procObjTag, out mType))
                        {
                            // A name equal to the type's own name is not added again, because the
                            // Name comparison already covers it.
                            if (mType.Name != name)
                            {
                                mType.AdditionalLookupNames.Add(name);
                            }
                        }
                    }
                }

                XElement plantTagElem = tagElement.Element("plantTag");
                if (plantTagElem != null)
                {
                    String plantTag = plantTagElem.Value.ToLower();
                    if (!String.IsNullOrEmpty(plantTag))
                    {
                        MetadataType mType;
                        if (m_metadataTypes.TryGetValue(plantTag, out mType))
                        {
                            if (mType.Name != name)
                            {
                                mType.AdditionalLookupNames.Add(name);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// One defined procedural type: its lower-cased tag plus any alternative names from
        /// procTagTable that should also count as uses of it. The list is created empty and filled
        /// only through the getter.
        /// </summary>
        private class MetadataType
        {
            public String Name { get; set; }

            public List<String> AdditionalLookupNames
            {
                get { return _additionalLookupNames; }
            }

            private List<String> _additionalLookupNames;

            public MetadataType()
            {
                _additionalLookupNames = new List<String>();
            }
        }
        #endregion // Private Functions
    } // ProcTypeMissingReport
} // LORVIVIO.Model.Report.Reports.Map namespace
