/*
 * Holds one theme's style and its colour resources. The style is fixed at construction, and a
 * theme built from another theme reuses that theme's style. Colours are built lazily: the first
 * read of ColourResources, Resources or ColourCount runs CreateColourResourcesOverride once and
 * wraps the result in a ThemeResources array indexed by resource id. GetBrush and GetColour read
 * from that array. StyleResources passes straight through to the style's own lazily built cache.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    /// <summary>
    /// Lets markup give a Theme as a string such as "Light" or "Dark", converted by
    /// ThemeFromBaseThemeConverter.
    /// </summary>
    [TypeConverter(typeof(ThemeFromBaseThemeConverter))]
    public abstract class Theme
    {
        private readonly ThemeStyle _style;
        private Media.ColourResources _colourResources;
        private ThemeResources _resources;

        public abstract string ColourName { get; }

        internal abstract Media.BaseTheme BaseThemeOverride { get; }

        #region Constructors
        /// <summary>
        /// Copies only the style from basedOn. A null basedOn throws NullReferenceException.
        /// </summary>
        internal Theme(Theme basedOn)
        {
            _style = basedOn._style;
        }

        protected Theme(ThemeStyle style)
        {
            _style = style;
        }
        #endregion // Constructors

        #region Properties
        public Media.BaseTheme BaseTheme => BaseThemeOverride;

        public int ColourCount => Resources.Count;

        public string StyleName => _style.Name.ToLowerInvariant();

        /// <summary>
        /// For example, a style named "Default" and a ColourName of "Dark" give "default.dark".
        /// </summary>
        public string ThemeName => StyleName + '.' + BaseColourName;

        internal virtual string BaseColourName => ColourName.ToLowerInvariant();

        internal Media.ColourResources ColourResources => GetColourResources();

        internal ThemeResources Resources => GetResources();

        internal ThemeStyleResources StyleResources => GetStyleResources();
        #endregion // Properties

        #region Methods
        protected abstract Media.ColourResources CreateColourResources();

        /// <summary>
        /// ThemeOverride replaces this default so that its own colours are layered over a copy of
        /// its base theme's colours.
        /// </summary>
        protected virtual Media.ColourResources CreateColourResourcesOverride() => CreateColourResources();

        /// <summary>
        /// Only _resources is tested, so the factory runs once per instance after a successful
        /// build. If CreateColourResourcesOverride or the ThemeResources constructor throws,
        /// _resources stays null and the next access tries again.
        /// </summary>
        private void EnsureResourcesAreCreated()
        {
            if (_resources == null)
            {
                _colourResources = CreateColourResourcesOverride();
                _resources = new ThemeResources(_colourResources);
            }
        }

        private Media.ColourResources GetColourResources()
        {
            EnsureResourcesAreCreated();
            return _colourResources;
        }

        private ThemeResources GetResources()
        {
            EnsureResourcesAreCreated();
            return _resources;
        }

        private ThemeStyleResources GetStyleResources() => _style.Resources;

        /// <summary>
        /// Gets the brush this theme gives the specified resource.
        /// </summary>
        /// <param name="id">The resource.</param>
        /// <returns>The brush.</returns>
        public System.Windows.Media.Brush GetBrush(Media.ThemeResourceId id) => Resources[(int)id].Brush;

        /// <summary>
        /// Gets the colour this theme gives the specified resource.
        /// </summary>
        /// <param name="id">The resource.</param>
        /// <returns>The colour.</returns>
        public System.Windows.Media.Color GetColour(Media.ThemeResourceId id) => Resources[(int)id].Colour;
        #endregion // Methods
    }
}
