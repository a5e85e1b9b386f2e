namespace LORVIVIO.Rage.Mesh
{
    /// <summary>
    /// Primitive type; the values are the indices of the names MeshSerialiser writes (POINTS,
    /// LINES, TRIANGLES, TRISTRIP, TRISTRIP2, QUADS, POLYGON).
    /// </summary>
    public enum PrimType
    {
        mshPOINTS,
        mshLINES,
        mshTRIANGLES,
        mshTRISTRIP,
        mshTRISTRIP2,
        mshQUADS,
        mshPOLYGON
    }
} // LORVIVIO.Rage.Mesh namespace
