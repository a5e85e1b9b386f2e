using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;
using DependencyPropertyValueSource = System.Windows.ValueSource;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Defines an icon source that uses a symbol as its source.
    /// </summary>
    public class SymbolIconSource : IconSource
    {
		/// <summary>
		/// Defines the <see cref="Fill"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FillProperty;

		/// <summary>
		/// Defines the <see cref="Symbol"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SymbolProperty;

        /// <summary>
        /// The private reference to the <see cref="Fill"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<SymbolIconSource, Brush> _fill;

		/// <summary>
		/// The private reference to the <see cref="Symbol"/> dependency property.
		/// </summary>
		private static readonly DependencyProperty<SymbolIconSource, Symbol> _symbol;

        /// <summary>
        /// Initialises static members of the <see cref="SymbolIconSource"/> class.
        /// </summary>
        static SymbolIconSource()
        {
			// Each property is registered before its public field is read from it, so the public
			// fields are never null after this constructor runs.
			_fill.Initialise(nameof(Fill), new PropertyChangedDelegate(OnFillChanged));
			FillProperty = _fill.Property;

			_symbol.Initialise(nameof(Symbol), new PropertyChangedDelegate(OnSymbolChanged));
			SymbolProperty = _symbol.Property;
        }

		/// <summary>
		/// Initialises a new instance of the <see cref="SymbolIconSource"/> class.
		/// </summary>
		public SymbolIconSource()
		{
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="SymbolIconSource"/> class with the specified
		/// source set.
		/// </summary>
		/// <param name="symbol">
		/// The icon the icon resource is retrieved from.
		/// </param>
		public SymbolIconSource(Symbol symbol)
        {
            // Setting the symbol here makes it a local value, so IsSymbolSet reports true even
            // when the default symbol is passed.
            this.Symbol = symbol;
        }

		/// <summary>
		/// Gets or sets the brush that is used to fill the source icon.
		/// </summary>
		public Brush Fill
		{
			get { return _fill.GetValue(this); }
			set { _fill.SetValue(this, value); }
		}

		/// <summary>
		/// Gets or sets the source icon used to retrieve an icon resource.
		/// </summary>
		public Symbol Symbol
		{
			get { return _symbol.GetValue(this); }
			set { _symbol.SetValue(this, value); }
		}

		/// <summary>
		/// Gets the icon resource that represents this icon source.
		/// </summary>
		/// <param name="theme">
		/// The theme that the source icon should be for.
		/// </param>
		/// <param name="size">
		/// The width and height that the requested icon source should have.
		/// </param>
		/// <returns>
		/// The icon resource that represents this icon source.
		/// </returns>
		public override IconResource GetIconResource(BaseTheme theme, int size)
        {            
			// A Symbol left at its default value yields no resource at all, rather than the
			// resource for the enum's zero member.
			if (this.IsSymbolSet())
			{
				// The Fill brush is applied on top of the themed resource, so changing Fill
				// invalidates the cached resources through OnFillChanged.
				return EnumIconResources.Symbol.GetResource(this.Symbol, theme, size).WithFill(this.Fill);
			}

			return null;
        }

		/// <summary>
		/// Determines whether the theme can be inverted if the complementary or opposite theme icon
		/// of the one returned for this source is unavailable.
		/// </summary>
		/// <returns>
		/// True if theme inversion is allowed; otherwise false.
		/// </returns>
		public override bool IsThemeInversionAllowed()
		{
			// Inversion is refused when no symbol has been set, which matches GetIconResource
			// returning null in that case.
			return this.IsSymbolSet() && EnumIconResources.Symbol.IsThemeInversionAllowed(this.Symbol);
		}

		/// <summary>
		/// Called when the <see cref="Fill"/> dependency property value changes.
		/// </summary>
		/// <param name="source">
		/// The object on which the property value has changed.
		/// </param>
		private static void OnFillChanged(DependencyObject source)
		{
			((SymbolIconSource)source).InvalidateIconResources();
		}

		/// <summary>
		/// Called when the <see cref="Symbol"/> dependency property value changes.
		/// </summary>
		/// <param name="source">
		/// The object on which the property value has changed.
		/// </param>
		private static void OnSymbolChanged(DependencyObject source)
		{
			((SymbolIconSource)source).InvalidateIconResources();
		}

		/// <summary>
		/// Determines if the backing field has been explicitly set.
		/// </summary>
		/// <returns>
		/// True if the field has been explicitly set; otherwise false.
		/// </returns>
		private bool IsSymbolSet()
		{
			// A symbol counts as set when its value comes from any source other than the property
			// default, such as a local value, a style or a binding.
			DependencyObject dependencyObject = this as DependencyObject;
			DependencyPropertyValueSource valueSource =
				DependencyPropertyHelper.GetValueSource(dependencyObject, SymbolProperty);
			return !(valueSource.BaseValueSource == BaseValueSource.Default);
		}
    }
}
