/*
 * Fallback used when no monitor matches; None is an alias of DEFAULTTONULL (0).
 */
namespace LORVIVIO.Interop.Microsoft.Windows
{
    public enum GetMonitorFlag : uint
    {
        DEFAULTTONULL = 0,
        None = DEFAULTTONULL,
        DEFAULTTOPRIMARY = 1,
        DEFAULTTONEAREST = 2
    }
}
