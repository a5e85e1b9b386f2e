using System;
using System.Reflection;

namespace LORVIVIO.Interop.Microsoft.Office.Word
{
    /// <summary>
    /// Wraps one Word document and appends text at its end. Every append looks up the end through
    /// the built-in "\EndOfDoc" bookmark at call time, so positions are never cached between calls.
    /// </summary>
    public class WordDocument : IEquatable<WordDocument>
    {
        /// <summary>
        /// Gets the Microsoft.Office.Interop.Word.Document that this instance of this class
        /// is wrapping underneath.
        /// </summary>
        private IDocument _document;

        /// <summary>
        /// Initialises a new instance of the <see cref="WordDocument"/> class.
        /// </summary>
        internal WordDocument(IDocument document)
        {
            _document = document;
        }

        /// <summary>
        /// Gets a value that indicates the collection of bookmarks associated with the document.
        /// </summary>
        public WordBookmarks Bookmarks
        {
            get { return new WordBookmarks(this._document.Bookmarks); }
        }

        /// <summary>
        /// Gets a value that indicates the range of the document.
        /// </summary>
        public Range Content
        {
            get { return new Range(this._document.Content); }
        }

        /// <summary>
        /// Gets a value that indicates the name of the document.
        /// </summary>
        public string Name
        {
            get { return _document.Name; }
        }

        /// <summary>
        /// Gets the collection of styles for the document.
        /// </summary>
        public WordStyles Styles
        {
            get { return new WordStyles(this._document.Styles); }
        }

        /// <summary>
        /// Appends a new line.
        /// </summary>
        public void AppendLine()
        {
            // The end position is read afresh because any earlier append moves the end of the
            // document.
            int end = this.Bookmarks["\\EndOfDoc"].Start;

            // A collapsed range with equal start and end is an insertion point, so setting its
            // text inserts rather than replaces.
            Range range = this.Range(end, end);
            // Environment.NewLine is "\r\n", so two characters are inserted at the end.
            range.Text = Environment.NewLine;
            range.Select();

            // Set the style for the newly added text.
            range.Style = BuiltInStyle.Normal;
        }

        /// <summary>
        /// Appends the specified text.
        /// </summary>
        /// <param name="text"></param>
        public void AppendLine(String text)
        {
            // The text goes in first and the line break after it, so the break follows the text.
            // Swapping the order would put the text on a new line instead.
            this.AppendText(text);

            // The end is looked up again after AppendText, because that call has already moved it.
            int end = this.Bookmarks["\\EndOfDoc"].Start;

            Range range = this.Range(end, end);
            range.Text = Environment.NewLine;
            range.Select();
        }

        /// <summary>
        /// Appends the specified text with the specified style.
        /// </summary>
        /// <param name="text"></param>
        public void AppendLine(String text, BuiltInStyle style)
        {
            this.AppendText(text, style);

            int end = this.Bookmarks["\\EndOfDoc"].Start;

            Range range = this.Range(end, end);
            range.Text = Environment.NewLine;
            range.Select();
        }

        /// <summary>
        /// Appends the specified text with the specified style.
        /// </summary>
        /// <param name="text"></param>
        public void AppendLine(String text, WordStyle style)
        {
            this.AppendText(text, style);

            int end = this.Bookmarks["\\EndOfDoc"].Start;

            Range range = this.Range(end, end);
            range.Text = Environment.NewLine;
            range.Select();
        }

        /// <summary>
        /// Appends the specified text with the specified style.
        /// </summary>
        /// <param name="text"></param>
        public void AppendLine(String text, BuiltInStyle style, Alignment alignment)
        {
            this.AppendText(text, style, alignment);

            int end = this.Bookmarks["\\EndOfDoc"].Start;

            Range range = this.Range(end, end);
            range.Text = Environment.NewLine;
            range.Select();
        }

        /// <summary>
        /// Appends the specified text with the specified style.
        /// </summary>
        /// <param name="text"></param>
        public void AppendLine(String text, WordStyle style, Alignment alignment)
        {
            this.AppendText(text, style, alignment);

            int end = this.Bookmarks["\\EndOfDoc"].Start;

            Range range = this.Range(end, end);
            range.Text = Environment.NewLine;
            range.Select();
        }

        /// <summary>
        /// Appends the specified text with the specified style.
        /// </summary>
        /// <param name="text"></param>
        public void AppendLine(String text, bool bold, bool italic)
        {
            this.AppendText(text, bold, italic);

            int end = this.Bookmarks["\\EndOfDoc"].Start;

            Range range = this.Range(end, end);
            range.Text = Environment.NewLine;
            range.Select();
        }

        /// <summary>
        /// Appends the specified text with the specified style.
        /// </summary>
        /// <param name="text"></param>
        public void AppendLine(String text, bool bold, bool italic, Alignment alignment)
        {
            this.AppendText(text, bold, italic, alignment);

            int end = this.Bookmarks["\\EndOfDoc"].Start;

            Range range = this.Range(end, end);
            range.Text = Environment.NewLine;
            range.Select();
        }

        /// <summary>
        /// Appends the specified text to the end of this document.
        /// </summary>
        /// <param name="text"></param>
        public void AppendText(String text)
        {
            // This overload reads Start of the end bookmark, while the style overloads below read
            // End.
            int end = this.Bookmarks["\\EndOfDoc"].Start;

            Range range = this.Range(end, end);
            // Setting Text on a collapsed range widens the range to cover the inserted text, so
            // the style below applies to that text.
            range.Text = text;

            // Set the style for the newly added text.
            range.Style = BuiltInStyle.Normal;
        }

