using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Represents a method that handles the event that the
    /// <see cref="DependencyProperty.PropertyChangedCallback"/> method raises.
    /// </summary>
    /// <param name="source">
    /// The object on which the property changed.
    /// </param>
    /// <param name="oldValue">
    /// The old value that the property had before the change.
    /// </param>
    /// <param name="newValue">
    /// The new value the property has after the change.
    /// </param>
    public delegate void PropertyChangedDelegate<T>(DependencyObject source, T oldValue, T newValue);

    /// <summary>
    /// Represents a method that handles the event that the
    /// <see cref="DependencyProperty.PropertyChangedCallback"/> method raises.
    /// </summary>
    /// <param name="source">
    /// The object on which the property changed.
    /// </param>
    public delegate void PropertyChangedDelegate(DependencyObject source);
} // LORVIVIO.Editor.UI.Data {Namespace}
