using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures.Historical
{
    /// <summary>
    /// Represents an individual KeyValue pair for plotting in a historical graph
    /// and allows to correlate a data point with its build data.
    /// </summary>
    [DataContract]
    [Serializable]
    public class HistoricalResults
    {
        #region Constants
        /// <summary>
        /// Small value; anything less than this is treated as zero.
        /// </summary>
        private const float c_epsilon = 0.0001f;
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Data namespace indexed by build.
        /// </summary>
        [DataMember]
        public IDictionary<object, float> Values { get; private set; }

        /// <summary>
        /// List of standard deviation values, one for each Value.
        /// </summary>
        private IList<double> StandardDeviations { get; set; }

        /// <summary>
        /// Overall standard deviation across all Value entries.
        /// </summary>
        [DataMember]
        public double StandardDeviation { get; set; }

        /// <summary>
        /// Most recent Value.
        /// </summary>
        public float MostRecentValue
        {
            // "Most recent" means last in key order, not last added; 0 when empty.
            get { return this.Values.Values.LastOrDefault(); }
        }

        /// <summary>
        /// Second most recent Value entry.
        /// </summary>
        public float PreviousValue
        {
            get
            {
                if (this.Values.Count > 1)
                    return this.Values.Values.ElementAt(this.Values.Count - 2);
                return 0;
            }
        }

        /// <summary>
        /// Difference between two most recent Value entries.
        /// </summary>
        public float LatestDifference
        {
            get
            {
                float[] results = this.Values.Values.ToArray();
                if (results.Length > 1)
                    return (this.MostRecentValue - this.PreviousValue);
                return 0.0f;
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Values and StandardDeviations are appended together, so their counts stay equal.
        /// </summary>
        public HistoricalResults()
        {
            this.Values = new SortedDictionary<object, float>();
            this.StandardDeviations = new List<double>();
        }
        #endregion // // Constructor(s)

        #region Controller Methods
        /// <param name="context">Either build identifier (string) or changelist (uint).</param>
        public void AddResult(Object context, float value, double std)
        {
            if (!this.Values.ContainsKey(context))
            {
                if (AlmostZero(value))
                    value = 0;
                this.Values.Add(context, value);
                this.StandardDeviations.Add(std);
                // Some values get really really small after many changelists;
                // we need to clamp these small values to prevent y-axis spikes.
                RecalculateStandardDeviation();
            }
        }
        #endregion // Controller Methods
        #region Private Methods
        /// <summary>
        /// Tests whether a value is almost zero, i.e. so small that it
        /// is effectively zero.
        /// </summary>
        private bool AlmostZero(float value)
        {
            return (Math.Abs(value) < c_epsilon);
        }

        /// <summary>
        /// Combines per-entry deviations as the root mean square: deviations 3 and 4 give sqrt((9 +
        /// 16) / 2) ≈ 3.54.
        /// </summary>
        private void RecalculateStandardDeviation()
        {
            if (null != this.StandardDeviations && this.StandardDeviations.Any())
            {
                double total = this.StandardDeviations.Sum(item => (item * item));
                double numOfDevs = this.StandardDeviations.Count;
                double variance = (total / numOfDevs);
                this.StandardDeviation = Math.Sqrt(variance);
            }
            else
            {
                this.StandardDeviation = 0;
            }
        }
        #endregion // Private Methods
    } // HistoricalResults
} // LORVIVIO.Model.Statistics.Captures.Historical namespace
