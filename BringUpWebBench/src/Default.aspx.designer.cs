namespace BringUpWebBench
{
    public partial class Default
    {
        protected global::DevExpress.Web.ASPxButton SaveButtonXLS;

        protected global::DevExpress.Web.ASPxButton RefreshButton;

        protected global::DevExpress.Web.ASPxLabel ASPxLabel1;

        protected global::DevExpress.Web.ASPxDateEdit CompleteByToDateEdit;

        protected global::DevExpress.Web.ASPxPopupControl ErrorPopup;

        protected global::DevExpress.Web.ASPxPopupControl ModifyBupDialog;

        protected global::DevExpress.Web.ASPxMemo ModifyBUP_Details;

        protected global::DevExpress.Web.ASPxMemo ModifyBUP_AdditionalDetails;

        protected global::DevExpress.Web.ASPxButton ModifyBUPCancelButton;

        protected global::DevExpress.Web.ASPxButton ModifyBUPSaveButton;

        protected global::DevExpress.Web.ASPxGridViewExporter BringUpsGridViewExporter;

        protected global::DevExpress.Web.ASPxGridView BringUpsGridView;
    }
}
