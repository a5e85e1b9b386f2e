<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<AutomationViewModel>" %>
<%-- An automation service view: its jobs, the chosen one (JobId) marked. --%>
<!DOCTYPE html>
<html>
<head><title><%: Model.PortalConfig.Name %>: <%: Model.AutomationServiceView.Name %></title></head>
<body>
  <h1><%: Model.PortalConfig.Name %>: <%: Model.AutomationServiceView.Name %></h1>
  <% Html.RenderPartial("Jobs", Model.AutomationServiceView, new ViewDataDictionary { { "JobId", Model.JobId } }); %>
</body>
</html>
