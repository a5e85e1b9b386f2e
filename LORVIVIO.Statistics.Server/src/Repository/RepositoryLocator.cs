using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using LORVIVIO.Statistics.Domain;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats.Animation;
using LORVIVIO.Statistics.Domain.Entities.Memory;
using LORVIVIO.Statistics.Domain.Entities.ResourceStats;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Common.Mission;
using LORVIVIO.Model.Statistics.Platform;
using Animation = LORVIVIO.Statistics.Domain.Entities.GameAssets.Animation;
using Clip = LORVIVIO.Statistics.Domain.Entities.GameAssets.Clip;
using ClipDictionary = LORVIVIO.Statistics.Domain.Entities.GameAssets.ClipDictionary;
using Mission = LORVIVIO.Statistics.Domain.Entities.GameAssets.Mission;
using Property = LORVIVIO.Statistics.Domain.Entities.GameAssets.Property;

namespace LORVIVIO.Statistics.Server.Repository
{
    /// <summary>
    /// Represents a repository resolver.
    /// </summary>
    public class RepositoryLocator : IRepositoryLocator
    {
        #region Properties

        /// <summary>
        /// Gets a reference to the Session that this instance is using.
        /// </summary>
        public ISession Session
        {
            get { return this.m_session; }
        }
        private readonly ISession m_session;

        /// <summary>
        /// Gets or sets the repository map.
        /// </summary>
        private IDictionary<Type, object> RepositoryMap { get; set; }

        /// <summary>
        /// Gets or sets the repository type map.
        /// </summary>
        private static IDictionary<Type, Type> RepositoryTypeMap { get; set; }
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="RepositoryLocator"/> class.
        /// </summary>
        /// <param name="session"></param>
        public RepositoryLocator(ISession session)
        {
            // The cache of repository instances is per locator, so repositories are tied to this
            // one session and are never shared across sessions.
            this.m_session = session;
            this.RepositoryMap = new Dictionary<Type, object>();
        }

