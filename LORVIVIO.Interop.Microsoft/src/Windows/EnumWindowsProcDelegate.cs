using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Delegate describing the callback method that is used for enumerating
    /// windows.
    /// </summary>
    /// <return>
    /// To continue enumeration, the callback function must return TRUE; 
    /// to stop enumeration, it must return FALSE. 
    /// </return>
    public delegate bool EnumWindowsProcDelegate(
        IntPtr window, 
        IntPtr param);

} // LORVIVIO.Interop.Microsoft.Windows namespace
