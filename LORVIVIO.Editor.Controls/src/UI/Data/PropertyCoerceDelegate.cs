using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Represents a method that handles the event that the
    /// <see cref="DependencyProperty.CoerceValueCallback"/> method raises.
    /// </summary>
    /// <param name="source">
    /// The object on which the property that is being coerced resides.
    /// </param>
    /// <param name="baseValue">
    /// The incoming value that should be coerced.
    /// </param>
    public delegate T PropertyCoerceDelegate<T>(DependencyObject source, T baseValue);
} // LORVIVIO.Editor.UI.Data {Namespace}
