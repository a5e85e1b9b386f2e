using System;
using System.Reflection;

namespace LORVIVIO.Interop.Microsoft.Office.Word
{
    /// <summary>
    /// Wraps Word's collection of open documents. Each call wraps the result in a new WordDocument.
    /// </summary>
    public class WordDocuments
    {
        /// <summary>
        /// Gets the Microsoft.Office.Interop.Word.Document collection that this instance
        /// of this class is wrapping underneath.
        /// </summary>
        private IDocuments _documents;

        /// <summary>
        /// Initialises a new instance of the <see cref="WordDocuments"/> class.
        /// </summary>
        internal WordDocuments(IDocuments documents)
        {
            _documents = documents;
        }

        /// <summary>
        /// Gets the number of items in this collection.
        /// </summary>
        public int Count
        {
            get { return this._documents.Count; }
        }

        /// <summary>
        /// Gets the Document with the specified index.
        /// </summary>
        public WordDocument this[int index]
        {
            get
            {
                // The index is boxed as a long because the COM Item method takes a Variant.
                object wdIndex = (long)index;

                return new WordDocument(this._documents.Item(wdIndex));
            }
        }

        /// <summary>
        /// Creates a new document and adds it to the collection of open documents. When 
        /// you create a new document, Microsoft Word uses the current Normal template as the 
        /// basis for the new document.
        /// </summary>
        public WordDocument Add()
        {
            return new WordDocument(this._documents.Add());
        }

        /// <summary>
        /// Creates a new document and adds it to the collection of open documents. When 
        /// you create a new document, Microsoft Word uses the current Normal template as the 
        /// basis for the new document.
        /// </summary>
        public WordDocument Add(bool invisible)
        {
            object wdMissing = Missing.Value;
            // The flag is inverted before being passed. The parameter means "invisible", but
            // Word's Add argument means "visible", so true here opens the document hidden.
            object wdInvisible = !invisible;

            // Missing.Value fills the template, new-template and document-type arguments so that
            // Word uses its defaults.
            return new WordDocument(this._documents.Add(wdMissing, wdMissing, wdMissing, wdInvisible));
        }

        /// <summary>
        /// Creates a new document and adds it to the collection of open documents. 
        /// When you create a new document, Microsoft Word uses the current Normal 
        /// template as the basis for the new document.
        /// </summary>
        public WordDocument Add(NewDocumentType documentType, bool invisible)
        {
            object wdMissing = Missing.Value;
            object wdInvisible = !invisible;
            // The enum is boxed as its integer value so that Word receives the numeric document
            // type.
            object wdDocumentType = (int)documentType;

            return new WordDocument(this._documents.Add(wdMissing, wdMissing, wdDocumentType, wdInvisible));
        }

        /// <summary>
        /// Opens an existing document that's located in the specified file, adds the 
        /// document to the Documents collection, and displays it in a window.
        /// </summary>
        /// <param name="filename"></param>
        public WordDocument Open(String filename)
        {
            return new WordDocument(this._documents.Open(filename));
        }
    } // LORVIVIO.Interop.Microsoft.Office.Word.WordDocuments {Class}
} // LORVIVIO.Interop.Microsoft.Office.Word {Namespace}
