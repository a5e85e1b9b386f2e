namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// Euler orders.
    /// </summary>
    public enum EulerOrder
    {
        /// <summary>
        /// Members keep declaration order, so XYZ is 0 and ZYX is 5; reordering changes stored
        /// values.
        /// </summary>
        XYZ,
        XZY,
        YXZ,
        YZX,
        ZXY,
        ZYX
    }

} // LORVIVIO.Base.Math namespace
