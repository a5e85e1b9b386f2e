using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report
{
    /// <summary>
    /// Lookups from the name hashes that telemetry carries to the stored game assets, as the
    /// reports use them to name what the Vertica reports return.
    /// </summary>
    internal static class GameAssetRepositoryExtensions
    {
        #region Static Methods
        /// <summary>
        /// The name of every stored asset by its identifier.
        /// </summary>
        public static IDictionary<uint, String> CreateAssetNameLookup<T>(this IGameAssetRepository<T> repository)
            where T : class, IDomainEntity, IGameAsset
        {
            return repository.CreateAssetLookup().ToDictionary(item => item.Key, item => item.Value.Name);
        }

        /// <summary>
        /// Every stored mission by its alternative identifier.
        /// </summary>
        public static IDictionary<uint, Mission> CreateAlternativeAssetLookup(this IMissionRepository repository)
        {
            return CreateLookup(repository.FindAll().ToList(), mission => mission.AltIdentifier);
        }

        private static IDictionary<uint, T> CreateLookup<T>(IEnumerable<T> assets, Func<T, String> identifier)
        {
            IDictionary<uint, T> lookup = new Dictionary<uint, T>();
            foreach (T asset in assets)
            {
                uint hash;
                if (UInt32.TryParse(identifier(asset), out hash) && !lookup.ContainsKey(hash))
                {
                    lookup.Add(hash, asset);
                }
            }
            return lookup;
        }
        #endregion // Static Methods
    } // GameAssetRepositoryExtensions
} // LORVIVIO.Statistics.Server.Report
