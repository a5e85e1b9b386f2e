using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Services
{
    /// <summary>
    /// The XGE tasks of the animation processors. Each task runs one of the animation pipeline
    /// programs with "--option value" arguments: the process's input and output paths, the paths
    /// of the engine animation tools it drives and the processor parameters the program reads.
    /// </summary>
    public static partial class XGEUtil
    {
        #region Constants
        /// <summary>
        /// Folder of the engine animation tools (animedit, clipedit, cutfmerge, ...); a processor
        /// parameter of the tool's option name overrides the path.
        /// </summary>
        private static readonly String ANIM_TOOLS_DIR = "$(toolsroot)/bin/anim";
        #endregion // Constants

        #region In-game Animation Tasks
        /// <summary>
        /// Coalesce task: prepared clip folder in, coalesced clip folder out.
        /// </summary>
        public static ITask GetCoalesceTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool,
            IDictionary<String, Object> parameters)
        {
            StringBuilder args = DirectoryArguments(env, process);
            AppendTools(args, env, parameters, "coalesce", "combine:animcombine", "edit:animedit", "query:animquery");
            AppendParameters(args, env, parameters, "framelimit", "dofinjection");
            return (CreateAnimationTask(log, env, process, tool, "Animation_Coalesce", args));
        }

        /// <summary>
        /// Dictionary metadata task: source and processed dictionary folders in, metadata file out.
        /// </summary>
        public static ITask GetDictionaryMetadataTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool)
        {
            return (CreateAnimationTask(log, env, process, tool, "Animation_DictionaryMetadata", SourceProcessedArguments(env, process)));
        }

        /// <summary>
        /// In-game post-process task: source and processed folders in, output file out.
        /// </summary>
        public static ITask GetPostProcessTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool)
        {
            return (CreateAnimationTask(log, env, process, tool, "Animation_PostProcess", SourceProcessedArguments(env, process)));
        }

        /// <summary>
        /// Clip dictionary task: dictionary zip in, prepared clip folder out; the "Grouping"
        /// process parameter groups the clips.
        /// </summary>
        public static ITask GetClipDictionaryTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool,
            IDictionary<String, Object> parameters)
        {
            StringBuilder args = new StringBuilder();
            AppendOption(args, "inputzip", InputPaths(env, process).FirstOrDefault());
            AppendOption(args, "outputdir", OutputPaths(env, process).FirstOrDefault());
            if (process.GetParameter("Grouping", false))
                args.Append(" --group");
            AppendTools(args, env, parameters, "clipxmledit");
            foreach (IFilesystemNode node in process.AdditionalDependentContent.OfType<IFilesystemNode>().Where(n => System.IO.Directory.Exists(env.Subst(n.AbsolutePath))))
                AppendOption(args, "moddir", env.Subst(node.AbsolutePath)); // the folder of the dictionary's modlists
            AppendParameters(args, env, parameters, "templatedir", "skeldir", "defaultskeleton", "dlcprefix");
            return (CreateAnimationTask(log, env, process, tool, "Animation_ClipDictionary", args));
        }

        /// <summary>
        /// Compression task: clip folder in, compressed folder out; the compression settings
        /// (a directory node) and the default skeleton (a file node) come from the process's
        /// additional dependent content.
        /// </summary>
        public static ITask GetCompressionTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool,
            IDictionary<String, Object> parameters)
        {
            StringBuilder args = DirectoryArguments(env, process);
            AppendTools(args, env, parameters, "compress");
            foreach (IFilesystemNode node in process.AdditionalDependentContent.OfType<IFilesystemNode>())
                AppendOption(args, (node is Content.Directory) ? "templatepath" : "defaultskeleton", env.Subst(node.AbsolutePath));
            AppendParameters(args, env, parameters, "skeletonpath", "maxblocksize", "multithreaded");
            return (CreateAnimationTask(log, env, process, tool, "Animation_Compression", args));
        }
        #endregion // In-game Animation Tasks

        #region Cutscene Animation Tasks
        /// <summary>
        /// Cutscene concatenation task, with the concat list's audio and section settings.
        /// </summary>
        public static ITask GetCutsceneConcatenationTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool)
        {
            StringBuilder args = ConcatenationArguments(env, process);
            AppendTools(args, env, null, "animconcat", "clipconcat", "cutconcat:cutfconcat");
            if (process.HasParameter(Constants.Cutscene_Concat_Audio))
                AppendOption(args, "audio", Convert.ToString(process.GetParameter(Constants.Cutscene_Concat_Audio, String.Empty)));
            if (process.HasParameter(Constants.Cutscene_Concat_SectionMethod))
                AppendOption(args, "sectionmethod", Convert.ToString(process.GetParameter(Constants.Cutscene_Concat_SectionMethod, 0)));
            if (process.HasParameter(Constants.Cutscene_Concat_SectionDuration))
                AppendOption(args, "sectionduration", Convert.ToString(process.GetParameter(Constants.Cutscene_Concat_SectionDuration, 0)));
            return (CreateAnimationTask(log, env, process, tool, "Cutscene_Concatenation", args));
        }

        /// <summary>
        /// Cutscene lighting concatenation task.
        /// </summary>
        public static ITask GetCutsceneConcatenationLightingTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool)
        {
            StringBuilder args = ConcatenationArguments(env, process);
            AppendTools(args, env, null, "animconcat", "clipconcat", "cutconcat:cutfconcat", "cutlightmerge:cutflightmerge");
            return (CreateAnimationTask(log, env, process, tool, "Cutscene_ConcatenationLighting", args));
        }

        /// <summary>
        /// Cutscene merge task: every part scene's folder in.
        /// </summary>
        public static ITask GetCutsceneMergeTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool)
        {
            StringBuilder args = ConcatenationArguments(env, process);
            AppendTools(args, env, null, "cutfmerge");
            return (CreateAnimationTask(log, env, process, tool, "Cutscene_Merge", args));
        }

        /// <summary>
        /// Cutscene external merge task: the cut file of the scene's folder (first input) in, the cut
        /// file of the output folder out; the scene is named by its dictionary (last input).
        /// </summary>
        public static ITask GetCutsceneMergeExternalTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool,
            IDictionary<String, Object> parameters)
        {
            List<String> inputs = InputPaths(env, process);
            StringBuilder args = new StringBuilder();
            AppendOption(args, "inputfile", Path.Combine(inputs.First(), "data.cutxml"));
            AppendOption(args, "outputfile", Path.Combine(OutputPaths(env, process).First(), "data.cutxml"));
            AppendOption(args, "scenename", LORVIVIO.Platform.Filename.GetBasename(inputs.Last()));
            AppendTools(args, env, parameters, "cutfmergeexternal");
            AppendParameters(args, env, parameters, "errorcheck", "assets");
            return (CreateAnimationTask(log, env, process, tool, "Cutscene_MergeExternal", args));
        }

        /// <summary>
        /// Cutscene facial merge task, with the cut file of the input folder.
        /// </summary>
        public static ITask GetCutsceneFacialMergeTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool)
        {
            StringBuilder args = DirectoryArguments(env, process);
            AppendOption(args, "cutfile", Path.Combine(InputPaths(env, process).First(), "data.cutxml"));
            AppendTools(args, env, null, "cutfanimcombine", "animcombine", "animedit", "clipedit");
            return (CreateAnimationTask(log, env, process, tool, "Cutscene_FacialMerge", args));
        }

        /// <summary>
        /// Cutscene light merge task: the subtitle-merged folder and the scene's folder, whose
        /// lights are merged ("--lightdir"), in.
        /// </summary>
        public static ITask GetCutsceneLightMergeTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool,
            IDictionary<String, Object> parameters)
        {
            StringBuilder args = DirectoryArguments(env, process, "lightdir");
            AppendTools(args, env, parameters, "cutlightmerge:cutflightmerge");
            return (CreateAnimationTask(log, env, process, tool, "Cutscene_LightMerge", args));
        }

        /// <summary>
        /// Cutscene subtitle merge task: the externally merged folder and the scene ("--scenefile")
        /// in.
        /// </summary>
        public static ITask GetCutsceneMergeSubtitlesTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool)
        {
            return (CreateAnimationTask(log, env, process, tool, "Cutscene_MergeSubtitles", DirectoryArguments(env, process, "scenefile")));
        }

        /// <summary>
        /// Cutscene depth-of-field injection task.
        /// </summary>
        public static ITask GetCutsceneInjectDofTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool)
        {
            return (CreateAnimationTask(log, env, process, tool, "Cutscene_InjectDof", DirectoryArguments(env, process)));
        }

        /// <summary>
        /// Cutscene prefix injection task: the DOF-injected folder and the folder of the merged cut
        /// file ("--cutdir") in.
        /// </summary>
        public static ITask GetCutsceneInjectPrefixTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool)
        {
            return (CreateAnimationTask(log, env, process, tool, "Cutscene_InjectPrefix", DirectoryArguments(env, process, "cutdir")));
        }

        /// <summary>
        /// Cutscene post-process task: the compressed folder, the scene ("--scenefile") and the
        /// folder of its finalised cut file ("--cutdir") in.
        /// </summary>
        public static ITask GetCutscenePostProcessTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool)
        {
            return (CreateAnimationTask(log, env, process, tool, "Cutscene_PostProcess", DirectoryArguments(env, process, "scenefile", "cutdir")));
        }

        /// <summary>
        /// Cutscene slice task: the scene's folder in, named by the scene (second input) and its
        /// mission folder; the rebuilt scene, with a folder for each shot, out.
        /// </summary>
        public static ITask GetCutsceneSliceTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool)
        {
            StringBuilder args = DirectoryArguments(env, process);
            AppendTools(args, env, null, "animedit", "clipedit", "clipconcat", "animconcat", "cutfconcat", "cutfrebuild");
            String scene = InputPaths(env, process).Skip(1).FirstOrDefault();
            if (null != scene)
            {
                AppendOption(args, "scenename", LORVIVIO.Platform.Filename.GetBasename(scene));
                AppendOption(args, "missionname", Path.GetFileName(Path.GetDirectoryName(scene)));
            }
            return (CreateAnimationTask(log, env, process, tool, "Cutscene_Slice", args));
        }

        /// <summary>
        /// Cutscene section task: the first input is the animation folder, the next ones (when
        /// given) the facial and light folders; without a light folder the stream cut file is the
        /// animation folder's.
        /// </summary>
        public static ITask GetCutsceneSectionTask(IUniversalLog log, IBranch branch, IProcess process, ITool tool,
            IDictionary<String, Object> parameters)
        {
            IEnvironment env = branch.Environment;
            List<String> inputs = InputPaths(env, process);
            StringBuilder args = new StringBuilder();
            AppendOption(args, "inputdir", inputs.FirstOrDefault());
            AppendOption(args, "inputfacedir", inputs.Skip(1).FirstOrDefault());
            AppendOption(args, "inputlightdir", inputs.Skip(2).FirstOrDefault() ?? inputs.FirstOrDefault());
            AppendOption(args, "outputdir", OutputPaths(env, process).FirstOrDefault());
            AppendTools(args, env, parameters, "cutfanimsection", "animedit", "clipedit");
            AppendParameters(args, env, parameters, "multithreaded");
            return (CreateAnimationTask(log, env, process, tool, "Cutscene_Section", args));
        }

        /// <summary>
        /// Cutscene cut file finalise task: the section folder, the scene ("--scenefile") and the
        /// folder of the scene's cut file ("--cutdir") in.
        /// </summary>
        public static ITask GetCutsceneFinaliseTask(IEngineParameters param, IProcess process, ITool tool,
            IDictionary<String, Object> parameters)
        {
            IEnvironment env = param.Branch.Environment;
            StringBuilder args = DirectoryArguments(env, process, "scenefile", "cutdir");
            AppendParameters(args, env, parameters, parameters.Keys.ToArray());
            return (CreateAnimationTask(param.Log, env, process, tool, "Cutscene_Finalise", args));
        }
        #endregion // Cutscene Animation Tasks

        #region Output Helpers
        /// <summary>
        /// Create the folders the process's outputs are written to: a directory output itself,
        /// the parent folder of a file output.
        /// </summary>
        public static void CreateCacheOutputDirectory(IProcess process)
        {
            foreach (IContentNode output in process.Outputs)
            {
                String path = (output is Content.Directory) ? ((Content.Directory)output).AbsolutePath :
                    (output is IFilesystemNode) ? Path.GetDirectoryName(((IFilesystemNode)output).AbsolutePath) : null;
                if (!String.IsNullOrEmpty(path))
                    System.IO.Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Read an animation program's console output back into the log; errors is true when it
        /// reported an error.
        /// </summary>
        public static void ParseCutsceneProcessorToolOutput(IUniversalLog log, IEnumerable<String> taskLogData,
            String context, out bool errors)
        {
            LogParsing.ParseConsoleLogOutput(log, context, taskLogData, out errors);
        }
        #endregion // Output Helpers

        #region Private Methods
        /// <summary>
        /// The task running the tool with the arguments, for the process's inputs and outputs;
        /// the process keeps the task under the XGE task parameters.
        /// </summary>
        private static ITask CreateAnimationTask(IUniversalLog log, IEnvironment env, IProcess process, ITool tool,
            String prefix, StringBuilder args)
        {
            List<String> inputs = InputPaths(env, process);
            List<String> outputs = OutputPaths(env, process);
            if (0 == inputs.Count || 0 == outputs.Count)
                log.WarningCtx("XGE", "{0} process has {1} input(s) and {2} output(s).", prefix, inputs.Count, outputs.Count);

            int number = Interlocked.Increment(ref s_taskCounter);
            TaskJob task = new TaskJob(String.Format("{0}_{1}", prefix, number));
            task.Caption = String.Format("{0} {1}", prefix.Replace('_', ' '), number);
            task.Tool = tool;
            task.InputFiles.AddRange(inputs);
            task.OutputFiles.AddRange(outputs);
            AppendOption(args, "taskname", task.Name);
            task.Parameters = args.ToString().Trim();
            process.SetParameter(Constants.ProcessXGE_TaskName, task.Name);
            process.SetParameter(Constants.ProcessXGE_Task, task);
            return (task);
        }

        private static List<String> InputPaths(IEnvironment env, IProcess process)
        {
            return (process.Inputs.OfType<IFilesystemNode>().Select(n => env.Subst(n.AbsolutePath)).ToList());
        }

        private static List<String> OutputPaths(IEnvironment env, IProcess process)
        {
            return (process.Outputs.OfType<IFilesystemNode>().Select(n => env.Subst(n.AbsolutePath)).ToList());
        }

        /// <summary>
        /// "--inputdir" (first input), the next inputs under the names given, in order, and
        /// "--outputdir" (first output).
        /// </summary>
        private static StringBuilder DirectoryArguments(IEnvironment env, IProcess process, params String[] names)
        {
            List<String> inputs = InputPaths(env, process);
            StringBuilder args = new StringBuilder();
            AppendOption(args, "inputdir", inputs.FirstOrDefault());
            for (int i = 0; i < names.Length && i + 1 < inputs.Count; ++i)
                AppendOption(args, names[i], inputs[i + 1]);
            AppendOption(args, "outputdir", OutputPaths(env, process).FirstOrDefault());
            return (args);
        }

        /// <summary>
        /// "--inputdir" (every input, the shot folders in timeline order, joined with ',') and
        /// "--outputdir" (first output), as the concatenation and merge programs read them.
        /// </summary>
        private static StringBuilder ConcatenationArguments(IEnvironment env, IProcess process)
        {
            StringBuilder args = new StringBuilder();
            AppendOption(args, "inputdir", String.Join(",", InputPaths(env, process)));
            AppendOption(args, "outputdir", OutputPaths(env, process).FirstOrDefault());
            return (args);
        }

        /// <summary>
        /// "--sourcedir" (first input), "--processeddir" (last input) and "--outputfile" (first
        /// output).
        /// </summary>
        private static StringBuilder SourceProcessedArguments(IEnvironment env, IProcess process)
        {
            List<String> inputs = InputPaths(env, process);
            StringBuilder args = new StringBuilder();
            AppendOption(args, "sourcedir", inputs.FirstOrDefault());
            AppendOption(args, "processeddir", inputs.LastOrDefault());
            AppendOption(args, "outputfile", OutputPaths(env, process).FirstOrDefault());
            return (args);
        }

        /// <summary>
        /// Engine tool paths: each "option[:exe]" gets the processor parameter of that option's
        /// name, else the exe in the animation tools folder.
        /// </summary>
        private static void AppendTools(StringBuilder args, IEnvironment env, IDictionary<String, Object> parameters,
            params String[] tools)
        {
            foreach (String entry in tools)
            {
                String[] parts = entry.Split(':');
                Object value;
                String path = (null != parameters && parameters.TryGetValue(parts[0], out value) && null != value) ?
                    value.ToString() : String.Format("{0}/{1}.exe", ANIM_TOOLS_DIR, parts[parts.Length - 1]);
                AppendOption(args, parts[0], env.Subst(path));
            }
        }

        /// <summary>
        /// The processor parameters of the names given, where set; a true flag stands alone.
        /// </summary>
        private static void AppendParameters(StringBuilder args, IEnvironment env, IDictionary<String, Object> parameters,
            params String[] names)
        {
            if (null == parameters)
                return;
            foreach (String name in names)
            {
                Object value;
                if (!parameters.TryGetValue(name, out value) || null == value || (value is bool && !(bool)value))
                    continue;
                if (value is bool)
                    args.AppendFormat(" --{0}", name);
                else
                    AppendOption(args, name, env.Subst(value.ToString()));
            }
        }

        private static void AppendOption(StringBuilder args, String name, String value)
        {
            if (!String.IsNullOrEmpty(value))
                args.AppendFormat(" --{0} \"{1}\"", name, value);
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Pipeline.Services namespace
