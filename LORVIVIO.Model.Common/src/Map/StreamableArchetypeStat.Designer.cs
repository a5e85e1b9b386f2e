namespace LORVIVIO.Model.Common.Map
{

    /// <summary>
    /// Defines default keys used for commonly serialized archetype values across all
    /// project instances.  The values should never be modified.
    /// </summary>
    public static class StreamableArchetypeStat
    {
        /// <summary>
        /// The level of detail used for the lod distance statistic.
        /// </summary>
        public const string LodDistanceString = "09CF66AA-4398-490C-9F9C-636717A0FF76";

        /// <summary>
        /// The level of detail used for the scene links statistic.
        /// </summary>
        public const string SceneLinksString = "76F2D83B-06C4-40C8-A19A-3175DB718167";

        /// <summary>
        /// The level of detail used for the lod distance statistic.
        /// </summary>
        public static readonly StreamableStat LodDistance = new StreamableStat(LodDistanceString, true);

        /// <summary>
        /// The level of detail used for the scene links statistic.
        /// </summary>
        public static readonly StreamableStat SceneLinks = new StreamableStat(SceneLinksString, true);
    }

} // LORVIVIO.Model.Common.Map namespace
