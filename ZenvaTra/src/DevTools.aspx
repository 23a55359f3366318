<%@ Page Language="C#" Inherits="ZenvaTra.Devtools" %>
<!DOCTYPE html>
<html>
<head><title>iBench - Dev Tools</title></head>
<body>
    <form id="form1" runat="server">
        <asp:DataGrid ID="settingsGrid" runat="server" />
        <asp:Label ID="userNameLabel" runat="server" Text="Username" />
        <asp:TextBox ID="userNameText" runat="server" />
        <asp:Label ID="passwordLabel" runat="server" Text="Password" />
        <asp:TextBox ID="passwordText" runat="server" TextMode="Password" />
        <asp:Button ID="btnTestLogin" runat="server" Text="Test Login" OnClick="btnTestLogin_Click" />
        <asp:Label ID="Label1" runat="server" Text="Path" />
        <asp:TextBox ID="txtPath" runat="server" />
        <asp:Button ID="btnTestFileWrite" runat="server" Text="Test File Write" OnClick="btnTestFileWrite_Click" />
        <asp:Label ID="Label2" runat="server" Text="Folio No" />
        <asp:TextBox ID="txtFolioNo" runat="server" />
        <asp:Label ID="Label3" runat="server" Text="Fs Id" />
        <asp:TextBox ID="txtFsId" runat="server" />
        <asp:Button ID="btnTestDMS" runat="server" Text="Test DMS" OnClick="btnTestDMS_Click" />
        <a id="arefLink" runat="server" visible="false">Download</a>
        <asp:Label ID="ResultLabel" runat="server" />
    </form>
</body>
</html>
