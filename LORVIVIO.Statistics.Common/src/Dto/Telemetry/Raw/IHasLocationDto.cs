using System;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// A telemetry stat DTO that has a location in the game world.
    /// </summary>
    public interface IHasLocationDto
    {
        #region Properties
        Vector3f Location { get; set; }
        #endregion // Properties
    } // IHasLocationDto
} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw namespace
