<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<BaseViewModel>" %>
<%-- Status of a project's automation services: whether each answers, its workers and the jobs of its views. --%>
<!DOCTYPE html>
<html>
<head><title><%: Model.PortalConfig.Name %>: automation status</title></head>
<body>
  <h1><%: Model.PortalConfig.Name %>: automation status</h1>
  <% foreach (IAutomationServiceConfig service in WebUtils.GetProjectAutomationServices(Model.PortalConfig).Services) { %>
  <% AutomationWrapper wrapper = new AutomationWrapper(new Uri(service.ServerHost)); %>
  <h2><%: service.FriendlyName %> (<%: service.ServerHost %>): <%: wrapper.ServiceIsUp ? "up" : "not answering" %></h2>
  <% if (wrapper.ServiceIsUp) { %>
  <ul>
    <% foreach (var worker in wrapper.AutomationConsumer.Clients()) { %>
    <li>Worker <%: worker.ServiceConnection %>: <%: worker.State %></li>
    <% } %>
  </ul>
  <% } %>
  <% foreach (IAutomationServiceViewConfig view in service.Views) { Html.RenderPartial("Jobs", view); } %>
  <% } %>
</body>
</html>
