namespace LORVIVIO.Rage.Mesh
{
    /// <summary>
    /// A part of a mesh (material, primitive, vertex or channel) that MeshSerialiser reads and
    /// writes in lists.
    /// </summary>
    public interface IMeshComponent
    {
    }
} // LORVIVIO.Rage.Mesh namespace
