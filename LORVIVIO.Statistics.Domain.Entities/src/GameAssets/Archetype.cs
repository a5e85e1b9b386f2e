/*
 * Abstract base for archetype assets, giving each a modification time, a name and an identifier,
 * and declaring IHasModifiedInformation. It has the same three properties as GameAssetBase but
 * derives directly from DomainEntityBase, so archetypes have no DTO Update method. ModifiedOn is a
 * non-nullable DateTime and reads as DateTime.MinValue until it is set.
 */
namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    #region Namespace Import(s)
    #endregion // Namespace Import(s)

    /// <summary>
    /// 
    /// </summary>
    public abstract class Archetype : DomainEntityBase, IHasModifiedInformation
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        protected Archetype()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public virtual System.DateTime ModifiedOn
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual string Name
        {
            get;
            set;
        }
        
        /// <summary>
        /// 
        /// </summary>
        public virtual string Identifier
        {
            get;
            set;
        }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
