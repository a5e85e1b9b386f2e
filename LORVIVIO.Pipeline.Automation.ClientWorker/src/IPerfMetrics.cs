/*
 * Abstract base for performance-metric records: it holds a run's crash and completion flags, build
 * version, CL, platform and log, and leaves CSV output, database output and value setting to
 * subclasses.
 */
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Platform;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    abstract class IPerfMetrics
    {
        public bool Crashed;
        public bool TestComplete;
        public string BuildVersion;
        public int CL;
        public LORVIVIO.Platform.Platform Platform;
        public IUniversalLog Log;

        /// <summary>
        /// Only the log is set here; the other fields keep their defaults (false, null, 0) until a
        /// caller assigns them.
        /// </summary>
        public IPerfMetrics(IUniversalLog log)
        {
            Log = log;
        }

        public abstract void DumpHeaderToCSV(System.IO.StreamWriter fileStream);
       
        public abstract void DumpToCSV(string locationName, StreamWriter fileStream);
        
        public abstract string DumpToDB(IEnumerable<String> locationNames, String locationName, ISmoketestTarget target);

        public abstract void DumpDBColumnHeaders(SqlConnection sqlConnection);

        /// <summary>
        /// Each subclass decides how an incoming float is stored.
        /// </summary>
        public abstract void Set(float theNum);
    }
}
