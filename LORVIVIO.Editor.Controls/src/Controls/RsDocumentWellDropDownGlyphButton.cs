using System;
using System.Windows;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the glyph button shown inside a document well drop down.
    /// </summary>
    public class RsDocumentWellDropDownGlyphButton : RsDocumentWellItemGlyphButton
    {
        #region Constructor
        /// <summary>
        /// Initializes static members of the <see cref="RsDocumentWellDropDownGlyphButton"/> class.
        /// </summary>
        static RsDocumentWellDropDownGlyphButton()
        {
            Type type = typeof(RsDocumentWellDropDownGlyphButton);
            // Overriding the default style key makes this button look up its own theme style
            // instead of the base glyph button's style.
            DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocumentWellDropDownGlyphButton"/> class.
        /// </summary>
        public RsDocumentWellDropDownGlyphButton()
        {
        }
        #endregion Constructor
    } // LORVIVIO.Editor.Controls.RsDocumentWellDropDownGlyphButton {Class}
} // LORVIVIO.Editor.Controls {Namespace}
