/*
 * Names the two formats that the Create methods and IDataObject.Save accept: Metadata and Binary.
 */
namespace LORVIVIO.TechArt.Data
{
    public enum FileFormat
    {
        Metadata,
        Binary
    }
}
