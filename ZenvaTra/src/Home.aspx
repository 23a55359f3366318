<%@ Page Language="C#" Inherits="ZenvaTra.home" %>
<!DOCTYPE html>
<html>
<head><title>iBench</title></head>
<body>
    <input type="hidden" id="userId" runat="server" />
    <input type="hidden" id="time_unit" runat="server" />
    <input type="hidden" id="trunc_flag" runat="server" />
    <input type="hidden" id="lwbPromptFolios" runat="server" />
    <a id="membersUrl" runat="server">Members</a>
    <div id="systemInfoDiv" runat="server" visible="false"></div>
</body>
</html>
