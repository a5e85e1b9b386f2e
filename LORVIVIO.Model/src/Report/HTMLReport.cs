/*
 * Give HTML report subclasses small helpers that each wrap text in one element (H1, H2 or P) on an
 * HtmlTextWriter; stream ownership and disposal come from XMLReport.
 */
using System;
using System.Web.UI;

namespace LORVIVIO.Model.Report
{
    /// <summary>
    /// Abstract base class for all xml report types that generate a html output.
    /// </summary>
    public abstract class HTMLReport : XMLReport
    {
        #region Constructor(s)
        public HTMLReport()
            : base()
        {
        }

        public HTMLReport(String name, String desc)
            : base(name, desc)
        {
        }
        #endregion

        #region Protected Methods
        protected void WriteHeader(HtmlTextWriter writer, String text)
        {
            // RenderBeginTag pushes the tag and RenderEndTag pops it, so each helper leaves the
            // writer's tag stack as it found it, and its element nests inside whatever tag the
            // caller has open.
            writer.RenderBeginTag(HtmlTextWriterTag.H1);
            writer.Write(text);
            writer.RenderEndTag();
        }

        protected void WriteSubHeader(HtmlTextWriter writer, String text)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.H2);
            writer.Write(text);
            writer.RenderEndTag();
        }

        protected void WriteParagraph(HtmlTextWriter writer, String text)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.P);
            writer.Write(text);
            writer.RenderEndTag();
        }
        #endregion
    } // HTMLReport
}
