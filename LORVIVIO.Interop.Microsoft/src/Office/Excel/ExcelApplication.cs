using System;

namespace LORVIVIO.Interop.Microsoft.Office.Excel
{
    /// <summary>
    /// A wrapper class for the <see cref="Microsoft.Office.Interop.Excel.Application"/>
    /// class.
    /// </summary>
    /// <remarks>
    /// For more information on this class members and what they do, please see the
    /// <see href="https://msdn.microsoft.com/en-us/library/microsoft.office.interop.excel.application.aspx">
    /// Microsoft.Office.Interop.Excel.Application documentation</see>.
    /// </remarks>
    public class ExcelApplication
    {
        /// <summary>
        /// The ProgId Excel registers its application object under.
        /// </summary>
        private const String PROG_ID = "Excel.Application";

        /// <summary>
        /// Gets the <see cref="Microsoft.Office.Interop.Excel.Application"/> that this instance of
        /// this class is wrapping underneath.
        /// </summary>
        private IApplication _application;

        /// <summary>
        /// Initialises a new instance of the <see cref="ExcelApplication"/> class.
        /// </summary>
        internal ExcelApplication(IApplication application)
        {
            // The application object is held, not owned. Quit must be called explicitly to close
            // Excel.
            _application = application;
        }

        /// <summary>
        /// Starts Microsoft Excel and wraps its application object.
        /// </summary>
        /// <exception cref="System.Runtime.InteropServices.COMException">
        /// Excel is not installed.
        /// </exception>
        public static ExcelApplication Create()
        {
            return new ExcelApplication((IApplication)COMWrapper.CreateInstance(PROG_ID, typeof(IApplication)));
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        public String Name
        {
            get { return _application.Name; }
        }

        /// <summary>
        /// Gets the version of Microsoft Office Excel that is currently running.
        /// </summary>
        public String Version
        {
            get { return _application.Version; }
        }

        /// <summary>
        /// Gets the collection of open workbooks in the application.
        /// </summary>
        public ExcelWorkbooks Workbooks
        {
            // A new wrapper is made on each get over the live workbook collection.
            get { return new ExcelWorkbooks(this._application.Workbooks); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Microsoft Excel is visible.
        /// </summary>
        public Boolean Visible
        {
            get { return this._application.Visible; }
            set { this._application.Visible = value; }
        }

        /// <summary>
        /// Quits Microsoft Excel.
        /// </summary>
        public void Quit()
        {
            // Only closes Excel. Nothing here releases the COM reference.
            this._application.Quit();
        }
    } // LORVIVIO.Interop.Microsoft.Office.Excel.ExcelApplication {Class}
} // LORVIVIO.Interop.Microsoft.Office.Excel {Namespace}
