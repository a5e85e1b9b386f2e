using System;
using System.Diagnostics.CodeAnalysis;

namespace LORVIVIO.Interop.Microsoft.Office.Word
{
    /// <summary>
    /// Built-in bookmark names understood by the native document; the leading backslash is part of
    /// each name.
    /// </summary>
    public static class PredefinedBookmarks
    {
        public const String End = @"\EndOfDoc";
        public const String Start = @"\StartOfDoc";
    } // PredefinedBookmarks

    /// <summary>
    /// The type of document to create with the Add method.
    /// </summary>
    public enum NewDocumentType
    {
        /// <summary>
        /// A new blank document.
        /// </summary>
        Blank,

        /// <summary>
        /// A new web page.
        /// </summary>
        WebPage,

        /// <summary>
        /// A new e-mail message.
        /// </summary>
        EmailMessage,

        /// <summary>
        /// A Frameset.
        /// </summary>
        Frameset,

        /// <summary>
        /// A new XML document.
        /// </summary>
        Xml,
    } // NewDocumentType

    /// <summary>
    /// Specifies the line spacing.
    /// </summary>
    public enum WdLineSpacing
    {
        /// <summary>
        /// Single-spaced lines
        /// </summary>
        wdLineSpaceSingle = 0,

        /// <summary>
        /// 1-1/2 lines
        /// </summary>
        wdLineSpace1pt5 = 1,

        /// <summary>
        /// Double-spaced lines
        /// </summary>
        wdLineSpaceDouble = 2,

        /// <summary>
        /// The spacing's minimum value is the value specified by LineSpacing. For example, if the value of LineSpacing is 10 points, all lines are at least 10 points apart. 
        /// </summary>
        wdLineSpaceAtLeast = 3,

        /// <summary>
        /// The value of LineSpacing is the exact line spacing. 
        /// </summary>
        wdLineSpaceExactly = 4,

        /// <summary>
        /// The value of LineSpacing is the multiple used to increase or decrease spacing. For example, the value 0.5 displays lines at half their normal height; the value 2 displays them at twice their normal height. 
        /// </summary>
        wdLineSpaceMultiple = 5,
    } // WdLineSpacing

    /// <summary>
    /// Paragraph alignment; values mirror the native paragraph alignment constants.
    /// </summary>
    public enum Alignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Justify = 3,
    } // Alignment

    /// <summary>
    /// Built-in styles; values mirror the native built-in style constants, which are negative.
    /// </summary>
    public enum BuiltInStyle
    {
        Normal = -1,
    } // BuiltInStyle

    ////////////////////////////////////////////////////////////////////////////
    // INTERFACES (ordered)

    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IApplication
    {
        IDocuments Documents { get; }
        /// <summary>
        /// The arguments (save changes, original format, route document) are passed as object so
        /// that they can be omitted.
        /// </summary>
        void Quit(Object saveChanges, Object originalFormat, Object routeDocument);
    } // IApplication

    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IBookmark
    {
        /// <summary>
        /// Start and End are character positions; End must not be less than Start.
        /// </summary>
        int End { get; set; }
        string Name { get; }
        int Start { get; set; }
    } // IBookmark

    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IBookmarks
    {
        /// <summary>
        /// The index is passed as object so either a one-based number or a bookmark name can be
        /// supplied.
        /// </summary>
        IBookmark Item(Object index);
    } // IBookmarks

    /// <summary>
    /// Range takes object positions so that either end may be omitted.
    /// </summary>
    internal interface IDocument
    {
        IBookmarks Bookmarks { get; }
        IRange Content { get; }
        string Name { get; }
        IStyles Styles { get; }
        /// <summary>
        /// Start and end are character offsets into the document content.
        /// </summary>
        IRange Range(Object start, Object end);
    } // IDocument

    /// <summary>
    /// Bold and Italic are integers rather than bool because the native properties are
    /// integer-typed.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    public interface IFont
    {
        /// <summary>
        /// Nonzero means set; zero means cleared.
        /// </summary>
        int Bold { get; set; }
        int Color { get; set; }
        int Italic { get; set; }
        string NameAscii { get; set; }
        float Size { get; set; }
    } // IFont

    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IDocuments
    {
        int Count { get; }
        IDocument Add();
        /// <summary>
        /// Template, new template, document type and visible are passed as object so that each
        /// may be omitted.
        /// </summary>
        IDocument Add(Object template, Object newTemplate, Object documentType, Object visible);
        IDocument Item(Object index);
        IDocument Open(Object fileName);
    } // IDocuments

    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IParagraphFormat
    {
        float LineSpacing { get; set; }
        WdLineSpacing LineSpacingRule { get; set; }
        float SpaceAfter { get; set; }
        float SpaceBefore { get; set; }
    } // IParagraphFormat

    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IParagraphs
    {
        Alignment Alignment { get; set; }
    } // IParagraphs

    /// <summary>
    /// Start and End are character positions; setting Text replaces the text of the range, which
    /// then covers the new text.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IRange
    {
        int Bold { get; set; }
        int End { get; set; }
        IFont Font { get; set; }
        int Italic { get; set; }
        IParagraphs Paragraphs { get; }
        int Start { get; set; }
        /// <summary>
        /// A style name, a BuiltInStyle value or a style object.
        /// </summary>
        object Style { get; set; }
        string Text { get; set; }
        void Copy();
        void Select();
    } // IRange

    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IStyle
    {
        IStyle BaseStyle { get; set; }
        bool BuiltIn { get; }
        string Description { get; }
        IFont Font { get; }
        string NameLocal { get; set; }
        bool NoSpaceBetweenParagraphsOfSameStyle { get; set; }
        IParagraphFormat ParagraphFormat { get; }
        bool QuickStyle { get; set; }
        StyleType Type { get; }
    } // IStyle

    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IStyles
    {
        int Count { get; }
        /// <summary>
        /// Type is passed as object so it can be omitted and the native default used.
        /// </summary>
        IStyle Add(string name, Object type);
        /// <summary>
        /// Two overloads let a style be found either by built-in identifier or by local name.
        /// </summary>
        IStyle Item(BuiltInStyle style);
        IStyle Item(string name);
    } // IStyles

    /// <summary>
    /// Values mirror the native style type constants and must keep these numbers.
    /// </summary>
    public enum StyleType
    {
        Paragraph = 1,
        Character = 2,
        Table = 3,
        List = 4,
        ParagraphOnly = 5,
        Linked = 6,
    }
} // LORVIVIO.Interop.Microsoft.Office.Word
