using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Model.Common.Mission;
using LORVIVIO.Statistics.Common.Model.GameAssets;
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
        /// Updates the shop items dictionary.
        /// </summary>
        public void UpdateShopItems(IDictionary<uint, string> shopItems)
        {
            // Shop items are also sent as a dictionary from unsigned hash to name.
            this.ExecuteCommand(() => this.Channel.UpdateShopItems(shopItems));
        }
        #endregion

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
