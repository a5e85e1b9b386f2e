namespace LORVIVIO.ManagedRage
{
    /// <summary>
    /// A structure instance of a PSO file (the file's root instance).
    /// </summary>
    public class MPsoStruct
    {
    }

    /// <summary>
    /// The schema catalog of a PSO file: the descriptions of its structure types.
    /// </summary>
    public class MPsoSchemaCatalog
    {
    }

    /// <summary>
    /// The map from the native structures of a PSO file to their managed instances.
    /// </summary>
    public class MPsoStructureMap
    {
    }
}
