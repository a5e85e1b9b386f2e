namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// An attribute of a map section's container.
    /// </summary>
    public class MapSectionAttributeStat : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public MapSectionAttributeStat()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MapSectionAttributeStat(MapSectionStat mapSectionStat, string name, string type, string value)
        {
            this.MapSectionStat = mapSectionStat;
            this.Name = name;
            this.Type = type;
            this.Value = value;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The map section stat the attribute belongs to.
        /// </summary>
        public virtual MapSectionStat MapSectionStat
        {
            get;
            set;
        }

        public virtual string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the value's runtime type.
        /// </summary>
        public virtual string Type
        {
            get;
            set;
        }

        /// <summary>
        /// The value as text.
        /// </summary>
        public virtual string Value
        {
            get;
            set;
        }
        #endregion // Properties
    } // MapSectionAttributeStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
