using System.Runtime.CompilerServices;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    /// <summary>
    /// Represents an individual themed resource.
    /// </summary>
    public readonly struct ThemeResource
    {
        /// <summary>
        /// Both keys are resolved once here so lookups reuse the shared key instances.
        /// </summary>
        internal ThemeResource(ThemeResourceId id, in ColourAndBrush value)
        {
            Id = id;
            Value = value;
            BrushKey = ThemeResourceKey.GetBrushKey(id);
            ColourKey = ThemeResourceKey.GetColourKey(id);
            Brush = value.Brush;
            Colour = value.Colour;
        }

        /// <summary>
        /// Gets the brush created from the resource.
        /// </summary>
        public Brush Brush { get; }

        /// <summary>
        /// Gets the key that can be used to access a brush for the resource.
        /// </summary>
        public ThemeResourceKey BrushKey { get; }

        /// <summary>
        /// Gets the colour of the resource.
        /// </summary>
        public Color Colour { get; }

        /// <summary>
        /// Gets the key that can be used to access a colour for the resource.
        /// </summary>
        public ThemeResourceKey ColourKey { get; }

        /// <summary>
        /// Gets the ID of the resource.
        /// </summary>
        public ThemeResourceId Id { get; }

        public ColourAndBrush Value { get; }
    }
}
