using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Pipeline.Services.Metadata
{

    /// <summary>
    /// Additional IMAP file (or directory of IMAP files, with a filter) that the map metadata
    /// manifest depends on.
    /// </summary>
    public class MapMetadataSerialiserManifestDependency
    {
        /// <summary>IMAP file or directory.</summary>
        public String IMAPPath { get; private set; }
        /// <summary>File filter when IMAPPath is a directory; null for a file.</summary>
        public String Filter { get; private set; }
        /// <summary>Whether the IMAP data belongs to an interior.</summary>
        public bool IsInterior { get; private set; }

        public MapMetadataSerialiserManifestDependency(String imapPath, bool isInterior)
            : this(imapPath, null, isInterior)
        {
        }

        public MapMetadataSerialiserManifestDependency(String imapPath, String filter, bool isInterior)
        {
            this.IMAPPath = imapPath;
            this.Filter = filter;
            this.IsInterior = isInterior;
        }

        internal MapMetadataSerialiserManifestDependency(XElement elem)
            : this((String)elem.Attribute("path"), (String)elem.Attribute("filter"), (bool?)elem.Attribute("interior") ?? false)
        {
        }

        internal XElement ToXElement()
        {
            XElement elem = new XElement("ManifestDependency", new XAttribute("path", this.IMAPPath), new XAttribute("interior", this.IsInterior));
            if (this.Filter != null)
                elem.Add(new XAttribute("filter", this.Filter));
            return (elem);
        }
    }

    /// <summary>
    /// Options shared by all tasks of a map metadata serialiser configuration.
    /// </summary>
    public class MapMetadataSerialiserOptions
    {
        /// <summary>Directory of the scene override data.</summary>
        public String SceneOverridesDirectory { get; private set; }
        /// <summary>Time cycle modifier types that are not serialised (comma separated).</summary>
        public String NonSerialisedTimeCycleTypes { get; private set; }

        public MapMetadataSerialiserOptions(String sceneOverridesDirectory, String nonSerialisedTimeCycleTypes)
        {
            this.SceneOverridesDirectory = sceneOverridesDirectory ?? String.Empty;
            this.NonSerialisedTimeCycleTypes = nonSerialisedTimeCycleTypes ?? String.Empty;
        }

        internal MapMetadataSerialiserOptions(XElement elem)
            : this((String)elem?.Attribute("sceneoverrides"), (String)elem?.Attribute("nonserialisedtimecycletypes"))
        {
        }

        internal XElement ToXElement()
        {
            return new XElement("Options", new XAttribute("sceneoverrides", this.SceneOverridesDirectory),
                new XAttribute("nonserialisedtimecycletypes", this.NonSerialisedTimeCycleTypes));
        }
    }

    /// <summary>
    /// What every map metadata task holds: its scene inputs, output directory, manifest data and
    /// the switches for what is written.
    /// </summary>
    public abstract class MapMetadataSerialiserTaskBase
    {
        public String Name { get; private set; }
        /// <summary>SceneXml files to serialise.</summary>
        public IEnumerable<String> Inputs { get; private set; }
        /// <summary>Directory the ITYP/IMAP files are written to.</summary>
        public String OutputDirectory { get; private set; }
        /// <summary>Manifest additions file written for the task.</summary>
        public String MapExportAdditionsPathname { get; private set; }
        /// <summary>Audio collision map file (empty: none).</summary>
        public String AudioCollisionMapPathname { get; private set; }
        /// <summary>Asset combine document (null: none).</summary>
        public String AssetCombineDocumentPathname { get; private set; }
        public bool ExportArchetypes { get; private set; }
        public bool ExportEntities { get; private set; }
        /// <summary>ITYP files the IMAPs depend on whatever they reference.</summary>
        public IEnumerable<String> ForceITYPDependencies { get; private set; }
        public IEnumerable<MapMetadataSerialiserManifestDependency> ManifestDependencies { get; private set; }

        protected MapMetadataSerialiserTaskBase(String name, IEnumerable<String> inputs, String outputDirectory,
            String mapExportAdditionsPathname, String audioCollisionMapPathname, String assetCombineDocumentPathname,
            bool exportArchetypes, bool exportEntities, IEnumerable<String> forceITYPDependencies,
            IEnumerable<MapMetadataSerialiserManifestDependency> manifestDependencies)
        {
            this.Name = name;
            this.Inputs = (inputs ?? new String[0]).ToArray();
            this.OutputDirectory = outputDirectory;
            this.MapExportAdditionsPathname = mapExportAdditionsPathname;
            this.AudioCollisionMapPathname = audioCollisionMapPathname ?? String.Empty;
            this.AssetCombineDocumentPathname = assetCombineDocumentPathname;
            this.ExportArchetypes = exportArchetypes;
            this.ExportEntities = exportEntities;
            this.ForceITYPDependencies = (forceITYPDependencies ?? new String[0]).ToArray();
            this.ManifestDependencies = (manifestDependencies ?? new MapMetadataSerialiserManifestDependency[0]).ToArray();
        }

        protected MapMetadataSerialiserTaskBase(XElement elem)
            : this((String)elem.Attribute("name"), elem.Elements("Input").Select(e => e.Value), (String)elem.Attribute("output"),
                (String)elem.Attribute("mapexportadditions"), (String)elem.Attribute("audiocollisionmap"), (String)elem.Attribute("assetcombinedocument"),
                (bool?)elem.Attribute("archetypes") ?? true, (bool?)elem.Attribute("entities") ?? true,
                elem.Elements("ForceITYPDependency").Select(e => e.Value),
                elem.Elements("ManifestDependency").Select(e => new MapMetadataSerialiserManifestDependency(e)))
        {
        }

        internal virtual XElement ToXElement()
        {
            XElement elem = new XElement(this is MapMetadataSerialiserMergeTask ? "MergeTask" : "Task",
                new XAttribute("name", this.Name ?? String.Empty), new XAttribute("output", this.OutputDirectory ?? String.Empty),
                new XAttribute("mapexportadditions", this.MapExportAdditionsPathname ?? String.Empty),
                new XAttribute("audiocollisionmap", this.AudioCollisionMapPathname),
                new XAttribute("archetypes", this.ExportArchetypes), new XAttribute("entities", this.ExportEntities),
                this.Inputs.Select(i => new XElement("Input", i)),
                this.ForceITYPDependencies.Select(d => new XElement("ForceITYPDependency", d)),
                this.ManifestDependencies.Select(d => d.ToXElement()));
            if (this.AssetCombineDocumentPathname != null)
                elem.Add(new XAttribute("assetcombinedocument", this.AssetCombineDocumentPathname));
            return (elem);
        }
    }

    /// <summary>
    /// Serialises each scene of the task into its own ITYP/IMAP files.
    /// </summary>
    public class MapMetadataSerialiserTask : MapMetadataSerialiserTaskBase
    {
        /// <summary>Whether the scenes are LOD containers.</summary>
        public bool IsLOD { get; private set; }

        public MapMetadataSerialiserTask(String name, IEnumerable<String> inputs, String outputDirectory,
            String mapExportAdditionsPathname, String audioCollisionMapPathname, String assetCombineDocumentPathname,
            bool exportArchetypes, bool exportEntities, IEnumerable<String> forceITYPDependencies,
            IEnumerable<MapMetadataSerialiserManifestDependency> manifestDependencies, bool isLOD)
            : base(name, inputs, outputDirectory, mapExportAdditionsPathname, audioCollisionMapPathname, assetCombineDocumentPathname,
                exportArchetypes, exportEntities, forceITYPDependencies, manifestDependencies)
        {
            this.IsLOD = isLOD;
        }

        internal MapMetadataSerialiserTask(XElement elem)
            : base(elem)
        {
            this.IsLOD = (bool?)elem.Attribute("lod") ?? false;
        }

        internal override XElement ToXElement()
        {
            XElement elem = base.ToXElement();
            elem.Add(new XAttribute("lod", this.IsLOD));
            return (elem);
        }
    }

    /// <summary>
    /// Merges the archetypes of all the task's scenes into shared ITYP files, then writes each
    /// scene's IMAP files against them.
    /// </summary>
    public class MapMetadataSerialiserMergeTask : MapMetadataSerialiserTaskBase
    {
        public MapMetadataSerialiserMergeTask(String name, IEnumerable<String> inputs, String outputDirectory,
            String mapExportAdditionsPathname, String audioCollisionMapPathname, String assetCombineDocumentPathname,
            bool exportArchetypes, bool exportEntities, IEnumerable<String> forceITYPDependencies,
            IEnumerable<MapMetadataSerialiserManifestDependency> manifestDependencies)
            : base(name, inputs, outputDirectory, mapExportAdditionsPathname, audioCollisionMapPathname, assetCombineDocumentPathname,
                exportArchetypes, exportEntities, forceITYPDependencies, manifestDependencies)
        {
        }

        internal MapMetadataSerialiserMergeTask(XElement elem)
            : base(elem)
        {
        }
    }

    /// <summary>
    /// Configuration file of the map metadata serialiser: options and tasks.
    /// </summary>
    public class MapMetadataSerialiserConfig
    {
        public MapMetadataSerialiserOptions Options { get; private set; }
        public IEnumerable<MapMetadataSerialiserTaskBase> Tasks { get; private set; }

        public MapMetadataSerialiserConfig(MapMetadataSerialiserOptions options, IEnumerable<MapMetadataSerialiserTaskBase> tasks)
        {
            this.Options = options;
            this.Tasks = tasks.ToArray();
        }

        /// <summary>
        /// Load a configuration file.
        /// </summary>
        public MapMetadataSerialiserConfig(String filename)
        {
            XDocument doc = XDocument.Load(filename);
            this.Options = new MapMetadataSerialiserOptions(doc.Root.Element("Options"));
            this.Tasks = doc.Root.Element("Tasks").Elements().Select(e => (e.Name.LocalName == "MergeTask") ?
                (MapMetadataSerialiserTaskBase)new MapMetadataSerialiserMergeTask(e) : new MapMetadataSerialiserTask(e)).ToArray();
        }

        /// <summary>
        /// Write the configuration file; false (and an error) if it can't be written.
        /// </summary>
        public bool Serialise(ILog log, String filename)
        {
            return MetadataConfigFile.Save(log, filename, new XElement("MapMetadataSerialiser",
                this.Options.ToXElement(), new XElement("Tasks", this.Tasks.Select(t => t.ToXElement()))));
        }
    }

} // LORVIVIO.Pipeline.Services.Metadata namespace
