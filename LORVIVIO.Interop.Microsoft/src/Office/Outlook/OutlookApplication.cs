using System;

namespace LORVIVIO.Interop.Microsoft.Office.Outlook
{
    /// <summary>
    /// Starts (or attaches to) Outlook through its ProgId and hands out its application object
    /// wrapped in <see cref="IApplication"/>.
    /// </summary>
    public static class OutlookApplication
    {
        #region Constants
        /// <summary>
        /// The ProgId Outlook registers its application object under.
        /// </summary>
        private const String PROG_ID = "Outlook.Application";
        #endregion // Constants

        #region Static Methods
        /// <summary>
        /// Returns true if a program is registered under Outlook's ProgId.
        /// </summary>
        public static bool IsOutlookInstalled()
        {
            return (COMWrapper.FindType(PROG_ID) != null);
        }

        /// <summary>
        /// Makes Outlook's application object; dispose it to let go of Outlook.
        /// </summary>
        /// <exception cref="System.Runtime.InteropServices.COMException">
        /// Outlook is not installed.
        /// </exception>
        public static IApplication Create()
        {
            return ((IApplication)COMWrapper.CreateInstance(PROG_ID, typeof(IApplication)));
        }
        #endregion // Static Methods
    } // LORVIVIO.Interop.Microsoft.Office.Outlook.OutlookApplication {Class}
} // LORVIVIO.Interop.Microsoft.Office.Outlook {Namespace}
