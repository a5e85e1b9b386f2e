/*
 * Adds user-generated content details to the match base: identifier, description, creator
 * platform, creation date, rating, category and a published flag. A set-only surrogate derives the
 * published flag from a nullable date.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    public abstract class FreemodeUGCMatchBase : FreemodeMatchStatBase
    {
        #region Properties

        [DataMember]
        public string UGCIdentifier
        {
            get;
            set;
        }

        [DataMember]
        public string Description
        {
            get;
            set;
        }

        [DataMember]
        public TELLAVOPlatform? CreatorPlatform
        {
            get;
            set;
        }

        [DataMember]
        public DateTime CreatedDate
        {
            get;
            set;
        }

        [DataMember]
        public float AverageRating
        {
            get;
            set;
        }

        [DataMember]
        public FreemodeMissionCategory Category
        {
            get;
            set;
        }

        [DataMember]
        public bool IsPublished
        {
            get;
            set;
        }

        /// <summary>
        /// Only whether a date is present is kept. Any date sets IsPublished to true, null sets it
        /// to false, and the date itself is discarded.
        /// </summary>
        public DateTime? PublishedSurrogate
        {
            set
            {
                this.IsPublished = value.HasValue;
            }
        }

        #endregion // Properties
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
