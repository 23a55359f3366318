<%@ Page Language="C#" MasterPageFile="~/Master.master" Inherits="ClientWebAccess.Error" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web" TagPrefix="dx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <div id="ReturnURLDiv" runat="server">
        <dx:ASPxHyperLink ID="ReturnURLHyperLink" runat="server" Text="Return" />
    </div>
</asp:Content>
