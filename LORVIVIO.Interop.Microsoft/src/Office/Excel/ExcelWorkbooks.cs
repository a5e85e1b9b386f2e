using System;

namespace LORVIVIO.Interop.Microsoft.Office.Excel
{
    /// <summary>
    /// A wrapper class for the <see cref="Microsoft.Office.Interop.Excel.Workbooks"/>
    /// class.
    /// </summary>
    /// <remarks>
    /// For more information on this class members and what they do, please see the
    /// <see href="https://msdn.microsoft.com/en-us/library/microsoft.office.interop.excel.workbooks.aspx">
    /// Microsoft.Office.Interop.Excel.Workbooks documentation</see>.
    /// </remarks>
    public class ExcelWorkbooks
    {
        /// <summary>
        /// Gets the <see cref="Microsoft.Office.Interop.Excel.Workbooks"/> collection
        /// that this instance of this class is wrapping underneath.
        /// </summary>
        private IWorkbooks _workbooks;

        /// <summary>
        /// Initialises a new instance of the <see cref="ExcelWorkbooks"/> class.
        /// </summary>
        internal ExcelWorkbooks(IWorkbooks sheets)
        {
            _workbooks = sheets;
        }

        /// <summary>
        /// Gets the number of items in this collection.
        /// </summary>
        public int Count
        {
            get { return this._workbooks.Count; }
        }

        /// <summary>
        /// Gets a workbook in this collection that has the specified index.
        /// </summary>
        public ExcelWorkbook this[int index]
        {
            get
            {
                // The index is boxed as a long for the COM Variant. Excel collections are 1-based,
                // so 1 is the first workbook.
                object wdIndex = (long)index;

                return new ExcelWorkbook(this._workbooks.Item(wdIndex));
            }
        }

        /// <summary>
        /// Appends a new workbook to the collection.
        /// </summary>
        public ExcelWorksheet Add(String worksheetName)
        {
            // A new workbook comes with its default sheets. The named sheet is added next, and all
            // the other sheets are then removed.
            ExcelWorkbook workbook = new ExcelWorkbook(this._workbooks.Add());
            ExcelWorksheet worksheet = workbook.Worksheets.Add(worksheetName);
            
            // This relies on the new sheet sitting at index 1, placed before the default sheets.
            // The loop deletes from the highest index down to 2 so that deleting never shifts an
            // index still to be visited. For example, with 4 sheets it deletes 4, 3 and 2, leaving
            // only the new one.
            for (Int32 i = workbook.Worksheets.Count; i > 1; --i)
            {
                workbook.Worksheets[i].Delete();
            }

            return worksheet;
        }
    } // LORVIVIO.Interop.Microsoft.Office.Excel.ExcelWorkbooks {Class}
} // LORVIVIO.Interop.Microsoft.Office.Excel {Namespace}
