using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Platform
{
    #region Resource Bucket Type
    /// <summary>
    /// 
    /// </summary>
    [Serializable]
    [DataContract]
    public enum ResourceBucketType
    {
        /// <summary>
        /// 
        /// </summary>
        [EnumMember]
        Physical = 0,

        /// <summary>
        /// 
        /// </summary>
        [EnumMember]
        Virtual = 1,
    }
    #endregion // Resource Bucket Type
}
