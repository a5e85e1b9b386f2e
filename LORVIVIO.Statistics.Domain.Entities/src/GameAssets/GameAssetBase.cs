/*
 * Abstract root of game assets, derived from DomainEntityBase and declaring IGameAsset, holding a
 * modification time, a name and an identifier. GameAssetBase<T> and FriendlyGameAssetBase build on
 * it, and every asset class here except the archetypes derives from one of these three. ModifiedOn
 * is a non-nullable DateTime, so it reads as DateTime.MinValue until it is assigned.
 */
namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    #region Namespace Imports
    #endregion // Namespace Imports
    
    /// <summary>
    /// 
    /// </summary>
    public abstract class GameAssetBase : DomainEntityBase, IGameAsset
    {
        #region Constructor(s)
        /// <summary>
        /// Protected default constructor
        /// </summary>
        protected GameAssetBase()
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
