<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="_Default" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web" TagPrefix="dx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <asp:Table ID="LoginTable" runat="server">
        <asp:TableRow><asp:TableCell>
            <asp:Table ID="LoginDetailsTable" runat="server">
                <asp:TableRow>
                    <asp:TableCell><dx:ASPxLabel ID="userIDLabel" runat="server" Text="User ID" /></asp:TableCell>
                    <asp:TableCell><dx:ASPxTextBox ID="UserIDTextBox" runat="server" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow>
                    <asp:TableCell><dx:ASPxLabel ID="passwordLabel" runat="server" Text="Password" /></asp:TableCell>
                    <asp:TableCell><dx:ASPxTextBox ID="PasswordTextBox" runat="server" TextMode="Password" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow>
                    <asp:TableCell><dx:ASPxButton ID="LoginButton" runat="server" Text="Log in" OnClick="OnLoginClicked" /></asp:TableCell>
                </asp:TableRow>
            </asp:Table>
        </asp:TableCell></asp:TableRow>
    </asp:Table>
    <dx:ASPxLabel ID="LabelCopyright" runat="server" />
</asp:Content>
