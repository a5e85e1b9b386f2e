/*
 * Works out the extra content a Ragebuilder-style conversion needs and checks how its run went.
 * ParseLog turns the task log into a pass/fail result using the capture-stats parameters.
 * CacheDependencyParameters reads every parameter whose key looks like "Dependencies(<type>)" into
 * m_fileTypeDependencies, once per instance. AddDependenciesFor then handles each input/output
 * pair: asset-to-asset pairs get per-type parameter paths, texture specification files and BVH
 * bounds outputs, and directory inputs get every cached path that does not use basename. Call
 * CacheDependencyParameters before the Add methods, or they find an empty map and add nothing from
 * parameters. Every change lands in the shared syncDependencies set and in the ProcessBuilder
 * passed by ref.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Services.Platform.Texture;
using LORVIVIO.Pipeline.Core.Attributes;
using Ionic.Zip;
using File = LORVIVIO.Pipeline.Content.File;
using Directory = LORVIVIO.Pipeline.Content.Directory;

namespace LORVIVIO.Pipeline.Processor.Platform
{

    /// <summary>
    /// Derived processors reuse the dependency gathering and log parsing here; AddDependenciesFor
    /// and the helpers it calls are virtual, so subclasses can add to what each pair depends on.
    /// </summary>
    public abstract class RagebuilderBaseProcessor : ProcessorBase
    {
        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="description"></param>
        public RagebuilderBaseProcessor(String description)
            : base(description)
        {
            // Starts empty on purpose, because CacheDependencyParameters treats a non-zero Count
            // as "already cached".
            m_fileTypeDependencies = new Dictionary<FileType, IEnumerable<string>>();
        }
        #endregion // Constructor

        #region IProcessor Interface Methods

        /// <summary>
        /// Returns true only when parsing the Ragebuilder output raised no warnings, so one warning
        /// makes the whole parse report failure.
        /// </summary>
        public override bool ParseLog(IEngineParameters param, IEnumerable<String> taskLogData)
        {
            bool parseWarnings = false;
            // Resource stats are off unless the processor parameters turn them on; the value is
            // cast straight to bool.
            bool captureResourceStats = false;
            if (Parameters.ContainsKey(Constants.RageProcess_CaptureResourceStats))
                captureResourceStats = (bool)Parameters[Constants.RageProcess_CaptureResourceStats];

            // The library default limit is used unless the processor parameters give their own
            // size limit as an int.
            int resourceStatsFileSizeLimit = ResourceStatsLogFile.FILE_SIZE_LIMIT_DEFAULT;
            if (Parameters.ContainsKey(Constants.RageProcess_CaptureResourceStatsSizeLimit))
                resourceStatsFileSizeLimit = (int)Parameters[Constants.RageProcess_CaptureResourceStatsSizeLimit];

            // parseWarnings is an out value, so the false set above is replaced by whatever the
            // parser reports.
            Ragebuilder.ParseRagebuilderOutput(param.Branch, param.Log, taskLogData, captureResourceStats, 
                resourceStatsFileSizeLimit, out parseWarnings);

            return (!parseWarnings);
        }
        #endregion // IProcessor Interface Methods

        #region Methods

        /// <summary>
        /// Cache any additional dependencies for the process when we are building.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        protected virtual void CacheDependencyParameters(IEngineParameters param, IContentTree owner)
        {
            // Already cached.
            if (m_fileTypeDependencies.Count > 0)
                return;

            // Cache dependent parameters.
            foreach (KeyValuePair<String, Object> keyValue in Parameters)
            {
                // The match is case-insensitive and not anchored. A key such as
                // "Dependencies(Drawable)" yields the type text "Drawable"; because ".*" is
                // greedy, the capture runs to the last closing parenthesis.
                Match typeMatch = REGEX_FILETYPE_DEPENDENCIES.Match(keyValue.Key);
                if (typeMatch.Success)
                {
                    // A successful match of this pattern gives group 0 plus the named group, which
                    // makes 2. Any other count is only logged, and the key is still processed.
                    if (2 != typeMatch.Groups.Count)
                        param.Log.Warning(
                            "Dependency FileType unexpected match result '{0}' ({1}).",
                            keyValue.Key, typeMatch.Groups.Count);

                    String typeString = typeMatch.Groups["type"].Value;
                    FileType type;
                    // This overload compares case-sensitively, so the type text must match the
                    // enum member's spelling. A key whose type does not parse is logged and
                    // skipped.
                    if (!Enum.TryParse<FileType>(typeString, out type))
                        param.Log.Warning("Invalid dependency parameter: '{0}'; file type '{1}' not found.",
                            keyValue.Key, typeString);
                    else
                    {
                        // Several keys that name the same file type add to one shared list, not to
                        // separate ones.
                        ICollection<String> paths = null;
                        if (m_fileTypeDependencies.ContainsKey(type))
                            paths = (ICollection<String>)m_fileTypeDependencies[type];
                        else
                        {
                            // The stored value is this List<String>, so the ICollection<String>
                            // cast above holds for every entry made here.
                            paths = new List<String>();
                            m_fileTypeDependencies.Add(type, paths);
                        }

                        // Each element of the parameter value becomes a path through ToString. The
                        // paths are kept unsubstituted so that environment tokens can be expanded
                        // later for each asset.
                        IEnumerable<Object> dependencies = (keyValue.Value as IEnumerable<Object>);
                        paths.AddRange(dependencies.Select(d => d.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Add dependencies for a specific input => output content pair; subclasses
        /// are free to override this method to add additional dependencies.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        /// <param name="syncDependencies"></param>
        /// <param name="process"></param>
        protected virtual void AddDependenciesFor(IEngineParameters param, IContentTree owner,
            ISet<IContentNode> syncDependencies, IContentNode inputNode, IContentNode outputNode, 
            ref ProcessBuilder process)
        {
            // Only Asset-to-Asset pairs and Directory inputs get dependencies; any other pairing
            // leaves the process and the sync set unchanged.
            if (inputNode is Asset && outputNode is Asset)
            {
                Asset inputAsset = (inputNode as Asset);
                Asset outputAsset = (outputNode as Asset);

                AddParameterGenericDependencies(param, owner, syncDependencies, inputAsset, outputAsset, ref process);
                AddTexturePipelineDependencies(param, owner, syncDependencies, inputAsset, outputAsset, ref process);
                // BVH outputs are added only for PS3 and Xbox360 outputs, and only when the input
                // node does not set No_BVH_Generation; a node with no such parameter counts as
                // false.
                if ((outputAsset.Platform == LORVIVIO.Platform.Platform.PS3 || 
                    outputAsset.Platform == LORVIVIO.Platform.Platform.Xbox360) && 
                     inputNode.GetParameter<bool>(Constants.No_BVH_Generation, false) == false)
                    AddBvhDependencies(param, owner, syncDependencies, inputAsset, outputAsset, ref process);
            }
            else if (inputNode is Directory)
            {
                // A directory has no single basename, so it gets only the cached paths that can be
                // resolved without one.
                AddParameterAllGenericDependencies(param, owner, syncDependencies, ref process);
            }
        }

        /// <summary>
        /// Return only generic input file parameter dependencies which use 
        /// %basename% when on non-texture outputs.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        protected virtual void AddParameterGenericDependencies(IEngineParameters param, IContentTree owner,
            ISet<IContentNode> syncDependencies, Asset inputAsset, Asset outputAsset, 
            ref ProcessBuilder process)
        {
            // Check if we have a non-generic dependencies for this type of asset.
            if (!m_fileTypeDependencies.ContainsKey(inputAsset.AssetType))
                return;

            // The paths for this asset type may include a basename token, which is why they are
            // substituted here for each asset rather than when cached.
            IEnumerable<String> dependentPaths = m_fileTypeDependencies[inputAsset.AssetType];
            IEnvironment env = param.Branch.Environment;
            // Push saves the environment and Import loads the branch settings into it. The Pop in
            // finally puts the environment back even if substitution throws, so the basename set
            // below never reaches later calls.
            env.Push();
            param.Branch.Import(env);
            try
            {
                // For an input asset whose Basename is "rock", every path that refers to basename
                // expands to a path for "rock" only.
                env.Add("basename", inputAsset.Basename);

                List<IContentNode> newDependencies = new List<IContentNode>();
                foreach (String path in dependentPaths)
                {
                    String fullPath = env.Subst(path);
                    // A path that is an existing directory becomes a directory node. Everything
                    // else, including paths that do not exist yet, becomes a file node.
                    if (System.IO.Directory.Exists(fullPath))
                        newDependencies.Add(owner.CreateDirectory(fullPath));
                    else
                        newDependencies.Add(owner.CreateFile(fullPath));                
                }
                // Each new node goes both into the sync set and into the process's additional
                // dependent content, so it is synced and also counted as something the process
                // depends on.
                syncDependencies.AddRange(newDependencies);
                process.AdditionalDependentContent.AddRange(newDependencies);
            }
            finally
            {
                env.Pop();
            }
        }

        /// <summary>
        /// Return all generic input file parameter dependencies.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        protected virtual void AddParameterAllGenericDependencies(IEngineParameters param, IContentTree owner,
            ISet<IContentNode> syncDependencies, ref ProcessBuilder process)
        {
            IEnvironment env = param.Branch.Environment;
            env.Push();
            param.Branch.Import(env);
            try
            {
                // Every cached file type is visited, so a directory input depends on the
                // basename-free paths of all types together.
                foreach (KeyValuePair<FileType, IEnumerable<string>> kvp in m_fileTypeDependencies)
                {
                    // Skipping is a plain case-sensitive substring test, so any path containing
                    // "basename" anywhere is left out.
                    IEnumerable<String> pathsWithoutBasename = kvp.Value.Where(v => !(v.Contains("basename")));
                    List<IContentNode> newDependencies = new List<IContentNode>();
                    foreach (string path in pathsWithoutBasename)
                    {
                        string fullPath = env.Subst(path);
                        if (System.IO.Directory.Exists(fullPath))
                            newDependencies.Add(owner.CreateDirectory(fullPath));
                        else
                            newDependencies.Add(owner.CreateFile(fullPath));
                    }
                    syncDependencies.AddRange(newDependencies);
                    process.AdditionalDependentContent.AddRange(newDependencies);
                }
            }
            finally
            {
                env.Pop();
            }
        }

        /// <summary>
        /// Return dependencies for the texture pipeline; note our input FileState
        /// is Dependency for all generic texture parameters only.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        /// <param name="inputAsset"></param>
        /// <param name="outputAsset"></param>
        protected virtual void AddTexturePipelineDependencies(IEngineParameters param, IContentTree owner,
            ISet<IContentNode> syncDependencies, Asset inputAsset, Asset outputAsset, 
            ref ProcessBuilder process)
        {
            // Specifications are parsed for a particular target; with no target for the output
            // platform, the error is logged and no texture dependencies are added.
            if (!param.Branch.Targets.ContainsKey(outputAsset.Platform))
            {
                param.Log.Error("Internal error: asset platform not found for texture pipeline dependencies.");
                return;
            }
            ITarget target = param.Branch.Targets[outputAsset.Platform];

            // Only these five asset types are opened as zip files to look for texture
            // specifications. ZipArchive, CutsceneMetadata and all other types add nothing here.
            switch (inputAsset.AssetType)
            {
            case FileType.DrawableDictionary:
            case FileType.Drawable:
            case FileType.Fragment:
            case FileType.TextureDictionary:
            case FileType.WaterFile:          
                try
                {
                    // A missing input file silently adds no texture dependencies, and no error is
                    // logged.
                    if (System.IO.File.Exists(inputAsset.AbsolutePath))
                    {
                        using (ZipFile zip = ZipFile.Read(inputAsset.AbsolutePath))
                        {
                            foreach (ZipEntry entry in zip.Entries)
                            {
                                try
                                {
                                    // Entries that are not texture specifications are skipped, so
                                    // a zip with none of them adds nothing.
                                    if (!Specification.IsSpecification(entry.FileName))
                                        continue;

                                    // Load and inspect texture specification.
                                    using (MemoryStream specificationData = new MemoryStream())
                                    {
                                        // Extract leaves the stream at its end; the Seek rewinds
                                        // it so the Specification constructor reads from the first
                                        // byte.
                                        entry.Extract(specificationData);
                                        specificationData.Seek(0, SeekOrigin.Begin);
                                        ISpecification spec = new Specification(target, specificationData);

                                        // Specification filenames and image files become extra
                                        // dependent content. Resource textures become real process
                                        // inputs, and all three kinds go into the sync set.
                                        IEnumerable<IContentNode> specDependencies = spec.Filenames.Select(s => owner.CreateFile(s));
                                        IEnumerable<IContentNode> imageDependencies = spec.ImageFiles.Select(s => owner.CreateFile(s));
                                        IEnumerable<IContentNode> resourceDependencies = spec.ResourceTextures.Select(s => owner.CreateFile(s.AbsolutePath));
                                        syncDependencies.AddRange(specDependencies);
                                        syncDependencies.AddRange(imageDependencies);
                                        syncDependencies.AddRange(resourceDependencies);
                                        process.AdditionalDependentContent.AddRange(specDependencies);
                                        process.AdditionalDependentContent.AddRange(imageDependencies);
                                        process.Inputs.AddRange(resourceDependencies);

                                        // The ".tif" substring test also matches ".tiff" paths;
                                        // the mismatch is only logged and processing goes on.
                                        if (spec.SkipProcessing && spec.ResourceTextures.Any(tex => tex.AbsolutePath.IndexOf(".tif") > -1))
                                        {
                                            param.Log.Error("Mis-configured texture specification '{0}:{1}': skipProcessing set with tiff input texture!",
                                                inputAsset.AbsolutePath, entry.FileName);
                                        }

                                        // When imageSplitHD and skipProcessing are both set, only
                                        // a warning is logged and no HD output is added.
                                        if (spec.ImageSplitHD && spec.SkipProcessing)
                                        {
                                            param.Log.Warning("Mis-configured texture specification '{0}:{1}': imageSplitHD and skipProcessing set!",
                                                inputAsset.AbsolutePath, entry.FileName);
                                        }
                                        else if (spec.ImageSplitHD && !spec.SkipProcessing)
                                        {
                                            // Builds the HD texture dictionary path from the
                                            // output's folder and name with a suffix for each
                                            // type. A Drawable output "out/tree.X" becomes
                                            // "out/tree+hidd.X"; WaterFile matches no case, so it
                                            // keeps the plain name.
                                            String ext = Path.GetExtension(outputAsset.AbsolutePath);
                                            StringBuilder hdTxdOutputPathStr = new StringBuilder();
                                            hdTxdOutputPathStr.Append(Path.Combine(
                                                Path.GetDirectoryName(outputAsset.AbsolutePath),
                                                Path.GetFileNameWithoutExtension(outputAsset.AbsolutePath)));
                                            switch (inputAsset.AssetType)
                                            {
                                            case FileType.DrawableDictionary:
                                                hdTxdOutputPathStr.AppendFormat("+hidr{0}", ext);
                                                break;
                                            case FileType.Drawable:
                                                hdTxdOutputPathStr.AppendFormat("+hidd{0}", ext);
                                                break;
                                            case FileType.Fragment:
                                                hdTxdOutputPathStr.AppendFormat("+hifr{0}", ext);
                                                break;
                                            case FileType.TextureDictionary:
                                                hdTxdOutputPathStr.AppendFormat("+hi{0}", ext);
                                                break;
                                            }

                                            String hdTxdOutputPath = hdTxdOutputPathStr.ToString();
                                            ITarget outputTarget = param.Branch.Targets[outputAsset.Platform];
                                            string nativeTXDExtension = FileTypeUtils.GetExportExtension(FileType.TextureDictionary);
                                            string platformNativeTXDExtension = PlatformPathConversion.ConvertExtensionToPlatform(outputTarget, nativeTXDExtension);

                                            // The extension added above is replaced with the
                                            // platform's texture dictionary extension, so only the
                                            // "+hi..." suffix remains from the original name.
                                            hdTxdOutputPath = Path.ChangeExtension(hdTxdOutputPath, platformNativeTXDExtension);
                                            IContentNode hdTxdOutput = owner.CreateAsset(hdTxdOutputPath, outputAsset.Platform);
                                            // Several specification entries in one zip can each
                                            // ask for a split, so the output is added only once.
                                            if (!process.Outputs.Contains(hdTxdOutput))
                                                process.Outputs.Add(hdTxdOutput);

                                            // Add as a HDTXD output parameter.
                                            if (!outputAsset.Parameters.ContainsKey(Constants.Asset_HDTXD))
                                                outputAsset.Parameters.Add(Constants.Asset_HDTXD, hdTxdOutput);
                                        }
                                    } // using
                                }
                                catch (Exception ex)
                                {
                                    // A bad entry is logged with both the zip path and the entry
                                    // name, and the loop goes on to the next entry.
                                    param.Log.Error("Error loading texture specification {0}:{1}.",
                                        inputAsset.AbsolutePath, entry.FileName);
                                    param.Log.Exception(ex, "Exception loading texture specification.");
                                }
                            }
                        } // using    
                    }
                }
                catch (ZipException ex)
                {
                    // A zip read failure stops all texture dependency work for this asset, and
                    // both the exception and the path are logged.
                    param.Log.ToolException(ex, "Ionic.Zip read exception during texture dependency fetch.");
                    param.Log.Error("Error reading Zip file: {0}.",
                        inputAsset.AbsolutePath);
                }
                catch (Exception ex)
                {
                    param.Log.ToolException(ex, "Unhandled exception during texture dependency fetch.");
                    param.Log.Error("Error reading Zip file: {0}.",
                        inputAsset.AbsolutePath);
                }
                // Whatever failed above, the method returns normally and the process keeps the
                // dependencies gathered before the failure.
                break;

            case FileType.ZipArchive:
            case FileType.CutsceneMetadata:
                // No-op.
                break;
            }
        }

        /// <summary>
        /// Return dependencies for the BVH generation process.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="owner"></param>
        /// <param name="inputAsset"></param>
        /// <param name="outputAsset"></param>
        protected virtual void AddBvhDependencies(IEngineParameters param, IContentTree owner,
            ISet<IContentNode> syncDependencies, Asset inputAsset, Asset outputAsset,
            ref ProcessBuilder process)
        {
            // As with textures, the bounds extension depends on the output platform's target, so a
            // missing target logs an error and adds nothing.
            if (!param.Branch.Targets.ContainsKey(outputAsset.Platform))
            {
                param.Log.Error("Internal error: asset platform not found for BVH dependencies.");
                return;
            }
            ITarget target = param.Branch.Targets[outputAsset.Platform];

            // No input file means no BVH output is added, and nothing is logged.
            if (!System.IO.File.Exists(inputAsset.AbsolutePath))
                return;

            ITarget outputTarget = param.Branch.Targets[outputAsset.Platform];
            // Only drawables, drawable dictionaries and fragments produce bounds; every other type
            // returns here.
            switch (inputAsset.AssetType)
            {
            case FileType.Drawable:
            case FileType.DrawableDictionary:
            case FileType.Fragment:
                // No-op.
                break;
            default:
                return;
            }

            // Add bound geometry/BVH output.
            string geomExt = (inputAsset.AssetType == FileType.Drawable) ? 
                                FileTypeUtils.GetExportExtension(FileType.BoundsFile) : 
                                FileTypeUtils.GetExportExtension(FileType.BoundsDictionary);
            // A single drawable uses the bounds file extension and the other two types use the
            // bounds dictionary extension, converted to the platform's form.
            string platformExt = PlatformPathConversion.ConvertExtensionToPlatform(outputTarget, geomExt);
            StringBuilder filenameStr = new StringBuilder();
            // The bounds output sits next to the converted asset with the same name and the new
            // extension, for example "out/tree.<output ext>" becomes "out/tree.<platformExt>".
            filenameStr.Append(Path.Combine(Path.GetDirectoryName(outputAsset.AbsolutePath),
                Path.GetFileNameWithoutExtension(outputAsset.AbsolutePath)));
            filenameStr.AppendFormat(".{0}", platformExt);
            String outputFilename = filenameStr.ToString();
            IContentNode output = owner.CreateAsset(outputFilename, outputAsset.Platform);
            // Stops the same bounds output from being added twice if this method runs again for
            // the same process.
            if (!process.Outputs.Contains(output))
                process.Outputs.Add(output);
        }
        #endregion // Methods

        #region Private Data
        /// <summary>
        /// Maps each file type to its unsubstituted dependency path templates. It is filled once by
        /// CacheDependencyParameters and then only read.
        /// </summary>
        private IDictionary<FileType, IEnumerable<string>> m_fileTypeDependencies;
        #endregion // Private Data

        #region Private Static Data
        /// <summary>
        /// Matches parameter keys that declare per-type dependencies and captures the type name
        /// between the parentheses.
        /// </summary>
        private static readonly Regex REGEX_FILETYPE_DEPENDENCIES = new Regex(@"Dependencies\((?<type>.*)\)",
                                                                            RegexOptions.IgnoreCase);
        #endregion // Private Static Data
    }

} // LORVIVIO.Pipeline.Processor.Platform namespace
