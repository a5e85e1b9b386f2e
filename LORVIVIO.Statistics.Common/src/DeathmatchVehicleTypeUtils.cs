using System;

namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Deathmatch vehicle type helpers.
    /// </summary>
    public static class DeathmatchVehicleTypeUtils
    {
        #region Static Methods
        /// <summary>
        /// Converts the number the game sends to a vehicle type; a number that no type holds
        /// gives Unknown.
        /// </summary>
        public static DeathmatchVehicleType ConvertToDeathmatchVehicleType(int value)
        {
            if (Enum.IsDefined(typeof(DeathmatchVehicleType), value))
            {
                return (DeathmatchVehicleType)value;
            }
            return DeathmatchVehicleType.Unknown;
        }
        #endregion // Static Methods
    } // DeathmatchVehicleTypeUtils
} // LORVIVIO.Statistics.Common namespace
