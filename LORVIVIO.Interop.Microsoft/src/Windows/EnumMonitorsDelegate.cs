using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <param name="monitor">Handle to the monitor.</param>
    /// <param name="data">
    /// Left-associated userdata parameter forwarded from a call to EnumDisplayMonitors 
    /// </param>
    /// <return>
    /// If the function succeeds, the return value is non-zero.
    /// If the function fails, the return value is zero. 
    /// </return>
    public delegate bool EnumMonitorsDelegate(
        IntPtr monitor, 
        IntPtr dc, 
        ref RECT area, 
        IntPtr data);
}
