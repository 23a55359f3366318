<%@ Page Language="C#" MasterPageFile="~/Master.master" Inherits="ClientWebAccess.Login" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web" TagPrefix="dx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:HiddenField ID="ShowErrorMessage" runat="server" />
    <asp:Panel ID="LoginStandard" runat="server">
        <dx:ASPxRoundPanel ID="ASPxRoundPanel3" runat="server">
            <asp:Login ID="MainLogin" runat="server" OnAuthenticate="Login_Authenticate" />
        </dx:ASPxRoundPanel>
        <dx:ASPxLabel ID="LabelCopyright" runat="server" />
    </asp:Panel>
    <asp:Panel ID="LoginEmbedded" runat="server" Visible="false">
        <asp:LoginView ID="LoginView1" runat="server">
            <AnonymousTemplate>
                <asp:Login ID="EmbeddedLogin" runat="server" OnAuthenticate="Login_Authenticate" OnLoggedIn="EmbeddedLogin_LoggedIn" />
            </AnonymousTemplate>
            <LoggedInTemplate>
                <asp:Label ID="LoggedInLabel" runat="server" />
                <asp:HyperLink ID="CWALink" runat="server" NavigateUrl="~/Redirect.aspx" />
            </LoggedInTemplate>
        </asp:LoginView>
    </asp:Panel>
</asp:Content>
