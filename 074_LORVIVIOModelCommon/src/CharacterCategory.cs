namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// The group a character's model belongs to.
    /// </summary>
    public enum CharacterCategory
    {
        /// <summary>Peds built from components.</summary>
        ComponentPeds,
        /// <summary>Streamed peds.</summary>
        StreamedPeds,
        /// <summary>Peds used in cutscenes.</summary>
        CutscenePeds,
    } // CharacterCategory
} // LORVIVIO.Model.Common namespace