        /// <summary>
        /// Initialises the static members of the <see cref="RepositoryLocator"/> class.
        /// </summary>
        static RepositoryLocator()
        {
            // The type map is static and filled once per process, so every locator shares it; it
            // is never written after this constructor.
            RepositoryLocator.RepositoryTypeMap = new Dictionary<Type, Type>();

            // Create the repository type map
            RepositoryTypeMap[typeof(Animation)] = typeof(GameAssetRepository<Animation>);
            RepositoryTypeMap[typeof(CashPack)] = typeof(GameAssetRepository<CashPack>);
            RepositoryTypeMap[typeof(Clip)] = typeof(GameAssetRepository<Clip>);
            RepositoryTypeMap[typeof(ClipDictionary)] = typeof(GameAssetRepository<ClipDictionary>);
            RepositoryTypeMap[typeof(Cutscene)] = typeof(GameAssetRepository<Cutscene>);
            RepositoryTypeMap[typeof(DrawList)] = typeof(GameAssetRepository<DrawList>);
            RepositoryTypeMap[typeof(MemoryHeap)] = typeof(GameAssetRepository<MemoryHeap>);
            RepositoryTypeMap[typeof(MemoryPool)] = typeof(GameAssetRepository<MemoryPool>);
            RepositoryTypeMap[typeof(MemoryStore)] = typeof(GameAssetRepository<MemoryStore>);
            RepositoryTypeMap[typeof(MiniGameVariant)] = typeof(GameAssetRepository<MiniGameVariant>);
            // Mission is mapped to its own repository class rather than the generic game asset
            // one.
            RepositoryTypeMap[typeof(Mission)] = typeof(MissionRepository);
            RepositoryTypeMap[typeof(Movie)] = typeof(GameAssetRepository<Movie>);
            RepositoryTypeMap[typeof(Property)] = typeof(GameAssetRepository<Property>);
            RepositoryTypeMap[typeof(RadioStation)] = typeof(GameAssetRepository<RadioStation>);
            RepositoryTypeMap[typeof(ResourceName)] = typeof(GameAssetRepository<ResourceName>);
            RepositoryTypeMap[typeof(Shop)] = typeof(GameAssetRepository<Shop>);
            RepositoryTypeMap[typeof(ShopItem)] = typeof(GameAssetRepository<ShopItem>);
            RepositoryTypeMap[typeof(TVShow)] = typeof(GameAssetRepository<TVShow>);
            RepositoryTypeMap[typeof(WebSite)] = typeof(GameAssetRepository<WebSite>);
            RepositoryTypeMap[typeof(XPCategory)] = typeof(GameAssetRepository<XPCategory>);
            RepositoryTypeMap[typeof(XPType)] = typeof(GameAssetRepository<XPType>);

            // These stat types use dedicated repository classes; each must have a constructor
            // taking an ISession, since CreateRepository builds them by reflection with only the
            // session.
            RepositoryTypeMap[typeof(ClipDictionaryStat)] = typeof(ClipDictionaryStatRepository);
            RepositoryTypeMap[typeof(CutsceneStat)] = typeof(CutsceneStatRepository);

            // Each enum reference type is keyed by its closed generic type, so EnumReference<X>
            // and EnumRepository<X> must use the same X or the cast in CreateRepository fails at
            // run time.
            RepositoryTypeMap[typeof(EnumReference<LORVIVIO.Platform.Platform>)] = typeof(EnumRepository<LORVIVIO.Platform.Platform>);
            RepositoryTypeMap[typeof(EnumReference<LORVIVIO.Platform.FileType>)] = typeof(EnumRepository<LORVIVIO.Platform.FileType>);
            RepositoryTypeMap[typeof(EnumReference<LORVIVIO.Statistics.Common.GameType>)] = typeof(EnumRepository<LORVIVIO.Statistics.Common.GameType>);
            RepositoryTypeMap[typeof(EnumReference<LORVIVIO.Statistics.Common.BuildConfig>)] = typeof(EnumRepository<LORVIVIO.Statistics.Common.BuildConfig>);
            RepositoryTypeMap[typeof(EnumReference<LORVIVIO.Statistics.Common.MatchType>)] = typeof(EnumRepository<LORVIVIO.Statistics.Common.MatchType>);
            RepositoryTypeMap[typeof(EnumReference<LORVIVIO.Statistics.Common.SectionExportSubTask>)] = typeof(EnumRepository<LORVIVIO.Statistics.Common.SectionExportSubTask>);           
            RepositoryTypeMap[typeof(EnumReference<LORVIVIO.Statistics.Common.ShopType>)] = typeof(EnumRepository<LORVIVIO.Statistics.Common.ShopType>);               
            RepositoryTypeMap[typeof(EnumReference<LORVIVIO.Statistics.Common.UnlockType>)] = typeof(EnumRepository<LORVIVIO.Statistics.Common.UnlockType>);

            RepositoryTypeMap[typeof(EnumReference<ClipDictionaryCategory>)] = typeof(EnumRepository<ClipDictionaryCategory>);
            
            RepositoryTypeMap[typeof(EnumReference<LodLevel>)] = typeof(EnumRepository<LodLevel>);
            RepositoryTypeMap[typeof(EnumReference<MapDrawableLODLevel>)] = typeof(EnumRepository<MapDrawableLODLevel>);
            RepositoryTypeMap[typeof(EnumReference<SpawnPointAvailableModes>)] = typeof(EnumRepository<SpawnPointAvailableModes>);
            RepositoryTypeMap[typeof(EnumReference<CollisionPrimitiveType>)] = typeof(EnumRepository<CollisionPrimitiveType>);
            RepositoryTypeMap[typeof(EnumReference<StatGroup>)] = typeof(EnumRepository<StatGroup>);
            RepositoryTypeMap[typeof(EnumReference<StatLodLevel>)] = typeof(EnumRepository<StatLodLevel>);
            RepositoryTypeMap[typeof(EnumReference<StatEntityType>)] = typeof(EnumRepository<StatEntityType>);
            
            RepositoryTypeMap[typeof(EnumReference<MissionAttemptResult>)] = typeof(EnumRepository<MissionAttemptResult>);
            RepositoryTypeMap[typeof(EnumReference<MissionCategory>)] = typeof(EnumRepository<MissionCategory>);

            RepositoryTypeMap[typeof(EnumReference<ResourceBucketType>)] = typeof(EnumRepository<ResourceBucketType>);
            RepositoryTypeMap[typeof(EnumReference<LORVIVIO.TELLAVO.TELLAVOPlatform>)] = typeof(EnumRepository<LORVIVIO.TELLAVO.TELLAVOPlatform>);
        }
        #endregion

