using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// WM_NCHITTEST results; values are the native HT* constants, some also under short names.
    /// </summary>
    public enum NcHitTestResult
    {
        HTCLIENT = 1,
        HTCAPTION = 2,
        Client = HTCLIENT,
        Caption = HTCAPTION
    } // NcHitTestResult
} // LORVIVIO.Interop.Microsoft.Windows namespace
