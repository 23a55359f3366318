<%@ Page Language="C#" MasterPageFile="~/Master.master" Inherits="ClientWebAccess.Default" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web" TagPrefix="dx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <div id="WelcomePanelOuter" runat="server">
        <dx:ASPxImage ID="WelcomePanelImage" runat="server" />
        <div id="WelcomePanel" runat="server"></div>
    </div>
    <asp:ObjectDataSource ID="MattersObjectDataSource" runat="server" TypeName="ClientWebAccess.CWADataLayer" SelectMethod="GetMattersDataTable">
        <SelectParameters><asp:SessionParameter Name="resourceID" SessionField="ResourceID" Type="String" /></SelectParameters>
    </asp:ObjectDataSource>
    <dx:ASPxGridView ID="MattersGridView" runat="server" DataSourceID="MattersObjectDataSource">
        <Columns><dx:GridViewDataColumn FieldName="Matter_No" Caption="Matter" /><dx:GridViewDataColumn FieldName="Description" /><dx:GridViewDataColumn FieldName="Client" /></Columns>
    </dx:ASPxGridView>
    <dx:ASPxPageControl ID="MasterTabControl" runat="server">
        <dx:ContentControl ID="TabContentControl_Summary" runat="server">
            <asp:ObjectDataSource ID="MatterSummaryDataSource" runat="server" TypeName="ClientWebAccess.CWADataLayer" SelectMethod="GetMatterSummary" OnSelecting="MatterSummaryDataSource_Selecting">
                <SelectParameters>
                    <asp:SessionParameter Name="resourceID" SessionField="ResourceID" Type="String" />
                    <asp:Parameter Name="matter" Type="Int32" DefaultValue="0" />
                </SelectParameters>
            </asp:ObjectDataSource>
            <dx:ASPxGridView ID="MatterSummaryGridView" runat="server" DataSourceID="MatterSummaryDataSource">
                <Columns><dx:GridViewDataColumn FieldName="tv_label" Caption="Item" /><dx:GridViewDataColumn FieldName="tv_value" Caption="Value" /></Columns>
            </dx:ASPxGridView>
        </dx:ContentControl>
        <dx:ContentControl ID="TabContentControl_WorkDone" runat="server">
            <asp:ObjectDataSource ID="WorkDoneObjectDataSource" runat="server" TypeName="ClientWebAccess.CWADataLayer" SelectMethod="GetMatterWorkDone" OnSelecting="WorkDoneObjectDataSource_Selecting">
                <SelectParameters>
                    <asp:SessionParameter Name="resourceID" SessionField="ResourceID" Type="String" />
                    <asp:Parameter Name="matter" Type="Int32" DefaultValue="0" />
                    <asp:ControlParameter Name="includeTasks" ControlID="CheckDoneTasks" PropertyName="Checked" Type="Boolean" />
                    <asp:ControlParameter Name="includeFileNotes" ControlID="CheckDoneFileNotes" PropertyName="Checked" Type="Boolean" />
                    <asp:ControlParameter Name="includeDocuments" ControlID="CheckDoneDocuments" PropertyName="Checked" Type="Boolean" />
                </SelectParameters>
            </asp:ObjectDataSource>
            <dx:ASPxCheckBox ID="CheckDoneDocuments" runat="server" Text="Documents" Checked="true" AutoPostBack="true" />
            <dx:ASPxCheckBox ID="CheckDoneFileNotes" runat="server" Text="File notes" Checked="true" AutoPostBack="true" />
            <dx:ASPxCheckBox ID="CheckDoneTasks" runat="server" Text="Tasks" Checked="true" AutoPostBack="true" />
            <dx:ASPxGridView ID="WorkDoneGridView" runat="server" DataSourceID="WorkDoneObjectDataSource" OnHtmlRowPrepared="WorkDoneGridView_HtmlRowPrepared">
                <Columns>
                    <dx:GridViewDataColumn FieldName="work_date" Caption="Date" />
                    <dx:GridViewDataColumn FieldName="work_type" Caption="Type" />
                    <dx:GridViewDataColumn FieldName="work_details" Caption="Details" />
                    <dx:GridViewDataColumn Caption="Document">
                        <DataItemTemplate><asp:HyperLink ID="FolioDownloadButton" runat="server" Text="Download" NavigateUrl='<%# "FolioAttachment.ashx?foliono=" + Eval("work_folio_no") %>' /></DataItemTemplate>
                    </dx:GridViewDataColumn>
                </Columns>
            </dx:ASPxGridView>
        </dx:ContentControl>
        <dx:ContentControl ID="TabContentControl_WorkToBeDone" runat="server">
            <asp:ObjectDataSource ID="WorkToBeDoneObjectDataSource" runat="server" TypeName="ClientWebAccess.CWADataLayer" SelectMethod="GetMatterWorkToDo" OnSelecting="WorkToBeDoneObjectDataSource_Selecting">
                <SelectParameters>
                    <asp:SessionParameter Name="resourceID" SessionField="ResourceID" Type="String" />
                    <asp:Parameter Name="matter" Type="Int32" DefaultValue="0" />
                </SelectParameters>
            </asp:ObjectDataSource>
            <dx:ASPxGridView ID="WorkToBeDoneGridView" runat="server" DataSourceID="WorkToBeDoneObjectDataSource" OnHtmlRowPrepared="WorkToBeDoneGridView_HtmlRowPrepared">
                <Columns>
                    <dx:GridViewDataColumn Caption="Date">
                        <DataItemTemplate><asp:Label ID="WorkToBeDoneDateLabel" runat="server" /></DataItemTemplate>
                    </dx:GridViewDataColumn>
                    <dx:GridViewDataColumn FieldName="work_task" Caption="Task" />
                    <dx:GridViewDataColumn FieldName="work_details" Caption="Details" />
                </Columns>
            </dx:ASPxGridView>
        </dx:ContentControl>
    </dx:ASPxPageControl>
    <dx:ASPxRoundPanel ID="ASPxRoundPanel3" runat="server">
        <dx:ASPxMemo ID="ContactMemo" runat="server" />
        <asp:FileUpload ID="ContactFileUpload" runat="server" />
        <dx:ASPxButton ID="ContactSubmitButton" runat="server" Text="Submit" OnClick="ContactSubmitButton_Click" />
        <dx:ASPxButton ID="ContactClearButton" runat="server" Text="Clear" />
        <asp:Literal ID="UploadRestrictedText" runat="server" />
    </dx:ASPxRoundPanel>
</asp:Content>
