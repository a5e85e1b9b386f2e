/*
 * Finds asset and enum-reference entities through an IRepositoryLocator and remembers the database
 * Id of each one it finds. Each lookup first checks a per-type dictionary under a shared lock. On
 * a hit it loads the row by Id. On a miss it runs an NHibernate criteria query and records the Id
 * of the result. GetAssetByName hashes the name into an identifier and then follows the same path
 * as GetAssetByIdentifier. A missing row either causes a 400 WebFaultException or returns null,
 * depending on throwIfNull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using NHibernate.Criterion;
using LORVIVIO.ManagedRage;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Extensions
{

    /// <summary>
    /// Contains helper extension methods that provide a easier way of fetching data within
    /// the services.
    /// </summary>
    public static class IRepositoryLocatorExtensions
    {
        /// <summary>
        /// These caches are process-wide and are never cleared; all access to them is made
        /// under s_lookupLock.
        /// </summary>
        public static IDictionary<Type, IDictionary<object, long>> s_enumLookup = new Dictionary<Type, IDictionary<object, long>>();
        /// <summary>
        /// Maps entity type, then Identifier string, to the entity's Id. The enum cache has the
        /// same layout but is keyed by the boxed enum value.
        /// </summary>
        public static IDictionary<Type, IDictionary<string, long>> s_assetLookup = new Dictionary<Type, IDictionary<string, long>>();
        /// <summary>
        /// This one lock guards both dictionaries, both the outer per-type maps and the inner ones.
        /// </summary>
        private static readonly object s_lookupLock = new object();

        /// <summary>
        /// Returns the domain object with the name matching the specified value from the data
        /// source connected to.
        /// </summary>
        public static TDomain GetAssetByName<TDomain>(this IRepositoryLocator locator, string name, bool throwIfNull = true)
            where TDomain : class, IDomainEntity
        {
            // The identifier is the decimal text of the hash of the name, so the Identifier column
            // must hold that same text for the lookup to find the row.
            string identifier = StringHashUtil.atStringHash(name, 0).ToString();
            return locator.GetAssetByIdentifier<TDomain>(identifier, throwIfNull);
        }

        /// <summary>
        /// Returns the domain object with the given identifier from the data source connected to.
        /// </summary>
        public static TDomain GetAssetByIdentifier<TDomain>(this IRepositoryLocator locator, string identifier, bool throwIfNull = true)
            where TDomain : class, IDomainEntity
        {
            // A null identifier is never queried. It either throws ArgumentNullException or
            // returns null.
            if (identifier == null)
            {
                if (throwIfNull)
                    throw new ArgumentNullException("identifier");
                return default(TDomain);
            }

            Type type = typeof(TDomain);
            long cachedId;
            bool cached;
            // The inner dictionary for the type is created lazily. The lock is released before the
            // database query, so the query does not block other lookups.
            lock (s_lookupLock)
            {
                if (!s_assetLookup.ContainsKey(type))
                {
                    s_assetLookup[type] = new Dictionary<string, long>();
                }
                cached = s_assetLookup[type].TryGetValue(identifier, out cachedId);
            }

            // A miss is not recorded. A row that does not exist is queried again on every call.
            // Two threads that miss at the same time may both query and both store the Id.
            if (!cached)
            {
                // The match is exact equality on the Identifier property.
                DetachedCriteria criteria = DetachedCriteria.For<TDomain>().Add(Restrictions.Eq("Identifier", identifier));
                TDomain foundAsset = locator.FindFirst<TDomain>(criteria);
                if (foundAsset != null)
                {
                    lock (s_lookupLock)
                    {
                        s_assetLookup[type][identifier] = foundAsset.Id;
                    }
                }
                else if (throwIfNull)
                {
                    String description = String.Format(
                            "Asset of type '{0}' with identifier '{1}' doesn't exist in the database.",
                            typeof(TDomain).Name,
                            identifier);

                    // Thrown as a WCF web fault so that a REST caller gets HTTP 400 with this
                    // text.
                    throw new WebFaultException<String>(description, HttpStatusCode.BadRequest);
                }

                // Reached with null only when throwIfNull is false.
                return foundAsset;
            }
            else
            {
                // On a hit the row is loaded by primary key, which avoids the criteria query.
                return locator.GetById<TDomain>(cachedId);
            }
        }

        /// <summary>
        /// Returns the domain object for the enum reference with the specified value from the
        /// data source connected to.
        /// </summary>
        public static EnumReference<TEnum> GetEnumReferenceByValue<TEnum>(this IRepositoryLocator locator, TEnum value, bool throwIfNull = true)
            where TEnum : struct
        {
            Type type = typeof(TEnum);
            long cachedId;
            bool cached;
            lock (s_lookupLock)
            {
                if (!s_enumLookup.ContainsKey(type))
                {
                    s_enumLookup[type] = new Dictionary<object, long>();
                }
                // The value is boxed as an object key. Boxed enums compare by type and value, so
                // equal values hit the same entry.
                cached = s_enumLookup[type].TryGetValue(value, out cachedId);
            }

            if (!cached)
            {
                // The row is matched on its Name column against value.ToString(). For a named enum
                // member this is the member's name.
                DetachedCriteria criteria = DetachedCriteria.For<EnumReference<TEnum>>().Add(Restrictions.Eq("Name", value.ToString()));
                EnumReference<TEnum> foundEnum = locator.FindFirst<EnumReference<TEnum>>(criteria);
                if (foundEnum != null)
                {
                    lock (s_lookupLock)
                    {
                        s_enumLookup[type][value] = foundEnum.Id;
                    }
                }
                else if (throwIfNull)
                {
                    String description = String.Format(
                            "EnumReference of type '{0}' with value '{1}' doesn't exist in the database.",
                            typeof(TEnum).Name,
                            value);
                    
                    throw new WebFaultException<String>(description, HttpStatusCode.BadRequest);
                }

                return foundEnum;
            }
            else
            {
                // Same cached path as for assets: the row is loaded by the Id stored on an earlier
                // miss.
                return locator.GetById<EnumReference<TEnum>>(cachedId);
            }
        }
    } // IRepositoryLocatorExtensions
}
