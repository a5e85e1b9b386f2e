using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry.Debug
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class ClipUsageStat
    {
        #region Properties

        [DataMember]
        public string DictionaryName
        {
            get;
            set;
        }

        /* The client categorizes clips by type as metadata on the dictionaries they belong to.
         * No other disambiguation.
         * We don't *need* to use a seperate type for this stat,
         * but it's present so that in case we choose to merge certain dictionaries of a certain type in the future,
         * assuming we're able to do so, we won't have to change the stat. 
         */  
        [DataMember]
        public LORVIVIO.Model.Common.Animation.ClipDictionaryCategory Category
        {
            get;
            set;
        }

        [DataMember]
        public string ClipName
        {
            get;
            set;
        }

        /// <summary>
        /// Unsigned, so a count can never go negative; it wraps rather than throws on overflow in
        /// unchecked code.
        /// </summary>
        [DataMember]
        public uint TimesPlayed
        {
            get;
            set;
        }

        #endregion
    }
}
