/*
 * Declares the Excel object model members that the wrappers call, chained from the application
 * down to cell ranges. The application gives workbooks, a workbook gives its worksheets, and a
 * worksheet's get_Range gives an IRange for values, filters and column sizing. Only IRange and
 * AutoFilterOperator are public; the other interfaces stay internal behind wrappers such as
 * ExcelWorksheets.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace LORVIVIO.Interop.Microsoft.Office.Excel
{
    #region Enumerations
    /// <summary>
    /// How the two criteria of an AutoFilter combine; values mirror the native constants.
    /// </summary>
    public enum AutoFilterOperator
    {
        /// <summary>
        /// A row stays shown only if both criteria hold.
        /// </summary>
        xlAnd = 1,
        /// <summary>
        /// A row stays shown if either criterion holds.
        /// </summary>
        xlOr = 2,
    } // AutoFilterOperator
    #endregion // Enumerations

    #region Interface Declarations
    /// <summary>
    /// IApplication
    /// </summary>
    /// References:
    /// http://msdn.microsoft.com/en-us/library/microsoft.office.interop.excel.application.aspx
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IApplication
    {
        string Name { get; }
        string Version { get; }
        bool Visible { get; set; }
        IWorkbooks Workbooks { get; }
        /// <summary>
        /// Closes the Excel application itself, not just one workbook.
        /// </summary>
        void Quit();
    } // IApplication

    /// <summary>
    /// IWorkbooks
    /// </summary>
    /// References:
    /// http://msdn.microsoft.com/en-us/library/microsoft.office.interop.excel.workbooks.aspx
    /// http://www.codeproject.com/Articles/158205/How-To-Automate-Excel-Using-NET
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IWorkbooks
    {
        int Count { get; }
        IWorkbook Add();
        /// <summary>
        /// The index is an object, so either a one-based number or a workbook name can be given.
        /// </summary>
        IWorkbook Item(Object index);
    } // IWorkbooks

    /// <summary>
    /// IWorkbook
    /// </summary>
    /// References:
    /// http://msdn.microsoft.com/en-us/library/microsoft.office.interop.excel.workbook.aspx
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IWorkbook
    {
        string Name { get; }
        IWorksheets Worksheets { get; }
    } // IWorkbook

    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IWorksheets
    {
        int Count { get; }
        /// <summary>
        /// ExcelWorksheets boxes its int index and passes it on unchanged, so positions here are
        /// one-based; a sheet name also works.
        /// </summary>
        IWorksheet this[Object index] { get; }
        /// <summary>
        /// ExcelWorksheets.Add sets Name on the returned sheet straight after this call.
        /// </summary>
        IWorksheet Add();
    } // IWorksheets

    /// <summary>
    /// IWorksheet
    /// </summary>
    /// References:
    /// http://msdn.microsoft.com/en-us/library/microsoft.office.interop.excel._worksheet.aspx
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    internal interface IWorksheet
    {
        void Delete();
        string Name { get; set; }
        /// <summary>
        /// Takes an A1-style address such as B2 or A1:C3.
        /// </summary>
        IRange get_Range(string cell);
    } // IWorksheet

    /// <summary>
    /// IRange
    /// </summary>
    /// References:
    /// http://msdn.microsoft.com/en-us/library/microsoft.office.interop.excel._range.aspx
    [SuppressMessage("Microsoft.Interoperability", "CA1403:AutoDualInterfaceMustBeMarkedComVisible")]
    public interface IRange
    {
        /// <summary>
        /// Field is the column that criteria1 and criteria2 test, counted from the range's first
        /// column; filter says how the two criteria combine.
        /// </summary>
        object AutoFilter(
            [In, Optional] object field,
            [In, Optional] object criteria1,
            [In, Optional] AutoFilterOperator filter,
            [In, Optional] object criteria2,
            [In, Optional] object visibleDropDown);
        
        object AutoFit();

        /// <summary>
        /// The raw cell value; a multi-cell range gives a two-dimensional array.
        /// </summary>
        object Value2 { get; set; }
        object ColumnWidth { get; set; }
        IRange EntireColumn { get; }
        IRange EntireRow { get; }

        void Select();

    } // IRange
    #endregion // Interface Declaration
} // LORVIVIO.Interop.Microsoft.Office.Excel namespace