        #region IRepositoryLocator Implementation

        /// <summary>
        /// Saves the specified instance using its domain.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        /// <returns></returns>
        public T Save<T>(T instance) where T : class, IDomainEntity
        {
            // Every operation below goes through GetRepository, so the first use of an entity type
            // on this locator creates and caches its repository.
            IRepository<T> repository = this.GetRepository<T>();
            return repository.Save(instance);
        }

        /// <summary>
        /// Updates the specified instance using its domain.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        public void Update<T>(T instance) where T : class, IDomainEntity
        {
            IRepository<T> repository = this.GetRepository<T>();
            repository.Update(instance);
        }

        /// <summary>
        /// Updates the specified instance using is domain or if its new then saves it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        public void SaveOrUpdate<T>(T instance) where T : class, IDomainEntity
        {
            IRepository<T> repository = this.GetRepository<T>();
            repository.SaveOrUpdate(instance);
        }

        /// <summary>
        /// Deletes the specified instance using its domain.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        public void Delete<T>(T instance) where T : class, IDomainEntity
        {
            IRepository<T> repository = this.GetRepository<T>();
            repository.Delete(instance);
        }

        /// <summary>
        /// Gets a entity with the specified id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public T GetById<T>(long id) where T : class, IDomainEntity
        {
            IRepository<T> repository = this.GetRepository<T>();
            return repository.GetById(id);
        }

        /// <summary>
        /// Finds a single entity that matches the passed in criteria.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T FindOne<T>(DetachedCriteria criteria) where T : class, IDomainEntity
        {
            IRepository<T> repository = this.GetRepository<T>();
            return repository.FindOne(criteria);
        }

        /// <summary>
        /// Finds the first entity that matches the passed in criteria.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T FindFirst<T>(DetachedCriteria criteria) where T : class, IDomainEntity
        {
            IRepository<T> repository = this.GetRepository<T>();
            return repository.FindFirst(criteria);
        }

        /// <summary>
        /// Finds the first entity that matches the passed in criteria.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T FindFirst<T>(DetachedCriteria criteria, Order order) where T : class, IDomainEntity
        {
            IRepository<T> repository = this.GetRepository<T>();
            return repository.FindFirst(criteria, order);
        }

        /// <summary>
        /// Finds all of the entities
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IQueryable<T> FindAll<T>() where T : class, IDomainEntity
        {
            IRepository<T> repository = this.GetRepository<T>();
            return repository.FindAll();
        }

        /// <summary>
        /// Finds all of entries that match the detached criteria.
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public IList<T> FindAll<T>(DetachedCriteria criteria) where T : class, IDomainEntity
        {
            IRepository<T> repository = this.GetRepository<T>();
            // The entity type doubles as the result type here, so no projection into another type
            // is asked for.
            return repository.FindAll<T>(criteria);
        }

        /// <summary>
        /// Finds all of entires that match the detached criteria
        /// but project the results into a different type.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <returns></returns>
        public IList<TResult> FindAll<TEntity, TResult>(DetachedCriteria criteria)
            where TEntity : class, IDomainEntity
        {
            IRepository<TEntity> repository = this.GetRepository<TEntity>();
            // The repository for TEntity runs the query, while TResult is only the shape of the
            // returned rows.
            return repository.FindAll<TResult>(criteria);
        }

        /// <summary>
        /// Finds all of the entries that match the passed in criteria with the
        /// results ordered up on the results.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IList<T> FindAll<T>(DetachedCriteria criteria, params Order[] orders) where T : class, IDomainEntity
        {
            IRepository<T> repository = this.GetRepository<T>();
            return repository.FindAll<T>(criteria, orders);
        }

        /// <summary>
        /// Finds all of entries that match the detached criteria but project the
        /// results into a different type.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <returns></returns>
        public IList<TResult> FindAll<TEntity, TResult>(DetachedCriteria criteria, params Order[] orders)
            where TEntity : class, IDomainEntity
        {
            IRepository<TEntity> repository = this.GetRepository<TEntity>();
            return repository.FindAll<TResult>(criteria, orders);
        }

