using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Services
{
    /// <summary>
    /// Builds the XGE tasks of pipeline processes. Task names carry a running number so they
    /// stay unique within an XGE project.
    /// </summary>
    public static partial class XGEUtil
    {
        #region Member Data
        private static int s_taskCounter = 0;
        #endregion // Member Data

        #region Controller Methods
        /// <summary>
        /// Restart the task numbering (for a new XGE project).
        /// </summary>
        public static void ResetTaskCounter()
        {
            Interlocked.Exchange(ref s_taskCounter, 0);
        }

        /// <summary>
        /// Task that extracts the process's input archive(s) into its output: the tool is
        /// given the input paths then the output path ("input.zip [...] output").
        /// </summary>
        public static ITask GetExtractTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool)
        {
            List<String> inputs = process.Inputs.OfType<IFilesystemNode>().Select(n => env.Subst(n.AbsolutePath)).ToList();
            List<String> outputs = process.Outputs.OfType<IFilesystemNode>().Select(n => env.Subst(n.AbsolutePath)).ToList();
            if (0 == inputs.Count || 0 == outputs.Count)
                log.WarningCtx("XGE", "Extraction process has {0} input(s) and {1} output(s).", inputs.Count, outputs.Count);

            int number = Interlocked.Increment(ref s_taskCounter);
            TaskJob task = new TaskJob(String.Format("Asset_Extraction_{0}", number));
            task.Caption = String.Format("Asset Extraction {0}", number);
            task.Tool = tool;
            task.InputFiles.AddRange(inputs);
            task.OutputFiles.AddRange(outputs);
            task.Parameters = String.Join(" ", inputs.Concat(outputs.Take(1)).Select(p => String.Format("\"{0}\"", p)));
            process.SetParameter(Constants.ProcessXGE_TaskName, task.Name);
            process.SetParameter(Constants.ProcessXGE_Task, task);
            return (task);
        }
        #endregion // Controller Methods
    }
} // LORVIVIO.Pipeline.Services namespace
