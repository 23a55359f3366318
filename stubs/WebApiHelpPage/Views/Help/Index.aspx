<%-- Stand-in for the help-page template's index view: the service's APIs by controller, each with its documentation. --%>
<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<%@ Assembly Name="System.Net.Http, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="System.Web.Http.Description" %>
<!DOCTYPE html>
<html>
<head><title>SolriVex service API help</title></head>
<body>
  <h1>SolriVex service API</h1>
  <% foreach (var group in ((System.Collections.Generic.IEnumerable<ApiDescription>)Model).GroupBy(a => a.ActionDescriptor.ControllerDescriptor.ControllerName).OrderBy(g => g.Key)) { %>
  <h2><%: group.Key %></h2>
  <table>
    <% foreach (var api in group) { %>
    <tr><td><%: api.HttpMethod.Method %> <%: api.RelativePath %></td><td><%: api.Documentation ?? "No documentation available." %></td></tr>
    <% } %>
  </table>
  <% } %>
</body>
</html>
