using System;

namespace LORVIVIO.Interop.Microsoft.Office.Word
{
    /// <summary>
    /// A wrapper class for the <see cref="Microsoft.Office.Interop.Word.Style"/>
    /// class.
    /// </summary>
    /// <remarks>
    /// For more information on this class members and what they do, please see the
    /// <see href="https://msdn.microsoft.com/query/dev12.query?appId=Dev12IDEF1&l=EN-US&k=k(Microsoft.Office.Interop.Word.Style_members);k(TargetFrameworkMoniker-.NETFramework,Version%3Dv4.5);k(DevLang-csharp)&rd=true">
    /// Microsoft.Office.Interop.Word.Style documentation</see>.
    /// </remarks>
    public class WordStyle
    {
        /// <summary>
        /// Gets the <see cref="Microsoft.Office.Interop.Word.Style"/>
        /// that this instance of this class is wrapping underneath.
        /// </summary>
        private IStyle _style;

        /// <summary>
        /// Initialises a new instance of the <see cref="WordStyle"/> class.
        /// </summary>
        internal WordStyle(IStyle style)
        {
            // Every property passes straight through to the live Word style, so changes take
            // effect in the document immediately.
            _style = style;
        }

        /// <summary>
        /// Gets or sets the style that the specified style is based on.
        /// </summary>
        public WordStyle BaseStyle
        {
            get
            {
                // A new wrapper is made on each get, so two reads give different wrapper
                // instances.
                return new WordStyle(this._style.BaseStyle);
            }
            set
            {
                // The value must not be null, because its inner style is read directly.
                this._style.BaseStyle = value._style;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the specified style is built in.
        /// </summary>
        public Boolean BuiltIn
        {
            get
            {
                return this._style.BuiltIn;
            }
        }

        /// <summary>
        /// Gets a value that represents descriptive information about the specified style.
        /// </summary>
        public String Description
        {
            get
            {
                return this._style.Description;
            }
        }

        /// <summary>
        /// Gets a Font object that represents the character formatting of the specified style.
        /// </summary>
        public WordFont Font
        {
            get
            {
                // A new wrapper is returned on each get, but it is over the same Word font, so
                // edits through it change the style.
                return new WordFont(this._style.Font);
            }
        }

        /// <summary>
        /// Gets or sets a Variant value that represents the name of the specified style in the language of the user.
        /// </summary>
        public String NameLocal
        {
            get
            {
                return this._style.NameLocal;
            }
            set
            {
                this._style.NameLocal = value;
            }
        }

        /// <summary>
        /// Gets a ParagraphFormat object that represents the paragraph formatting of the specified style.
        /// </summary>
        public WordParagraphFormat ParagraphFormat
        {
            get
            {
                return new WordParagraphFormat(this._style.ParagraphFormat);
            }
        }

        /// <summary>
        /// Gets or sets a Boolean value that indicates whether Microsoft Word adds space between paragraphs of the same style.
        /// </summary>
        public Boolean NoSpaceBetweenParagraphsOfSameStyle
        {
            get
            {
                return this._style.NoSpaceBetweenParagraphsOfSameStyle;
            }
            set
            {
                this._style.NoSpaceBetweenParagraphsOfSameStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets a Boolean value that indicates whether the specified style is seen as a Quick Style.
        /// </summary>
        public Boolean QuickStyle
        {
            get
            {
                return this._style.QuickStyle;
            }
            set
            {
                this._style.QuickStyle = value;
            }
        }

        /// <summary>
        /// Gets the type for the specified style.
        /// </summary>
        public StyleType Type
        {
            get
            {
                return this._style.Type;
            }
        }

        /// <summary>
        /// Exposes the raw interop style for use inside this assembly, for example when assigning a
        /// range's Style.
        /// </summary>
        internal IStyle ProxyStyle
        {
            get { return this._style; }
        }
    } // LORVIVIO.Interop.Microsoft.Office.Word.WordStyle {Class}
} // LORVIVIO.Interop.Microsoft.Office.Word {Namespace}
