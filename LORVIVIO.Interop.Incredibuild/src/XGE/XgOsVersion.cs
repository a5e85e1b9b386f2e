using LORVIVIO.Interop.Incredibuild.Attributes;
using LORVIVIO.Interop.Incredibuild;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// OS Version.
    /// </summary>
    public enum XgOsVersion
    {
        /// <summary>
        /// No version.
        /// </summary>
        None,

        /// <summary>
        /// Windows XP.
        /// </summary>
        [XgConsoleParameter("XP")]
        WindowsXp,

        /// <summary>
        /// Windows Vista.
        /// </summary>
        [XgConsoleParameter("Vista")]
        WindowsVista,

        /// <summary>
        /// Windows 7.
        /// </summary>
        [XgConsoleParameter("7")]
        Windows7,

        /// <summary>
        /// Windows 8.
        /// </summary>
        [XgConsoleParameter("8")]
        Windows8,

        /// <summary>
        /// Windows 8.1
        /// </summary>
        [XgConsoleParameter("8.1")]
        Windows8P1,

        /// <summary>
        /// Windows 10
        /// </summary>
        [XgConsoleParameter("10")]
        Windows10,

        /// <summary>
        /// Windows 2003 Server.
        /// </summary>
        [XgConsoleParameter("2003")]
        Windows2003Server,

        /// <summary>
        /// Windows 2008 Server.
        /// </summary>
        [XgConsoleParameter("2008")]
        Windows2008Server
    }

} // LORVIVIO.Interop.Incredibuild.XGE namespace
