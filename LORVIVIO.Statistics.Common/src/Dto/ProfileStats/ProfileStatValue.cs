/*
 * Pairs a stat name with its value, both kept as strings, and is the base that the aggregated
 * value extends with a gamer count.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Report;

namespace LORVIVIO.Statistics.Common.Dto.ProfileStats
{
    [Serializable]
    [DataContract(IsReference=true)]
    [ReportType]
    public class ProfileStatValue
    {
        #region Properties
        /// <summary>
        /// The wire keys come from these DataMember names, so renaming a property leaves the
        /// serialised form unchanged.
        /// </summary>
        [DataMember(Name="statName")]
        public string StatName { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
        #endregion // Properties
        #region Constructor(s)
        public ProfileStatValue()
        {
        }

        public ProfileStatValue(string statName, string value)
        {
            StatName = statName;
            Value = value;
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.Statistics.Common.Dto.ProfileStats namespace
