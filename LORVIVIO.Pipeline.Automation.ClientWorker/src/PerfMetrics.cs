/*
 * Collects one run's performance results plus four lists of per-item measurements (memory heaps,
 * memory buckets, streaming modules, time bars) and writes them as a CSV row, as log lines or into
 * a SQL Server database. The CSV header and the CSV row walk the four lists in the same order, so
 * the header must be written from an instance whose lists have the same shape as the rows that
 * follow. DumpToDB opens a single connection and first makes sure the platform and location lookup
 * tables exist and are filled, then the run table. It then inserts one run row and passes the
 * returned run ID and the location ID to every child item's table insert. The table objects are
 * static, so all instances share them.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;

using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

using LORVIVIO.Pipeline.Automation.ClientWorker.Jobs;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Class for storing perf metrics reported from the game.
    /// </summary>
    class PerfMetrics : IPerfMetrics
    {
        #region properties
        /// <summary>
        /// Both constructors set these to empty lists, so every dump loop simply does nothing until
        /// a caller assigns real data.
        /// </summary>
        public IEnumerable<MemoryBucket> MemoryBuckets;
        public IEnumerable<MemoryHeap> MemoryHeaps;
        public IEnumerable<StreamingModule> StreamingModules;
        public IEnumerable<TimeBar> TimeBars;
        public ulong PhysicalSlosh;
        public ulong VirtualSlosh;
        public ulong ExeSize;
        public PerformanceResults PerfResults;
        public string DBServerName;
        public string DBName;
        /// <summary>
        /// Static, so shared by every instance; DumpToDB passes the run table and the location
        /// lookup into each child's CreateTables call.
        /// </summary>
        public static SmokeTestDBTable DBTable = new SmokeTestDBTable("dbo.Perf_Metric");
        public static SmokeTestLocationDBLookUpTable DBLocationLookup = new SmokeTestLocationDBLookUpTable("dbo.Location_Lookup", "Location_ID");
        public static SmokeTestPlatformDBLookUpTable DBPlatformLookup = new SmokeTestPlatformDBLookUpTable("dbo.Platform_Lookup", "Platform_ID");
        /// <summary>
        /// The PC lookup maps a full machine description to an integer, which
        /// CreatePlatformLookupTable turns into a one-letter platform suffix.
        /// </summary>
        public static SmokeTestPlatformPCDBLookUpTable DBPlatformPCLookup = new SmokeTestPlatformPCDBLookUpTable("dbo.Platform_PC_Lookup", "Platform_ID");
        /// <summary>
        /// Reset to zero at the start of each DumpToDB and reported in the closing log line.
        /// </summary>
        public static int NumDBInserts;

        protected static readonly string LOG_CTX = "Perf Metrics";
        #endregion

        #region Constructor(s)
        public PerfMetrics(string dbServerName, string dbName, IUniversalLog log)
            : base(log)
        {
            // PerfResults must exist before Set runs, because Set writes the value into it.
            PerfResults = new PerformanceResults();
            Set(0.0f);

            MemoryBuckets = new List<MemoryBucket>();
            MemoryHeaps = new List<MemoryHeap>();
            StreamingModules = new List<StreamingModule>();
            TimeBars = new List<TimeBar>();

            DBServerName = dbServerName;
            DBName = dbName;
        }

        // Used for parsing in perforce for timings
        public PerfMetrics(IUniversalLog log, float averageFPS, float averageMSPFrame, ulong exeSize, ulong physSlosh, ulong virtSlosh)
            : base(log)
        {
            // Only the two averages are filled in, and Set is not called. CL and BuildVersion are
            // set to -1 and "-1", and the slosh and size values come straight from the caller.
            PerfResults = new PerformanceResults();
            PerfResults.FPS.Average.Value = averageFPS;
            PerfResults.MSPFrame.Average.Value = averageMSPFrame;
            ExeSize = exeSize;
            CL = -1;
            BuildVersion = "-1";
            // Platform is set to Independent here; the database path turns Platform into a
            // platform lookup name.
            Platform = LORVIVIO.Platform.Platform.Independent;
            PhysicalSlosh = physSlosh;
            VirtualSlosh = virtSlosh;
            MemoryBuckets = new List<MemoryBucket>();
            MemoryHeaps = new List<MemoryHeap>();
            StreamingModules = new List<StreamingModule>();
            TimeBars = new List<TimeBar>();

            Crashed = false;
            TestComplete = false;
        }
        #endregion

        #region Controller Methods

        public override void DumpToCSV(string locationName, StreamWriter fileStream)
        {
            // The trailing "" leaves a closing comma so the child columns follow after a
            // separator. With CL 1234, FPS 30 and exeSize 5000 the row starts "Loc,<local
            // date>,1234,<version>,30,<ms>,5000,". The date is local time here, while the database
            // row stores UTC.
            string locationStr = String.Join(",", new object[] { locationName, DateTime.Now.ToString(), CL, BuildVersion, PerfResults.FPS.Average.Value, PerfResults.MSPFrame.Average.Value, ExeSize, "" });
            fileStream.Write(locationStr);
            // Child order (heaps, buckets, modules, time bars) must match DumpHeaderToCSV column
            // for column.
            foreach (MemoryHeap heap in MemoryHeaps)
            {
                heap.DumpToCSV(fileStream);
            }
            foreach (MemoryBucket bucket in MemoryBuckets)
            {
                bucket.DumpToCSV(fileStream);
            }
            foreach (StreamingModule module in StreamingModules)
            {
                module.DumpToCSV(fileStream);
            }
            foreach (TimeBar bar in TimeBars)
            {
                bar.DumpToCSV(fileStream);
            }
            // The row is ended only after every child has appended its columns.
            fileStream.Write("\n");
        }

        public override void DumpHeaderToCSV(StreamWriter fileStream)
        {
            // These header names line up one to one with the values joined in DumpToCSV.
            string locationStr = String.Join(",", new string[] { "Location", "Date", "CL", "BuildVersion", "FPS", "MSpFrame", "exeSize", "" });
            fileStream.Write(locationStr);
            foreach (MemoryHeap heap in MemoryHeaps)
            {
                heap.DumpHeaderToCSV(fileStream);
            }
            foreach (MemoryBucket bucket in MemoryBuckets)
            {
                bucket.DumpHeaderToCSV(fileStream);
            }
            foreach (StreamingModule module in StreamingModules)
            {
                module.DumpHeaderToCSV(fileStream);
            }
            foreach (TimeBar bar in TimeBars)
            {
                bar.DumpHeaderToCSV(fileStream);
            }
            fileStream.Write("\n");
        }

        public override string DumpToDB(IEnumerable<string> locationNames, string locationName, ISmoketestTarget target) 
        {
            // Uses Windows integrated authentication (SSPI), so the worker's own account needs
            // access to the database.
            string connectionString = String.Format("Initial Catalog={0};Data Source={1};Integrated Security=SSPI;", DBName, DBServerName); 
            // Stays empty if anything fails before the run row is inserted, so callers get "" on
            // failure.
            string dbResult = "";
            Log.MessageCtx(LOG_CTX, "Establishing sqlConnection to {0} {1}", DBServerName, DBName);
            DateTime sqlConnStart = DateTime.Now;
            NumDBInserts = 0;
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                try
                {
                    // Order matters here. The lookup tables come first because the run table's
                    // foreign keys reference them, and the run row must exist before the child
                    // tables, since they need its ID.
                    sqlConnection.Open();

                    string platformName = CreatePlatformLookupTable(sqlConnection, target);
                    CreateLocationLookupTable(sqlConnection, locationNames);
                    CreateDBTable(sqlConnection);

                    int runID = 0;                    
                    // These lookups resolve the names just written into the lookup tables;
                    // platformName may be the PC-specific name built for x64 targets.
                    int platformID = DBPlatformLookup.LookUpValue(platformName, Log);
                    int locationID = DBLocationLookup.LookUpValue(locationName, Log);
                    IList<SqlParameter> sqlparas = new List<SqlParameter>();
                    sqlparas.Add(new SqlParameter("@Platform_ID", platformID));
                    sqlparas.Add(new SqlParameter("@Location_ID", locationID));
                    sqlparas.Add(new SqlParameter("@CL", CL));
                    // Cast to long to match the signed bigint column created in CreateDBTable;
                    // values above long.MaxValue would become negative.
                    sqlparas.Add(new SqlParameter("@ExeSize", (long)ExeSize));
                    sqlparas.Add(new SqlParameter("@BuildVersion", BuildVersion));
                    // Stored in UTC, unlike the local time written to the CSV.
                    sqlparas.Add(new SqlParameter("@Date", DateTime.UtcNow));
                    // The returned ID becomes the foreign key that links every child row below to
                    // this run.
                    runID = DBTable.DumpToDB(sqlConnection, sqlparas, Log);
                    dbResult = String.Format("Inserted row {0} to {1}.{2}.{3} for {4}", runID, DBServerName, DBName, DBTable.TableName, platformName);
                    Log.MessageCtx(LOG_CTX, dbResult);

                    // Performance results are written first, then heaps, buckets, streaming
                    // modules and time bars, each reusing the same runID and locationID.
                    CreateAndDumpPerformanceTable(sqlConnection, runID, locationID);
                    CreateAndDumpHeapTable(sqlConnection, runID, locationID);
                    CreateAndDumpMemoryBucketTable(sqlConnection, runID, locationID);
                    CreateAndDumpStreamingModuleTable(sqlConnection, runID, locationID);
                    CreateAndDumpTimeBarTable(sqlConnection, runID, locationID);
                }
                catch (SqlException ex)
                {
                    Log.ErrorCtx(LOG_CTX, "SQL fail: " + ex.Message);
                }
                finally
                {
                    // TimeSpan.Minutes is the minutes component (0–59), not the total, so a
                    // 75-minute session logs 15.
                    Log.MessageCtx(LOG_CTX, "Closing sqlConnection to {0} {1}.  {2} DB Inserts in {3} minutes", DBServerName, DBName, NumDBInserts, (DateTime.Now - sqlConnStart).Minutes);
                    sqlConnection.Close();
                }
            }

            return dbResult;
        }

        private void CreateDBTable(SqlConnection sqlConnection)
        {
            // The table is created only when it is missing; an existing table is never altered, so
            // new columns here do not reach existing databases.
            if (!DBTable.Exists(sqlConnection, Log))
            {
                Log.ErrorCtx(LOG_CTX, "{0} table NOT found.  Must create...", DBTable.TableName);
                IList<string> listDBFunctions = new List<string>();
                // IDENTITY(1,1) makes the database assign run IDs starting at 1, which is why the
                // insert does not supply TestRun_ID.
                listDBFunctions.Add("TestRun_ID int NOT NULL PRIMARY KEY IDENTITY(1,1) ");
                listDBFunctions.Add("Platform_ID int NOT NULL");
                listDBFunctions.Add("Location_ID int NOT NULL");
                listDBFunctions.Add("CL int NOT NULL");
                listDBFunctions.Add("ExeSize bigint NOT NULL");
                listDBFunctions.Add("BuildVersion varchar(50) NOT NULL");
                listDBFunctions.Add("Date datetime NOT NULL");
                // These foreign keys are why the two lookup tables must be created before this
                // table.
                listDBFunctions.Add(String.Format("FOREIGN KEY (Platform_ID) REFERENCES {0} ({1})", DBPlatformLookup.TableName, DBPlatformLookup.LookUpColumn));
                listDBFunctions.Add(String.Format("FOREIGN KEY (Location_ID) REFERENCES {0} ({1})", DBLocationLookup.TableName, DBLocationLookup.LookUpColumn));

                DBTable.CreateTable(sqlConnection, Log, listDBFunctions);
            }
        }

        /// <summary>
        /// A single PerfResults object goes through the same create, lookup and insert sequence
        /// that the list-based methods apply to each item.
        /// </summary>
        protected void CreateAndDumpPerformanceTable(SqlConnection sqlConnection, int runID, int locationID)
        {
            // Create tables if they don't exist
            PerfResults.CreateTables(sqlConnection, Log, DBTable, DBLocationLookup);
            // Dump Lookup columns
            PerfResults.DumpToLookUpDB(sqlConnection, Log);
            // Dump to time series table
            PerfResults.DumpToDB(sqlConnection, runID, locationID, Log); 
        }

        protected void CreateAndDumpHeapTable(SqlConnection sqlConnection, int runID, int locationID)
        {
            // CreateTables is called on each heap in turn until one returns true, then skipped for
            // the rest. Lookup and row inserts run for every heap, and an empty list touches no
            // tables.
            bool tablesCreated = false;
            foreach (MemoryHeap heap in MemoryHeaps)
            {
                // Create tables if they don't exist
                if (!tablesCreated)
                {
                    tablesCreated = heap.CreateTables(sqlConnection, Log, DBTable, DBLocationLookup);
                }
                // Dump Lookup columns
                heap.DumpToLookUpDB(sqlConnection, Log);
                // Dump to time series table
                heap.DumpToDB(sqlConnection, runID, locationID, Log);
            }
        }

        protected void CreateAndDumpMemoryBucketTable(SqlConnection sqlConnection, int runID, int locationID)
        {
            // Same pattern as the heap method: tables are created once, then every bucket writes
            // its lookup entries and its row.
            bool tablesCreated = false;
            foreach (MemoryBucket bucket in MemoryBuckets)
            {
                // Create tables if they don't exist
                if (!tablesCreated)
                {
                    tablesCreated = bucket.CreateTables(sqlConnection, Log, DBTable, DBLocationLookup);
                }
                // Dump Lookup columns
                bucket.DumpToLookUpDB(sqlConnection, Log);
                // Dump to time series table
                bucket.DumpToDB(sqlConnection, runID, locationID, Log);
            }
        }

        protected void CreateAndDumpStreamingModuleTable(SqlConnection sqlConnection, int runID, int locationID)
        {
            // Same pattern for streaming modules.
            bool tablesCreated = false;
            foreach (StreamingModule module in StreamingModules)
            {
                // Create tables if they don't exist
                if (!tablesCreated)
                {
                    tablesCreated = module.CreateTables(sqlConnection, Log, DBTable, DBLocationLookup);
                }
                // Dump Lookup columns
                module.DumpToLookUpDB(sqlConnection, Log);
                // Dump to time series table
                module.DumpToDB(sqlConnection, runID, locationID, Log);
            }
        }

        protected void CreateAndDumpTimeBarTable(SqlConnection sqlConnection, int runID, int locationID)
        {
            // Same pattern for time bars.
            bool tablesCreated = false;
            foreach (TimeBar bar in TimeBars)
            {
                // Create tables if they don't exist
                if (!tablesCreated)
                {
                    tablesCreated = bar.CreateTables(sqlConnection, Log, DBTable, DBLocationLookup);
                }
                // Dump Lookup columns
                bar.DumpToLookUpDB(sqlConnection, Log);
                // Dump to time series table
                bar.DumpToDB(sqlConnection, runID, locationID, Log);
            }
        }

        // Must do a little extra work for platform, to handle a PC lookup table that maps to an integer
        protected string CreatePlatformLookupTable(SqlConnection sqlConnection, ISmoketestTarget target)
        {
            // Both the platform lookup and the PC lookup are created if missing before any names
            // are cached into them.
            if (!(DBPlatformLookup.Exists(sqlConnection, Log)))
            {
                DBPlatformLookup.CreateTable(sqlConnection, Log);
            }
            if (!(DBPlatformPCLookup.Exists(sqlConnection, Log)))
            {
                DBPlatformPCLookup.CreateTable(sqlConnection, Log);
            }

            LORVIVIO.Platform.Platform[] platEnums = (LORVIVIO.Platform.Platform[])Enum.GetValues(typeof(LORVIVIO.Platform.Platform));
            string[] allPlatforms;
            // Win64 is skipped in the loop below, so a non-x64 target needs one slot fewer than
            // the enum's length. An x64 target keeps the full length so the last slot can hold its
            // PC-specific name. With 5 enum values, the loop fills slots 0–3 and leaves index at
            // 4.
            if (target is SmoketestTargetx64)
            {
                allPlatforms = new string[platEnums.Length];
            }
            else
            {
                allPlatforms = new string[platEnums.Length - 1];
            }

            int index = 0;
            foreach (LORVIVIO.Platform.Platform plat in platEnums)
            {
                // The sizing above relies on Win64 appearing exactly once among the enum values.
                if (plat != LORVIVIO.Platform.Platform.Win64)
                {
                    allPlatforms[index] = LORVIVIO.Platform.PlatformUtils.PlatformToRagebuilderPlatform(plat);
                    index++;
                }
            }

            // Default name for non-x64 targets; the x64 branch replaces it.
            string platformName = LORVIVIO.Platform.PlatformUtils.PlatformToRagebuilderPlatform(Platform);
            if (target is SmoketestTargetx64)
            {
                // The machine description joins name, processor, core count, memory, GPU name, GPU
                // memory and driver with dots. Runs of whitespace are collapsed so the same
                // machine always produces the same lookup key.
                SmoketestTargetx64 x64Target = target as SmoketestTargetx64;

                // - store the lookup index to one letter
                // - lookup the platform part (x64) and append this one letter

                // This will store the PC as a new element for the Platform lookup table (to be displayed in perf results)
                string[] x64TargetPlatform = new string[1] { 
                    string.Join(".", new object[] { 
                        x64Target.MachineSpecs.GetMachineName(), 
                        // Replace multiple space, with a single space
                        System.Text.RegularExpressions.Regex.Replace(x64Target.MachineSpecs.Processor.Name, @"\s+", " "),
                        x64Target.MachineSpecs.Processor.NumberOfCores,
                        x64Target.MachineSpecs.Memory.Capacity, 
                        System.Text.RegularExpressions.Regex.Replace(x64Target.MachineSpecs.Graphics.Name, @"\s+", " "),
                        x64Target.MachineSpecs.Graphics.Memory, 
                        x64Target.MachineSpecs.Graphics.Driver } ) };
                DBPlatformPCLookup.CreateAndCacheDBColumnHeaders(sqlConnection, Log, x64TargetPlatform);
                // Adding 64 turns the PC lookup ID into a letter: ID 1 gives 'A' (65), ID 2 gives
                // 'B'. An ID of 27 or more goes past 'Z', for example 27 gives '['.
                int hashIndex = DBPlatformPCLookup.LookUpValue(x64TargetPlatform[0], Log) + 64;
                string pcPlatformName = String.Format("{0}_{1}", LORVIVIO.Platform.PlatformUtils.PlatformToRagebuilderPlatform(LORVIVIO.Platform.Platform.Win64), (Char)hashIndex);
                // Fills the slot the sizing left free, at the index where the Win64-skipping loop
                // stopped.
                allPlatforms[index] = pcPlatformName;
                platformName = pcPlatformName;
            }

            // The platform lookup receives every non-Win64 platform name, plus the PC-specific
            // name for x64 targets.
            DBPlatformLookup.CreateAndCacheDBColumnHeaders(sqlConnection, Log, allPlatforms);
            return platformName;
        }

        protected void CreateLocationLookupTable(SqlConnection sqlConnection, IEnumerable<string> locationNames)
        {
            // locationNames must actually be an IList<string>, because this cast's Count sizes the
            // array below.
            IList<string> box = locationNames as IList<string>;
            if (!(DBLocationLookup.Exists(sqlConnection, Log)))
            {
                DBLocationLookup.CreateTable(sqlConnection, Log);
            }
            string[] allLocations = new string[box.Count];
            int index = 0;
            foreach (string locName in locationNames)
            {
                allLocations[index] = locName;
                index++;

            }
            // Every known location is cached, not only the current one, so DumpToDB can resolve
            // locationName afterwards.
            DBLocationLookup.CreateAndCacheDBColumnHeaders(sqlConnection, Log, allLocations);
        }

        public override void DumpDBColumnHeaders(SqlConnection sqlConnection)
        {
            string locationStr = String.Join(",", new string[] { "Location", "Date", "CL", "BuildVersion", "FPS", "MSpFrame", "exeSize", "" });
        }

        public override void Set(float theNum)
        {
            // One number is written to every field. CL is rounded by Convert.ToInt32 (2.5 becomes
            // 2, 3.5 becomes 4). Convert.ToUInt64 throws OverflowException for values that round
            // below zero, such as -1.0f.
            PerfResults.Set(theNum);
            CL = Convert.ToInt32(theNum);
            VirtualSlosh = PhysicalSlosh = ExeSize = Convert.ToUInt64(theNum);
            Crashed = false;
            TestComplete = false;
        }

        public void Dump(IUniversalLog log)
        {
            // Logs the headline figures first, then each child in the same order the CSV uses.
            log.MessageCtx(LOG_CTX, "CL{0} FPS:{1} MSpFrame:{2} exe:{3} KB virtSlosh:{4} KB physSlosh:{5} KB", CL, PerfResults.FPS.Average.Value, PerfResults.MSPFrame.Average.Value, ExeSize, VirtualSlosh, PhysicalSlosh);
            foreach (MemoryHeap heap in MemoryHeaps)
            {
                heap.Dump(log);
            }
            foreach (MemoryBucket bucket in MemoryBuckets)
            {
                bucket.Dump(log);
            }
            foreach (StreamingModule module in StreamingModules)
            {
                module.Dump(log);
            }
            foreach (TimeBar bar in TimeBars)
            {
                bar.Dump(log);
            }
        }
        #endregion
    }
}
