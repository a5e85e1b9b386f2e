using System;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// A telemetry stat DTO that names the vehicle it is about.
    /// </summary>
    public interface IHasVehicleIdentifier
    {
        #region Properties
        String VehicleIdentifier { get; set; }
        #endregion // Properties
    } // IHasVehicleIdentifier
} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw namespace
