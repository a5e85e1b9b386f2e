using System;

namespace LORVIVIO.Interop.Microsoft.Office.Excel
{
    /// <summary>
    /// Represents all the worksheet within the current workbook.
    /// </summary>
    /// <remarks>
    /// The index of all the worksheets is started at one.  This has no effect on
    /// wrapper.
    /// </remarks>
    public class ExcelWorksheets
    {
        #region Fields
        /// <summary>
        /// Private reference to the sheets object.
        /// </summary>
        private IWorksheets _sheets;
        #endregion // Fields

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="ExcelWorksheets"/> class using
        /// a native object.
        /// </summary>
        /// <param name="sheets">
        /// Native visual excel object.
        /// </param>
        internal ExcelWorksheets(IWorksheets sheets)
        {
            // The native collection is kept as given; every member below forwards to it, so a null
            // argument only fails on first use.
            _sheets = sheets;
        }
        #endregion // Constructor

        #region Public Properties
        /// <summary>
        /// Gets the number of objects in the collection.
        /// </summary>
        public int Count
        {
            // Read live from the native collection on each call, so it reflects sheets added or
            // deleted since construction.
            get { return _sheets.Count; }
        }

        /// <summary>
        /// Gets a worksheet object by index, the bassis of this index is one and
        /// that is abstracted away by this method.
        /// </summary>
        /// <param name="index">
        /// Specifies the worksheet to return.
        /// </param>
        /// <returns>
        /// A new <see cref="ExcelWorksheet"/> object wrapping the item at the
        /// specified index.
        /// </returns>
        public ExcelWorksheet this[int index]
        {
            get
            {
                // Boxing to object selects the numeric overload of the native indexer, which is
                // one-based; index 1 is the first sheet.
                object objIndex = index;
                // Each call returns a fresh wrapper, so two reads of the same index give distinct
                // wrapper objects.
                return (new ExcelWorksheet(_sheets[objIndex]));
            }
        }

        /// <summary>
        /// Gets a worksheet object by name.
        /// </summary>
        /// <param name="name">
        /// Specifies the worksheet to return.
        /// </param>
        /// <returns>
        /// A new <see cref="ExcelWorksheet"/> object wrapping the item with the
        /// specified name.
        /// </returns>
        public ExcelWorksheet this[String name]
        {
            get { return (new ExcelWorksheet(_sheets[name])); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Adds a new worksheet.
        /// </summary>
        public ExcelWorksheet Add(String name)
        {
            // The sheet is created first and only then renamed; if setting the name fails, the new
            // sheet is left in the workbook with its default name.
            ExcelWorksheet ws = new ExcelWorksheet(_sheets.Add());
            ws.Name = name;
            return ws;
        }
        #endregion // Methods
    } // ExcelWorksheets
} // LORVIVIO.Interop.Microsoft.Office.Excel namespace
