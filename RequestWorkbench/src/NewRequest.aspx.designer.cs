public partial class NewRequest
{
    protected global::System.Web.UI.WebControls.Table newRequestTable;
    protected global::DevExpress.Web.ASPxLabel companyNameLabel;
    protected global::DevExpress.Web.ASPxTextBox companyNameTextBox;
    protected global::DevExpress.Web.ASPxLabel contactNameLabel;
    protected global::DevExpress.Web.ASPxTextBox contactNameTextBox;
    protected global::DevExpress.Web.ASPxLabel emailAddressLabel;
    protected global::DevExpress.Web.ASPxTextBox emailAddressTextBox;
    protected global::DevExpress.Web.ASPxLabel phoneNoLabel;
    protected global::DevExpress.Web.ASPxTextBox phoneNoTextBox;
    protected global::DevExpress.Web.ASPxLabel moduleLabel;
    protected global::DevExpress.Web.ASPxComboBox moduleComboBox;
    protected global::DevExpress.Web.ASPxLabel versionLabel;
    protected global::DevExpress.Web.ASPxComboBox versionComboBox;
    protected global::DevExpress.Web.ASPxLabel typeLabel;
    protected global::DevExpress.Web.ASPxComboBox typeComboBox;
    protected global::DevExpress.Web.ASPxLabel priorityLabel;
    protected global::DevExpress.Web.ASPxComboBox priorityComboBox;
    protected global::DevExpress.Web.ASPxLabel dateRequiredLabel;
    protected global::DevExpress.Web.ASPxDateEdit dateRequiredEdit;
    protected global::DevExpress.Web.ASPxLabel detailsLabel;
    protected global::DevExpress.Web.ASPxMemo detailsMemo;
    protected global::DevExpress.Web.ASPxLabel attachmentsLabel;
    protected global::DevExpress.Web.ASPxLabel attachmentsNoteLabel;
    protected global::DevExpress.Web.ASPxLabel attachmentsNoteLabel2;
    protected global::System.Web.UI.HtmlControls.HtmlInputFile requestFileAttachment;
    protected global::DevExpress.Web.ASPxButton saveNewRequestButton;
}
