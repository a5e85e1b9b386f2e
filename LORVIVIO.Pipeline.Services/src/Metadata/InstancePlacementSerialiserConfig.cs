/*
 * Describes two XML configuration files, one for instance placement tasks and one for texture
 * splicing tasks, as read-only object graphs that can be built in code, loaded from disk or
 * written back. Each type has an internal XElement constructor and a ToXElement method that use
 * the same element and attribute names, so a saved file reloads into equal values. Loading parses
 * the whole document in the config constructor and builds every task at once. Saving builds the
 * element tree from the top down and hands it to MetadataConfigFile.Save, which creates the target
 * directory and reports failure as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Pipeline.Services.Metadata
{

    /// <summary>
    /// Kind of instances a placement task places.
    /// </summary>
    public enum InstancePlacementType
    {
        /// <summary>
        /// Undefined is the zero value, so an unassigned InstancePlacementType field holds it.
        /// </summary>
        Undefined,
        Generic,
        Grass,
        IPL,
        SCENECOLLIDER,
        INVALID
    }

    /// <summary>
    /// Role of an input texture of a placement task.
    /// </summary>
    public enum InstancePlacementTextureType
    {
        /// <summary>
        /// Because Data and Tint share values with GLOBAL_DATA and GLOBAL_TINT, both names parse to
        /// the same value on load. Writing such a value may emit either name.
        /// </summary>
        Default,
        GLOBAL_DATA,
        GLOBAL_TINT,
        PerLod,
        UserInput,
        INVALID,
        /// <summary>Older name of GLOBAL_DATA.</summary>
        Data = GLOBAL_DATA,
        /// <summary>Older name of GLOBAL_TINT.</summary>
        Tint = GLOBAL_TINT
    }

    /// <summary>
    /// Batching options of the instance placement serialiser.
    /// </summary>
    public class InstancePlacementSerialiserOptions
    {
        #region Properties
        /// <summary>Largest bound edge of a batch (the k-d tree takes a negative value as no limit).</summary>
        public float MaxBoundLength { get; set; }
        /// <summary>Most instances in one batch (the batch splitter takes -1 as no limit).</summary>
        public int MaxInstancesPerBatch { get; set; }
        /// <summary>Fewest instances a batch is split down to.</summary>
        public int MinInstancesPerBatch { get; set; }
        /// <summary>Most batches written into one IMAP.</summary>
        public int MaxBatchesPerImap { get; set; }
        /// <summary>Split batches at the average position rather than the bound centre.</summary>
        public bool UseAveragePositionSplitting { get; set; }
        /// <summary>Write debug statistics next to the output.</summary>
        public bool GenerateDebugStats { get; set; }
        /// <summary>Degree of parallelism of the placement tasks.</summary>
        public int DegreeOfParallelism { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// MinInstancesPerBatch of 0 places no lower bound, and Int32.MaxValue lets one IMAP take
        /// any number of batches. Both parameter and XML constructors chain here, so any property
        /// they do not set keeps these values.
        /// </summary>
        public InstancePlacementSerialiserOptions()
        {
            // The batch splitter only stops under a bound length, the k-d tree only under an
            // instance count, so both default to limits.
            this.MaxBoundLength = 100.0f;
            this.MaxInstancesPerBatch = 1000;
            this.MinInstancesPerBatch = 0;
            this.MaxBatchesPerImap = Int32.MaxValue;
            // Defaults to one placement task per logical processor.
            this.DegreeOfParallelism = Environment.ProcessorCount;
        }

        /// <summary>
        /// Options from processor parameters named after the properties.
        /// </summary>
        public InstancePlacementSerialiserOptions(IDictionary<String, Object> parameters)
            : this()
        {
            // Every public property is matched by its exact name, so adding a property makes it
            // settable from parameters with no further code. Missing keys and null values keep the
            // defaults. A null dictionary keeps all of them. A value Convert.ChangeType can't turn
            // into the property type throws, for example "abc" for MaxInstancesPerBatch.
            foreach (var property in this.GetType().GetProperties())
            {
                Object value;
                if (parameters != null && parameters.TryGetValue(property.Name, out value) && value != null)
                    property.SetValue(this, Convert.ChangeType(value, property.PropertyType));
            }
        }

        /// <summary>
        /// A missing Options element gives the defaults. Each attribute named after a property
        /// overrides it. Conversion uses the invariant culture so that "100.5" reads as 100.5 on
        /// any machine, matching what ToXElement writes.
        /// </summary>
        internal InstancePlacementSerialiserOptions(XElement elem)
            : this()
        {
            if (elem == null)
                return;
            foreach (var property in this.GetType().GetProperties())
            {
                XAttribute attr = elem.Attribute(property.Name);
                if (attr != null)
                    property.SetValue(this, Convert.ChangeType(attr.Value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        #endregion // Constructor(s)

        /// <summary>
        /// Writes one attribute per public property, named and formatted as the XML constructor
        /// reads it, so options survive a save and reload. For example, MaxBoundLength 100 is
        /// written as MaxBoundLength="100" and a bool is written as "True" or "False".
        /// </summary>
        internal XElement ToXElement()
        {
            return new XElement("Options", this.GetType().GetProperties().Select(p =>
                new XAttribute(p.Name, Convert.ToString(p.GetValue(this), System.Globalization.CultureInfo.InvariantCulture))));
        }
    }

    /// <summary>
    /// Scene input of a placement task, with the collision it places on.
    /// </summary>
    public class InstancePlacementSerialiserInput
    {
        public String SceneFilename { get; private set; }
        public String CollisionFilename { get; private set; }

        /// <summary>
        /// Either filename may be null. ToXElement writes null as an empty attribute, so after a
        /// save and reload it comes back as an empty string instead of null.
        /// </summary>
        public InstancePlacementSerialiserInput(String sceneFilename, String collisionFilename)
        {
            this.SceneFilename = sceneFilename;
            this.CollisionFilename = collisionFilename;
        }

        /// <summary>
        /// A missing scene or collision attribute converts to null rather than throwing.
        /// </summary>
        internal InstancePlacementSerialiserInput(XElement elem)
            : this((String)elem.Attribute("scene"), (String)elem.Attribute("collision"))
        {
        }

        internal XElement ToXElement()
        {
            return new XElement("Input", new XAttribute("scene", this.SceneFilename ?? String.Empty),
                new XAttribute("collision", this.CollisionFilename ?? String.Empty));
        }
    }

    /// <summary>
    /// Neighbouring container whose collision a placement task intersects with.
    /// </summary>
    public class InstancePlacementIntersectionInput
    {
        public String ContainerName { get; private set; }
        public String CollisionFilename { get; private set; }

        public InstancePlacementIntersectionInput(String containerName, String collisionFilename)
        {
            this.ContainerName = containerName;
            this.CollisionFilename = collisionFilename;
        }

        /// <summary>
        /// As with scene inputs, a missing attribute becomes null, and a round trip turns null into
        /// an empty string.
        /// </summary>
        internal InstancePlacementIntersectionInput(XElement elem)
            : this((String)elem.Attribute("container"), (String)elem.Attribute("collision"))
        {
        }

        internal XElement ToXElement()
        {
            return new XElement("Intersection", new XAttribute("container", this.ContainerName ?? String.Empty),
                new XAttribute("collision", this.CollisionFilename ?? String.Empty));
        }
    }

    /// <summary>
    /// Texture input of a placement task.
    /// </summary>
    public class InstancePlacementSerialiserInputTexture
    {
        public String TextureFilename { get; private set; }
        public InstancePlacementTextureType TextureType { get; private set; }

        public InstancePlacementSerialiserInputTexture(String textureFilename, InstancePlacementTextureType textureType)
        {
            this.TextureFilename = textureFilename;
            this.TextureType = textureType;
        }

        /// <summary>
        /// The type attribute is required. Enum.Parse throws when it is missing or is not an enum
        /// name, and the match is case sensitive, so "GLOBAL_DATA" and "Data" load but
        /// "global_data" does not.
        /// </summary>
        internal InstancePlacementSerialiserInputTexture(XElement elem)
            : this((String)elem.Attribute("filename"),
                (InstancePlacementTextureType)Enum.Parse(typeof(InstancePlacementTextureType), (String)elem.Attribute("type")))
        {
        }

        internal XElement ToXElement()
        {
            // The enum is written by name, which the XML constructor parses back.
            return new XElement("Texture", new XAttribute("filename", this.TextureFilename ?? String.Empty),
                new XAttribute("type", this.TextureType));
        }
    }

    /// <summary>
    /// Output of a placement task.
    /// </summary>
    public class InstancePlacementSerialiserOutput
    {
        public String OutputDirectory { get; private set; }
        public String OutputFile { get; private set; }
        public String SceneXml { get; private set; }
        public String PreloadFile { get; private set; }
        public String ManifestFile { get; private set; }

        /// <summary>
        /// Leaves ManifestFile null. Note that preloadFile comes before sceneXml here, while the
        /// XML attributes are read as directory, file, preload, scenexml, manifest.
        /// </summary>
        public InstancePlacementSerialiserOutput(String outputDirectory, String outputFile, String preloadFile, String sceneXml)
            : this(outputDirectory, outputFile, preloadFile, sceneXml, null)
        {
        }

        public InstancePlacementSerialiserOutput(String outputDirectory, String outputFile, String preloadFile, String sceneXml, String manifestFile)
        {
            this.OutputDirectory = outputDirectory;
            this.OutputFile = outputFile;
            this.SceneXml = sceneXml;
            this.PreloadFile = preloadFile;
            this.ManifestFile = manifestFile;
        }

        /// <summary>
        /// Any missing attribute becomes null, and ToXElement writes all five back as empty
        /// strings.
        /// </summary>
        internal InstancePlacementSerialiserOutput(XElement elem)
            : this((String)elem.Attribute("directory"), (String)elem.Attribute("file"), (String)elem.Attribute("preload"),
                (String)elem.Attribute("scenexml"), (String)elem.Attribute("manifest"))
        {
        }

        internal XElement ToXElement()
        {
            return new XElement("Output", new XAttribute("directory", this.OutputDirectory ?? String.Empty),
                new XAttribute("file", this.OutputFile ?? String.Empty), new XAttribute("scenexml", this.SceneXml ?? String.Empty),
                new XAttribute("preload", this.PreloadFile ?? String.Empty), new XAttribute("manifest", this.ManifestFile ?? String.Empty));
        }
    }

    /// <summary>
    /// One placement task: a container's inputs, textures and outputs.
    /// </summary>
    public class InstancePlacementSerialiserTask
    {
        public String Name { get; private set; }
        public IEnumerable<InstancePlacementSerialiserInput> Inputs { get; private set; }
        public IEnumerable<InstancePlacementIntersectionInput> IntersectionInputs { get; private set; }
        public IEnumerable<InstancePlacementSerialiserInputTexture> InputTextures { get; private set; }
        public IEnumerable<InstancePlacementSerialiserOutput> Outputs { get; private set; }
        /// <summary>Additional scene files the task's manifest data depends on.</summary>
        public IEnumerable<String> ManifestDependencies { get; private set; }
        public InstancePlacementType PlacementType { get; private set; }

        /// <summary>
        /// Null collections become empty arrays. ToArray forces the lazy Select queries from the
        /// XML constructor to run here once, so a bad child element fails while the task is loaded
        /// rather than when it is later enumerated.
        /// </summary>
        public InstancePlacementSerialiserTask(String name, IEnumerable<InstancePlacementSerialiserInput> inputs,
            IEnumerable<InstancePlacementIntersectionInput> intersectionInputs, IEnumerable<InstancePlacementSerialiserInputTexture> inputTextures,
            IEnumerable<InstancePlacementSerialiserOutput> outputs, IEnumerable<String> manifestDependencies, InstancePlacementType placementType)
        {
            this.Name = name;
            this.Inputs = (inputs ?? new InstancePlacementSerialiserInput[0]).ToArray();
            this.IntersectionInputs = (intersectionInputs ?? new InstancePlacementIntersectionInput[0]).ToArray();
            this.InputTextures = (inputTextures ?? new InstancePlacementSerialiserInputTexture[0]).ToArray();
            this.Outputs = (outputs ?? new InstancePlacementSerialiserOutput[0]).ToArray();
            this.ManifestDependencies = (manifestDependencies ?? new String[0]).ToArray();
            this.PlacementType = placementType;
        }

        /// <summary>
        /// Child elements are collected by name, so the different kinds may appear in any order and
        /// any number. The type attribute is required, and Enum.Parse throws without it.
        /// </summary>
        internal InstancePlacementSerialiserTask(XElement elem)
            : this((String)elem.Attribute("name"),
                elem.Elements("Input").Select(e => new InstancePlacementSerialiserInput(e)),
                elem.Elements("Intersection").Select(e => new InstancePlacementIntersectionInput(e)),
                elem.Elements("Texture").Select(e => new InstancePlacementSerialiserInputTexture(e)),
                elem.Elements("Output").Select(e => new InstancePlacementSerialiserOutput(e)),
                elem.Elements("ManifestDependency").Select(e => e.Value),
                (InstancePlacementType)Enum.Parse(typeof(InstancePlacementType), (String)elem.Attribute("type")))
        {
        }

        internal XElement ToXElement()
        {
            // The order of children is Input, Intersection, Texture, Output, then
            // ManifestDependency. Each ManifestDependency holds its file name as element text,
            // matching the e.Value read on load.
            return new XElement("Task", new XAttribute("name", this.Name ?? String.Empty), new XAttribute("type", this.PlacementType),
                this.Inputs.Select(i => i.ToXElement()), this.IntersectionInputs.Select(i => i.ToXElement()),
                this.InputTextures.Select(t => t.ToXElement()), this.Outputs.Select(o => o.ToXElement()),
                this.ManifestDependencies.Select(d => new XElement("ManifestDependency", d)));
        }
    }

    /// <summary>
    /// Configuration file of the instance placement serialiser: options and tasks.
    /// </summary>
    public class InstancePlacementSerialiserConfig
    {
        public InstancePlacementSerialiserOptions Options { get; private set; }
        public IEnumerable<InstancePlacementSerialiserTask> Tasks { get; private set; }

        /// <summary>
        /// Null options fall back to the defaults, but tasks must not be null, since ToArray throws
        /// on it.
        /// </summary>
        public InstancePlacementSerialiserConfig(InstancePlacementSerialiserOptions options, IEnumerable<InstancePlacementSerialiserTask> tasks)
        {
            this.Options = options ?? new InstancePlacementSerialiserOptions();
            this.Tasks = tasks.ToArray();
        }

        /// <summary>
        /// Load a configuration file.
        /// </summary>
        public InstancePlacementSerialiserConfig(String filename)
        {
            // Load throws on a missing file or malformed XML. The root element name is not
            // checked. A missing Options element yields default options. Tasks must be present,
            // because Element returns null without it and the chained Elements call then throws.
            XDocument doc = XDocument.Load(filename);
            this.Options = new InstancePlacementSerialiserOptions(doc.Root.Element("Options"));
            this.Tasks = doc.Root.Element("Tasks").Elements("Task").Select(e => new InstancePlacementSerialiserTask(e)).ToArray();
        }

        /// <summary>
        /// Write the configuration file; false (and an error) if it can't be written.
        /// </summary>
        public bool Serialise(ILog log, String filename)
        {
            // The root is named InstancePlacementSerialiser, with Options first and then Tasks.
            // The loading constructor reads these children by name, so their order is not required
            // there.
            return MetadataConfigFile.Save(log, filename, new XElement("InstancePlacementSerialiser",
                this.Options.ToXElement(), new XElement("Tasks", this.Tasks.Select(t => t.ToXElement()))));
        }
    }

    /// <summary>
    /// Output of a texture splicing task.
    /// </summary>
    public class InstancePlacementTextureSerialiserOutput
    {
        public String TextureFilename { get; private set; }
        public String CollisionFilename { get; private set; }

        /// <summary>
        /// This type has no XML methods of its own. InstancePlacementTextureSerialiserTask reads
        /// and writes it as an Output element with texture and collision attributes.
        /// </summary>
        public InstancePlacementTextureSerialiserOutput(String textureFilename, String collisionFilename)
        {
            this.TextureFilename = textureFilename;
            this.CollisionFilename = collisionFilename;
        }
    }

    /// <summary>
    /// Texture splicing task: one source texture cut into the textures of the map containers.
    /// </summary>
    public class InstancePlacementTextureSerialiserTask
    {
        public String Name { get; private set; }
        public String BoundsManifestXML { get; private set; }
        public InstancePlacementSerialiserInputTexture InputTexture { get; private set; }
        public IEnumerable<InstancePlacementTextureSerialiserOutput> Output { get; private set; }

        public InstancePlacementTextureSerialiserTask(String name, String boundsManifestXML,
            InstancePlacementSerialiserInputTexture inputTexture, IEnumerable<InstancePlacementTextureSerialiserOutput> output)
        {
            this.Name = name;
            this.BoundsManifestXML = boundsManifestXML;
            this.InputTexture = inputTexture;
            // A null output sequence throws here, since ToArray needs a source.
            this.Output = output.ToArray();
        }

        /// <summary>
        /// Only the first Texture child is used. Without one, Element returns null and reading its
        /// attributes throws, so every splicing task needs a texture. Outputs are read inline from
        /// their texture and collision attributes.
        /// </summary>
        internal InstancePlacementTextureSerialiserTask(XElement elem)
            : this((String)elem.Attribute("name"), (String)elem.Attribute("boundsmanifest"),
                new InstancePlacementSerialiserInputTexture(elem.Element("Texture")),
                elem.Elements("Output").Select(e => new InstancePlacementTextureSerialiserOutput((String)e.Attribute("texture"), (String)e.Attribute("collision"))))
        {
        }

        internal XElement ToXElement()
        {
            // Mirrors the XML constructor. It calls InputTexture.ToXElement directly, so
            // InputTexture must be set.
            return new XElement("Task", new XAttribute("name", this.Name ?? String.Empty),
                new XAttribute("boundsmanifest", this.BoundsManifestXML ?? String.Empty), this.InputTexture.ToXElement(),
                this.Output.Select(o => new XElement("Output", new XAttribute("texture", o.TextureFilename ?? String.Empty),
                    new XAttribute("collision", o.CollisionFilename ?? String.Empty))));
        }
    }

    /// <summary>
    /// Configuration file of the instance placement texture splicer.
    /// </summary>
    public class InstancePlacementTextureSerialiserConfig
    {
        public IEnumerable<InstancePlacementTextureSerialiserTask> Tasks { get; private set; }

        public InstancePlacementTextureSerialiserConfig(IEnumerable<InstancePlacementTextureSerialiserTask> tasks)
        {
            this.Tasks = tasks.ToArray();
        }

        /// <summary>
        /// Reads only the Tasks element, which must exist. Any Options element in the file is
        /// ignored.
        /// </summary>
        public InstancePlacementTextureSerialiserConfig(String filename)
        {
            XDocument doc = XDocument.Load(filename);
            this.Tasks = doc.Root.Element("Tasks").Elements("Task").Select(e => new InstancePlacementTextureSerialiserTask(e)).ToArray();
        }

        public bool Serialise(ILog log, String filename)
        {
            // The root is named InstancePlacementTextureSerialiser and holds only the Tasks
            // element.
            return MetadataConfigFile.Save(log, filename, new XElement("InstancePlacementTextureSerialiser",
                new XElement("Tasks", this.Tasks.Select(t => t.ToXElement()))));
        }
    }

    /// <summary>
    /// Writes the serialiser configuration files.
    /// </summary>
    internal static class MetadataConfigFile
    {
        /// <summary>
        /// Resolves the path against the current directory and creates any missing parent
        /// directories, then writes the whole document, replacing any existing file. Every
        /// exception, such as an invalid path or denied access, is logged with the filename and
        /// turned into a false result rather than passed to the caller.
        /// </summary>
        internal static bool Save(ILog log, String filename, XElement root)
        {
            try
            {
                String directory = Path.GetDirectoryName(Path.GetFullPath(filename));
                if (!System.IO.Directory.Exists(directory))
                    System.IO.Directory.CreateDirectory(directory);
                new XDocument(root).Save(filename);
                return (true);
            }
            catch (Exception ex)
            {
                log.ToolException(ex, "Unable to write serialiser configuration {0}.", filename);
                return (false);
            }
        }
    }

} // LORVIVIO.Pipeline.Services.Metadata namespace
