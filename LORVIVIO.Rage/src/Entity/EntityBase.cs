using LORVIVIO.ManagedRage;
using LORVIVIO.ManagedRage.File;

namespace LORVIVIO.Rage.Entity
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class EntityBase : IEntity
    {
        #region Properties
        #endregion Properties

        #region Constructor(s)
        #endregion Constructor(s)

        #region Controller Method(s)
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract bool LoadAscii(AsciiTokenizer tokenizer);

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public abstract bool SaveAscii(AsciiTokenizer tokenizer);
        #endregion Controller Method(s)
    } // End Class -- EntityBase
} // End Namespace -- LORVIVIO.Rage.Entity
