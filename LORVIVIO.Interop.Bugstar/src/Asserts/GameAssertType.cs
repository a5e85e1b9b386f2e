/*
 * Two-value enum where Runtime is 0 and Tools is 1.
 */
namespace LORVIVIO.Interop.Bugstar.Asserts
{

    public enum GameAssertType
    {
        Runtime, Tools
    }
} // LORVIVIO.Interop.Bugstar.Asserts namespace
