using System;

namespace LORVIVIO.Interop.Microsoft.Office.Word
{
    /// <summary>
    /// A wrapper class for the paragraph formatting of a style.
    /// </summary>
    public class WordParagraphFormat
    {
        /// <summary>
        /// Gets the Microsoft.Office.Interop.Word.ParagraphFormat that this instance
        /// of this class is wrapping underneath.
        /// </summary>
        private IParagraphFormat _paragraphFormat;

        /// <summary>
        /// Initialises a new instance of the <see cref="WordParagraphFormat"/> class.
        /// </summary>
        internal WordParagraphFormat(IParagraphFormat paragraphFormat)
        {
            // The reference is kept, not copied, so each setter changes the style in Word
            // directly.
            _paragraphFormat = paragraphFormat;
        }

        /// <summary>
        /// Gets or sets a value that represents the vertical space between lines of text in the specified paragraph(s).
        /// </summary>
        public Single LineSpacing
        {
            get
            {
                return this._paragraphFormat.LineSpacing;
            }
            set
            {
                // How this value is read depends on LineSpacingRule, so set the rule before the
                // spacing.
                this._paragraphFormat.LineSpacing = value;
            }
        }

        /// <summary>
        /// Gets or sets a Long value that represents the type of line-spacing rule.
        /// </summary>
        public WdLineSpacing LineSpacingRule
        {
            get
            {
                return this._paragraphFormat.LineSpacingRule;
            }
            set
            {
                // Changing the rule can change how Word reads the existing LineSpacing value.
                this._paragraphFormat.LineSpacingRule = value;
            }
        }

        /// <summary>
        /// Gets or sets a Single value that represents the amount of spacing (in points) after each paragraph in the specified range or document.
        /// </summary>
        public Single SpaceAfter
        {
            get
            {
                return this._paragraphFormat.SpaceAfter;
            }
            set
            {
                this._paragraphFormat.SpaceAfter = value;
            }
        }

        /// <summary>
        /// Gets or sets a Single value that represents the amount of spacing (in points) before each paragraph in the specified range or document.
        /// </summary>
        public Single SpaceBefore
        {
            get
            {
                return this._paragraphFormat.SpaceBefore;
            }
            set
            {
                this._paragraphFormat.SpaceBefore = value;
            }
        }


    } // LORVIVIO.Interop.Microsoft.Office.Word.WordParagraphFormat {Class}
} // LORVIVIO.Interop.Microsoft.Office.Word {Namespace}
