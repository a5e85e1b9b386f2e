<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<UlogViewModel>" %>
<%@ Import Namespace="System.Xml.Linq" %>
<%@ Import Namespace="LORVIVIO.Base.Logging" %>
<%-- A job's universal log: each message of each context (errorsOnly: only errors and exceptions). --%>
<!DOCTYPE html>
<html>
<head><title>Universal log</title></head>
<body>
  <h1>Universal log</h1>
  <%: Html.ValidationSummary() %>
  <% if (Model.Job != null) { %>
  <p>Job <%: Model.Job.ID %> (<%: Model.Job.State %>) on <%: Model.ServerHost %></p>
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
