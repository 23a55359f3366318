<%@ Page Language="C#" Inherits="ZenvaTra.Login" %>
<!DOCTYPE html>
<html>
<head><title>iBench - Login</title></head>
<body>
    <form method="post" action="FormActions/Login.ashx">
        <label for="username">Username</label> <input type="text" id="username" name="username" />
        <label for="password">Password</label> <input type="password" id="password" name="password" />
        <input type="submit" value="Login" />
    </form>
    <div id="message"><asp:Literal ID="litMessage" runat="server" /></div>
    <div id="versionDiv" runat="server"></div>
</body>
</html>
