using System;

namespace LORVIVIO.Interop.Microsoft.Office.Excel
{
    /// <summary>
    /// Wraps one Excel workbook. Every property reads the live interop object.
    /// </summary>
    public class ExcelWorkbook
    {
        /// <summary>
        /// Gets the Microsoft.Office.Interop.Excel.Workbook that this instance
        /// of this class is wrapping underneath.
        /// </summary>
        private IWorkbook _workbook;

        /// <summary>
        /// Initialises a new instance of the <see cref="ExcelWorkbook"/> class.
        /// </summary>
        internal ExcelWorkbook(IWorkbook workbook)
        {
            _workbook = workbook;
        }

        /// <summary>
        /// Gets the name of the workbook.
        /// </summary>
        public String Name
        {
            get { return _workbook.Name; }
        }

        /// <summary>
        /// Gets the collection of worksheets in this workbook.
        /// </summary>
        public ExcelWorksheets Worksheets
        {
            // Each get wraps the live worksheet collection anew, so counts reflect deletions made
            // through earlier wrappers.
            get { return new ExcelWorksheets(this._workbook.Worksheets); }
        }
    } // LORVIVIO.Interop.Microsoft.Office.Excel.ExcelWorkbook {Class}
} // LORVIVIO.Interop.Microsoft.Office.Excel {Namespace}
