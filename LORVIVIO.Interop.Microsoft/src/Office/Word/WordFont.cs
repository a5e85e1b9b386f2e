using System;
using System.Windows.Media;

namespace LORVIVIO.Interop.Microsoft.Office.Word
{
    /// <summary>
    /// Wraps a Word font. Colour converts between Word's BGR integer and a WPF Color.
    /// </summary>
    public class WordFont
    {
        /// <summary>
        /// Gets the Microsoft.Office.Interop.Word.Font that this instance
        /// of this class is wrapping underneath.
        /// </summary>
        private IFont _font;

        /// <summary>
        /// Initialises a new instance of the <see cref="WordFont"/> class.
        /// </summary>
        internal WordFont(IFont font)
        {
            _font = font;
        }

        /// <summary>
        /// Gets or sets a Long value that represents whether the font is bold. True if the font is bold; False if it isn't.
        /// </summary>
        public bool Bold
        {
            get
            {
                return (this._font.Bold == 0 ? false : true);
            }
            set
            {
                // True is written as -1, which is COM's VARIANT_TRUE. The getter treats any
                // non-zero value as true.
                if (value)
                    this._font.Bold = -1;
                else
                    this._font.Bold = 0;
            }
        }

        /// <summary>
        /// Gets or sets a Long value that represents the color.
        /// </summary>
        public Color Colour
        {
            get
            {
                // Word stores the colour as 0x00BBGGRR, so red sits in the lowest byte. For
                // example, 0x0000FF decodes to pure red.
                int colour = this._font.Color;
                byte r = (byte)((colour & 0xFF));
                byte g = (byte)((colour >> 8) & 0xFF);
                byte b = (byte)((colour >> 16) & 0xFF);

                return Color.FromRgb(r, g, b);
            }
            set
            {
                // Packs the colour in the reverse order to the getter. For example, R=0x12,
                // G=0x34, B=0x56 gives 0x563412. Alpha is dropped.
                this._font.Color = value.B << 16 | value.G << 8 | value.R;
            }
        }

        /// <summary>
        /// Gets or sets a Long value that represents whether the font is italic. True if the font is italic; False if it isn't.
        /// </summary>
        public bool Italic
        {
            get
            {
                return (this._font.Italic == 0 ? false : true);
            }
            set
            {
                if (value)
                    this._font.Italic = -1;
                else
                    this._font.Italic = 0;
            }
        }

        /// <summary>
        /// Gets or sets a Variant value that represents the name of the specified font's single-byte characters.
        /// </summary>
        public String NameAscii
        {
            get
            {
                return this._font.NameAscii;
            }
            set
            {
                this._font.NameAscii = value;
            }
        }

        /// <summary>
        /// Gets or sets a Single value that represents the font size, in points.
        /// </summary>
        public Single Size
        {
            get
            {
                return this._font.Size;
            }
            set
            {
                this._font.Size = value;
            }
        }
    } // LORVIVIO.Interop.Microsoft.Office.Word.WordFont {Class}
} // LORVIVIO.Interop.Microsoft.Office.Word {Namespace}
