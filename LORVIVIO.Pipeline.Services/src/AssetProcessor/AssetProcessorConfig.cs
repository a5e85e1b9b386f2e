/*
 * Reads and writes Asset Processor configuration files: a root element holding one
 * AssetProcessorConfig element per job, each with input URIs, one output URI and a list of
 * operations. Save writes every job through ToXElement, and Load reads them back by the same
 * element names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Services.AssetProcessor
{
    /// <summary>
    /// One Asset Processor job: the input asset URIs, the output asset URI and the operations
    /// to run; a configuration file holds a list of them.
    /// </summary>
    public class AssetProcessorConfig
    {
        #region Constants
        /// <summary>
        /// These names are used by both ToXElement and Load, so renaming one changes the format on
        /// write and read alike.
        /// </summary>
        private const String LOG_CTX = "Asset Processor Config";
        private const String CONFIG_ROOT = "AssetProcessorConfigs";
        private const String CONFIG_ELEMENT = "AssetProcessorConfig";
        private const String CONFIG_INPUTS = "Inputs";
        private const String CONFIG_INPUT = "Input";
        private const String CONFIG_OUTPUT = "Output";
        private const String CONFIG_OPERATIONS = "Operations";
        private const String CONFIG_OPERATION = "Operation";
        #endregion // Constants

        #region Properties
        public IEnumerable<AssetProcessorTask> Operations { get; private set; }
        public IEnumerable<Uri> Inputs { get; private set; }
        public Uri Output { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Both sequences are copied into lists, so a lazy query runs once and later changes to its
        /// source are not seen.
        /// </summary>
        public AssetProcessorConfig(IEnumerable<AssetProcessorTask> operations, IEnumerable<Uri> inputs,
            Uri output, IUniversalLog log)
        {
            this.Operations = operations.ToList();
            this.Inputs = inputs.ToList();
            this.Output = output;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public XElement ToXElement()
        {
            return (new XElement(CONFIG_ELEMENT,
                new XElement(CONFIG_INPUTS, this.Inputs.Select(i => new XElement(CONFIG_INPUT, i.ToString()))),
                new XElement(CONFIG_OUTPUT, this.Output.ToString()),
                new XElement(CONFIG_OPERATIONS, this.Operations.Select(o => o.ToXElement()))));
        }
        #endregion // Controller Methods

        #region Static Controller Methods
        /// <summary>
        /// Save a list of configurations to one file.
        /// </summary>
        public static void Save(String filename, IEnumerable<AssetProcessorConfig> configs)
        {
            // No folder is created here, unlike in AssetPackScheduleBuilder.Save, so saving into a
            // missing directory throws.
            XDocument doc = new XDocument(new XElement(CONFIG_ROOT, configs.Select(c => c.ToXElement())));
            doc.Save(filename);
        }

        /// <summary>
        /// Load the configurations of a file; a configuration that cannot be read is logged
        /// and skipped.
        /// </summary>
        public static IEnumerable<AssetProcessorConfig> Load(String filename, IUniversalLog log)
        {
            List<AssetProcessorConfig> configs = new List<AssetProcessorConfig>();
            // A missing file or malformed XML throws from here; only per-job failures below are
            // caught.
            XDocument doc = XDocument.Load(filename);
            // The root's name is not checked; only its AssetProcessorConfig children are read.
            foreach (XElement configElem in doc.Root.Elements(CONFIG_ELEMENT))
            {
                try
                {
                    // A relative input, a missing Output element or a failure building an
                    // operation throws inside the try, so only that job is logged and skipped
                    // while the others still load.
                    IEnumerable<Uri> inputs = configElem.Elements(CONFIG_INPUTS).Elements(CONFIG_INPUT).
                        Select(e => new Uri(e.Value, UriKind.Absolute)).ToList();
                    Uri output = new Uri(configElem.Element(CONFIG_OUTPUT).Value, UriKind.Absolute);
                    List<AssetProcessorTask> operations = new List<AssetProcessorTask>();
                    foreach (XElement opElem in configElem.Elements(CONFIG_OPERATIONS).Elements(CONFIG_OPERATION))
                    {
                        // Unlike inputs and output, operation Element URIs may be relative.
                        IEnumerable<Uri> elements = opElem.Elements("Elements").Elements("Element").
                            Select(e => new Uri(e.Value, UriKind.RelativeOrAbsolute)).ToList();
                        operations.Add(new AssetProcessorTask(opElem, elements));
                    }
                    configs.Add(new AssetProcessorConfig(operations, inputs, output, log));
                }
                catch (Exception ex)
                {
                    log.ExceptionCtx(LOG_CTX, ex, "Invalid Asset Processor configuration in {0}.", filename);
                }
            }
            // The list is empty when the file has no jobs or every job failed.
            return (configs);
        }
        #endregion // Static Controller Methods
    }
} // LORVIVIO.Pipeline.Services.AssetProcessor namespace
