using System.ComponentModel;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// The group a character's model belongs to.
    /// </summary>
    public enum CharacterCategory
    {
        /// <summary>Peds built from components.</summary>
        [Description("componentpeds")]
        ComponentPeds,
        /// <summary>Streamed peds.</summary>
        [Description("streamedpeds")]
        StreamedPeds,
        /// <summary>Peds used in cutscenes.</summary>
        [Description("cutspeds")]
        CutscenePeds,
    } // CharacterCategory
} // LORVIVIO.Model.Common namespace
