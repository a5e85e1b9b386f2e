namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// These names are the folder names used when building and parsing paths, so renaming one moves
    /// the assets on disk.
    /// </summary>
    public class AssetPathPartConstants
    {
        /// <summary>
        /// A world is broken up into named areas. High level situational areas that are geographically related.
        /// </summary>
        public const string AreaCodesPartName = "area_codes";

        /// <summary>
        /// A blueprint instance is an instance of a blueprint.
        /// </summary>
        public const string BlueprintInstancesPartName = "blueprint_instances";

        public const string CullingPlanesPartName = "culling_planes";

        public const string EntitiesPartName = "entities";

        public const string InteriorArchetypesPartName = "interior_archetypes";

        /// <summary>
        /// A milo is an open world interior. The milo contents are the archetypes, entities, portals and other data.
        /// </summary>
        public const string InteriorContentsPartName = "interiors/contents";

        /// <summary>
        /// A milo is an open world interior.
        /// </summary>
        public const string InteriorPartName = "interiors";

        /// <summary>
        /// Levels are a collection of content that the engine can stream.
        /// </summary>
        public const string LevelsPartName = "levels";

        public const string DefaultsPartName = "defaults";

        public const string CharactersPartName = "characters";

        public const string MiloActivationVolumesPartName = "milo_activation_volumes";

        public const string MiloArchetypesPartName = "milo_archetypes";

        public const string MiloEntitySetsPartName = "milo_entity_sets";

        public const string MiloPortalsPartName = "milo_portals";

        /// <summary>
        /// Milo interiors are broken up into rooms with portals. Rooms are areas that can be entirely obscured from the player.
        /// </summary>
        public const string MiloRoomsPartName = "milo_rooms";

        /// <summary>
        /// Reflection probes located around a map will render the world from a 3D view and store a diffuse and specular cubemap that is applied to the area around the probe.
        /// </summary>
        public const string ReflectionProbesPartName = "reflection_probes";

        /// <summary>
        /// Activity areas in the world.
        /// </summary>
        public const string ScenariosPartName = "scenarios";

        /// <summary>
        /// Spatial archetypes are the individual assets that are placed in the world.
        /// </summary>
        public const string SpatialArchetypesPartName = "archetypes";

        /// <summary>
        /// Every level is broken into a grid of tiles. The tiles achieve low level visibility and encapsulate region based data.
        /// </summary>
        public const string TilesPartName = "tiles";

        public const string InstancePlacementPartName = "instance_placement";

        /// <summary>
        /// Time cycle modifier spheres within a milo.
        /// </summary>
        public const string TimeCycleModifierSpherePartName = "time_cycle_mod_spheres";

        /// <summary>
        /// path of the materials folder. Should be a part of DLC pack.
        /// </summary>
        public const string MaterialsPartPath = "materials";

        /// <summary>
        /// Core is the default DLC pack.
        /// </summary>
        public const string CoreDlcPart = "core";

        /// <summary>
        /// Expansion content is appended to a dlc folder relative to the branch.
        /// </summary>
        public const string DlcPrefixPart = "dlc";
    }
}
