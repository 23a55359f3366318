<%@ Page Language="C#" Inherits="ZenvaTra._default" %>
<!DOCTYPE html>
<html>
<head><title>iBench</title></head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>
