namespace LORVIVIO.Editor.Controls.Converters
{
    using System.Windows;

    /// <summary>
    /// Represents a converter that compares a integer against a target of the same type and
    /// return a boolean value indicating whether they are the same, useful for styling
    /// when an element is in a certain mode.
    /// </summary>
    public class IntComparisonToBooleanConverter : ComparisonToBooleanConverter<int>
    {
    }
}
