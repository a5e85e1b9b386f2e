using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using P4API;
using P4API.Exceptions;
using LORVIVIO.Base;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Base.Xml;
using LORVIVIO.Interop.Incredibuild;
using LORVIVIO.Interop.Incredibuild.XGE;
using ITask = LORVIVIO.Interop.Incredibuild.XGE.ITask;
using LORVIVIO.Pipeline.Core.Build;
using LORVIVIO.Pipeline.Core.Extensions;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Platform;
using LORVIVIO.SourceControl.Perforce;
using static LORVIVIO.Pipeline.Core.Constants;

namespace LORVIVIO.Pipeline.Engine
{
    /// <summary>
    /// Main asset build engine; builds network-transferrable data.
    /// </summary>
    public sealed partial class Engine2 : 
        IEngine
    {
        #region Member Data
        private static int MUTEX_TIMEOUT = 1500;  // Milliseconds.
        /// <summary>
        /// Thread-safe.
        /// </summary>
        private static readonly Regex REGEX_TASK_NAME_CONTEXT = 
            new Regex(@"TASK: (?<taskname>[A-Z_0-9\[\]\(\)]*)", (RegexOptions.IgnoreCase | RegexOptions.Singleline));

        /// <summary>
        /// Engine parameters.
        /// </summary>
        private ParameterDictionary _parameters;

        /// <summary>
        /// Timer for content modified-time access.
        /// </summary>
        private Stopwatch m_swContentModifiedTimeAccess;

        /// <summary>
        /// Whether the sync progress bar is enabled.
        /// </summary>
        private bool _enableSyncProgress;

        /// <summary>
        /// Number of files above which the sync progress bar is shown.
        /// </summary>
        private int _syncProgressThreshold = 100;

        /// <summary>
        /// Number of files synced per group when the progress bar is shown.
        /// </summary>
        private int _syncProgressFileGroupSize = 100;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Current branch configuration.
        /// </summary>
        public IConfig Config { get; private set; }

        /// <summary>
        /// Current Engine target branch.
        /// </summary>
        public IBranch Branch { get; private set; }

        /// <summary>
        /// Current set of Engine flags that affect Engine operation.
        /// </summary>
        public EngineFlags Flags { get; private set; }

        /// <summary>
        /// Collection of target platforms.
        /// </summary>
        public IEnumerable<LORVIVIO.Platform.Platform> Platforms { get; private set; }

        /// <summary>
        /// Processor collection.
        /// </summary>
        public IProcessorCollection Processors { get; private set; }
        
        /// <summary>
        /// A cache that handles the locking of various items while the build is in process
        /// this helps speed up the build by making sure we only check the require build
        /// once and on something like a DDS file we need to make sure we only read the modified
        /// time once.
        /// </summary>
        private Caching.ContentObjectCacheManager ContentObjectCacheManager 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// A delegate object that can be passed into the builders on build operations.
        /// </summary>
        private IEngineDelegate EngineDelegate
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="branch"></param>
        public Engine2(IBranch branch)
            : this(branch, Core.EngineFlags.Default, null, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="flags"></param>
        public Engine2(IBranch branch, EngineFlags flags)
            : this(branch, flags, null, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="flags"></param>
        public Engine2(IBranch branch, EngineFlags flags, IEnumerable<LORVIVIO.Platform.Platform> platforms)
            : this(branch, flags, platforms, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="flags"></param>
        public Engine2(IBranch branch, EngineFlags flags, IEnumerable<LORVIVIO.Platform.Platform> platforms, IEngineDelegate engineDelegate)
            : this(branch, flags, platforms, engineDelegate, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="flags"></param>
        /// <param name="platforms"></param>
        /// <param name="engineDelegate"></param>
        /// <param name="processorPredecate"></param>
        public Engine2(IBranch branch, EngineFlags flags, IEnumerable<LORVIVIO.Platform.Platform> platforms, IEngineDelegate engineDelegate, Func<IProcessor, bool> processorPredecate)
        {
            IUniversalLog log = LogFactory.ApplicationLog;
            log.Message("Initialising Pipeline Engine for {0}, branch: {1}, flags: {2}.",
                branch.Project.FriendlyName, branch.Name, flags);
            this.Branch = branch;
            this.Config = branch.Project.Config;
            this.Flags = flags;
            this.ContentObjectCacheManager = new Caching.ContentObjectCacheManager();
            this.m_swContentModifiedTimeAccess = new Stopwatch();
            this.EngineDelegate = engineDelegate;
            if (null == platforms)
            {
                // Without an explicit list, the platforms come from those enabled in the installer
                // for this branch.
                this.Platforms = PlatformProcessBuilder.GetInstallerEnabledPlatforms(branch);
            }
            else
            {
                this.Platforms = platforms;
            }

            if (null == processorPredecate)
            {
                // Without a predicate, every configured processor is included.
                this.Processors = new ProcessorCollection(Config, (processor => true));
            }
            else
            {
                this.Processors = new ProcessorCollection(Config, processorPredecate);
            }

            if (!this.Flags.HasFlag(EngineFlags.AcquireEngineLock))
            {
                log.WarningCtx(LOG_CTX, "Engine created without built-in locking.  This is unusual and not recommended.");
            }

            LoadParameters(log, Branch);
        }
        #endregion // Constructor(s)

        #region Engine Method Implementation
        /// <summary>
        /// Maintaining this for pain-free integration and build-support.
        /// </summary>
        /// <param name="filenames"></param>
        /// <param name="outputs"></param>
        /// <returns></returns>
        public bool Build(IEnumerable<String> filenames, out IEnumerable<IOutput> outputs, 
            out TimeSpan build_time)
        {
            return (Build(filenames, BuildType.All, out outputs, out build_time));
        }

        /// <summary>
        /// Maintaining this for pain-free integration and build-support.
        /// </summary>
        /// <param name="filenames"></param>
        /// <param name="outputs"></param>
        /// <returns></returns>
        public bool Build(IEnumerable<String> filenames, BuildType types,
            out IEnumerable<IOutput> outputs, out TimeSpan build_time)
        {
            IUniversalLog log = LogFactory.CreateUniversalLog(LOG_CTX);
            IEngineParameters param = new EngineParameters(Branch, Flags, this.EngineDelegate, types, 
                                                            log, Platforms);
            ContentObjectCacheManager.Clear();
            bool result;

            // We transform all filenames to lower-case for later string comparison
            // efficiency purposes.
            IEnumerable<String> lowercaseFilenames = filenames.Select(f => f.ToLower());

            // Acquire a Global Mutex for this branchs engine; this ensures that the
            // architecture will not suffer from multiple builds on the one machine
            // from excessively hogging resources.
            if (this.Flags.HasFlag(EngineFlags.AcquireEngineLock))
            {
                // initiallyOwned is false; WaitForMutex acquires the named mutex and it is
                // released once the build has finished.
                using (Mutex m = new Mutex(false, MUTEX_NAME))
                {
                    this.WaitForMutex(log, m);
                    try
                    {
                        result = BuildImpl(param, lowercaseFilenames, types, out outputs, out build_time);
                    }
                    finally
                    {
                        m.ReleaseMutex();
                    }
                }
            }
            else
            {
                result = BuildImpl(param, lowercaseFilenames, types, out outputs, out build_time);
            }

            // Any error logged during the build forces a false result, even if the build steps
            // reported success.
            if (log.HasErrors) result = false;
            LogFactory.CloseUniversalLog(log);
            return (result);
        }

        /// <summary>
        /// Build raw input data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="outputs"></param>
        /// <returns></returns>
        public bool Build(ref IInput input, out IEnumerable<IOutput> outputs, out TimeSpan build_time)
        {
            IUniversalLog log = LogFactory.CreateUniversalLog(LOG_CTX);
            IEngineParameters param = new EngineParameters(Branch, Flags, this.EngineDelegate, input.Types, 
                                                            log, Platforms) ;
            ContentObjectCacheManager.Clear();
            bool result;

            // Acquire a Global Mutex for this branchs engine; this ensures that the
            // architecture will not suffer from multiple builds on the one machine
            // from excessively hogging resources.
            if (this.Flags.HasFlag(EngineFlags.AcquireEngineLock))
            {
                using (Mutex m = new Mutex(false, MUTEX_NAME))
                {
                    this.WaitForMutex(log, m);
                    try
                    {
                        result = BuildImpl(param, input, out outputs, out build_time);
                    }
                    finally
                    {
                        m.ReleaseMutex();
                    }
                }
            }
            else
            {
                result = BuildImpl(param, input, out outputs, out build_time);
            }

            if (log.HasErrors) result = false;
            LogFactory.CloseUniversalLog(log);
            return (result);
        }

        /// <summary>
        /// Clean an input data structure. 
        /// </summary>
        /// <param name="input"></param>
        /// <param name="clean_time"></param>
        /// <returns></returns>
        public bool Clean(IInput input, out TimeSpan clean_time)
        {
            IUniversalLog log = LogFactory.CreateUniversalLog(LOG_CTX);
            bool result;

            // Acquire a Global Mutex for this branchs engine; this ensures that the
            // architecture will not suffer from multiple builds on the one machine
            // from excessively hogging resources.
            if (this.Flags.HasFlag(EngineFlags.AcquireEngineLock))
            {
                using (Mutex m = new Mutex(false, MUTEX_NAME))
                {
                    WaitForMutex(log, m);
                    try
                    {
                        result = CleanImpl(log, input, out clean_time);
                    }
                    finally
                    {
                        m.ReleaseMutex();
                    }
                }
            }
            else
            {
                result = CleanImpl(log, input, out clean_time);
            }

            if (log.HasErrors) result = false;
            LogFactory.CloseUniversalLog(log);
            return (result);
        }

        #endregion // Engine Method Implementation

        #region Build Implementation

        /// <summary>
        /// Build the set of input filenames; for those Processors that are able to.
        /// </summary>
        /// <param name="param">Engine Parameters.</param>
        /// <param name="filenames">Input filenames.</param>
        /// <param name="outputs">Output collection.</param>
        /// <returns></returns>
        private bool BuildImpl(IEngineParameters param, 
            IEnumerable<String> filenames, out IEnumerable<IOutput> outputs, 
            out TimeSpan build_time)
        {
            IInput input = new BuildInput(this.Branch, BuildType.All);

            IContentTree tree = null;
            try
            {
                if (this.Flags.HasFlag(EngineFlags.ContentTree))
                    tree = Content.Factory.CreateTree(this.Branch);
                else
                    tree = Content.Factory.CreateEmptyTree(this.Branch);
            }
            catch (ContentException)
            {
                param.Log.ErrorCtx(LOG_CTX, "Content-Tree load failed.  See log for details.");
                outputs = Enumerable.Empty<IOutput>(); 
                build_time = TimeSpan.Zero;
                return (false);
            }

            // First step is to resolve the filenames into processes and their
            // dependencies.
            IEnumerable<IProcess> processes =
                ProcessResolver.Resolve(param, tree, filenames);
            if (!processes.Any())
            {
                param.Log.ErrorCtx(LOG_CTX, "No processes resolved for input file list.  Aborting.");
                outputs = Enumerable.Empty<IOutput>();
                build_time = TimeSpan.Zero;
                return (false);
            }
            input.RawProcesses.AddRange(processes);

            return (this.BuildImpl(param, input, out outputs, out build_time));
        }

        /// <summary>
        /// Build the supplied Input (per process Process instances) data object.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="outputs"></param>
        /// <returns></returns>
        private bool BuildImpl(IEngineParameters param, IInput input,
            out IEnumerable<IOutput> outputs, out TimeSpan build_time)
        {
            bool result = true;
            Stopwatch timer = Stopwatch.StartNew();
            // A missing target platform is logged as an error but does not stop the build here.
            // Build still returns false because of the logged error.
            bool hasTargets = PlatformProcessBuilder.GetEnabledTargets(param).Any();
            if (!hasTargets)
            {
                param.Log.Error("No target platforms enabled in tools configuration.");
            }

            int ProcessBuildIterationNo = 0;
            IContentTree tree = input.PrebuiltTree;
            IList<IOutput> resultantOutputs = new List<IOutput>();
            
            // Immediate queued processes are all the processes that will end up being 
            // processed in this build.  
            //
            // Processes that will be considered in the first pass start as the
            // initial RawProcesses and might contain dependencies on those processes 
            // that have been prebuilt.
            // At the end of each pass, we will collect all resultant processes and force
            // those to be used in the initial pass until all resultant processes have been
            // built or have failed.
            //
            // To clarify conceptually, we'll refer to the processes that will actually
            // be exploded and built as "actual QueuedProcesses".
            ISet<IProcess> actualQueuedProcesses = 
                new HashSet<IProcess>(input.RawProcesses);

            if (actualQueuedProcesses.Count == 0)
            {
                param.Log.Error("No processes to consider for initial iteration.  Internal error.");
                result = false;
            }
            // The loop continues while any queued process is still UnBuilt, Initialised, BuildSelf or Prebuilding.
            // Processes that were built or became invalid no longer keep it running.
            while (result && (actualQueuedProcesses.Count > 0) &&
                actualQueuedProcesses.Any(p =>
                    p.State == ProcessState.UnBuilt || p.State == ProcessState.BuildSelf ||
                    p.State == ProcessState.Prebuilding || p.State == ProcessState.Initialised))
            {
                // Each iteration will generate a new set of processes which will be kept
                // and processed in the next iteration.  This loop runs until there are no
                // more processes return; the build might, however, have encountered errors
                // during the process.
                IEnumerable<IProcess> resultantProcesses;
                IEnumerable<IOutput> iterationResultantOutputs;
                
                // The iteration number goes up on every pass, even when a step fails. The logged
                // count therefore includes the failing pass.
                result &= BuildImplStep(param, tree, actualQueuedProcesses,
                    ProcessBuildIterationNo++,
                    out resultantProcesses, out iterationResultantOutputs);

                // The set absorbs duplicates, so a process produced again by a later prebuild is
                // not queued twice.
                actualQueuedProcesses.AddRange(resultantProcesses);
                resultantOutputs.AddRange(iterationResultantOutputs);
            }

            outputs = resultantOutputs;
            timer.Stop();
            build_time = timer.Elapsed;
            param.Log.Message("Asset Build completed in {0} iterations and took {1}.",
                              ProcessBuildIterationNo, build_time);

            return (result);
        }

        /// <summary>
        /// Execute a single Build step:
        ///  1. Prebuild from initial processes; generate immediateProcesses.
        ///  2. Execute Build for immediateProcesses with state BuildSelf.
        ///  
        /// All results are passed back via the out parameters; namely the outputs
        /// and processesToBuild.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="ProcessBuildIterationNo"></param>
        /// <param name="immediateProcesses"></param>
        /// <returns></returns>
        private bool BuildImplStep(IEngineParameters param, IContentTree owner,
            IEnumerable<IProcess> processes, int iteration, out IEnumerable<IProcess> resultantProcesses,
            out IEnumerable<IOutput> outputs)
        {
            bool result = true;
            outputs = Enumerable.Empty<IOutput>();

            result &= BuildImplStepPrebuild(param, owner, processes, iteration, out resultantProcesses);
            // The prebuild callback runs even when the prebuild step itself reported errors, and
            // its failure ends the step before building.
            if (!InvokePreBuildCallback(param, resultantProcesses))
            {
                return false;
            }

            // We grab all the newly exploded nodes here, as we really need to do this
            // on each build iteration to be sure we've got all the relevant processes
            // generated by exploding.
            ISet<IProcess> allProcessesForIteration = new HashSet<IProcess>();
            // Both the incoming and the newly produced processes are considered, so BuildSelf
            // processes from either source are built.
            allProcessesForIteration.AddRange(processes);
            allProcessesForIteration.AddRange(resultantProcesses);
            IList<IProcess> processBuildList = GetProcessesToBuild(allProcessesForIteration);
            if (processBuildList.Any())
            {
                // Exploding done; now we should build everything that has been exploded
                // until we hit a blocking step i.e. we have to collect new exploded
                // processes from processes currently exploded.
                result &= BuildImplStepBuild(param, processBuildList, iteration, out outputs);
            }
            else
            {
                param.Log.Message("No more processes to build.");
            }

            // Processes the build step left to build (up to date, or without a processor) are
            // skipped, so the iteration loop does not offer them again.
            foreach (IProcess process in processBuildList.Where(p => ProcessState.BuildSelf == p.State))
                process.State = ProcessState.Skipped;

            // The post-build callback also runs when the build list is empty, in which case it
            // receives no outputs.
            if (!InvokePostBuildCallback(param, processBuildList))
            {
                return false;
            }

            return (result);
        }
       
        /// <summary>
        /// Explode immediate processes based on processor build requirements.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="ProcessBuildIterationNo"></param>
        /// <returns></returns>
        private bool BuildImplStepPrebuild(IEngineParameters param, IContentTree owner,
            IEnumerable<IProcess> processes, int ProcessBuildIterationNo, 
            out IEnumerable<IProcess> resultantProcesses)
        {
            bool result = true;
            
            // Acquire Prebuilt Processes.
            IList<IProcess> designerProcessesToPrebuild =
                this.GetProcessesToPrebuild(Processors, processes);

            // A process whose processor is not loaded can never be prebuilt: it is invalid, and its
            // logged error fails the build rather than the build waiting on it.
            foreach (IProcess process in designerProcessesToPrebuild.Where(p => null == this.Processors.GetProcessor(p.ProcessorClassName)))
            {
                param.Log.ErrorCtx(LOG_CTX, "Processor '{0}' is not loaded; its process cannot be built.", process.ProcessorClassName);
                process.State = ProcessState.BuildInvalid;
            }

            // All Processes and their resultant prebuild processes that will be going through the 
            // build process.
            ISet<IProcess> immediateQueuedProcesses = new HashSet<IProcess>();

            // Prebuilding repeats while new processes keep producing prebuildable processes. It
            // stops once a round yields none.
            while (designerProcessesToPrebuild.Any())
            { 
                // Processes that were outputted from this iteration of Prebuild Processors on
                // the set of designerProcessesToPrebuild.
                ISet<IProcess> currentProcessesToBeBuilt = new HashSet<IProcess>();
                IDictionary<IProcess, IEnumerable<IContentNode>> syncDependencies =
                        new Dictionary<IProcess, IEnumerable<IContentNode>> ();

                foreach (IProcessor processor in this.Processors)
                {   // Prebuild main loop.
                    
                    // Acquire the prebuilt processes that match this processor.
                    IEnumerable<IProcess> designerProcesses = 
                        designerProcessesToPrebuild.Where(p => p.ProcessorClassName.Equals(processor.Name)).ToList();

                    //  We only want to process it if there are procsses to process!
                    if (!designerProcesses.None())
                    {
                        // This is the output that is generated on only these processes.
                        IEnumerable<IProcess> processorResultantProcesses;
                        IDictionary<IProcess, IEnumerable<IContentNode>> processorSyncDependencies;

                        // Call this processors prebuild step.
                        result &= processor.Prebuild(param, designerProcesses, this.Processors, owner, out processorSyncDependencies, out processorResultantProcesses);

                        if (processorSyncDependencies.Any())
                        {
                            // Add to syncDependencies list.
                            syncDependencies.AddRange(processorSyncDependencies);
                        }

                        // Diagnostic: verify what has been output is is extected by the
                        // processor type.
                        bool verified = VerifyPrebuildResultantProcesses(param, processor, designerProcesses, processorResultantProcesses);
                        // A verification failure returns at once. Dependencies collected this
                        // round are then not synced, and the results are discarded.
                        result &= verified;
                        if (!verified)
                        {
                            // Verification failure; so stop the build all together now.
                            resultantProcesses = Enumerable.Empty<IProcess>();
                            return (result);
                        }

                        // We create a overall resultant process collection based on the iteration.
                        currentProcessesToBeBuilt.AddRange(processorResultantProcesses);
                        
                        // Any earlier error, including a failed Prebuild call, stops the whole
                        // prebuild after this processor.
                        if (!result)
                        {
                            // We stop building prebuilt processes if there is an error for a certain
                            // processor.
                            param.Log.Error("Errors during initial engine prebuild from processor: {0}.", 
                                            processor.Name);
                            resultantProcesses = Enumerable.Empty<IProcess>();
                            return (result);
                        }
                    }
                } // End prebuild loop

                // Synchronise the dependencies all in one go before the next
                // iteration so perforce doesn't get used on every process.
                if (syncDependencies.Any())
                {
                   if (param.Flags.HasFlag(EngineFlags.SyncDependencies))
                   {
                      SyncDependencies(param, syncDependencies);
                   }
                   else
                   {
                      param.Log.WarningCtx(LOG_CTX, "Perforce dependency sync disabled; {0} dependencies will not be synced.", syncDependencies.Count);
                   }
                }

                // Check to see if any processes have designer processes that need to be prebuilt.
                designerProcessesToPrebuild = 
                    GetProcessesToPrebuild(Processors, currentProcessesToBeBuilt);
                
                // Add everything in this step as everything is fine.
                immediateQueuedProcesses.AddRange(currentProcessesToBeBuilt);
            }

            resultantProcesses = immediateQueuedProcesses;
            return (result);
        }

        /// <summary>
        /// Build the processes against the input ContentTree using Xoreax XGE.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="ProcessBuildIterationNo"></param>
        /// <returns></returns>
        private bool BuildImplStepBuild(IEngineParameters param, IEnumerable<IProcess> processes, int iteration,
            out IEnumerable<IOutput> outputs)
        {
            bool result = true;
            bool xge = Flags.HasFlag(EngineFlags.XGE);
            outputs = Enumerable.Empty<IOutput>();
            if (xge)
            {
                param.Log.MessageCtx(LOG_CTX, "Xoreax Incredibuild Version: {0}.", Incredibuild.Version);
                param.Log.MessageCtx(LOG_CTX, "Xoreax Incredibuild Agent enabled: {0}.", Incredibuild.IsAgentEnabled);
                param.Log.MessageCtx(LOG_CTX, "Xoreax Incredibuild Agent standalone: {0}.", Incredibuild.IsAgentStandalone);
                param.Log.MessageCtx(LOG_CTX, "Xoreax Incredibuild Agent force CPU count: {0}.", Incredibuild.AgentForceCPUCount);
                param.Log.MessageCtx(LOG_CTX, "Available CPUs: {0} physical, {1} cores, {2} logical.", 
                    Machine.PhysicalProcessorCount, Machine.CoreCount, Machine.LogicalProcessorCount);

                if (Incredibuild.IsAgentServiceRunning())
                {
                    param.Log.MessageCtx(LOG_CTX, "Xoreax Incredibuild Agent Service is running.");
                }
                else
                {
                    param.Log.ErrorCtx(LOG_CTX, @"Xoreax Incredibuild Agent Service is stopped.  Start service and try again.");
                    result = false;
                }

                IEnumerable<IProcess> failedProcesses;
                result &= BuildImplStepBuildXGE(param, processes, iteration, out outputs, out failedProcesses);
            }
            else
            {
                param.Log.Error("User has disabled XGE in Tools Installer; this configuration is not supported.");
                result = false;
            }
            return (result);
        }

        /// <summary>
        /// Build the specified processes through Xoreax XGE interface; updates
        /// this Content Tree where necessary.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="iteration"></param>
        /// <param name="outputs"></param>
        /// <returns></returns>
        private bool BuildImplStepBuildXGE(IEngineParameters param, IEnumerable<IProcess> processes,
            int iteration, out IEnumerable<IOutput> outputs, out IEnumerable<IProcess> failedProcesses)
        {
            bool result = true;

            // Check to see if a build is already running before proceeding.
            // For interactive builds, ask the user what they want to do if a build is already running.
            if (XGE.IsBuildRunning() && param.Flags.HasFlag(EngineFlags.Interactive))
                this.PromptToStopXGEBuild(param);

            // Sleep for a while to wait for the other build to finish before trying for a while again-and-again.
            while (XGE.IsBuildRunning())
            {
                param.Log.Message("Waiting for XGE build to complete.  Use Build Monitor 'File' -> 'Stop Build' to force stopping previous build.");
                Thread.Sleep(Engine2.MUTEX_TIMEOUT);
            }

            string temp = XGEFactory.GetTempDirectory(param.Branch);
            // The shared temporary directory is deleted only on the first iteration and only under
            // the engine lock. This keeps it from being removed under another engine on the
            // machine or under this build's own earlier iterations.
            if (param.Flags.HasFlag(EngineFlags.AcquireEngineLock) && 
                System.IO.Directory.Exists(temp) && (0 == iteration))
            {
                try
                {
                    param.Log.MessageCtx(LOG_CTX, "Cleaning out XGE temporary directory: {0}.", temp);
                    System.IO.Directory.Delete(temp, true);
                }
                catch (IOException ex)
                {
                    param.Log.ToolExceptionCtx(LOG_CTX, ex, "Error deleting XGE temporary directory.");
                }
            }

            IDictionary<IProcess, ICollection<IProcess>> recursiveDependencies =
                new Dictionary<IProcess, ICollection<IProcess>>();
            param.Log.ProfileCtx(LOG_CTX, "Calculating recursive process dependencies.");
            this.CalculateProcessDependencies(processes, recursiveDependencies);
            param.Log.ProfileEnd();

            param.Log.ProfileCtx(LOG_CTX, "Determining process build list.");
            List<IProcess> fullBuildList = new List<IProcess>();
            // Only processes that BuildRequired accepts go on to cleaning, preparing and building.
            // The rest are skipped for this iteration.
            fullBuildList.AddRange(processes.Where(p => BuildRequired(param, p, recursiveDependencies)));

            // Sort by processor to conveniently pass into the clean and other steps.
            IDictionary<IProcessor, ICollection<IProcess>> processesByProcessor=
                new Dictionary<IProcessor, ICollection<IProcess>>();
            foreach (IProcessor processor in this.Processors)
            {
                List<IProcess> processorProcesses = new List<IProcess>();
                string processorClassName = processor.Name;
                // Processes are grouped by processor name. A process whose ProcessorClassName
                // matches no processor is dropped from the build list.
                processorProcesses.AddRange(fullBuildList.Where(p => p.ProcessorClassName.Equals(processorClassName)));
                if (processorProcesses.Count > 0)
                {
                    processesByProcessor.Add(processor, processorProcesses);
                }
            }
            param.Log.ProfileEnd();

            // Get rid of any Process Outputs that might be in the way
            // of being generated for this build.
            param.Log.ProfileCtx(LOG_CTX, "Cleaning process output.");
            // buildProcesses is a lazy query over processesByProcessor. It is re-evaluated on each
            // use, including the Any and Count calls and the foreach loops below.
            IEnumerable<IProcess> buildProcesses = processesByProcessor.SelectMany(kvp => kvp.Value);
            if (param.Flags.HasFlag(EngineFlags.DeleteBuiltFiles))
            {
                Clean(param, buildProcesses);
            }
            param.Log.ProfileEnd();

            // XGE build.
            // Prepare each processor.

            foreach (KeyValuePair<IProcessor, ICollection<IProcess>> pair in processesByProcessor)
            {
                IProcessor p = pair.Key;
                // Processors with a local build step run it before XGE. On success their processes
                // are marked Built, but they still stay in the XGE task list.
                if (p is IProcessorWithLocalBuild)
                {
                    IProcessorWithLocalBuild p2 = (p as IProcessorWithLocalBuild);
                    if (!p2.BuildLocal(param, pair.Value))
                    {
                        param.Log.ErrorCtx(LOG_CTX, "Errors during BuildLocal from processor: {0}.",
                            p.Name);
                        result = false;
                    }
                    else
                    {
                        // Local build succeeded; so we can mark all as built.
                        foreach (IProcess process in pair.Value)
                            process.State = ProcessState.Built;
                    }
                }
            }

            List<ITool> tools = new List<ITool>();
            List<ITask> tasks = new List<ITask>();
            
            ICollection<IOutput> xgeOutputs = new List<IOutput>();
            ICollection<IProcess> xgeFailedProcesses = new List<IProcess>();

            foreach (KeyValuePair<IProcessor, ICollection<IProcess>> pair in processesByProcessor)
            {
                IProcessor processor = pair.Key;
                IEnumerable<ITool> exeTools;
                IEnumerable<ITask> exeTasks;
                
                // result accumulates across processors. Once one processor fails to prepare, no
                // later processor's tools or tasks are added either.
                result &= processor.Prepare(param, pair.Value, out exeTools, out exeTasks);
                foreach (IProcess process in pair.Value)
                {
                    if (!process.HasParameter(Constants.ProcessXGE_TaskName))
                    {
                        param.Log.WarningCtx(LOG_CTX, "Process for Processor: {0} does not contain XGE Task name parameter: {1}.",
                            process.ProcessorClassName, Constants.ProcessXGE_TaskName);
                    }
                }

                if (result)
                {
                    IEnumerable<string> existingToolNames = tools.Select(t => t.Name);
                    // Tools are deduplicated by name, because the XGE environment holds each tool
                    // once even when several processors supply it.
                    tools.AddRange(exeTools.Where(t =>!existingToolNames.Contains(t.Name)));
                    tasks.AddRange(exeTasks);
                }
                else
                {
                    param.Log.ErrorCtx(LOG_CTX, "Errors during XGE prepare from processor: {0}.",
                        processor.Name);
                }
            }
            // This check comes after Prepare, so processors have been prepared even when nothing
            // needs building. An empty build counts as success.
            if (!buildProcesses.Any())
            {
                param.Log.MessageCtx(LOG_CTX, " ");
                param.Log.MessageCtx(LOG_CTX, "*** Nothing to build. ***");
                param.Log.MessageCtx(LOG_CTX, " ");
                
                // So inform the calling code everything is peachy.
                outputs = new List<IOutput>();
                failedProcesses = new List<IProcess>();
                return (true);
            }
            param.Log.MessageCtx(LOG_CTX, "Building {0} processes.", buildProcesses.Count());

            param.Log.Profile("XGE dependency injection.");
            // Task dependencies must be set before the tasks are handed to XGE, or XGE could run
            // dependents before their inputs exist.
            SetupXGETaskDependencies(param, buildProcesses, tasks, recursiveDependencies);
            param.Log.ProfileEnd();
            string caption = String.Format("{0} [{1}]: Asset Build Pipeline (Started: {2}, Iteration: {3})",
                this.Branch.Project.FriendlyName, this.Branch.Name, DateTime.Now, iteration);
            LORVIVIO.Interop.Incredibuild.XGE.Environment toolsEnvironment = new LORVIVIO.Interop.Incredibuild.XGE.Environment("Default", tools);
            LORVIVIO.Interop.Incredibuild.XGE.IProject xgeExe = new LORVIVIO.Interop.Incredibuild.XGE.Project(String.Format("{0} {1} Asset Pipeline Build ({2})",
                this.Branch.Project.Name, this.Branch.Name, iteration));
            String filename = Path.Combine(XGEFactory.GetTempDirectory(this.Branch), 
                String.Format("{0}.log", xgeExe.Name.Replace(' ', '_')));
            xgeExe.DefaultEnvironment = toolsEnvironment;
            xgeExe.Tasks.AddRange(tasks);

            foreach (IProcessor processor in this.Processors)
            {
                processor.Started(param);
            }

            result &= XGEFactory.Start(this.Branch, xgeExe, caption, filename, 
                this.Flags.HasFlag(EngineFlags.ForceIncredibuildRebuild), true, true);
            this.ParseXGELog(param, fullBuildList, tasks, filename, ref xgeFailedProcesses);

            foreach (IProcessor processor in this.Processors)
            {
                processor.Finished(param);
            }

            // Every process in the list is marked Built whatever XGE reported. The outer iteration
            // loop relies on state changes to end.
            foreach (IProcess process in buildProcesses)
                process.State = ProcessState.Built;

            // Core Statistics.
            if (param.Flags.HasFlag(EngineFlags.PipelineStatisticsAnalysis))
            {
                using (ProfileContext ctx = new ProfileContext(param.Log, LOG_CTX, "Pipeline Statistics Calculations"))
                {
                    List<IContentNode> allInputs = 
                        buildProcesses.SelectMany(p => p.Inputs).Distinct(i => i.ID).ToList();
                    CalculateAndPrintTotalFilesize(param, allInputs, "Total Input Data Size: ");

                    List<IContentNode> allAdditionalInputs = 
                        buildProcesses.SelectMany(p => p.AdditionalDependentContent).Distinct(i => i.ID).ToList();
                    CalculateAndPrintTotalFilesize(param, allAdditionalInputs, "Total Additional Dependent Input Data Size: ");
                    
                    List<IContentNode> allOutputs = 
                        buildProcesses.SelectMany(p => p.Outputs).Distinct(i => i.ID).ToList();
                    CalculateAndPrintTotalFilesize(param, allOutputs, "Total Output Data Size: ");
                }
            }

            // Update outputs out-param.
            outputs = xgeOutputs;
            failedProcesses = xgeFailedProcesses;

            if (this.Flags.HasFlag(EngineFlags.DeleteBuiltFiles) && 
                this.Flags.HasFlag(EngineFlags.XGE))
            {
                // Touching outputs applies only when outputs were deleted before the build and XGE
                // ran it.
                TouchDependentOutputsForXGE(param, fullBuildList, recursiveDependencies);
            }

            return (result);
        }

        /// <summary>
        /// Ask the user whether to stop the XGE build that is already running (a method of its own, so
        /// that the window toolkit is only loaded for interactive builds).
        /// </summary>
        /// <param name="param"></param>
        private void PromptToStopXGEBuild(IEngineParameters param)
        {
            param.Log.MessageCtx(LOG_CTX, "XGE build already running; prompting for force-stop.");
            MessageBoxResult mbr = Services.MessageBox.Show("XGE build is already running, maybe from a previous asset conversion.\n\nWould you like to stop this build to continue?  Otherwise this conversion will wait.",
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, 20);
            if (MessageBoxResult.Yes == mbr)
            {
                param.Log.MessageCtx(LOG_CTX, "User requested to stop XGE build.");
                XGE.Stop();
            }
        }

        /// <summary>
        /// Get a collection of processes that need prebuilding from the list
        /// of candidate processes (in candidates).  Should called during
        /// each prebuild step.
        /// </summary>
        /// <param name="candidates"></param>
        /// <returns></returns>
        private IList<IProcess> GetProcessesToPrebuild(IProcessorCollection processors,
            IEnumerable<IProcess> candidates)
        {
            IList<IProcess> processesToPrebuild = new List<IProcess>();
            foreach (IProcess p in candidates)
            {
                // A process is offered for prebuild when any of these holds: it has no
                // build-required dependencies, a dependency is Built or BuildInvalid, all
                // dependencies are PrebuildLocalOnly, or no dependency defers its children with
                // PrebuildChildrenlater.
                // A process in mid-prebuild is Prebuilding (Prebuilt is the state processors give the
                // processes they hand back for building, the same state as BuildSelf).
                if (p.State == ProcessState.UnBuilt || ProcessState.Prebuilding == p.State || ProcessState.Initialised == p.State)
                {
                    // Inputs to this process; if none then we should immediately
                    // add it as we know it is buildable.
                    IEnumerable<IProcess> depends =
                        Content.Algorithm.DependencyWalker.DependsOn(p, DependencyTrackMode.OnlyBuildRequired);
                    if (depends.None())
                    {
                        processesToPrebuild.Add(p);
                    }
                    else if (depends.Any(pr =>
                        ProcessState.Built == pr.State || ProcessState.BuildInvalid == pr.State))
                    {
                        // If at least one of the dependency processes is built or is flagged as invalid then
                        // we consider this process also require prebuilding as we are at least going to attempt to build it
                        // and a prebuild step might mutate inputs and outputs to that prebuild step.
                        //
                        processesToPrebuild.Add(p);
                    }
                    else if (depends.All(pr => processors.GetProcessor(pr.ProcessorClassName).GetFlags().HasFlag(ProcessorFlags.PrebuildLocalOnly)))
                    {
                        processesToPrebuild.Add(p);
                    }
                    else if (depends.None(pr => processors.GetProcessor(pr.ProcessorClassName).GetFlags().HasFlag(ProcessorFlags.PrebuildChildrenlater)))
                    {   // Carry on nothing to see here!
                        processesToPrebuild.Add(p);
                    }
                }
            }

            return (processesToPrebuild);
        }

        /// <summary>
        /// Get a collection of processes to build from the list of candidate
        /// processes (in candidates).  Should called after the last prebuild
        /// step in each iteration.
        /// </summary>
        /// <param name="candidates"></param>
        /// <returns></returns>
        private IList<IProcess> GetProcessesToBuild(IEnumerable<IProcess> candidates)
        {
            return (candidates.Where(p => ProcessState.BuildSelf == p.State).ToList());
        }

        /// <summary>
        /// Invoke pre-build callback if necessary.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <returns></returns>
        private bool InvokePreBuildCallback(IEngineParameters param, IEnumerable<IProcess> processes)
        {
            bool result = true;
            if (param.EngineDelegate != null && param.EngineDelegate.PreBuildCallback != null)
            {
                // We grab all the newly exploded nodes here, as we really need to do this
                // on each build iteration to be sure we've got all the relevant processes
                // generated by exploding.
                IEnumerable<IContentNode> outputs = processes.SelectMany(p => p.Outputs);
                if (!param.EngineDelegate.PreBuildCallback(param.Branch, outputs,
                    param.EngineDelegate.PreBuildUserData))
                {
                    param.Log.Error("Prebuild callback failed.");
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Invoke post-build callback if necessary.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <returns></returns>
        private bool InvokePostBuildCallback(IEngineParameters param, IEnumerable<IProcess> processes)
        {
            bool result = true;
            if (param.EngineDelegate != null && param.EngineDelegate.PostBuildCallback != null)
            {
                // We grab all the newly exploded nodes here, as we really need to do this
                // on each build iteration to be sure we've got all the relevant processes
                // generated by exploding.
                IEnumerable<IContentNode> outputs = processes.SelectMany(p => p.Outputs);
                if (!param.EngineDelegate.PostBuildCallback(param.Branch, outputs,
                    param.EngineDelegate.PreBuildUserData))
                {
                    param.Log.Error("Prebuild callback failed.");
                    result = false;
                }
            }
            return result;
        }
#endregion // Build Implementation

        #region Clean Implementation

        /// <summary>
        /// Build the supplied Input (per process Process instances) data object.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="outputs"></param>
        /// <returns></returns>
        private bool BuildImpl(IEngineParameters param, IEnumerable<String> filenames,
            BuildType types, out IEnumerable<IOutput> outputs, out TimeSpan build_time)
        {
            IInput input = new BuildInput(this.Branch, types);
            IContentTree tree = null;
            try
            {
                if (this.Flags.HasFlag(EngineFlags.ContentTree))
                    tree = Content.Factory.CreateTree(this.Branch);
                else
                    tree = Content.Factory.CreateEmptyTree(this.Branch);
            }
            catch (ContentException)
            {
                param.Log.ErrorCtx(LOG_CTX, "Content-Tree load failed.  See log for details.");
                outputs = new List<IOutput>();
                build_time = TimeSpan.Zero;
                return (false);
            }

            // First step is to resolve the filenames into processes and their
            // dependencies.
            IEnumerable<IProcess> processes =
                ProcessResolver.ResolveProcessRecursive(param, tree, filenames, false);
            if (!processes.Any())
            {
                param.Log.ErrorCtx(LOG_CTX, "No processes resolved for input file list.  Aborting.");
                outputs = new List<IOutput>();
                build_time = new TimeSpan();
                return (false);
            }
            input.RawProcesses.AddRange(processes);

            return (Build(ref input, out outputs, out build_time));
        }

        /// <summary>
        /// Clean; internal method with lock then execute.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="input"></param>
        /// <param name="clean_time"></param>
        /// <returns></returns>
        private bool CleanImpl(IUniversalLog log, IInput input, out TimeSpan clean_time)
        {
            bool result = true;
            Stopwatch timer = new Stopwatch();
            IEngineParameters param = new EngineParameters(Branch, Flags, this.EngineDelegate, input.Types, 
                                                            log, Platforms);

            Clean(param, input.PrebuiltProcesses);

            timer.Stop();
            clean_time = timer.Elapsed;
            return (result);
        }

        /// <summary>
        /// Clean the processes against the passed-in List of files (FilesystemNodes).
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        private bool Clean(IEngineParameters param, IEnumerable<IProcess> processes)
        {
            bool result = true;
            param.Log.MessageCtx(LOG_CTX, "Cleaning process output.");
            foreach (IProcess process in processes)
            {
                IProcessor processor = this.Processors.GetProcessor(process.ProcessorClassName);
                // A process whose processor is missing is logged and skipped. The clean still
                // reports success.
                if (null == processor)
                {
                    param.Log.ErrorCtx(LOG_CTX, "Failed to get IProcessor '{0}'.", process.ProcessorClassName);
                    continue;
                }
                processor.Clean(param, process);
            }
            return (result);
        }
        #endregion // Clean Implementation

        #region Private Build Methods

        /// <summary>
        /// Wait for a Mutex to become available.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="m"></param>
        private void WaitForMutex(IUniversalLog log, Mutex m)
        {
            try
            {
                // The wait polls every MUTEX_TIMEOUT (1500 ms) and logs each time it fails, so a
                // blocked build stays visibly alive.
                while (!m.WaitOne(TimeSpan.FromMilliseconds(Engine2.MUTEX_TIMEOUT)))
                {
                    log.Message("Waiting for Engine lock.  Do you have another build running?");
                }
            }
            catch (AbandonedMutexException)
            {   // Act like we aquired; no harm done.    
            }
            log.Message("Acquired Engine lock.");
        }

        /// <summary>
        /// Does this Process need to be built?
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private bool BuildRequired(IEngineParameters param, IProcess process, IDictionary<IProcess, ICollection<IProcess>> recursiveDependencies)
        {
            // The order of these checks matters. A forced or Always rebuild wins even over
            // BuildInvalid, and a BuildInvalid process is never rebuilt otherwise.
            if (process.Rebuild == RebuildType.Always ||
                this.Flags.HasFlag(EngineFlags.ForceIncredibuildRebuild))
            {
                return (true);
            }
            if (process.State == ProcessState.BuildInvalid)
            {
                return (false);
            }

            // A cached answer is returned as is, so each process is evaluated at most once per
            // build. The cache is cleared at the start of each public Build call.
            if (this.ContentObjectCacheManager.HasProcessBuildEntry(process))
            {
                return this.ContentObjectCacheManager.ReadProcessBuildEntry(process);
            }
            else
            {
                // Set the cache value to false so we don't get stuck in a recursive loop.
                this.ContentObjectCacheManager.ModifyProcessBuildEntry(process, false);
            }

            IEnumerable<bool> outputsExist = 
                process.Outputs.OfType<IFilesystemNode>().Select(
                    f => f.Exists());
            IEnumerable<bool> dirsAreEmpty =
                process.Outputs.OfType<Content.Directory>().Select(
                    d => !d.EvaluateInputs().Any());
            // A build is needed if any file output is missing or any directory output has no
            // contents. Timestamps are not compared in that case.
            if (outputsExist.Any(v => v == false) || dirsAreEmpty.Any(v => v == true))
            { 
                // If the outputs don't exist then we need to build
                List<string> outputFiles;
                List<string> emptyDirs;
                if (param.Flags.HasFlag(EngineFlags.Diagnostics))
                {
                    outputFiles =
                        process.Outputs.OfType<IFilesystemNode>().Where(
                            f => !f.Exists()).Select(
                            f => f.AbsolutePath).ToList();
                    if (outputFiles.Any())
                    {
                        param.Log.DebugCtx(LOG_CTX, "{0} process outputs don't exist:", outputFiles.Count);
                        foreach (String outputFile in outputFiles)
                        {
                            param.Log.DebugCtx(LOG_CTX, "\tFile: {0}.", outputFile);
                        }
                    }
                    emptyDirs =
                        process.Outputs.OfType<Content.Directory>().Where(
                            d => !d.EvaluateInputs().Any()).Select(
                            d => d.AbsolutePath).ToList();
                    if (emptyDirs.Any())
                    {
                        param.Log.DebugCtx(LOG_CTX, "{0} process outputs are empty directores:", emptyDirs.Count);
                        foreach (String emptyDir in emptyDirs)
                        {
                            param.Log.DebugCtx(LOG_CTX, "\tDirectory: {0}.", emptyDir);
                        }
                    }
                }
                this.ContentObjectCacheManager.ModifyProcessBuildEntry(process, true);
                return true;
            }

            List<IContentNode> nodes = new List<IContentNode>();
            IEnumerable<IFilesystemNode> outputs = process.Outputs.OfType<IFilesystemNode>();

            foreach (IFilesystemNode output in outputs)
            {
                // We don't want to calculate the output modifed time multiple times
                // so we use the caching system to grab the modified times for the
                // pairs.
                m_swContentModifiedTimeAccess.Start();

                // Modified times are read once into the cache and reused across outputs and
                // processes. This matters for files whose timestamps are costly to read.
                this.ContentObjectCacheManager.CacheNodeModifiedTimeEntry(output, false);
                this.ContentObjectCacheManager.CacheNodeModifiedTimeEntry(process.Inputs, false);
                this.ContentObjectCacheManager.CacheNodeModifiedTimeEntry(process.AdditionalDependentContent, false);

                DateTime outputModTime = this.ContentObjectCacheManager.ReadNodeModifiedTimeEntry(output);

                IEnumerable<IFilesystemNode> inputFiles =
                    process.Inputs.OfType<IFilesystemNode>().Where(
                    f =>
                    {
                        DateTime inputModTime = this.ContentObjectCacheManager.ReadNodeModifiedTimeEntry(f);
                        // Inputs are compared against each output in turn. One input newer than
                        // any single output is enough to require a build.
                        return inputModTime.IsLaterThan(outputModTime);
                    });
                nodes.AddRange(inputFiles);

                IEnumerable<IFilesystemNode> inputAdditionalFiles =
                    process.AdditionalDependentContent.OfType<IFilesystemNode>().Where(
                    f =>
                    {
                        DateTime inputModTime = this.ContentObjectCacheManager.ReadNodeModifiedTimeEntry(f);
                        return inputModTime.IsLaterThan(outputModTime);
                    });
                nodes.AddRange(inputAdditionalFiles);

                m_swContentModifiedTimeAccess.Stop();

                if (param.Flags.HasFlag(EngineFlags.Diagnostics) && (nodes.Count > 0))
                {
                    // The count logged here is for the current output's inputs only, while the
                    // list that follows holds every stale node gathered so far.
                    param.Log.DebugCtx(LOG_CTX, "{0} process inputs are more recent:", inputFiles.Count());
                    foreach (IFilesystemNode node in nodes)
                    {
                        param.Log.DebugCtx(LOG_CTX, "\tFile: {0}.", node.AbsolutePath);
                    }
                }
            }
            if (nodes.Count > 0)
            {
                this.ContentObjectCacheManager.ModifyProcessBuildEntry(process, true);
                return true;
            }

            IEnumerable<IProcess> dependencies = null;
            if (recursiveDependencies.ContainsKey(process))
            {
                dependencies = recursiveDependencies[process];
            }
            else
            {
                // If dependency information is not available we will calculate the dependencies.
                // This typically happens if TCS is genrating output that wasn't defined in a
                // previous ToolsPreBuild step.
                param.Log.MessageCtx(LOG_CTX, "Process has no dependency information; precalculated dependencies incomplete.  Dependencies will be calculated.");
                // This fallback walks every dependency, unlike SetupXGETaskDependencies, which
                // limits the walk to OnlyBuildRequired.
                dependencies = DependencyWalker.DependsOn(process);
            }

            // A process needs building if any of its dependencies does. The walk stops at the
            // first dependency that needs building.
            foreach (IProcess p in dependencies)
            {
                if (!ContentObjectCacheManager.HasProcessBuildEntry(p))
                {
                    bool required = BuildRequired(param, p, recursiveDependencies);
                    ContentObjectCacheManager.ModifyProcessBuildEntry(p, required);
                }

                if (this.ContentObjectCacheManager.ReadProcessBuildEntry(p))
                {
                    ContentObjectCacheManager.ModifyProcessBuildEntry(process, true);
                    break;
                }
            }
            
            return this.ContentObjectCacheManager.ReadProcessBuildEntry(process);
        }

        private void CalculateProcessDependencies(IEnumerable<IProcess> processes,
            IDictionary<IProcess, ICollection<IProcess>> immediate)
        {
            if (null == immediate)
            {
                throw (new ArgumentNullException("immediate"));
            }

            // Dependency walks run in parallel. Dictionary is not thread-safe, so every read and
            // write of it happens under the lock.
            Parallel.ForEach(processes, process =>
            {
                IEnumerable<IProcess> depends =
                    DependencyWalker.DependsOn(process,
                        DependencyTrackMode.OnlyBuildRequired);
                lock (immediate)
                {
                    // A process that appears twice in the input has both walks appended to one
                    // list, which can leave duplicate entries.
                    if (immediate.ContainsKey(process))
                        immediate[process].AddRange(depends);
                    else
                        immediate.Add(process, new List<IProcess>(depends));
                }
            });
        }
        #endregion // Private Methods
        
        #region Perforce

        /// <summary>
        /// Sync the specified dependencies from Perforce.
        /// </summary>
        /// <param name="syncDependencies"></param>
        /// <returns></returns>
        private bool SyncDependencies(IEngineParameters param, IDictionary<IProcess, IEnumerable<IContentNode>> syncDependencies)
        {
            param.Log.ProfileCtx(LOG_CTX, "Syncing dependencies for {0} processes.", syncDependencies.Count().ToString());
            P4 p4 = param.Branch.Project.SCMConnect();
            // A null connection is treated as a successful sync, with only a warning logged.
            if (null == p4)
            {   // Should only be null if P4 has been disabled in Tools Installer.
                param.Log.WarningCtx(LOG_CTX, "Version control disabled in Tools Installer. See https://wiki.example/index.php/Asset_Pipeline_Common_Errors#Version_control_disabled_in_Tools_Installer for more information.\nThis can lead to errors later on.");
                return true;
            }
            bool result = SyncDependencies(param, p4, syncDependencies);
            p4.Disconnect();
            return (result);
        }

        /// <summary>
        /// Sync the files of the dependencies (a directory's files through its wildcard) on a connection.
        /// </summary>
        private bool SyncDependencies(IEngineParameters param, P4 p4, IDictionary<IProcess, IEnumerable<IContentNode>> syncDependencies)
        {
            IEnumerable<String> filenames = syncDependencies.Values.SelectMany(nodes => nodes).Select(node =>
                node is Content.Directory ? Path.Combine((node as Content.Directory).AbsolutePath,
                    ((node as Content.Directory).Recursive ? "..." : String.Empty) + (node as Content.Directory).Wildcard) :
                (node as IFilesystemNode)?.AbsolutePath).Where(f => null != f).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            return (TrySyncPerforceFiles(param, p4, filenames));
        }

        private void SyncPerforceFiles(ITaskContext context, IProgress<TaskProgress> progress,
            P4 p4, IEnumerable<String> depotFilenames, out List<P4RecordSet> recordSets)
        {
            double currentProgress = 0.0;
            
            // We now group the files by change list.  If there are more than 100 (Perforce limit)
            // grouped by the file group number then we sync the files at each changelist.
            var fileGroups = depotFilenames.Select((filename, i) => new { Value = filename, Index = i })
                .GroupBy(item => item.Index / this._syncProgressFileGroupSize,
                item => item.Value);

            P4RecordSet changes = p4.Run("changes", false, "-m", "1", "-s", "submitted");
            // Every group is synced at this one submitted changelist. The workspace therefore ends
            // up at a single consistent snapshot, even if changes are submitted while the groups
            // are being synced.
            int changelist = int.Parse(changes.Records[0]["change"]);

            // Perform a sync on all the elements, one at a time
            double increment = 1.0 / (double)fileGroups.Count();
            List<P4RecordSet> records = new List<P4RecordSet>();
            fileGroups.ForEachWithIndex((files, index) =>
            {
                IEnumerable<String> filesWithChanges =
                        files.Select(file => file = file + "@" + changelist.ToString());

                P4RecordSet record = p4.Run("sync", false, filesWithChanges.ToArray());
                currentProgress += increment;
                progress.Report(new TaskProgress(currentProgress,
                    String.Format("Syncing {0} files...", depotFilenames.Count())));
                records.Add(record);
            }); 

            recordSets = records;
            progress.Report(new TaskProgress(1.0, "Syncing completed."));
            context.ReturnValue = true;
        }

        private bool TrySyncPerforceFiles(IEngineParameters param, P4 p4, IEnumerable<String> depotFilenames)
        {
            bool result = true;
            if (!depotFilenames.Any())
                return (true);

            try
            {
                List<String> filenames = new List<String>();
                // The "-n" flag previews the sync without changing the workspace. Each returned
                // record with a "depotFile" field is a file that is out of date.
                filenames.Add("-n");
                filenames.AddRange(depotFilenames);

                P4RecordSet recordSet = p4.Run("sync", false, filenames.ToArray());

                List<String> oldDepotFilenames = recordSet.Records.Where(
                    record => record.Fields.ContainsKey("depotFile")).Select(
                    record => record.Fields["depotFile"]).ToList();
                
                int oldDepotFilenamesLength = oldDepotFilenames.Count;
                param.Log.MessageCtx(LOG_CTX, "Syncing {0} out-of-date dependencies from Perforce.", oldDepotFilenamesLength);
                if (oldDepotFilenamesLength > 0)
                {
                    param.Log.MessageCtx(LOG_CTX,
                        "Syncing {0}, ...", String.Join(", ", oldDepotFilenames.Take(Math.Min(oldDepotFilenamesLength, 5))));

                    List<String> errors = new List<String>();
                    P4RecordSet syncRecordSets = null;
            
                    // If the user wants the progress bar we will use that.
                    if (param.Flags.HasFlag(EngineFlags.Interactive) && this._enableSyncProgress && 
                        oldDepotFilenamesLength > this._syncProgressThreshold)
                    {
                        List<P4RecordSet> recordSets = new List<P4RecordSet>();
                        ProgressBox.Show("Syncing...", (context, progress) => 
                        {
                            // The progress box runs the sync and fills recordSets. The errors are
                            // collected only after Show returns.
                            this.SyncPerforceFiles(context, progress, p4, oldDepotFilenames, out recordSets);
                        });
                        recordSets.ForEach(rs => errors.AddRange(rs.Errors));
                    }
                    else
                    {
                        syncRecordSets = p4.Run("sync", false, oldDepotFilenames.ToArray());
                        errors.AddRange(syncRecordSets.Errors);
                    }

                    // Let's Force-sync; but ask the user first (if an interactive build).
                    if ((errors.Any()) && param.Flags.HasFlag(EngineFlags.Interactive))
                    {
                        param.Log.MessageCtx(LOG_CTX, "Prompting for optional force-sync of {0} files.", errors.Count());
                        MessageBoxResult mbr = Services.MessageBox.Show("Perforce errors syncing {0} files.  Would you like to force-sync?\n\n{1}, ...",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, 20, errors.Count(),
                            String.Join("\n", errors.Take(Math.Min(errors.Count(), 5))));
                        if (MessageBoxResult.Yes == mbr)
                        {
                            List<String> syncFilenames = new List<string>();
                            syncFilenames.Add(@"-f");
                            syncFilenames.AddRange(oldDepotFilenames);
                            syncRecordSets = p4.Run("sync", false, syncFilenames.ToArray());
                        }
                        
                        // syncRecordSets is still null when the progress-bar path was taken and no
                        // force-sync ran. In that case the earlier errors are not reported as
                        // errors here.
                        if (null != syncRecordSets && syncRecordSets.Errors.Any())
                        {
                            param.Log.ErrorCtx(LOG_CTX, "{0} errors syncing dependencies from Perforce:",
                                syncRecordSets.Errors.Count());
                            syncRecordSets.Errors.ForEachWithIndex((s, i) =>
                                param.Log.ErrorCtx(LOG_CTX, "\t{0}: {1}", (i + 1), s));
                            result = false;
                        }
                    }
                }

                // Check whether any files are still out-of-date.
                recordSet = p4.Run("sync", false, filenames.ToArray());
                oldDepotFilenames = recordSet.Records.Where(
                    record => record.Fields.ContainsKey("depotFile")).Select(
                    record => record.Fields["depotFile"]).ToList();
                if (oldDepotFilenames.Any())
                {
                    param.Log.WarningCtx(LOG_CTX, "{0} files still out-of-date!",
                        oldDepotFilenames.Count());
                }
            }
            catch (P4APIExceptions ex)
            {
                param.Log.ToolExceptionCtx(LOG_CTX, ex, "Perforce exception");
                result = false;
            }
            catch (Exception ex)
            {
                param.Log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled exception");
                result = false;
            }
            return (result);
        }

        #endregion // Perforce

        #region Private Build Helper Methods
        /// <summary>
        /// Load the Engine parameters, if it exists.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="branch"></param>
        private void LoadParameters(IUniversalLog log, IBranch branch)
        {
            string filename = Path.Combine(branch.Project.Config.ToolsConfigDirectory,
                "processors", "LORVIVIO.Pipeline.Engine.meta");
            if (!System.IO.File.Exists(filename))
            {
                this._parameters = new ParameterDictionary();
                return;
            }

            log.MessageCtx(filename, "Loading parCodeGen parameters from '{0}'.", filename);
            try
            {
                ParameterDictionary pd = ParameterDictionary.Load(filename);
                // A null load result falls back to an empty dictionary, so later parameter reads
                // never see a null.
                if (null == pd)
                    this._parameters = new ParameterDictionary();
                else
                    this._parameters = pd;

                // Bit of a hack reading this value as we currently don't have
                // access to processors defaults.
                this._enableSyncProgress = this._parameters.GetParameter("Enable Sync Progress Bar", false);
                // These keep the field defaults of 100 when the file omits the values. If the file
                // is missing, all three keep their initial values.
                this._syncProgressThreshold = this._parameters.GetParameter("Sync Progress Threshold", 100);
                this._syncProgressFileGroupSize = this._parameters.GetParameter("Sync Progress File Group Size", 100);
            }
            catch (NotSupportedException)
            {
                log.ErrorCtx(filename, "Parameter load failed.  Invalid file: '{0}'.", filename);
            }
        }

        /// <summary>
        /// Setup Xoreax XGE Task dependencies.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="tasks"></param>
        /// <param name="immediateDependencies"></param>
        private void SetupXGETaskDependencies(IEngineParameters param, IEnumerable<IProcess> processes,
            IEnumerable<ITask> tasks, IDictionary<IProcess, ICollection<IProcess>> immediateDependencies)
        {
            foreach (IProcess process in processes.Where(d => d.State != ProcessState.BuildInvalid))
            {
                ITaskJob processTask;
                if (process.HasParameter(ProcessXGE_Task))
                {
                    processTask = (ITaskJob)process.GetParameter(Constants.ProcessXGE_Task, null);
                    if (null == processTask)
                    {
                        param.Log.Warning("Process for Processor: {0} contains an invalid XGE Task parameter: {1}.", process.ProcessorClassName, Constants.ProcessXGE_Task);
                        continue;
                    }
                }
                else
                {
                    param.Log.Warning("Process for Processor: {0} does not contain XGE Task parameter: {1}.", process.ProcessorClassName, Constants.ProcessXGE_Task);
                    continue;
                }

                IEnumerable<IProcess> depends = null;
                if (immediateDependencies.ContainsKey(process))
                {
                    depends = immediateDependencies[process];
                }
                else
                {
                    // If dependency information is not available we will calculate the dependencies.
                    // This typically happens if TCS is genrating output that wasn't defined in a
                    // previous ToolsPreBuild step.
                    param.Log.MessageCtx(LOG_CTX, "Process has no dependency information; precalculated dependencies incomplete.  Dependencies will be calculated.");
                    depends = DependencyWalker.DependsOn(process, DependencyTrackMode.OnlyBuildRequired);
                }

                foreach (IProcess depend in depends.Where(d => d.State != ProcessState.BuildInvalid))
                {
                    // Built dependencies and those that BuildRequired rejects get no XGE edge,
                    // because their task does not run in this build.
                    if (depend.State == ProcessState.Built)
                        continue; // No need to depend on that which is built.
                    else if (!BuildRequired(param, depend, immediateDependencies))
                    {
                        continue;
                    }
                    
                    if (!depend.HasParameter(ProcessXGE_Task))
                    {
                        param.Log.Warning("Process for Processor: {0} does not contain XGE Task parameter: {1}.", depend.ProcessorClassName, Constants.ProcessXGE_Task);
                        continue;
                    }
                    ITaskJob dependTask = 
                        (ITaskJob)depend.GetParameter(Constants.ProcessXGE_Task, null);
                    processTask.Dependencies.Add(dependTask);
                }
            }
        }

        /// <summary>
        /// Touch process outputs that are not newer than their inputs, in process
        /// execution order, so XGE sees a consistent build ordering.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="recursiveDependencies"></param>
        private void TouchDependentOutputsForXGE(IEngineParameters param, IEnumerable<IProcess> processes,
            IDictionary<IProcess, ICollection<IProcess>> recursiveDependencies)
        {
            param.Log.ProfileCtx(LOG_CTX, "Touching process outputs for XGE consistency.");
            List<IProcess> sortedProcesses = new List<IProcess>(processes);
            param.Log.ProfileCtx(LOG_CTX, "Sorting processes.");
            // Processes are touched in execution order. Otherwise a dependent's output could be
            // touched to a time earlier than an input that has just been touched.
            sortedProcesses.Sort(new ProcessExecOrderComparer(recursiveDependencies));
            param.Log.ProfileEnd();

            foreach (IProcess process in sortedProcesses)
            {
                // Find the most recent input timestamp.
                DateTime latestInputTime = DateTime.MinValue;
                foreach (IContentNode input in process.Inputs)
                {
                    IFilesystemNode inputFile = input as IFilesystemNode;
                    if (null == inputFile)
                        continue;

                    DateTime inputTime = inputFile.GetModifiedTimestamp();
                    if (inputTime.IsLaterThan(latestInputTime))
                        latestInputTime = inputTime;
                }

                // Any output not newer than that gets moved just past it.
                DateTime touchTime = latestInputTime + TimeSpan.FromMilliseconds(1.0);
                foreach (IContentNode output in process.Outputs)
                {
                    IFilesystemNode outputFile = output as IFilesystemNode;
                    if (null == outputFile)
                        continue;

                    DateTime outputTime = outputFile.GetModifiedTimestamp();
                    // Outputs with a timestamp equal to the newest input are touched as well,
                    // because an equal time does not count as newer.
                    if (outputTime.IsEarlierThan(latestInputTime) || outputTime.Equals(latestInputTime))
                        outputFile.SetModifiedTimestamp(touchTime);
                }
            }
            param.Log.ProfileEnd();
        }
        #endregion // Private Build Helper Methods
        
        #region Private Log Methods
        /// <summary>
        /// Print out the total filesize of the given nodes to the log.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private void CalculateAndPrintTotalFilesize(
            IEngineParameters param, IList<IContentNode> nodes, String message)
        {
            long bytes = 0;
            foreach (IContentNode node in nodes)
            {
                // Only filesystem nodes add bytes, but the count shown in brackets includes every
                // node.
                if (node is IFilesystemNode)
                    bytes += (node as IFilesystemNode).GetSize();
            }
            DataSize fs = new DataSize(bytes);
            param.Log.MessageCtx(LOG_CTX, "{0} {1} [{2}]", message, fs.ToString(), nodes.Count);
        }

        /// <summary>
        /// Parse an XGE log file for the given processes.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processes"></param>
        /// <param name="tasks"></param>
        /// <param name="logfile"></param>
        /// <param name="erroredProcesses"></param>
        private void ParseXGELog(IEngineParameters param, IEnumerable<IProcess> processes,
            IEnumerable<ITask> tasks, String logfile, 
            ref ICollection<IProcess> erroredProcesses)
        {
            param.Log.ProfileCtx(LOG_CTX, "Parsing: {0}.", logfile);

            try
            {
                if (System.IO.File.Exists(logfile))
                {
                    Dictionary<String, List<IProcess>> taskToProcessMap =
                        new Dictionary<String, List<IProcess>>();
                    foreach (IProcess p in processes)
                    {
                        // Processes without a task name are all grouped under the empty-string
                        // key. Only the first process of each name is matched to log output.
                        String xgeTaskName = p.GetParameter<String>(Constants.ProcessXGE_TaskName, String.Empty);
                        if (!taskToProcessMap.ContainsKey(xgeTaskName))
                            taskToProcessMap.Add(xgeTaskName, new List<IProcess>());
                        taskToProcessMap[xgeTaskName].Add(p);
                    }

                    // Log read buffer size.
                    int bufferSize = 1024 * 1024;
                    List<String> buffer = new List<String>();
                    using (FileStream fs = System.IO.File.Open(logfile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (BufferedStream bs = new BufferedStream(fs, bufferSize))
                    using (StreamReader sr = new StreamReader(bs))
                    {
                        String currentTaskName = String.Empty, line = String.Empty;
                        IProcessor currentProcessor = null;
                        IProcess currentProcess = null;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Log format rule: a "task:" line names the task whose output follows,
                            // and a line starting with "| " ends that task's block. Only lines
                            // seen while a processor is current are buffered.
                            if (line.ToLower().StartsWith(@"task:"))
                            {
                                Match m = Engine2.REGEX_TASK_NAME_CONTEXT.Match(line);
                                if (m.Success)
                                {
                                    currentTaskName = m.Groups["taskname"].Value;
                                    if (taskToProcessMap.ContainsKey(currentTaskName))
                                        currentProcess = taskToProcessMap[currentTaskName].FirstOrDefault();
                                    if (null == currentProcess)
                                        continue; // Oops
                                    currentProcessor = this.Processors.GetProcessor(currentProcess.ProcessorClassName);
                                    continue;
                                }
                            }
                            else if (line.ToLower().StartsWith(@"| "))
                            {   // text always begins with "| "
                                // A failed ParseLog marks only the first process that shares the
                                // task name as errored.
                                if (null != currentProcessor && buffer.Count > 0)
                                {
                                    // If we have processed some processes so far and a new task is
                                    // starting then parse them up now.
                                    param.Log.MessageCtx(LOG_CTX, "Parsing XGE task output: {0}",
                                        currentTaskName);
                                    if (!currentProcessor.ParseLog(param, buffer))
                                    {
                                        if (null != currentProcess)
                                            erroredProcesses.Add(currentProcess);
                                    }
                                }
                                buffer.Clear();
                                currentTaskName = String.Empty;
                                currentProcessor = null;
                                continue;
                            }

                            if (line.ToLower().StartsWith(@"error executing"))
                            {   
                                param.Log.ErrorCtx(LOG_CTX, line);
                            }
                            if (null != currentProcessor)
                                buffer.Add(line);
                        }

                        // At the end of the log there might be some that we need to parse
                        if (null != currentProcessor && buffer.Count > 0)
                        {
                            param.Log.MessageCtx(LOG_CTX, "Parsing XGE task output: {0}",
                                currentTaskName);
                            // The result of parsing the final block does not add to
                            // erroredProcesses.
                            currentProcessor.ParseLog(param, buffer);
                        }
                    } // using (FileStream/StreamReader)
                }
                else
                    param.Log.WarningCtx(LOG_CTX, "XGE log: {0} does not exist.", logfile);
            }
            catch (Exception ex)
            {
                param.Log.ToolExceptionCtx(LOG_CTX, ex, "Exception parsing XGE log: {0}.", logfile);
                // Cannot determine tasks/outputs...
            }
            finally
            {
                param.Log.ProfileEnd();
            }
        }

        /// <summary>
        /// Verify that the resultant processes from a prebuild step are sane.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processor"></param>
        /// <param name="prebuildProcesses"></param>
        /// <param name="resultantProcesses"></param>
        /// <returns></returns>
        private bool VerifyPrebuildResultantProcesses(IEngineParameters param,
            IProcessor processor, IEnumerable<IProcess> prebuildProcesses, 
            IEnumerable<IProcess> resultantProcesses)
        {
            bool result = true;

            // Validation.  Look for processes that have been passed into prebuild
            // and have been also returned with a state "Unbuilt".  This should never
            // happen.
            foreach (IProcess processItem in prebuildProcesses)
            {
                // A process passed in as UnBuilt and returned unchanged would be prebuilt again on
                // every round, so this is treated as an error.
                if (ProcessState.UnBuilt == processItem.State && 
                    resultantProcesses.Contains(processItem))
                {
                    param.Log.ErrorCtx(LOG_CTX, @"Processor {0} has input process and output process that did not change state.", processItem.ProcessorClassName);
                    result = false;
                }
            }

            if (!resultantProcesses.Any())
            {
                param.Log.MessageCtx(LOG_CTX, "No processes produced by prebuild for processor: '{0}'.", processor.Name);
            }

            // Only check for processes without inputs when none of the processes
            // are flagged to be created even if empty.
            IEnumerable<IProcess> forcedProcesses = resultantProcesses.Where(
                p => p.HasParameter(Constants.Force_Create_If_Empty));
            if (!forcedProcesses.Any())
            {
                IEnumerable<IProcess> noInputs = resultantProcesses.Where(
                    p => !p.Inputs.Any());
                if (noInputs.Any())
                {
                    param.Log.ErrorCtx(LOG_CTX, "Processes produced by prebuild for processor: '{0}' have no inputs.", processor.Name);
                    result = false;
                }
            }
            return (result);
        }
        #endregion // Private Log Methods

        #region Constants
        private static readonly string LOG_CTX = "Engine2";
        /// <summary>
        /// The "Global\" prefix places the mutex in the machine-wide namespace. This lets builds
        /// from any session on the machine exclude each other.
        /// </summary>
        private static readonly string MUTEX_NAME = "Global\\LORVIVIO_AP3_ENGINE";
        private static readonly string TASK_NAME_CONTEXT = @"TASK: (?<taskname>[A-Z_0-9\[\]\(\)]*)";
        #endregion // Constants
    }

} // LORVIVIO.Pipeline.Engine namespace
