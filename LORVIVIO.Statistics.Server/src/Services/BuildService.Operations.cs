/*
 * Serves the build operations of the statistics service: reading builds, levels, characters,
 * vehicles and weapons per build, and storing or deleting the stats measured for them. Each public
 * operation wraps one command in a lambda. ExecuteCommand runs the writes and
 * ExecuteReadOnlyCommand runs the reads. Both hand the command a repository locator. The WCF
 * behaviour makes one service instance serve all calls at once, so commands keep their state in
 * the locator and local variables, not in fields. The stat helpers at the end turn requested
 * StreamableStat values into dto properties. Some copy or project the stored properties that carry
 * the same stat. Others fill stats that need extra queries in batches over all the dtos of a
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Web;
using AutoMapper;
using NHibernate.Criterion;
using NHibernate.Transform;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Processed;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats.Animation;
using LORVIVIO.Statistics.Server.Repository;
using ClipDictionary = LORVIVIO.Statistics.Domain.Entities.GameAssets.ClipDictionary;
using ShaderStatDto = LORVIVIO.Statistics.Common.Dto.GameAssetStats.ShaderStatDto;
using TextureStatDto = LORVIVIO.Statistics.Common.Dto.GameAssetStats.TextureStatDto;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// The operations of the <see cref="IBuildService"/> contract; each runs its command through
    /// the service's repository locator.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class BuildService : GameAssetServiceBase<Build, BuildDto, BuildDtos>, IBuildService
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="BuildService"/> class.
        /// </summary>
        public BuildService(IServer server)
            : base(server)
        {
        }
        #endregion // Constructor(s)

        #region IBuildService Implementation
        public void CreateClipDictionaryStats(string buildIdentifier, IClipDictionaryCollection clipDictionaries)
        {
            // The whole collection is handled inside one command, so all dictionaries and their
            // stats are written through the same locator.
            ExecuteCommand(locator => CreateClipDictionaryStatsCommand(locator, buildIdentifier, clipDictionaries));
        }

        public BuildDto GetLatest()
        {
            // Reuses the latest-builds query with a count of 1; FirstOrDefault gives null when no
            // build is stored.
            return ExecuteReadOnlyCommand(locator => GetLatestBuildsCommand(locator, 1).Items.FirstOrDefault());
        }

        public BuildDtos GetLatestBuilds(uint count)
        {
            // A count of 0 reaches the repository as numberOfResults 0 and so returns every build.
            return ExecuteReadOnlyCommand(locator => GetLatestBuildsCommand(locator, count));
        }

        public void UpdateBuildFeatures()
        {
            // Rechecks every stored build in one command; see UpdateBuildFeaturesCommand.
            ExecuteCommand(locator => UpdateBuildFeaturesCommand(locator));
        }

        public LevelDtos GetAllLevelsForBuild(string buildIdentifier)
        {
            return ExecuteReadOnlyCommand(locator => GetLevelsForBuildCommand(locator, buildIdentifier));
        }

        public LevelDto GetLevelForBuild(string buildIdentifier, string levelHash)
        {
            return ExecuteReadOnlyCommand(locator => GetLevelForBuildCommand(locator, buildIdentifier, levelHash));
        }

        public void CreateLevelStat(string buildIdentifier, string levelHash, LevelStatBundleDto levelStatBundle)
        {
            ExecuteCommand(locator => CreateLevelStatCommand(locator, buildIdentifier, levelHash, levelStatBundle));
        }

        public List<LevelStatDto> GetMultipleLevelStats(string buildIdentifier, StreamableStatFetchDto fetchDto)
        {
            return ExecuteReadOnlyCommand(locator => GetMultipleLevelStatsCommand(locator, buildIdentifier, fetchDto));
        }

        public MapHierarchyBundleDto GetMapHierarchy(string buildIdentifier, string levelHash)
        {
            return ExecuteReadOnlyCommand(locator => GetMapHierarchyCommand(locator, buildIdentifier, levelHash));
        }

        public void CreateMapHierarchy(string buildIdentifier, string levelHash, MapHierarchyBundleDto hierarchyBundle)
        {
            ExecuteCommand(locator => CreateMapHierarchyCommand(locator, buildIdentifier, levelHash, hierarchyBundle));
        }

        public void UpdateMapAreaStat(string buildIdentifier, string levelHash, string mapAreaHash, MapAreaStatBundleDto mapAreaStatBundle)
        {
            ExecuteCommand(locator => UpdateMapAreaStatCommand(locator, buildIdentifier, levelHash, mapAreaHash, mapAreaStatBundle));
        }

        public void UpdateMapSectionStat(string buildIdentifier, string levelHash, string mapSectionHash, MapSectionStatBundleDto mapSectionStatBundle)
        {
            ExecuteCommand(locator => UpdateMapSectionStatCommand(locator, buildIdentifier, levelHash, mapSectionHash, mapSectionStatBundle));
        }

        public void CreateArchetypeStats(string buildIdentifier, string levelHash, string mapSectionHash, ArchetypeStatBundles archetypeStatBundles)
        {
            // Every bundle of the request is stored inside one command lambda, so the whole batch
            // uses a single locator rather than one per bundle.
            ExecuteCommand(locator =>
            {
                foreach (ArchetypeStatBundle bundle in archetypeStatBundles.Items)
                {
                    CreateArchetypeStatCommand(locator, buildIdentifier, levelHash, mapSectionHash, bundle);
                }
            });
        }

        public void CreateEntityStats(string buildIdentifier, string levelHash, string mapSectionHash, EntityStatBundles entityStatBundles)
        {
            // Handled like the archetype stats above: the whole batch in one command.
            ExecuteCommand(locator =>
            {
                foreach (EntityStatBundle bundle in entityStatBundles.Items)
                {
                    CreateEntityStatCommand(locator, buildIdentifier, levelHash, mapSectionHash, bundle);
                }
            });
        }

        public void CreateCarGenStats(string buildIdentifier, string levelHash, string mapSectionHash, CarGenStatDtos dtos)
        {
            ExecuteCommand(locator =>
            {
                foreach (CarGenStatDto dto in dtos.Items)
                {
                    CreateCarGenStatCommand(locator, buildIdentifier, levelHash, mapSectionHash, dto);
                }
            });
        }

        public void CreateSpawnPointStats(string buildIdentifier, string levelHash, SpawnPointStatDtos dtos)
        {
            // Spawn point stats hang from the level alone, so unlike the batches above no map
            // section hash is passed.
            ExecuteCommand(locator =>
            {
                foreach (SpawnPointStatDto dto in dtos.Items)
                {
                    CreateSpawnPointStatCommand(locator, buildIdentifier, levelHash, dto);
                }
            });
        }

        public List<MapSectionStatDto> GetMultipleMapSectionStats(string buildIdentifier, string levelHash, StreamableStatFetchDto fetchDto)
        {
            return ExecuteReadOnlyCommand(locator => GetMultipleMapSectionStatsCommand(locator, buildIdentifier, levelHash, fetchDto));
        }

        public List<ArchetypeStatDto> GetMultipleArchetypeStats(string buildIdentifier, string levelHash, StreamableStatFetchDto fetchDto)
        {
            return ExecuteReadOnlyCommand(locator => GetMultipleArchetypeStatsCommand(locator, buildIdentifier, levelHash, fetchDto));
        }

        public List<EntityStatDto> GetMultipleEntityStats(string buildIdentifier, string levelHash, StreamableStatFetchDto fetchDto)
        {
            return ExecuteReadOnlyCommand(locator => GetMultipleEntityStatsCommand(locator, buildIdentifier, levelHash, fetchDto));
        }

        public List<RoomStatDto> GetMultipleRoomStats(string buildIdentifier, string levelHash, StreamableStatFetchDto fetchDto)
        {
            return ExecuteReadOnlyCommand(locator => GetMultipleRoomStatsCommand(locator, buildIdentifier, levelHash, fetchDto));
        }

        public CharacterDtos GetAllCharactersForBuild(string buildIdentifier)
        {
            return ExecuteReadOnlyCommand(locator => GetCharactersForBuildCommand(locator, buildIdentifier));
        }

        public CharacterDto GetCharacterForBuild(string buildIdentifier, string characterHash)
        {
            // Loads the character's stat in the build and maps only its Character; a character
            // with no stat in the build fails as a bad request before any mapping.
            return ExecuteReadOnlyCommand(locator => Mapper.Map<Character, CharacterDto>(GetCharacterStatCommand(locator, buildIdentifier, characterHash).Character));
        }

        public CharacterStatBundleDto GetCharacterStat(string buildIdentifier, string characterHash)
        {
            // The same stat lookup as above, mapped as a whole into the bundle dto.
            return ExecuteReadOnlyCommand(locator => Mapper.Map<CharacterStat, CharacterStatBundleDto>(GetCharacterStatCommand(locator, buildIdentifier, characterHash)));
        }

        public void CreateCharacterStat(string buildIdentifier, string characterHash, CharacterStatBundleDto characterStatBundle)
        {
            ExecuteCommand(locator => CreateCharacterStatCommand(locator, buildIdentifier, characterHash, characterStatBundle));
        }

        public VehicleDtos GetAllVehiclesForBuild(string buildIdentifier)
        {
            return ExecuteReadOnlyCommand(locator => GetVehiclesForBuildCommand(locator, buildIdentifier));
        }

        public VehicleDto GetVehicleForBuild(string buildIdentifier, string vehicleHash)
        {
            return ExecuteReadOnlyCommand(locator => GetVehicleForBuildCommand(locator, buildIdentifier, vehicleHash));
        }

        public VehicleStatBundleDto GetVehicleStat(string buildIdentifier, string vehicleHash)
        {
            return ExecuteReadOnlyCommand(locator => GetVehicleStatCommand(locator, buildIdentifier, vehicleHash));
        }

        public void CreateVehicleStat(string buildIdentifier, string vehicleHash, VehicleStatBundleDto vehicleStatBundle)
        {
            // This calls the CreateVehicleStat overload that takes a locator, not this public
            // operation.
            ExecuteCommand(locator => CreateVehicleStat(locator, buildIdentifier, vehicleHash, vehicleStatBundle));
        }

        public WeaponDtos GetAllWeaponsForBuild(string buildIdentifier)
        {
            return ExecuteReadOnlyCommand(locator => GetWeaponsForBuildCommand(locator, buildIdentifier));
        }

        public WeaponDto GetWeaponForBuild(string buildIdentifier, string weaponHash)
        {
            return ExecuteReadOnlyCommand(locator => GetWeaponForBuildCommand(locator, buildIdentifier, weaponHash));
        }

        public WeaponStatBundleDto GetWeaponStat(string buildIdentifier, string weaponHash)
        {
            return ExecuteReadOnlyCommand(locator => GetWeaponStatCommand(locator, buildIdentifier, weaponHash));
        }

        public void CreateWeaponStat(string buildIdentifier, string weaponHash, WeaponStatBundleDto weaponStatBundle)
        {
            ExecuteCommand(locator => CreateWeaponStat(locator, buildIdentifier, weaponHash, weaponStatBundle));
        }

        /// <summary>
        /// Death telemetry is not stored by this server: no service here takes telemetry in.
        /// </summary>
        public ProcessedDeathStatDtos GetDeathTelemetryStats(string buildIdentifier, string platformIdentifier, string levelIdentifier, string gameTypeIdentifier)
        {
            // Always fails with HTTP 501, before any command or locator is used.
            throw new WebFaultException<string>("This server holds no death telemetry.", HttpStatusCode.NotImplemented);
        }

        public void DeleteAssetStats(string buildIdentifier)
        {
            // Removes only asset stats; builds, levels and other assets stay stored.
            ExecuteCommand(locator => DeleteAssetStatsCommand(locator, buildIdentifier));
        }

        /// <summary>
        /// Death telemetry is not stored by this server: no service here takes telemetry in.
        /// </summary>
        public void DeleteTelemetryStats(string buildIdentifier)
        {
            // Always fails with HTTP 501; nothing is deleted.
            throw new WebFaultException<string>("This server holds no telemetry stats.", HttpStatusCode.NotImplemented);
        }
        #endregion // IBuildService Implementation

        #region Commands
        /// <summary>
        /// The newest builds first, newest by modification time (the time the build was put).
        /// </summary>
        private BuildDtos GetLatestBuildsCommand(IRepositoryLocator locator, uint count)
        {
            BuildDtos builds = new BuildDtos();
            // Ordered by ModifiedOn descending, with Id descending as tie-break so builds put at
            // the same time come back in a stable order. The uint count is cast to int for the
            // page size, where 0 means no limit.
            builds.Items = Mapper.Map<IList<Build>, List<BuildDto>>(locator.FindAll<Build>(
                DetachedCriteria.For<Build>(), 0, (int)count, Order.Desc("ModifiedOn"), Order.Desc("Id")));
            return builds;
        }

        /// <summary>
        /// Marks each build with the stats that are stored for it.
        /// </summary>
        private void UpdateBuildFeaturesCommand(IRepositoryLocator locator)
        {
            // Loads every build, with no paging, and recomputes its flag on each run, so a flag
            // can also turn back to false once its stats are deleted.
            foreach (Build build in locator.FindAll<Build>(DetachedCriteria.For<Build>()))
            {
                // The counts are joined with ||, so they stop at the first kind of stat found: a
                // build with asset stats costs one count query, one with none costs three.
                build.HasAssetStats =
                    locator.Count<GameAssetStatBase>(DetachedCriteria.For<GameAssetStatBase>().Add(Restrictions.Eq("Build", build))) > 0 ||
                    locator.Count<LevelStat>(DetachedCriteria.For<LevelStat>().Add(Restrictions.Eq("Build", build))) > 0 ||
                    locator.Count<MapNodeStatBase>(DetachedCriteria.For<MapNodeStatBase>().Add(Restrictions.Eq("Build", build))) > 0;
                locator.SaveOrUpdate(build);
            }
        }

        /// <summary>
        /// The levels that have a stat in the build.
        /// </summary>
        private LevelDtos GetLevelsForBuildCommand(IRepositoryLocator locator, string buildIdentifier)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            LevelDtos levels = new LevelDtos();
            // One LevelDto is added per LevelStat row of the build, in the order the query returns
            // them.
            foreach (LevelStat stat in locator.FindAll<LevelStat>(DetachedCriteria.For<LevelStat>().Add(Restrictions.Eq("Build", build))))
            {
                levels.Items.Add(Mapper.Map<Level, LevelDto>(stat.Level));
            }
            return levels;
        }

        /// <summary>
        /// One level, but only when it has a stat in the build.
        /// </summary>
        private LevelDto GetLevelForBuildCommand(IRepositoryLocator locator, string buildIdentifier, string levelHash)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Level level = GetAssetByIdentifier<Level>(locator, levelHash, true);
            // The level must have a stat row in this build, not merely exist, for it to be
            // returned.
            DetachedCriteria criteria = DetachedCriteria.For<LevelStat>()
                .Add(Restrictions.Eq("Build", build)).Add(Restrictions.Eq("Level", level));
            if (locator.FindFirst<LevelStat>(criteria) == null)
            {
                // The build and level both exist but are not linked by a stat, so the request is
                // answered as a bad request rather than not found.
                throw new WebFaultException<string>("Level doesn't have a stat in build.", HttpStatusCode.BadRequest);
            }
            return Mapper.Map<Level, LevelDto>(level);
        }

        /// <summary>
        /// The room stats of the build whose rooms are in the request, in the level given.
        /// </summary>
        private List<RoomStatDto> GetMultipleRoomStatsCommand(IRepositoryLocator locator, string buildIdentifier, string levelHash, StreamableStatFetchDto fetchDto)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Level level = GetAssetByIdentifier<Level>(locator, levelHash, true);

            DetachedCriteria crit = DetachedCriteria.For<RoomStat>();
            // The aliases join each room stat to its room, its interior stat and that interior's
            // map section stat, so the build, level and room identifier can all be tested in one
            // query.
            crit.CreateAlias("Room", "room");
            crit.CreateAlias("InteriorStat", "ints");
            crit.CreateAlias("ints.MapSectionStat", "mss");
            crit.Add(Restrictions.Eq("Build", build));
            crit.Add(Restrictions.Eq("mss.Level", level));
            // Only rooms whose identifiers are listed in the request are returned.
            crit.Add(Restrictions.In("room.Identifier", fetchDto.AssetIdentifiers));

            List<RoomStatDto> dtos = new List<RoomStatDto>();
            foreach (RoomStat item in locator.FindAll<RoomStat>(crit))
            {
                RoomStatDto dto = new RoomStatDto();
                dto.Id = item.Id;
                dto.IdentifierString = item.Room.Identifier;
                // Copies the plain requested stats; the bounding box and the stats that need
                // processing are filled in below.
                CopySpecificStats(item, dto, fetchDto.RequestedStats);
                // The box is only built when it was requested and both corners are stored;
                // otherwise the dto's BoundingBox is left as is.
                if (fetchDto.RequestedStats.Contains(StreamableRoomStat.BoundingBox) && item.BoundingBoxMin != null && item.BoundingBoxMax != null)
                {
                    // Each stored corner coordinate is cast to float to build the dto's
                    // single-precision box.
                    dto.BoundingBox = new LORVIVIO.Base.Math.BoundingBox3f(
                        new LORVIVIO.Base.Math.Vector3f((float)item.BoundingBoxMin.X, (float)item.BoundingBoxMin.Y, (float)item.BoundingBoxMin.Z),
                        new LORVIVIO.Base.Math.Vector3f((float)item.BoundingBoxMax.X, (float)item.BoundingBoxMax.Y, (float)item.BoundingBoxMax.Z));
                }
                dtos.Add(dto);
            }

            // Stats that need processing run after every dto is built, so each helper can fill
            // them for the whole batch at once instead of once per room.
            foreach (StreamableStat stat in fetchDto.RequestedStats.Where(item => item.DbToDtoRequiresProcessing))
            {
                ProcessComplexRoomStats(locator, dtos, stat);
            }
            return dtos;
        }

        /// <summary>
        /// The characters that have a stat in the build.
        /// </summary>
        private CharacterDtos GetCharactersForBuildCommand(IRepositoryLocator locator, string buildIdentifier)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            CharacterDtos characters = new CharacterDtos();
            foreach (CharacterStat stat in locator.FindAll<CharacterStat>(DetachedCriteria.For<CharacterStat>().Add(Restrictions.Eq("Build", build))))
            {
                characters.Items.Add(Mapper.Map<Character, CharacterDto>(stat.Character));
            }
            return characters;
        }

        /// <summary>
        /// The stat of one character in the build; a character without one is a bad request.
        /// </summary>
        private CharacterStat GetCharacterStatCommand(IRepositoryLocator locator, string buildIdentifier, string characterHash)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Character character = GetAssetByIdentifier<Character>(locator, characterHash, true);
            // FindFirst rather than FindOne, so several stats for the same build and character do
            // not raise an error; the first row returned wins.
            CharacterStat stat = locator.FindFirst<CharacterStat>(DetachedCriteria.For<CharacterStat>()
                .Add(Restrictions.Eq("Build", build)).Add(Restrictions.Eq("Character", character)));
            if (stat == null)
            {
                throw new WebFaultException<string>("Character doesn't have a stat in build.", HttpStatusCode.BadRequest);
            }
            return stat;
        }

        /// <summary>
        /// Replaces the stat of a character in the build, as vehicle and weapon stats are replaced.
        /// </summary>
        private void CreateCharacterStatCommand(IRepositoryLocator locator, string buildIdentifier, string characterHash, CharacterStatBundleDto bundle)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Character character = GetAssetByIdentifier<Character>(locator, characterHash, true);
            CharacterStat existingStat = locator.FindFirst<CharacterStat>(DetachedCriteria.For<CharacterStat>()
                .Add(Restrictions.Eq("Build", build)).Add(Restrictions.Eq("Character", character)));
            // A put replaces the earlier stat: the old one is deleted before the new one is saved,
            // so the build keeps at most one stat per character from this path.
            if (existingStat != null)
            {
                locator.Delete(existingStat);
            }

            // Shaders and textures named in the bundle are created before the stat is mapped and
            // linked to them.
            CreateShadersAndTextures(locator, bundle);
            CharacterStat stat = Mapper.Map<CharacterStatBundleDto, CharacterStat>(bundle);
            stat.Build = build;
            stat.Character = character;
            // The platform stats are rebuilt from the bundle rather than taken from the mapping,
            // so each one gets its back-reference and its platform reference set here.
            stat.CharacterPlatformStats = new List<CharacterPlatformStat>();
            // A bundle with no platform stats (null) is treated as an empty list, leaving the stat
            // with no platform stats.
            foreach (CharacterPlatformStatBundleDto platformStatBundle in bundle.CharacterPlatformStats ?? new List<CharacterPlatformStatBundleDto>())
            {
                CharacterPlatformStat platformStat = Mapper.Map<CharacterPlatformStatBundleDto, CharacterPlatformStat>(platformStatBundle);
                platformStat.CharacterStat = stat;
                // The platform is resolved to its stored reference row by its value.
                platformStat.Platform = GetEnumReferenceByValue<LORVIVIO.Platform.Platform>(locator, platformStatBundle.Platform.Value);
                stat.CharacterPlatformStats.Add(platformStat);
            }
            // The shader links are made once the stat has its build, character and platform stats,
            // just before it is saved.
            LinkShaderStatsToGameAssetStat(locator, stat, bundle);
            locator.Save(stat);
        }

        /// <summary>
        /// Stores one stat per clip dictionary of the collection for the build; the dictionaries
        /// are created as assets when they are not known yet.
        /// </summary>
        private void CreateClipDictionaryStatsCommand(IRepositoryLocator locator, string buildIdentifier, IClipDictionaryCollection clipDictionaries)
        {
            // The build must exist; clip dictionaries, by contrast, are created below when they
            // are missing.
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            foreach (IClipDictionary clipDictionary in clipDictionaries)
            {
                // The dictionary's hash, as a string, is its stored identifier.
                string identifier = clipDictionary.Hash.ToString();
                ClipDictionary dictionary = GetAssetByIdentifier<ClipDictionary>(locator, identifier, false);
                if (dictionary == null)
                {
                    dictionary = new ClipDictionary();
                    dictionary.Identifier = identifier;
                }
                // The name and modification time are rewritten even for a known dictionary, so the
                // stored name follows the latest upload.
                dictionary.Name = clipDictionary.Name;
                dictionary.ModifiedOn = DateTime.UtcNow;
                // The dictionary is saved before the stat query so the lookup below and the new
                // stat both refer to a stored dictionary.
                locator.SaveOrUpdate(dictionary);

                DetachedCriteria criteria = DetachedCriteria.For<ClipDictionaryStat>()
                    .Add(Restrictions.Eq("Build", build)).Add(Restrictions.Eq("ClipDictionary", dictionary));
                // An existing stat for this build and dictionary is updated in place rather than
                // duplicated; otherwise a new one is created.
                ClipDictionaryStat stat = locator.FindFirst<ClipDictionaryStat>(criteria) ?? new ClipDictionaryStat();
                // Only the number of clips is stored, not the clips themselves.
                stat.ClipCount = clipDictionary.Clips.Count;
                stat.Build = build;
                stat.ClipDictionary = dictionary;
                locator.SaveOrUpdate(stat);
            }
        }

        /// <summary>
        /// Deletes every asset stat stored for the build: level stats, the map hierarchy and the
        /// game asset stats that hang from them.
        /// </summary>
        private void DeleteAssetStatsCommand(IRepositoryLocator locator, string buildIdentifier)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            // Game asset stats of the build are deleted first, before its map node and level
            // stats.
            foreach (GameAssetStatBase stat in locator.FindAll<GameAssetStatBase>(DetachedCriteria.For<GameAssetStatBase>().Add(Restrictions.Eq("Build", build))))
            {
                locator.Delete(stat);
            }
            // Only map nodes with no ParentAreaStat, the roots of the hierarchy, are selected
            // here; the level stats are deleted last.
            foreach (MapNodeStatBase stat in locator.FindAll<MapNodeStatBase>(DetachedCriteria.For<MapNodeStatBase>()
                .Add(Restrictions.Eq("Build", build)).Add(Restrictions.IsNull("ParentAreaStat"))))
            {
                locator.Delete(stat);
            }
            foreach (LevelStat stat in locator.FindAll<LevelStat>(DetachedCriteria.For<LevelStat>().Add(Restrictions.Eq("Build", build))))
            {
                locator.Delete(stat);
            }
        }
        #endregion // Commands

        #region Stat Helpers
        /// <summary>
        /// Copies the requested stats that need no processing from the stored stat to the dto,
        /// property by property through their StreamableStat markup, where both hold the same type.
        /// </summary>
        private void CopySpecificStats<TEntity, TDto>(TEntity entity, TDto dto, IList<StreamableStat> requestedStats)
        {
            // The lookups map each StreamableStat to the property carrying it, taken from each
            // object's runtime type rather than the type arguments.
            IDictionary<StreamableStat, PropertyInfo> entityInfos = StreamableStatUtils.GetPropertyInfoLookup(entity.GetType());
            IDictionary<StreamableStat, PropertyInfo> dtoInfos = StreamableStatUtils.GetPropertyInfoLookup(dto.GetType());
            foreach (StreamableStat stat in requestedStats)
            {
                // A stat is skipped when it needs processing or when the entity or the dto has no
                // property for it.
                if (stat.DbToDtoRequiresProcessing || !entityInfos.ContainsKey(stat) || !dtoInfos.ContainsKey(stat))
                {
                    continue;
                }

                // A stat stored in another form than the dto's (points for bounds) is filled in
                // by the caller.
                object value = entityInfos[stat].GetValue(entity, null);
                // A null value is always copied; a non-null value only when the dto property's
                // type can hold it. Anything else, such as stored points behind a box, is left for
                // the caller.
                if (value == null || dtoInfos[stat].PropertyType.IsInstanceOfType(value))
                {
                    dtoInfos[stat].SetValue(dto, value, null);
                }
            }
        }

        /// <summary>
        /// The stats marked up on any of the archetype stat entity types.
        /// </summary>
        private IDictionary<StreamableStat, PropertyInfo> CreateArchetypeDbPropertyInfoLookup()
        {
            IDictionary<StreamableStat, PropertyInfo> lookup = new Dictionary<StreamableStat, PropertyInfo>();
            // A stat marked on more than one archetype type keeps the property of the last type in
            // c_archetypeDbTypes.
            foreach (Type type in c_archetypeDbTypes)
            {
                foreach (KeyValuePair<StreamableStat, PropertyInfo> pair in StreamableStatUtils.GetPropertyInfoLookup(type))
                {
                    lookup[pair.Key] = pair.Value;
                }
            }
            // An archetype's shaders are held on the stat base that rooms, characters and the
            // other asset stats share.
            lookup[StreamableMapArchetypeStat.Shaders] = typeof(GameAssetStatBase).GetProperty("ShaderStats");
            // The Shaders entry is set after the loop, so it always wins over any type's own
            // marking.
            return lookup;
        }

        /// <summary>
        /// Runs the batch helper for a stat that needs extra queries over the archetype dtos of
        /// the kind that carries it.
        /// </summary>
        private void ProcessComplexArchetypeStats(IRepositoryLocator locator, IList<ArchetypeStatDto> dtos, StreamableStat stat)
        {
            // ToDictionary throws if two interior dtos share an Id; dtos of other kinds are left
            // out of this lookup.
            IDictionary<long, InteriorArchetypeStatDto> interiors = dtos.OfType<InteriorArchetypeStatDto>().ToDictionary(item => item.Id);
            // Each stat picks its own helper and its own subset of dtos by dto type; a stat with
            // no branch here changes nothing.
            if (stat == StreamableInteriorArchetypeStat.Rooms)
            {
                ProcessRoomStats(locator, interiors);
            }
            else if (stat == StreamableInteriorArchetypeStat.Portals)
            {
                ProcessPortalStats(locator, interiors);
            }
            else if (stat == StreamableInteriorArchetypeStat.Entities)
            {
                ProcessInteriorEntityStats(locator, interiors);
            }
            else if (stat == StreamableStatedAnimArchetypeStat.ComponentArchetypes)
            {
                ProcessComponentArchetypeStats(locator, dtos.OfType<StatedAnimArchetypeStatDto>().ToDictionary(item => item.Id));
            }
            else if (stat == StreamableMapArchetypeStat.Shaders)
            {
                ProcessArchetypeShaderStats(locator, dtos.OfType<MapArchetypeStatDto>().ToDictionary(item => item.Id));
            }
        }

        /// <summary>
        /// Loads the shader stats for the archetypes, then the texture stats for those shaders, in
        /// two queries for the whole batch, as for rooms.
        /// </summary>
        private void ProcessArchetypeShaderStats(IRepositoryLocator locator, IDictionary<long, MapArchetypeStatDto> dtoLookup)
        {
            // Every dto gets an empty list first, so an archetype with no shader stats ends up
            // with an empty list, not a null or stale one.
            foreach (MapArchetypeStatDto item in dtoLookup.Values)
            {
                item.Shaders = new List<ShaderStatDto>();
            }
            // With no archetypes there is nothing to match, so both queries are skipped.
            if (!dtoLookup.Any())
            {
                return;
            }

            DetachedCriteria criteria = DetachedCriteria.For<ShaderStat>();
            criteria.CreateAlias("Shader", "s");
            // The projection aliases match ShaderStatDto property names, so AliasToBean builds the
            // dtos directly without loading entities. GameAssetStatId records which archetype each
            // row belongs to.
            criteria.SetProjection(
                Projections.ProjectionList()
                .Add(Projections.Property("Id"), "Id")
                .Add(Projections.Property("s.Name"), "Name")
                .Add(Projections.Property("s.Identifier"), "IdentifierString")
                .Add(Projections.Property("GameAssetStatBase.Id"), "GameAssetStatId"));
            // One query fetches the shader stats of every archetype in the batch by their stat
            // ids.
            criteria.Add(Restrictions.In("GameAssetStatBase.Id", dtoLookup.Keys.ToList()));
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(ShaderStatDto)));
            IList<ShaderStatDto> shaderStats = locator.FindAll<ShaderStat, ShaderStatDto>(criteria);
            foreach (ShaderStatDto shaderStat in shaderStats)
            {
                // A shader row is added only when its stat id is one of the batch's dto keys.
                if (dtoLookup.ContainsKey(shaderStat.GameAssetStatId))
                {
                    dtoLookup[shaderStat.GameAssetStatId].Shaders.Add(shaderStat);
                }
            }
            // With no shader stats there are no textures to attach, so the second query is
            // skipped.
            if (!shaderStats.Any())
            {
                return;
            }

            // Shader dtos are indexed by their stat Id so that each texture row can find its
            // shader.
            IDictionary<long, ShaderStatDto> idLookup = shaderStats.ToDictionary(shader => shader.Id);
            criteria = DetachedCriteria.For<TextureStat>();
            criteria.CreateAlias("Texture", "t");
            criteria.SetProjection(
                Projections.ProjectionList()
                .Add(Projections.Property("ShaderStat.Id"), "ShaderStatId")
                .Add(Projections.Property("t.Name"), "Name")
                .Add(Projections.Property("t.Identifier"), "IdentifierString")
                .Add(Projections.Property("t.Filename"), "Filename")
                .Add(Projections.Property("t.AlphaFilename"), "AlphaFilename")
                .Add(Projections.Property("t.TextureType"), "TextureType"));
            // The textures are restricted to the shader stats just loaded, so every ShaderStatId
            // returned is a key of idLookup.
            criteria.Add(Restrictions.In("ShaderStat.Id", shaderStats.Select(item => item.Id).ToList()));
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(TextureStatDto)));
            foreach (TextureStatDto textureStat in locator.FindAll<TextureStat, TextureStatDto>(criteria))
            {
                idLookup[textureStat.ShaderStatId].TextureStats.Add(textureStat);
            }
        }
        /// <summary>
        /// A projection of the requested stats that need no processing, each stored property
        /// aliased with the name of the dto property that carries the same stat.
        /// </summary>
        private ProjectionList CreateProjectionListFromRequestedStats(Type entityType, Type dtoType, IList<StreamableStat> requestedStats)
        {
            IDictionary<StreamableStat, PropertyInfo> entityInfos = StreamableStatUtils.GetPropertyInfoLookup(entityType);
            IDictionary<StreamableStat, PropertyInfo> dtoInfos = StreamableStatUtils.GetPropertyInfoLookup(dtoType);
            ProjectionList projections = Projections.ProjectionList();
            foreach (StreamableStat stat in requestedStats)
            {
                // Only plain stats that both sides carry get a column, as in CopySpecificStats.
                if (!stat.DbToDtoRequiresProcessing && entityInfos.ContainsKey(stat) && dtoInfos.ContainsKey(stat))
                {
                    // Each column reads the entity property and is aliased with the dto property
                    // name. Example: a stat kept in entity property A and dto property B gives
                    // Property("A") under alias "B", which AliasToBean then writes into B.
                    projections.Add(Projections.Property(entityInfos[stat].Name), dtoInfos[stat].Name);
                }
            }
            return projections;
        }

        /// <summary>
        /// Fills a stat that needs more than a projection on the map section dtos, from the stored
        /// section stats; a stat with no branch here leaves the dtos unchanged.
        /// </summary>
        private void ProcessComplexMapSectionStat(IRepositoryLocator locator, IList<MapSectionStatDto> dtos, StreamableStat stat)
        {
            // Each section stat is loaded separately by the dto's Id, so a batch of n dtos costs n
            // loads plus any lazy loads below.
            foreach (MapSectionStatDto dto in dtos)
            {
                MapSectionStat sectionStat = locator.GetById<MapSectionStat>(dto.Id);
                if (stat == StreamableMapSectionStat.CollisionPolygonCountBreakdown)
                {
                    // Each stored collision row becomes one dto pairing its collision flags with
                    // its polygon count.
                    dto.CollisionPolygonCountBreakdown = sectionStat.CollisionTypePolygonCounts
                        .Select(item => new CollisionPolyStatDto(item.CollisionFlags, item.PolygonCount)).ToList();
                }
                else if (stat == StreamableMapSectionStat.Archetypes)
                {
                    dto.Archetypes = new List<BasicArchetypeStatDto>();
                    // Each archetype stat is reduced to a basic dto of its kind holding only the
                    // archetype name; a stat of any kind not tested here is left out of the list.
                    foreach (ArchetypeStat archetypeStat in sectionStat.Archetypes)
                    {
                        string name = archetypeStat.Archetype.Name;
                        if (archetypeStat is DrawableArchetypeStat)
                            dto.Archetypes.Add(new BasicDrawableArchetypeStatDto(name));
                        else if (archetypeStat is FragmentArchetypeStat)
                            dto.Archetypes.Add(new BasicFragmentArchetypeStatDto(name));
                        else if (archetypeStat is InteriorArchetypeStat)
                            dto.Archetypes.Add(new BasicInteriorArchetypeStatDto(name));
                        else if (archetypeStat is StatedAnimArchetypeStat)
                            dto.Archetypes.Add(new BasicStatedAnimArchetypeStatDto(name));
                    }
                }
                else if (stat == StreamableMapSectionStat.Entities)
                {
                    // An entity with no ArchetypeStat gets a null archetype name instead of
                    // failing.
                    dto.Entities = sectionStat.Entities
                        .Select(item => new BasicEntityStatDto(item.Entity.Name, item.ArchetypeStat == null ? null : item.ArchetypeStat.Archetype.Name)).ToList();
                }
            }
        }
        #endregion // Stat Helpers
    } // BuildService
} // LORVIVIO.Statistics.Server.Services namespace