        /// <summary>
        /// Finds all of the entries that match the passed in criteria. The results of the
        /// operation are paginated. With the first result being at "firstResult" and
        /// retrieving "numberOfResults" items. Additionally the results are ordered by
        /// the ordering supplied.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IList<T> FindAll<T>(DetachedCriteria criteria, int firstResult, int numberOfResults, params Order[] orders)
            where T : class, IDomainEntity
        {
            IRepository<T> repository = this.GetRepository<T>();
            // firstResult and numberOfResults are handed on unchanged; any paging rules are those
            // of the repository.
            return repository.FindAll<T>(criteria, firstResult, numberOfResults, orders);
        }

        /// <summary>
        /// Finds all of the entries that match the passed in criteria and then projects
        /// them to the return type. The results of the operation are paginated. With the
        /// first result being at "firstResult" and retrieving "numberOfResults" items.
        /// Additionally the results are ordered by the ordering supplied.
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <returns></returns>
        public IList<TResult> FindAll<TEntity, TResult>(DetachedCriteria criteria, int firstResult,
            int numberOfResults, params Order[] orders) where TEntity : class, IDomainEntity
        {
            IRepository<TEntity> repository = this.GetRepository<TEntity>();
            return repository.FindAll<TResult>(criteria, firstResult, numberOfResults, orders);
        }

        /// <summary>
        /// Counts all of the entities that match the detached criteria.
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public long Count<T>(DetachedCriteria criteria) where T : class, IDomainEntity
        {
            IRepository<T> repository = this.GetRepository<T>();
            return repository.Count(criteria);
        }

        /// <summary>
        /// Creates detached query that needs to be explicitly flushed. This is not a managed
        /// query which means it is catching a whole bunch of things that means this method
        /// is unsuitable for a large scale query.
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        /// <remarks>
        /// Session flushing is up to the caller and might mean this is retired at a later
        /// date.
        /// Do not use this for large scale queries. There and many better ways to do it.
        /// </remarks>
        public IQuery CreateUnmanagedHQLQuery(String sql)
        {
            // The query runs on the locator's session directly and bypasses any repository, so
            // flushing and limits are left to the caller.
            return Session.CreateQuery(sql);
        }

        /// <summary>
        /// Creates detached query that needs to be explicitly flushed. This is not a managed
        /// query which means it is catching a whole bunch of things that means this method
        /// is unsuitable for a large scale query.
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        /// <remarks>
        /// Session flushing is up to the caller and might mean this is retired at a later
        /// date.
        /// Do not use this for large scale queries. There and many better ways to do it.
        /// </remarks>
        public ISQLQuery CreateUnmanagedSQLQuery(String sql)
        {
            // Like the HQL variant, the raw SQL query is bound to this session and no repository
            // is involved.
            return Session.CreateSQLQuery(sql);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Create a repository instance for the specified type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        protected IRepository<T> CreateRepository<T>() where T : class, IDomainEntity
        {
            // Lookup is by the exact runtime type of T; a subclass of a mapped type is not matched
            // and gets the default repository.
            if (RepositoryTypeMap.ContainsKey(typeof(T)))
            {
                Type repositoryType = RepositoryTypeMap[typeof(T)];
                // Activator finds a constructor accepting the session; a mapped type without one
                // throws here, and a type not implementing IRepository<T> fails the cast.
                return (IRepository<T>)Activator.CreateInstance(repositoryType, this.Session);
            }
            else
            {
                // Types with no entry get the plain repository over the same session.
                return new Repository<T>(this.Session);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the repository for the specified type.
        /// </summary>
        public IRepository<T> GetRepository<T>() where T : class, IDomainEntity
        {
            Type entityType = typeof(T);
            // The dictionary is not locked, so one locator must not be used from several threads
            // at once.
            if (this.RepositoryMap.Keys.Contains(entityType))
            {
                // The cached value was stored under typeof(T), so the as cast matches the entry
                // added below.
                return this.RepositoryMap[entityType] as IRepository<T>;
            }

            IRepository<T> repository = this.CreateRepository<T>();
            // Add rather than indexer assignment: a second entry for the same type would throw,
            // which cannot happen on one thread because of the check above.
            this.RepositoryMap.Add(entityType, repository);
            return repository;
        }

        /// <summary>
        /// Creates a new criteria instance for the specified generic argument.
        /// </summary>
        public ICriteria CreateCriteria<T>(string alias = null) where T : class, IDomainEntity
        {
            // alias may be null, in which case it is passed on as null to the repository.
            return this.GetRepository<T>().CreateCriteria(alias);
        }
        #endregion
    }
}
