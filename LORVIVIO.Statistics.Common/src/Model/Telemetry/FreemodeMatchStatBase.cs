/*
 * Shared base for freemode match statistics: name, creator, start position, time and play totals,
 * gamer counts and total XP. The start position is held as one vector object. The set-only StartX,
 * StartY and StartZ surrogates write single components into it, so data supplied as three separate
 * numbers can fill the serialized vector. The constructor creates that vector, and the surrogates
 * depend on it.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.ManagedRage;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    public abstract class FreemodeMatchStatBase
    {
        #region Properties

        public MatchType MatchType { get; set; } // Not included in the JSON data, re-crafted server side.

        [DataMember]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        public string Creator
        {
            get;
            set;
        }

        [DataMember]
        public Vector3f StartCoordinates
        {
            get;
            set;
        }

        #region Surrogates
        /// <summary>
        /// Writes into the existing vector rather than replacing it. If StartCoordinates were set
        /// to null, each surrogate setter would throw a NullReferenceException.
        /// </summary>
        public float StartX
        {
            set
            {
                this.StartCoordinates.X = value;
            }
        }

        public float StartY
        {
            set
            {
                this.StartCoordinates.Y = value;
            }
        }

        public float StartZ
        {
            set
            {
                this.StartCoordinates.Z = value;
            }
        }
        #endregion

        /// <summary>
        /// The class keeps no relation between the play-time and play-count totals, so each one
        /// must be filled by the caller.
        /// </summary>
        [DataMember]
        public ulong TimeSpentPlaying
        {
            get;
            set;
        }

        [DataMember]
        public ulong TimeSpentPlayingToCompletion
        {
            get;
            set;
        }

        [DataMember]
        public ulong TimesPlayed
        {
            get;
            set;
        }

        [DataMember]
        public ulong TimesPlayedToCompletion
        {
            get;
            set;
        }

        [DataMember]
        public ulong UniqueGamers 
        {
            get;
            set;
        }

        [DataMember]
        public ulong TotalGamers
        {
            get;
            set;
        }

        [DataMember]
        public decimal TotalXP
        {
            get;
            set;
        }

        #endregion // Properties

        public FreemodeMatchStatBase()
        {
            this.StartCoordinates = new Vector3f();
        }
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
