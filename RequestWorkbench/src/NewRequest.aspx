<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="NewRequest" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web" TagPrefix="dx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
        <asp:Table ID="newRequestTable" runat="server">
            <asp:TableRow><asp:TableCell>
                <dx:ASPxLabel ID="companyNameLabel" runat="server" Text="Company Name" />
                <dx:ASPxTextBox ID="companyNameTextBox" runat="server" />
                <dx:ASPxLabel ID="contactNameLabel" runat="server" Text="Contact Name" />
                <dx:ASPxTextBox ID="contactNameTextBox" runat="server" />
                <dx:ASPxLabel ID="emailAddressLabel" runat="server" Text="Email Address" />
                <dx:ASPxTextBox ID="emailAddressTextBox" runat="server" />
                <dx:ASPxLabel ID="phoneNoLabel" runat="server" Text="Phone No" />
                <dx:ASPxTextBox ID="phoneNoTextBox" runat="server" />
                <dx:ASPxLabel ID="moduleLabel" runat="server" Text="Module" />
                <dx:ASPxComboBox ID="moduleComboBox" runat="server" />
                <dx:ASPxLabel ID="versionLabel" runat="server" Text="Version" />
                <dx:ASPxComboBox ID="versionComboBox" runat="server" />
                <dx:ASPxLabel ID="typeLabel" runat="server" Text="Type" />
                <dx:ASPxComboBox ID="typeComboBox" runat="server" />
                <dx:ASPxLabel ID="priorityLabel" runat="server" Text="Priority" />
                <dx:ASPxComboBox ID="priorityComboBox" runat="server" />
                <dx:ASPxLabel ID="dateRequiredLabel" runat="server" Text="Date Required" />
                <dx:ASPxDateEdit ID="dateRequiredEdit" runat="server" />
                <dx:ASPxLabel ID="detailsLabel" runat="server" Text="Details" />
                <dx:ASPxMemo ID="detailsMemo" runat="server" />
                <dx:ASPxLabel ID="attachmentsLabel" runat="server" Text="Attachments" />
                <dx:ASPxLabel ID="attachmentsNoteLabel" runat="server" Text="Attachments Note" />
                <dx:ASPxLabel ID="attachmentsNoteLabel2" runat="server" />
                <input type="file" id="requestFileAttachment" runat="server" />
                <dx:ASPxButton ID="saveNewRequestButton" runat="server" Text="Save" OnClick="saveNewRequestButton_Click" />
            </asp:TableCell></asp:TableRow>
        </asp:Table>
</asp:Content>
