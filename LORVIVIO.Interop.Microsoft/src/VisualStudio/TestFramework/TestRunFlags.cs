/*
 * Bit flags for test-run options, combined with bitwise OR; None sets no bits.
 */
namespace LORVIVIO.Interop.Microsoft.VisualStudio.TestFramework
{
    public enum TestRunFlags
    {
        None = 0,

        Parallel = (1 << 0),

        CodeCoverage = (1 << 1),

        Isolate = (1 << 2)
    }

} // LORVIVIO.Interop.Microsoft.VisualStudio.TestFramework
