/*
 * Tracks how one map section's sizes change across builds: each entry of PerBuildStats maps a
 * build identifier string to the AssetStat recorded for that build.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.GameAssets
{
    /// <summary>
    /// The sizes of one map section in each build, by build identifier.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class HistoricalSectionAssetStat
    {
        #region Properties
        [DataMember]
        public String MapSectionName { get; set; }

        [DataMember]
        public IDictionary<String, AssetStat> PerBuildStats { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public HistoricalSectionAssetStat()
        {
            // Starting with an empty dictionary lets callers add builds straight away without a
            // null check; the named constructor chains through this one, so it gets an empty
            // dictionary too.
            this.PerBuildStats = new Dictionary<String, AssetStat>();
        }

        public HistoricalSectionAssetStat(String mapSectionName)
            : this()
        {
            this.MapSectionName = mapSectionName;
        }
        #endregion // Constructor(s)
    } // HistoricalSectionAssetStat
} // LORVIVIO.Statistics.Common.Model.GameAssets namespace
