using System;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// A telemetry stat DTO that names the weapon it is about.
    /// </summary>
    public interface IHasWeaponIdentifier
    {
        #region Properties
        String WeaponIdentifier { get; set; }
        #endregion // Properties
    } // IHasWeaponIdentifier
} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw namespace
