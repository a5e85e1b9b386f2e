/*
 * Fetches a ticket from a Tableau server for a posted username and returns it to the caller as
 * JSON. Page_Load reads the TableauUsername and TableauUrl request values and calls getTicket only
 * when both are present. getTicket checks the URL's host against the TableauServer app setting,
 * then POSTs the username there. It writes either {Ticket} or {ErrorNumber, Description} and ends
 * the response, so no page markup follows the JSON.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Net;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Script.Serialization;


namespace LORVIVIO.Statistics.AspUtils
{
    public class TableauAuth : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            String username = Context.Request["TableauUsername"];
            String url = Context.Request["TableauUrl"];

            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(url))
            {
                // With either value missing, the response is left untouched and the page renders
                // normally.
                return;
            }
            getTicket(username, url);
        }

        public void getTicket(String username, String url)
        {
            // Clear the response
            Context.Response.Clear();
            Context.Response.BufferOutput = true;
            Context.Response.ContentType = "application/json; charset=utf-8";

            var serializer = new JavaScriptSerializer();

            try
            {
                // Only the Tableau server that the site's TableauServer setting names is asked
                Uri tableauUri = new Uri(url);
                // Only the host is compared, ignoring case, so scheme, port and path come from the
                // caller. A missing setting fails this check for every URL, and a relative URL
                // makes the Uri constructor throw into the catch below.
                if (!String.Equals(tableauUri.Host, WebConfigurationManager.AppSettings["TableauServer"], StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("Not the configured Tableau server");
                }

                // Create the web request
                WebRequest request = WebRequest.Create(tableauUri);
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";

                // Create and format the POST data
                byte[] postData = Encoding.ASCII.GetBytes(String.Format("username={0}", Uri.EscapeDataString(username)));
                request.ContentLength = postData.Length;

                // Get request stream
                Stream stream = request.GetRequestStream();
                stream.Write(postData, 0, postData.Length);
                stream.Close();

                // HTTP error statuses surface as a WebException, whose message reaches the catch
                // below.
                WebResponse response = request.GetResponse();
                if (response == null)
                {
                    throw new Exception("Tableau server could not be reached");
                }

                // Parse ticket
                StreamReader reader = new StreamReader(response.GetResponseStream());
                // The whole response body is used as the ticket, without parsing.
                string ticketValue = reader.ReadToEnd();
                
                // Write ticket to response
                Context.Response.Write(serializer.Serialize(new { Ticket = ticketValue }));
            }
            catch(Exception error)
            {
                Context.Response.Write(serializer.Serialize(new { ErrorNumber = -1, Description = error.Message }));
            }

            // Complete the response
            Context.Response.End();
            Context.ApplicationInstance.CompleteRequest();
        }
    }
}
