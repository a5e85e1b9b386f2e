using GeoAPI.Geometries;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// A car generator of a map section.
    /// </summary>
    public class CarGenStat : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public CarGenStat()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The map section stat the car generator belongs to.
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

        public virtual IPoint Position
        {
            get;
            set;
        }

        public virtual bool IsPolice
        {
            get;
            set;
        }

        public virtual bool IsFire
        {
            get;
            set;
        }
        #endregion // Properties
    } // CarGenStat
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
