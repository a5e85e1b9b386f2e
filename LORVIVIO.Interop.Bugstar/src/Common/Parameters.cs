/*
 * Holds one assembly-internal string constant, DoNotEmail, for shared use.
 */
using LORVIVIO.Configuration;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Authentication;

namespace LORVIVIO.Interop.Bugstar.Common
{
    internal static class Parameters
    {
        internal const string DoNotEmail = "doNotMail";
    }
}
