<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<UlogViewModel>" %>
<%@ Import Namespace="System.Xml.Linq" %>
<%@ Import Namespace="LORVIVIO.Base.Logging" %>
<%-- A job's universal log: each message of each context (errorsOnly: only errors and exceptions), and the forms that
     download it and the job's build monitor file. --%>
<!DOCTYPE html>
<html>
<head><title>Universal log</title></head>
<body>
  <h1>Universal log</h1>
  <%: Html.ValidationSummary() %>
  <% if (Model.Job != null) { %>
  <p>Job <%: Model.Job.ID %> (<%: Model.Job.State %>) on <%: Model.ServerHost %></p>
  <%-- One token for both forms: each call would set a new cookie, and only the last one stays. --%>
  <% MvcHtmlString token = Html.AntiForgeryToken(); %>
  <% using (Html.BeginForm("DownloadULog", "Ulog", new { serverHost = Model.ServerHost, jobId = Model.Job.ID })) { %>
  <%: token %><input type="submit" value="Download log" />
  <% } %>
  <% if (Model.HasBuildMonitor) { %>
  <% using (Html.BeginForm("DownloadBuildMonitor", "Ulog", new { serverHost = Model.ServerHost, jobId = Model.Job.ID })) { %>
  <%: token %><input type="submit" value="Download build monitor" />
  <% } %>
  <% } %>
  <table>
    <tr><th>Level</th><th>Context</th><th>Time</th><th>Message</th></tr>
    <% foreach (XElement context in Model.UlogDocument.Descendants("context")) { %>
    <% foreach (XElement message in context.Elements()) { %>
    <% LogLevel level = LogLevelUtils.GetLogLevelFromXmlElementName(message.Name.LocalName); %>
    <% if (Model.ErrorsOnly && level != LogLevel.Error && level != LogLevel.ToolException) continue; %>
    <tr><td><%: message.Name.LocalName %></td><td><%: (string)context.Attribute("name") %></td>
        <td><%: (string)message.Attribute("timestamp") %></td><td><%: message.Value %></td></tr>
    <% } %>
    <% } %>
  </table>
  <% } %>
</body>
</html>
