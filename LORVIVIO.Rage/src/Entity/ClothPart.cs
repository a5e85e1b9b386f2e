/*
 * Wraps a single ClothGroup and forwards ASCII loading and saving to it, so a cloth part reads and
 * writes exactly the group's own block. Both methods report success whatever the group returns.
 */
using LORVIVIO.ManagedRage;
using LORVIVIO.ManagedRage.File;

namespace LORVIVIO.Rage.Entity
{
    /// <summary>
    /// 
    /// </summary>
    public class ClothPart : EntityBase
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        private ClothGroup ClothGroup { get; set; }
        #endregion Properties

        #region Constructor(s)
        public ClothPart()
        {
            // Each part owns its group from construction, so SaveAscii can write the group's
            // default empty LODs even if nothing was loaded.
            this.ClothGroup = new ClothGroup();
        }
        #endregion Constructor(s)

        #region Controller Methods
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            bool success = true;
            this.ClothGroup.LoadAscii(tokenizer);
            return (success);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tokenizer"></param>
        /// <returns></returns>
        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            bool success = true;
            this.ClothGroup.SaveAscii(tokenizer);
            return (success);
        }
        #endregion Controller Methods
    } // End Class -- ClothPart
} // End Namespace -- LORVIVIO.Rage.Entity
