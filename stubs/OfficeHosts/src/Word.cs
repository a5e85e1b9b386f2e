// Stands in for the Microsoft Word application (ProgId "Word.Application"): documents that keep the
// text written into them, with the styles and character formats applied to each span of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace OfficeHosts.Word
{
    /// <summary>
    /// Word's application object.
    /// </summary>
    [ProgId("Word.Application")]
    public class Application
    {
        public Application()
        {
            this.Documents = new Documents();
        }

        public Documents Documents { get; private set; }

        /// <summary>
        /// True once Quit has been called.
        /// </summary>
        public bool HasQuit { get; private set; }

        public void Quit([Optional] object saveChanges, [Optional] object originalFormat, [Optional] object routeDocument)
        {
            this.HasQuit = true;
        }
    }

    /// <summary>
    /// The open documents; Item takes a one-based number or a name.
    /// </summary>
    public class Documents
    {
        private readonly List<Document> _documents = new List<Document>();

        public int Count { get { return _documents.Count; } }

        public Document Add()
        {
            return this.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value);
        }

        public Document Add([Optional] object template, [Optional] object newTemplate, [Optional] object documentType, [Optional] object visible)
        {
            Document document = new Document("Document" + (_documents.Count + 1), String.Empty);
            _documents.Add(document);
            return document;
        }

        /// <summary>
        /// Opens a text file as a document.
        /// </summary>
        public Document Open(object fileName)
        {
            String path = (String)fileName;
            Document document = new Document(Path.GetFileName(path), File.ReadAllText(path));
            _documents.Add(document);
            return document;
        }

        public Document Item(object index)
        {
            String name = index as String;
            Document document = (name != null
                ? _documents.FirstOrDefault(d => String.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase))
                : _documents.ElementAtOrDefault(Convert.ToInt32(index) - 1));
            if (document == null)
                throw new COMException("The requested member of the collection does not exist.");
            return document;
        }
    }

    /// <summary>
    /// One format applied to a span of a document: the property ("Style", "Bold", "Italic",
    /// "Size", "Alignment") and its value.
    /// </summary>
    public class Format
    {
        public int Start { get; set; }
        public int End { get; set; }
        public String Property { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// A document: its text, and the formats applied to spans of it in the order applied.
    /// </summary>
    public class Document
    {
        private readonly StringBuilder _text;

        internal Document(String name, String text)
        {
            this.Name = name;
            _text = new StringBuilder(text);
            this.Formats = new List<Format>();
            this.Styles = new Styles();
            this.Bookmarks = new Bookmarks(this);
        }

        public String Name { get; private set; }

        public String Text { get { return _text.ToString(); } }

        public List<Format> Formats { get; private set; }

        public Styles Styles { get; private set; }

        public Bookmarks Bookmarks { get; private set; }

        public Range Content { get { return new Range(this, 0, _text.Length); } }

        /// <summary>
        /// The range between two character positions; an end left out is the end of the
        /// document.
        /// </summary>
        public Range Range([Optional] object start, [Optional] object end)
        {
            int from = (start == null || start is Missing ? 0 : Convert.ToInt32(start));
            int to = (end == null || end is Missing ? _text.Length : Convert.ToInt32(end));
            if (from < 0 || to < from || to > _text.Length)
                throw new COMException("The range is outside the document.");
            return new Range(this, from, to);
        }

        internal void Replace(int start, int end, String text)
        {
            _text.Remove(start, end - start).Insert(start, text ?? String.Empty);
        }

        internal void Apply(int start, int end, String property, object value)
        {
            this.Formats.Add(new Format { Start = start, End = end, Property = property, Value = value });
        }

        /// <summary>
        /// The value last applied to the property over the position; null when none was.
        /// </summary>
        internal object ValueAt(int position, String property)
        {
            Format format = this.Formats.LastOrDefault(f => f.Property == property && f.Start <= position && position <= f.End);
            return (format != null ? format.Value : null);
        }
    }

    /// <summary>
    /// A span of a document. Setting Text replaces the span, which then covers the new text.
    /// </summary>
    public class Range
    {
        private readonly Document _document;

        internal Range(Document document, int start, int end)
        {
            _document = document;
            this.Start = start;
            this.End = end;
            this.Font = new Font(this);
            this.Paragraphs = new Paragraphs(this);
        }

        public int Start { get; set; }

        public int End { get; set; }

        public String Text
        {
            get { return _document.Text.Substring(this.Start, this.End - this.Start); }
            set
            {
                _document.Replace(this.Start, this.End, value);
                this.End = this.Start + (value ?? String.Empty).Length;
            }
        }

        /// <summary>
        /// Gets the applied style; sets a style given as a built-in style number, a name or a
        /// style of the document.
        /// </summary>
        public object Style
        {
            get { return _document.ValueAt(this.Start, "Style") ?? _document.Styles.Item(-1); }
            set { _document.Apply(this.Start, this.End, "Style", (value as Style) ?? _document.Styles.Item(value)); }
        }

        public int Bold
        {
            get { return Convert.ToInt32(this.Get("Bold") ?? 0); }
            set { this.Set("Bold", value); }
        }

        public int Italic
        {
            get { return Convert.ToInt32(this.Get("Italic") ?? 0); }
            set { this.Set("Italic", value); }
        }

        public Font Font { get; set; }

        public Paragraphs Paragraphs { get; private set; }

        /// <summary>
        /// True once the range has been selected.
        /// </summary>
        public bool IsSelected { get; private set; }

        public void Select()
        {
            this.IsSelected = true;
        }

        public void Copy()
        {
        }

        internal object Get(String property)
        {
            return _document.ValueAt(this.Start, property);
        }

        internal void Set(String property, object value)
        {
            _document.Apply(this.Start, this.End, property, value);
        }
    }

    /// <summary>
    /// The paragraphs of a range; their alignment is a number (0 left, 1 centre, 2 right, 3
    /// justify).
    /// </summary>
    public class Paragraphs
    {
        private readonly Range _range;

        internal Paragraphs(Range range)
        {
            _range = range;
        }

        public int Alignment
        {
            get { return Convert.ToInt32(_range.Get("Alignment") ?? 0); }
            set { _range.Set("Alignment", value); }
        }
    }

    /// <summary>
    /// Character format of a range (applied to its span) or of a style (kept on the style).
    /// </summary>
    public class Font
    {
        private readonly Range _range;
        private readonly Dictionary<String, object> _values = new Dictionary<String, object>();

        internal Font(Range range)
        {
            _range = range;
        }

        public int Bold { get { return Convert.ToInt32(this.Get("Bold") ?? 0); } set { this.Set("Bold", value); } }
        public int Italic { get { return Convert.ToInt32(this.Get("Italic") ?? 0); } set { this.Set("Italic", value); } }
        public int Color { get { return Convert.ToInt32(this.Get("Color") ?? 0); } set { this.Set("Color", value); } }
        public String NameAscii { get { return (String)this.Get("NameAscii") ?? "Calibri"; } set { this.Set("NameAscii", value); } }
        public float Size { get { return Convert.ToSingle(this.Get("Size") ?? 11.0f); } set { this.Set("Size", value); } }

        private object Get(String property)
        {
            object value;
            return (_range != null ? _range.Get(property) : (_values.TryGetValue(property, out value) ? value : null));
        }

        private void Set(String property, object value)
        {
            if (_range != null)
                _range.Set(property, value);
            else
                _values[property] = value;
        }
    }

    /// <summary>
    /// Paragraph format of a style; LineSpacingRule is a number.
    /// </summary>
    public class ParagraphFormat
    {
        public float LineSpacing { get; set; }
        public int LineSpacingRule { get; set; }
        public float SpaceAfter { get; set; }
        public float SpaceBefore { get; set; }
    }

    /// <summary>
    /// A style; built-in ones carry a negative number.
    /// </summary>
    public class Style
    {
        internal Style(String name, int builtInNumber, int type)
        {
            this.NameLocal = name;
            this.BuiltInNumber = builtInNumber;
            this.Type = type;
            this.Font = new Font(null);
            this.ParagraphFormat = new ParagraphFormat();
            this.Description = String.Empty;
        }

        public int BuiltInNumber { get; private set; }
        public bool BuiltIn { get { return this.BuiltInNumber < 0; } }
        public Style BaseStyle { get; set; }
        public String Description { get; set; }
        public Font Font { get; private set; }
        public String NameLocal { get; set; }
        public bool NoSpaceBetweenParagraphsOfSameStyle { get; set; }
        public ParagraphFormat ParagraphFormat { get; private set; }
        public bool QuickStyle { get; set; }
        public int Type { get; private set; }
    }

    /// <summary>
    /// The styles of a document: Normal (-1) and those added.
    /// </summary>
    public class Styles
    {
        private readonly List<Style> _styles = new List<Style> { new Style("Normal", -1, 1) };

        public int Count { get { return _styles.Count; } }

        public Style Add(String name, object type)
        {
            if (_styles.Any(s => String.Equals(s.NameLocal, name, StringComparison.OrdinalIgnoreCase)))
                throw new COMException("A style with that name already exists: '" + name + "'.");
            Style style = new Style(name, 0, (type == null || type is Missing ? 1 : Convert.ToInt32(type)));
            _styles.Add(style);
            return style;
        }

        /// <summary>
        /// A style by name, or by built-in number (an enum value counts as its number).
        /// </summary>
        public Style Item(object index)
        {
            String name = index as String;
            Style style = (name != null
                ? _styles.FirstOrDefault(s => String.Equals(s.NameLocal, name, StringComparison.OrdinalIgnoreCase))
                : _styles.FirstOrDefault(s => s.BuiltInNumber == Convert.ToInt32(index)));
            if (style == null)
                throw new COMException("The requested member of the collection does not exist.");
            return style;
        }
    }

    /// <summary>
    /// The bookmarks of a document: the built-in \StartOfDoc and \EndOfDoc.
    /// </summary>
    public class Bookmarks
    {
        private readonly Document _document;

        internal Bookmarks(Document document)
        {
            _document = document;
        }

        public Bookmark Item(object index)
        {
            String name = index as String;
            if (String.Equals(name, @"\StartOfDoc", StringComparison.OrdinalIgnoreCase))
                return new Bookmark(name, 0);
            if (String.Equals(name, @"\EndOfDoc", StringComparison.OrdinalIgnoreCase))
                return new Bookmark(name, _document.Text.Length);
            throw new COMException("The requested member of the collection does not exist.");
        }
    }

    public class Bookmark
    {
        internal Bookmark(String name, int position)
        {
            this.Name = name;
            this.Start = position;
            this.End = position;
        }

        public String Name { get; private set; }
        public int Start { get; set; }
        public int End { get; set; }
    }
}
