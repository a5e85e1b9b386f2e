<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<IAutomationServiceViewConfig>" %>
<%-- The jobs of an automation service view, as the automation server's monitor gives them. --%>
<% AutomationWrapper wrapper = new AutomationWrapper(Model); %>
<h2><%: Html.ActionLink(Model.Name, "Automation", new { id = Model.WebAlias }) %> (<%: Model.Service.ServerHost %>)</h2>
<% if (!wrapper.ServiceIsUp) { %>
<p>The automation service does not answer.</p>
<% } else { %>
<table>
  <tr><th>Job</th><th>Type</th><th>State</th><th>Processing host</th><th>Created</th><th>Log</th></tr>
  <% foreach (IJob job in wrapper.GetAllJobsFromMonitor()) { %>
  <tr<%= job.ID.ToString() == (string)ViewData["JobId"] ? " class=\"selected\"" : "" %>>
    <td><%: job.ID %></td><td><%: job.GetType().Name %></td><td><%: job.State %></td>
    <td><%: job.ProcessingHost %></td><td><%: job.CreatedAt.ToString("u") %></td>
    <td><%: Html.ActionLink("log", "Index", "Ulog", new { serverHost = new Uri(Model.Service.ServerHost).Host, jobId = job.ID }, null) %></td>
  </tr>
  <% } %>
</table>
<p><%: Html.ActionLink("Grouped jobs (JSON)", "AutomationMonitorGroupedJobs", new { id = Model.WebAlias }) %></p>
<% } %>
