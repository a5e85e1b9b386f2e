/*
 * Generic game asset base that adds Update(dto), which copies shared fields from a DTO derived
 * from GameAssetDtoBase. Subclasses such as Character and Level override it and call it first.
 */
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    #region Namespace Imports
    #endregion // Namespace Imports
    
    /// <summary>
    /// 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class GameAssetBase<T> : GameAssetBase
        where T : GameAssetDtoBase 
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

        /// <summary>
        /// Copies only Name and Identifier. ModifiedOn is left as it was, and null strings are
        /// copied as null.
        /// </summary>
        public virtual void Update(T dto)
        {
            this.Name = dto.Name;
            this.Identifier = dto.Identifier;
        }
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
