using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Model.Common.Mission;
using LORVIVIO.Statistics.Common.Model.GameAssets;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's GameAsset service.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(GameAssetKnownTypes))]
    public interface IGameAssetService
    {
        #region Methods
        /// <summary>
        /// Retrieves a list of missions.
        /// </summary>
        [OperationContract]
        IMissionCollection GetMissions();

        /// <summary>
        /// Update missions.
        /// </summary>
        [OperationContract]
        void UpdateMissions(IMissionCollection missions);

        /// <summary>
        /// Deletes a mission.
        /// </summary>
        [OperationContract]
        void DeleteMission(String identifier);

        /// <summary>
        /// Updates all clip dictionaries.
        /// </summary>
        [OperationContract]
        void UpdateClipDictionaries(IClipDictionaryCollection clipDictionaries);

        /// <summary>
        /// Updates the memory pool dictionary.
        /// </summary>
        [OperationContract]
        void UpdateMemoryPools(IDictionary<uint, string> hashDict);

        /// <summary>
        /// Updates the memory store dictionary.
        /// </summary>
        [OperationContract]
        void UpdateMemoryStores(IDictionary<uint, string> hashDict);

        /// <summary>
        /// Updates the memory heaps dictionary.
        /// </summary>
        [OperationContract]
        void UpdateMemoryHeaps(IDictionary<uint, string> hashDict);

        /// <summary>
        /// Creates or updates the given shop items.
        /// </summary>
        [OperationContract]
        void UpdateShopItems(IList<ShopItem> shopItems);

        /// <summary>
        /// Retrieves a list of vehicles.
        /// </summary>
        [OperationContract]
        List<Vehicle> GetVehicles();

        /// <summary>
        /// Retrieves a list of weapons.
        /// </summary>
        [OperationContract]
        List<Weapon> GetWeapons();

        /// <summary>
        /// Creates or updates the given cash packs; packs no longer listed are marked inactive.
        /// </summary>
        [OperationContract]
        void UpdateCashPacks(IList<CashPack> cashPacks);

        /// <summary>
        /// Creates or updates the given cutscenes.
        /// </summary>
        [OperationContract]
        void UpdateCutscenes(ICutsceneCollection cutscenes);

        /// <summary>
        /// Creates or updates the given draw lists.
        /// </summary>
        [OperationContract]
        void UpdateDrawLists(IList<GameAsset> drawLists);

        /// <summary>
        /// Retrieves the draw lists.
        /// </summary>
        [OperationContract]
        IList<GameAsset> GetDrawLists();

        /// <summary>
        /// Creates or updates the given mini-game variants.
        /// </summary>
        [OperationContract]
        void UpdateMiniGameVariants(IList<MiniGameVariant> miniGames);

        /// <summary>
        /// Creates or updates the given movies.
        /// </summary>
        [OperationContract]
        void UpdateMovies(IList<FriendlyGameAsset> movies);

        /// <summary>
        /// Updates the properties dictionary (hash to name).
        /// </summary>
        [OperationContract]
        void UpdateProperties(IDictionary<uint, String> properties);

        /// <summary>
        /// Creates or updates the given ranks.
        /// </summary>
        [OperationContract]
        void UpdateRanks(IList<Rank> ranks);

        /// <summary>
        /// Creates or updates the given radio stations.
        /// </summary>
        [OperationContract]
        void UpdateRadioStations(IList<FriendlyGameAsset> radioStations);

        /// <summary>
        /// Creates or updates the given shops.
        /// </summary>
        [OperationContract]
        void UpdateShops(IList<Shop> shops);

        /// <summary>
        /// Retrieves the shop items.
        /// </summary>
        [OperationContract]
        IList<ShopItem> GetShopItems();

        /// <summary>
        /// Creates or updates the given TV shows.
        /// </summary>
        [OperationContract]
        void UpdateTVShows(IList<FriendlyGameAsset> tvShows);

        /// <summary>
        /// Creates or updates the given unlocks.
        /// </summary>
        [OperationContract]
        void UpdateUnlocks(IList<Unlock> unlocks);

        /// <summary>
        /// Updates the websites dictionary (hash to name).
        /// </summary>
        [OperationContract]
        void UpdateWebsites(IDictionary<uint, String> websites);

        /// <summary>
        /// Creates or updates the given XP categories.
        /// </summary>
        [OperationContract]
        void UpdateXPCategories(IList<FriendlyGameAsset> categories);

        /// <summary>
        /// Creates or updates the given XP types.
        /// </summary>
        [OperationContract]
        void UpdateXPTypes(IList<FriendlyGameAsset> types);
        #endregion // Methods
    } // IGameAssetService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
