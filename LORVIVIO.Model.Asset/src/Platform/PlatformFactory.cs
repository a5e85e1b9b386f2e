using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.Enums;

namespace LORVIVIO.Model.Asset.Platform
{

    public class PlatformFactory : IPlatformFactory
    {
        /// <summary>
        /// Creates an collection of platform objects using the specified data source.
        /// </summary>
        /// <param name="source">
        /// The source that the platform data should be retrieved from.
        /// </param>
        /// <returns>
        /// An IPlatformCollection object containing all the platforms for the specified data
        /// source.
        /// </returns>
        public IPlatformCollection CreateCollection(DataSource source, IConfig config)
        {
            IPlatformCollection collection = null;
            if (source == DataSource.Local)
            {
                Log.Log__Profile("Platform collection creation - config data.");
                collection = this.CreateCollectionFromExportData(config);
                Log.Log__ProfileEnd();
            }
            else if (source == DataSource.Database)
            {
                Log.Log__Profile("Platform collection creation - database.");
                collection = this.CreateCollectionFromDatabase();
                Log.Log__ProfileEnd();
            }
            else
            {
                String msg = String.Format("Unknown data source '{0}' specified while creating a platform collection.",
                    source.ToString());
                throw new ArgumentException(msg);
            }

            return collection;
        }

        /// <summary>
        /// Creates an collection of platform objects from the platforms enabled for the project
        /// that we are reading.
        /// </summary>
        /// <param name="config">
        /// The config object that defines what the project settings are.
        /// </param>
        /// <returns>
        /// An collection of platform objects created from from the project settings.
        /// </returns>
        private IPlatformCollection CreateCollectionFromExportData(IConfig config)
        {
            PlatformCollection platformCollection = new PlatformCollection();
            // Only targets enabled in the default branch of the project are included.
            foreach (KeyValuePair<LORVIVIO.Platform.Platform, ITarget> kvp in config.Project.DefaultBranch.Targets)
            {
                if (kvp.Value.Enabled)
                {
                    platformCollection.Add(kvp.Key);
                }
            }

            // Sorting keeps the order the same in both data sources, no matter how the targets or
            // service results were enumerated.
            platformCollection.Sort();
            return platformCollection;
        }

        /// <summary>
        /// Creates an collection of platform objects from the database.
        /// </summary>
        /// <returns>
        /// An collection of platform objects created from the database.
        /// </returns>
        private IPlatformCollection CreateCollectionFromDatabase()
        {
            PlatformCollection platformCollection = new PlatformCollection();
            // Unlike the level and mission factories, service errors are not caught here and reach
            // the caller.
            using (EnumClient client = new EnumClient())
            {
                foreach (PlatformDto platformDto in client.GetPlatforms())
                {
                    platformCollection.Add(platformDto.Value);
                }
            }

            platformCollection.Sort();
            return platformCollection;
        }
    } // PlatformFactory
}
