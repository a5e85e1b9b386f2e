/*
 * Serializable data contract pairing a breakdown name with a list of items held by their common
 * base type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [Serializable]
    [DataContract]
    public class FreemodeMatchTypeBreakdown
    {
        [DataMember]
        public string BreakdownName { get; set; }
        [DataMember]
        public List<FreemodeMatchTypeBreakdownItemBase> Items { get; set; }
        public FreemodeMatchTypeBreakdown()
        {
            // Starts Items empty so callers can add without a null check, though data-contract
            // deserialization skips constructors.
            this.Items = new List<FreemodeMatchTypeBreakdownItemBase>();
        }
    }
}
