<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="Workbench" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web" TagPrefix="dx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:ScriptManager ID="WorkbenchScriptManager" runat="server" />
    <dx:ASPxLabel ID="searchTypeLabel" runat="server" Text="Search by" />
    <dx:ASPxComboBox ID="searchTypeComboBox" runat="server" SelectedIndex="0">
        <Items>
            <dx:ListEditItem Text="Outstanding requests" Value="OUTSTANDING REQUESTS" />
            <dx:ListEditItem Text="Request number" Value="REQUESTNO" />
            <dx:ListEditItem Text="Version" Value="VERSION" />
            <dx:ListEditItem Text="Release" Value="RELEASE" />
            <dx:ListEditItem Text="Words" Value="WORDS" />
            <dx:ListEditItem Text="Status and date" Value="STATUSANDDATE" />
            <dx:ListEditItem Text="Module and status" Value="MODULEANDSTATUS" />
            <dx:ListEditItem Text="Unread" Value="UNREAD" />
            <dx:ListEditItem Text="All" Value="ALL" />
        </Items>
    </dx:ASPxComboBox>
    <dx:ASPxCheckBox ID="viewOnlyOwnRequestsCheckBox" runat="server" Text="Only my requests" />
    <dx:ASPxButton ID="searchButton" runat="server" Text="Search" OnClick="searchButton_Clicked" />
    <div id="searchRequestNoView" runat="server"><dx:ASPxTextBox ID="searchRequestNo" runat="server" /></div>
    <div id="searchVersionView" runat="server"><dx:ASPxComboBox ID="searchVersion" runat="server" /></div>
    <div id="searchReleaseView" runat="server"><dx:ASPxComboBox ID="searchRelease" runat="server" /></div>
    <div id="searchWordsView" runat="server"><dx:ASPxTextBox ID="searchWords" runat="server" /></div>
    <div id="searchStatusAndDateView" runat="server">
        <dx:ASPxLabel ID="searchStatusLabel" runat="server" Text="Status" />
        <dx:ASPxComboBox ID="searchStatusForDate" runat="server" />
        <dx:ASPxLabel ID="searchDateLabel" runat="server" Text="Since" />
        <dx:ASPxDateEdit ID="searchDate" runat="server" />
    </div>
    <div id="searchModuleAndStatusView" runat="server">
        <dx:ASPxLabel ID="searchModuleLabel" runat="server" Text="Module" />
        <dx:ASPxComboBox ID="searchModule" runat="server" />
        <dx:ASPxLabel ID="searchStatusForModuleLabel" runat="server" Text="Status" />
        <dx:ASPxComboBox ID="searchStatusForModule" runat="server" />
    </div>
    <asp:Repeater ID="ReleaseTimelineRepeater" runat="server">
        <ItemTemplate>
            <div class='<%# Eval("CssClass") %>'><%# Eval("Descript") %> <%# Eval("DateHeader") %>: <%# Eval("DateText") %> (<%# Eval("StatusText") %>)</div>
        </ItemTemplate>
    </asp:Repeater>
    <asp:Table ID="gridButtonsTable" runat="server">
        <asp:TableRow><asp:TableCell>
            <dx:ASPxButton ID="exportExcelButton" runat="server" Text="Export to Excel" OnClick="exportExcelButton_Click" />
            <dx:ASPxButton ID="printRequestsButton" runat="server" Text="Print"
                OnClientClick="var n = []; document.querySelectorAll('#ctl00_ContentPlaceHolder1_requestGrid td:first-child').forEach(function (c) { n.push(c.textContent); }); window.open('PrintRequests.aspx?reqnos=' + n.join(',')); return false;" />
            <dx:ASPxLabel ID="gridButtonsLoadingLabel" runat="server" />
        </asp:TableCell></asp:TableRow>
    </asp:Table>
    <dx:ASPxGridViewExporter ID="requestGridExporter" runat="server" />
    <dx:ASPxGridView ID="requestGrid" runat="server">
        <Columns>
            <dx:GridViewDataColumn FieldName="Req No" Caption="Req No" />
            <dx:GridViewDataColumn FieldName="Date" />
            <dx:GridViewDataColumn FieldName="Type" />
            <dx:GridViewDataColumn FieldName="Module" />
            <dx:GridViewDataColumn FieldName="Status" />
            <dx:GridViewDataColumn FieldName="Version" />
            <dx:GridViewDataColumn FieldName="Details" />
        </Columns>
    </dx:ASPxGridView>
    <dx:ASPxPopupMenu ID="requestGridPopupMenu" runat="server" OnItemClick="RequestGridPopupMenuClick">
        <Items><dx:MenuItem Text="View Request" /></Items>
    </dx:ASPxPopupMenu>
</asp:Content>
