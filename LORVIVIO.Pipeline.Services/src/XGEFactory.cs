using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Services
{
    /// <summary>
    /// This provides the functionality to create a new XGE project template
    /// that already has all the standard tools that are common to all the pipeline
    /// applications already added. 
    /// </summary>
    public static class XGEFactory
    {
        #region Constants
        /// <summary>
        /// Exported (animation only) map metadata. (C# Version)
        /// </summary>
        private static readonly String MAP_METADATA_SERIALISER =
            "$(toolsbin)/MapExport/MapExportIDEIPL.exe";
        /// <summary>
        /// Like every tool path here, the $(...) tokens stay unexpanded until a factory method
        /// passes the path through Environment.Subst.
        /// </summary>
        private static readonly String MAP_METADATA_SERIALISER2 =
            "$(toolsroot)/ironlib/bin/maps/LORVIVIO.Pipeline.MapExportMetadata.exe";

        /// <summary>
        /// Path to the Asset Combine processor tool.
        /// </summary>
        private static readonly String MAP_ASSETCOMBINE_PROCESSOR =
            "$(toolsroot)/ironlib/bin/maps/LORVIVIO.Pipeline.MapAssetCombine.exe";

        /// <summary>
        /// Path to the Map Bounds Exporter tool.
        /// </summary>
        private static readonly String MAP_BOUNDS_PROCESSOR =
            "$(toolsroot)/ironlib/bin/maps/LORVIVIO.Pipeline.BoundsProcessor.exe";

        /// <summary>
        /// Path to the Instance Placement Exporter tool.
        /// </summary>
        private static readonly String INSTANCE_PLACEMENT_PROCESSOR =
            "$(toolsroot)/ironlib/bin/maps/LORVIVIO.Pipeline.InstancePlacementProcessor.exe";

        /// <summary>
        /// Path to the material preset processor tool.
        /// </summary>
        private static readonly String MATERIAL_PRESET_PROCESSOR =
            "$(toolsroot)/ironlib/bin/LORVIVIO.Pipeline.MaterialPresetConverter.exe";

        /// <summary>
        /// Path to map collision processor tool.
        /// </summary>
        private static readonly String MAP_COLLISION_PROCESSOR =
            "$(toolsroot)/ironlib/bin/maps/LORVIVIO.Pipeline.CollisionProcessor.exe";

        /// <summary>
        /// Path to animation clipgroup processor tool.
        /// </summary>
        private static readonly String TOOL_CLIP_GROUP =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.ClipGroup.exe";

        /// <summary>
        /// Path to animation merging/fixup tool.
        /// </summary>
        private static readonly String TOOL_COALESCE =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Coalesce.exe";

        /// <summary>
        /// Path to the animation compression tool.
        /// </summary>
        private static readonly String TOOL_COMPRESS=
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Compress.exe";

        /// <summary>
        /// Path to the animation dictionary meta data generation tool.
        /// </summary>
        private static readonly String TOOL_INGAME_DICTIONARY_METADATA =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.DictionaryMetadata.exe";

        /// <summary>
        /// Path to the animation post process tool.
        /// </summary>
        private static readonly String TOOL_INGAME_POSTPROCESS =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Postprocess.exe";
            
        /// <summary>
        /// Path to the cutscene lighting data building tool.
        /// </summary>
        private static readonly String TOOL_CUTSCENE_MERGE_LIGHTS =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.MergeLights.exe";
            
        /// <summary>
        /// Path to the cutscene facial data building tool.
        /// </summary>
        private static readonly String TOOL_CUTSCENE_MERGE_FACIAL =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.MergeFacial.exe";
        
        /// <summary>
        /// Path to the cutfile section tool
        /// </summary>
        private static readonly String TOOL_CUTSCENE_SECTION =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.Section.exe";
        
        /// <summary>
        /// Path to the cutfile finalise tool
        /// </summary>
        private static readonly String TOOL_CUTSCENE_FINALISE_CUTFILE =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.FinaliseCutfile.exe";

        /// <summary>
        /// Path to the cutscene post processing tool.
        /// </summary>
        private static readonly String TOOL_CUTSCENE_POSTPROCESS =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.Postprocess.exe";

        /// <summary>
        /// Path to the cutscene concatenation tool.
        /// </summary>
        private static readonly String TOOL_CUTSCENE_CONCATENATION =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenation.exe";
         
        /// <summary>
        /// Path to the cutscene lighting concatenation tool.
        /// </summary>
        private static readonly String TOOL_CUTSCENE_CONCATENATION_LIGHTING =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenationLighting.exe";
        
        /// <summary>
        /// Path to the Cutscene DOF Injector tool.
        /// </summary>
        private static readonly String TOOL_CUTSCENE_INJECT_DOF =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.InjectDof.exe";

        /// <summary>
        /// Path to the Cutscene Prefix Injector tool.
        /// </summary>
        private static readonly String TOOL_CUTSCENE_INJECT_PREFIX =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.InjectPrefix.exe";            
            
        /// <summary>
        /// Path to the Cutscene Subtitle Injector tool.
        /// </summary>
        private static readonly String TOOL_CUTSCENE_MERGE_SUBTITLE =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.MergeSubtitle.exe";    
            
        /// <summary>
        /// Path to the Cutscene External Animation Injector tool.
        /// </summary>
        private static readonly String TOOL_CUTSCENE_MERGE_EXTERNAL =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.MergeExternal.exe";    

        /// <summary>
        /// Path to the clip dictionary processing tool.
        /// </summary>
        private static readonly String TOOL_CLIPDICTIONARY =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.ClipDictionary.exe";
        
        /// <summary>
        /// Path to the Cutscene Slice and Dice tool.
        /// </summary>
        private static readonly String TOOL_CUTSCENE_SLICE_DICE =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.SliceDice.exe";
        
        /// <summary>
        /// Path to the Cutscene Data Merge
        /// </summary>
        private static readonly String TOOL_CUTSCENE_MERGE =
            "$(toolsroot)/ironlib/bin/anim/LORVIVIO.Pipeline.Animation.Cutscene.CutsceneMerge.exe";
        
        /// <summary>
        /// Common pipeline tools.
        /// </summary>
        private static readonly String TOOL_ASSET_EXTRACTION =
                "$(toolsroot)/ironlib/lib/LORVIVIO.Pipeline.ZipExtract.exe";
        /// <summary>
        /// Looked up through CommonToolType.AssetPacker, which GetZipTool returns.
        /// </summary>
        private static readonly String TOOL_ASSET_PACKER =
            "$(toolsroot)/ironlib/lib/LORVIVIO.Pipeline.ZipCreate.exe";
        private static readonly String TOOL_LOD_GENERATION =
            "$(toolsroot)/ironlib/lib/LORVIVIO.Pipeline.Rage.FragmentGenerator.exe";
        private const String TOOL_ASSET_PROCESSOR =
            "$(toolsroot)/ironlib/bin/LORVIVIO.Pipeline.AssetProcessor.exe";

        /// <summary>
        /// Path to the Rpf Creation tool.
        /// </summary>
        private static readonly String TOOL_RPF_CREATE =
            "$(toolsroot)/ironlib/lib/LORVIVIO.Pipeline.RpfCreate.exe";

        /// <summary>
        /// Path to the Rpf Manifest tool.
        /// </summary>
        private static readonly String TOOL_RPF_MANIFEST =
            "$(toolsroot)/ironlib/lib/LORVIVIO.Pipeline.RpfManifest.exe";

        /// <summary>
        /// Path to texture export tool.
        /// </summary>
        private static readonly String TOOL_TEXTURE_EXPORT =
            "$(toolsroot)/ironlib/bin/TextureExport.exe";

        /// <summary>
        /// Script compiler tool.
        /// </summary>
        private static readonly String TOOL_SCRIPT_COMPILER =
            "$(script)/sc.exe";
        private static readonly String TOOL_SCRIPT_RESOURCE_COMPILER =
            "$(script)/scriptrc.exe";
        private static readonly String TOOL_SCRIPT_RESOURCE_COMPILER_x64 =
            "$(script)/scriptrc_x64.exe";

        /// <summary>
        /// Dictionary object that maps the enum for each of the common tools to 
        /// their win cmd definitions.
        /// </summary>
        private static IDictionary<CommonToolType, String> m_CommonTools =
            new Dictionary<CommonToolType, String>()
            {
                { CommonToolType.AssetExtract, XGEFactory.TOOL_ASSET_EXTRACTION },
                { CommonToolType.AssetPacker, XGEFactory.TOOL_ASSET_PACKER },
                { CommonToolType.LodGenerator, XGEFactory.TOOL_LOD_GENERATION },
                { CommonToolType.AssetProcessor, XGEFactory.TOOL_ASSET_PROCESSOR }
            };

        /// <summary>
        /// Dictionary object that maps the enum for each of the animation tools to 
        /// their win cmd definitions.
        /// </summary>
        private static IDictionary<AnimationToolType, String> m_AnimationTools =
            new Dictionary<AnimationToolType, String>()
            {
                { AnimationToolType.ClipGroup, XGEFactory.TOOL_CLIP_GROUP },
                { AnimationToolType.Coalesce, XGEFactory.TOOL_COALESCE },
                { AnimationToolType.Compress, XGEFactory.TOOL_COMPRESS },
                { AnimationToolType.DictionaryMetadata, XGEFactory.TOOL_INGAME_DICTIONARY_METADATA },
                { AnimationToolType.IngamePostprocess, XGEFactory.TOOL_INGAME_POSTPROCESS },
                { AnimationToolType.CutsceneMergeLights, XGEFactory.TOOL_CUTSCENE_MERGE_LIGHTS },
                { AnimationToolType.CutsceneMergeFacial, XGEFactory.TOOL_CUTSCENE_MERGE_FACIAL },
                { AnimationToolType.CutsceneSection, XGEFactory.TOOL_CUTSCENE_SECTION },
                { AnimationToolType.CutsceneFinaliseCutfile, XGEFactory.TOOL_CUTSCENE_FINALISE_CUTFILE },
                { AnimationToolType.CutscenePostprocess, XGEFactory.TOOL_CUTSCENE_POSTPROCESS },
                { AnimationToolType.CutsceneConcatenation, XGEFactory.TOOL_CUTSCENE_CONCATENATION },
                { AnimationToolType.CutsceneMergeSubtitles, XGEFactory.TOOL_CUTSCENE_MERGE_SUBTITLE },
                { AnimationToolType.CutsceneConcatenationLighting, XGEFactory.TOOL_CUTSCENE_CONCATENATION_LIGHTING },
                { AnimationToolType.CutsceneInjectDof, XGEFactory.TOOL_CUTSCENE_INJECT_DOF },
                { AnimationToolType.CutsceneInjectPrefix, XGEFactory.TOOL_CUTSCENE_INJECT_PREFIX },
                { AnimationToolType.CutsceneMergeExternal, XGEFactory.TOOL_CUTSCENE_MERGE_EXTERNAL },
                { AnimationToolType.ClipDictionaryProcess, XGEFactory.TOOL_CLIPDICTIONARY },
                { AnimationToolType.CutsceneSliceDice, XGEFactory.TOOL_CUTSCENE_SLICE_DICE },
                { AnimationToolType.CutsceneMerge, XGEFactory.TOOL_CUTSCENE_MERGE }
            };

        /// <summary>
        /// Dictionary object that maps the enum for each of the map tools to
        /// their win cmd definitions.
        /// </summary>
        private static IDictionary<MapToolType, String> m_MapTools =
            new Dictionary<MapToolType, String>()
            {
                { MapToolType.AssetCombineProcessor, XGEFactory.MAP_ASSETCOMBINE_PROCESSOR },
                { MapToolType.BoundsProcessor, XGEFactory.MAP_BOUNDS_PROCESSOR },
                { MapToolType.MetadataSerialiser, XGEFactory.MAP_METADATA_SERIALISER },
                { MapToolType.MetadataSerialiser2, XGEFactory.MAP_METADATA_SERIALISER2 },
                { MapToolType.InstancePlacementProcessor, XGEFactory.INSTANCE_PLACEMENT_PROCESSOR },
                { MapToolType.CollisionProcessor, XGEFactory.MAP_COLLISION_PROCESSOR }
            };

        /// <summary>
        /// Dictionary object that maps the enum for each of the rpf tools to their
        /// win cmd definitions.
        /// </summary>
        private static IDictionary<RpfToolType, String> m_RpfTools =
            new Dictionary<RpfToolType, String>()
            {
                { RpfToolType.RpfCreate, XGEFactory.TOOL_RPF_CREATE },
                { RpfToolType.RpfManifest, XGEFactory.TOOL_RPF_MANIFEST }
            };

        /// <summary>
        /// Each tool map has to hold an entry for every enum value that callers request. A value
        /// without an entry makes the factory lookup throw KeyNotFoundException.
        /// </summary>
        private static IDictionary<TextureToolType, String> m_TextureTools =
            new Dictionary<TextureToolType, String>()
            {
                { TextureToolType.TextureExport, XGEFactory.TOOL_TEXTURE_EXPORT }
            };

        private static IDictionary<MaterialToolType, String> m_MaterialTools =
            new Dictionary<MaterialToolType, String>()
            {
                { MaterialToolType.MaterialPresetConverter, XGEFactory.MATERIAL_PRESET_PROCESSOR }
            };

        private static IDictionary<ScriptToolType, String> m_ScriptTools =
            new Dictionary<ScriptToolType, String>()
            {
                { ScriptToolType.ScriptCompiler, XGEFactory.TOOL_SCRIPT_COMPILER },
                { ScriptToolType.ScriptResourceCompiler, XGEFactory.TOOL_SCRIPT_RESOURCE_COMPILER },
                { ScriptToolType.ScriptResourceCompilerX64, XGEFactory.TOOL_SCRIPT_RESOURCE_COMPILER_x64 },
            };
        #endregion // Constants

        #region Static Controller Methods
        /// <summary>
        /// Starts an XGE build.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="project"></param>
        /// <param name="title"></param>
        /// <param name="logfile"></param>
        /// <param name="rebuild"></param>
        /// <param name="showcmd"></param>
        /// <param name="show_monitor"></param>
        /// <returns></returns>
        public static bool Start(IBranch branch, LORVIVIO.Interop.Incredibuild.XGE.IProject project, 
            String title, String logfile, bool rebuild = false, 
            bool showcmd = true, bool show_monitor = true)
        {
            // Write XGE XML Project File
            String tempDir = GetTempDirectory(branch);
            // Spaces in the project name become underscores. "Map Export" gives "Map_Export.xml"
            // in the branch's xge cache folder. Two projects with the same name write to the same
            // file.
            String xmlFilename = Path.Combine(tempDir,
                String.Format("{0}.xml", project.Name.Replace(' ', '_')));
            // The project XML must be on disk before XGE starts, because XGE is given only the
            // file name.
            project.Write(xmlFilename);

            // Start XGE
            return LORVIVIO.Interop.Incredibuild.XGE.XGE.Start(title, xmlFilename, 
                logfile, rebuild, showcmd, show_monitor);
        }

        /// <summary>
        /// Return the XGE temporary cache directory path.
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        public static String GetTempDirectory(IBranch branch)
        {
            LORVIVIO.Configuration.IProject project = branch.Project;
            // For example, cache "X:\cache" and branch "dev" give "X:\cache\dev\xge". Start writes
            // here and ClearTempDirectory deletes it.
            return (Path.Combine(project.CacheDirectory, branch.Name, "xge"));
        }

        /// <summary>
        /// Clear the XGE temporary cache directory.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="branch"></param>
        public static void ClearTempDirectory(ILog log, IBranch branch)
        {
            String xgeDir = GetTempDirectory(branch);
            // If the directory is missing, nothing is done and nothing is logged.
            if (Directory.Exists(xgeDir))
            {
                try
                {
                    // Files are deleted before the recursive directory delete. Any failure is
                    // logged and not rethrown, so files deleted before the failure stay deleted.
                    IEnumerable<String> files = Directory.EnumerateFiles(xgeDir, "*.*", 
                        SearchOption.AllDirectories);
                    foreach (String file in files)
                        File.Delete(file);
                    Directory.Delete(xgeDir, true);
                    log.Message("XGE temporary cache directory cleared.");
                }
                catch (Exception ex)
                {
                    log.ToolException(ex, "Error clearing XGE temporary cache directory.");
                }
            }
        }
        #endregion // Static Controller Methods

        #region Map Tool Factory Methods
        /// <summary>
        /// Returns a map processing tool for the pipeline that matches the tool type specified.
        /// </summary>
        /// <param name="log">Log to send status messages to.</param>
        /// <param name="config">Game configuration data.</param>
        /// <returns></returns>
        public static ITool GetMapProcessorTool(IUniversalLog log, IConfig config, MapToolType toolType, String toolName, bool allow_remote = true)
        {
            // A local-only tool gets a " [local]" suffix, so "Bounds" becomes "Bounds [local]".
            // This keeps its name separate from the remote variant when both are in one project.
            toolName = allow_remote ? toolName : toolName + " [local]";
            // The dictionary indexer throws KeyNotFoundException for a tool type with no path.
            // Subst then expands the $(...) tokens for the configured environment.
            String toolPath = config.Environment.Subst(m_MapTools[toolType]);
            // Tools are created with empty arguments, so each task must supply its own command
            // line.
            return (new LORVIVIO.Interop.Incredibuild.XGE.Tool(toolName, toolPath, String.Empty) { AllowRemote = allow_remote });
        }
        #endregion // Map Tool Factor Methods

        #region Animation Tool Factory Methods
        /// <summary>
        /// Returns a animation processing tool for the pipeline that matches the tool type specified.
        /// </summary>
        /// <param name="log">Log to send status messages to.</param>
        /// <param name="config">Game configuration data.</param>
        /// <returns></returns>
        public static ITool GetAnimationProcessorTool(IUniversalLog log, IConfig config, AnimationToolType toolType, String toolName, bool allow_remote = true)
        {
            // The " [local]" suffix and lookup rules match GetMapProcessorTool.
            toolName = allow_remote ? toolName : toolName + " [local]";
            String toolPath = config.Environment.Subst(m_AnimationTools[toolType]);
            return (new LORVIVIO.Interop.Incredibuild.XGE.Tool(toolName, toolPath, String.Empty) { AllowRemote = allow_remote });
        }
        #endregion // Animation Tool Factor Methods

        #region Common Tool Factory Methods
        /// <summary>
        /// Returns a common processing tool for the pipeline that matches the tool type specified.
        /// </summary>
        /// <param name="log">Log to send status messages to.</param>
        /// <param name="config">Game configuration data.</param>
        /// <returns></returns>
        public static ITool GetProcessorTool(IUniversalLog log, IConfig config,
            CommonToolType toolType, String toolName, bool allow_remote=true)
        {
            // The " [local]" suffix and lookup rules match GetMapProcessorTool.
            toolName = allow_remote ? toolName : toolName + " [local]";
            String toolPath = config.Environment.Subst(m_CommonTools[toolType]);
            return (new LORVIVIO.Interop.Incredibuild.XGE.Tool(toolName, toolPath, String.Empty) { AllowRemote = allow_remote });
        }

        /// <summary>
        /// Returns the zip packer tool.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="config"></param>
        /// <param name="toolName"></param>
        /// <param name="allow_remote"></param>
        /// <returns></returns>
        public static ITool GetZipTool(IUniversalLog log, IConfig config, String toolName,
            bool allow_remote = true)
        {
            // Only fixes the tool type; the naming and remote rules come from GetProcessorTool.
            return (GetProcessorTool(log, config, CommonToolType.AssetPacker, toolName, allow_remote));
        }

        /// <summary>
        /// Returns the asset processor tool.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="config"></param>
        /// <param name="toolName"></param>
        /// <param name="allow_remote"></param>
        /// <returns></returns>
        public static ITool GetAssetProcessorTool(IUniversalLog log, IConfig config, String toolName,
            bool allow_remote = true)
        {
            // Only fixes the tool type; the naming and remote rules come from GetProcessorTool.
            return (GetProcessorTool(log, config, CommonToolType.AssetProcessor, toolName, allow_remote));
        }
        #endregion // Common Tool Factory Methods

        #region Rpf Tool Factory Methods
        /// <summary>
        /// Returns an rpf tool for the pipeline that matches the tool type specified.
        /// </summary>
        /// <param name="log">Log to send status messages to.</param>
        /// <param name="config">Game configuration data.</param>
        /// <returns></returns>
        public static ITool GetRpfTool(IUniversalLog log, IConfig config, 
            String toolName, RpfToolType toolType, bool allow_remote=true)
        {
            // The " [local]" suffix and lookup rules match GetMapProcessorTool, though here the
            // name comes before the type.
            toolName = allow_remote ? toolName : toolName + " [local]";
            String toolPath = config.Environment.Subst(m_RpfTools[toolType]);
            return (new LORVIVIO.Interop.Incredibuild.XGE.Tool(toolName, toolPath, String.Empty) { AllowRemote = allow_remote });
        }
        #endregion // Rpf Tool Factory Methods

        #region Ragebuilder Tool Factory Methods
        /// <summary>
        /// Returns the Ragebuilder conversion tool for a target; or null if
        /// the target platform has no conversion tools.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="allow_remote"></param>
        /// <returns></returns>
        public static ITool GetRagebuilderTool(ITarget target, bool allow_remote = true)
        {
            // Returns null when the platform has no conversion tools, so callers must check the
            // result before adding it.
            if (!target.Branch.PlatformConversionTools.ContainsKey(target.Platform))
                return (null);

            String title = String.Empty;
            // The local marker goes inside the brackets, as in "Ragebuilder Convert [PS3, local]",
            // instead of the " [local]" suffix used elsewhere.
            if (allow_remote)
                title = String.Format("Ragebuilder Convert [{0}]", target.Platform);
            else
                title = String.Format("Ragebuilder Convert [{0}, local]", target.Platform);
            String tool = target.GetRagebuilderExecutable();
            // The path comes from the target rather than from a tool map, so it is not passed
            // through Subst here.
            return new LORVIVIO.Interop.Incredibuild.XGE.Tool(title) { Path = tool, AllowRemote = allow_remote };
        }
        #endregion // Ragebuilder Tool Factory Methods

        #region Texture Tool Factory Methods
        /// <summary>
        /// Returns a texture tool for the pipeline that matches the tool type specified.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="config"></param>
        /// <param name="toolName"></param>
        /// <param name="toolType"></param>
        /// <param name="allow_remote"></param>
        /// <returns></returns>
        public static ITool GetTextureTool(IUniversalLog log, IConfig config,
            String toolName, TextureToolType toolType, bool allow_remote = true)
        {
            // The " [local]" suffix and lookup rules match GetMapProcessorTool.
            toolName = allow_remote ? toolName : toolName + " [local]";

            String toolPath = config.Environment.Subst(m_TextureTools[toolType]);
            return (new LORVIVIO.Interop.Incredibuild.XGE.Tool(toolName, toolPath, String.Empty) { AllowRemote = allow_remote });
        }
        #endregion // Texture Tool Factory Methods

        #region Material Tool Factory Methods
        /// <summary>
        /// Returns a material tool for the pipeline that matches the tool type specified.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="config"></param>
        /// <param name="toolName"></param>
        /// <param name="toolType"></param>
        /// <param name="allow_remote"></param>
        /// <returns></returns>
        public static ITool GetMaterialTool(IUniversalLog log, IConfig config,
            String toolName, MaterialToolType toolType, bool allow_remote = true)
        {
            // The " [local]" suffix and lookup rules match GetMapProcessorTool.
            toolName = allow_remote ? toolName : toolName + " [local]";

            String toolPath = config.Environment.Subst(m_MaterialTools[toolType]);
            return (new LORVIVIO.Interop.Incredibuild.XGE.Tool(toolName, toolPath, String.Empty) { AllowRemote = allow_remote });
        }
        #endregion // Material Tool Factory Methods

        #region Script Tool Factory Methods
        /// <summary>
        /// Returns a script tool for the pipeline that matches the tool type specified.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="toolName"></param>
        /// <param name="toolType"></param>
        /// <param name="allow_remote"></param>
        /// <returns></returns>
        public static ITool GetScriptTool(IBranch branch,
            String toolName, ScriptToolType toolType, bool allow_remote = true)
        {
            // The " [local]" suffix and lookup rules match GetMapProcessorTool.
            toolName = allow_remote ? toolName : toolName + " [local]";

            // Tokens are expanded with the branch's environment instead of a config, so $(script)
            // resolves per branch.
            String toolPath = branch.Environment.Subst(m_ScriptTools[toolType]);
            return (new LORVIVIO.Interop.Incredibuild.XGE.Tool(toolName, toolPath, String.Empty) { AllowRemote = allow_remote });
        }
        #endregion // Script Tool Factory Methods

        #region Enumerators
        /// <summary>
        /// These values key m_MapTools. A new value needs a matching path entry, or the map factory
        /// throws.
        /// </summary>
        public enum MapToolType
        {
            AssetCombineProcessor,
            BoundsProcessor,
            MetadataSerialiser,
            MetadataSerialiser2,
            InstancePlacementProcessor,
            CollisionProcessor,
        }

        /// <summary>
        /// These values key m_AnimationTools. A value without an entry there makes
        /// GetAnimationProcessorTool throw.
        /// </summary>
        public enum AnimationToolType
        {
            ClipGroup,
            Coalesce,
            Compress,
            Extract,
            IngamePostprocess,
            DictionaryMetadata,
            CutsceneMergeLights,
            CutsceneMergeFacial,
            CutsceneSection,
            CutsceneFinaliseCutfile,
            CutscenePostprocess,
            CutsceneConcatenation,
            CutsceneMergeSubtitles,
            CutsceneConcatenationLighting,
            CutsceneInjectDof,
            CutsceneInjectPrefix,
            CutsceneMergeExternal,
            ClipDictionaryProcess,
            CutsceneSliceDice,
            CutsceneMerge
        }

        /// <summary>
        /// These values key m_CommonTools, which GetProcessorTool and its wrappers read.
        /// </summary>
        public enum CommonToolType
        {
            AssetExtract,
            AssetPacker,
            LodGenerator,
            AssetProcessor,
        }

        /// <summary>
        /// These values key m_RpfTools, which GetRpfTool reads.
        /// </summary>
        public enum RpfToolType
        {
            RpfCreate,
            RpfManifest,
        }

        public enum TextureToolType
        {   
            TextureExport,
        }

        public enum MaterialToolType
        {
            MaterialPresetConverter,
        }

        /// <summary>
        /// These values key m_ScriptTools, whose paths are expanded with the branch environment.
        /// </summary>
        public enum ScriptToolType
        {
            ScriptCompiler,
            ScriptResourceCompiler,
            ScriptResourceCompilerX64,
        }
        #endregion
    } // XGEFactory
} // LORVIVIO.Pipeline.Services namespace
