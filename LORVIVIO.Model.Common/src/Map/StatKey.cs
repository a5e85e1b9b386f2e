namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// Encapsulate a statistic key definition; e.g. texture, lightmap, collision.
    /// </summary>
    public class StatKey : System.IEquatable<StatKey>
    {
        #region Properties
        /// <summary>
        /// Statistic group enumeration value.
        /// </summary>
        public StatGroup Group { get; private set; }

        /// <summary>
        /// Statistic LOD level enumeration value.
        /// </summary>
        public StatLodLevel LodLevel { get; private set; }

        /// <summary>
        /// Statistic entity type enumeration value.
        /// </summary>
        public StatEntityType EntityType { get; private set; }

        /// <summary>
        /// Whether or not this statistic includes collectives of statistics.
        /// </summary>
        public bool IncludesPropGroup { get; private set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// The prop-group flag defaults to false, so keys built without it are not equal to keys
        /// that set it.
        /// </summary>
        public StatKey(StatGroup group, StatLodLevel lodLevel,
            StatEntityType entityType, bool includesPropGroup = false)
        {
            this.Group = group;
            this.LodLevel = lodLevel;
            this.EntityType = entityType;
            this.IncludesPropGroup = includesPropGroup;
        }
        #endregion // Constructor

        #region Operators
        public override string ToString()
        {
            // Produces, for example, "(Texture,Hd,Archetype)", with ",IncludesPropGroup" appended
            // only when that flag is true.
            return (string.Format("({0},{1},{2}{3})", this.Group, this.LodLevel, 
                this.EntityType, this.IncludesPropGroup?",IncludesPropGroup":""));
        }
        #endregion // Operators

        #region Object Override Methods
        /// <summary>
        /// Determines whether the specified System.Object, is equal to this instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            // When obj is null this defers to the reference comparison in object.Equals, which
            // returns false.
            if (null == obj)
                return (base.Equals(obj));

            return (obj is StatKey) && (this.Equals(obj as StatKey));
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR keeps equal keys hashing the same, but distinct keys with matching components
            // can collide.
            return (this.Group.GetHashCode() ^ this.LodLevel.GetHashCode() ^
                this.EntityType.GetHashCode() ^ this.IncludesPropGroup.GetHashCode());
        }
        #endregion // Object Override Methods

        #region IEquatable<StatKey> Interface Method Implementations
        public bool Equals(StatKey other)
        {
            if (null == other)
                return (false);

            // All four fields must match; this stays consistent with GetHashCode, which combines
            // the same fields.
            return ((this.Group == other.Group) && (this.LodLevel == other.LodLevel) &&
                (this.EntityType == other.EntityType) && (this.IncludesPropGroup == other.IncludesPropGroup));
        }
        #endregion // IEquatable<StatKey> Interface Method Implementations
    } // StatKey
}
