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

            string _sCSVFilename;
            if (sFilename != null)
                _sCSVFilename = sFilename.ToString();
            else
                _sCSVFilename = "Data.csv";
            Context.Response.Clear();
            Context.Response.BufferOutput = true;
            Context.Response.ContentType = "text/csv";
            Context.Response.AddHeader("Content-Disposition", "attachment; filename=" + _sCSVFilename);

            var serializer = new JavaScriptSerializer();
            TableData oCSV = serializer.Deserialize<TableData>(sData);

            int upper_bound = oCSV.Columns.Length;
            for (int j = 0; j < upper_bound; j++)
            {
                    Context.Response.Write(oCSV.Columns[j].ColumnNames);
                    Context.Response.Write(Environment.NewLine);
            }
            upper_bound = oCSV.Rows.Length;
            for (int i = 0; i < upper_bound; i++)
            {
                    Context.Response.Write(oCSV.Rows[i].row);
                    Context.Response.Write(Environment.NewLine);          
            }
            Context.ApplicationInstance.CompleteRequest();
		}
        #endregion
    
        #region Overrides
        protected override void Render(HtmlTextWriter writer)
        {
            bool _bExportCSV = Convert.ToBoolean(Session["_bExportCSVCalled"]);
            if (!_bExportCSV)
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
