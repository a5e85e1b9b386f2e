using System;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
	/// <summary>
	/// Provides an <see cref="IconSource"/> based on the values provided in the markup.
	/// </summary>
	[MarkupExtensionReturnType(typeof(StudioIconSource))]
	public class StudioIconSourceExtension : MarkupExtension
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="StudioIconSourceExtension"/> class.
		/// </summary>
		/// <param name="studio">
		/// The studio icon the source retrieves.
		/// </param>
		public StudioIconSourceExtension(StudioIcon studio)
		{
			// The icon is fixed at construction, so markup must pass it as the positional
			// argument.
			this.Studio = studio;
		}

		/// <summary>
		/// Gets the studio icon this source retrieves.
		/// </summary>
		public StudioIcon Studio { get; }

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
            // A new source is built on every call, so each property that uses the extension gets
            // its own instance rather than a shared one.
            return new StudioIconSource(this.Studio);
        }
	}
}
