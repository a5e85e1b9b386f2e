/*
 * Expands directory inputs of a build process into their files, copies each file into one flat
 * cache folder under a name built from its path relative to a configured leading path, and hands
 * that folder's files to a new preprocessor process that writes the original process's first
 * output. Prebuild drives this. GenerateInputContentMap resolves the inputs, and LoadParameters
 * must run before the 'LeadingPath' lookup. GetCacheDir supplies the folder root. The original
 * process is marked Ignored, so only the generated process runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Processor.Animation.Common;

namespace LORVIVIO.Pipeline.Processor.Animation.Basic
{
    /// <summary>
    /// Anim Scene Pre Processor for a directory of .pso.meta files to a single .rpf file.
    /// </summary>
    [Export(typeof(IProcessor))]
    public class AnimScenePreProcess : BaseAnimationProcessor, IProcessor
    { 
        #region Constants

        private static readonly String DESCRIPTION = "Anim Scene Pre Processor for a " + "directory of .pso.meta files to a single .rpf file.";
        private static readonly String LOG_CTX = "Animation:AnimScenePreProcess";

        #endregion // Constants

        #region Constructor
        public AnimScenePreProcess()
            : base(AnimScenePreProcess.DESCRIPTION)
        {
        }

        #endregion

        #region Controller Methods
        /// <summary>
        /// Returns false without creating any process when the input map fails or LeadingPath is
        /// missing. When no files end up flattened, it still returns the generated process but
        /// reports failure.
        /// </summary>
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors, IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            List<IProcess> processesToReturn = new List<IProcess>();
            List<IContentNode> nodesToReturn = new List<IContentNode>();
            bool hasSucceeded = true;

            // Get the real input content nodes
            IEnumerable<IContentNode> inputContentNodes;
            if (!GenerateInputContentMap(param, owner, process.Inputs, out inputContentNodes))
            {
                param.Log.ErrorCtx(LOG_CTX, "Error generating input map.");
                syncDependencies = new List<IContentNode>();
                resultantProcesses = processesToReturn;
                return false;
            }

            // Load the parameters.
            LoadParameters(param);

            object leadingPathObj;
            if (!Parameters.TryGetValue("LeadingPath", out leadingPathObj))
            {
                param.Log.ErrorCtx(LOG_CTX, "Missing Paramater 'LeadingPath'");
                syncDependencies = new List<IContentNode>();
                resultantProcesses = processesToReturn;
                return false;
            }

            // The flatten folder path depends only on the project cache and branch, so it is the
            // same for every build here and is wiped first; otherwise files left from an earlier
            // build would be packed too.
            string flattenDir = Path.Combine(GetCacheDir(param), "flatten");
            if (System.IO.Directory.Exists(flattenDir))
                System.IO.Directory.Delete(flattenDir, true);

            String leadingPath = (String)leadingPathObj;
            leadingPath = param.Branch.Environment.Subst(leadingPath);
            // The leading path and each file path are both normalised to forward slashes, so the
            // strip below matches whatever separator style they started with.
            leadingPath = leadingPath.Replace("\\", "/");


            foreach (IContentNode node in inputContentNodes)
            {
                // We don't want to do anything with the anything other than files
                if (!(node is LORVIVIO.Pipeline.Content.File))
                    continue;

                // Example: with leading path c:/proj/anim/ and file
                // c:/proj/anim/scenes/a.pso.meta, inName is scenes/a.pso.meta and outName is
                // scenes_a.pso.meta. Replace removes every occurrence of the leading path, not
                // only a prefix.
                String inName = (node as LORVIVIO.Pipeline.Content.File).AbsolutePath.Replace("\\", "/").Replace(leadingPath, "");
                String outName = inName.Replace ("/", "_");
                if (!System.IO.Directory.Exists(flattenDir))
                    System.IO.Directory.CreateDirectory(flattenDir);

                // Overwrite is allowed, so when two files flatten to the same name the later copy
                // wins. Attributes are reset to Normal so the recursive delete in the next build
                // does not fail on a read-only copy.
                System.IO.File.Copy ((node as LORVIVIO.Pipeline.Content.File).AbsolutePath, Path.Combine (flattenDir, outName), true);
                System.IO.File.SetAttributes(Path.Combine(flattenDir, outName), FileAttributes.Normal);
            }

            ProcessBuilder rageProcessBuilder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Platform.RagePreprocessor", processors, owner);
            if (System.IO.Directory.Exists(flattenDir))
            {
                // All files in the flatten folder are packed; it is cleared before this build's
                // copies are made.
                foreach (string inFile in System.IO.Directory.GetFiles(flattenDir))
                {
                    rageProcessBuilder.Inputs.Add(owner.CreateFile(inFile));
                }
            }
            // Only the first output of the original process becomes the pack target; First throws
            // if the process has no outputs.
            rageProcessBuilder.Outputs.Add(process.Outputs.First());

            IProcess rageProcess = rageProcessBuilder.ToProcess();

            // This happens when the inputs held no files, because the flatten folder is then never
            // created.
            if (0 == rageProcess.Inputs.Count())
            {
                param.Log.ErrorCtx(LOG_CTX, "No inputs for rage process...");
                hasSucceeded = false;
            }

            processesToReturn.Add(rageProcess);            

            process.State = ProcessState.Ignored;

            syncDependencies = nodesToReturn;
            resultantProcesses = processesToReturn;
            return hasSucceeded;
        }

        /// <summary>
        /// Replaces each Directory input with the nodes from its EvaluateInputs, skipping empty
        /// ones. A bare File input is logged as an error and makes the result false, but the loop
        /// continues so every such file is reported. Nodes of other types are dropped.
        /// </summary>
        private bool GenerateInputContentMap(IEngineParameters param, IContentTree owner, IEnumerable<IContentNode> inputs, out IEnumerable<IContentNode> realInputs)
        {
            bool hasSucceeded = true;
            realInputs = new List<IContentNode>();

            foreach (IContentNode node in inputs)
            {
                if (node is LORVIVIO.Pipeline.Content.Directory)
                {
                    IEnumerable<IContentNode> contentSet = (node as LORVIVIO.Pipeline.Content.Directory).EvaluateInputs();

                    if (contentSet.Count() == 0)
                        continue;

                    List<String> contentSetNames = new List<String>();
                    foreach (IContentNode contentNode in contentSet)
                    {
                        contentSetNames.Add((contentNode as LORVIVIO.Pipeline.Content.File).AbsolutePath.ToLower());
                    }

                    (realInputs as List<IContentNode>).AddRange(contentSet);
                }
            else if (node is LORVIVIO.Pipeline.Content.File)
                {
                    String contentName = Path.GetFullPath((node as LORVIVIO.Pipeline.Content.File).AbsolutePath);
                    String message = String.Format("File content has made it into animation Preprocessor.  This should never happen: {0}.", contentName);
                    param.Log.ErrorCtx(LOG_CTX, message);
                    hasSucceeded = false;
                }
            }
            return hasSucceeded;
        }

        private static String GetCacheDir(IEngineParameters param)
        {
            // Example: cache root C:/cache and branch dev give
            // C:/cache/convert/dev/anim/animscene.
            return Path.Combine(param.Branch.Project.Cache, "convert", param.Branch.Name, "anim", "animscene");
        }
        #endregion // Controller Methods
    }
}
