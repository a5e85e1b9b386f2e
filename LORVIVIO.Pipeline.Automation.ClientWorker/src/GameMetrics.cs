/*
 * Collects per-location game metrics and writes them to a smoke test database, a CSV file or the
 * log. Each subclass holds its values as DBFloatData or DBBigIntData fields and exposes them
 * through Values, paired with a name prefix; Key joins the prefix and the value's name into the
 * lookup key. Tables are set up by CreateTables, DumpToLookUpDB then gives every key a lookup row,
 * and DumpToDB writes rows per run and location. Each subclass keeps its table objects in static
 * fields, so every instance of one kind shares them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// A named set of metric values the game reports for a location, with its smoke test database
    /// tables: a lookup table naming each value ("&lt;name&gt;&lt;value name&gt;") and a time series table
    /// holding one row per value, run and location.
    /// </summary>
    abstract class GameMetric : IDBTables
    {
        #region Constants
        protected const String FLOAT_COLUMN = "FloatMetric";
        protected const String BIGINT_COLUMN = "BigIntMetric";
        #endregion // Constants

        /// <summary>
        /// Name of the metric set (heap, bucket, module or timebar name).
        /// </summary>
        public String Name;

        /// <summary>
        /// Every subclass passes its own static table pair, so instances of one kind share the same
        /// table objects.
        /// </summary>
        protected GameMetric(SmokeTestDBTable table, SmokeTestDBLookUpTable lookUpTable)
        {
            this.DBTable = table;
            this.DBLookUpTable = lookUpTable;
        }

        /// <summary>
        /// The values with the name their lookup key starts with (DBFloatData or DBBigIntData).
        /// </summary>
        protected abstract IEnumerable<KeyValuePair<String, Object>> Values { get; }

        #region Controller Methods
        /// <summary>
        /// Create the lookup and time series tables when they do not exist.
        /// </summary>
        public bool CreateTables(SqlConnection sqlConnection, IUniversalLog log, SmokeTestDBTable runTable, SmokeTestDBLookUpTable locationLookUp)
        {
            // The lookup table is created first because the time series table declares a foreign
            // key to it. The run table and the location lookup table must already exist for the
            // same reason.
            if (!DBLookUpTable.Exists(sqlConnection, log))
                DBLookUpTable.CreateTable(sqlConnection, log);
            if (!DBTable.Exists(sqlConnection, log))
            {
                IList<String> columns = new List<String>();
                columns.Add("TestRun_ID int NOT NULL");
                columns.Add("Location_ID int NOT NULL");
                // The lookup id column takes its name from the lookup table, e.g. MemoryHeap_ID
                // for memory heaps.
                columns.Add(String.Format("{0} int NOT NULL", DBLookUpTable.LookUpColumn));
                // Both metric columns are nullable because a row fills only the column that
                // matches its value's type.
                columns.Add(String.Format("{0} float NULL", FLOAT_COLUMN));
                columns.Add(String.Format("{0} bigint NULL", BIGINT_COLUMN));
                columns.Add(String.Format("FOREIGN KEY (TestRun_ID) REFERENCES {0} (TestRun_ID)", runTable.TableName));
                columns.Add(String.Format("FOREIGN KEY (Location_ID) REFERENCES {0} ({1})", locationLookUp.TableName, locationLookUp.LookUpColumn));
                columns.Add(String.Format("FOREIGN KEY ({0}) REFERENCES {1} ({0})", DBLookUpTable.LookUpColumn, DBLookUpTable.TableName));
                return (DBTable.CreateTable(sqlConnection, log, columns));
            }
            return (true);
        }

        /// <summary>
        /// Make sure each value's lookup key has a row in the lookup table.
        /// </summary>
        public void DumpToLookUpDB(SqlConnection sqlConnection, IUniversalLog log)
        {
            // Keys are built from the current Values, so they use whatever name fields are set at
            // the time of the call. For example, a heap named Main gives MainUsed, MainFree,
            // MainTotal, MainPeak and MainFrag.
            DBLookUpTable.CreateAndCacheDBColumnHeaders(sqlConnection, log, this.Values.Select(v => Key(v)).ToArray());
        }

        /// <summary>
        /// Insert one time series row per value for the run and location.
        /// </summary>
        public void DumpToDB(SqlConnection sqlConnection, int runID, int locationID, IUniversalLog log)
        {
            // Runs one pass per metric column, and each pass builds a command whose SQL names only
            // that column. A value is inserted in the pass that matches its type and skipped in
            // the other.
            foreach (String column in new String[] { FLOAT_COLUMN, BIGINT_COLUMN })
            {
                // For a memory heap the bigint pass gives INSERT INTO dbo.Perf_MemoryHeap
                // (TestRun_ID, Location_ID, MemoryHeap_ID, BigIntMetric) VALUES (@TestRun_ID,
                // @Location_ID, @MemoryHeap_ID, @BigIntMetric);
                String sql = String.Format("INSERT INTO {0} (TestRun_ID, Location_ID, {1}, {2}) VALUES (@TestRun_ID, @Location_ID, @{1}, @{2});",
                    DBTable.TableName, DBLookUpTable.LookUpColumn, column);
                SqlCommand command = new SqlCommand(sql, sqlConnection);
                command.Parameters.AddWithValue("@TestRun_ID", runID);
                command.Parameters.AddWithValue("@Location_ID", locationID);
                // The lookup id and metric parameters start at 0, and the same command object is
                // passed to InsertRow for every value of the pass.
                command.Parameters.AddWithValue("@" + DBLookUpTable.LookUpColumn, 0);
                command.Parameters.AddWithValue("@" + column, 0);
                foreach (KeyValuePair<String, Object> value in this.Values)
                {
                    // InsertRow receives the prefix (value.Key), not the full key built by Key.
                    if (value.Value is DBFloatData && FLOAT_COLUMN == column)
                        DBLookUpTable.InsertRow(command, log, value.Key, (DBFloatData)value.Value);
                    else if (value.Value is DBBigIntData && BIGINT_COLUMN == column)
                        DBLookUpTable.InsertRow(command, log, value.Key, (DBBigIntData)value.Value);
                }
            }
        }

        /// <summary>
        /// Writes the keys in Values order, each followed by a comma. The header therefore lines up
        /// with the row from DumpToCSV, and several metrics can share one line.
        /// </summary>
        public void DumpHeaderToCSV(StreamWriter fileStream)
        {
            foreach (KeyValuePair<String, Object> value in this.Values)
                fileStream.Write("{0},", Key(value));
        }

        /// <summary>
        /// Uses the same order and trailing comma as DumpHeaderToCSV, so each value falls under its
        /// key.
        /// </summary>
        public void DumpToCSV(StreamWriter fileStream)
        {
            foreach (KeyValuePair<String, Object> value in this.Values)
                fileStream.Write("{0},", ValueOf(value.Value));
        }

        /// <summary>
        /// Logs one line such as "Main: MainUsed:100 MainFree:28 ...", with the key:value pairs
        /// joined by spaces.
        /// </summary>
        public void Dump(IUniversalLog log)
        {
            log.MessageCtx(LOG_CTX, "{0}: {1}", this.Name,
                String.Join(" ", this.Values.Select(v => String.Format("{0}:{1}", Key(v), ValueOf(v.Value)))));
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Any value that is not DBFloatData is cast to DBBigIntData, so a value of another type
        /// throws InvalidCastException. A null prefix leaves just the value's own name.
        /// </summary>
        private static String Key(KeyValuePair<String, Object> value)
        {
            return (value.Key + (value.Value is DBFloatData ? ((DBFloatData)value.Value).Name : ((DBBigIntData)value.Value).Name));
        }

        /// <summary>
        /// Boxes the numeric Value of either data type, with the same cast rule as Key.
        /// </summary>
        private static Object ValueOf(Object value)
        {
            return (value is DBFloatData ? (Object)((DBFloatData)value).Value : ((DBBigIntData)value).Value);
        }
        #endregion // Private Methods
    }

    /// <summary>
    /// Frame rate and frame time the game measured at a location.
    /// </summary>
    class PerformanceResults : GameMetric
    {
        public static readonly SmokeTestDBTable Table = new SmokeTestDBTable("dbo.Perf_Performance");
        public static readonly SmokeTestPerformanceResultsDBLookUpTable LookUpTable = new SmokeTestPerformanceResultsDBLookUpTable("dbo.Performance_Lookup", "Performance_ID");

        /// <summary>
        /// Each measured result contributes its Min, Max, Average and Std values.
        /// </summary>
        public MeasuredResult FPS = new MeasuredResult();
        public MeasuredResult MSPFrame = new MeasuredResult();

        public PerformanceResults()
            : base(Table, LookUpTable)
        {
            // Values uses the fixed prefixes FPS and MSPFrame, so Name appears only in the log
            // line that Dump writes.
            this.Name = "Performance";
        }

        /// <summary>
        /// Set every value to the number.
        /// </summary>
        public void Set(float theNum)
        {
            // Assigns all four statistics of both measures; for example, Set(0) zeroes all eight
            // values.
            foreach (MeasuredResult result in new MeasuredResult[] { FPS, MSPFrame })
                result.Min.Value = result.Max.Value = result.Average.Value = result.Std.Value = theNum;
        }

        protected override IEnumerable<KeyValuePair<String, Object>> Values
        {
            // Gives eight entries: FPS Min, Max, Average and Std, then the same four for MSPFrame.
            get { return (Measured("FPS", FPS).Concat(Measured("MSPFrame", MSPFrame))); }
        }

        /// <summary>
        /// Lazy iterator that yields the four statistics in a fixed order, all with the same
        /// prefix. TimeBar reuses it, so changing the order changes the keys and the CSV column
        /// order for both classes.
        /// </summary>
        internal static IEnumerable<KeyValuePair<String, Object>> Measured(String name, MeasuredResult result)
        {
            foreach (DBFloatData data in new DBFloatData[] { result.Min, result.Max, result.Average, result.Std })
                yield return new KeyValuePair<String, Object>(name, data);
        }
    }

    /// <summary>
    /// Use of one of the game's memory heaps.
    /// </summary>
    class MemoryHeap : GameMetric
    {
        public static readonly SmokeTestDBTable Table = new SmokeTestDBTable("dbo.Perf_MemoryHeap");
        public static readonly SmokeTestMemoryHeapDBLookUpTable LookUpTable = new SmokeTestMemoryHeapDBLookUpTable("dbo.MemoryHeap_Lookup", "MemoryHeap_ID");

        /// <summary>
        /// Idx is not among Values, so this class never writes it to the database, CSV or log.
        /// </summary>
        public int Idx;
        public DBBigIntData Used = new DBBigIntData("Used", BIGINT_COLUMN);
        public DBBigIntData Free = new DBBigIntData("Free", BIGINT_COLUMN);
        public DBBigIntData Total = new DBBigIntData("Total", BIGINT_COLUMN);
        public DBBigIntData Peak = new DBBigIntData("Peak", BIGINT_COLUMN);
        public DBBigIntData Frag = new DBBigIntData("Frag", BIGINT_COLUMN);

        /// <summary>
        /// Name is not set here; until a caller sets it, every key is just the value's name, e.g.
        /// Used.
        /// </summary>
        public MemoryHeap()
            : base(Table, LookUpTable)
        {
        }

        protected override IEnumerable<KeyValuePair<String, Object>> Values
        {
            // A fresh array is built on each read, so every enumeration sees the fields' current
            // objects. The order is Used, Free, Total, Peak, Frag.
            get { return (new DBBigIntData[] { Used, Free, Total, Peak, Frag }.Select(d => new KeyValuePair<String, Object>(Name, d))); }
        }
    }

    /// <summary>
    /// Game and resource memory of one of the game's memory buckets.
    /// </summary>
    class MemoryBucket : GameMetric
    {
        public static readonly SmokeTestDBTable Table = new SmokeTestDBTable("dbo.Perf_MemoryBucket");
        public static readonly SmokeTestMemoryBucketDBLookUpTable LookUpTable = new SmokeTestMemoryBucketDBLookUpTable("dbo.MemoryBucket_Lookup", "MemoryBucket_ID");

        public DBBigIntData GameVirt = new DBBigIntData("GameVirt", BIGINT_COLUMN);
        public DBBigIntData GamePhys = new DBBigIntData("GamePhys", BIGINT_COLUMN);
        public DBBigIntData ResVirt = new DBBigIntData("ResVirt", BIGINT_COLUMN);
        public DBBigIntData ResPhys = new DBBigIntData("ResPhys", BIGINT_COLUMN);

        public MemoryBucket()
            : base(Table, LookUpTable)
        {
        }

        protected override IEnumerable<KeyValuePair<String, Object>> Values
        {
            // The order is GameVirt, GamePhys, ResVirt, ResPhys, each prefixed with the bucket's
            // Name.
            get { return (new DBBigIntData[] { GameVirt, GamePhys, ResVirt, ResPhys }.Select(d => new KeyValuePair<String, Object>(Name, d))); }
        }
    }

    /// <summary>
    /// Memory loaded and required by one of the game's streaming modules.
    /// </summary>
    class StreamingModule : GameMetric
    {
        public static readonly SmokeTestDBTable Table = new SmokeTestDBTable("dbo.Perf_StreamingModule");
        public static readonly SmokeTestStreamingModuleDBLookUpTable LookUpTable = new SmokeTestStreamingModuleDBLookUpTable("dbo.StreamingModule_Lookup", "StreamingModule_ID");

        /// <summary>
        /// ID is not among Values, so only Name identifies the module in its keys.
        /// </summary>
        public int ID;
        public DBBigIntData LoadedMemVirt = new DBBigIntData("LoadedMemVirt", BIGINT_COLUMN);
        public DBBigIntData LoadedMemPhys = new DBBigIntData("LoadedMemPhys", BIGINT_COLUMN);
        public DBBigIntData RequiredMemVirt = new DBBigIntData("RequiredMemVirt", BIGINT_COLUMN);
        public DBBigIntData RequiredMemPhys = new DBBigIntData("RequiredMemPhys", BIGINT_COLUMN);

        public StreamingModule()
            : base(Table, LookUpTable)
        {
        }

        protected override IEnumerable<KeyValuePair<String, Object>> Values
        {
            get { return (new DBBigIntData[] { LoadedMemVirt, LoadedMemPhys, RequiredMemVirt, RequiredMemPhys }.Select(d => new KeyValuePair<String, Object>(Name, d))); }
        }
    }

    /// <summary>
    /// CPU time of one of the game's profile timebars (in its timebar set).
    /// </summary>
    class TimeBar : GameMetric
    {
        public static readonly SmokeTestDBTable Table = new SmokeTestDBTable("dbo.Perf_TimeBar");
        public static readonly SmokeTestTimeBarDBLookUpTable LookUpTable = new SmokeTestTimeBarDBLookUpTable("dbo.TimeBar_Lookup", "TimeBar_ID");

        /// <summary>
        /// Joined in front of Name in the key prefix; when it is empty or null, Name is used alone.
        /// </summary>
        public String SetName;
        public MeasuredResult TimeBarValues = new MeasuredResult();

        public TimeBar()
            : base(Table, LookUpTable)
        {
        }

        protected override IEnumerable<KeyValuePair<String, Object>> Values
        {
            // With SetName Main and Name Render the prefix is Main_Render, so each key is
            // Main_Render followed by the DBFloatData's own name. With no SetName the prefix is
            // just Render.
            get { return (PerformanceResults.Measured(String.IsNullOrEmpty(SetName) ? Name : SetName + "_" + Name, TimeBarValues)); }
        }
    }
}
