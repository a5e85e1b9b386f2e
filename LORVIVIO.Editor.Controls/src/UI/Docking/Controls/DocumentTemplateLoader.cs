using System;
using System.Xaml;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Definition for a xaml deferring loader for the
    /// <see cref="DocumentTemplateContent"/> class.
    /// </summary>
    public class DocumentTemplateLoader : XamlDeferringLoader
    {
        /// <inheritdoc/>
        public override object Load(XamlReader xamlReader, IServiceProvider serviceProvider)
        {
            // The XAML reader calls this for each DocumentTemplateContent in markup and hands over
            // a reader for just that content.
            return new DocumentTemplateContent(xamlReader);
        }

        /// <inheritdoc/>
        public override XamlReader Save(object value, IServiceProvider serviceProvider)
        {
            // Writing a template back to markup is not supported.
            throw new NotSupportedException();
        }
    } // LORVIVIO.Editor.UI.Docking.Controls.DocumentTemplateLoader {Class}
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
