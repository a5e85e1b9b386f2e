namespace LORVIVIO.TechArt.Interfaces
{
    /// <summary>
    /// Interface that adds a method for providing a shallow copy of an object.
    /// </summary>
    public interface IShallowCopyable<out T>
    {
        /// <summary>
        /// Gets a shallow copy of this instance.
        /// </summary>
        /// <returns>Shallow copy of this instance.</returns>
        T ShallowCopy();
    }
}
