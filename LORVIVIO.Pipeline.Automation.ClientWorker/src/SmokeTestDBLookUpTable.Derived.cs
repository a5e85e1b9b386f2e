/*
 * Declares nine internal subclasses of SmokeTestDBLookUpTable. Each one only passes its tableName
 * and lookUpColumn arguments unchanged to the base constructor. None adds fields, methods or
 * overrides, so every behavior comes from the base class, and the types differ only in their
 * names.
 */
using System;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// The constructor body is empty, so whatever the base constructor does with a null or empty
    /// table name or look-up column applies here unchanged.
    /// </summary>
    internal class SmokeTestMemoryHeapDBLookUpTable : SmokeTestDBLookUpTable
    {
        public SmokeTestMemoryHeapDBLookUpTable(String tableName, String lookUpColumn)
            : base(tableName, lookUpColumn)
        {   
        }
    } // SmokeTestMemoryHeapDBLookUpTable

    internal class SmokeTestStreamingModuleDBLookUpTable : SmokeTestDBLookUpTable
    {
        public SmokeTestStreamingModuleDBLookUpTable(String tableName, String lookUpColumn)
            : base(tableName, lookUpColumn)
        {
        }
    }// SmokeTestStreamingModuleDBLookUpTable

    internal class SmokeTestMemoryBucketDBLookUpTable : SmokeTestDBLookUpTable
    {
        public SmokeTestMemoryBucketDBLookUpTable(String tableName, String lookUpColumn)
            : base(tableName, lookUpColumn)
        {
        }
    }// SmokeTestMemoryBucketDBLookUpTable

    internal class SmokeTestPerformanceResultsDBLookUpTable : SmokeTestDBLookUpTable
    {
        public SmokeTestPerformanceResultsDBLookUpTable(String tableName, String lookUpColumn)
            : base(tableName, lookUpColumn)
        {
        }
    }// SmokeTestPerformanceResultsDBLookUpTable

    /// <summary>
    /// TimeBar and TimeBarSet below are unrelated by inheritance; both derive directly from the
    /// base class.
    /// </summary>
    internal class SmokeTestTimeBarDBLookUpTable : SmokeTestDBLookUpTable
    {
        public SmokeTestTimeBarDBLookUpTable(String tableName, String lookUpColumn)
            : base(tableName, lookUpColumn)
        {
        }
    }// SmokeTestTimeBarDBLookUpTable

	internal class SmokeTestTimeBarSetDBLookUpTable : SmokeTestDBLookUpTable
	{
		public SmokeTestTimeBarSetDBLookUpTable(String tableName, String lookUpColumn)
			: base(tableName, lookUpColumn)
		{
		}
	}// SmokeTestTimeBarSetDBLookUpTable

    internal class SmokeTestLocationDBLookUpTable : SmokeTestDBLookUpTable
    {
        public SmokeTestLocationDBLookUpTable(String tableName, String lookUpColumn)
            : base(tableName, lookUpColumn)
        {
        }
    }// SmokeTestLocationDBLookUpTable


    internal class SmokeTestPlatformDBLookUpTable : SmokeTestDBLookUpTable
    {
        public SmokeTestPlatformDBLookUpTable(String tableName, String lookUpColumn)
            : base(tableName, lookUpColumn)
        {
        }
    }// SmokeTestPlatformDBLookUpTable

    /// <summary>
    /// PlatformPC does not derive from the Platform table above; both inherit straight from
    /// SmokeTestDBLookUpTable. A type check such as "is SmokeTestPlatformDBLookUpTable" is
    /// therefore false for a PlatformPC instance.
    /// </summary>
    internal class SmokeTestPlatformPCDBLookUpTable : SmokeTestDBLookUpTable
    {
        public SmokeTestPlatformPCDBLookUpTable(String tableName, String lookUpColumn)
            : base(tableName, lookUpColumn)
        {
        }
    }// SmokeTestPlatformPCDBLookUpTable
} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs namespace
