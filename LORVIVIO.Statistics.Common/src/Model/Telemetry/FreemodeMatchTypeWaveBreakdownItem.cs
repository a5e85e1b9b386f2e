/*
 * Breakdown row counting how often a survival wave was reached; the row's label comes from a
 * wave-number surrogate.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class FreemodeMatchTypeWaveBreakdownItem : FreemodeMatchTypeBreakdownItemBase
    {
        [DataMember]
        public ulong TimesReached
        {
            get;
            set;
        }

        public int SurvivalWaveSurrogate
        {
            set
            {
                // Code 11 is labelled "Completed", and every other code becomes "Wave N", so 3
                // gives "Wave 3". No range check is made, so zero or negative codes also get wave
                // labels.
                if (value == 11)
                {
                    this.Name = "Completed";
                }
                else
                {
                    this.Name = String.Format("Wave {0}", value);
                }
            }
        }
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
