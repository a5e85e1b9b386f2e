/*
 * A theme that overrides some colours of another theme and keeps its style, base colour name and
 * base theme. Its colours start as a copy of the base theme's colours, with this theme's own
 * CreateColourResources laid over them.
 */
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    /// <summary>
    /// Represents a theme that overrides the resources of an existing theme.
    /// </summary>
    public abstract class ThemeOverride : Theme
    {
        private readonly Theme _basedOn;

        protected ThemeOverride(Theme basedOn)
            : base(basedOn)
        {
            _basedOn = basedOn;
        }
        
        internal override string BaseColourName => _basedOn.BaseColourName;
        
        internal override BaseTheme BaseThemeOverride => _basedOn.BaseTheme;

        protected override ColourResources CreateColourResourcesOverride()
        {
            // Reading _basedOn.ColourResources builds the base theme's colours first if needed.
            // The clone leaves the base theme's cached colours untouched by the override.
            ColourResources result = _basedOn.ColourResources.Clone();
            result.OverrideResources(CreateColourResources());
            return result;
        }
    }
}
