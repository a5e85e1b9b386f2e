/*
 * Pairs a Style with a key for its target type. ThemeManager adds each Style to a dictionary under
 * the key's SystemType.
 */
using System.Windows;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    public readonly struct ThemeStyleResource
    {
        internal ThemeStyleResource(DependencyObjectType key, Style style)
        {
            Key = key;
            Style = style;
        }

        public DependencyObjectType Key { get; }

        public Style Style { get; }
    }
}
