<%@ Page Language="C#" Inherits="ClientWebAccess.Redirect" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Client Web Access</title></head>
<body><form id="form1" runat="server"></form></body>
</html>
