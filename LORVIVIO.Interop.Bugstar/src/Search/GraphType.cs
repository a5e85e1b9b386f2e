/*
 * Four chart kinds numbered from 0, with Pie as the default.
 */
namespace LORVIVIO.Interop.Bugstar.Search
{

    public enum GraphType
    {
        Pie,
        Bar,
        Column,
        DataScreen
    }
} // LORVIVIO.Interop.Bugstar.Search namespace
