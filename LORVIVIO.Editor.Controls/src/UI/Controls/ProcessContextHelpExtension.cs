using System;
using System.Windows.Markup;
using LORVIVIO.Editor.UI.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents the xaml markup extensions that can be used to load the help to use from
    /// the specified file.
    /// </summary>
    public class ProcessContextHelpExtension : MarkupExtension
    {
        public ProcessContextHelpExtension(string filename)
        {
            Filename = filename;
        }

        /// <summary>
        /// Gets the filename that is going to be accessed to provide the help path.
        /// </summary>
        public string Filename { get; }

        /// <summary>
        /// When implemented in a derived class, returns an object that is provided as the
        /// value of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">
        /// A service provider helper that can provide services for the markup extension.
        /// </param>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The help is resolved once, when the markup is loaded, and later changes to the file
            // are not picked up.
            return WindowContextHelpHandler.ProcessHelp(Filename);
        }
    }
}
