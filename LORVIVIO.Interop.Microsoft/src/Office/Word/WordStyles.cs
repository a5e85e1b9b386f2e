using System;

namespace LORVIVIO.Interop.Microsoft.Office.Word
{
    /// <summary>
    /// Wraps a document's style collection. Lookups return null when the interop returns null.
    /// </summary>
    public class WordStyles
    {
        /// <summary>
        /// Gets the Microsoft.Office.Interop.Word.Styles collection that this instance
        /// of this class is wrapping underneath.
        /// </summary>
        private IStyles _styles;

        /// <summary>
        /// Initialises a new instance of the <see cref="WordStyles"/> class.
        /// </summary>
        internal WordStyles(IStyles styles)
        {
            _styles = styles;
        }

        public Int32 Count
        {
            get
            {
                return this._styles.Count;
            }
        }

        public WordStyle this[BuiltInStyle builtInStyle]
        {
            get
            {
                // The built-in overload passes the enum, so that Word resolves it as a built-in
                // style constant and not as a name.
                IStyle style = this._styles.Item(builtInStyle);
                // Only a null result is mapped to null here. Errors thrown by Item for an unknown
                // style are not caught.
                if (style == null)
                    return null;

                return new WordStyle(style);
            }
        }

        public WordStyle this[String name]
        {
            get
            {
                IStyle style = this._styles.Item(name);
                if (style == null)
                    return null;

                return new WordStyle(style);
            }
        }

        /// <summary>
        /// The style is created in the document through Word's Add.
        /// </summary>
        public WordStyle Add (String name, StyleType type)
        {
            return new WordStyle(this._styles.Add(name, type));
        }

    } // LORVIVIO.Interop.Microsoft.Office.Word.WordStyles {Class}
} // LORVIVIO.Interop.Microsoft.Office.Word {Namespace}
