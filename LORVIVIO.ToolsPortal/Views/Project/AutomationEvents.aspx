<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<AutomationViewModel>" %>
<%-- The events an automation service view shows, with their limits. --%>
<!DOCTYPE html>
<html>
<head><title><%: Model.AutomationServiceView.Name %>: events</title></head>
<body>
  <h1><%: Model.AutomationServiceView.Name %>: events</h1>
  <table>
    <tr><th>Event</th><th>Limit</th></tr>
    <% foreach (IAutomationDisplayEvent displayEvent in Model.AutomationServiceView.EventsToDisplay) { %>
    <tr><td><%: displayEvent.EventName %></td><td><%: displayEvent.Limit %></td></tr>
    <% } %>
  </table>
</body>
</html>
