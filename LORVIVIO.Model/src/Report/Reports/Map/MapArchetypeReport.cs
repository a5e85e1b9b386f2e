/*
 * Builds an HTML report on a level's map sections: entities with no archetype, archetypes that no
 * entity references, and texture dictionaries that are either referenced but absent from a parent
 * XML list or listed but never referenced. The work runs as a two-step composite task.
 * EnsureDataLoaded clears earlier results, loads the texture-dictionary XML, seeds a zero counter
 * for every archetype in the hierarchy, then walks each section's entities to fill the counters
 * and lookup lists. GenerateReport reads only those fields to render HTML into a memory stream
 * exposed through Stream, so loading must come first. The nested TextureDictionary class records
 * which dictionary names were looked up and whether the XML holds them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;

using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Report.Reports.Map
{
    public class MapArchetypeReport : Report, IReportStreamProvider, IDynamicLevelReport
    {
        #region Constants
        private static readonly String c_name = "Map Archetype Report";

        private static readonly String c_description = "Generate and display a map archetype report.";

        #endregion // Constants
        #region Variables

        /// <summary>
        /// Composite task built on first access to GenerationTask and reused on every later access.
        /// </summary>
        private ITask m_task;

        /// <summary>
        /// Maps each archetype to the number of entities referencing it; entries still at zero
        /// after loading are reported as unused.
        /// </summary>
        private Dictionary<IMapArchetype, Int32> m_archeTypeCounter;

        /// <summary>
        /// Per section, entity/archetype pairs read by WriteBadArchetypeReferences.
        /// </summary>
        private Dictionary<IMapSection, List<KeyValuePair<IEntity, IArchetype>>> m_missingArchetypes;

        /// <summary>
        /// Sections whose Archetypes collection was null, filled by GetArchetypes.
        /// </summary>
        private List<IMapSection> m_sectionNoArcheTypes;

        /// <summary>
        /// Per section, the entities whose ReferencedArchetype is null; a section appears only once
        /// it has at least one such entity.
        /// </summary>
        private Dictionary<IMapSection, List<IEntity>> m_entityNoArchetype;

        /// <summary>
        /// Lookup state over the parent texture-dictionary XML; null until LoadXmlFile has run, and
        /// kept but cleared between runs.
        /// </summary>
        private TextureDictionary m_txds;

        #endregion // Variables

        #region Properties

        /// <summary>
        /// Holds the rendered HTML once GenerateReport finishes, rewound to the start; null before
        /// the first generation.
        /// </summary>
        public Stream Stream
        {
            get;
            private set;
        }

        public ITask GenerationTask
        {
            get
            {
                // The order of the subtasks matters: the generating step reads only state that the
                // loading step fills. The context is cast with 'as', so a context of another type
                // arrives as null.
                if (m_task == null)
                {
                    CompositeTask root = new CompositeTask("Generate Report");
                    root.AddSubTask(new ActionTask("Loading data",
                        (context, progress) => this.EnsureDataLoaded(context as DynamicLevelReportContext, progress)), 10);
                    root.AddSubTask(new ActionTask("Generating report",
                        (context, progress) => this.GenerateReport(context as DynamicLevelReportContext, progress)));
                    m_task = root;
                }

                return m_task;
            }
        }

        public IEnumerable<StreamableStat> RequiredStats
        {
            get { return null; }
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// The collections are created once here and emptied by ClearPreviousRun, so repeated runs
        /// reuse the same instances.
        /// </summary>
        public MapArchetypeReport()
            : base(c_name, c_description)
        {
            this.m_archeTypeCounter = new Dictionary<IMapArchetype, Int32>();
            this.m_missingArchetypes = new Dictionary<IMapSection, List<KeyValuePair<IEntity, IArchetype>>>();
            this.m_sectionNoArcheTypes = new List<IMapSection>();
            this.m_entityNoArchetype = new Dictionary<IMapSection, List<IEntity>>();
        }

        #endregion // Constructor

        #region Private Methods

        protected virtual void GenerateReport(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            // The writers are flushed but not disposed, because disposing the StreamWriter would
            // also close the MemoryStream handed out through Stream.
            MemoryStream stream = new MemoryStream();
            TextWriter textWriter = new StreamWriter(stream);
            HtmlTextWriter writer = new HtmlTextWriter(textWriter);

            writer.RenderBeginTag(HtmlTextWriterTag.Html);
            writer.RenderBeginTag(HtmlTextWriterTag.Head);
            writer.RenderEndTag();
            writer.RenderBeginTag(HtmlTextWriterTag.Body);

            this.WriteHeader(writer, HtmlTextWriterTag.H1, "Map Archetypes Report");

            // Output drawable(s)/fragment(s) with no archetype reference
            this.WriteHeader(writer, HtmlTextWriterTag.H2, "Drawables / Fragments with no Archetypes");
            this.WriteDrawables(context, writer);

            // Output drawable(s)/fragment(s) with spurious archetypes
            this.WriteHeader(writer, HtmlTextWriterTag.H2, "Drawables / Fragments with Spurious Archetypes");
            this.WriteBadArchetypeReferences(context, writer);

            // Output archetype(s) without drawables/fragments
            String archeTypeCount = "Archetypes with no Drawables / Fragments";

            this.WriteHeader(writer, HtmlTextWriterTag.H2, archeTypeCount);
            this.WriteArchetypes(context, writer);

            // Output missing or redundant texture dictionaries
            this.WriteHeader(writer, HtmlTextWriterTag.H2, "Missing or Redundant Texture Dictionaries");
            this.WriteTextureDictionaries(context, writer);

            // These close Body and then Html, matching the two still-open begin tags.
            writer.RenderEndTag();
            writer.RenderEndTag();
            // Flushing pushes the writers' buffered text into the MemoryStream; without it the
            // stream could be short or empty.
            writer.Flush();

            // Rewinding lets consumers read from the start rather than from the end left by
            // writing.
            stream.Seek(0, SeekOrigin.Begin);
            this.Stream = stream;
        }

        /// <summary>
        /// Writes the heading text between one begin/end tag pair of the given tag, e.g. H2 gives a
        /// single h2 element.
        /// </summary>
        private void WriteHeader(HtmlTextWriter writer, HtmlTextWriterTag header, String heading)
        {
            writer.RenderBeginTag(header);
            writer.Write(heading);
            writer.RenderEndTag();
        }

        /// <summary>
        /// Writes the element that contains all the information about the used archetypes assigned 
        /// the not found drawables.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="writer"></param>
        private void WriteBadArchetypeReferences(DynamicLevelReportContext context, HtmlTextWriter writer)
        {
            // Lists each section in name order, then one line per stored pair under that section's
            // heading.
            String header = String.Format("{0} drawables / Fragments with spurious archetypes.", this.m_missingArchetypes.Count);
            this.WriteHeader(writer, HtmlTextWriterTag.H3, header);
            foreach (KeyValuePair<IMapSection, List<KeyValuePair<IEntity, IArchetype>>> kvp in this.m_missingArchetypes.OrderBy(kvp => kvp.Key.Name))
            {
                this.WriteHeader(writer, HtmlTextWriterTag.H3, kvp.Key.Name);
                foreach (KeyValuePair<IEntity, IArchetype> archetype in kvp.Value)
                {
                    writer.WriteLine(string.Format("{0} using {1}", kvp.Key, kvp.Value));
                }
            }
        }

        /// <summary>
        /// Writes the element that contains all the information about the texture dictionaries.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="writer"></param>
        private void WriteTextureDictionaries(DynamicLevelReportContext context, HtmlTextWriter writer)
        {
            // m_txds stays null until LoadXmlFile runs, which only happens when the level has a
            // map hierarchy.
            if (this.m_txds == null)
            {
                return;
            }

            // Missing TXDs
            this.WriteHeader(writer, HtmlTextWriterTag.H3, String.Format("Missing TXDs"));
            // NotFound has no repeated names because ContainsDictionary adds each one once, so
            // GetSortedList will not hit a duplicate key.
            foreach (string s in this.GetSortedList(this.m_txds.NotFound))
            {
                writer.WriteLine(String.Format("{0}<br />", s));
            }

            // Redundant TXDs
            this.WriteHeader(writer, HtmlTextWriterTag.H3, String.Format("Redundant TXDs"));
            // The XML may list the same name more than once. Distinct removes repeats because
            // GetSortedList throws on a duplicate key; for example, two nodes named "a" would
            // otherwise fail on the second add.
            foreach (string s in this.GetSortedList(this.m_txds.GetUnusedTXDs(TextureDictionary.DictionaryType.Source).Distinct()))
            {
                writer.WriteLine(String.Format("{0}<br />", s));
            }
        }

        /// <summary>
        /// Writes the element that contains all the information about the archetypes which are not
        /// used.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="writer"></param>
        private void WriteArchetypes(DynamicLevelReportContext context, HtmlTextWriter writer)
        {
            // Only entries left at zero count. An archetype found through an entity but absent
            // from the hierarchy is added with zero and then raised to one, so it never appears
            // here.
            int unusedCount = this.m_archeTypeCounter.Where(kvp => kvp.Value == 0).Count();

            this.WriteHeader(writer, HtmlTextWriterTag.H3,
                String.Format("{0} archetype(s) with no instances found.", unusedCount));

            foreach (KeyValuePair<IMapArchetype, int> archePair in this.m_archeTypeCounter.Where(kvp => kvp.Value == 0).OrderBy(kvp => kvp.Key.Name))
            {
                // Archetypes with no parent section print "N/A" in place of a source file name.
                writer.WriteLine(String.Format("{0} in {1}<br />",
                    archePair.Key.Name, archePair.Key.ParentSection == null ? "N/A" : archePair.Key.ParentSection.DCCSourceFilename));
            }
        }

        /// <summary>
        /// Adds a heading element for all the drawables located in the valid maps and then points
        /// out all the drawables without archetypes.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="writer"></param>
        private void WriteDrawables(DynamicLevelReportContext context, HtmlTextWriter writer)
        {
            this.WriteHeader(writer, HtmlTextWriterTag.H3,
                String.Format("{0} drawable(s)/fragment(s) with no archetype assigned.", this.m_entityNoArchetype.Count));

            // Sections come out in their default comparer order, and each section's entities are
            // sorted on a copy so the stored list is not reordered.
            foreach (IMapSection section in this.GetSortedList(this.m_entityNoArchetype.Keys))
            {
                this.WriteHeader(writer, HtmlTextWriterTag.H3, section.Name);
                List<IEntity> ents = new List<IEntity>(m_entityNoArchetype[section]);
                ents.Sort();
                foreach (IEntity rootEnt in ents)
                {
                    writer.WriteLine(rootEnt.Name + "<br />");
                }
            }
        }

        /// <summary>
        /// Sets the data structures to a clean state. Run before building a new report.
        /// </summary>
        private void ClearPreviousRun()
        {
            // Clearing the counter first matters: CreateArchetypeCounter uses Add, which would
            // throw on archetypes left from a previous run.
            m_archeTypeCounter.Clear();
            m_entityNoArchetype.Clear();
            m_missingArchetypes.Clear();
            m_sectionNoArcheTypes.Clear();
            if (m_txds != null)
            {
                m_txds.Clear();
            }
        }

        /// <summary>
        /// Makes sure all of the sections in the dynamic level report context database
        /// are loaded into memory.
        /// </summary>
        /// <param name="context"></param>
        private void EnsureDataLoaded(DynamicLevelReportContext context, IProgress<TaskProgress> progress)
        {
            this.ClearPreviousRun();
            // With no hierarchy nothing is loaded, and the report renders with the emptied
            // collections.
            IMapHierarchy hierarchy = context.Level.MapHierarchy;
            if (hierarchy != null)
            {
                this.LoadXmlFile(context);
                this.CreateArchetypeCounter(hierarchy);
                // Each section reports an equal share of progress; for example, 4 sections give
                // 0.25 per section. With zero sections the division yields infinity in float, but
                // the loop then never reports.
                float step = (1.0f / hierarchy.AllSections.Count());

                foreach (IMapSection section in hierarchy.AllSections)
                {
                    // Checks for cancellation before each section, so a cancelled run stops
                    // between sections with partial data.
                    context.Token.ThrowIfCancellationRequested();
                    string text = String.Format("Loading {0}", section.Name);
                    progress.Report(new TaskProgress(step, true, text));
                    this.ParseSection(section);
                }
            }
        }

        /// <summary>
        /// Loads the xml file into memory so I can quickly do texture dictionary lookups
        /// against it
        /// </summary>
        /// <param name="context"></param>
        private void LoadXmlFile(DynamicLevelReportContext context)
        {
            // The parent texture-dictionary list is read from the maps folder under the game
            // view's assets directory. If it is missing locally, it is synced from source control
            // first; if it is still missing after that, Load throws.
            String assetPath = Path.Combine(context.GameView.AssetsDir, "maps\\ParentTxds.xml");
            if (!File.Exists(assetPath))
            {
                LORVIVIO.SourceControl.Perforce.P4 p4 = new SourceControl.Perforce.P4();
                p4.Connect();
                p4.Run("sync", assetPath);
                p4.Disconnect();
            }

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // A null resolver stops the document from fetching external DTDs or entities while
            // loading.
            doc.XmlResolver = null;
            doc.Load(assetPath);
            m_txds = new TextureDictionary(doc);
        }

        /// <summary>
        /// Creates an archetype counter that we will use to figure out which archetypes
        /// are not being referenced.
        /// </summary>
        /// <param name="hierarchy"></param>
        private void CreateArchetypeCounter(IMapHierarchy hierarchy)
        {
            // GetArchetypes removes duplicates across sections, so the Add calls below cannot
            // collide on an emptied counter.
            IList<IMapArchetype> archeTypes = this.GetArchetypes(hierarchy);
            foreach (IMapArchetype archeType in archeTypes)
            {
                m_archeTypeCounter.Add(archeType, 0);
            }
        }

        private void ParseSection(IMapSection section)
        {
            // Stats are loaded before ChildEntities is read; sections with null or no child
            // entities add nothing.
            section.LoadAllStats();
            if (section.ChildEntities == null || section.ChildEntities.Count == 0)
            {
                return;
            }

            foreach (IEntity ent in section.ChildEntities)
            {
                // Only entities with no archetype, or with a drawable or fragment archetype, are
                // considered. Of those, only archetypes that are also IMapArchetype are counted
                // and checked for textures.
                if (ent.ReferencedArchetype == null ||
                    ent.ReferencedArchetype is IDrawableArchetype ||
                    ent.ReferencedArchetype is IFragmentArchetype)
                {
                    if (ent.ReferencedArchetype == null)
                    {
                        if (!m_entityNoArchetype.ContainsKey(section))
                        {
                            m_entityNoArchetype.Add(section, new List<IEntity>());
                        }

                        m_entityNoArchetype[section].Add(ent);
                    }
                    else if (ent.ReferencedArchetype is IMapArchetype)
                    {
                        // Archetypes not seeded from the hierarchy are added here on first sight
                        // so that the increment below cannot throw.
                        if (!m_archeTypeCounter.ContainsKey((IMapArchetype)ent.ReferencedArchetype))
                        {
                            m_archeTypeCounter.Add((IMapArchetype)ent.ReferencedArchetype, 0);
                        }

                        m_archeTypeCounter[(IMapArchetype)ent.ReferencedArchetype]++;

                        this.DoTextureWork((IMapArchetype)ent.ReferencedArchetype);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up each texture dictionary name the archetype exports as a source dictionary; the
        /// sizes are ignored. The lookup is done for the side effect of recording the name as found
        /// or not found, and repeated calls for the same archetype add no duplicates.
        /// </summary>
        private void DoTextureWork(IMapArchetype archeType)
        {
            if (archeType.TxdExportSizes == null)
            {
                return;
            }

            foreach (KeyValuePair<String, UInt32> txdPair in archeType.TxdExportSizes)
            {
                m_txds.ContainsDictionary(txdPair.Key, TextureDictionary.DictionaryType.Source);
            }
        }

        /// <summary>
        /// Return list of all archetypes in specified map hierarchy
        /// </summary>
        /// <param name="hierarchy"></param>
        /// <returns></returns>
        private IList<IMapArchetype> GetArchetypes(IMapHierarchy hierarchy)
        {
            // The set keeps an archetype listed by several sections only once. Sections with a
            // null Archetypes collection are recorded and skipped.
            HashSet<IMapArchetype> archeSet = new HashSet<IMapArchetype>();
            foreach (IMapSection section in hierarchy.AllSections)
            {
                if (section.Archetypes == null)
                {
                    m_sectionNoArcheTypes.Add(section);
                    continue;
                }

                foreach (IMapArchetype archetype in section.Archetypes)
                {
                    archeSet.Add(archetype);
                }
            }

            List<IMapArchetype> sorted = new List<IMapArchetype>();
            foreach (IMapArchetype archetype in archeSet)
            {
                sorted.Add(archetype);
            }

            // The order follows the set's enumeration, and the caller receives a read-only
            // wrapper.
            return sorted.AsReadOnly();
        }

        /// <summary>
        /// Lazily yields the items in ascending order by the default comparer of T, copying them
        /// when enumeration starts. SortedList.Add throws on a duplicate key, so callers must pass
        /// distinct items; for example, {"b","a"} yields "a", then "b".
        /// </summary>
        private IEnumerable<T> GetSortedList<T>(IEnumerable<T> originalList)
        {
            SortedList<T, object> sortedItems = new SortedList<T, object>();

            foreach (T item in originalList)
            {
                sortedItems.Add(item, null);
            }

            foreach (T sortedItem in sortedItems.Keys)
            {
                yield return sortedItem;
            }
        }

        #endregion // Private Methods

        #region Inner Classes

        /// <summary>
        /// Wraps the parent texture-dictionary XML. Names that are looked up and found go into
        /// Globals or Source by type; names that are not found go into NotFound. GetUnusedTXDs
        /// reports the XML entries of a type that no lookup has matched.
        /// </summary>
        private class TextureDictionary
        {
            #region Constants

            /// <summary>
            /// Element names matched anywhere in the document by the "//" XPath queries.
            /// </summary>
            private static readonly string GLOBAL_DICTIONARY = "globalDictionary";
            private static readonly string SOURCE_DICTIONARY = "sourceDictionary";

            #endregion // Constants

            #region Variables

            /// <summary>
            /// Kept for the object's lifetime; each lookup rescans the whole document with a new
            /// XPath query.
            /// </summary>
            private System.Xml.XmlDocument m_doc;

            #endregion // Variables

            #region Properties

            public List<String> Globals
            {
                get;
                private set;
            }

            public List<String> Source
            {
                get;
                private set;
            }

            public List<String> NotFound
            {
                get;
                private set;
            }

            #endregion // Properties

            #region Constructor

            public TextureDictionary(System.Xml.XmlDocument doc)
            {
                this.m_doc = doc;
                this.Globals = new List<String>();
                this.Source = new List<String>();
                this.NotFound = new List<String>();
            }

            #endregion // Constructor

            #region Public Methods

            /// <summary>
            /// Resets the lists.
            /// </summary>
            public void Clear()
            {
                this.Globals.Clear();
                this.Source.Clear();
                this.NotFound.Clear();
            }

            /// <summary>
            /// Returns true on the first node of the chosen element type whose name attribute
            /// equals the given name, recording the name once in that type's list. Otherwise it
            /// records the name once in NotFound, which is shared by both types. A matching node
            /// without a name attribute throws when its Value is read.
            /// </summary>
            public bool ContainsDictionary(String dictionary, DictionaryType dictionaryType)
            {
                String type = dictionaryType == DictionaryType.Global ?
                    GLOBAL_DICTIONARY : SOURCE_DICTIONARY;
                List<String> found = dictionaryType == DictionaryType.Global ?
                    this.Globals : this.Source;
                foreach (System.Xml.XmlNode node in m_doc.SelectNodes("//" + type))
                {
                    String nodeName = node.Attributes["name"].Value;
                    if (nodeName == dictionary)
                    {
                        if (!found.Contains(nodeName))
                        {
                            found.Add(nodeName);
                        }
                        return true;
                    }
                }

                if (!this.NotFound.Contains(dictionary))
                {
                    this.NotFound.Add(dictionary);
                }
                return false;
            }

            public int GetDictionarySection(String dictionary, ref string section)
            {
                int textureCount = 0;
                foreach (System.Xml.XmlNode node in m_doc.SelectNodes("//" + SOURCE_DICTIONARY))
                {
                    String nodeName = node.Attributes["name"].Value;
                    if (nodeName == dictionary)
                    {
                        section = node.Attributes["section"] != null ? node.Attributes["section"].Value : "";
                        textureCount = node.Attributes["textureCount"] != null ? int.Parse(node.Attributes["textureCount"].Value) : 0;
                    }
                }

                return textureCount;
            }

            /// <summary>
            /// Method that returns all of the that type of the dictionary in the xml
            /// that has not been registered in the globals.
            /// </summary>
            /// <param name="dictionaryType"></param>
            /// <returns></returns>
            public IEnumerable<String> GetUnusedTXDs(DictionaryType dictionaryType)
            {
                // The result is lazy: the XML is scanned when it is enumerated, so it reflects the
                // lookups made up to that point. Repeated names in the XML are yielded repeatedly.
                String criteria = dictionaryType == DictionaryType.Global ?
                    GLOBAL_DICTIONARY : SOURCE_DICTIONARY;
                List<String> list = dictionaryType == DictionaryType.Global ?
                    this.Globals : this.Source;

                foreach (System.Xml.XmlNode node in m_doc.SelectNodes("//" + criteria))
                {
                    String nodeName = node.Attributes["name"].Value;
                    if (!list.Contains(nodeName))
                    {
                        yield return nodeName;
                    }
                }
            }
            #endregion // Public Methods

            #region Enumerations
            /// <summary>
            /// Global dictionary enumeration, used to distinguish between global
            /// and source texture dictionary types.
            /// </summary>
            public enum DictionaryType
            {
                /// <summary>
                /// Selects both the XML element name and the list that records found names.
                /// </summary>
                Source,
                Global,
            }
            #endregion // Enumerations
        }

        #endregion // Inner Classes
    } // MapArchetypeReport
}
