using System;
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a single item inside the document well drop down.
    /// </summary>
    public class RsDocumentWellDropDownItem : ComboBoxItem
    {
        #region Attached properties
        /// <summary>
        /// Identifies the ShowGlyphButtons attached property.
        /// </summary>
        public static readonly DependencyProperty ShowGlyphButtonsProperty;
        #endregion Attached properties

        #region Constructor
        /// <summary>
        /// Initializes static memebers of the <see cref="RsDocumentWellDropDownItem"/> class.
        /// </summary>
        static RsDocumentWellDropDownItem()
        {
            Type type = typeof(RsDocumentWellDropDownItem);
            // The attached property inherits down the visual tree, so setting it once on a
            // container reaches every glyph button inside; it defaults to false, so buttons stay
            // hidden unless it is set.
            ShowGlyphButtonsProperty =
                DependencyProperty.RegisterAttached(
                    "ShowGlyphButtons",
                    typeof(bool),
                    type,
                    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));
            // Overriding the default style key makes the item use its own theme style rather than
            // the plain ComboBoxItem look.
            DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocumentWellDropDownItem"/> class.
        /// </summary>
        public RsDocumentWellDropDownItem()
        {
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Obtains a value for the ShowGlyphButtons attached property, that specifies
        /// whether it should show the glyph buttons attached to the dependency object.
        /// </summary>
        /// <param name="element">
        /// The element from which the property value is read.
        /// </param>
        /// <returns>
        /// A value indicating whether the glyph buttons should be shown.
        /// </returns>
        public static bool GetShowGlyphButtons(DependencyObject element)
        {
            // The element must not be null; the value is read as bool because the property is
            // registered with that type.
            return (bool)element.GetValue(ShowGlyphButtonsProperty);
        }

        /// <summary>
        /// Updates the ShowGlyphButtons attached property value that specifies whether it
        /// should show the glyph buttons attached to the dependency object.
        /// </summary>
        /// <param name="element">
        /// The element to which the property value is written.
        /// </param>
        /// <param name="value">
        /// The value that wants to be set.
        /// </param>
        public static void SetShowGlyphButtons(DependencyObject element, bool value)
        {
            element.SetValue(ShowGlyphButtonsProperty, value);
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.RsDocumentWellDropDownItem {Class}
} // LORVIVIO.Editor.Controls {Namespace}
