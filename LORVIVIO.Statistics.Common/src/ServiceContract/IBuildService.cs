using System;
using System.Collections.Generic;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Processed;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Build service.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(GameAssetKnownTypes))]
    public interface IBuildService : IGameAssetServiceBase<BuildDto, BuildDtos>
    {
        #region Methods
        /// <summary>
        /// Creates the specifies clip dictionaries statistics on the statistics database.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to create the clip dictionary stats for.
        /// </param>
        /// <param name="clipDictionaries">
        /// The clip dictionaries you want to create stats for.
        /// </param>
        [OperationContract]
        void CreateClipDictionaryStats(string buildIdentifier, IClipDictionaryCollection clipDictionaries);

        /// <summary>
        /// Gets the latest build from the statistics database.
        /// </summary>
        /// <returns>
        /// The latest build within the statistics database.
        /// </returns>
        [OperationContract]
        BuildDto GetLatest();

        /// <summary>
        /// Gets the specified amount of latest builds.
        /// </summary>
        /// <param name="count">
        /// The amount of latest builds you want.
        /// </param>
        /// <returns>
        /// The specified amount of latest builds within the statistics database.
        /// </returns>
        [OperationContract]
        BuildDtos GetLatestBuilds(uint count);

        /// <summary>
        /// Starts the the calculate all of the build stats that are derived from other build stats.
        /// </summary>
        [OperationContract]
        void UpdateBuildFeatures();

        /// <summary>
        /// Retrieves all of the level dto's from the statisitics database that represent the levels that are from a certain build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build you wish to get the levels for.
        /// </param>
        /// <returns>
        /// An <see cref="LevelDtos"/> object representing all of the level dtos held by the statistics database.
        /// </returns>
        [OperationContract]
        LevelDtos GetAllLevelsForBuild(string buildIdentifier);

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
        [OperationContract]
        LevelDto GetLevelForBuild(string buildIdentifier, string levelHash);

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
        [OperationContract]
        void CreateLevelStat(string buildIdentifier, string levelHash, LevelStatBundleDto levelStatBundle);

        /// <summary>
        /// Retrieves multiple level stats from the statistics database from a certain build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier of the build you wish to get the level stats from.
        /// </param>
        /// <param name="fetchDto">
        /// A dto containing the level identifiers to fetch the level statistics for.
        /// </param>
        [OperationContract]
        List<LevelStatDto> GetMultipleLevelStats(string buildIdentifier, StreamableStatFetchDto fetchDto);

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
        [OperationContract]
        MapHierarchyBundleDto GetMapHierarchy(string buildIdentifier, string levelHash);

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
        [OperationContract]
        void CreateMapHierarchy(string buildIdentifier, string levelHash, MapHierarchyBundleDto hierarchyBundle);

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
        [OperationContract]
        void UpdateMapAreaStat(string buildIdentifier, string levelHash, string mapAreaHash, MapAreaStatBundleDto mapAreaStatBundle);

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
        [OperationContract]
        void UpdateMapSectionStat(string buildIdentifier, string levelHash, string mapSectionHash, MapSectionStatBundleDto mapSectionStatBundle);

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
        [OperationContract]
        void CreateArchetypeStats(string buildIdentifier, string levelHash, string mapSectionHash, ArchetypeStatBundles archetypeStatBundles);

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
        [OperationContract]
        void CreateEntityStats(string buildIdentifier, string levelHash, string mapSectionHash, EntityStatBundles entityStatBundles);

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
        [OperationContract]
        void CreateCarGenStats(string buildIdentifier, string levelHash, string mapSectionHash, CarGenStatDtos dtos);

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
        [OperationContract]
        void CreateSpawnPointStats(string buildIdentifier, string levelHash, SpawnPointStatDtos dtos);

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
        [OperationContract]
        List<MapSectionStatDto> GetMultipleMapSectionStats(string buildIdentifier, string levelHash, StreamableStatFetchDto fetchDto);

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
        [OperationContract]
        List<ArchetypeStatDto> GetMultipleArchetypeStats(string buildIdentifier, string levelHash, StreamableStatFetchDto fetchDto);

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
        [OperationContract]
        List<EntityStatDto> GetMultipleEntityStats(string buildIdentifier, string levelHash, StreamableStatFetchDto fetchDto);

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
        [OperationContract]
        List<RoomStatDto> GetMultipleRoomStats(string buildIdentifier, string levelHash, StreamableStatFetchDto fetchDto);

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
        [OperationContract]
        CharacterDtos GetAllCharactersForBuild(string buildIdentifier);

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
        [OperationContract]
        CharacterDto GetCharacterForBuild(string buildIdentifier, string characterHash);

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
        [OperationContract]
        CharacterStatBundleDto GetCharacterStat(string buildIdentifier, string characterHash);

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
        [OperationContract]
        void CreateCharacterStat(string buildIdentifier, string characterHash, CharacterStatBundleDto characterStatBundle);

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
        [OperationContract]
        VehicleDtos GetAllVehiclesForBuild(string buildIdentifier);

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
        [OperationContract]
        VehicleDto GetVehicleForBuild(string buildIdentifier, string vehicleHash);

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
        [OperationContract]
        VehicleStatBundleDto GetVehicleStat(string buildIdentifier, string vehicleHash);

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
        [OperationContract]
        void CreateVehicleStat(string buildIdentifier, string vehicleHash, VehicleStatBundleDto vehicleStatBundle);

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
        [OperationContract]
        WeaponDtos GetAllWeaponsForBuild(string buildIdentifier);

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
        [OperationContract]
        WeaponDto GetWeaponForBuild(string buildIdentifier, string weaponHash);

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
        [OperationContract]
        WeaponStatBundleDto GetWeaponStat(string buildIdentifier, string weaponHash);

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
        [OperationContract]
        void CreateWeaponStat(string buildIdentifier, string weaponHash, WeaponStatBundleDto weaponStatBundle);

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
        [OperationContract]
        ProcessedDeathStatDtos GetDeathTelemetryStats(string buildIdentifier, string platformIdentifier, string levelIdentifier, string gameTypeIdentifier);

        /// <summary>
        /// Deletes all of the stats that belong to a particular build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to delete the stats for (case sensitive).
        /// </param>
        [OperationContract]
        void DeleteAssetStats(string buildIdentifier);

        /// <summary>
        /// Deletes all of the telemetry stats that belong to a particular build.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier you want to delete the stats for (case sensitive).
        /// </param>
        [OperationContract]
        void DeleteTelemetryStats(string buildIdentifier);
        #endregion // Methods
    } // IBuildService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
