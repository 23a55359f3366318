<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head><title>SolriVex service</title></head>
<body>
  <p><%: ViewBag.Message %></p>
  <ul><% foreach (string method in ViewBag.Methods) { %><li><%: method %></li><% } %></ul>
</body>
</html>
