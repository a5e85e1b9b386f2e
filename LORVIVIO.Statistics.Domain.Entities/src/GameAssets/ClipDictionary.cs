/*
 * Clip dictionary asset whose only added field is its Category, held as an EnumReference over
 * ClipDictionaryCategory rather than a bare enum. It has no DTO Update, so Category is set
 * directly.
 */
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Animation;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// 
    /// </summary>
    public class ClipDictionary : GameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public ClipDictionary()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public virtual EnumReference<ClipDictionaryCategory> Category
        {
            get;
            set;
        }
        #endregion // Properties
    }
}
