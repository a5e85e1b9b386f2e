namespace LORVIVIO.TechArt.Interfaces
{
    /// <summary>
    /// Interface that adds a method for providing a deep copy of an object.
    /// </summary>
    public interface IDeepCopyable<out T>
    {
        /// <summary>
        /// Gets a deep copy of this instance.
        /// </summary>
        /// <returns>Deep copy of this instance.</returns>
        T DeepCopy();
    }
}
