using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Materials;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.Material;
using File = LORVIVIO.Pipeline.Content.File;

namespace LORVIVIO.Pipeline.Processor.Texture
{
    /// <summary>
    /// 
    /// </summary>
    [ProcessorFlags(ProcessorFlags.None)]
    [Export(typeof(IProcessor))]
    internal class TextureExporterProcessor : 
        ProcessorBase,
        IProcessor,
        IHasParameters
    {
        #region Constants
        private static readonly String DESCRIPTION = "Texture Export Processor";
        private static readonly String LOG_CTX = "Texture Export";

        private static readonly String PARAM_OUTPUT_FORMAT = "Output Format";
        private static readonly String PARAM_TEXTURE_TYPE = "Texture Type";
        private static readonly String DEFAULT_OUTPUT_FORMAT = ".tif";

        private static readonly char[] SOURCE_SPLIT_CHARS = new char[] { '+', '>' };
        #endregion // Constants

        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        public TextureExporterProcessor()
            : base(DESCRIPTION)
        {
        }
        #endregion // Constructor

        #region Controller Methods
        /// <summary>
        /// Prebuild controller method; splitting non-optimal content for parallelisation.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <returns></returns>
        public override bool Prebuild(IEngineParameters param,
            IProcess process, IProcessorCollection processors,
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies,
            out IEnumerable<IProcess> resultantProcesses)
        {
            ICollection<IProcess> output = new List<IProcess>();
            ICollection<IContentNode> dependencies = new List<IContentNode>();

            LoadParameters(param);
            // Everything below reads Outputs.First(), so exactly one output is needed. Without
            // that, extra outputs would be silently ignored.
            if (1 != process.Outputs.Count())
            {
                param.Log.ErrorCtx(LOG_CTX, "Expected single output for texture export.");
                resultantProcesses = output;
                syncDependencies = dependencies;
                return (false);
            }
            // Each export path is built from this directory's absolute path, so any other output
            // type is rejected before any scene is loaded.
            if (!(process.Outputs.First() is Pipeline.Content.Directory))
            {
                param.Log.ErrorCtx(LOG_CTX, "Expected single output directory for texture export ({0}).", process.Outputs.First().GetType());
                resultantProcesses = output;
                syncDependencies = dependencies;
                return (false);
            }

            bool success = true;
            String outputDir = ((Pipeline.Content.Directory)process.Outputs.First()).AbsolutePath;
            // The output format comes from the processor parameters and falls back to ".tif" when
            // none is set, for example ".tif" for every texture of a scene.
            String outputFormat = (Parameters.ContainsKey(PARAM_OUTPUT_FORMAT) 
                ? (String)Parameters[PARAM_OUTPUT_FORMAT] : DEFAULT_OUTPUT_FORMAT);
            IDictionary<String, ShaderPreset> presets = ShaderPreset.Create(param.CoreBranch);
            // SameExportTexture decides which textures count as duplicates, so materials that
            // share an export produce one process instead of several processes writing the same
            // output file.
            ISet<Pipeline.Services.Materials.Texture> textures = new HashSet<Pipeline.Services.Materials.Texture>(
                new SameExportTexture());

            // Load input scene's materials into shader asset creation pipeline.
            foreach (IContentNode input in process.Inputs)
            {
                File file = (File)input;
                SceneType type = Scene.GetSceneType(input);
                // Materials are loaded raw because Texture.Create works out the source and export
                // paths from the shader presets itself.
                Scene scene = new Scene(type, file.AbsolutePath, LoadOptions.Materials, true);
                foreach (MaterialDef material in scene.Materials)
                {
                    IEnumerable<Pipeline.Services.Materials.Texture> nodes = Pipeline.Services.Materials.Texture.Create(
                        presets, material, outputDir, outputFormat);
                    textures.AddRange(nodes);
                }
            }
           
            // These are sets, so a missing source or suspect export shared by several textures is
            // logged only once.
            ISet<String> missingSources = new HashSet<String>();
            ISet<String> corruptExports = new HashSet<String>();
            param.Log.MessageCtx(LOG_CTX, "Creating {0} texture export processes.", textures.Count());
            foreach (Pipeline.Services.Materials.Texture texture in textures)
            {
                IEnumerable<String> sources = texture.SourceTextures;
                // Select is lazy, so CreateFile runs again each time sourceNodes is enumerated: in
                // the existence check, in the builder inputs and in the dependencies.
                IEnumerable<IContentNode> sourceNodes = sources.Select(t => owner.CreateFile(t));
                IContentNode exportNode = owner.CreateFile(texture.ExportTexture);

                // B* 3233281 - If the export texture is a .dds file we do not convert 
                // the source textures as we will be encoding the exported .dds into a 
                // different format for the mobile platforms. Alpha palette textures are 
                // a special format of RGB with alpha data in the bottom right (G BRGB)
                // and so is the same scenario.
                if ((Path.GetExtension(texture.ExportTexture) == ".dds") || 
                    (Path.GetFileNameWithoutExtension(texture.ExportTexture).EndsWith("_pal")))
                {
                    // Skipped textures get no process and add no sync dependencies, and their
                    // sources are never checked for existence or corruption.
                    continue;
                }

                // Check that the source texture exists
                bool sourceExists = true;
                foreach (IContentNode source in sourceNodes)
                {
                    if (!System.IO.File.Exists(((File)source).AbsolutePath))
                    {
                        sourceExists = false;
                        missingSources.Add(((File)source).AbsolutePath);
                    }
                }

                // Check if the source doesn't exist but the export texture does 
                // (may be corrupt)
                if (sourceExists == false && System.IO.File.Exists(((File)exportNode).AbsolutePath))
                {
                    corruptExports.Add(((File)exportNode).AbsolutePath);
                }

                IProcessBuilder builder = new ProcessBuilder(this, owner); 
                builder.Inputs.AddRange(sourceNodes);
                builder.Outputs.Add(exportNode);
                IProcess textureProcess = builder.ToProcess();
                // The new processes start in Prebuild state: their prebuild is done, and the engine
                // builds them through this processor's Prepare.
                textureProcess.State = ProcessState.Prebuild;
                output.Add(textureProcess);
                
                dependencies.AddRange(sourceNodes);
                dependencies.Add(exportNode);
            }

            // Missing sources don't stop the processes from being created. They only make the
            // return value false, after every texture has been gathered.
            foreach (String missingSource in missingSources)
            {
                param.Log.ErrorCtx(LOG_CTX, "Source texture: {0} doesn't exist.", missingSource);
                // Mark the source as invalid as don't want to build at all if any of the 
                // dependencies are missing.
                success = false;
            }

            foreach (String corruptExport in corruptExports)
            {
                param.Log.ErrorCtx(LOG_CTX, "Export texture: {0} may be corrupt.", corruptExport);
                // Mark the source as invalid as don't want to build at all if any of the 
                // dependencies are missing.
                success = false;
            }

            // Only the generated per-texture processes do the exporting. The original process goes
            // to the Input state: done, though its scene inputs may need building again.
            process.State = ProcessState.Input; // We might need to rebuild our input (maps).
            resultantProcesses = output;
            syncDependencies = dependencies;
            return (success);
        }

        /// <summary>
        /// Prepare controller method; creating necessary XGE tasks.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="processes"></param>
        /// <param name="tools"></param>
        /// <param name="tasks"></param>
        /// <returns></returns>
        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes, 
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            bool success = true;
            // All processes share one texture tool instance, and it is the only tool returned.
            ITool textureExportTool = XGEFactory.GetTextureTool(param.Log, 
                param.Branch.Project.Config, "Texture Export", 
                XGEFactory.TextureToolType.TextureExport, true);
            ICollection<ITool> toolsCollection = new List<ITool>();
            toolsCollection.Add(textureExportTool);
            int taskIndex = 0;
            ICollection<ITask> xgeTasks = new List<ITask>();

            foreach (IProcess process in processes)
            {
                IEnumerable<File> inputs = process.Inputs.OfType<File>();
                String inputString = String.Empty;
                if (inputs.Count() > 1)
                {
                    // Multiple input inputs; this is a multi-texture-layer export 
                    // hmm, this won't work unless I know it was all from the same
                    // tri-pass material.
                    inputString = String.Join("+", inputs.Select(f => f.AbsolutePath).ToArray());
                }
                // A single input is passed as it is. This throws if a process has no File inputs.
                else
                    inputString = inputs.First().AbsolutePath;
                String outputString = ((File)process.Outputs.First()).AbsolutePath;

                // taskIndex makes captions and task names unique within this call. For example,
                // "Texture Export 3" becomes the task name "Texture_Export_3".
                String caption = String.Format("Texture Export {0}", taskIndex++);
                String taskName = caption.Replace(' ', '_');
                StringBuilder options = new StringBuilder();
                // A forced rebuild is passed to the tool as the first option, either per process
                // or for the whole engine run.
                if (process.Rebuild == RebuildType.Force || param.Flags.HasFlag(EngineFlags.ForceRebuild))
                    options.Append("-force ");
                // Paths are quoted so that directories containing spaces arrive as a single
                // argument.
                options.AppendFormat("-input \"{0}\" ", inputString);
                options.AppendFormat("-output \"{0}\" ", outputString);
                
                TaskJob task = new TaskJob(taskName);
                task.Parameters = options.ToString();
                task.SourceFile = inputString;
                task.OutputFiles.Add(outputString);
                task.Caption = caption;
                task.Tool = textureExportTool;
                xgeTasks.Add(task);

                // The task and its name are stored on the process so later stages can find its XGE
                // task. Add throws if the same process is prepared twice.
                process.Parameters.Add(Core.Constants.ProcessXGE_Task, task);
                process.Parameters.Add(Core.Constants.ProcessXGE_TaskName, taskName);
            }
            
            tools = toolsCollection;
            tasks = xgeTasks;
            return (success);
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Pipeline.Processor.Texture namespace
