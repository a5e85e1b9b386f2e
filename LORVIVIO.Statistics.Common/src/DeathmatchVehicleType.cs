namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Vehicle type of a vehicle deathmatch, as the number the game sends; a number no member holds maps to Unknown.
    /// </summary>
    public enum DeathmatchVehicleType
    {
        Unknown = -1
    } // DeathmatchVehicleType
} // LORVIVIO.Statistics.Common namespace
