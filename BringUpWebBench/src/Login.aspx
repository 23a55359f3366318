<%@ Page Language="C#" MasterPageFile="~/Site1.Master" Inherits="BringUpWebBench.Login" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web" TagPrefix="dx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <dx:ASPxRoundPanel ID="ASPxRoundPanel1" runat="server">
        <asp:Login ID="MainLogin" runat="server" OnAuthenticate="MainLogin_Authenticate" />
    </dx:ASPxRoundPanel>
    <dx:ASPxLabel ID="LabelCopyright" runat="server" />
</asp:Content>
