using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents an icon element that shows symbols either from the system defined symbol font or
    /// one of the user defined fonts that are listed in the controls icon providers panel.
    /// </summary>
    public class RsSymbolIcon : RsIconElement
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="Fill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FillProperty;

        /// <summary>
        /// Identifies the <see cref="Symbol"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SymbolProperty;

        /// <summary>
        /// The private field used for the <see cref="Fill"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsSymbolIcon, Brush> _fill;

        /// <summary>
        /// The private field used for the <see cref="Symbol"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsSymbolIcon, Symbol> _symbol;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsSymbolIcon"/> class.
        /// </summary>
        static RsSymbolIcon()
        {
            // Fill and Symbol both drop the cached icon resources, because GetResource bakes the
            // symbol and its fill into the resource it returns.
            DependencyPropertyInitialiseExtensions.Initialise<RsSymbolIcon, Brush>(ref _fill, "Fill", OnFillChanged);
            FillProperty = _fill.Property;
            DependencyPropertyInitialiseExtensions.Initialise<RsSymbolIcon, Symbol>(ref _symbol, "Symbol", OnSymbolChanged);
            SymbolProperty = _symbol.Property;
            // Symbols default to nearest-neighbour scaling. A local or styled BitmapScalingMode
            // still takes precedence over this default.
            DependencyPropertyOverrideExtensions.OverrideDefault<RsSymbolIcon, BitmapScalingMode>(
                RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.NearestNeighbor);
            // Foreground is hooked because GetFill falls back to it while Fill is unset. Without
            // this hook, a foreground change would leave stale symbol colours.
            DependencyPropertyOverrideExtensions.OverrideMetadata<RsSymbolIcon>(TextElement.ForegroundProperty, OnForegroundChanged);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsSymbolIcon"/> class.
        /// </summary>
        public RsSymbolIcon()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the fill colour that should be used for symbols shown when the
        /// <see cref="Symbol"/> property has been set.
        /// </summary>
        public Brush Fill
        {
            get { return _fill.GetValue(this); }
            set { _fill.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the symbol that will be shown when this icon element is set to show
        /// symbols.
        /// </summary>
        public Symbol Symbol
        {
            get { return _symbol.GetValue(this); }
            set { _symbol.SetValue(this, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the icon resource identifier that represents this icon element inside of the
        /// specified application theme.
        /// </summary>
        /// <param name="theme">
        /// The theme to get the icon resource for.
        /// </param>
        /// <param name="size">
        /// The size of the icon resource to retrieve.
        /// </param>
        /// <returns>
        /// A icon resource identifier.
        /// </returns>
        protected override IconResource GetResource(BaseTheme theme, int size)
        {
            // A symbol that was never assigned gives no resource, so the icon stays blank rather
            // than showing the enum's default member.
            if (IsSymbolSet())
            {
                // The fill comes from GetFill each time, so an explicit Fill and an inherited
                // foreground both lead to a fresh resource after invalidation.
                return EnumIconResources.Symbol.GetResource(Symbol, theme, size).WithFill(GetFill());
            }

            return null;
        }

        /// <summary>
        /// Determines whether the icon represented by this icon element can have its colours
        /// inverted.
        /// </summary>
        /// <returns>
        /// True if this icon can have its colours inverter without an observable loss in quality,
        /// otherwise false.
        /// </returns>
        protected override bool IsThemeInversionAllowed()
        {
            // Always returns false, so the theme never inverts these symbols. Their colour comes
            // from Fill or Foreground instead.
            return false;
        }

        /// <summary>
        /// Called when the <see cref="Fill"/> dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the dependency property has changed.
        /// </param>
        private static void OnFillChanged(DependencyObject source)
        {
            ((RsSymbolIcon)source).InvalidateIconResources();
        }

        /// <summary>
        /// Called when the foreground dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the dependency property has changed.
        /// </param>
        private static void OnForegroundChanged(DependencyObject source)
        {
            ((RsSymbolIcon)source).InvalidateIconResources();
        }

        /// <summary>
        /// Called when the <see cref="Symbol"/> dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the dependency property has changed.
        /// </param>
        private static void OnSymbolChanged(DependencyObject source)
        {
            ((RsSymbolIcon)source).InvalidateIconResources();
        }

        /// <summary>
        /// Gets the fill colour that should be used for rendering.
        /// </summary>
        /// <returns>
        /// The colour that should be used for filling the icon.
        /// </returns>
        private Brush GetFill()
        {
            // This tests the value source rather than null. A Fill set locally, by a style or by a
            // binding wins even if its value is null, and only the unset default falls back to
            // Foreground.
            if (DependencyPropertyHelper.GetValueSource(this, FillProperty).BaseValueSource
                != BaseValueSource.Default)
            {
                return Fill;
            }

            // Foreground is inherited text foreground, so a symbol with no Fill follows the
            // surrounding text colour.
            return TextElement.GetForeground(this);
        }

        /// <summary>
        /// Checks whether the <see cref="Symbol"/> property has been explicitly set, if it has not
        /// and <see cref="EnumIconProviders.Symbol"/> is the selected icon provider then we will
        /// show a blank icon because we don't want to show these symbols by default.
        /// </summary>
        /// <returns>
        /// True if <see cref="Symbol"/> has explicitly been set; otherwise, false.
        /// </returns>
        private bool IsSymbolSet()
        {
            // The check uses the value source for the same reason as GetFill. An explicitly set
            // Symbol equal to the enum default still counts as set.
            return
                DependencyPropertyHelper.GetValueSource(this, SymbolProperty).BaseValueSource
                != BaseValueSource.Default;
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.RsSymbolIcon {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