        /// <summary>
        /// Appends the specified text to the end of this document
        /// with the specified formatting.
        /// </summary>
        /// <param name="text"></param>
        public void AppendText(String text, BuiltInStyle style)
        {
            // This overload reads End of the end bookmark, where the plain-text overloads read
            // Start.
            int end = this.Bookmarks["\\EndOfDoc"].End;

            Range range = this.Range(end, end);
            range.Text = text;
            range.Select();
            // The style is applied after the text is set, so it covers the inserted text and not
            // an empty insertion point.
            range.Style = style;
        }

        /// <summary>
        /// Appends the specified text to the end of this document
        /// with the specified formatting.
        /// </summary>
        /// <param name="text"></param>
        public void AppendText(String text, WordStyle style)
        {
            int end = this.Bookmarks["\\EndOfDoc"].End;

            Range range = this.Range(end, end);
            range.Text = text;
            range.Select();
            // Word needs the underlying interop style object, so the wrapper is unwrapped through
            // ProxyStyle.
            range.Style = style.ProxyStyle;
        }

        /// <summary>
        /// Appends the specified text to the end of this document
        /// with the specified formatting.
        /// </summary>
        /// <param name="text"></param>
        public void AppendText(String text, BuiltInStyle style, Alignment alignment)
        {
            int end = this.Bookmarks["\\EndOfDoc"].End;

            Range range = this.Range(end, end);
            range.Text = text;
            // The style goes on before the alignment. Applying a style can reset paragraph
            // alignment, so the reverse order could lose the alignment.
            range.Style = style;
            range.Alignment = alignment;
        }

        /// <summary>
        /// Appends the specified text to the end of this document
        /// with the specified formatting.
        /// </summary>
        /// <param name="text"></param>
        public void AppendText(String text, WordStyle style, Alignment alignment)
        {
            int end = this.Bookmarks["\\EndOfDoc"].End;

            Range range = this.Range(end, end);
            range.Text = text;
            range.Style = style.ProxyStyle;
            range.Alignment = alignment;
        }

        /// <summary>
        /// Appends the specified text to the end of this document.
        /// </summary>
        /// <param name="text"></param>
        public void AppendText(String text, float size)
        {
            int end = this.Bookmarks["\\EndOfDoc"].Start;

            // This overload passes only a start position, so the range runs from that point with
            // no end given.
            Range range = this.Range(end);
            range.Text = text;

            // Set the style for the newly added text.
            range.Style = BuiltInStyle.Normal;

            range.Font.Size = size;
        }

        /// <summary>
        /// Appends the specified text to the end of this document.
        /// </summary>
        /// <param name="text"></param>
        public void AppendText(String text, bool bold, bool italic)
        {
            int end = this.Bookmarks["\\EndOfDoc"].Start;

            Range range = this.Range(end);
            range.Text = text;

            // Set the style for the newly added text.
            range.Style = BuiltInStyle.Normal;

            range.Bold = bold;
            range.Italic = italic;
        }

        /// <summary>
        /// Appends the specified text to the end of this document.
        /// </summary>
        /// <param name="text"></param>
        public void AppendText(String text, bool bold, bool italic, Alignment alignment)
        {
            int end = this.Bookmarks["\\EndOfDoc"].Start;

            Range range = this.Range(end, end);
            range.Text = text;
            range.Select();

            // Set the style for the newly added text.
            range.Style = BuiltInStyle.Normal;

            range.Bold = bold;
            range.Italic = italic;
            range.Alignment = alignment;
        }

        /// <summary>
        /// Appends the specified text to the end of this document.
        /// </summary>
        /// <param name="text"></param>
        public void AppendText(String text, float size, bool bold, bool italic)
        {
            int end = this.Bookmarks["\\EndOfDoc"].Start;

            Range range = this.Range(end, end);
            range.Text = text;

            // Set the style for the newly added text.
            range.Style = BuiltInStyle.Normal;

            range.Bold = bold;
            range.Italic = italic;
            range.Font.Size = size;
        }

        /// <summary>
        /// Determines whether this instance is equal to the specified object.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(WordDocument other)
        {
            // This compares references to the wrapped interop object. Two wrappers count as equal
            // only when they hold the same document reference.
            return (other != null && this._document == other._document);
        }

        /// <summary>
        /// Returns a Range that starts at the specified character position.
        /// </summary>
        /// <param name="start"></param>
        /// <returns></returns>
        public Range Range(int start)
        {
            object wdStart = start;
            // Missing.Value leaves the optional End argument unspecified for the COM call.
            object wdEnd = Missing.Value;

            return new Range(this._document.Range(wdStart, wdEnd));
        }

        /// <summary>
        /// Returns a Range that starts and ends at the specified character positions.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public Range Range(int start, int end)
        {
            object wdStart = start;
            object wdEnd = end;

            return new Range(this._document.Range(wdStart, wdEnd));
        }
    } // LORVIVIO.Interop.Microsoft.Office.Word.WordDocument {Class}
} // LORVIVIO.Interop.Microsoft.Office.Word {Namespace}
