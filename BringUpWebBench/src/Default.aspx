<%@ Page Language="C#" MasterPageFile="~/Site1.Master" Inherits="BringUpWebBench.Default" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web" TagPrefix="dx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <dx:ASPxLabel ID="ASPxLabel1" runat="server" Text="Complete by" />
    <dx:ASPxDateEdit ID="CompleteByToDateEdit" runat="server" />
    <dx:ASPxButton ID="RefreshButton" runat="server" Text="Refresh" />
    <dx:ASPxButton ID="SaveButtonXLS" runat="server" Text="Save as XLS" OnClick="SaveButtonXLS_Click" />
    <dx:ASPxGridView ID="BringUpsGridView" runat="server" OnHtmlRowPrepared="BringUpsGridView_HtmlRowPrepared"
        OnCustomColumnDisplayText="BringUpsGridView_CustomColumnDisplayText">
        <Columns>
            <dx:GridViewDataColumn FieldName="tdl_item_no" Caption="Item" />
            <dx:GridViewDataColumn FieldName="tdl_limit_date" Caption="Complete By" />
            <dx:GridViewDataColumn FieldName="wt_reference" Caption="Reference" />
            <dx:GridViewDataColumn FieldName="tdl_owner" Caption="Owner" />
            <dx:GridViewDataColumn FieldName="tdl_details" Caption="Details" />
            <dx:GridViewDataColumn Name="Documents" Caption="Documents" />
        </Columns>
    </dx:ASPxGridView>
    <dx:ASPxGridViewExporter ID="BringUpsGridViewExporter" runat="server" GridViewID="BringUpsGridView" />
    <dx:ASPxPopupControl ID="ErrorPopup" runat="server" />
    <dx:ASPxPopupControl ID="ModifyBupDialog" runat="server">
        <dx:ASPxMemo ID="ModifyBUP_Details" runat="server" ReadOnly="true" />
        <dx:ASPxMemo ID="ModifyBUP_AdditionalDetails" runat="server" />
        <dx:ASPxButton ID="ModifyBUPCancelButton" runat="server" Text="Cancel" />
        <dx:ASPxButton ID="ModifyBUPSaveButton" runat="server" Text="Save" />
    </dx:ASPxPopupControl>
</asp:Content>
