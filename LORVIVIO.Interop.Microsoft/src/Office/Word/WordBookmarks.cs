using System;

namespace LORVIVIO.Interop.Microsoft.Office.Word
{
    /// <summary>
    /// Wraps a document's bookmark collection, including the built-in ones such as
    /// <see cref="PredefinedBookmarks.End"/>.
    /// </summary>
    public class WordBookmarks
    {
        /// <summary>
        /// Gets the Microsoft.Office.Interop.Word.Bookmarks collection that this instance
        /// of this class is wrapping underneath.
        /// </summary>
        private IBookmarks _bookmarks;

        /// <summary>
        /// Initialises a new instance of the <see cref="WordBookmarks"/> class.
        /// </summary>
        internal WordBookmarks(IBookmarks bookmarks)
        {
            _bookmarks = bookmarks;
        }

        /// <summary>
        /// Gets the bookmark with the specified name; each get reads the live bookmark.
        /// </summary>
        public WordBookmark this[String name]
        {
            get { return new WordBookmark(this._bookmarks.Item(name)); }
        }
    } // LORVIVIO.Interop.Microsoft.Office.Word.WordBookmarks {Class}

    /// <summary>
    /// Wraps one Word bookmark.
    /// </summary>
    public class WordBookmark
    {
        /// <summary>
        /// Gets the Microsoft.Office.Interop.Word.Bookmark that this instance
        /// of this class is wrapping underneath.
        /// </summary>
        private IBookmark _bookmark;

        /// <summary>
        /// Initialises a new instance of the <see cref="WordBookmark"/> class.
        /// </summary>
        internal WordBookmark(IBookmark bookmark)
        {
            _bookmark = bookmark;
        }

        /// <summary>
        /// Gets the ending character position of the bookmark.
        /// </summary>
        public int End
        {
            get { return this._bookmark.End; }
        }

        /// <summary>
        /// Gets the starting character position of the bookmark.
        /// </summary>
        public int Start
        {
            get { return this._bookmark.Start; }
        }
    } // LORVIVIO.Interop.Microsoft.Office.Word.WordBookmark {Class}
} // LORVIVIO.Interop.Microsoft.Office.Word {Namespace}
