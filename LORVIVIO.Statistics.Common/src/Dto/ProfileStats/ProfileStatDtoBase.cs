namespace LORVIVIO.Statistics.Common.Dto.ProfileStats
{
    using System;
    using System.Runtime.Serialization;
    using LORVIVIO.Statistics.Common.Dto.Enums;

    /// <summary>
    /// Abstract base for profile stat DTOs; it adds nothing to EntityDtoBase beyond its data
    /// contract.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class ProfileStatDtoBase : EntityDtoBase
    {
        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="ProfileStatDtoBase"/> class.
        /// </summary>
        protected ProfileStatDtoBase()
            : base()
        {
        }

        #endregion // Constructor
    } // ProfileStatDtoBase
} // LORVIVIO.Statistics.Common.Dto.ProfileStats
