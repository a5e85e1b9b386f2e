using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// The processors exported (MEF, [Export(typeof(IProcessor))]) by the assemblies in
    /// the tools binary folder and in the folder of the pipeline assemblies.
    /// </summary>
    public class ProcessorCollection : IProcessorCollection
    {
        #region Constants
        private static readonly String LOG_CTX = "Processor Collection";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Processors, by name, in load order.
        /// </summary>
        private readonly List<IProcessor> m_Processors;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; loads every processor.
        /// </summary>
        public ProcessorCollection(IConfig config)
            : this(config, (processor => true))
        {
        }

        /// <summary>
        /// Constructor; loads the processors the predicate accepts.
        /// </summary>
        public ProcessorCollection(IConfig config, Func<IProcessor, bool> predicate)
        {
            this.m_Processors = new List<IProcessor>();
            List<String> directories = new List<String>();
            if (null != config && !String.IsNullOrEmpty(config.ToolsBinDirectory))
                directories.Add(config.ToolsBinDirectory);
            // The folder the pipeline assemblies were loaded from (CodeBase: not a shadow copy).
            directories.Add(Path.GetDirectoryName(new Uri(typeof(ProcessorCollection).Assembly.CodeBase).LocalPath));

            ISet<String> seen = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
            foreach (String directory in directories.Where(d => System.IO.Directory.Exists(d)))
            {
                foreach (IProcessor processor in LoadProcessors(directory))
                {
                    if (seen.Contains(processor.Name))
                        continue;
                    if (null != predicate && !predicate(processor))
                        continue;
                    seen.Add(processor.Name);
                    this.m_Processors.Add(processor);
                }
            }
        }
        #endregion // Constructor(s)

        #region IProcessorCollection Interface Methods
        /// <summary>
        /// Get a processor by name (full class name); null if there is none.
        /// </summary>
        public IProcessor GetProcessor(String name)
        {
            return (this.m_Processors.FirstOrDefault(p => String.Equals(p.Name, name)));
        }

        public IEnumerator<IProcessor> GetEnumerator()
        {
            return (this.m_Processors.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }
        #endregion // IProcessorCollection Interface Methods

        #region Private Methods
        /// <summary>
        /// Processors exported by the assemblies of a folder.  An assembly that cannot be
        /// loaded, or a processor that cannot be made, is logged and left out.
        /// </summary>
        private static IEnumerable<IProcessor> LoadProcessors(String directory)
        {
            List<IProcessor> processors = new List<IProcessor>();
            AggregateCatalog catalog = new AggregateCatalog();
            foreach (String filename in System.IO.Directory.GetFiles(directory, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    AssemblyCatalog assemblyCatalog = new AssemblyCatalog(filename);
                    // Reading the parts reflects over the types; an assembly whose
                    // dependencies are missing fails here and is skipped.
                    if (assemblyCatalog.Parts.Any(part => part.ExportDefinitions.Any(
                        e => e.ContractName == AttributedModelServices.GetContractName(typeof(IProcessor)))))
                    {
                        catalog.Catalogs.Add(assemblyCatalog);
                    }
                }
                catch (Exception ex)
                {
                    if (ex is BadImageFormatException)
                        continue; // Not a managed assembly.
                    LogFactory.ApplicationLog.DebugCtx(LOG_CTX, "Assembly {0} skipped: {1}", filename, ex.Message);
                }
            }

            CompositionContainer container = new CompositionContainer(catalog);
            foreach (Lazy<IProcessor> export in container.GetExports<IProcessor>())
            {
                try
                {
                    processors.Add(export.Value);
                }
                catch (Exception ex)
                {
                    LogFactory.ApplicationLog.ErrorCtx(LOG_CTX, "Processor could not be created: {0}", ex.Message);
                }
            }
            return (processors);
        }
        #endregion // Private Methods
    } // ProcessorCollection class

} // LORVIVIO.Pipeline.Core namespace
