using System;
using System.Reflection;

namespace LORVIVIO.Interop.Microsoft.Office.Word
{
    /// <summary>
    /// A wrapper class for the Microsoft.Office.Interop.Word.Application class: starts Word and
    /// hands out its documents.
    /// </summary>
    public class WordApplication
    {
        /// <summary>
        /// The ProgId Word registers its application object under.
        /// </summary>
        private const String PROG_ID = "Word.Application";

        /// <summary>
        /// Gets the Microsoft.Office.Interop.Word.Application that this instance of this class is
        /// wrapping underneath.
        /// </summary>
        private IApplication _application;

        /// <summary>
        /// Initialises a new instance of the <see cref="WordApplication"/> class.
        /// </summary>
        internal WordApplication(IApplication application)
        {
            // The application object is held, not owned. Quit must be called explicitly to close
            // Word.
            _application = application;
        }

        /// <summary>
        /// Starts Microsoft Word and wraps its application object.
        /// </summary>
        /// <exception cref="System.Runtime.InteropServices.COMException">
        /// Word is not installed.
        /// </exception>
        public static WordApplication Create()
        {
            return new WordApplication((IApplication)COMWrapper.CreateInstance(PROG_ID, typeof(IApplication)));
        }

        /// <summary>
        /// Gets the collection of open documents.
        /// </summary>
        public WordDocuments Documents
        {
            // A new wrapper is made on each get over the live document collection.
            get { return new WordDocuments(this._application.Documents); }
        }

        /// <summary>
        /// Quits Microsoft Word; Word asks the user about unsaved documents.
        /// </summary>
        public void Quit()
        {
            object wdMissing = Missing.Value;
            this._application.Quit(wdMissing, wdMissing, wdMissing);
        }
    } // LORVIVIO.Interop.Microsoft.Office.Word.WordApplication {Class}
} // LORVIVIO.Interop.Microsoft.Office.Word {Namespace}
