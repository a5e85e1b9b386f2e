using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// A statistic that a streamable object loads on request, identified by a fixed GUID. The
    /// Streamable*Stat tables hold the known stats; a model property carries the attribute form
    /// ([StreamableStat("GUID")]) to say which stat it holds. Two stats are equal when their keys
    /// are, so instances sent over the wire match the tables.
    /// </summary>
    [DataContract]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class StreamableStat : Attribute, IEquatable<StreamableStat>
    {
        #region Static Member Data
        /// <summary>
        /// The stats the tables define, by key.
        /// </summary>
        private static readonly IDictionary<Guid, StreamableStat> s_knownStats = new Dictionary<Guid, StreamableStat>();
        #endregion // Static Member Data

        #region Properties
        /// <summary>
        /// The stat's identity key.
        /// </summary>
        [DataMember]
        public Guid Guid { get; private set; }

        /// <summary>
        /// Whether the statistics database stores this stat.
        /// </summary>
        [DataMember]
        public bool StoredInDatabase { get; private set; }

        /// <summary>
        /// Whether turning the database form into the DTO form needs more than a property copy.
        /// </summary>
        [DataMember]
        public bool DbToDtoRequiresProcessing { get; private set; }

        /// <summary>
        /// Whether turning the DTO form into the model form needs more than a property copy.
        /// </summary>
        [DataMember]
        public bool DtoToModelRequiresProcessing { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Attribute form: names the stat a property holds.
        /// </summary>
        public StreamableStat(String guid)
        {
            this.Guid = new Guid(guid);
        }

        /// <summary>
        /// A stat that is copied as it is between the database, DTO and model forms.
        /// </summary>
        public StreamableStat(String guid, bool storedInDatabase)
            : this(guid, storedInDatabase, false, false)
        {
        }

        /// <summary>
        /// A stat whose conversions all need processing, or none.
        /// </summary>
        public StreamableStat(String guid, bool storedInDatabase, bool requiresProcessing)
            : this(guid, storedInDatabase, requiresProcessing, requiresProcessing)
        {
        }

        /// <summary>
        /// Defines a stat and adds it to the known stats.
        /// </summary>
        public StreamableStat(String guid, bool storedInDatabase, bool dbToDtoRequiresProcessing, bool dtoToModelRequiresProcessing)
        {
            this.Guid = new Guid(guid);
            this.StoredInDatabase = storedInDatabase;
            this.DbToDtoRequiresProcessing = dbToDtoRequiresProcessing;
            this.DtoToModelRequiresProcessing = dtoToModelRequiresProcessing;
            lock (s_knownStats)
            {
                s_knownStats[this.Guid] = this;
            }
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// The table definition of the stat with the given key, or null when no loaded table
        /// defines it.
        /// </summary>
        internal static StreamableStat GetKnownStat(Guid guid)
        {
            StreamableStat stat;
            lock (s_knownStats)
            {
                s_knownStats.TryGetValue(guid, out stat);
            }
            return stat;
        }
        #endregion // Static Methods

        #region Operators
        public static bool operator ==(StreamableStat left, StreamableStat right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;
            return left.Guid == right.Guid;
        }

        public static bool operator !=(StreamableStat left, StreamableStat right)
        {
            return !(left == right);
        }

        /// <summary>
        /// A stat stands for its guid where a guid is asked for.
        /// </summary>
        public static implicit operator Guid(StreamableStat stat)
        {
            return stat.Guid;
        }
        #endregion // Operators

        #region Object Overrides
        public bool Equals(StreamableStat other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as StreamableStat);
        }

        public override int GetHashCode()
        {
            return this.Guid.GetHashCode();
        }

        public override String ToString()
        {
            return this.Guid.ToString();
        }
        #endregion // Object Overrides
    } // StreamableStat
} // LORVIVIO.Model.Common namespace
