using System;
using System.Xaml;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a <see cref="XamlDeferringLoader"/> object that instantiates the correct objects.
    /// </summary>
    public class ToolWindowTemplateLoader : XamlDeferringLoader
    {
        #region Operator Implementation

        /// <summary>
        /// Returns a new instance of a type by loading it in from the specified loading stream.
        /// </summary>
        /// <param name="xamlReader">
        /// A XAML node stream; new instances of controls are based on loading it in.
        /// </param>
        /// <param name="serviceProvider">
        /// The optional service provider that allows this method to obtain any supporting logic.
        /// </param>
        /// <returns>
        /// A <see cref="ToolWindowTemplateContent"/> that represents the loaded templates.
        /// </returns>
        public override object Load(XamlReader xamlReader, IServiceProvider serviceProvider)
        {
            // Called by the XAML parser for a deferred content property; the service provider is
            // not used.
            return new ToolWindowTemplateContent(xamlReader);
        }

        /// <summary>
        /// Saving a <see cref="ToolWindowTemplateContent"/> back to a <see cref="XamlReader"/> is not
        /// supported.
        /// </summary>
        /// <param name="value">
        /// The value that would be serialised.
        /// </param>
        /// <param name="serviceProvider">
        /// A defering loader service provider that provides access to helper services.
        /// </param>
        /// <returns>
        /// Never returns.
        /// </returns>
        public override XamlReader Save(object value, IServiceProvider serviceProvider)
        {
            // These templates can only be loaded from XAML, not written back.
            throw new NotSupportedException();
        }
        #endregion Operator Implementation
    } // LORVIVIO.Editor.UI.Docking.Controls.ToolWindowTemplateLoader {Class}
}
