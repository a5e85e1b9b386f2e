<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<BaseViewModel>" %>
<%-- The jobs of every automation service view of a project. --%>
<!DOCTYPE html>
<html>
<head><title><%: Model.PortalConfig.Name %>: automation jobs</title></head>
<body>
  <h1><%: Model.PortalConfig.Name %>: automation jobs</h1>
  <% foreach (IAutomationServiceConfig service in WebUtils.GetProjectAutomationServices(Model.PortalConfig).Services) { %>
  <% foreach (IAutomationServiceViewConfig view in service.Views) { Html.RenderPartial("Jobs", view); } %>
  <% } %>
</body>
</html>
