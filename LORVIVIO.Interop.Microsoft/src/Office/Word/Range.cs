using System;

namespace LORVIVIO.Interop.Microsoft.Office.Word
{
    /// <summary>
    /// Thin wrapper over a Word range. Boolean properties are converted to and from the integers
    /// that the interop exposes.
    /// </summary>
    public class Range
    {
        /// <summary>
        /// Gets the Microsoft.Office.Interop.Word.Range that this instance
        /// of this class is wrapping underneath.
        /// </summary>
        private IRange _range;

        /// <summary>
        /// Initialises a new instance of the <see cref="Range"/> class.
        /// </summary>
        internal Range(IRange range)
        {
            _range = range;
        }

        /// <summary>
        /// Gets or sets a Long value that represents the horizontal alignment of the specified text. 
        /// For more information on the possible values, refer to Microsoft Word's help documentation.
        /// </summary>
        public Alignment Alignment
        {
            get
            {
                // Alignment is read and written through the range's paragraphs, so it affects
                // whole paragraphs and not only the characters in the range.
                return this._range.Paragraphs.Alignment;
            }
            set
            {
                this._range.Paragraphs.Alignment = value;
            }
        }

        /// <summary>
        /// Gets or sets a Long value that represents whether the font is bold. True if the font is bold; False if it isn't.
        /// </summary>
        public bool Bold
        {
            get
            {
                // Any non-zero value counts as bold, which includes Word's "mixed" value for
                // ranges with partial bold.
                return this._range.Bold != 0 ? true : false;
            }
            set
            {
                // True is written as 1 here, whereas WordFont writes -1. Both are non-zero, and
                // the getters treat any non-zero value as true.
                this._range.Bold = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets or sets a Long value that represents the ending character position of the range. 
        /// </summary>
        public int End
        {
            get
            {
                return this._range.End;
            }
            set
            {
                this._range.End = value;
            }
        }

        /// <summary>
        /// Gets a Font object that represents the character formatting of the font used for the specified text.
        /// </summary>
        public IFont Font
        {
            get
            {
                return this._range.Font;
            }
            set
            {
                this._range.Font = value;
            }
        }

        /// <summary>
        /// Gets a Long value that represents whether the font is italic. True if the font is italic; False if it isn't.
        /// </summary>
        public bool Italic
        {
            get
            {
                return this._range.Italic != 0 ? true : false;
            }
            set
            {
                this._range.Italic = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets a Long value that represents the starting character position of the range.
        /// </summary>
        public int Start
        {
            get
            {
                return this._range.Start;
            }
            set
            {
                this._range.Start = value;
            }
        }

        /// <summary>
        /// Gets or sets a Variant value that represents the style name for the specified text.
        /// </summary>
        public object Style
        {
            get
            {
                // The value is an object because Word accepts a style name, a built-in style
                // constant or a style object.
                return this._range.Style;
            }
            set
            {
                this._range.Style = value;
            }
        }

        /// <summary>
        /// Gets or sets a string value that represents the text in the range. Read/write String.
        /// </summary>
        public String Text
        {
            get
            {
                return this._range.Text;
            }
            set
            {
                this._range.Text = value;
            }
        }

        /// <summary>
        /// Copies the range to the Clipboard.
        /// </summary>
        public void Copy()
        {
            this._range.Copy();
        }

        /// <summary>
        /// Selects the specified object, shows it if it was previously hidden, and gives the document focus.
        /// </summary>
        public void Select()
        {
            this._range.Select();
        }

    } // LORVIVIO.Interop.Microsoft.Office.Word.Range {Class}
} // LORVIVIO.Interop.Microsoft.Office.Word {Namespace}
