/*
 * Names every parameter key the map processors look up, so all readers and writers of a parameter
 * share one spelling. The values are the keys themselves. Once a value is changed, a lookup by the
 * new value no longer finds a parameter still stored under the old text. For the keys the instance
 * placement processors also read, a change has to be made on both sides. Values ending in an
 * underscore are prefixes that further text completes.
 */
namespace LORVIVIO.Pipeline.Processor.Map
{
    /// <summary>
    /// Parameter keys shared by the map processors (processor parameter files, process and
    /// content-node parameters). The keys the instance placement processors also read have the
    /// same values as theirs.
    /// </summary>
    internal static class Consts
    {
        #region Map Process Parameters
        /// <summary>
        /// Values here mix capitalised words with spaces and lower-case names with underscores,
        /// such as "map_section_name"; each must be used exactly as spelled.
        /// </summary>
        internal static readonly string MapProcess_DefaultSkeletonParameterName = "Default Skeleton";
        internal static readonly string MapProcess_ForceProcessedMapZipCreation = "Force Processed Map Zip Creation";
        internal static readonly string MapProcess_MapGTXDPipelineEnabled = "Map GTXD Pipeline Enabled";
        internal static readonly string MapProcess_MapGTXDPipelineEnabledPerBranch = "Map GTXD Pipeline Enabled Per Branch";
        internal static readonly string MapProcess_MapGTXDPipelineEnabledPerProject = "Map GTXD Pipeline Enabled Per Project";
        /// <summary>
        /// The constant's name and its value differ in wording; the value "Enable Instance
        /// Placement Intersection Checks" is what lookups use.
        /// </summary>
        internal static readonly string MapProcess_MapInstancePlacementIntersectionEnabled = "Enable Instance Placement Intersection Checks";
        internal static readonly string MapProcess_MapInstancePlacementPipelineEnabled = "Map Instance Placement Pipeline Enabled";
        internal static readonly string MapProcess_MapSectionName = "map_section_name";
        internal static readonly string MapProcess_ProcessedMapCacheDirectory = "Processed Cache Directory";
        internal static readonly string MapProcess_SourceMapCacheDirectory = "Source Cache Directory";
        #endregion // Map Process Parameters

        #region Collision Parameters
        /// <summary>
        /// Four of these are prefixes ending in "_", such as "collision_scene_xml_"; a full key
        /// begins with the prefix.
        /// </summary>
        internal static readonly string Collision_AllInputsAreProps = "collision_all_inputs_are_props";
        internal static readonly string Collision_DrawableListParameterPrefix = "collision_drawable_list_";
        internal static readonly string Collision_ManifestAdditionsPathnameParameterName = "collision_manifest_additions_pathname";
        internal static readonly string Collision_SceneTypeParameterPrefix = "collision_scene_type_";
        internal static readonly string Collision_SceneXmlParameterPrefix = "collision_scene_xml_";
        internal static readonly string Collision_UnprocessedBoundsZipParameterPrefix = "collision_unprocessed_bounds_zip_";
        #endregion // Collision Parameters

        #region Instance Placement Parameters
        /// <summary>
        /// This key and MetadataSerialiser_AdditionalManifestDependenciesParameterName hold
        /// different values, "additional_manifest_dependencies" and
        /// "metadata_additional_manifest_dependencies", so they are separate keys.
        /// </summary>
        internal static readonly string InstancePlacement_AdditionalManifestDependenciesParameter = "additional_manifest_dependencies";
        internal static readonly string InstancePlacement_AdditionalSceneXMLDependencies = "additional_scene_xml_dependencies";
        internal static readonly string InstancePlacement_EnabledPlacementTypes = "Enabled Instance Placement Types";
        internal static readonly string InstancePlacement_GlobalDataTexture = "Global Data Texture";
        internal static readonly string InstancePlacement_GlobalTexture = "Global Instance Placement Texture";
        internal static readonly string InstancePlacement_GlobalTintTexture = "Global Tint Texture";
        internal static readonly string InstancePlacement_InputTextures = "instance_placement_input_textures";
        internal static readonly string InstancePlacement_OverlappingContainerDependencies = "instance_placement_overlapping_containers";
        /// <summary>
        /// The value reads "Place Instances on All Map Containers"; the word All is not in the
        /// constant's name.
        /// </summary>
        internal static readonly string InstancePlacement_PlaceOnMapContainers = "Place Instances on All Map Containers";
        internal static readonly string InstancePlacement_PlacementType = "instance_placement_type";
        #endregion // Instance Placement Parameters

        #region Metadata Serialiser Parameters
        /// <summary>
        /// Every value in this group starts with "metadata_" except four: the prefix
        /// "input_to_process_" and three spaced ones, "LOD Task Weight", "Max Tasks Per Job" and
        /// "Non Serialised Time Cycle Types".
        /// </summary>
        internal static readonly string MetadataSerialiser_AdditionalManifestDependenciesParameterName = "metadata_additional_manifest_dependencies";
        internal static readonly string MetadataSerialiser_AssetCombineDocumentPathnameParameterName = "metadata_asset_combine_document_pathname";
        internal static readonly string MetadataSerialiser_AudioCollisionMapPathnameParameterName = "metadata_audio_collision_map_pathname";
        internal static readonly string MetadataSerialiser_ITYPMergeParameterName = "metadata_ityp_merge";
        /// <summary>
        /// Ends in "_" like the collision prefixes, so a full key begins with "input_to_process_".
        /// </summary>
        internal static readonly string MetadataSerialiser_InputToProcessParameterPrefix = "input_to_process_";
        internal static readonly string MetadataSerialiser_IsLODParameterName = "metadata_is_lod";
        internal static readonly string MetadataSerialiser_LODTaskWeightParameterName = "LOD Task Weight";
        internal static readonly string MetadataSerialiser_MapExportAdditionsPathnameParameterName = "metadata_map_export_additions_pathname";
        internal static readonly string MetadataSerialiser_MaxTasksPerJobParameterName = "Max Tasks Per Job";
        internal static readonly string MetadataSerialiser_NonSerialisedTimeCycleTypesParameterName = "Non Serialised Time Cycle Types";
        internal static readonly string MetadataSerialiser_SceneOverridesDirectoryParameterName = "metadata_scene_overrides_directory";
        internal static readonly string MetadataSerialiser_SourceInputParameter = "metadata_source_input";
        #endregion // Metadata Serialiser Parameters

        #region Texture Parameters
        /// <summary>
        /// The only texture key; a lower-case underscored value like most of the collision and
        /// serialiser keys.
        /// </summary>
        internal static readonly string Textures_ParentTextureDictionaryModel = "parent_texture_dictionary_model";
        #endregion // Texture Parameters
    }

} // LORVIVIO.Pipeline.Processor.Map namespace
