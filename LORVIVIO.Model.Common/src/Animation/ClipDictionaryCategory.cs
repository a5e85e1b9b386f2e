namespace LORVIVIO.Model.Common.Animation
{
    /// <summary>
    /// The use a clip dictionary is built for.
    /// </summary>
    public enum ClipDictionaryCategory
    {
        /// <summary>Generic clips.</summary>
        GENERIC,
        /// <summary>In-game clips.</summary>
        GAME,
        /// <summary>Cutscene clips.</summary>
        CUTSCENE,
        /// <summary>Scenario clips.</summary>
        SCENARIO,
    } // ClipDictionaryCategory
} // LORVIVIO.Model.Common.Animation namespace
