using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Model.Common.Mission;
using LORVIVIO.Statistics.Common.Model.GameAssets;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    /// <summary>
    /// Client that is used to talk to the (non-entity) game asset service.
    /// </summary>
    public class GameAssetClient : ClientBaseEx<IGameAssetService>, IGameAssetService
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GameAssetClient"/> class.
        /// </summary>
        public GameAssetClient()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GameAssetClient"/> class.
        /// </summary>
        /// <param name="displayMessageBox">
        /// A value indicating whether the user should be notified of connection
        /// failures.
        /// </param>
        public GameAssetClient(bool displayMessageBox)
            : base(displayMessageBox)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="GameAssetClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public GameAssetClient(IServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="GameAssetClient"/> class with the given
        /// binding and address instead of the configured endpoint.
        /// </summary>
        public GameAssetClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress, bool displayMessageBox)
            : base(binding, remoteAddress, displayMessageBox)
        {
        }
        #endregion

        #region Mission Methods
        /// <summary>
        /// Retrieves a list of missions.
        /// </summary>
        public IMissionCollection GetMissions()
        {
            // Missions come back as the IMissionCollection interface rather than a DTO type.
            return this.ExecuteCommand(() => this.Channel.GetMissions());
        }

        /// <summary>
        /// Update missions.
        /// </summary>
        public void UpdateMissions(IMissionCollection missions)
        {
            // Missions are updated as a whole collection; there is no single-mission update here.
            this.ExecuteCommand(() => this.Channel.UpdateMissions(missions));
        }

        /// <summary>
        /// Deletes a mission.
        /// </summary>
        public void DeleteMission(String identifier)
        {
            // A mission is deleted by its string identifier.
            this.ExecuteCommand(() => this.Channel.DeleteMission(identifier));
        }
        #endregion

        #region Clip Dictionary Methods
        /// <summary>
        /// Updates all clip dictionaries.
        /// </summary>
        public void UpdateClipDictionaries(IClipDictionaryCollection clipDictionaries)
        {
            // All clip dictionaries are sent in one call.
            this.ExecuteCommand(() => this.Channel.UpdateClipDictionaries(clipDictionaries));
        }
        #endregion

        #region Memory Bucket Methods
        /// <summary>
        /// Updates the memory pool dictionary.
        /// </summary>
        public void UpdateMemoryPools(IDictionary<uint, string> hashDict)
        {
            // Memory pools are sent as a dictionary keyed by unsigned hash, so each hash maps to
            // at most one name.
            this.ExecuteCommand(() => this.Channel.UpdateMemoryPools(hashDict));
        }

        /// <summary>
        /// Updates the memory store dictionary.
        /// </summary>
        public void UpdateMemoryStores(IDictionary<uint, string> hashDict)
        {
            // Stores use the same hash-to-name dictionary form as pools.
            this.ExecuteCommand(() => this.Channel.UpdateMemoryStores(hashDict));
        }

        /// <summary>
        /// Updates the memory heaps dictionary.
        /// </summary>
        public void UpdateMemoryHeaps(IDictionary<uint, string> hashDict)
        {
            // Heaps use the same hash-to-name dictionary form as pools.
            this.ExecuteCommand(() => this.Channel.UpdateMemoryHeaps(hashDict));
        }
        #endregion

        #region Shop Item Methods
        /// <summary>
        /// Creates or updates the given shop items.
        /// </summary>
        public void UpdateShopItems(IList<ShopItem> shopItems)
        {
            this.ExecuteCommand(() => this.Channel.UpdateShopItems(shopItems));
        }

        /// <summary>
        /// Retrieves the shop items.
        /// </summary>
        public IList<ShopItem> GetShopItems()
        {
            return this.ExecuteCommand(() => this.Channel.GetShopItems());
        }
        #endregion

        #region Game Asset Methods
        /// <summary>
        /// Creates or updates the given cash packs; packs no longer listed are marked inactive.
        /// </summary>
        public void UpdateCashPacks(IList<CashPack> cashPacks)
        {
            this.ExecuteCommand(() => this.Channel.UpdateCashPacks(cashPacks));
        }

        /// <summary>
        /// Creates or updates the given cutscenes.
        /// </summary>
        public void UpdateCutscenes(ICutsceneCollection cutscenes)
        {
            this.ExecuteCommand(() => this.Channel.UpdateCutscenes(cutscenes));
        }

        /// <summary>
        /// Creates or updates the given draw lists.
        /// </summary>
        public void UpdateDrawLists(IList<GameAsset> drawLists)
        {
            this.ExecuteCommand(() => this.Channel.UpdateDrawLists(drawLists));
        }

        /// <summary>
        /// Retrieves the draw lists.
        /// </summary>
        public IList<GameAsset> GetDrawLists()
        {
            return this.ExecuteCommand(() => this.Channel.GetDrawLists());
        }

        /// <summary>
        /// Creates or updates the given mini-game variants.
        /// </summary>
        public void UpdateMiniGameVariants(IList<MiniGameVariant> miniGames)
        {
            this.ExecuteCommand(() => this.Channel.UpdateMiniGameVariants(miniGames));
        }

        /// <summary>
        /// Creates or updates the given movies.
        /// </summary>
        public void UpdateMovies(IList<FriendlyGameAsset> movies)
        {
            this.ExecuteCommand(() => this.Channel.UpdateMovies(movies));
        }

        /// <summary>
        /// Updates the properties dictionary (hash to name).
        /// </summary>
        public void UpdateProperties(IDictionary<uint, String> properties)
        {
            this.ExecuteCommand(() => this.Channel.UpdateProperties(properties));
        }

        /// <summary>
        /// Creates or updates the given ranks.
        /// </summary>
        public void UpdateRanks(IList<Rank> ranks)
        {
            this.ExecuteCommand(() => this.Channel.UpdateRanks(ranks));
        }

        /// <summary>
        /// Creates or updates the given radio stations.
        /// </summary>
        public void UpdateRadioStations(IList<FriendlyGameAsset> radioStations)
        {
            this.ExecuteCommand(() => this.Channel.UpdateRadioStations(radioStations));
        }

        /// <summary>
        /// Creates or updates the given shops.
        /// </summary>
        public void UpdateShops(IList<Shop> shops)
        {
            this.ExecuteCommand(() => this.Channel.UpdateShops(shops));
        }

        /// <summary>
        /// Creates or updates the given TV shows.
        /// </summary>
        public void UpdateTVShows(IList<FriendlyGameAsset> tvShows)
        {
            this.ExecuteCommand(() => this.Channel.UpdateTVShows(tvShows));
        }

        /// <summary>
        /// Creates or updates the given unlocks.
        /// </summary>
        public void UpdateUnlocks(IList<Unlock> unlocks)
        {
            this.ExecuteCommand(() => this.Channel.UpdateUnlocks(unlocks));
        }

        /// <summary>
        /// Updates the websites dictionary (hash to name).
        /// </summary>
        public void UpdateWebsites(IDictionary<uint, String> websites)
        {
            this.ExecuteCommand(() => this.Channel.UpdateWebsites(websites));
        }

        /// <summary>
        /// Creates or updates the given XP categories.
        /// </summary>
        public void UpdateXPCategories(IList<FriendlyGameAsset> categories)
        {
            this.ExecuteCommand(() => this.Channel.UpdateXPCategories(categories));
        }

        /// <summary>
        /// Creates or updates the given XP types.
        /// </summary>
        public void UpdateXPTypes(IList<FriendlyGameAsset> types)
        {
            this.ExecuteCommand(() => this.Channel.UpdateXPTypes(types));
        }
        #endregion // Game Asset Methods

        #region Vehicle Methods
        /// <summary>
        /// Retrieves a list of vehicles.
        /// </summary>
        public List<Vehicle> GetVehicles()
        {
            // Vehicles are model objects rather than DTOs.
            return this.ExecuteCommand(() => this.Channel.GetVehicles());
        }
        #endregion

        #region Weapon Methods
        /// <summary>
        /// Retrieves a list of weapons.
        /// </summary>
        public List<Weapon> GetWeapons()
        {
            // Weapons are returned as a List of model objects.
            return this.ExecuteCommand(() => this.Channel.GetWeapons());
        }
        #endregion
    } // GameAssetClient
}
