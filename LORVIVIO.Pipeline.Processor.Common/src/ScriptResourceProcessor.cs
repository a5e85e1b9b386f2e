/*
 * Turns script inputs into per-platform compile processes and, outside preview builds, one RPF
 * packaging process per target, then emits XGE tasks that run the script resource compiler.
 * Prebuild checks the incoming process, collects its files and, for each enabled target, creates
 * one compile process per file plus an RPF process that takes all of that target's compiled
 * outputs, while the incoming process itself is disabled. Prepare then walks the processes it is
 * given, picks one of two compiler tools by platform, and stores each task on its process's
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Interop.Incredibuild.XGE;
using File = LORVIVIO.Pipeline.Content.File;
using Directory = LORVIVIO.Pipeline.Content.Directory;

namespace LORVIVIO.Pipeline.Processor.Common
{

    /// <summary>
    /// Script resource processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    internal class ScriptResourceProcessor : ProcessorBase,
        IProcessor, IHasParameters
    {
        #region Constants
        private static readonly String _description = "Script Processor";
        #endregion // Constants

        #region Constructor(s)
        public ScriptResourceProcessor()
            : base(_description)
        {
        }
        #endregion // Constructor(s)

        #region IProcessor Interface Methods
        
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            // On a failed check both out parameters get empty arrays and false is returned, so
            // nothing is scheduled; VerifyProcess has already logged the reasons.
            if (!VerifyProcess(param, process))
            {
                syncDependencies = new IContentNode[] { };
                resultantProcesses = new IProcess[] { };
                return (false);
            }

            // A set, so a file given directly and also found under an input directory is compiled
            // only once per target.
            ISet<IContentNode> inputFiles = new HashSet<IContentNode>();
            foreach (IContentNode input in process.Inputs)
            {
                if (input is File)
                {
                    inputFiles.Add(input);
                }
                else if (input is Directory)
                {
                    Directory inputDirectory = (Directory)input;
                    // Directories are expanded, and only File nodes whose extension equals ".sco"
                    // exactly (a case-sensitive comparison) are kept; files given directly are
                    // kept whatever their extension.
                    inputFiles.AddRange(inputDirectory.EvaluateInputs().
                        OfType<File>().Where(f => f.Extension.Equals(".sco")));
                }
            }

            IEnumerable<ITarget> enabled = PlatformProcessBuilder.GetEnabledTargets(param);
            ICollection<IProcess> convertProcesses = new List<IProcess>();
            // Disabled because its work is carried by the processes returned from this method.
            process.State = ProcessState.Disabled;

            foreach (ITarget target in enabled)
            {
                // Joins the $(cache), script, $(branch), resources and platform-name segments; the
                // tokens are left unresolved in the path here.
                String satCachePath = Path.Combine("$(cache)", "script", "$(branch)", "resources", target.Platform.ToString());
                ICollection<IContentNode> converted = new List<IContentNode>();
                foreach (IContentNode inputNode in inputFiles)
                {
                    File input = (File)inputNode;
                    string convertedInputFilename = Path.GetFileName(input.AbsolutePath);
                    // Only the bare file name goes through platform conversion; the directory is
                    // chosen below.
                    convertedInputFilename = PlatformPathConversion.ConvertFilenameToPlatform(target, convertedInputFilename, false);
                    string outputPath = String.Empty;
                    // Preview builds write compiled files straight into the branch preview folder,
                    // otherwise into the per-platform cache folder that feeds the RPF.
                    if (param.Flags.HasFlag(EngineFlags.Preview))
                        outputPath = Path.Combine(param.Branch.Preview, convertedInputFilename);
                    else
                        outputPath = Path.Combine(satCachePath, convertedInputFilename);
                    IContentNode convertOutput = owner.CreateAsset(outputPath, target.Platform);
                    converted.Add(convertOutput);

                    // Each compile process is owned by this processor, maps one input to one
                    // output, and is set to Prebuilt.
                    ProcessBuilder convertPb = new ProcessBuilder(this, owner);
                    convertPb.Inputs.Add(input);
                    convertPb.Outputs.Add(convertOutput);
                    IProcess convertProcess = convertPb.ToProcess();
                    convertProcess.State = ProcessState.Prebuilt;
                    convertProcesses.Add(convertProcess);
                }

                // Preview mode skips packaging, so no RPF process is made for any target.
                if (!param.Flags.HasFlag(EngineFlags.Preview))
                {
                    // The RPF processor is looked up by name in the collection and receives every
                    // compiled file for this target as input.
                    ProcessBuilder pb = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Platform.RpfCreateProcessor", processors, owner);
                    pb.Inputs.AddRange(converted);
                    Asset rpfAsset = (Asset)process.Outputs.First();
                    // The first output of the incoming process is the RPF path; the target's
                    // environment substitutes its tokens and GetFullPath makes it absolute, giving
                    // one RPF per target.
                    String rpfOutput = Path.GetFullPath(target.Environment.Subst(rpfAsset.AbsolutePath));
                    IContentNode rpfOutputAsset = owner.CreateAsset(rpfOutput, target.Platform);
                    pb.Outputs.Add(rpfOutputAsset);
                    IProcess rpfProcess = pb.ToProcess();
                    convertProcesses.Add(rpfProcess);
                }
            }

            process.State = ProcessState.Disabled;
            syncDependencies = new List<IContentNode>();
            resultantProcesses = convertProcesses;
            return (true);
        }

        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            bool result = true;
            bool xgeAllowRemote = GetXGEAllowRemote(param, true);

            ITool scriptCompilerTool = XGEFactory.GetScriptTool(param.Branch, "Script Resource Compiler", XGEFactory.ScriptToolType.ScriptResourceCompiler, xgeAllowRemote);
            ITool scriptCompilerToolx64 = XGEFactory.GetScriptTool(param.Branch, "Script Resource Compiler (x64)", XGEFactory.ScriptToolType.ScriptResourceCompilerX64, xgeAllowRemote);
            // Counter shared across all processes so each task name is unique within this call,
            // even when a platform repeats.
            int i = 0;
            ITaskJobGroup scriptCompilerTaskJobGroup = new TaskGroup("Script Resourcing", null, null, null, null);
            foreach (IProcess process in processes)
            {
                // Each process needs at least one File input and one Asset output, since First
                // throws on an empty sequence; only the first of each is compiled.
                string inputFilePath = process.Inputs.OfType<File>().First().AbsolutePath;
                Asset output = process.Outputs.OfType<Asset>().First();
                string outputFilePath = output.AbsolutePath;

                string taskName = string.Format("Script Resource Compiler {0} [{1}]", i++, output.Platform);
                // E.g. the first task for a PS3 output is named "Script Resource Compiler 0
                // [PS3]", giving the id "Script_Resource_Compiler_0_[PS3]".
                string taskNameId = taskName.Replace(' ', '_');

                TaskJob scriptCompilerTask = new TaskJob(taskName);
                // Independent, PS3 and Xbox360 outputs use the x64 compiler tool; every other
                // platform uses the other tool.
                switch (output.Platform)
                {
                    case LORVIVIO.Platform.Platform.Independent:
                    case LORVIVIO.Platform.Platform.PS3:
                    case LORVIVIO.Platform.Platform.Xbox360:
                        scriptCompilerTask.Tool = scriptCompilerToolx64;
                        break;
                    default:
                        scriptCompilerTask.Tool = scriptCompilerTool;
                        break;
                }

                scriptCompilerTask.Caption = taskName;
                scriptCompilerTask.InputFiles.Add(inputFilePath);
                scriptCompilerTask.OutputFiles.Add(outputFilePath);
                scriptCompilerTask.SourceFile = inputFilePath;
                // The compiler gets the input and output paths as two space-separated, unquoted
                // arguments.
                scriptCompilerTask.Parameters = String.Format("{0} {1}", inputFilePath, outputFilePath);
                scriptCompilerTaskJobGroup.Tasks.Add(scriptCompilerTask);

                // Stores the task and its id on the process so later stages can find the XGE task
                // that belongs to it.
                process.Parameters.Add(Constants.ProcessXGE_Task, scriptCompilerTask);
                process.Parameters.Add(Constants.ProcessXGE_TaskName, taskNameId);
            }

            // Both tools are returned even if no task uses one of them, and every task sits in the
            // single group.
            tools = new ITool[] { scriptCompilerTool, scriptCompilerToolx64 };
            tasks = new ITask[] { scriptCompilerTaskJobGroup };
            // result is never set to false, so Prepare always reports success.
            return (result);
        }
        #endregion // IProcessor Interface Methods

        #region Private Methods
        /// <summary>
        /// Checks both rules and logs each failure before returning, so a process breaking both
        /// gets two errors.
        /// </summary>
        private bool VerifyProcess(IEngineParameters param, IProcess process)
        {
            bool result = true;
            // Any file or directory input passes; other node types don't count.
            if (!process.Inputs.OfType<IFilesystemNode>().Any())
            {
                param.Log.Error("ScriptResourceCompiler requires one or more input files/directories.");
                result = false;
            }

            // Only the first output is checked; an empty output list fails because FirstOrDefault
            // yields null, which is not an Asset.
            if (!(process.Outputs.FirstOrDefault() is Asset))
            {
                param.Log.Error("ScriptResourceCompiler requires a single RPF output.");
                result = false;
            }
            return (result);
        }
        #endregion // Private Methods
    } // ScriptResourceProcessor class
} // LORVIVIO.Pipeline.Processor.Common namespace
