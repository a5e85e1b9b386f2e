/*
 * Expands one input directory into a make-network process for each file it contains. Each process
 * writes a .mrf path, mapped either into the branch's preview folder or from the export root to
 * the processed root. Outside preview mode, a further process created under the
 * StringTable.RpfCreateProcess name links every .mrf into the original process's single Asset
 * output. The original process is discarded and these new processes replace it, with the input
 * directory returned as the sync dependency. The per-file processes are owned by the
 * MakeNetworkProccessor found in the processor collection, and Prebuild fails if that processor is
 * absent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

using LORVIVIO.Base.Command;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Content;
using Content = LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Processor.Animation.Common;
using LORVIVIO.Pipeline.Processor.Animation.Networks.Resources;

namespace LORVIVIO.Pipeline.Processor.Animation.Networks
{

    /// <summary>
    /// Network Preprocesssor.
    /// </summary>
    [ProcessorFlags(ProcessorFlags.None)]
    [Export(typeof(IProcessor))]
    public class NetworkPreProcess : BaseAnimationProcessor
    {
        #region Constants

        /// <summary>
        /// Passed to the base constructor as this processor's description, and LOG_CTX tags every
        /// error logged here.
        /// </summary>
        private static readonly String DESCRIPTION = "Network pre-processor for a directory of .imvf files to a single .rpf file.";
        private static readonly String LOG_CTX = "Animation:NetworkPreProcess";

        #endregion // Constants

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        public NetworkPreProcess()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor

        #region Controller Methods

        /// <summary>
        /// Prepare the processes for processing.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process,
            IProcessorCollection processors, IContentTree owner,
            out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            // Input count is checked before input type, and output count before output type, so
            // the type checks always have a first node to inspect.
            if (!ValidateInputCount(param, process) ||
                !ValidateInputType(param, process))
            {
                syncDependencies = new List<IContentNode>();
                resultantProcesses = new List<IProcess>();
                return false;
            }

            if (!ValidateOutputCount(param, process) ||
                !ValidateOutputType(param, process))
            {
                syncDependencies = new List<IContentNode>();
                resultantProcesses = new List<IProcess>();
                return false;
            }

            // The cast cannot be null here because ValidateInputType already required a
            // Content.Directory. EvaluateInputs expands the directory into its content nodes.
            Content.Directory inputDir = (process.Inputs.First() as Content.Directory);
            IEnumerable<IContentNode> dirContent = inputDir.EvaluateInputs(); // Expand the directory
            ICollection<IProcess> outputProcesses = new List<IProcess>();

            // We need a list of files to depend on to build the RPF.
            IProcessor makeNetworkProcessor = processors.FirstOrDefault(p => p is MakeNetworkProccessor);
            // Without the make-network processor no per-file process can be built, so this fails
            // before any directory or file node is created.
            if (null == makeNetworkProcessor)
            {
                param.Log.ErrorCtx(LOG_CTX, StringTable.MissingProcessExport);
                syncDependencies = new List<IContentNode>();
                resultantProcesses = new List<IProcess>();
                return false;
            }

            // Create a process for each expanded file.
            List<IContentNode> rpfInputs = new List<IContentNode>();
            foreach (IContentNode input in dirContent)
            {
                // Expanded nodes that are not files are skipped, and they contribute nothing to
                // the link process.
                Content.File inputFile = (input as Content.File);
                if (null != inputFile)
                {
                    String outputMrfPath = inputFile.AbsolutePath;
                    // In preview mode only the file name is kept and placed in the branch's
                    // configured preview folder, which flattens subfolders, so
                    // "...\anim\sub\walk.ivmf" becomes "<preview>\walk.mrf". Otherwise, every
                    // occurrence of the export root is replaced with the processed root. If the
                    // export root does not appear in the path, the path is left unchanged and the
                    // .mrf sits beside its input.
                    if (param.Flags.HasFlag(EngineFlags.Preview))
                    {
                        // We're in preview mode adjust path accordingly. This maps everything to the
                        // temporary preview folder.
                        String filename = Path.GetFileName(outputMrfPath);
                        outputMrfPath = Path.Combine(param.Branch.Project.Config.CoreProject.Branches[param.Branch.Name].Preview,
                            filename);
                    }
                    else
                    {
                        // Map the export path to the processed path.
                        outputMrfPath = outputMrfPath.Replace(param.Branch.Export, param.Branch.Processed);
                    }

                    // Set the extension to MRF
                    outputMrfPath = Path.ChangeExtension(outputMrfPath, ".mrf");

                    // Ensure the directory exists.
                    String outputDir = Path.GetDirectoryName(outputMrfPath);
                    // The output folder is created on disk during Prebuild, before any tool runs,
                    // so the tool can write its .mrf there.
                    if (!System.IO.Directory.Exists(outputDir))
                        System.IO.Directory.CreateDirectory(outputDir);

                    // Create our output .mrf file
                    Content.File mrfFile = (Content.File)owner.CreateFile(outputMrfPath);
                    // Each .mrf is collected in rpfInputs so the link process depends on every
                    // per-file output.
                    Content.File[] outputs = { mrfFile };
                    Content.File[] inputs = { inputFile };
                    rpfInputs.Add(mrfFile);

                    // This executable path is built from $(toolsbin) independently of the
                    // "MakeNetworkExe" parameter that MakeNetworkProccessor.Prepare uses. It is
                    // added as dependent content so that each process depends on the tool file.
                    String exe = Path.Combine("$(toolsbin)", "MoVE", "tool", "makenetwork.exe");
                    IContentNode processorToolContent = owner.CreateFile(param.Branch.Environment.Subst(exe));

                    // Construct our process for the tool.
                    ProcessBuilder builder = new ProcessBuilder(makeNetworkProcessor, owner);
                    // Each process has exactly one File input and one File output, which matches
                    // what MakeNetworkProccessor.Prebuild validates.
                    builder.Inputs.AddRange(inputs);
                    builder.Outputs.AddRange(outputs);
                    builder.AdditionalDependentContent.Add(processorToolContent);
                    outputProcesses.Add(builder.ToProcess());
                }
            }

            // Add our link process for the expanded inputs; if we're not in preview mode.
            if (false == param.Flags.HasFlag(EngineFlags.Preview))
            {
                // The link process is resolved by name through the processor collection and writes
                // to the original process's Asset output. In preview mode it is never created, so
                // only the .mrf files are produced.
                ProcessBuilder builder = new ProcessBuilder(StringTable.RpfCreateProcess, processors, owner);
                builder.Outputs.Add(process.Outputs.First());
                builder.Inputs.AddRange(rpfInputs);
                outputProcesses.Add(builder.ToProcess());
            }

            // The original process is discarded and the new processes take its place. Syncing on
            // the input directory keeps its content available for the expansion above.
            resultantProcesses = outputProcesses;
            process.State = ProcessState.Discard;
            syncDependencies = (new IContentNode[] { inputDir });
            return (true);
        }
        #endregion // Controller Methods

        #region Private Methods

        /// <summary>
        ///
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private bool ValidateInputCount(IEngineParameters param, IProcess process)
        {
            // Exactly one input is required, otherwise the actual count is logged.
            int inputCount = process.Inputs.Count();
            if (inputCount == 1)
                return (true);

            String message = String.Format(StringTable.InvalidInputCount, inputCount);
            param.Log.ErrorCtx(LOG_CTX, message);
            return (false);
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private bool ValidateInputType(IEngineParameters param, IProcess process)
        {
            IContentNode input = process.Inputs.FirstOrDefault();
            // The single input must be a Content.Directory, because Prebuild expands it into
            // files.
            Content.Directory inputDir = (input as Content.Directory);
            if (null != inputDir)
                return (true);

            String message = String.Format(StringTable.InvalidInputType, input.GetType().Name);
            param.Log.ErrorCtx(LOG_CTX, message);
            return (false);
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private bool ValidateOutputCount(IEngineParameters param, IProcess process)
        {
            // Exactly one output is required, otherwise the actual count is logged.
            int outputCount = process.Outputs.Count();
            if (outputCount == 1)
                return (true);

            String message = String.Format(StringTable.InvalidOutputCount, outputCount);
            param.Log.ErrorCtx(LOG_CTX, message);
            return (false);
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private bool ValidateOutputType(IEngineParameters param, IProcess process)
        {
            IContentNode output = process.Outputs.FirstOrDefault();
            // The output must be a Content.Asset, unlike MakeNetworkProccessor, which requires a
            // File. This output becomes the link process's only output.
            Content.Asset outputFile = (output as Content.Asset);
            if (null != outputFile)
                return (true);

            String message = String.Format(StringTable.InvalidOutputType, output.GetType().Name);
            param.Log.ErrorCtx(LOG_CTX, message);
            return (false);
        }

        #endregion // Private Methods
    }
}
