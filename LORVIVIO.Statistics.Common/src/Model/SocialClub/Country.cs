using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.SocialClub
{
    /// <summary>
    /// A country that Social Club users live in.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Country
    {
        #region Properties
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Country code (e.g. "GB").
        /// </summary>
        [DataMember]
        public String Code { get; set; }
        #endregion // Properties
    } // Country
} // LORVIVIO.Statistics.Common.Model.SocialClub namespace
