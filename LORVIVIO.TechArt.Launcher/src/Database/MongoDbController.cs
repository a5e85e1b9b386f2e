/*
 * Stores launcher session records in MongoDB and gathers the local machine's hardware description
 * for them. The constructor derives a database name from configuration and the assembly version,
 * then binds the session collection that every instance method shares. GetClientSystemInfoAsync is
 * static and maps system information and metrics into the Db* data classes. LogSessionAsync nulls
 * oversized binary payloads before it inserts a session.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MongoDB.Driver;
using MongoDB.Bson;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Interop.Microsoft;
using LORVIVIO.TechArt.Interop.Microsoft.Utilities;
using System.Linq;
using LORVIVIO.TechArt.Interop.MongoDB.Utilities;
using System.Reflection;

namespace LORVIVIO.TechArt.Launcher.Database
{
    public class MongoDbController
    {
        #region Constants
        /// <summary>
        /// Maximum size of binary files may be 1MB.
        /// </summary>
        public const Int32 MAX_BINARY_FILE_SIZE = (1024 * 1024); // 1MB

        /// <summary>
        /// Collection within the derived database that holds the session documents.
        /// </summary>
        private const String SESSION_COLLECTION_NAME = "Sessions";
        #endregion

        #region Private Fields
        /// <summary>
        /// Bound once in the constructor; both reads and inserts go through it.
        /// </summary>
        private readonly IMongoCollection<DbSessionInfo> _sessionCollection;
        #endregion

        #region Properties
        /// <summary>
        /// Dash-separated name with every dot replaced, so version numbers become dashed segments.
        /// </summary>
        public String DatabaseName { get; }
        #endregion

        #region Constructors
        public MongoDbController(String serverName, String userName, String password, IConfigProvider configProvider = null)
        {
            String connectionString = ConnectionStringUtilities.CreateConnectionString(serverName, userName, password);

            MongoClient mongoClient = new MongoClient(connectionString);

            List<String> dbNameWords = new List<String>();
            if (configProvider != null)
            {
                IConfig config = configProvider.Config;
                IProject projectOfInterest = configProvider.Project;
                IToolsBranch toolsBranch = config.CurrentToolsBranch;

                dbNameWords.Add(config.Project.Name);

                // This is a reference comparison, so the project of interest is added only when it
                // is a different object from the configured project.
                if (config.Project != projectOfInterest)
                    dbNameWords.Add(projectOfInterest.Name);

                dbNameWords.Add(toolsBranch.Name);
                dbNameWords.Add(Assembly.GetExecutingAssembly().GetName().Version.ToString());
                dbNameWords.Add("Launcher");
            }
            else
            {
                dbNameWords.Add("Launcher");
                dbNameWords.Add(Assembly.GetExecutingAssembly().GetName().Version.ToString());
            }
            // Replace runs after the join, so dots inside project or branch names also become
            // dashes.
            DatabaseName = String.Join("-", dbNameWords).Replace('.', '-');


            IMongoDatabase database = mongoClient.GetDatabase(DatabaseName);
            _sessionCollection = database.GetCollection<DbSessionInfo>(SESSION_COLLECTION_NAME);
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// An empty filter document matches every session. The call blocks the calling thread until
        /// the whole list has been read.
        /// </summary>
        public IReadOnlyCollection<DbSessionInfo> GetAllSessionInfos()
        {
            var filter = new BsonDocument();

            var sessionsTask = _sessionCollection.Find(filter).ToListAsync<DbSessionInfo>();

            return sessionsTask.GetAwaiter().GetResult();
        }

        public static async Task<DbSystemInfo> GetClientSystemInfoAsync()
        {
            // Information and metrics are gathered on separate thread-pool tasks so they run
            // concurrently; both are awaited before mapping starts.
            Task<SystemInformation> systemInfoTask =
                Task.Run(() => SystemUtilities.GetInformation());

            Task<SystemMetrics> systemMetricsTask =
                Task.Run(() => SystemUtilities.GetMetrics());

            SystemInformation systemInfo = await systemInfoTask;
            SystemMetrics systemMetrics = await systemMetricsTask;

            DbSystemInfo dbSystemInfo = new DbSystemInfo()
            {
                Name = systemInfo.Name,
                Model = systemInfo.Model,
                Manufacturer = systemInfo.Manufacturer,

                PhysicalMemoryUsage = systemMetrics.PhysicalMemoryUsage,
                TotalPhysicalMemory = systemInfo.TotalPhysicalMemory.Bytes,

                OperatingSystem = systemInfo.OperatingSystem + " (" + systemInfo.OperatingVersion + ")",

                GraphicsCards = new List<DbGraphicsCardInfo>(),
                HardDrives = new List<DbDriveInfo>(),
                Processors = new List<DbProcessorInfo>(),
            };

            // Each processor becomes one entry, with clock speed and core count cast to UInt32.
            foreach (var procInfo in systemInfo.Processors)
            {
                DbProcessorInfo dbProcessorInfo = new DbProcessorInfo()
                {
                    ClockSpeed = (UInt32)procInfo.ClockSpeed,
                    NumCores = (UInt32)procInfo.NumCores,
                    Manufacturer = procInfo.Manufacturer,
                    Model = procInfo.Model
                };
                dbSystemInfo.Processors.Add(dbProcessorInfo);
            }

            foreach (var gcInfo in systemInfo.GraphicsCards)
            {
                DbGraphicsCardInfo dbGraphicsInfo = new DbGraphicsCardInfo()
                {
                    Model = gcInfo.Model,
                    Driver = gcInfo.Driver,
                    Memory = gcInfo.Memory.Bytes
                };
                dbSystemInfo.GraphicsCards.Add(dbGraphicsInfo);
            }

            foreach (var diskInfo in systemInfo.DiskDrives)
            {
                // Free space comes from the metric record with the same drive letter. When there
                // is no such record or it has no free size, FreeSpace falls back to zero.
                DiskDriveMetricsRecord diskMetric = systemMetrics.DiskDrives.FirstOrDefault(drive => drive.DriveLetter == diskInfo.DriveLetter);

                DbDriveInfo dbDriveInfo = new DbDriveInfo()
                {
                    Model = diskInfo.DiskModel,
                    DriveLetter = diskInfo.DriveLetter,
                    PartitionName = diskInfo.PartitionName,
                    VolumeName = diskInfo.VolumeName,
                    Size = diskInfo.Size.Bytes,
                    FreeSpace = diskMetric?.SizeFree?.Bytes ?? default
                };

                dbSystemInfo.HardDrives.Add(dbDriveInfo);
            }

            return dbSystemInfo;
        }

        public async Task LogSessionAsync(DbSessionInfo dbSessionInfo)
        {
            // A payload larger than 1,048,576 bytes is dropped rather than stored; one of exactly
            // that size is kept.
            if (dbSessionInfo.ULog != null && (dbSessionInfo.ULog.Length > MAX_BINARY_FILE_SIZE))
            {
                dbSessionInfo.ULog = null;
            }

            if (dbSessionInfo.CrashFiles != null)
            {
                // ToList takes a snapshot, because assigning into the dictionary while enumerating
                // it directly would throw. Oversized files keep their key with a null value.
                foreach (KeyValuePair<String, byte[]> kvp in dbSessionInfo.CrashFiles.ToList())
                {
                    if (kvp.Value.Length > MAX_BINARY_FILE_SIZE)
                    {
                        dbSessionInfo.CrashFiles[kvp.Key] = null;
                    }
                }
            }

            // The caller's object was changed in place above, so the caller also sees the nulled
            // payloads afterwards.
            await _sessionCollection.InsertOneAsync(dbSessionInfo);
        }

        #endregion
    }

} // End of namespace.
