<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<BaseViewModel>" %>
<%-- A project's portal page: its automation pages and the shortcut menu items it invokes on the user's machine. --%>
<!DOCTYPE html>
<html>
<head><title><%: Model.PortalConfig.Name %></title></head>
<body>
  <h1><%: Model.PortalConfig.Name %></h1>
  <ul>
    <li><%: Html.ActionLink("Automation status", "AutomationStatus") %></li>
    <li><%: Html.ActionLink("All automation jobs", "AutomationAllJobs") %></li>
    <% foreach (IAutomationServiceConfig service in WebUtils.GetProjectAutomationServices(Model.PortalConfig).Services) { %>
    <% foreach (IAutomationServiceViewConfig view in service.Views) { %>
    <li><%: Html.ActionLink(view.Name, "Automation", new { id = view.WebAlias }) %>
      (<%: Html.ActionLink("events", "AutomationEvents", new { id = view.WebAlias }) %>,
       <%: Html.ActionLink("graphs", "AutomationGraphs", new { id = view.WebAlias }) %>)</li>
    <% } %>
    <% } %>
    <% foreach (IPortalShortcutMenuItemConfig item in Model.PortalConfig.ShortcutMenuItems) { %>
    <li><%: Html.ActionLink(item.Name, "SyncBuilds", new { id = item.Guid }) %></li>
    <% } %>
  </ul>
</body>
</html>
