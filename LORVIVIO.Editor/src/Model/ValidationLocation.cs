namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Provides a base class for the place a validation message refers to, such as a
    /// <see cref="FileLocation"/>.
    /// </summary>
    public abstract class ValidationLocation
    {
    } // LORVIVIO.Editor.Model.ValidationLocation {Class}
} // LORVIVIO.Editor.Model {Namespace}
