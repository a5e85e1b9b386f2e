// Stand-in for the native rage engine start-up (cRage) and PSO files (psoFile and the RageInternal helpers of
// the C++/CLI assembly LORVIVIO.ManagedRage). PSO data is the engine's own; the stand-in holds none.
using System;

// Each native struct's slot (m_Object) is written through pointers by NativeHandle, never by assignment.
#pragma warning disable 0649

namespace rage
{
    public struct psoFile { internal IntPtr m_Object; }
}

/// <summary>Engine start-up; the stand-in has nothing to start.</summary>
public static class cRage
{
    public static void Init()
    {
    }
}

public static unsafe class RageInternal
{
    /// <summary>Writes the PSO file; the stand-in holds no PSO data, so nothing is written and the result is false.</summary>
    public static bool mPsoFileSave(rage.psoFile* file, sbyte* filename)
    {
        return false;
    }

    public static void mPsoFileShutdown(rage.psoFile* file)
    {
    }

    public static void mPsoFileDestroy(rage.psoFile* file)
    {
    }
}
