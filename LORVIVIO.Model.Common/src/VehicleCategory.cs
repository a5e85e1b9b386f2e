namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// The kind of a vehicle.
    /// </summary>
    public enum VehicleCategory
    {
        None,
        Car,
        Plane,
        Boat,
    } // VehicleCategory
} // LORVIVIO.Model.Common namespace
