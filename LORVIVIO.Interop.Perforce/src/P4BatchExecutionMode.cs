/*
 * Batch error handling choice: Default equals StopOnError (0), and DisposeDefault equals
 * ContinueOnError (1).
 */
namespace LORVIVIO.Interop.Perforce
{
    public enum P4BatchExecutionMode
    {
        StopOnError = 0,
        DisposeDefault = 1,
        ContinueOnError = 1,
        Default = 0,
    } // P4BatchExecutionMode
} // LORVIVIO.Interop.Perforce
