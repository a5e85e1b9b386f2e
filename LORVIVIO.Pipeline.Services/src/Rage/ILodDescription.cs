using System;
using System.Collections.Generic;
using LORVIVIO.Rage.Entity;

namespace LORVIVIO.Pipeline.Services.Rage
{
    /// <summary>
    /// Game mode a LOD description applies to.
    /// </summary>
    public enum Mode
    {
        Default,
        Multiplayer
    }

    /// <summary>
    /// Detail split a LOD description applies to.
    /// </summary>
    public enum Split
    {
        Default,
        High
    }

    /// <summary>
    /// One LOD layout per platform, mode and split, mapping each detail level to its source
    /// subfolder.
    /// </summary>
    public interface ILodDescription
    {
        String Platform { get; set; }

        Mode ModeN { get; set; }

        Split Split { get; set; }

        IDictionary<LodLevel, String> LodLevels { get; set; }

        String GetDataSubDirectoryWithSplit();

        String GetDataSubDirectory();

        String GetDataLocation(String rootPath);

        String GetShortDataLocation(String rootPath);
    }
} // LORVIVIO.Pipeline.Services.Rage namespace
