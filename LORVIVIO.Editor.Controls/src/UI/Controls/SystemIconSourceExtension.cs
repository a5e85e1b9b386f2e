using System;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
	/// <summary>
	/// Provides an <see cref="IconSource"/> based on the values provided in the markup.
	/// </summary>
	[MarkupExtensionReturnType(typeof(SystemIconSource))]
	public class SystemIconSourceExtension : MarkupExtension
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="SystemIconSourceExtension"/> class.
		/// </summary>
		/// <param name="icon">
		/// The system icon the source retrieves.
		/// </param>
		public SystemIconSourceExtension(SystemIcon icon)
		{
			// The icon is read-only, so markup must supply it as the positional constructor
			// argument.
			this.Icon = icon;
		}

		/// <summary>
		/// Gets the system icon this source retrieves.
		/// </summary>
		public SystemIcon Icon { get; }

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
			// Each call returns a new source instance.
			return new SystemIconSource(this.Icon);
		}
	}
}
