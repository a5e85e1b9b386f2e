<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<AutomationViewModel>" %>
<%-- Daily job counts of an automation service view per processing host. --%>
<!DOCTYPE html>
<html>
<head><title><%: Model.AutomationServiceView.Name %>: graphs</title></head>
<body>
  <h1><%: Model.AutomationServiceView.Name %>: jobs per host</h1>
  <% foreach (AutomationHostStats host in new AutomationWrapper(Model.AutomationServiceView).GetServerStatsPerHost()) { %>
  <h2><%: host.HostName %></h2>
  <table>
    <tr><th>Date</th><th>Created</th><th>Completed</th><th>Pending</th><th>Errored</th></tr>
    <% foreach (AutomationDailyStats day in host.DailyStats) { %>
    <tr><td><%: day.Date.ToString("yyyy-MM-dd") %></td><td><%: day.CreatedJobs %></td><td><%: day.CompletedJobs %></td>
        <td><%: day.PendingJobs %></td><td><%: day.ErroredJobs %></td></tr>
    <% } %>
  </table>
  <% } %>
  <p><%: Html.ActionLink("CSV", "AutomationStatisticsPerHostCSV", new { id = Model.AutomationServiceView.WebAlias }) %></p>
</body>
</html>
