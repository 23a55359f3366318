namespace ClientWebAccess
{
    public partial class Default
    {
        protected global::System.Web.UI.WebControls.ObjectDataSource MattersObjectDataSource;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl WelcomePanelOuter;
        protected global::DevExpress.Web.ASPxImage WelcomePanelImage;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl WelcomePanel;
        protected global::DevExpress.Web.ASPxGridView MattersGridView;
        protected global::DevExpress.Web.ASPxPageControl MasterTabControl;
        protected global::DevExpress.Web.ContentControl TabContentControl_Summary;
        protected global::System.Web.UI.WebControls.ObjectDataSource MatterSummaryDataSource;
        protected global::DevExpress.Web.ASPxGridView MatterSummaryGridView;
        protected global::DevExpress.Web.ContentControl TabContentControl_WorkDone;
        protected global::System.Web.UI.WebControls.ObjectDataSource WorkDoneObjectDataSource;
        protected global::DevExpress.Web.ASPxGridView WorkDoneGridView;
        protected global::DevExpress.Web.ASPxCheckBox CheckDoneDocuments;
        protected global::DevExpress.Web.ASPxCheckBox CheckDoneFileNotes;
        protected global::DevExpress.Web.ASPxCheckBox CheckDoneTasks;
        protected global::DevExpress.Web.ContentControl TabContentControl_WorkToBeDone;
        protected global::System.Web.UI.WebControls.ObjectDataSource WorkToBeDoneObjectDataSource;
        protected global::DevExpress.Web.ASPxGridView WorkToBeDoneGridView;
        protected global::DevExpress.Web.ASPxRoundPanel ASPxRoundPanel3;
        protected global::DevExpress.Web.ASPxMemo ContactMemo;
        protected global::System.Web.UI.WebControls.FileUpload ContactFileUpload;
        protected global::DevExpress.Web.ASPxButton ContactSubmitButton;
        protected global::DevExpress.Web.ASPxButton ContactClearButton;
        protected global::System.Web.UI.WebControls.Literal UploadRestrictedText;
    }
}
