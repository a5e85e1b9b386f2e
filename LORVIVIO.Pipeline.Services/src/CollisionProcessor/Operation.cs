namespace LORVIVIO.Pipeline.Services.CollisionProcessor
{
    /// <summary>
    /// Collision Processor operation enumeration.
    /// </summary>
    public enum Operation
    {
        /// <summary>
        /// Explicit values fix the numeric meaning; a numeric string in the XML parses to the
        /// member with that value.
        /// </summary>
        InvalidOp = -1,
        Png = 0,
        PngHeightmap = 1,
        PngHighRes = 2,
        AmbientScan = 4,
        PngSea = 3
    }

} // LORVIVIO.Pipeline.Services.CollisionProcessor namespace
