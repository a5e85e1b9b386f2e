/*
 * Looks up a fixed set of theme brushes in the running application's resources once, on first use
 * of the class, and holds them in static read-only fields for code outside XAML.
 */
using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor.Controls.Themes;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Represents a collection of cached <see cref="ThemeBrushes"/> references.
    /// </summary>
    public static class ThemeBrushResources
    {
        /// <summary>
        /// These fields are filled in declaration order by the static initializer, so
        /// Application.Current and its theme resources must exist before any member is first used;
        /// a later theme switch does not change them.
        /// </summary>
        public static readonly Brush ContentTextBrush = FindResource(ThemeBrushes.ContentTextKey);

        public static readonly Brush ContentToggledBackgroundBrush = FindResource(ThemeBrushes.ContentToggledBackgroundKey);

        public static readonly Brush ContentToggledTextBrush = FindResource(ThemeBrushes.ContentToggledTextKey);

        public static readonly Brush ContentBorderBrush = FindResource(ThemeBrushes.ContentBorderKey);

        public static readonly Brush ItemBackgroundActiveSelectedBrush = FindResource(ThemeBrushes.ItemBackgroundActiveSelectedKey);

        public static readonly Brush ItemTextBrush = FindResource(ThemeBrushes.ItemTextKey);

        public static readonly Brush ContentTextInactiveBrush = FindResource(ThemeBrushes.ContentTextInactiveKey);

        public static readonly Brush ContentBackgroundBrush = FindResource(ThemeBrushes.ContentBackgroundKey);

        public static readonly Brush ContentBackgroundInactiveBrush = FindResource(ThemeBrushes.ContentBackgroundInactiveKey);

        public static readonly Brush ErrorVisualKey = FindResource(ThemeBrushes.ErrorVisualKey);

        public static readonly Brush InputBackgroundBrush = FindResource(ThemeBrushes.InputBackgroundKey);

        public static readonly Brush DockingItemTextBrush = FindResource(ThemeBrushes.DockingItemTextKey);

        public static readonly Brush DockingItemBackgroundActiveSelectedKey = FindResource(ThemeBrushes.DockingItemBackgroundActiveSelectedKey);

        private static Brush FindResource(object themeBrush)
        {
            // FindResource throws when the key is missing, while the as cast turns a resource of
            // another type into null.
            return Application.Current.FindResource(themeBrush) as Brush;
        }
    }
}
