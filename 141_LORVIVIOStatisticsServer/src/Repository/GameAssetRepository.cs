using System;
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
        #endregion // IGameAssetRepository<T> Implementation
    } // GameAssetRepository<T>

    /// <summary>
    /// Repository of the missions.
    /// </summary>
    public interface IMissionRepository : IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission>
    {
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
    } // MissionRepository
} // LORVIVIO.Statistics.Server.Repository namespace
