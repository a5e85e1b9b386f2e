/*
 * Gives each game asset DTO a name, a string identifier and an optional modification time, on top
 * of the entity base.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// DTO base class for a GameAsset
    /// </summary>
    [DataContract]
    public abstract class GameAssetDtoBase : EntityDtoBase
    {
        #region Constructor(s)

        protected GameAssetDtoBase()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Nullable, so it may be left unset.
        /// </summary>
        [DataMember]
        public Nullable<DateTime> ModifiedOn { get; set; }

        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// A string; BuildDto orders builds by this value.
        /// </summary>
        [DataMember]
        public String Identifier { get; set; }
        #endregion
    } // GameAssetDtoBase
}
