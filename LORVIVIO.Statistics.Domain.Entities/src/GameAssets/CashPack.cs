/*
 * Game asset for a cash pack, holding its in-game amount and an active flag. It derives from the
 * non-generic GameAssetBase, so it has no Update(dto), and callers set InGameAmount and Active
 * directly.
 */
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// 
    /// </summary>
    public class CashPack : GameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public CashPack()
            : base()
        {

        } 
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public virtual uint InGameAmount
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual bool Active
        {
            get;
            set;
        }
        #endregion Properties
    }
}
