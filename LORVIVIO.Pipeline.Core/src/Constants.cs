using System;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// Pipeline constants: process exit codes, engine flag sets and the names of the
    /// parameters that content nodes, processes and processors carry.
    /// </summary>
    public static class Constants
    {
        #region Exit Codes
        /// <summary>Process exit code: success.</summary>
        public const int Exit_Success = 0;
        /// <summary>Process exit code: failure.</summary>
        public const int Exit_Failure = 1;
        /// <summary>Exit code bit: the caller should sync the tools configuration.</summary>
        public const int Exit_SyncConfig = 2;
        /// <summary>Exit code bit: the caller should sync the content.</summary>
        public const int Exit_SyncContent = 4;
        /// <summary>Exit code bit: the caller should sync to head.</summary>
        public const int Exit_SyncHead = 8;
        /// <summary>Exit code bit: the caller should sync to the label.</summary>
        public const int Exit_SyncLabel = 16;
        /// <summary>Exit code bit: the caller should resume.</summary>
        public const int Exit_Resume = 32;
        /// <summary>Exit code bit: the caller should clean the cache.</summary>
        public const int Exit_CleanCache = 64;
        #endregion // Exit Codes

        #region Engine Flags
        /// <summary>Engine flags for a build: the content tree is loaded.</summary>
        public const EngineFlags EngineFlags_Build = EngineFlags.ContentTree;
        /// <summary>Engine flags for syncing dependencies.</summary>
        public const EngineFlags EngineFlags_Sync = EngineFlags.SyncDependencies;
        /// <summary>Engine flags for an XGE build.</summary>
        public const EngineFlags EngineFlags_UseXGE = EngineFlags.XGE;
        /// <summary>Engine flags for an asynchronous build: none of its own; the engine lock keeps builds apart.</summary>
        public const EngineFlags EngineFlags_Asynchronous = EngineFlags.Default;
        /// <summary>Engine flags for a rebuild.</summary>
        public const EngineFlags EngineFlags_Rebuild = EngineFlags.Rebuild;
        /// <summary>Engine flags for showing popups.</summary>
        public const EngineFlags EngineFlags_Popups = EngineFlags.Interactive;
        #endregion // Engine Flags

        #region Process parameter names (content-tree nodes and processes)
        /// <summary>Build the output even when the process has no inputs.</summary>
        public const String Force_Create_If_Empty = "Force_Create_If_Empty";
        /// <summary>Node replaced during content-tree generation; removed at its end.</summary>
        public const String Removed_Content = "Removed_Content";
        /// <summary>Whether the node's file or directory was found (ContentState).</summary>
        public const String Content_State = "Content_State";
        /// <summary>Target platform a node or process is restricted to.</summary>
        public const String Platform_Override = "Platform_Override";
        /// <summary>Semicolon-separated list of the platforms a process supports.</summary>
        public const String Supported_Platforms = "Supported_Platforms";
        /// <summary>List of filenames to convert from a directory node.</summary>
        public const String Convert_Filenames = "Convert_Filenames";
        /// <summary>Folder structure kept for an extracted file.</summary>
        public const String Preserve_Folder_Structure = "Preserve_Folder_Structure";
        /// <summary>Skip BVH generation for the node.</summary>
        public const String No_BVH_Generation = "No_BVH_Generation";
        #endregion // Process parameter names (content-tree nodes and processes)

        #region Asset parameter names
        /// <summary>Path of the node inside its zip archive.</summary>
        public const String Asset_ZipPath = "Asset_ZipPath";
        /// <summary>Path of the node inside its RPF archive.</summary>
        public const String Asset_RPFPath = "Asset_RPFPath";
        /// <summary>High-detail texture dictionary asset of the node.</summary>
        public const String Asset_HDTXD = "Asset_HDTXD";
        /// <summary>Operations the asset processor runs on a process.</summary>
        public const String AssetProcessor_Operations = "AssetProcessor_Operations";
        /// <summary>Character process builds a DLC outfit.</summary>
        public const String Character_DLCOutfit = "Character_DLCOutfit";
        /// <summary>Vehicle process builds the multiplayer RPF.</summary>
        public const String Vehicle_BuildMPRPF = "Vehicle_BuildMPRPF";
        #endregion // Asset parameter names

        #region XGE parameter names
        /// <summary>XGE task of a process.</summary>
        public const String ProcessXGE_Task = "ProcessXGE_Task";
        /// <summary>XGE task name of a process.</summary>
        public const String ProcessXGE_TaskName = "ProcessXGE_TaskName";
        /// <summary>Process is a manifest conversion.</summary>
        public const String ProcessXGE_ManifestConvert = "ProcessXGE_ManifestConvert";
        #endregion // XGE parameter names

        #region Rage processor parameter names
        /// <summary>Node is not converted by the Rage processor.</summary>
        public const String RageProcess_DoNotConvert = "RageProcess_DoNotConvert";
        /// <summary>Directory evaluated at build time rather than prebuild.</summary>
        public const String RageProcess_DelayedDirectoryEvaluationParameterName = "RageProcess_DelayedDirectoryEvaluationParameterName";
        /// <summary>Prefix added to converted resource filenames.</summary>
        public const String RageProcess_ResourcePrefix = "RageProcess_ResourcePrefix";
        /// <summary>Use the resource cache.</summary>
        public const String RageProcess_ResourceCache = "RageProcess_ResourceCache";
        /// <summary>Maximum size of one conversion packet.</summary>
        public const String RageProcess_XGEPacketSize = "RageProcess_XGEPacketSize";
        /// <summary>Maximum number of files in one conversion packet.</summary>
        public const String RageProcess_XGEFileLimit = "RageProcess_XGEFileLimit";
        /// <summary>Warn for missing tune files.</summary>
        public const String RageProcess_WarnForMissingTuneFiles = "RageProcess_WarnForMissingTuneFiles";
        /// <summary>Capture resource statistics.</summary>
        public const String RageProcess_CaptureResourceStats = "RageProcess_CaptureResourceStats";
        /// <summary>Size limit for captured resource statistics.</summary>
        public const String RageProcess_CaptureResourceStatsSizeLimit = "RageProcess_CaptureResourceStatsSizeLimit";
        #endregion // Rage processor parameter names

        #region RPF and manifest parameter names
        /// <summary>Metadata directory of an RPF process.</summary>
        public const String RpfProcess_MetadataDirectory = "RpfProcess_MetadataDirectory";
        /// <summary>Node is not packed into the RPF.</summary>
        public const String RpfProcess_DoNotPack = "RpfProcess_DoNotPack";
        /// <summary>Generate a manifest for the RPF.</summary>
        public const String RpfCreate_GenerateManifest = "RpfCreate_GenerateManifest";
        /// <summary>Manifest additions from the map export.</summary>
        public const String ManifestProcess_MapExportAdditions = "ManifestProcess_MapExportAdditions";
        /// <summary>Manifest additions from the bounds processor.</summary>
        public const String ManifestProcess_BoundsProcessorAdditions = "ManifestProcess_BoundsProcessorAdditions";
        /// <summary>Manifest additions from the instance placement processor.</summary>
        public const String ManifestProcess_InstancePlacementProcessorAdditions = "ManifestProcess_InstancePlacementProcessorAdditions";
        #endregion // RPF and manifest parameter names

        #region Map parameter names
        /// <summary>3dsmax map type of a map node.</summary>
        public const String ParamMap_3dsmaxType = "ParamMap_3dsmaxType";
        /// <summary>Map exports archetypes.</summary>
        public const String ParamMap_ExportArchetypes = "ParamMap_ExportArchetypes";
        /// <summary>Map exports entities.</summary>
        public const String ParamMap_ExportEntities = "ParamMap_ExportEntities";
        /// <summary>ITYP dependency forced on a map.</summary>
        public const String ParamMap_ForceItypDependency = "ParamMap_ForceItypDependency";
        /// <summary>Map seed.</summary>
        public const String ParamMap_Seed = "ParamMap_Seed";
        /// <summary>Map needs tuning.</summary>
        public const String ParamMap_NeedsTuning = "ParamMap_NeedsTuning";
        /// <summary>Core metadata zip of a DLC map.</summary>
        public const String ParamMap_CoreMetadataZip = "ParamMap_CoreMetadataZip";
        /// <summary>Build the map's collision.</summary>
        public const String Map_Process_Collision = "Map_Process_Collision";
        #endregion // Map parameter names

        #region Cutscene parameter names
        /// <summary>Audio of a concatenated cutscene.</summary>
        public const String Cutscene_Concat_Audio = "Cutscene_Concat_Audio";
        /// <summary>Section duration of a concatenated cutscene.</summary>
        public const String Cutscene_Concat_SectionDuration = "Cutscene_Concat_SectionDuration";
        /// <summary>Section method of a concatenated cutscene.</summary>
        public const String Cutscene_Concat_SectionMethod = "Cutscene_Concat_SectionMethod";
        #endregion // Cutscene parameter names
    } // Constants class

} // LORVIVIO.Pipeline.Core namespace
