<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" Inherits="ViewRequest" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web" TagPrefix="dx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
        <asp:Table ID="requestDetailsTable" runat="server">
            <asp:TableRow><asp:TableCell>
                <dx:ASPxLabel ID="updateInfoLabel" runat="server" />
                <dx:ASPxLabel ID="requestNoLabel" runat="server" Text="Request No" />
                <dx:ASPxTextBox ID="requestNoTextBox" runat="server" />
                <dx:ASPxLabel ID="requestDateLabel" runat="server" Text="Request Date" />
                <dx:ASPxTextBox ID="requestDateTextBox" runat="server" />
                <dx:ASPxLabel ID="statusLabel" runat="server" Text="Status" />
                <dx:ASPxTextBox ID="statusTextBox" runat="server" />
                <dx:ASPxLabel ID="statusDateLabel" runat="server" Text="Status Date" />
                <dx:ASPxTextBox ID="statusDateTextBox" runat="server" />
                <dx:ASPxLabel ID="typeLabel" runat="server" Text="Type" />
                <dx:ASPxTextBox ID="typeTextBox" runat="server" />
                <dx:ASPxLabel ID="priorityLabel" runat="server" Text="Priority" />
                <dx:ASPxTextBox ID="priorityTextBox" runat="server" />
                <dx:ASPxLabel ID="moduleLabel" runat="server" Text="Module" />
                <dx:ASPxTextBox ID="moduleTextBox" runat="server" />
                <dx:ASPxLabel ID="versionLabel" runat="server" Text="Version" />
                <dx:ASPxTextBox ID="versionTextBox" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="chargeAndFeeRow" runat="server"><asp:TableCell>
                <dx:ASPxLabel ID="chargeableLabel" runat="server" Text="Chargeable" />
                <dx:ASPxTextBox ID="chargeableTextBox" runat="server" />
                <dx:ASPxLabel ID="feeLabel" runat="server" Text="Fee" />
                <dx:ASPxTextBox ID="feeTextBox" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="dateRequiredRow" runat="server"><asp:TableCell>
                <dx:ASPxLabel ID="dateRequiredLabel" runat="server" Text="Date Required" />
                <dx:ASPxDateEdit ID="dateRequiredEdit" runat="server" />
                <dx:ASPxLabel ID="dateAvailableLabel" runat="server" Text="Date Available" />
                <dx:ASPxTextBox ID="dateAvailableTextBox" runat="server" />
                <dx:ASPxLabel ID="releaseAsLabel" runat="server" Text="Release As" />
                <dx:ASPxTextBox ID="releaseAsTextBox" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="clientInfoRow1" runat="server"><asp:TableCell>
                <dx:ASPxLabel ID="clientLabel" runat="server" Text="Client" />
                <dx:ASPxTextBox ID="clientTextBox" runat="server" />
                <dx:ASPxLabel ID="contactNameLabel" runat="server" Text="Contact Name" />
                <dx:ASPxTextBox ID="contactNameTextBox" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="clientInfoRow2" runat="server"><asp:TableCell>
                <dx:ASPxLabel ID="phoneNoLabel" runat="server" Text="Phone No" />
                <dx:ASPxTextBox ID="phoneNoTextBox" runat="server" />
                <dx:ASPxLabel ID="emailAddressLabel" runat="server" Text="Email Address" />
                <dx:ASPxTextBox ID="emailAddressTextBox" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="detailsRow" runat="server"><asp:TableCell>
                <dx:ASPxLabel ID="detailsLabel" runat="server" Text="Details" />
                <dx:ASPxMemo ID="detailsMemo" runat="server" />
                <dx:ASPxLabel ID="proposedSolutionLabel" runat="server" Text="Proposed Solution" />
                <dx:ASPxMemo ID="proposedSolutionMemo" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="actionRow" runat="server"><asp:TableCell>
                <dx:ASPxLabel ID="actionLabel" runat="server" Text="Action" />
                <dx:ASPxMemo ID="actionMemo" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="commentsRow" runat="server"><asp:TableCell>
                <dx:ASPxLabel ID="commentsLabel" runat="server" Text="Comments" />
                <dx:ASPxMemo ID="commentsMemo" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="attachmentsRow" runat="server"><asp:TableCell>
                <dx:ASPxLabel ID="attachmentsLabel" runat="server" Text="Attachments" />
                <dx:ASPxLabel ID="attachmentsNoteLabel" runat="server" Text="Attachments Note" />
                <dx:ASPxLabel ID="attachmentsNoteLabel2" runat="server" />
                <input type="file" id="requestFileAttachment" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="saveChangesRow" runat="server"><asp:TableCell>
                <dx:ASPxButton ID="saveChangesButton" runat="server" Text="Save changes" OnClick="saveChangesButton_OnClick" />
            </asp:TableCell></asp:TableRow>
        </asp:Table>
        <asp:Table ID="PrintSectionDetails" runat="server">
            <asp:TableRow><asp:TableCell>
                <asp:Label ID="printTitle" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="printOtherClientNoteRow" runat="server"><asp:TableCell>
                <asp:Label ID="OtherClientNoteLabel" runat="server" Text="Other Client Note" />
                <asp:Label ID="WhiteSpace1" runat="server" />
                <asp:Label ID="Label1" runat="server" />
                <asp:Label ID="printRequestNo" runat="server" />
                <asp:Label ID="Label3" runat="server" />
                <asp:Label ID="printDate" runat="server" />
                <asp:Label ID="Label25" runat="server" />
                <asp:Label ID="printStatus" runat="server" />
                <asp:Label ID="Label27" runat="server" />
                <asp:Label ID="printStatusDate" runat="server" />
                <asp:Label ID="Label13" runat="server" />
                <asp:Label ID="printType" runat="server" />
                <asp:Label ID="Label17" runat="server" />
                <asp:Label ID="printPriority" runat="server" />
                <asp:Label ID="Label19" runat="server" />
                <asp:Label ID="printModule" runat="server" />
                <asp:Label ID="Label5" runat="server" />
                <asp:Label ID="printVersion" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="printChargeAndFeeRow" runat="server"><asp:TableCell>
                <asp:Label ID="Label15" runat="server" />
                <asp:Label ID="printChargeable" runat="server" />
                <asp:Label ID="Label9" runat="server" />
                <asp:Label ID="printFee" runat="server" />
                <asp:Label ID="Label11" runat="server" />
                <asp:Label ID="printEstimatedDate" runat="server" />
                <asp:Label ID="Label29" runat="server" />
                <asp:Label ID="printReleaseAs" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="printClientInfoRow1" runat="server"><asp:TableCell>
                <asp:Label ID="Label7" runat="server" />
                <asp:Label ID="printClientName" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="printClientInfoRow2" runat="server"><asp:TableCell>
                <asp:Label ID="Label31" runat="server" />
                <asp:Label ID="printContact" runat="server" />
                <asp:Label ID="Label33" runat="server" />
                <asp:Label ID="printPhoneNo" runat="server" />
            </asp:TableCell></asp:TableRow>
            <asp:TableRow ID="printClientInfoRow3" runat="server"><asp:TableCell>
                <asp:Label ID="Label37" runat="server" />
                <asp:Label ID="printEmail" runat="server" />
                <div id="printDetailsSpan" runat="server"></div>
                <asp:Label ID="Label23" runat="server" />
                <asp:Label ID="printDetails" runat="server" />
                <asp:Label ID="Label2" runat="server" />
                <asp:Label ID="printProposedSolution" runat="server" />
                <div id="printActionSpan" runat="server"></div>
                <asp:Label ID="Label35" runat="server" />
                <asp:Label ID="printAction" runat="server" />
            </asp:TableCell></asp:TableRow>
        </asp:Table>
</asp:Content>
