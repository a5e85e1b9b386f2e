namespace LORVIVIO.Pipeline.Services.AssetProcessor
{
    /// <summary>
    /// Asset Processor operation enumeration; the names are the "name" attribute values of the
    /// AssetProcessorConfig "Operation" elements.
    /// </summary>
    public enum Operation
    {
        CopyAsset,
        DrawableMerge,
        Rename,
        Merge,
        NewEntry,
        RemoveFile,
        MaterialPresetConversion,
        ModulariseSkeleton
    }

} // LORVIVIO.Pipeline.Services.AssetProcessor namespace
