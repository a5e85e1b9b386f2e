/*
 * Records one average FPS per build or changelist context and keeps a standard deviation across
 * all recorded averages, which the CalculateStdDev extension recomputes after every AddResult.
 */
using System;
using System.Linq;
using LORVIVIO.Base.Extensions;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures.Historical
{
    [DataContract]
    public class HistoricalFpsResults
    {
        #region Properties
        [DataMember]
        public IDictionary<object, float> AverageFps { get; private set; }

        [DataMember]
        public double StandardDeviation { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public HistoricalFpsResults()
        {
            this.AverageFps = new SortedDictionary<object, float>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <param name="context">Either build identifier (string) or changelist (uint).</param>
        public void AddResult(Object context, FpsResult result)
        {
            // Add throws if the context is already present. The sorted keys must be comparable
            // with each other, so one instance should hold only strings or only uints.
            this.AverageFps.Add(context, result.Average);
            this.StandardDeviation = this.AverageFps.Select(item => item.Value).CalculateStdDev();
        }
        #endregion // Controller Methods
    } // HistoricalFpsResults
} // LORVIVIO.Model.Statistics.Captures.Historical namespace
