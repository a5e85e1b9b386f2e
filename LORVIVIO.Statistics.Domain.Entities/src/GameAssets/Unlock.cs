using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// Something a player unlocks on reaching a rank.
    /// </summary>
    public class Unlock : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="Unlock"/> class.
        /// </summary>
        public Unlock()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The name of what is unlocked; one name may be stored once per unlock type.
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// The rank at which it unlocks.
        /// </summary>
        public virtual uint Rank { get; set; }

        /// <summary>
        /// The kind of thing that is unlocked.
        /// </summary>
        public virtual EnumReference<UnlockType> UnlockType { get; set; }
        #endregion // Properties
    } // Unlock
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
