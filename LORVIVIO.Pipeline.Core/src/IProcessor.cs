using System;
using System.Collections.Generic;
using LORVIVIO.Interop.Incredibuild.XGE;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// A processor (MEF plug-in): prebuilds processes of its class name into the
    /// processes that build, and prepares the XGE tools and tasks that build them.
    /// </summary>
    public interface IProcessor
    {
        #region Properties
        /// <summary>
        /// Processor name: the full class name that processes name.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Processor description.
        /// </summary>
        String Description { get; }

        /// <summary>
        /// Processor parameters.
        /// </summary>
        IDictionary<String, Object> Parameters { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Prebuild: turn processes into the processes to build, and give the content the
        /// processes depend on (to sync).
        /// </summary>
        bool Prebuild(IEngineParameters param, IEnumerable<IProcess> processes,
            IProcessorCollection processors, IContentTree owner,
            out IDictionary<IProcess, IEnumerable<IContentNode>> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses);

        /// <summary>
        /// Prepare the XGE tools and tasks that build the processes.
        /// </summary>
        bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks);

        /// <summary>
        /// Parse the log lines of one of this processor's XGE tasks; false on errors.
        /// </summary>
        bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData);

        /// <summary>
        /// Called before the build starts.
        /// </summary>
        void Started(IEngineParameters param);

        /// <summary>
        /// Called after the build finished.
        /// </summary>
        void Finished(IEngineParameters param);

        /// <summary>
        /// Delete the outputs of a process.
        /// </summary>
        bool Clean(IEngineParameters param, IProcess process);
        #endregion // Methods
    } // IProcessor interface

    /// <summary>
    /// A processor that builds its processes itself, on this machine, before the XGE build.
    /// </summary>
    public interface IProcessorWithLocalBuild : IProcessor
    {
        /// <summary>
        /// Build the processes locally.
        /// </summary>
        bool BuildLocal(IEngineParameters param, IEnumerable<IProcess> processes);
    } // IProcessorWithLocalBuild interface

    /// <summary>
    /// The processors available to the engine.
    /// </summary>
    public interface IProcessorCollection : IEnumerable<IProcessor>
    {
        /// <summary>
        /// Get a processor by its name (full class name); null if there is none.
        /// </summary>
        IProcessor GetProcessor(String name);
    } // IProcessorCollection interface

} // LORVIVIO.Pipeline.Core namespace
