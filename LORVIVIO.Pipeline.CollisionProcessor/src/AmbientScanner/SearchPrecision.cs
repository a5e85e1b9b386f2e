namespace LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner
{
    /// <summary>
    /// Precision enumeration used for searching bounds.
    /// </summary>
    public enum SearchPrecision
    {
        /// <summary>
        /// The explicit values keep the numbers fixed if members are reordered.
        /// </summary>
        PRECISION_ACCURATE = 0,
        PRECISION_AVERAGE = 1
    }

} // LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner
