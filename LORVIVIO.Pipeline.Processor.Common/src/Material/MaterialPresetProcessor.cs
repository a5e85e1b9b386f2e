using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;

namespace LORVIVIO.Pipeline.Processor.Material
{
    /// <summary>
    /// Material preset processor: converts the material presets (.mpo, .mpi) of a drawable's
    /// extracted folder (the input) into .sva files and packs the folder back into the drawable
    /// zip (the output), with the material preset converter program; the "ContainsSubDirectories"
    /// process parameter converts and packs each subfolder (a drawable dictionary's drawables).
    /// </summary>
    [ProcessorFlags(ProcessorFlags.None)]
    [Export(typeof(IProcessor))]
    public class MaterialPresetProcessor : ProcessorBase
    {
        #region Constants
        private static readonly String DESCRIPTION = "Material Preset Processor";
        private static readonly String LOG_CTX = "Material Preset";
        private static readonly String PARAM_SUBDIRECTORIES = "ContainsSubDirectories";
        #endregion // Constants

        #region Member Data
        private static int s_taskCounter;
        #endregion // Member Data

        #region Constructor
        public MaterialPresetProcessor()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor

        #region IProcessor Interface Methods
        /// <summary>
        /// Nothing to expand: the process is marked Prebuilt and handed back.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            process.State = ProcessState.Prebuilt;
            resultantProcesses = new List<IProcess>() { process };
            syncDependencies = new List<IContentNode>();
            return (true);
        }

        /// <summary>
        /// One XGE task a process, running the converter on its input folder and output zip.
        /// </summary>
        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            LoadParameters(param);
            ITool tool = XGEFactory.GetMaterialTool(param.Log, param.Branch.Project.Config, DESCRIPTION,
                XGEFactory.MaterialToolType.MaterialPresetConverter, GetXGEAllowRemote(param, true));

            List<ITask> presetTasks = new List<ITask>();
            foreach (IProcess process in processes)
            {
                String input = param.Branch.Environment.Subst(process.Inputs.OfType<IFilesystemNode>().First().AbsolutePath);
                String output = param.Branch.Environment.Subst(process.Outputs.OfType<IFilesystemNode>().First().AbsolutePath);
                int number = Interlocked.Increment(ref s_taskCounter);
                String taskName = String.Format("Material_Preset_{0}", number);

                TaskJob task = new TaskJob(taskName);
                task.Caption = String.Format("{0} {1}", DESCRIPTION, number);
                task.Tool = tool;
                task.InputFiles.Add(input);
                task.OutputFiles.Add(output);
                task.Parameters = String.Format("--input \"{0}\" --output \"{1}\"{2}", input, output,
                    process.GetParameter(PARAM_SUBDIRECTORIES, false) ? " --subdirs" : String.Empty);
                process.SetParameter(Constants.ProcessXGE_TaskName, taskName);
                process.SetParameter(Constants.ProcessXGE_Task, task);
                presetTasks.Add(task);
            }
            tools = new List<ITool>() { tool };
            tasks = presetTasks;
            return (true);
        }

        /// <summary>
        /// Success when the converter's output holds no error line.
        /// </summary>
        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            bool errors;
            LogParsing.ParseConsoleLogOutput(param.Log, LOG_CTX, taskLogData, out errors);
            return (!errors);
        }
        #endregion // IProcessor Interface Methods
    }
} // LORVIVIO.Pipeline.Processor.Material namespace
