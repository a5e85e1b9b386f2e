/*
 * Holds a minimum, maximum, average and standard deviation as four DBFloatData values and writes
 * them to a log on one line; the abstract IDBTables only carries one run table and one lookup
 * table reference for subclasses to share.
 */
using System.Data.SqlClient;

using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    class MeasuredResult
    {
        #region properties
        /// <summary>
        /// Each statistic gets its own name and the same "FloatMetric" second argument; Dump reads
        /// the Value of each in average, min, max, std order.
        /// </summary>
        public DBFloatData Min = new DBFloatData("Min", "FloatMetric");
        public DBFloatData Max = new DBFloatData("Max", "FloatMetric");
        public DBFloatData Average = new DBFloatData("Average", "FloatMetric");
        public DBFloatData Std = new DBFloatData("Std", "FloatMetric");

        protected static readonly string LOG_CTX = "Measured Result";
        #endregion

        #region Constructor(s)
        public MeasuredResult()
        {
        }
        #endregion
        #region Controller Methods

        public void Dump(IUniversalLog log)
        {
            log.MessageCtx(LOG_CTX, "MeasuredResult Ave:{0} Min:{1} Max:{2} Std:{3}", Average.Value, Min.Value, Max.Value, Std.Value);
        }
        #endregion
    }

    abstract class IDBTables
    {
        public SmokeTestDBTable DBTable;
        public SmokeTestDBLookUpTable DBLookUpTable;
        #region Controller Methods
        protected IDBTables()
        {
        }
        #endregion
        
        protected static readonly string LOG_CTX = "IDBTables";
    }
}
