using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using LORVIVIO.ManagedRage;
using LORVIVIO.Statistics.Domain.Entities;

namespace LORVIVIO.Statistics.Server.Repository
{
    /// <summary>
    /// Stores game assets, which are known by the hash of their name.
    /// </summary>
    public interface IGameAssetRepository<T> : IRepository<T> where T : class, IDomainEntity, IGameAsset
    {
        /// <summary>
        /// Gets the asset with the given name, creating and saving it when there is none.
        /// </summary>
        T GetOrCreateByName(string name);

        /// <summary>
        /// Gets the asset whose identifier is the given hash, or null when there is none.
        /// </summary>
        T GetByHash(uint hash);

        /// <summary>
        /// Gets the asset with the given name, or null when there is none.
        /// </summary>
        T GetByName(string name);

        /// <summary>
        /// Every stored asset by its identifier (the hash of its name). Identifiers that are not
        /// a hash are left out; of two assets with one identifier the first is kept.
        /// </summary>
        IDictionary<uint, T> CreateAssetLookup();
    } // IGameAssetRepository<T>

    /// <summary>
    /// Repository of one game asset type.
    /// </summary>
    public class GameAssetRepository<T> : Repository<T>, IGameAssetRepository<T>
        where T : class, IDomainEntity, IGameAsset, new()
    {
        #region Constructor(s)
        public GameAssetRepository(ISession session)
            : base(session)
        {
        }
        #endregion // Constructor(s)

        #region IGameAssetRepository<T> Implementation
        public T GetOrCreateByName(string name)
        {
            // Assets are identified by the hash of their name, as in GetAssetByName.
            string identifier = StringHashUtil.atStringHash(name, 0).ToString();
            T asset = this.FindFirst(DetachedCriteria.For<T>().Add(Restrictions.Eq("Identifier", identifier)));
            if (asset == null)
            {
                asset = new T() { Name = name, Identifier = identifier, ModifiedOn = DateTime.UtcNow };
                this.Save(asset);
            }

            return asset;
        }

        public T GetByHash(uint hash)
        {
            return this.FindFirst(DetachedCriteria.For<T>().Add(Restrictions.Eq("Identifier", hash.ToString())));
        }

        public T GetByName(string name)
        {
            return this.FindFirst(DetachedCriteria.For<T>().Add(Restrictions.Eq("Name", name)));
        }

        public IDictionary<uint, T> CreateAssetLookup()
        {
            IDictionary<uint, T> lookup = new Dictionary<uint, T>();
            foreach (T asset in this.FindAll().ToList())
            {
                uint hash;
                if (UInt32.TryParse(asset.Identifier, out hash) && !lookup.ContainsKey(hash))
                {
                    lookup.Add(hash, asset);
                }
            }
            return lookup;
        }
        #endregion // IGameAssetRepository<T> Implementation
    } // GameAssetRepository<T>

    /// <summary>
    /// Repository of the missions.
    /// </summary>
    public interface IMissionRepository : IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>
    {
        /// <summary>
        /// Gets the mission with the given mission id, or null when there is none.
        /// </summary>
        LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission GetByMissionId(string missionId);
    } // IMissionRepository

    /// <summary>
    /// Repository of the missions.
    /// </summary>
    public class MissionRepository : GameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>, IMissionRepository
    {
        public MissionRepository(ISession session)
            : base(session)
        {
        }

        public LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission GetByMissionId(string missionId)
        {
            return this.FindFirst(DetachedCriteria.For<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>()
                .Add(Restrictions.Eq("MissionId", missionId)));
        }
    } // MissionRepository
} // LORVIVIO.Statistics.Server.Repository namespace
