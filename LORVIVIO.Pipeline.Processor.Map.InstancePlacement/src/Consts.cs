/*
 * Holds the string keys under which instance placement settings are stored in, and read from,
 * process and file parameter dictionaries. The processor looks values up by these exact strings,
 * for example the enabled placement types, the placement type on each texture and the processed
 * cache directory.
 */
namespace LORVIVIO.Pipeline.Processor.Map.InstancePlacement
{
    /// <summary>
    /// All keys are static readonly strings reached through the type itself, so an instance carries
    /// no state and the public constructor is never needed to read them.
    /// </summary>
    public class Consts
    {
        public Consts()
        {
        }


        #region InstancePlacement Step Parameters

        /// <summary>
        /// Some keys are lowercase identifiers and others are readable labels with spaces, and each
        /// must match exactly the key used where the value was stored, or the lookup finds nothing.
        /// </summary>
        internal static readonly string InstancePlacement_AdditionalManifestDependenciesParameter = "additional_manifest_dependencies";
        internal static readonly string InstancePlacement_EnabledPlacementTypes = "Enabled Instance Placement Types";
        internal static readonly string InstancePlacement_GlobalTexture = "Global Instance Placement Texture";
        internal static readonly string InstancePlacement_GlobalTexture_DLC = "Global Instance Placement Texture DLC";
        internal static readonly string InstancePlacement_PlaceOnMapContainers = "Place Instances on All Map Containers";
        
        #endregion // InstancePlacement Step Parameters

        #region Additional Parameters

        /// <summary>
        /// Prepare reads the placement type from each texture file's parameters, and reads the
        /// extra scene XML dependencies and the processed cache directory from the pre-process
        /// parameters.
        /// </summary>
        internal static readonly string InstancePlacement_PlacementType = "instance_placement_type";
        internal static readonly string InstancePlacement_InputTextures = "instance_placement_input_textures";
        internal static readonly string InstancePlacement_AdditionalSceneXMLDependencies = "additional_scene_xml_dependencies";
        internal static readonly string InstancePlacement_OverlappingContainerDependencies = "instance_placement_overlapping_containers";
        internal static readonly string InstancePlacement_MapInstancePlacementIntersectionEnabled = "Enable Instance Placement Intersection Checks";
        internal static readonly string InstancePlacement_SourceMapCacheDirectory = "Source Cache Directory";
        internal static readonly string InstancePlacement_ProcessedMapCacheDirectory = "Processed Cache Directory";
        /// <summary>
        /// Prepare checks only whether an image file's parameters contain these marker keys, never
        /// their values.
        /// </summary>
        internal static readonly string InstancePlacement_GlobalDataTexture = "Global Data Texture";
        internal static readonly string InstancePlacement_GlobalTintTexture = "Global Tint Texture";
        internal static readonly string InstancePlacement_ProcessedCollision = "Processed Collision";
        internal static readonly string InstancePlacement_GlobalTextureParameter = "global";

        #endregion // Additional Parameters

        #region MetadataSerialiser Parameters

        /// <summary>
        /// Input to process parameters are prefixed with this string (Input to process format is input_to_process_[0-n] = "input_file_path")
        /// </summary> 
        internal static readonly string MetadataSerialiser_InputToProcessParameterPrefix = "input_to_process_";

        #endregion // MetadataSerialiser Parameters
    }
}
