using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Hook message procedure.
    /// </summary>
    public delegate IntPtr HookProcDelegate(Int32 code, IntPtr wParam, IntPtr lParam);
}
