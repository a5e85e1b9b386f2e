namespace LORVIVIO.Editor.Controls.Converters
{
    using System;
    using System.Windows.Markup;

    /// <summary>
    /// Represents a base class for mark up extension converters.
    /// </summary>
    public abstract class MarkupExtensionBase : MarkupExtension
    {
        /// <summary>
        /// When implemented in a derived class, returns an object that is the value of this
        /// markup extension.
        /// </summary>
        /// <param name="serviceProvider">
        /// The service provider to use for extended services.
        /// </param>
        /// <returns>
        /// An object that is the value of the markup extension.
        /// </returns>
        public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {
            // When the override returns null, the extension provides itself, so a converter
            // subclass used in markup is the converter.
            return this.ProvideMarkupValueOverride(serviceProvider) ?? this;
        }

        /// <summary>
        /// Provides the markup value from the specified service provider.
        /// </summary>
        /// <param name="serviceProvider">
        /// A service provider helper that can provide services for a markup extension.
        /// </param>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        protected virtual object ProvideMarkupValueOverride(IServiceProvider serviceProvider)
        {
            // This forwards to the overload without parameters for subclasses that do not need the
            // service provider. The null-coalescing to null does not change the result.
            return this.ProvideMarkupValueOverride() ?? null;
        }

        /// <summary>
        /// Provides the markup value from the specified service provider.
        /// </summary>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        protected virtual object ProvideMarkupValueOverride()
        {
            return null;
        }
    }
}
