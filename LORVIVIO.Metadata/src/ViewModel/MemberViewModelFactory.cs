/*
 * Declares a static class named MemberViewModelFactory that has no members.
 */
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.ViewModel
{
    public static class MemberViewModelFactory
    {
    }

} // LORVIVIO.Metadata.ViewModel namespace
