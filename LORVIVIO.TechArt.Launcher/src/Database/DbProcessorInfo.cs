/*
 * Holds one processor's details. Clock speed and core count are cast to unsigned 32-bit values
 * when it is filled.
 */
namespace LORVIVIO.TechArt.Launcher.Database
{
    public class DbProcessorInfo
    {
        #region Properties
        public uint ClockSpeed { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public uint NumCores { get; set; }
        #endregion
    }

} // End of namespace
