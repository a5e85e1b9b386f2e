namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// Number of collision polygons with one set of collision flags, of the stat that owns it.
    /// </summary>
    public class CollisionPolyStat<T> : DomainEntityBase
        where T : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public CollisionPolyStat()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CollisionPolyStat(T owner, uint collisionFlags, uint polygonCount)
        {
            this.ReferencedStat = owner;
            this.CollisionFlags = collisionFlags;
            this.PolygonCount = polygonCount;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The stat the count belongs to.
        /// </summary>
        public virtual T ReferencedStat
        {
            get;
            set;
        }

        /// <summary>
        /// The collision type flags, as their numeric value.
        /// </summary>
        public virtual uint CollisionFlags
        {
            get;
            set;
        }

        public virtual uint PolygonCount
        {
            get;
            set;
        }

        /// <summary>
        /// The primitive type of the collision, where the count is for one type only.
        /// </summary>
        public virtual EnumReference<LORVIVIO.Model.Common.Map.CollisionPrimitiveType> PrimitiveType
        {
            get;
            set;
        }
        #endregion // Properties
    } // CollisionPolyStat<T>
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
