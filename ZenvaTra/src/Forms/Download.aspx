<%@ Page Language="C#" Inherits="ZenvaTra.Forms.Download" %>
<!DOCTYPE html>
<html>
<head><title>iBench - Document</title></head>
<body>
    <form id="form1" runat="server">
        <div id="viewerContent" runat="server" visible="false"></div>
        <asp:Literal ID="messageHeader" runat="server" />
        <asp:Literal ID="messageAttachments" runat="server" />
        <asp:Literal ID="messageBody" runat="server" />
    </form>
</body>
</html>
