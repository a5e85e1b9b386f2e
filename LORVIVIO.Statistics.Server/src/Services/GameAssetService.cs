/*
 * Synchronises catalogues of game assets submitted over a WCF service with an NHibernate-backed
 * store, and reads some of them back as service model objects. Each public method wraps a private
 * command in ExecuteCommand or ExecuteReadOnlyCommand from the base class. That call hands the
 * command an IRepositoryLocator, from which it pulls typed repositories, criteria queries and save
 * or delete calls. Most update commands upsert entities keyed by the asset hash, stored as its
 * decimal string in Identifier. Stored items missing from a submission are then handled per asset
 * kind: cash packs are deactivated, missions and checkpoints get InBugstar set to false, ranks and
 * unlocks are deleted, and the remaining kinds are left untouched. Catalogues that carry only a
 * hash and a name share the generic UpdateGameAssetsCommand helpers at the end of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Model.Common.Mission;
using System.ServiceModel;
using NHibernate.Criterion;
using LORVIVIO.Model.Common.Weapon;
using LORVIVIO.Base;
using CashPack = LORVIVIO.Statistics.Common.Model.GameAssets.CashPack;
using MiniGameVariant = LORVIVIO.Statistics.Common.Model.GameAssets.MiniGameVariant;
using Mission = LORVIVIO.Model.Common.Mission.Mission;
using MissionCheckpoint = LORVIVIO.Model.Common.Mission.MissionCheckpoint;
using Rank = LORVIVIO.Statistics.Common.Model.GameAssets.Rank;
using Shop = LORVIVIO.Statistics.Common.Model.GameAssets.Shop;
using ShopItem = LORVIVIO.Statistics.Common.Model.GameAssets.ShopItem;
using Unlock = LORVIVIO.Statistics.Common.Model.GameAssets.Unlock;
using Vehicle = LORVIVIO.Statistics.Common.Model.GameAssets.Vehicle;
using Weapon = LORVIVIO.Statistics.Common.Model.GameAssets.Weapon;

namespace LORVIVIO.Statistics.Server.Services
{
    #region GameAssetService Class
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class GameAssetService : ServiceBase, IGameAssetService
    {

        #region Constructor(s)
        /// <summary>
        /// With InstanceContextMode.Single and ConcurrencyMode.Multiple, one instance serves every
        /// client call concurrently, so per-call data lives only in locals and the locator each
        /// command receives; the server is handed straight to the base class.
        /// </summary>
        public GameAssetService(IServer server)
            : base(server)
        {
        }
        #endregion 

        #region IService Implementation Methods

        /// <summary>
        /// Each dictionary in the collection runs as its own ExecuteCommand call rather than one
        /// command for the whole collection.
        /// </summary>
        public void UpdateClipDictionaries(IClipDictionaryCollection clipDictionaries)
        {
            // An empty ClipDictionaries sequence means no command runs at all.
            foreach (IClipDictionary clipDictionary in clipDictionaries.ClipDictionaries)
            {
                // The lambda captures the foreach variable, which C# scopes per iteration, so each
                // command sees its own dictionary even if execution were deferred.
                ExecuteCommand(locator => this.UpdateClipDictionariesCommand(locator, clipDictionary), false);
            }
        }

        /// <summary>
        /// Records the dictionary with its category, then registers every clip and animation name
        /// through the name-based repositories.
        /// </summary>
        private void UpdateClipDictionariesCommand(IRepositoryLocator locator, IClipDictionary clipDictionarySubmission)
        {
            // The locator hands back general repositories; the casts to IGameAssetRepository and
            // IEnumRepository expose the name, hash and enum lookups used below and throw
            // InvalidCastException if the registered repository lacks them.
            IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.ClipDictionary> clipDictionaryRepository = (IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.ClipDictionary>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.ClipDictionary>();
            IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Clip> clipRepository = (IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Clip>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Clip>();
            IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Animation> animationRepository = (IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Animation>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Animation>();
            IEnumRepository<LORVIVIO.Model.Common.Animation.ClipDictionaryCategory> categoryRepo = (IEnumRepository<LORVIVIO.Model.Common.Animation.ClipDictionaryCategory>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.EnumReference<LORVIVIO.Model.Common.Animation.ClipDictionaryCategory>>();

            LORVIVIO.Statistics.Domain.Entities.GameAssets.ClipDictionary dataStoreClipDict = (LORVIVIO.Statistics.Domain.Entities.GameAssets.ClipDictionary)clipDictionaryRepository.GetOrCreateByName(clipDictionarySubmission.Name);
            // The submitted category is cast to ClipDictionaryCategory and resolved to its stored
            // enum reference row, which replaces the category on every submission.
            dataStoreClipDict.Category = categoryRepo.GetByValue((ClipDictionaryCategory)clipDictionarySubmission.Category);
            locator.Save<LORVIVIO.Statistics.Domain.Entities.GameAssets.ClipDictionary>(dataStoreClipDict);

            // The clip and animation results are discarded and no link to the dictionary or to
            // each other is assigned here, so only whatever GetOrCreateByName itself persists
            // remains after this loop.
            foreach (IClip clip in clipDictionarySubmission.Clips)
            {
                clipRepository.GetOrCreateByName(clip.Name);

                foreach (IAnimation animation in clip.Animations)
                {
                    animationRepository.GetOrCreateByName(animation.Name);
                }
            }
        }
        #endregion // IService Implementation Methods

        #region IGameAssetService Implementation Methods
        /// <summary>
        /// Cash packs are synchronised as a full set: every stored pack not in this list ends up
        /// inactive.
        /// </summary>
        public void UpdateCashPacks(IList<CashPack> cashPacks)
        {
            ExecuteCommand(locator => UpdateCashPacksCommand(locator, cashPacks));
        }

        /// <summary>
        /// Upserts each submitted pack by hash, collects the entities touched, then marks every
        /// other stored pack inactive.
        /// </summary>
        private void UpdateCashPacksCommand(IRepositoryLocator locator, IList<CashPack> cashPacks)
        {
            IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.CashPack> cashpackRepo = (IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.CashPack>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.CashPack>();
            IList<LORVIVIO.Statistics.Domain.Entities.GameAssets.CashPack> newCashPacks = new List<LORVIVIO.Statistics.Domain.Entities.GameAssets.CashPack>();
            foreach (CashPack submission in cashPacks)
            {
                // Lookup is by hash, and a new pack stores that hash as a decimal string, e.g.
                // hash 42 gives Identifier "42".
                LORVIVIO.Statistics.Domain.Entities.GameAssets.CashPack cashPack = cashpackRepo.GetByHash(submission.Hash);
                if (cashPack == null)
                {
                    cashPack = new LORVIVIO.Statistics.Domain.Entities.GameAssets.CashPack();
                    cashPack.Identifier = submission.Hash.ToString();
                    // Name is set only when the pack is first created; later submissions with a
                    // different GameName leave it unchanged.
                    cashPack.Name = submission.GameName;
                }

                // Amount and Active are refreshed on every submission, which reactivates a pack
                // deactivated by an earlier run.
                cashPack.InGameAmount = submission.InGameAmount;
                cashPack.Active = true;
                // newCashPacks records the exact entities handled here so the Except below can
                // exclude them from deactivation.
                newCashPacks.Add(cashPack);
                cashpackRepo.SaveOrUpdate(cashPack);
            }

            // The lookup is read after the saves, so it reflects the packs just written as well as
            // older ones.
            IDictionary<uint, LORVIVIO.Statistics.Domain.Entities.GameAssets.CashPack> assetLookup = cashpackRepo.CreateAssetLookup();
            // Except uses the entities' own equality, so a stored pack survives only if it matches
            // an entity added to newCashPacks; an empty submission therefore deactivates every
            // stored pack.
            IEnumerable<LORVIVIO.Statistics.Domain.Entities.GameAssets.CashPack> deletedCashPacks = assetLookup.Values.Except<LORVIVIO.Statistics.Domain.Entities.GameAssets.CashPack>(newCashPacks);
            foreach (LORVIVIO.Statistics.Domain.Entities.GameAssets.CashPack cashPack in deletedCashPacks)
            {
                cashPack.Active = false;
                cashpackRepo.Save(cashPack);
            }
        }

        public void UpdateCutscenes(ICutsceneCollection cutscenes)
        {
            ExecuteCommand(locator => UpdateCutscenesCommand(locator, cutscenes));
        }

        /// <summary>
        /// Upserts cutscenes by hash, refreshing name, duration, friendly name, mission link and
        /// branch flag on every submission.
        /// </summary>
        private void UpdateCutscenesCommand(IRepositoryLocator locator, ICutsceneCollection cutsceneSubs)
        {
            IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Cutscene> cutsceneRepo = (IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Cutscene>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Cutscene>();
            IMissionRepository missionRepo = (IMissionRepository)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>();
            foreach (ICutscene submission in cutsceneSubs)
            {
                LORVIVIO.Statistics.Domain.Entities.GameAssets.Cutscene cutscene = cutsceneRepo.GetByHash(submission.Hash);
                if (cutscene == null)
                {
                    cutscene = new LORVIVIO.Statistics.Domain.Entities.GameAssets.Cutscene();
                    // Unlike cash packs, the identifier is the only field fixed at creation; Name
                    // is overwritten each time.
                    cutscene.Identifier = submission.Hash.ToString();
                }
                cutscene.Name = submission.Name;
                cutscene.Duration = submission.TotalDuration;
                cutscene.FriendlyName = submission.FriendlyName;
                // The mission is resolved by its game-side MissionId, not by the database Id.
                cutscene.Mission = missionRepo.GetByMissionId(submission.MissionId); ;
                cutscene.HasBranch = submission.HasBranch;

                cutsceneRepo.SaveOrUpdate(cutscene);
            }
        }

        /// <summary>
        /// Only Hash and GameName of each draw list are stored through the generic helper; a
        /// duplicate hash in the list aborts the whole submission in ToDictionary.
        /// </summary>
        public void UpdateDrawLists(IList<GameAsset> drawLists)
        {
            ExecuteCommand(locator => this.UpdateGameAssetsCommand<LORVIVIO.Statistics.Domain.Entities.GameAssets.DrawList>(locator, drawLists));
        }

        /// <summary>
        /// Returns names only; the stored hash identifiers are not part of the result.
        /// </summary>
        public IList<GameAsset> GetDrawLists()
        {
            return this.ExecuteReadOnlyCommand((locator) => this.GetGameAssetsCommand<LORVIVIO.Statistics.Domain.Entities.GameAssets.DrawList>(locator));
        }

        /// <summary>
        /// Dictionary keys are the hashes and values the names, matching the dictionary overload of
        /// UpdateGameAssetsCommand directly.
        /// </summary>
        public void UpdateMemoryPools(IDictionary<uint, String> memoryPoolsDictionary)
        {
            ExecuteCommand(locator => this.UpdateGameAssetsCommand<LORVIVIO.Statistics.Domain.Entities.Memory.MemoryPool>(locator, memoryPoolsDictionary));
        }

        public void UpdateMemoryStores(IDictionary<uint, String> memoryStoresDictionary)
        {
            ExecuteCommand(locator => this.UpdateGameAssetsCommand<LORVIVIO.Statistics.Domain.Entities.Memory.MemoryStore>(locator, memoryStoresDictionary));
        }

        public void UpdateMemoryHeaps(IDictionary<uint, String> memoryHeapsDictionary)
        {
            ExecuteCommand(locator => this.UpdateGameAssetsCommand<LORVIVIO.Statistics.Domain.Entities.Memory.MemoryHeap>(locator, memoryHeapsDictionary));
        }

        /// <summary>
        /// Mini-game variants are upserted by hash; stored variants absent from the list are left
        /// as they are.
        /// </summary>
        public void UpdateMiniGameVariants(IList<MiniGameVariant> miniGames)
        {
            ExecuteCommand(locator => UpdateMiniGameVariantsCommand(locator, miniGames));
        }

        /// <summary>
        /// Name is fixed at creation, while the friendly name, match type and X, Y and Z location
        /// are replaced from each submission.
        /// </summary>
        private void UpdateMiniGameVariantsCommand(IRepositoryLocator locator, IList<MiniGameVariant> miniGameSubs)
        {
            IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.MiniGameVariant> miniGameRepo = (IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.MiniGameVariant>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.MiniGameVariant>();
            IEnumRepository<MatchType> matchTypeRepo = (IEnumRepository<MatchType>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.EnumReference<MatchType>>();
            foreach (MiniGameVariant submission in miniGameSubs)
            {
                LORVIVIO.Statistics.Domain.Entities.GameAssets.MiniGameVariant miniGame = miniGameRepo.GetByHash(submission.Hash);
                if (miniGame == null)
                {
                    miniGame = new LORVIVIO.Statistics.Domain.Entities.GameAssets.MiniGameVariant();
                    miniGame.Identifier = submission.Hash.ToString();
                    miniGame.Name = submission.GameName;
                }
                miniGame.FriendlyName = submission.FriendlyName;
                // MatchType is resolved to its stored enum reference row rather than stored as a
                // raw value.
                miniGame.MatchType = matchTypeRepo.GetByValue(submission.MatchType);
                miniGame.X = submission.Location.X;
                miniGame.Y = submission.Location.Y;
                miniGame.Z = submission.Location.Z;

                miniGameRepo.SaveOrUpdate(miniGame);
            }
        }

        public IMissionCollection GetMissions()
        {
            return this.ExecuteReadOnlyCommand((locator) => GetMissionsCommand(locator));
        }

        /// <summary>
        /// Builds service Mission stubs from two queries: all missions first, then all indexed
        /// checkpoints, which are attached to their missions through a map keyed by database Id.
        /// </summary>
        private IMissionCollection GetMissionsCommand(IRepositoryLocator locator)
        {
            DetachedCriteria missionCriteria = DetachedCriteria.For<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>();
            IList<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission> missions = locator.FindAll<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>(missionCriteria);
            // Keyed by the entity's database Id, which is what a checkpoint's Mission.Id holds,
            // not by the game-side MissionId.
            IDictionary<long, Mission> missionMap = new Dictionary<long, Mission>();

            MissionCollection collection = new MissionCollection();

            foreach (LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission mission in missions)
            {
                Mission stub = new Mission(mission.Name);
                stub.Description = mission.Description;
                stub.MissionId = mission.MissionId;
                stub.ScriptName = mission.ScriptName;
                stub.ProjectedAttempts = mission.ProjectedAttempts;
                stub.ProjectedAttemptsMin = mission.ProjectedAttemptsMin;
                stub.ProjectedAttemptsMax = mission.ProjectedAttemptsMax;
                // Singleplayer is true only for the SinglePlayer game type; any other stored type
                // maps to false.
                stub.Singleplayer = mission.GameType.Value == LORVIVIO.Statistics.Common.GameType.SinglePlayer;
                stub.Active = mission.Active;
                stub.InBugstar = mission.InBugstar;
                stub.Category = mission.Category.Value;
                collection.Add(stub);
                missionMap.Add(mission.Id, stub);
            }

            // Checkpoints with a null Index are excluded, and the rest are loaded in ascending
            // Index order.
            DetachedCriteria checkpointCriteria = DetachedCriteria.For<LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint>()
                .Add(Restrictions.IsNotNull("Index"));
            IList<LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint> checkpoints = locator.FindAll<LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint>(
                checkpointCriteria,
                Order.Asc("Index"));

            // GroupBy keeps the source order inside each group, so each mission's checkpoints stay
            // sorted by Index, e.g. indexes 0, 1, 2 arrive in that order.
            IEnumerable<IGrouping<long, LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint>> groups = checkpoints.GroupBy<LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint, long>(
                item => item.Mission.Id);
            foreach (IGrouping<long, LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint> group in groups)
            {
                // Groups whose mission Id is not in the map are skipped rather than failing the
                // read.
                if (missionMap.ContainsKey(group.Key))
                {
                    Mission mission = missionMap[group.Key];
                    // The list is replaced only for missions that have at least one indexed
                    // checkpoint.
                    mission.Checkpoints = new List<IMissionCheckpoint>();
                    foreach (LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint checkpoint in group)
                    {
                        MissionCheckpoint stub = new MissionCheckpoint(checkpoint.Name);
                        stub.ProjectedAttempts = checkpoint.ProjectedAttempts;
                        stub.ProjectedAttemptsMin = checkpoint.ProjectedAttemptsMin;
                        stub.ProjectedAttemptsMax = checkpoint.ProjectedAttemptsMax;
                        stub.InBugstar = checkpoint.InBugstar;
                        stub.Index = checkpoint.Index;

                        mission.Checkpoints.Add(stub);
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// Missions are synchronised as a full set: stored missions missing from the submission get
        /// InBugstar set to false instead of being deleted.
        /// </summary>
        public void UpdateMissions(IMissionCollection missions)
        {
            ExecuteCommand(locator => UpdateMissionsCommand(locator, missions));
        }

        /// <summary>
        /// Matches each submitted mission by MissionId, maps it onto the stored or new entity with
        /// AutoMapper, reconciles its checkpoints by Index, then flags every mission not handled
        /// here.
        /// </summary>
        private void UpdateMissionsCommand(IRepositoryLocator locator, IMissionCollection missions)
        {
            IList<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission> updatedMissions = new List<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>();
            foreach (Mission modelMission in missions)
            {
                DetachedCriteria crit = DetachedCriteria.For<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>()
                    .Add(Restrictions.Eq("MissionId", modelMission.MissionId));
                // FindFirst on MissionId returns the first match, and when none is found a new
                // entity is built and filled by the mapping below.
                LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission dataStoreItem = locator.FindFirst<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>(crit);
                if (dataStoreItem == null)
                {
                    dataStoreItem = new LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission();
                }
                // The static AutoMapper Mapper copies the model fields onto the entity using
                // mappings configured elsewhere, including Identifier, which the next check reads.
                Mapper.Map(modelMission, dataStoreItem);

                // A mission whose mapped Identifier is "0" is skipped entirely: it is not saved
                // and not added to updatedMissions, so if it is already stored the final loop sets
                // its InBugstar to false.
                if (dataStoreItem.Identifier != "0")
                {
                    // GameType is always recomputed from the Singleplayer flag, but Category is
                    // assigned only when the entity has none, so an existing category is never
                    // changed here.
                    dataStoreItem.GameType = this.GetEnumReferenceByValue<GameType>(locator, modelMission.Singleplayer ? GameType.SinglePlayer : GameType.MultiPlayer);
                    if (dataStoreItem.Category == null)
                    {
                        dataStoreItem.Category = this.GetEnumReferenceByValue<MissionCategory>(locator, modelMission.Category);
                    }

                    IList<LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint> modifiedCheckpoints = new List<LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint>();
                    foreach (IMissionCheckpoint modelCheckpoint in modelMission.Checkpoints)
                    {
                        // Checkpoints are matched by Index alone; a submitted checkpoint with an
                        // index not yet stored becomes a new child added to the mission's
                        // collection.
                        LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint dataStoreCheckpoint = dataStoreItem.Checkpoints.FirstOrDefault(item => item.Index == modelCheckpoint.Index);
                        if (dataStoreCheckpoint == null)
                        {
                            dataStoreCheckpoint = new LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint();
                            dataStoreItem.Checkpoints.Add(dataStoreCheckpoint);
                        }
                        Mapper.Map(modelCheckpoint, dataStoreCheckpoint);
                        // The back reference to the mission is set after mapping so that the
                        // mapping cannot leave it pointing elsewhere.
                        dataStoreCheckpoint.Mission = dataStoreItem;
                        dataStoreCheckpoint.InBugstar = true;

                        modifiedCheckpoints.Add(dataStoreCheckpoint);
                    }
                    // Stored checkpoints that no submitted Index matched are kept but flagged with
                    // InBugstar false, e.g. stored indexes 0 to 3 with 0 to 2 submitted flags only
                    // index 3.
                    foreach (LORVIVIO.Statistics.Domain.Entities.GameAssets.MissionCheckpoint checkpoint in dataStoreItem.Checkpoints.Except(modifiedCheckpoints))
                    {
                        checkpoint.InBugstar = false;
                    }

                    // Saving the mission is relied on to persist the checkpoint changes made
                    // through its Checkpoints collection.
                    locator.SaveOrUpdate(dataStoreItem);
                    updatedMissions.Add(dataStoreItem);
                }
            }

            // Every stored mission is loaded after the upserts; those not in updatedMissions by
            // entity equality get InBugstar false, e.g. stored A, B, C with A and B submitted
            // flags only C.
            IList<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission> deletedMissions = locator.CreateCriteria<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>(null).List<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>();
            foreach (LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission mission in deletedMissions.Except(updatedMissions))
            {
                mission.InBugstar = false;
                locator.SaveOrUpdate(mission);
            }
        }

        public void DeleteMission(string identifier)
        {
            ExecuteCommand(locator => DeleteMissionCommand(locator, identifier));
        }

        /// <summary>
        /// Only Hash and GameName reach the store; the friendly names of the submitted movies are
        /// not saved by the generic helper.
        /// </summary>
        public void UpdateMovies(IList<FriendlyGameAsset> movies)
        {
            ExecuteCommand(locator => this.UpdateGameAssetsCommand<LORVIVIO.Statistics.Domain.Entities.GameAssets.Movie>(locator, movies));
        }

        public void UpdateProperties(IDictionary<uint, String> properties)
        {
            ExecuteCommand(locator => this.UpdateGameAssetsCommand<LORVIVIO.Statistics.Domain.Entities.GameAssets.Property>(locator, properties));
        }

        /// <summary>
        /// Ranks are replaced as a full set keyed by Level, with stored ranks missing from the
        /// submission deleted outright.
        /// </summary>
        public void UpdateRanks(IList<Rank> ranks)
        {
            ExecuteCommand(locator => UpdateRanksCommand(locator, ranks));
        }

        private void UpdateRanksCommand(IRepositoryLocator locator, IList<Rank> rankSubs)
        {
            // An empty list is rejected with ArgumentException because it would otherwise delete
            // every stored rank.
            if (!rankSubs.Any())
            {
                throw new ArgumentException("No ranks submitted!  This would clear out the list of ranks so aborting this submission.");
            }

            // ToDictionary throws ArgumentException on a repeated Level, so a submission with
            // duplicate levels fails before anything is deleted.
            IDictionary<uint, Rank> submissions = rankSubs.ToDictionary(item => item.Level);
            IList<LORVIVIO.Statistics.Domain.Entities.GameAssets.Rank> allRanks = locator.CreateCriteria<LORVIVIO.Statistics.Domain.Entities.GameAssets.Rank>(null).List<LORVIVIO.Statistics.Domain.Entities.GameAssets.Rank>();
            IDictionary<uint, LORVIVIO.Statistics.Domain.Entities.GameAssets.Rank> preExisting = new Dictionary<uint, LORVIVIO.Statistics.Domain.Entities.GameAssets.Rank>();
            // Stored ranks whose Level is not submitted are deleted, and the rest are kept for
            // reuse; e.g. stored 1, 2, 3 with 1, 2, 4 submitted deletes 3, updates 1 and 2, and
            // creates 4.
            foreach (LORVIVIO.Statistics.Domain.Entities.GameAssets.Rank dataRank in allRanks)
            {
                if (!submissions.ContainsKey(dataRank.Level))
                {
                    locator.Delete(dataRank);
                }
                else
                {
                    preExisting[dataRank.Level] = dataRank;
                }
            }
            LORVIVIO.Statistics.Domain.Entities.GameAssets.Rank dataRank2;
            foreach (Rank rank in rankSubs)
            {
                // Level is set only on new ranks because existing ones were matched on it;
                // Experience and Name are refreshed on every rank.
                if (!preExisting.TryGetValue(rank.Level, out dataRank2))
                {
                    dataRank2 = new LORVIVIO.Statistics.Domain.Entities.GameAssets.Rank();
                    dataRank2.Level = rank.Level;
                }
                dataRank2.Experience = rank.Experience;
                dataRank2.Name = rank.Name;

                locator.SaveOrUpdate(dataRank2);
            }
        }

        public void UpdateRadioStations(IList<FriendlyGameAsset> radioStations)
        {
            ExecuteCommand(locator => this.UpdateGameAssetsCommand<LORVIVIO.Statistics.Domain.Entities.GameAssets.RadioStation>(locator, radioStations));
        }

        public void UpdateShops(IList<Shop> shopNames)
        {
            ExecuteCommand(locator => UpdateShopsCommand(locator, shopNames));
        }

        /// <summary>
        /// Upserts shops by hash, refreshing name, friendly name and shop type each time; stored
        /// shops absent from the list are untouched.
        /// </summary>
        private void UpdateShopsCommand(IRepositoryLocator locator, IList<Shop> shops)
        {
            IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Shop> shopRepo = (IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Shop>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Shop>();
            IEnumRepository<ShopType> shopTypeRepo = (IEnumRepository<ShopType>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.EnumReference<ShopType>>();
            foreach (Shop submission in shops)
            {
                LORVIVIO.Statistics.Domain.Entities.GameAssets.Shop shop = shopRepo.GetByHash(submission.Hash);

                if (shop == null)
                {
                    shop = new LORVIVIO.Statistics.Domain.Entities.GameAssets.Shop();

                    // The hash is cast to uint before formatting, so the Identifier is always an
                    // unsigned decimal string.
                    shop.Identifier = ((uint)submission.Hash).ToString();
                }
                // The casts pick the base GameAsset and FriendlyGameAsset members explicitly when
                // reading the names.
                shop.Name = ((GameAsset)submission).GameName;
                shop.FriendlyName = ((FriendlyGameAsset)submission).FriendlyName;
                // ShopType is resolved to its stored enum reference row.
                shop.ShopType = shopTypeRepo.GetByValue(submission.ShopType);

                shopRepo.SaveOrUpdate(shop);
            }
        }

        public void UpdateShopItems(IList<ShopItem> shopItems)
        {
            ExecuteCommand(locator => UpdateShopItemsCommand(locator, shopItems));
        }

        /// <summary>
        /// Upserts shop items by hash, overwriting name, friendly name, category and subcategory
        /// from each submission.
        /// </summary>
        private void UpdateShopItemsCommand(IRepositoryLocator locator, IList<ShopItem> shopItems)
        {
            IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.ShopItem> shopItemRepo = (IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.ShopItem>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.ShopItem>();
            foreach (ShopItem submission in shopItems)
            {
                LORVIVIO.Statistics.Domain.Entities.GameAssets.ShopItem shopItem = shopItemRepo.GetByHash(submission.Hash);

                if (shopItem == null)
                {
                    shopItem = new LORVIVIO.Statistics.Domain.Entities.GameAssets.ShopItem();

                    shopItem.Identifier = ((uint)submission.Hash).ToString();
                }
                shopItem.Name = ((GameAsset)submission).GameName;
                shopItem.FriendlyName = ((FriendlyGameAsset)submission).FriendlyName;
                shopItem.Category = submission.Category;
                shopItem.SubCategory = submission.SubCategory;

                shopItemRepo.SaveOrUpdate(shopItem);
            }

        }

        public IList<ShopItem> GetShopItems()
        {
            return this.ExecuteReadOnlyCommand((locator) => GetShopItemsCommand(locator));
        }

        /// <summary>
        /// Loads every stored shop item and rebuilds service objects from name, friendly name,
        /// category and subcategory; the hash identifier is not carried over.
        /// </summary>
        private IList<ShopItem> GetShopItemsCommand(IRepositoryLocator locator)
        {
            IList<ShopItem> items = new List<ShopItem>();
            IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.ShopItem> repository = (IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.ShopItem>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.ShopItem>();

            foreach (LORVIVIO.Statistics.Domain.Entities.GameAssets.ShopItem result in repository.FindAll())
            {
                items.Add(new ShopItem(result.Name, result.FriendlyName, result.Category, result.SubCategory));
            }

            return items;
        }

        public void UpdateTVShows(IList<FriendlyGameAsset> tvShows)
        {
            ExecuteCommand(locator => this.UpdateGameAssetsCommand<LORVIVIO.Statistics.Domain.Entities.GameAssets.TVShow>(locator, tvShows));
        }

        public void UpdateUnlocks(IList<Unlock> unlocks)
        {
            ExecuteCommand(locator => UpdateUnlocksCommand(locator, unlocks));
        }

        /// <summary>
        /// Unlocks are replaced as a full set keyed by the pair of Name and UnlockType; stored
        /// unlocks whose pair is not submitted are deleted.
        /// </summary>
        private void UpdateUnlocksCommand(IRepositoryLocator locator, IList<Unlock> unlockSubs)
        {
            // An empty list is rejected because it would otherwise delete every stored unlock.
            if (!unlockSubs.Any())
            {
                throw new ArgumentException("No unlocks submitted!  This would clear out the list of unlocks so aborting this submission.");
            }

            // Only the first submission for each pair is kept in this dictionary, which is used
            // solely to decide which stored unlocks survive.
            IDictionary<Tuple<string, UnlockType>, Unlock> submissions = new Dictionary<Tuple<string, UnlockType>, Unlock>();
            foreach (Unlock submission in unlockSubs)
            {
                // Tuple equality compares its items by value, so two unlocks with the same name
                // but different types are distinct keys.
                Tuple<string, UnlockType> key = Tuple.Create(submission.Name, submission.UnlockType);
                if (!submissions.ContainsKey(key))
                {
                    submissions[key] = submission;
                }
            }

            IList<LORVIVIO.Statistics.Domain.Entities.GameAssets.Unlock> allUnlocks = locator.CreateCriteria<LORVIVIO.Statistics.Domain.Entities.GameAssets.Unlock>(null).List<LORVIVIO.Statistics.Domain.Entities.GameAssets.Unlock>();
            IDictionary<Tuple<string, UnlockType>, LORVIVIO.Statistics.Domain.Entities.GameAssets.Unlock> preExisting = new Dictionary<Tuple<string, UnlockType>, LORVIVIO.Statistics.Domain.Entities.GameAssets.Unlock>();
            foreach (LORVIVIO.Statistics.Domain.Entities.GameAssets.Unlock dataunlock in allUnlocks)
            {
                // The stored side builds the same key from the enum reference's Value so it
                // compares equal to submitted keys.
                Tuple<string, UnlockType> key = Tuple.Create(dataunlock.Name, dataunlock.UnlockType.Value);
                if (!submissions.ContainsKey(key))
                {
                    locator.Delete(dataunlock);
                }
                else
                {
                    preExisting[key] = dataunlock;
                }
            }

            IEnumRepository<UnlockType> enumRepo = (IEnumRepository<UnlockType>)locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.EnumReference<UnlockType>>();
            LORVIVIO.Statistics.Domain.Entities.GameAssets.Unlock dataUnlock;
            foreach (Unlock submission in unlockSubs)
            {
                Tuple<string, UnlockType> key = Tuple.Create(submission.Name, submission.UnlockType);
                // Name is set only on a new unlock because existing ones were matched on it; Rank
                // and UnlockType are refreshed every time.
                if (!preExisting.TryGetValue(key, out dataUnlock))
                {
                    dataUnlock = new LORVIVIO.Statistics.Domain.Entities.GameAssets.Unlock();
                    dataUnlock.Name = submission.Name;
                }
                dataUnlock.Rank = submission.Rank;
                dataUnlock.UnlockType = enumRepo.GetByValue(submission.UnlockType);

                locator.SaveOrUpdate(dataUnlock);
            }
        }

        public List<Vehicle> GetVehicles()
        {
            return this.ExecuteReadOnlyCommand((locator) => GetVehiclesCommand(locator));
        }

        /// <summary>
        /// Loads all stored vehicles and maps them to service objects: the stored GameName becomes
        /// RuntimeName and the stored Name becomes ModelName.
        /// </summary>
        private List<Vehicle> GetVehiclesCommand(IRepositoryLocator locator)
        {
            List<Vehicle> serviceVehicles = new List<Vehicle>();
            DetachedCriteria vehicleCriteria = DetachedCriteria.For<LORVIVIO.Statistics.Domain.Entities.GameAssets.Vehicle>();
            IList<LORVIVIO.Statistics.Domain.Entities.GameAssets.Vehicle> vehicles = locator.FindAll<LORVIVIO.Statistics.Domain.Entities.GameAssets.Vehicle>(vehicleCriteria);
            foreach (LORVIVIO.Statistics.Domain.Entities.GameAssets.Vehicle vehicle in vehicles)
            {
                global::LORVIVIO.Statistics.Common.Model.GameAssets.Vehicle serviceVehicle = new global::LORVIVIO.Statistics.Common.Model.GameAssets.Vehicle();
                serviceVehicle.Identifier = vehicle.Identifier;
                serviceVehicle.RuntimeName = vehicle.GameName;
                serviceVehicle.FriendlyName = vehicle.FriendlyName;
                serviceVehicle.ModelName = vehicle.Name;
                // Enum.TryParse also succeeds on numeric strings, so a stored "3" yields category
                // value 3 even if VehicleCategory defines no such member.
                VehicleCategory categoryValue;
                // Stored categories are free text; any value that is null or does not parse as a
                // VehicleCategory member is reported as None instead of failing the read.
                if (Enum.TryParse<VehicleCategory>(vehicle.Category, out categoryValue))
                {
                    serviceVehicle.Category = categoryValue;
                }
                else
                {
                    serviceVehicle.Category = VehicleCategory.None;
                }
                serviceVehicles.Add(serviceVehicle);
            }

            return serviceVehicles;
        }

        public List<Weapon> GetWeapons()
        {
            return this.ExecuteReadOnlyCommand((locator) => GetWeaponsCommand(locator));
        }

        /// <summary>
        /// Loads all stored weapons and maps them to service objects; unlike vehicles, RuntimeName
        /// comes from the stored Name and ModelName from the stored ModelName.
        /// </summary>
        private List<Weapon> GetWeaponsCommand(IRepositoryLocator locator)
        {
            List<Weapon> weapons = new List<Weapon>();
            DetachedCriteria weaponCriteria = DetachedCriteria.For<LORVIVIO.Statistics.Domain.Entities.GameAssets.Weapon>();
            IList<LORVIVIO.Statistics.Domain.Entities.GameAssets.Weapon> dataWeapons = locator.FindAll<LORVIVIO.Statistics.Domain.Entities.GameAssets.Weapon>(weaponCriteria);
            foreach (LORVIVIO.Statistics.Domain.Entities.GameAssets.Weapon weapon in dataWeapons)
            {
                global::LORVIVIO.Statistics.Common.Model.GameAssets.Weapon serviceWeapon = new global::LORVIVIO.Statistics.Common.Model.GameAssets.Weapon();
                serviceWeapon.Identifier = weapon.Identifier;
                serviceWeapon.RuntimeName = weapon.Name;
                serviceWeapon.FriendlyName = weapon.FriendlyName;
                serviceWeapon.ProfileStatName = weapon.StatName;
                serviceWeapon.ModelName = weapon.ModelName;
                // As with vehicles, a numeric category string parses to that numeric value rather
                // than falling back to Unknown.
                WeaponCategory result;
                // Unparsable or null weapon categories fall back to Unknown so that one bad
                // row does not break the whole list.
                if (Enum.TryParse<WeaponCategory>(weapon.Category, out result))
                {
                    serviceWeapon.Category = result;
                }
                else
                {
                    serviceWeapon.Category = WeaponCategory.Unknown;
                }
                weapons.Add(serviceWeapon);
            }

            return weapons;
        }

        /// <summary>
        /// Website names are upserted by hash; existing names are overwritten and stored sites
        /// absent from the dictionary remain.
        /// </summary>
        public void UpdateWebsites(IDictionary<uint, String> websites)
        {
            ExecuteCommand(locator => this.UpdateGameAssetsCommand<LORVIVIO.Statistics.Domain.Entities.GameAssets.WebSite>(locator, websites));
        }

        /// <summary>
        /// XP categories keep only Hash and GameName; friendly names are dropped on the way to the
        /// generic helper.
        /// </summary>
        public void UpdateXPCategories(IList<FriendlyGameAsset> categories)
        {
            ExecuteCommand(locator => this.UpdateGameAssetsCommand<LORVIVIO.Statistics.Domain.Entities.GameAssets.XPCategory>(locator, categories));
        }

        public void UpdateXPTypes(IList<FriendlyGameAsset> types)
        {
            ExecuteCommand(locator => this.UpdateGameAssetsCommand<LORVIVIO.Statistics.Domain.Entities.GameAssets.XPType>(locator, types));
        }

        #endregion // IGameAssetService Implementation Methods

        #region Command Helper Methods

        /// <summary>
        /// Shared upsert for hash-to-name catalogues: looks up each key by hash, creates the entity
        /// with the hash as decimal Identifier if missing, and overwrites Name; nothing is deleted
        /// or deactivated.
        /// </summary>
        private void UpdateGameAssetsCommand<T>(IRepositoryLocator locator, IDictionary<uint, String> assets) where T : GameAssetBase, new()
        {
            IGameAssetRepository<T> repository = (IGameAssetRepository<T>)locator.GetRepository<T>();

            foreach (KeyValuePair<uint, String> kvp in assets)
            {
                T asset = repository.GetByHash(kvp.Key);
                if (asset == null)
                {
                    // The new() constraint lets the helper build any asset type; e.g. key 42 with
                    // value "foo" creates an entity with Identifier "42" and Name "foo".
                    asset = new T();
                    asset.Identifier = kvp.Key.ToString();
                }
                asset.Name = kvp.Value;

                repository.SaveOrUpdate(asset);
            }
        }

        /// <summary>
        /// Converts the list to the dictionary form; ToDictionary throws ArgumentException on a
        /// repeated Hash, so no asset is saved from that submission.
        /// </summary>
        private void UpdateGameAssetsCommand<T>(IRepositoryLocator locator, IEnumerable<GameAsset> assets) where T : GameAssetBase, new()
        {
            this.UpdateGameAssetsCommand<T>(locator, assets.ToDictionary(item => item.Hash, item => item.GameName));
        }

        /// <summary>
        /// Returns one GameAsset per stored entity of type T, built from its Name only.
        /// </summary>
        private IList<GameAsset> GetGameAssetsCommand<T>(IRepositoryLocator locator) where T : GameAssetBase
        {
            IGameAssetRepository<T> repository = (IGameAssetRepository<T>)locator.GetRepository<T>();

            IList<GameAsset> gameAssets = new List<GameAsset>();
            foreach (T item in repository.FindAll())
            {
                GameAssetBase itemBase = (GameAssetBase)item;
                gameAssets.Add(new GameAsset(itemBase.Name));
            }

            return gameAssets;
        }
        #endregion // Command Helper Methods
    }
    #endregion // GameAssetService Class
} // LORVIVIO.Statistics.Server.Services namespace
