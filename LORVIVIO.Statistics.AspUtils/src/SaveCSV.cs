/*
 * Turns a posted JSON table into a CSV file download from an ASP.NET page. Page_Load runs on every
 * request and resets a per-session flag. On a postback with non-empty CsvData, it passes that JSON
 * and the CsvFilename field to ExportCSV, which sets the flag and writes the file. Render runs
 * later, reads the same flag, and either draws the page or only flushes the CSV, so page markup is
 * never appended to the download.
 */
#region references
using System;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
#endregion

namespace LORVIVIO.Statistics.AspUtils
{
    #region classes
    /// <summary>
    /// Each entry is written as one whole output line, so ColumnNames holds a header line that is
    /// already joined, not a single cell.
    /// </summary>
    public class columns
    {
        public string ColumnNames;
    }

    public class rows
    {
        public string row;
    }

    [Serializable]
    public class TableData
    {
        public columns[] Columns;
        public rows[] Rows;
    }
    #endregion

    #region page
    public class SaveCSV: System.Web.UI.Page
    {
        #region protected fields
        protected System.Web.UI.HtmlControls.HtmlForm CsvForm;

        protected System.Web.UI.WebControls.Button ExportCSVButton;

        protected System.Web.UI.HtmlControls.HtmlInputHidden CsvData;
        protected System.Web.UI.HtmlControls.HtmlInputHidden CsvFilename;
        #endregion

        #region Page_Load()
        /// <summary>
        /// Handles Page_Load event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
    	protected void Page_Load(object sender, EventArgs e)
        {
            // Reset on every request so that a true value left by an earlier export in the same
            // session does not stop this page from rendering.
            Session["_bExportCSVCalled"] = "false";
            if (IsPostBack)
            {
                String csvData = Context.Request.Form["CsvData"];
                String csvFilename = Context.Request.Form["CsvFilename"];
                if (String.IsNullOrEmpty(csvData))
                {
                    return;
                }
                ExportCSV(csvData, csvFilename);
            }
        }
        #endregion

        #region ExportCSV()
        /// <summary>
		/// Export the CSV file to the user
		/// </summary>
		public void ExportCSV(String sData, String sFilename)
        {
            Session["_bExportCSVCalled"] = "true";

            string csvFilename;
            // A null name falls back to Data.csv; an empty string is not null and is used as it
            // is.
            if (sFilename != null)
                csvFilename = sFilename.ToString();
            else
                csvFilename = "Data.csv";
            Context.Response.Clear();
            Context.Response.BufferOutput = true;
            Context.Response.ContentType = "text/csv";
            Context.Response.AddHeader("Content-Disposition", "attachment; filename=" + csvFilename);

            var serializer = new JavaScriptSerializer();
            TableData tableData = serializer.Deserialize<TableData>(sData);

            // Example: {"Columns":[{"ColumnNames":"a,b"}],"Rows":[{"row":"1,2"}]} produces the
            // lines a,b and 1,2. If the JSON has no Columns or Rows, that array is null and
            // reading Length throws.
            int upper_bound = tableData.Columns.Length;
            for (int j = 0; j < upper_bound; j++)
            {
                    Context.Response.Write(tableData.Columns[j].ColumnNames);
                    Context.Response.Write(Environment.NewLine);
            }
            upper_bound = tableData.Rows.Length;
            for (int i = 0; i < upper_bound; i++)
            {
                    Context.Response.Write(tableData.Rows[i].row);
                    Context.Response.Write(Environment.NewLine);          
            }
            Context.ApplicationInstance.CompleteRequest();
		}
        #endregion
    
        #region Overrides
        protected override void Render(HtmlTextWriter writer)
        {
            // Convert.ToBoolean turns the stored "true"/"false" string into a bool, and a missing
            // session value gives false.
            bool exportCsvCalled = Convert.ToBoolean(Session["_bExportCSVCalled"]);
            if (!exportCsvCalled)
            {
                base.Render(writer);
            }
            else
            {
                Context.Response.Flush();
            }
        }
        #endregion
    }
    #endregion
}
