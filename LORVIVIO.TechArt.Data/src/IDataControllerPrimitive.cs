/*
 * Internal controller contract that reports a primitive's size in bytes, returned as a byte.
 */
namespace LORVIVIO.TechArt.Data
{
    internal interface IDataControllerPrimitive
    {
        byte GetPrimitiveByteSize();
    }
}
