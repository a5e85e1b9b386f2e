using System;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
	/// <summary>
	/// Provides an <see cref="IconSource"/> based on the values provided in the markup.
	/// </summary>
	[MarkupExtensionReturnType(typeof(SymbolIconSource))]
	public class SymbolIconSourceExtension : MarkupExtension
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="SymbolIconSourceExtension"/> class.
		/// </summary>
		public SymbolIconSourceExtension()
		{
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="SymbolIconSourceExtension"/> class.
		/// </summary>
		/// <param name="symbol">
		/// The symbol the source retrieves.
		/// </param>
		public SymbolIconSourceExtension(Symbol symbol)
		{
			// Markup can give the symbol either positionally or through the Symbol property; with
			// neither, the default symbol is passed on.
			this.Symbol = symbol;
		}

		/// <summary>
		/// Gets or sets the symbol this source retrieves.
		/// </summary>
		public Symbol Symbol { get; set; }

		/// <summary>
		/// When implemented in a derived class, returns an object that is set as the value of the
		/// target property for this markup extension.
		/// </summary>
		/// <param name="serviceProvider">
		/// Object that can provide services for the markup extension. For example, a XAML service
		/// provider supports the <see cref="IXamlSchemaContextProvider"/> service. If the
		/// <see cref="MarkupExtension"/> only supports standalone XAML, then this value can be
		/// null, because no services are provided by a XAML processor in that context.
		/// </param>
		/// <returns>
		/// The object value to set on the property where the extension is applied.
		/// </returns>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// The symbol is always passed to the constructor, so the new source sees it as
			// explicitly set even if it is the default value.
			return new SymbolIconSource(this.Symbol);
		}
	}
}
