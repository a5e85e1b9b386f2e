using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// Base class for processors: prebuilds each process on its own, loads the
    /// processor's parameters from the tools configuration and keeps its description.
    /// </summary>
    public abstract class ProcessorBase :
        IProcessor,
        IHasParameters
    {
        #region Constants
        /// <summary>
        /// Processor parameter: whether the processor's XGE tools may run on remote agents.
        /// </summary>
        public static readonly String PARAM_XGE_ALLOW_REMOTE = "XGE Allow Remote";

        /// <summary>
        /// Folder (under the tools and project configuration folders) of the processor
        /// parameter files, each named after its processor's full class name.
        /// </summary>
        protected static readonly String PROCESSORS_DIRECTORY = "processors";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Processor parameters.
        /// </summary>
        protected IDictionary<String, Object> _parameters;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Processor name; the processor's full class name.
        /// </summary>
        public String Name
        {
            get { return (this.GetType().FullName); }
        }

        /// <summary>
        /// Processor description.
        /// </summary>
        public String Description { get; private set; }

        /// <summary>
        /// Processor parameters (see LoadParameters).
        /// </summary>
        public IDictionary<String, Object> Parameters
        {
            get { return (this._parameters); }
        }

        /// <summary>
        /// Whether LoadParameters has loaded the parameter files.
        /// </summary>
        protected bool ParametersLoaded { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; takes the processor description.
        /// </summary>
        protected ProcessorBase(String description)
        {
            this.Description = description;
            this._parameters = new Dictionary<String, Object>();
            this.ParametersLoaded = false;
        }
        #endregion // Constructor(s)

        #region IProcessor Interface Methods
        /// <summary>
        /// Prebuild every process on its own; sync dependencies are kept per process.
        /// </summary>
        public virtual bool Prebuild(IEngineParameters param, IEnumerable<IProcess> processes,
            IProcessorCollection processors, IContentTree owner,
            out IDictionary<IProcess, IEnumerable<IContentNode>> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            bool result = true;
            IDictionary<IProcess, IEnumerable<IContentNode>> allSyncDependencies =
                new Dictionary<IProcess, IEnumerable<IContentNode>>();
            List<IProcess> allResultantProcesses = new List<IProcess>();
            foreach (IProcess process in processes)
            {
                IEnumerable<IContentNode> processSyncDependencies;
                IEnumerable<IProcess> processResultantProcesses;
                result &= this.Prebuild(param, process, processors, owner,
                    out processSyncDependencies, out processResultantProcesses);

                if (null != processSyncDependencies && processSyncDependencies.Any())
                    allSyncDependencies[process] = processSyncDependencies;
                if (null != processResultantProcesses)
                    allResultantProcesses.AddRange(processResultantProcesses);
            }

            syncDependencies = allSyncDependencies;
            resultantProcesses = allResultantProcesses;
            return (result);
        }

        /// <summary>
        /// Prebuild one process.  By default the process builds itself as it is.
        /// </summary>
        public virtual bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            process.State = ProcessState.Prebuilt;
            syncDependencies = new List<IContentNode>();
            resultantProcesses = new List<IProcess>();
            return (true);
        }

        /// <summary>
        /// Prepare the XGE tools and tasks.  By default the processor has none.
        /// </summary>
        public virtual bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            tools = new List<ITool>();
            tasks = new List<ITask>();
            return (true);
        }

        /// <summary>
        /// Parse a task's log lines: a line starting with "error" is logged as an error
        /// and fails the parse.
        /// </summary>
        public virtual bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            bool result = true;
            foreach (String line in taskLogData)
            {
                if (null == line || !line.TrimStart().StartsWith("error", StringComparison.OrdinalIgnoreCase))
                    continue;
                param.Log.ErrorCtx(this.Name, "{0}", line.Trim());
                result = false;
            }
            return (result);
        }

        /// <summary>
        /// Called before the build starts.
        /// </summary>
        public virtual void Started(IEngineParameters param)
        {
        }

        /// <summary>
        /// Called after the build finished.
        /// </summary>
        public virtual void Finished(IEngineParameters param)
        {
        }

        /// <summary>
        /// Delete the process's output files (the outputs' AbsolutePath; filesystem nodes
        /// are declared by the content tree).
        /// </summary>
        public virtual bool Clean(IEngineParameters param, IProcess process)
        {
            bool result = true;
            foreach (IContentNode output in process.Outputs)
            {
                PropertyInfo pathProperty = output.GetType().GetProperty("AbsolutePath", typeof(String));
                String path = (null == pathProperty ? null : pathProperty.GetValue(output, null) as String);
                if (String.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
                    continue;
                try
                {
                    System.IO.File.Delete(path);
                }
                catch (Exception ex)
                {
                    param.Log.ToolExceptionCtx(this.Name, ex, "Failed to delete output: {0}.", path);
                    result = false;
                }
            }
            return (result);
        }
        #endregion // IProcessor Interface Methods

        #region IHasParameters Interface Methods
        public bool HasParameter(String name)
        {
            return (this._parameters.ContainsKey(name));
        }

        public void SetParameter<T>(String name, T value)
        {
            this._parameters[name] = value;
        }

        public void SetParameter(String name, Object value)
        {
            this.SetParameter<Object>(name, value);
        }

        public T GetParameter<T>(String name, T defaultValue)
        {
            Object value;
            if (this._parameters.TryGetValue(name, out value))
                return ((T)value);
            return (defaultValue);
        }

        public Object GetParameter(String name, Object defaultValue)
        {
            return (this.GetParameter<Object>(name, defaultValue));
        }
        #endregion // IHasParameters Interface Methods

        #region Protected Methods
        /// <summary>
        /// Load the processor's parameters once: the tools configuration file, then the
        /// project's file (its values win).
        /// </summary>
        protected virtual void LoadParameters(IEngineParameters param)
        {
            if (this.ParametersLoaded)
                return;

            foreach (String filename in new String[] { GetParametersFilename(param), GetProjectParametersFilename(param) })
            {
                if (String.IsNullOrEmpty(filename) || !System.IO.File.Exists(filename))
                    continue;
                param.Log.Message("Loading parameters from {0}.", filename);
                if (!LORVIVIO.Base.Xml.Parameters.Load(filename, ref this._parameters, false, true))
                    param.Log.Error("Processor parameter load failed: {0}.", filename);
            }
            this.ParametersLoaded = true;
        }

        /// <summary>
        /// Tools configuration parameter file: $(toolsconfig)/processors/[Name].xml.
        /// </summary>
        protected virtual String GetParametersFilename(IEngineParameters param)
        {
            return (Path.Combine(param.Branch.Project.Config.ToolsConfigDirectory,
                PROCESSORS_DIRECTORY, String.Format("{0}.xml", this.Name)));
        }

        /// <summary>
        /// Project parameter file: processors/[Name].xml beside the project configuration
        /// file; null when the project has no file.
        /// </summary>
        protected virtual String GetProjectParametersFilename(IEngineParameters param)
        {
            String projectFilename = param.Branch.Project.Filename;
            if (String.IsNullOrEmpty(projectFilename))
                return (null);
            return (Path.Combine(Path.GetDirectoryName(projectFilename),
                PROCESSORS_DIRECTORY, String.Format("{0}.xml", this.Name)));
        }

        /// <summary>
        /// Whether the processor's XGE tools may run on remote agents: the processor
        /// parameter, else the default given.
        /// </summary>
        protected bool GetXGEAllowRemote(IEngineParameters param, bool defaultValue)
        {
            this.LoadParameters(param);
            Object value;
            if (!this._parameters.TryGetValue(PARAM_XGE_ALLOW_REMOTE, out value))
                return (defaultValue);
            if (value is bool)
                return ((bool)value);
            bool parsed;
            return (bool.TryParse(Convert.ToString(value), out parsed) ? parsed : defaultValue);
        }
        #endregion // Protected Methods
    } // ProcessorBase class

    /// <summary>
    /// Base class for processors that prebuild all their processes together.
    /// </summary>
    public abstract class ProcessorBase2 : ProcessorBase
    {
        #region Constructor(s)
        protected ProcessorBase2(String description)
            : base(description)
        {
        }
        #endregion // Constructor(s)

        #region IProcessor Interface Methods
        /// <summary>
        /// Prebuild all processes together.
        /// </summary>
        public abstract override bool Prebuild(IEngineParameters param, IEnumerable<IProcess> processes,
            IProcessorCollection processors, IContentTree owner,
            out IDictionary<IProcess, IEnumerable<IContentNode>> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses);

        /// <summary>
        /// Prebuild one process through the collective prebuild.
        /// </summary>
        public sealed override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            IDictionary<IProcess, IEnumerable<IContentNode>> dependencies;
            bool result = this.Prebuild(param, new IProcess[] { process }, processors, owner,
                out dependencies, out resultantProcesses);
            syncDependencies = dependencies.Values.SelectMany(d => d).ToList();
            return (result);
        }
        #endregion // IProcessor Interface Methods
    } // ProcessorBase2 class

} // LORVIVIO.Pipeline.Core namespace
