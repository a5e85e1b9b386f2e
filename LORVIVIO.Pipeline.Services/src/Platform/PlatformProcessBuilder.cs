using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Services.Platform
{
    /// <summary>
    /// Platform related process builders.
    /// </summary>
    public static class PlatformProcessBuilder
    {
        #region Constants
        /// <summary>
        /// Context name used for errors logged by this builder.
        /// </summary>
        private static readonly String LOG_CTX = "Platform Process Builder";

        private static readonly String RAGE_PROCESSOR = "LORVIVIO.Pipeline.Processor.Platform.Rage";
        private static readonly String MANIFEST_CONVERT_PROCESSOR = "LORVIVIO.Pipeline.Processor.Platform.ManifestConvert";
        #endregion // Constants

        #region Static Member Data
        /// <summary>
        /// Processor XML parameters merged from every processor file that exists; filled once by
        /// the static constructor and read by GetResourceCacheRootDir.
        /// </summary>
        private static IDictionary<String, Object> Parameters;
        /// <summary>
        /// The processor XML files that are read for command-line parameters; a file missing from
        /// disk is skipped without a message.
        /// </summary>
        private static String[] PlatformProcessors = { RAGE_PROCESSOR, 
                                                       "LORVIVIO.Pipeline.Processor.Platform.RpfCreateProcessor", 
                                                       "LORVIVIO.Pipeline.Processor.Platform.ManifestCreateProcessor" };
        #endregion // Static Member Data

        #region Constructor(s)
        /// <summary>
        /// Runs once per AppDomain, so a change to the processor XML files takes effect only after
        /// a restart.
        /// </summary>
        static PlatformProcessBuilder()
        {
            Parameters = new Dictionary<String, Object>();
            LoadParameters();
        }
        #endregion // Constructor(s)

        #region Metadata Process Builders
        /// <summary>
        /// Create a metadata manifest convert process builder for a specific platform.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processors"></param>
        /// <param name="owner"></param>
        /// <param name="input"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static LORVIVIO.Pipeline.Content.ProcessBuilder CreateManifestConvertProcessor(IEngineParameters param,
            IProcessorCollection processors, IContentTree owner, IContentNode input, ITarget target)
        {
            // A non-File input leaves this null and fails at the next line, because this overload
            // does not check the input type.
            LORVIVIO.Pipeline.Content.File inputFile = (input as LORVIVIO.Pipeline.Content.File);
            String dir = Path.GetDirectoryName(inputFile.AbsolutePath);
            
            // Since the output is the same in terms of pathing (they don't need remapping etc)
            String outputFilename = PlatformPathConversion.ConvertAndRemapFilenameToDirectory(target, inputFile.AbsolutePath, dir, false);

            // The output asset is tagged with the target platform, so each target gets its own
            // node.
            IContentNode outputNode = owner.CreateAsset(outputFilename, target.Platform);

            // An explicit dependency is required on Ragebuilder
            IContentNode additionalRagebuilder = owner.CreateFile(target.GetRagebuilderExecutable());

            // We also need to include an additional dependency for the ragebuilder otherwise it wont be in the correct output directories
            LORVIVIO.Pipeline.Content.ProcessBuilder builder = new LORVIVIO.Pipeline.Content.ProcessBuilder(MANIFEST_CONVERT_PROCESSOR, owner);
            builder.Inputs.Add(input);
            builder.Outputs.Add(outputNode);
            builder.AdditionalDependentContent.Add(additionalRagebuilder);

            return (builder);
        }

        #endregion // Metadata Process Builders

        #region Simple Resource Process Builders
        /// <summary>
        /// Create a simple resource process builder for a specific platform.
        /// </summary>
        /// <remarks>
        /// This will construct an Asset node for the output in the Export folder,
        /// setup a rage process that when ran on a file will convert it to inside the
        /// build folder.
        /// </remarks>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        /// <param name="input"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static LORVIVIO.Pipeline.Content.ProcessBuilder CreateSimpleResource(IEngineParameters param,
            IProcessorCollection processors, IContentTree owner, IContentNode input, ITarget target)
        {
            LORVIVIO.Pipeline.Content.File inputFile = (input as LORVIVIO.Pipeline.Content.File);
            // The output goes next to the input, with no cache remap, because the input directory
            // is used as the cache root.
            String dir = Path.GetDirectoryName(inputFile.AbsolutePath);
            
            // Since the output is the same in terms of pathing (they don't need remapping etc)
            String outputFilename = PlatformPathConversion.ConvertAndRemapFilenameToDirectory(target, inputFile.AbsolutePath, dir, false);

            IContentNode outputNode = owner.CreateAsset(outputFilename, target.Platform);

            // An explicit dependency is required on Ragebuilder
            IContentNode additionalRagebuilder = owner.CreateFile(target.GetRagebuilderExecutable());

            // We also need to include an additional dependency for the ragebuilder otherwise it wont be in the correct output directories
            LORVIVIO.Pipeline.Content.ProcessBuilder builder = new LORVIVIO.Pipeline.Content.ProcessBuilder(RAGE_PROCESSOR, owner);
            builder.Inputs.Add(input);
            builder.Outputs.Add(outputNode);
            builder.AdditionalDependentContent.Add(additionalRagebuilder);

            return (builder);
        }

        /// <summary>
        /// Create a simple resource process builder for a specific platform for a directory. This is basically just
        /// converting the directory as-is.
        /// </summary>
        /// <remarks>
        /// This will construct a Directory node for the output, either in the preview
        /// folder or in a platform subfolder of the input directory.
        /// </remarks>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        /// <param name="input"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static LORVIVIO.Pipeline.Content.ProcessBuilder CreateSimpleResourcesForDirectory(IEngineParameters param,
            IProcessorCollection processors, IContentTree owner, LORVIVIO.Pipeline.Content.Directory input, ITarget target)
        {
            LORVIVIO.Pipeline.Content.ProcessBuilder builder = new LORVIVIO.Pipeline.Content.ProcessBuilder(RAGE_PROCESSOR, owner);
            builder.Inputs.Add(input);
            String outputName = String.Empty;
            // In preview mode every target writes to the same branch preview folder; otherwise
            // each platform gets a subfolder of the input directory.
            if (param.Flags.HasFlag(EngineFlags.Preview))
            {
                outputName = target.Branch.Preview;
            }
            else
            {
                outputName = Path.Combine(input.AbsolutePath, target.Platform.ToString());
            }
            builder.Outputs.Add(owner.CreateDirectory(outputName));
            builder.Parameters.Add("platform", target.Platform);

            return (builder);
        }

        /// <summary>
        /// Create N simple resource process builders for each platform in the param.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processors"></param>
        /// <param name="owner"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public static IEnumerable<LORVIVIO.Pipeline.Content.ProcessBuilder> CreateSimpleResource(IEngineParameters param,
            IProcessorCollection processors, IContentTree owner, IContentNode input)
        {
            // Only files are accepted here, because the per-target overload casts without a check.
            if (!(input is LORVIVIO.Pipeline.Content.File))
                throw (new ArgumentException("Input needs to be a Content.File", "input"));

            // The result is thrown away; the call fails early with an exception when no cache
            // parameter is configured, before any builder is made.
            GetResourceCacheRootDir(param);
            IEnumerable<ITarget> enabledTargets = GetEnabledTargets(param);
            ICollection<LORVIVIO.Pipeline.Content.ProcessBuilder> builders = new List<LORVIVIO.Pipeline.Content.ProcessBuilder>();
            // One builder per enabled target. Platforms that are asked for but have no target on
            // the branch are skipped without a message.
            foreach (ITarget target in enabledTargets)
            {
                builders.Add(CreateSimpleResource(param, processors, owner, input, target));             
            }
            return (builders);
        }

        public static IEnumerable<LORVIVIO.Pipeline.Content.ProcessBuilder> CreateSimpleResourcesForDirectory(IEngineParameters param,
            IProcessorCollection processors, IContentTree owner, LORVIVIO.Pipeline.Content.Directory input)
        {
            // No input type check is needed here, since the parameter is already typed as a
            // Directory.
            IEnumerable<ITarget> enabledTargets = GetEnabledTargets(param);
            ICollection<LORVIVIO.Pipeline.Content.ProcessBuilder> builders = new List<LORVIVIO.Pipeline.Content.ProcessBuilder>();
            foreach (ITarget target in enabledTargets)
            {
                builders.Add(CreateSimpleResourcesForDirectory(param, processors, owner, input, target));
            }
            return (builders);
        }
        #endregion // Simple Resource Process Builders

        #region Simple Resource in Cache Process Builders
        /// <summary>
        /// Create a simple resource process builder for a specific platform that outputs to the cache.
        /// </summary>
        /// <remarks>
        /// This will construct an Asset node for the in the processed cache directory,
        /// setup a rage process that when ran on a file will convert it to inside the
        /// build folder.
        /// </remarks>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        /// <param name="input"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static LORVIVIO.Pipeline.Content.ProcessBuilder CreateSimpleResourceInCache(IEngineParameters param,
            IProcessorCollection processors, IContentTree owner, IContentNode input, ITarget target)
        {
            LORVIVIO.Pipeline.Content.File inputFile = (input as LORVIVIO.Pipeline.Content.File);
            // Throws NotSupportedException if the cache parameter was not loaded from the
            // processor XML files.
            String cacheDir = GetResourceCacheRootDir(param);

            // Since the output is the same in terms of pathing (they don't need remapping etc)
            String outputFilename = PlatformPathConversion.ConvertAndRemapFilenameToDirectory(target, inputFile.AbsolutePath, cacheDir, false);

            IContentNode outputNode = owner.CreateAsset(outputFilename, target.Platform);

            // An explicit dependency is required on Ragebuilder
            IContentNode additionalRagebuilder = owner.CreateFile(target.GetRagebuilderExecutable());

            // We also need to include an additional dependency for the ragebuilder otherwise it wont be in the correct output directories
            LORVIVIO.Pipeline.Content.ProcessBuilder builder = new LORVIVIO.Pipeline.Content.ProcessBuilder(RAGE_PROCESSOR, owner);
            builder.Inputs.Add(input);
            builder.Outputs.Add(outputNode);
            builder.AdditionalDependentContent.Add(additionalRagebuilder);

            return (builder);
        }

        /// <summary>
        /// Create a simple resource process builder for a specific platform for a directory. This is basically just
        /// converting the directory as-is into the resource cache.
        /// </summary>
        /// <remarks>
        /// This will construct a Directory node for the output in the resource cache,
        /// under a platform subfolder.
        /// </remarks>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        /// <param name="input"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static LORVIVIO.Pipeline.Content.ProcessBuilder CreateSimpleResourcesInCacheForDirectory(IEngineParameters param,
            IProcessorCollection processors, IContentTree owner, LORVIVIO.Pipeline.Content.Directory input, ITarget target)
        {
            LORVIVIO.Pipeline.Content.ProcessBuilder builder = new LORVIVIO.Pipeline.Content.ProcessBuilder(RAGE_PROCESSOR, owner);
            builder.Inputs.Add(input);
            String cacheDir = GetResourceCacheRootDir(param);
            // For a directory, the platform folder is added before the folder's own name inside
            // the cache.
            String outputName = PlatformPathConversion.ConvertAndRemapDirectoryToDirectory(target, input.AbsolutePath, cacheDir, true);
          
            builder.Outputs.Add(owner.CreateDirectory(outputName));
            // The platform is passed as a parameter because a directory output node carries no
            // platform tag of its own.
            builder.Parameters.Add("platform", target.Platform);

            return (builder);
        }

        public static IEnumerable<LORVIVIO.Pipeline.Content.ProcessBuilder> CreateSimpleResourcesInCacheForDirectory(IEngineParameters param,
            IProcessorCollection processors, IContentTree owner, LORVIVIO.Pipeline.Content.Directory input)
        {
            IEnumerable<ITarget> enabledTargets = GetEnabledTargets(param);
            ICollection<LORVIVIO.Pipeline.Content.ProcessBuilder> builders = new List<LORVIVIO.Pipeline.Content.ProcessBuilder>();
            foreach (ITarget target in enabledTargets)
            {
                builders.Add(CreateSimpleResourcesInCacheForDirectory(param, processors, owner, input, target));
            }
            return (builders);
        }

        /// <summary>
        /// Create N simple resource process builders for each platform in the param.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processors"></param>
        /// <param name="owner"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public static IEnumerable<LORVIVIO.Pipeline.Content.ProcessBuilder> CreateSimpleResourceInCache(IEngineParameters param,
            IProcessorCollection processors, IContentTree owner, IContentNode input)
        {
            // As in the non-cache overload, only files are accepted and the cache setting is
            // checked before any builder is made.
            if (!(input is LORVIVIO.Pipeline.Content.File))
                throw (new ArgumentException("Input needs to be a Content.File", "input"));

            GetResourceCacheRootDir(param);
            IEnumerable<ITarget> enabledTargets = GetEnabledTargets(param);
            ICollection<LORVIVIO.Pipeline.Content.ProcessBuilder> builders = new List<LORVIVIO.Pipeline.Content.ProcessBuilder>();
            foreach (ITarget target in enabledTargets)
            {
                builders.Add(CreateSimpleResourceInCache(param, processors, owner, input, target));
            }
            return (builders);
        }
        #endregion // Simple Resource in Cache Process Builders

        #region Utility Methods
        /// <summary>
        /// Return a list of enabled platform targets.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static IEnumerable<ITarget> GetEnabledTargets(IEngineParameters param)
        {
            List<ITarget> targets = new List<ITarget>();
            // The result follows the order of param.Platforms. A platform listed twice gives its
            // target twice.
            foreach (LORVIVIO.Platform.Platform platform in param.Platforms)
            {
                if (param.Branch.Targets.ContainsKey(platform))
                    targets.Add(param.Branch.Targets[platform]);
            }

            return (targets);
        }

        /// <summary>
        /// Return a list of enabled platform targets that the installer wants
        /// </summary>
        public static IEnumerable<ITarget> GetInstallerEnabledTargets(IBranch branch)
        {
            // These differ from GetEnabledTargets: they use each target's Enabled flag rather than
            // the requested platforms, and the sequence is evaluated lazily.
            return branch.Targets.Where(t => t.Value.Enabled).Select(t => t.Value);
        }

        /// <summary>
        /// Return a list of enabled platforms that the installer wants
        /// </summary>
        public static IEnumerable<LORVIVIO.Platform.Platform> GetInstallerEnabledPlatforms(IBranch branch)
        {
            return branch.Targets.Where(t => t.Value.Enabled).Select(t => t.Value).Select(t => t.Platform);
        }

        /// <summary>
        /// Return the current -cache argument for processing.
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static String GetResourceCacheRootDir(IEngineParameters param)
        {
            // The cache root has to come from one of the processor XML files; without it no cache
            // path can be built.
            if (!Parameters.ContainsKey(LORVIVIO.Pipeline.Core.Constants.RageProcess_ResourceCache))
            {
                param.Log.ErrorCtx(LOG_CTX, "Cache directory not found in parameters!  Internal error.");
                throw new NotSupportedException("Cache directory not found in parameters!  Internal error.");
            }

            String value = (String)Parameters[LORVIVIO.Pipeline.Core.Constants.RageProcess_ResourceCache];
            // Environment tokens are expanded with the branch environment, then the path is made
            // absolute.
            return (Path.GetFullPath(param.Branch.Environment.Subst(value)));
        }
        #endregion // Utility Methods

        #region Private Methods
        /// <summary>
        /// Load XML parameters from process XML file for the Processors we need to find commandline
        /// options from.
        /// </summary>
        private static void LoadParameters()
        {
            // Clearing first means a repeated load holds only the current file contents.
            Parameters.Clear();

            // If RS_TOOLSROOT is not set this is null and Path.Combine throws, which fails the
            // static constructor.
            String toolsRoot = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            foreach (String processor in PlatformProcessors)
            {
                String filename = Path.Combine(toolsRoot, "etc", "processors", String.Format("{0}.xml", processor));
                if (System.IO.File.Exists(filename))
                {
                    // All files load into one dictionary; if two files define the same key, the
                    // merge behaviour depends on Parameters.Load.
                    if (!LORVIVIO.Base.Xml.Parameters.Load(filename, ref Parameters, false, true))
                    {
                        Log.Log__ErrorCtx(LOG_CTX,
                            "Failed to load platform processor parameters from: {0}", filename);
                    }
                }
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Pipeline.Services.Platform namespace
