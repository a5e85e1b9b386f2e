using System;

namespace LORVIVIO.Interop.Microsoft.Office.Excel
{
    /// <summary>
    /// Wraps one Excel worksheet. Every property reads the live interop object.
    /// </summary>
    public class ExcelWorksheet
    {
        /// <summary>
        /// Gets the Microsoft.Office.Interop.Excel.Worksheet that this instance
        /// of this class is wrapping underneath.
        /// </summary>
        private IWorksheet _worksheet;

        /// <summary>
        /// Initialises a new instance of the <see cref="ExcelWorksheet"/> class.
        /// </summary>
        internal ExcelWorksheet(IWorksheet worksheet)
        {
            _worksheet = worksheet;
        }

        /// <summary>
        /// Gets or sets the name of the worksheet.
        /// </summary>
        public String Name
        {
            get { return _worksheet.Name; }
            set { _worksheet.Name = value; }
        }

        /// <summary>
        /// Gets the range of the specified cell or cells (e.g. "A1" or "A1:C4"); its Value2 reads
        /// and writes the cell values.
        /// </summary>
        public IRange Range(String cell)
        {
            return _worksheet.get_Range(cell);
        }

        /// <summary>
        /// Deletes the worksheet from its workbook.
        /// </summary>
        public void Delete()
        {
            _worksheet.Delete();
        }
    } // LORVIVIO.Interop.Microsoft.Office.Excel.ExcelWorksheet {Class}
} // LORVIVIO.Interop.Microsoft.Office.Excel {Namespace}
