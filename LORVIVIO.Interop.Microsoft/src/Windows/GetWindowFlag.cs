/*
 * The relation asked for when fetching a related window; GW_HWNDPREV and GW_OWNER alias HWNDPREV
 * and OWNER.
 */
namespace LORVIVIO.Interop.Microsoft.Windows
{
    public enum GetWindowFlag : uint
    {
        CHILD = 5,
        ENABLEDPOPUP = 6,
        HWNDFIRST = 0,
        HWNDLAST = 1,
        HWNDNEXT = 2,
        HWNDPREV = 3,
        OWNER = 4,
        GW_HWNDPREV = HWNDPREV,
        GW_OWNER = OWNER
    }
}
