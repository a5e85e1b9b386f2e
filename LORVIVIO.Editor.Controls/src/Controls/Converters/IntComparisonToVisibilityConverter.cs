namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Represents a converter that compares a integer against a target of the
    /// same type and return a visibility value indicating whether they are the same, useful for
    /// styling panes, panels or controls.
    /// </summary>
    public class IntComparisonToVisibilityConverter : ComparisonToVisibilityConverter<int>
    {
    }
}
