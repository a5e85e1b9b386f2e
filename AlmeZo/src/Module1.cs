// Stand-in for the native shim of the C++/CLI assembly (its global functions, which the decompiler gathers in
// Module1): only DebugWrite, which the wrapper calls.
#define DEBUG
using System;
using System.Diagnostics;

/// <summary>
/// Global functions of the native side of the assembly.
/// </summary>
internal static class Module1
{
    /// <summary>
    /// Writes one line to the debug output, as the native side's debug print does.
    /// </summary>
    internal static void DebugWrite(String message)
    {
        Debug.WriteLine(message);
    }
}
