namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// What an archive build does when two inputs give the same archive entry.
    /// </summary>
    public enum DuplicateBehaviour
    {
        /// <summary>The later file replaces the earlier one.</summary>
        Overwrite,
        /// <summary>The later file is left out.</summary>
        Ignore,
        /// <summary>Both files are added.</summary>
        Append,
        /// <summary>The two entries are combined.</summary>
        Combine,
        /// <summary>A duplicate is an error.</summary>
        ThrowError,
        /// <summary>The later file replaces the earlier one.</summary>
        LastFileWins = Overwrite,
        /// <summary>A duplicate stops the archive being made.</summary>
        AbortConstruction = ThrowError,
    }

} // LORVIVIO.Pipeline.Core namespace
