<%@ Page Language="C#" Inherits="PrintRequests" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>SolriVex Requests</title></head>
<body>
    <div id="loggedOutDiv" runat="server" visible="false">
        <asp:Label ID="loggedOutLabel" runat="server" Text="Your session has ended; please log in again." />
    </div>
    <asp:Repeater ID="requestsRepeater" runat="server" OnItemDataBound="requestsRepeater_ItemDataBound">
        <ItemTemplate>
            <div id="pageBreakDiv" runat="server" style="page-break-after: always">
                <h2>Request <%# Eval("rf_request_no") %></h2>
                <p>Date: <%# ReplaceDate(Eval("rf_date")) %> Status: <%# ReplaceStatus(Container.DataItem) %> (<%# ReplaceDate(Eval("rf_status_date")) %>)</p>
                <p>Priority: <%# ReplacePriority(Eval("rf_priority")) %> Module: <%# Eval("rf_system") %> Version: <%# Eval("rf_version") %></p>
                <p>Chargeable: <%# ReplaceChargeable(Eval("rf_chargeable")) %> Fee: <%# ReplaceCurrency(Eval("rf_cost")) %></p>
                <asp:PlaceHolder runat="server" Visible='<%# IsClientsRequest(Eval("rf_client")) %>'>
                    <p>Contact: <%# Eval("rf_contact") %> <%# Eval("rf_phone_no") %> <%# Eval("rf_email_address") %></p>
                </asp:PlaceHolder>
                <p><%# ReplaceNewLines(Eval("rf_details")) %></p>
                <p><%# ReplaceNewLines(Eval("rf_action")) %></p>
            </div>
        </ItemTemplate>
    </asp:Repeater>
</body>
</html>
