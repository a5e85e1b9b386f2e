/*
 * Holds one graphics card's details. The code that fills it stores Memory in bytes.
 */
using System;

namespace LORVIVIO.TechArt.Launcher.Database
{
    public class DbGraphicsCardInfo
    {
        #region Properties
        public string Driver { get; set; }

        public Int64 Memory { get; set; }

        public string Model { get; set; }
        #endregion
    }

} // End of namespace
