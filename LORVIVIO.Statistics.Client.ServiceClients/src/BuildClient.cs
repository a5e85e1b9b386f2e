using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Processed;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    /// <summary>
    /// Represents a wcf client for the <see cref="IBuildService"/>.
    /// </summary>
    public class BuildClient : ClientBaseEx<IBuildService>, IBuildService
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="BuildClient"/> class.
        /// </summary>
        public BuildClient()
            : base()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="BuildClient"/> class.
        /// </summary>
        /// <param name="displayMessageBox">
        /// When true a message box will be displayed if the endpoint for the service cannot be found.
        /// </param>
        public BuildClient(bool displayMessageBox)
            : base(displayMessageBox)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="BuildClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public BuildClient(IServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="BuildClient"/> class with the binding and
        /// address given in code instead of configuration.
        /// </summary>
        public BuildClient(Binding binding, EndpointAddress remoteAddress, bool displayMessageBox)
            : base(binding, remoteAddress, displayMessageBox)
        {
        }
        #endregion // Constructors

        #region IBuildService Implementation
        /// <summary>
        /// Creates the specifies clip dictionaries statistics on the statistics database.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to create the clip dictionary stats for.
        /// </param>
        /// <param name="clipDictionaries">
        /// The clip dictionaries you want to create stats for.
        /// </param>
        public void CreateClipDictionaryStats(string buildIdentifier, IClipDictionaryCollection clipDictionaries)
        {
            // All clip dictionaries are sent in one call under the given build identifier.
            ExecuteCommand(() => Channel.CreateClipDictionaryStats(buildIdentifier, clipDictionaries));
        }

        /// <summary>
        /// Retrieves all of the builds from the statistics database.
        /// </summary>
        /// <returns>
        /// An <see cref="BuildDtos"/> object representing the builds held by the 
        /// statistics database.
        /// </returns>
        public BuildDtos GetAll()
        {
            // Every build comes back in one response, which relies on the raised object graph
            // limit.
            return ExecuteCommand(() => Channel.GetAll());
        }

        /// <summary>
        /// Gets the build with the specified identifier.
        /// </summary>
        /// <param name="identifier">
        /// The build identifier 
        /// </param>
        /// <returns>
        /// The build with the specified identifier.
        /// </returns>
        public BuildDto GetByIdentifier(string identifier)
        {
            // A missing build comes back as whatever the service returns; nothing is checked here.
            return ExecuteCommand(() => Channel.GetByIdentifier(identifier));
        }

        /// <summary>
        /// Puts the specified collection of builds onto the statistics database.
        /// </summary>
        /// <param name="dtos">
        /// A collection of builds to put onto the database.
        /// </param>
        public void PutAssets(BuildDtos dtos)
        {
            // The whole build collection is uploaded in one request.
            ExecuteCommand(() => Channel.PutAssets(dtos));
        }

        /// <summary>
        /// Puts the specified build onto the statistics database.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the build to create.
        /// </param>
        /// <param name="dto">
        /// The build object that represents the build to create.
        /// </param>
        /// <returns>
        /// The newly created build object instance with the correct id.
        /// </returns>
        public BuildDto PutAsset(string identifier, BuildDto dto)
        {
            // Use the returned DTO for the assigned id.
            return ExecuteCommand(() => Channel.PutAsset(identifier, dto));
        }

        /// <summary>
        /// Deletes the specified build from the statistics database.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the build to delete.
        /// </param>
        public void DeleteAsset(string identifier)
        {
            // This only deletes the build record; stats have their own delete operations below.
            ExecuteCommand(() => Channel.DeleteAsset(identifier));
        }

        /// <summary>
        /// Gets the latest build from the statistics database.
        /// </summary>
        /// <returns>
        /// The latest build within the statistics database.
        /// </returns>
        public BuildDto GetLatest()
        {
            // What counts as latest is decided by the service.
            return ExecuteCommand(() => Channel.GetLatest());
        }

        /// <summary>
        /// Gets the specified amount of latest builds.
        /// </summary>
        /// <param name="count">
        /// The amount of latest builds you want.
        /// </param>
        /// <returns>
        /// The specified amount of latest builds within the statistics database.
        /// </returns>
        public BuildDtos GetLatestBuilds(uint count)
        {
            // The count is unsigned, so a negative number cannot be passed; how zero is handled is
            // up to the service.
            return ExecuteCommand(() => Channel.GetLatestBuilds(count));
        }

        /// <summary>
        /// Starts the the calculate all of the build stats that are derived from other build stats.
        /// </summary>
        public void UpdateBuildFeatures()
        {
            // This only triggers the server-side recalculation; nothing is returned to show
            // progress or completion.
            ExecuteCommand(() => Channel.UpdateBuildFeatures());
        }

        /// <summary>
        /// Retrieves all of the level dto's from the statisitics database that represent the levels that are from a certain build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build you wish to get the levels for.
        /// </param>
        /// <returns>
        /// An <see cref="LevelDtos"/> object representing all of the level dtos held by the statistics database.
        /// </returns>
        public LevelDtos GetAllLevelsForBuild(string buildIdentifier)
        {
            // Levels are looked up by build identifier and returned exactly as the service sends
            // them.
            return ExecuteCommand(() => Channel.GetAllLevelsForBuild(buildIdentifier));
        }

        /// <summary>
        /// Gets the level with the specified hash value from a specific game build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build that contains the level you want to get.
        /// </param>
        /// <param name="levelHash">
        /// The hash value of the level you want to get.
        /// </param>
        /// <returns>
        /// A <see cref="LevelDto"/> object representing the level that has the
        /// specified hash value from the specified build.
        /// </returns>
        public LevelDto GetLevelForBuild(string buildIdentifier, string levelHash)
        {
            // The level is matched by hash within the given build.
            return ExecuteCommand(() => Channel.GetLevelForBuild(buildIdentifier, levelHash));
        }

        /// <summary>
        /// Creates the specified level stat on the statistics database.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to create the stat for.
        /// </param>
        /// <param name="levelHash">
        /// The hash value of the level you want to create the stat for.
        /// </param>
        /// <param name="levelStatBundle">
        ///  The stat bundle to create.
        /// </param>
        public void CreateLevelStat(
            string buildIdentifier, 
            string levelHash, 
            LevelStatBundleDto levelStatBundle)
        {
            // The level is addressed by build identifier and level hash together.
            ExecuteCommand(() => Channel.CreateLevelStat(buildIdentifier, levelHash, levelStatBundle));
        }

        /// <summary>
        /// Retrieves multiple level stats from the statistics database from a certain build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build you wish to get the level stats from.
        /// </param>
        /// <param name="fetchDto">
        /// A dto containing the level identifiers to fetch the level statistics for.
        /// </param>
        public List<LevelStatDto> GetMultipleLevelStats(string buildIdentifier, StreamableStatFetchDto fetchDto)
        {
            // Only the levels listed in fetchDto are returned, all in a single response.
            return ExecuteCommand(() => Channel.GetMultipleLevelStats(buildIdentifier, fetchDto));
        }

        /// <summary>
        /// Gets the map hierarchy for the specified level from the specified build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you wish to get the hierarchy from.
        /// </param>
        /// <param name="levelHash">
        /// The hash for the level whose hierarchy you wish to retrieve.
        /// </param>
        /// <returns>
        /// A <see cref="MapHierarchyBundleDto"/> representing the map hierarchy for the specified level
        /// from the specified build.
        /// </returns>
        public MapHierarchyBundleDto GetMapHierarchy(string buildIdentifier, string levelHash)
        {
            // The hierarchy is returned without the reference resolution applied to the character,
            // vehicle and weapon stats.
            return ExecuteCommand(() => Channel.GetMapHierarchy(buildIdentifier, levelHash));
        }

        /// <summary>
        /// Creates the specified map hierarchy on the statistics database.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to create the stat for.
        /// </param>
        /// <param name="levelHash">
        /// The hash value of the level you want to create the stat for.
        /// </param>
        /// <param name="hierarchyBundle">
        ///  The hierarchy bundle to create.
        /// </param>
        public void CreateMapHierarchy(
            string buildIdentifier,
            string levelHash,
            MapHierarchyBundleDto hierarchyBundle)
        {
            // The hierarchy bundle for the level is sent in one call.
            ExecuteCommand(() => Channel.CreateMapHierarchy(buildIdentifier, levelHash, hierarchyBundle));
        }

        /// <summary>
        /// Updates the specified map area stat on the statistics database.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to create the stat for.
        /// </param>
        /// <param name="levelHash">
        /// The hash value of the level you want to update the stat for.
        /// </param>
        /// <param name="mapAreaHash">
        /// The hash value of the map area tied to the stat you want to update.
        /// </param>
        /// <param name="mapAreaStatBundle">
        ///  The stat bundle to update.
        /// </param>
        public void UpdateMapAreaStat(
            string buildIdentifier,
            string levelHash,
            string mapAreaHash,
            MapAreaStatBundleDto mapAreaStatBundle)
        {
            // The map area is addressed by build identifier, level hash and area hash.
            ExecuteCommand(() => Channel.UpdateMapAreaStat(buildIdentifier, levelHash, mapAreaHash, mapAreaStatBundle));
        }

        /// <summary>
        /// Updates the specified map section stat on the statistics database.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to create the stat for.
        /// </param>
        /// <param name="levelHash">
        /// The hash value of the level you want to update the stat for.
        /// </param>
        /// <param name="mapSectionHash">
        /// The hash value of the map section tied to the stat you want to update.
        /// </param>
        /// <param name="mapSectionStatBundle">
        ///  The stat bundle to update.
        /// </param>
        public void UpdateMapSectionStat(
            string buildIdentifier,
            string levelHash,
            string mapSectionHash,
            MapSectionStatBundleDto mapSectionStatBundle)
        {
            // The map section is addressed by build identifier, level hash and section hash.
            ExecuteCommand(() => Channel.UpdateMapSectionStat(buildIdentifier, levelHash, mapSectionHash, mapSectionStatBundle));
        }

        /// <summary>
        /// Creates a series of archetype stats for a particular map section on a specific
        /// level belonging to a specific game build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier for the build that has its data stored as one of the dependencies.
        /// </param>
        /// <param name="levelHash">
        /// The hash value for the level that the stats belong to. 
        /// </param>
        /// <param name="mapSectionHash">
        /// The hash value for the map section the archetype stat bundle is for.
        /// </param>
        /// <param name="archetypeStatBundles">
        /// A collection of archetype stat bundles that encapsulate all of the relevant information
        /// for a very small part of the map generated for a particular map section on a specific
        /// level for a game build.
        /// </param>
        public void CreateArchetypeStats(
            string buildIdentifier,
            string levelHash,
            string mapSectionHash,
            ArchetypeStatBundles archetypeStatBundles)
        {
            // All archetype stat bundles for the section are sent in one request.
            ExecuteCommand(() => Channel.CreateArchetypeStats(
                buildIdentifier, 
                levelHash, 
                mapSectionHash,
                archetypeStatBundles));
        }

        /// <summary>
        /// Creates a series of entity stats for a particular map section on a specific
        /// level belonging to a specific game build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier for the build that has its data stored as one of the dependencies.
        /// </param>
        /// <param name="levelHash">
        /// The hash value for the level that the stats belong to. 
        /// </param>
        /// <param name="mapSectionHash">
        /// The hash value for the map section the entity stat bundle is for.
        /// </param>
        /// <param name="entityStatBundles">
        /// A collection of entity stat bundles that encapsulate all of the relevant information
        /// for a very small part of the map generated for a particular map section on a specific
        /// level for a game build.
        /// </param>
        public void CreateEntityStats(
            string buildIdentifier,
            string levelHash,
            string mapSectionHash,
            EntityStatBundles entityStatBundles)
        {
            // All entity stat bundles for the section are sent in one request.
            ExecuteCommand(() => Channel.CreateEntityStats(
                buildIdentifier,
                levelHash,
                mapSectionHash,
                entityStatBundles));
        }

        /// <summary>
        /// Creates a series of car generator stats for a particular map section on a specific level
        /// belonging to a specific game build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier for the build that has its data stored as one of the dependencies.
        /// </param>
        /// <param name="levelHash">
        /// The hash value for the level that the stats belong to.
        /// </param>
        /// <param name="mapSectionHash">
        /// The hash value for the map section the car gen stat is for.
        /// </param>
        /// <param name="dtos">
        /// A collection of car generator stat objects that represent the car generators
        /// statistics that are being created.
        /// </param>
        public void CreateCarGenStats(
            string buildIdentifier,
            string levelHash,
            string mapSectionHash,
            CarGenStatDtos dtos)
        {
            // Car generator stats are keyed by map section, unlike spawn points, which are keyed
            // by level.
            ExecuteCommand(() => Channel.CreateCarGenStats(buildIdentifier, levelHash, mapSectionHash, dtos));
        }

        /// <summary>
        /// Creates a series of spawn point stats for a particular level
        /// belonging to a specific game build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier for the build that has its data stored as one of the dependencies.
        /// </param>
        /// <param name="levelHash">
        /// The hash value for the level that the stats belong to.
        /// </param>
        /// <param name="dtos">
        /// A collection of spawn point stat objects that represent the spawn points
        /// statistics that are being created.
        /// </param>
        public void CreateSpawnPointStats(
            string buildIdentifier,
            string levelHash,
            SpawnPointStatDtos dtos)
        {
            // Spawn point stats take no map section hash; they belong to the level as a whole.
            ExecuteCommand(() => Channel.CreateSpawnPointStats(buildIdentifier, levelHash, dtos));
        }

        /// <summary>
        /// Retrieves multiple map section stats from the statistics database from a certain
        /// level that belongs to a specific game build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build you wish to get the map section stats from.
        /// </param>
        /// <param name="levelHash">
        /// The hash value for the level that the stats will be fetched for.
        /// </param>
        /// <param name="fetchDto">
        /// A dto containing the map section identifiers to fetch the map section statistics for.
        /// </param>
        public List<MapSectionStatDto> GetMultipleMapSectionStats(
            string buildIdentifier, 
            string levelHash,
            StreamableStatFetchDto fetchDto)
        {
            // Only the map sections named in fetchDto are returned.
            return ExecuteCommand(() => Channel.GetMultipleMapSectionStats(
                buildIdentifier, 
                levelHash, 
                fetchDto));
        }

        /// <summary>
        /// Retrieves multiple archetype stats from the statistics database from a certain
        /// level that belongs to a specific game build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build you wish to get the stats from.
        /// </param>
        /// <param name="levelHash">
        /// The hash value for the level that the stats will be fetched for.
        /// </param>
        /// <param name="fetchDto">
        /// A dto containing the map section identifiers to fetch the archetype statistics for.
        /// </param>
        public List<ArchetypeStatDto> GetMultipleArchetypeStats(
            string buildIdentifier,
            string levelHash,
            StreamableStatFetchDto fetchDto)
        {
            // The fetchDto lists map sections, and archetype stats are returned for those
            // sections.
            return ExecuteCommand(() => Channel.GetMultipleArchetypeStats(
                buildIdentifier,
                levelHash,
                fetchDto));
        }

        /// <summary>
        /// Retrieves multiple entity stats from the statistics database from a certain
        /// level that belongs to a specific game build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build you wish to get the stats from.
        /// </param>
        /// <param name="levelHash">
        /// The hash value for the level that the stats will be fetched for.
        /// </param>
        /// <param name="fetchDto">
        /// A dto containing the map section identifiers to fetch the entity statistics for.
        /// </param>
        public List<EntityStatDto> GetMultipleEntityStats(
            string buildIdentifier,
            string levelHash,
            StreamableStatFetchDto fetchDto)
        {
            // The fetchDto lists map sections, and entity stats are returned for those sections.
            return ExecuteCommand(() => Channel.GetMultipleEntityStats(
                buildIdentifier,
                levelHash,
                fetchDto));
        }

        /// <summary>
        /// Retrieves multiple room stats from the statistics database from a certain
        /// level that belongs to a specific game build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build you wish to get the stats from.
        /// </param>
        /// <param name="levelHash">
        /// The hash value for the level that the stats will be fetched for.
        /// </param>
        /// <param name="fetchDto">
        /// A dto containing the map section identifiers to fetch the room statistics for.
        /// </param>
        public List<RoomStatDto> GetMultipleRoomStats(
            string buildIdentifier,
            string levelHash,
            StreamableStatFetchDto fetchDto)
        {
            // The fetchDto lists map sections, and room stats are returned for those sections.
            return ExecuteCommand(() => Channel.GetMultipleRoomStats(
                buildIdentifier,
                levelHash,
                fetchDto));
        }

        /// <summary>
        /// Retrieves all of the character dto's from the statisitics database that
        /// represent the characters that are from a certain build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build you wish to get the characters for.
        /// </param>
        /// <returns>
        /// A <see cref="CharacterDtos"/> object representing all of the character dtos held 
        /// by the statistics database.
        /// </returns>
        public CharacterDtos GetAllCharactersForBuild(string buildIdentifier)
        {
            // All characters for the build come back in one response.
            return ExecuteCommand(() => Channel.GetAllCharactersForBuild(buildIdentifier));
        }

        /// <summary>
        /// Gets the character with the specified hash value from a specific game build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build that contains the character you want to get.
        /// </param>
        /// <param name="characterHash">
        /// The hash value of the character you want to get.
        /// </param>
        /// <returns>
        /// A <see cref="CharacterDto"/> object representing the character that has the
        /// specified hash value from the specified build.
        /// </returns>
        public CharacterDto GetCharacterForBuild(string buildIdentifier, string characterHash)
        {
            // The character is matched by hash within the given build.
            return ExecuteCommand(() => Channel.GetCharacterForBuild(buildIdentifier, characterHash));
        }

        /// <summary>
        /// Gets the character stat for the specified character from the specified build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you wish to get the stat from.
        /// </param>
        /// <param name="characterHash">
        /// The hash for the character whose stat you wish to retrieve.
        /// </param>
        /// <returns>
        /// A <see cref="CharacterStatBundleDto"/> representing the stat for the specified character
        /// from the specified build.
        /// </returns>
        public CharacterStatBundleDto GetCharacterStat(string buildIdentifier, string characterHash)
        {
            // Fetch the bundle first; its references are linked up on this side after it arrives.
            CharacterStatBundleDto bundle = ExecuteCommand(() => 
                Channel.GetCharacterStat(buildIdentifier, characterHash));

            // The references in the bundle are resolved before it is returned. A null result from
            // the service throws NullReferenceException here, and that is not handled by
            // ExecuteCommand.
            bundle.ResolveReferences();
            return bundle;
        }

        /// <summary>
        /// Creates the specified character stat on the statistics database.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to create the stat for.
        /// </param>
        /// <param name="characterHash">
        /// The hash value of the character you want to create the stat for.
        /// </param>
        /// <param name="characterStatBundle">
        ///  The stat bundle to create.
        /// </param>
        public void CreateCharacterStat(
            string buildIdentifier,
            string characterHash,
            CharacterStatBundleDto characterStatBundle)
        {
            // The bundle is sent as given; no reference resolution is done before upload.
            ExecuteCommand(() => Channel.CreateCharacterStat(buildIdentifier, characterHash, characterStatBundle));
        }

        /// <summary>
        /// Retrieves all of the vehicle dto's from the statisitics database that represent
        /// the vehicles that are from a certain build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build you wish to get the vehicles for.
        /// </param>
        /// <returns>
        /// A <see cref="VehicleDtos"/> object representing all of the vehicle dtos held by the 
        /// statistics database.
        /// </returns>
        public VehicleDtos GetAllVehiclesForBuild(string buildIdentifier)
        {
            // All vehicles for the build come back in one response.
            return ExecuteCommand(() => Channel.GetAllVehiclesForBuild(buildIdentifier));
        }

        /// <summary>
        /// Gets the vehicle with the specified hash value from a specific game build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build that contains the vehicle you want to get.
        /// </param>
        /// <param name="vehicleHash">
        /// The hash value of the vehicle you want to get.
        /// </param>
        /// <returns>
        /// A <see cref="VehicleDto"/> object representing the vehicle that has the
        /// specified hash value from the specified build.
        /// </returns>
        public VehicleDto GetVehicleForBuild(string buildIdentifier, string vehicleHash)
        {
            // The vehicle is matched by hash within the given build.
            return ExecuteCommand(() => Channel.GetVehicleForBuild(buildIdentifier, vehicleHash));
        }

        /// <summary>
        /// Gets the vehicle stat for the specified vehicle from the specified build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you wish to get the stat from.
        /// </param>
        /// <param name="vehicleHash">
        /// The hash for the vehicle whose stat you wish to retrieve.
        /// </param>
        /// <returns>
        /// A <see cref="VehicleStatBundleDto"/> representing the stat for the specified vehicle
        /// from the specified build.
        /// </returns>
        public VehicleStatBundleDto GetVehicleStat(string buildIdentifier, string vehicleHash)
        {
            // This follows the same pattern as GetCharacterStat: fetch, then resolve references.
            VehicleStatBundleDto bundle = ExecuteCommand(() =>
                Channel.GetVehicleStat(buildIdentifier, vehicleHash));

            // The references are resolved here, outside ExecuteCommand, so a null bundle throws
            // NullReferenceException.
            bundle.ResolveReferences();
            return bundle;
        }

        /// <summary>
        /// Creates the specified vehicle stat on the statistics database.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to create the stat for.
        /// </param>
        /// <param name="vehicleHash">
        /// The hash value of the vehicle you want to create the stat for.
        /// </param>
        /// <param name="vehicleStatBundle">
        ///  The stat bundle to create.
        /// </param>
        public void CreateVehicleStat(
            string buildIdentifier,
            string vehicleHash,
            VehicleStatBundleDto vehicleStatBundle)
        {
            // The bundle is sent as given.
            ExecuteCommand(() => Channel.CreateVehicleStat(buildIdentifier, vehicleHash, vehicleStatBundle));
        }

        /// <summary>
        /// Retrieves all of the weapon dto's from the statisitics database that represent
        /// the weapons that are from a certain build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build you wish to get the weapons for.
        /// </param>
        /// <returns>
        /// A <see cref="WeaponDtos"/> object representing all of the weapon dtos held by the
        /// statistics database.
        /// </returns>
        public WeaponDtos GetAllWeaponsForBuild(string buildIdentifier)
        {
            // All weapons for the build come back in one response.
            return ExecuteCommand(() => Channel.GetAllWeaponsForBuild(buildIdentifier));
        }

        /// <summary>
        /// Gets the weapon with the specified hash value from a specific game build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build that contains the weapon you want to get.
        /// </param>
        /// <param name="weaponHash">
        /// The hash value of the weapon you want to get.
        /// </param>
        /// <returns>
        /// A <see cref="WeaponDto"/> object representing the weapon that has the
        /// specified hash value from the specified build.
        /// </returns>
        public WeaponDto GetWeaponForBuild(string buildIdentifier, string weaponHash)
        {
            // The weapon is matched by hash within the given build.
            return ExecuteCommand(() => Channel.GetWeaponForBuild(buildIdentifier, weaponHash));
        }

        /// <summary>
        /// Gets the weapon stat for the specified weapon from the specified build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you wish to get the stat from.
        /// </param>
        /// <param name="weaponHash">
        /// The hash for the weapon whose stat you wish to retrieve.
        /// </param>
        /// <returns>
        /// A <see cref="WeaponStatBundleDto"/> representing the stat for the specified weapon
        /// from the specified build.
        /// </returns>
        public WeaponStatBundleDto GetWeaponStat(string buildIdentifier, string weaponHash)
        {
            // The weapon stat is fetched through ExecuteCommand; reference resolution follows on
            // the next line.
            WeaponStatBundleDto bundle = ExecuteCommand(()=> Channel.GetWeaponStat(buildIdentifier, weaponHash));
            // A null bundle throws NullReferenceException here instead of being returned.
            bundle.ResolveReferences();
            return bundle;
        }

        /// <summary>
        /// Creates the specified weapon stat on the statistics database.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to create the stat for.
        /// </param>
        /// <param name="weaponHash">
        /// The hash value of the weapon you want to create the stat for.
        /// </param>
        /// <param name="weaponStatBundle">
        ///  The stat bundle to create.
        /// </param>
        public void CreateWeaponStat(
            string buildIdentifier,
            string weaponHash,
            WeaponStatBundleDto weaponStatBundle)
        {
            // The bundle is sent as given.
            ExecuteCommand(() => Channel.CreateWeaponStat(buildIdentifier, weaponHash, weaponStatBundle));
        }

        /// <summary>
        /// Gets the death statistics for the specified set of filter options.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build that contains the telemetry for the deaths.
        /// </param>
        /// <param name="platformIdentifier">
        /// The platform identifier to filter on.
        /// </param>
        /// <param name="levelIdentifier">
        /// The level identifier to filter on.
        /// </param>
        /// <param name="gameTypeIdentifier">
        /// The game type identifier to filter on.
        /// </param>
        /// <returns>
        /// A dto containing information about the deaths for the specified set of filter options.
        /// </returns>
        public ProcessedDeathStatDtos GetDeathTelemetryStats(
            string buildIdentifier,
            string platformIdentifier,
            string levelIdentifier,
            string gameTypeIdentifier)
        {
            // All four filter values are passed to the service unchanged.
            return ExecuteCommand(() => Channel.GetDeathTelemetryStats(
                buildIdentifier,
                platformIdentifier,
                levelIdentifier,
                gameTypeIdentifier));
        }

        /// <summary>
        /// Deletes all of the stats that belong to a particular build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to delete the stats for (case sensitive).
        /// </param>
        public void DeleteAssetStats(string buildIdentifier)
        {
            // The build identifier is case sensitive, so a differently cased identifier will not
            // match these stats.
            ExecuteCommand(() => Channel.DeleteAssetStats(buildIdentifier));
        }

        /// <summary>
        /// Deletes all of the telemetry stats that belong to a particular build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to delete the stats for (case sensitive).
        /// </param>
        public void DeleteTelemetryStats(string buildIdentifier)
        {
            // This deletes telemetry stats only; asset stats and the build record remain.
            ExecuteCommand(() => Channel.DeleteTelemetryStats(buildIdentifier));
        }
        #endregion // IBuildService Implementation
    } // BuildClient
} // LORVIVIO.Statistics.Client.ServiceClients
