using System;
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a document tab item
    /// </summary>
    public class RsDocumentWellItem : TabItem
    {
        #region Dependency Properties

        /// <summary>
        /// The dependency property that indicates whether a item in the document well has
        /// been highlighted.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty;

        /// <summary>
        /// The dependency property that indicates whether the items in the document well
        /// should show the glyph buttons.
        /// </summary>
        public static readonly DependencyProperty ShowGlyphButtonsProperty;
        #endregion Dependency Properties

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsDocumentWellItem"/> class
        /// </summary>
        static RsDocumentWellItem()
        {
            Type ownerType = typeof(RsDocumentWellItem);

            // Registered as attached with Inherits. Setting it on the well or panel flows down to
            // every tab and its template parts unless a child sets its own value. The default is
            // false.
            IsHighlightedProperty =
                DependencyProperty.RegisterAttached(
                "IsHighlighted",
                typeof(bool),
                ownerType,
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

            // Also attached and inherited, so one setting on an ancestor can show or hide the
            // glyph buttons on all tabs at once. The default is false.
            ShowGlyphButtonsProperty =
                DependencyProperty.RegisterAttached(
                "ShowGlyphButtons",
                typeof(bool),
                ownerType,
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

            // Points the default style at this type so the tab uses its own template rather than
            // the plain TabItem one.
            DefaultStyleKeyProperty.OverrideMetadata(
            ownerType,
            new FrameworkPropertyMetadata(ownerType));
        }
        #endregion Constructors

        #region DependencyProperty Accessor
        /// <summary>
        /// Gets the value of the IsHighlightedProperty attached property from a given UI element.
        /// </summary>
        /// <param name="element">
        /// The element from which to read the attached value.
        /// </param>
        /// <returns>
        /// The value of the IsHighlightedProperty attached property.
        /// </returns>
        public static bool GetIsHighlighted(DependencyObject element)
        {
            // The element must not be null; GetValue is called on it directly.
            return (bool)element.GetValue(IsHighlightedProperty);
        }

        /// <summary>
        /// Gets the value of the ShowGlyphButtonsProperty attached property from a given UI element.
        /// </summary>
        /// <param name="element">
        /// The element from which to read the attached value.
        /// </param>
        /// <returns>
        /// The value of the ShowGlyphButtonsProperty attached property.
        /// </returns>
        public static bool GetShowGlyphButtons(DependencyObject element)
        {
            return (bool)element.GetValue(ShowGlyphButtonsProperty);
        }

        /// <summary>
        /// Sets the value of the IsHighlightedProperty attached property to a given UI element.
        /// </summary>
        /// <param name="element">
        /// The element to which to write the attached value.
        /// </param>
        /// <param name="value">
        /// The value to write to the attached property.
        /// </param>
        public static void SetIsHighlighted(DependencyObject element, bool value)
        {
            // Setting a value here on a container also affects its descendants, because the
            // property inherits.
            element.SetValue(IsHighlightedProperty, value);
        }

        /// <summary>
        /// Sets the value of the ShowGlyphButtonsProperty attached property to a given UI element.
        /// </summary>
        /// <param name="element">
        /// The element to which to write the attached value.
        /// </param>
        /// <param name="value">
        /// The value to write to the attached property.
        /// </param>
        public static void SetShowGlyphButtons(DependencyObject element, bool value)
        {
            element.SetValue(ShowGlyphButtonsProperty, value);
        }
        #endregion
    }
} // LORVIVIO.Editor.Controls
