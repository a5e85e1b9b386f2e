using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Model.Statistics.Platform;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Services
{

    /// <summary>
    /// Provides access to the resource stats for an export task.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ResourceStatService : ServiceBase, IResourceStatService
    {

        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="server"></param>
        public ResourceStatService(IServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Creates a new resource stat in the database using the passed in resource stat.
        /// </summary>
        /// <param name="resourceStats"></param>
        public void CreateResourceStats(List<ResourceStat> resourceStats)
        {
            // Every stat in one call shares a single timestamp, so a batch can be grouped by time.
            DateTime timeOfInsertion = DateTime.Now;
            foreach (ResourceStat resourceStat in resourceStats)
            {
                // Each stat runs as its own command. If a later stat fails, the earlier ones stay
                // stored.
                this.ExecuteCommand(locator => CreateResourceStatCommand(locator, resourceStat, timeOfInsertion), false);
            }
        }

        /// <summary>
        /// The command that gets bound to a service method. Access is not as a transaction
        /// because we're only ever doing a single insert which is the only process that alters
        /// the tables we access in this command.
        /// </summary>
        /// <param name="locator"></param>
        /// <param name="resourceStat"></param>
        /// <param name="timeOfInsertion"></param>
        private void CreateResourceStatCommand(IRepositoryLocator locator, ResourceStat resourceStat, DateTime timeOfInsertion)
        {
            IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.ResourceStats.ResourceName> resourceNameRepo =
                (IGameAssetRepository<LORVIVIO.Statistics.Domain.Entities.ResourceStats.ResourceName>)
                locator.GetRepository<LORVIVIO.Statistics.Domain.Entities.ResourceStats.ResourceName>();

            // The platform goes through its string form so that the DTO's platform value maps onto
            // the platform enum used by the database.
            EnumReference<LORVIVIO.Platform.Platform> platform =
                this.GetEnumReferenceByValue<LORVIVIO.Platform.Platform>(
                    locator,
                    LORVIVIO.Platform.PlatformUtils.PlatformFromString(resourceStat.Platform.ToString())
                );
            EnumReference<LORVIVIO.Platform.FileType> fileType =
                this.GetEnumReferenceByValue<LORVIVIO.Platform.FileType>(locator, resourceStat.FileType);

            LORVIVIO.Statistics.Domain.Entities.ResourceStats.ResourceStat dbResourceStat =
                new Domain.Entities.ResourceStats.ResourceStat();
            // Resource names are shared rows that are looked up or created by name, so repeated
            // resources are not duplicated.
            dbResourceStat.ResourceName = resourceNameRepo.GetOrCreateByName(resourceStat.ResourceName);
            dbResourceStat.SourceFilename = resourceStat.SourceFilename;
            dbResourceStat.DestinationFilename = resourceStat.DestinationFilename;
            dbResourceStat.Platform = platform;
            dbResourceStat.FileType = fileType;
            dbResourceStat.Timestamp = timeOfInsertion;
            dbResourceStat.Buckets = new List<LORVIVIO.Statistics.Domain.Entities.ResourceStats.ResourceBucket>();
            foreach (KeyValuePair<ResourceBucketType, ICollection<ResourceBucket>> bucket in
                resourceStat.Buckets)
            {
                ICollection<ResourceBucket> buckets = bucket.Value;
                // The bucket type reference is resolved once per bucket type and reused for every
                // bucket of that type.
                EnumReference<ResourceBucketType> bucketType = this.GetEnumReferenceByValue<ResourceBucketType>(locator, bucket.Key);

                foreach (ResourceBucket resourceBucket in buckets)
                {
                    LORVIVIO.Statistics.Domain.Entities.ResourceStats.ResourceBucket dbResourceBucket =
                        new Domain.Entities.ResourceStats.ResourceBucket();
                    dbResourceBucket.BucketType = bucketType;
                    dbResourceBucket.Capacity = resourceBucket.Capacity;
                    dbResourceBucket.BucketId = resourceBucket.ID;
                    dbResourceBucket.Size = resourceBucket.Size;
                    // The back-reference lets the buckets be persisted with their parent when
                    // dbResourceStat is saved.
                    dbResourceBucket.ResourceStat = dbResourceStat;
                    dbResourceStat.Buckets.Add(dbResourceBucket);
                }
            }

            locator.Save(dbResourceStat);
        }
    } // ResourceStatService
} // LORVIVIO.Statistics.Server.Services
