namespace LORVIVIO.Editor.Controls.Themes
{
    /// <summary>
    /// The resource keys of the colours and brushes every theme dictionary defines. The key
    /// object is what markup passes to ThemeResourceExtension and what code looks up, so
    /// renaming a key breaks existing lookups.
    /// </summary>
    public static class ThemeBrushes
    {
        #region Properties

        /// <summary>
        /// Gets the resource key of the ContentBackgroundInactive theme resource.
        /// </summary>
        public static object ContentBackgroundInactiveKey
        {
            get { return "RsBrush.ContentBackgroundInactive"; }
        }

        /// <summary>
        /// Gets the resource key of the ContentBackground theme resource.
        /// </summary>
        public static object ContentBackgroundKey
        {
            get { return "RsBrush.ContentBackground"; }
        }

        /// <summary>
        /// Gets the resource key of the ContentBorder theme resource.
        /// </summary>
        public static object ContentBorderKey
        {
            get { return "RsBrush.ContentBorder"; }
        }

        /// <summary>
        /// Gets the resource key of the ContentTextInactive theme resource.
        /// </summary>
        public static object ContentTextInactiveKey
        {
            get { return "RsBrush.ContentTextInactive"; }
        }

        /// <summary>
        /// Gets the resource key of the ContentText theme resource.
        /// </summary>
        public static object ContentTextKey
        {
            get { return "RsBrush.ContentText"; }
        }

        /// <summary>
        /// Gets the resource key of the ContentToggledBackground theme resource.
        /// </summary>
        public static object ContentToggledBackgroundKey
        {
            get { return "RsBrush.ContentToggledBackground"; }
        }

        /// <summary>
        /// Gets the resource key of the ContentToggledText theme resource.
        /// </summary>
        public static object ContentToggledTextKey
        {
            get { return "RsBrush.ContentToggledText"; }
        }

        /// <summary>
        /// Gets the resource key of the DockingItemBackgroundActiveSelected theme resource.
        /// </summary>
        public static object DockingItemBackgroundActiveSelectedKey
        {
            get { return "RsBrush.DockingItemBackgroundActiveSelected"; }
        }

        /// <summary>
        /// Gets the resource key of the DockingItemText theme resource.
        /// </summary>
        public static object DockingItemTextKey
        {
            get { return "RsBrush.DockingItemText"; }
        }

        /// <summary>
        /// Gets the resource key of the ErrorVisual theme resource.
        /// </summary>
        public static object ErrorVisualKey
        {
            get { return "RsBrush.ErrorVisual"; }
        }

        /// <summary>
        /// Gets the resource key of the InputBackground theme resource.
        /// </summary>
        public static object InputBackgroundKey
        {
            get { return "RsBrush.InputBackground"; }
        }

        /// <summary>
        /// Gets the resource key of the ItemBackgroundActiveSelected theme resource.
        /// </summary>
        public static object ItemBackgroundActiveSelectedKey
        {
            get { return "RsBrush.ItemBackgroundActiveSelected"; }
        }

        /// <summary>
        /// Gets the resource key of the ItemTextActiveSelected theme resource.
        /// </summary>
        public static object ItemTextActiveSelectedKey
        {
            get { return "RsBrush.ItemTextActiveSelected"; }
        }

        /// <summary>
        /// Gets the resource key of the ItemTextInactiveSelected theme resource.
        /// </summary>
        public static object ItemTextInactiveSelectedKey
        {
            get { return "RsBrush.ItemTextInactiveSelected"; }
        }

        /// <summary>
        /// Gets the resource key of the ItemText theme resource.
        /// </summary>
        public static object ItemTextKey
        {
            get { return "RsBrush.ItemText"; }
        }

        /// <summary>
        /// Gets the resource key of the WindowBorder theme resource.
        /// </summary>
        public static object WindowBorderKey
        {
            get { return "RsBrush.WindowBorder"; }
        }

        /// <summary>
        /// Gets the resource key of the WindowStatusText theme resource.
        /// </summary>
        public static object WindowStatusTextKey
        {
            get { return "RsBrush.WindowStatusText"; }
        }

        #endregion Properties
    } // LORVIVIO.Editor.Controls.Themes.ThemeBrushes
} // LORVIVIO.Editor.Controls.Themes
