using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Controls
{
    /// <summary>
    /// Date editor that keeps the display format and the input mask in step, allows blank values,
    /// clears on Delete and flags dates before 1753 with an error icon.
    /// </summary>
    public class cntDateEdit : DevExpress.XtraEditors.DateEdit
    {
        #region Fields

        private bool _includeTime;
        private bool _IsValidEditValue = true;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// ErrorProvider used to indicate when the date entered is less than 1st January 1753, the oldest date allowed on Sql Server.
        /// </summary>
        private ErrorProvider errorProvider = new ErrorProvider();

        #endregion Fields

        #region Constructors

        public cntDateEdit()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        [System.ComponentModel.DefaultValue(false)]
        public bool IncludeTime
        {
            get { return _includeTime; }
            set
            {
                _includeTime = value;
                // The display format and the edit mask must match, or a date shown in one pattern
                // would be re-parsed with the other.
                if (value)
                {
                    Properties.VistaEditTime = DefaultBoolean.True;
                    Properties.DisplayFormat.FormatString = "dd/MM/yyyy h:mm tt";
                    Properties.Mask.EditMask = "dd/MM/yyyy h:mm tt";
                }
                else
                {
                    Properties.VistaEditTime = DefaultBoolean.False;
                    Properties.DisplayFormat.FormatString = "dd/MM/yyyy";
                    Properties.Mask.EditMask = "dd/MM/yyyy";
                }
            }
        }

        /// <summary>
        /// Property to handle nullable dates.
        /// </summary>
        public DateTime? NullableDate
        {
            get
            {
                // Blank text means no date, whatever DateTime still holds from before.
                if (this.Text.Length == 0)
                {
                    return null;
                }
                else
                {
                    return this.DateTime;
                }
            }
            set
            {
                if (value.HasValue)
                {
                    DateTime = value.Value;
                }
                else
                {
                    // This gives a blank box. Setting DateTime cannot express "no date".
                    this.EditValue = null;
                }
            }
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool IsValidEditValue
        {
            get { return _IsValidEditValue; }
        }

        #endregion Properties

        #region Methods
        private bool IsValidSQLDate(object dateVal)
        {
            bool valid = true;
            if (dateVal is DateTime)
            {
                // Only DateTime values are checked. Null or any other type counts as valid, so a
                // blank date never raises the error.
                valid = (DateTime)dateVal >= new DateTime(1753, 1, 1);
            }
            return valid;
        }

        #endregion Methods

        #region Event Handlers

        /// <summary>
        /// Converts the entered text into a DateTime.
        /// If the date is not valid an error message will be displayed.
        /// </summary>
        private void LMDateEdit_ParseEditValue(object sender, ConvertEditValueEventArgs e)
        {
            // This is reset on every parse, so the flag reflects only the latest entry. Null or
            // non-DateTime values leave it true.
            _IsValidEditValue = true;
            if (e.Value != null && e.Value is DateTime)
            {
                DateTime val = (DateTime)e.Value;
                // A typed two-digit year such as 04 parses as year 4, so 09/09/04 becomes
                // 09/09/2004. Year 10 and later is left unchanged.
                if (val.Year < 10)  // for instance 09/09/04
                {
                    // treat a single digit year as a year in the 2000's
                    val = val.AddYears(2000);
                }

                if (!IsValidSQLDate(val))
                {
                    errorProvider.SetError(this, "The date must be greater than or equal to the 1st of January 1753");
                    _IsValidEditValue = false;
                }
                else
                {
                    // We need to set this manually as if we don't the typed in date value (which appears to be converted to a string first
                    // and then back converted) will lose a day: 10/10/2004 will display as 09/10/2004 OR midnight will roll over to
                    // 1899-12-31 12:00:00 AM OR it will display as 11/10/2004 instead of 10/10/2004 as the user just typed in!
                    // Setting it manually makes the date display correctly.
                    e.Value = val;
                    _IsValidEditValue = true;
                }

                // This is set for both branches, so the editor takes e.Value as given. A date
                // before 1753 stays in the box with the error shown rather than being rejected.
                e.Handled = true;
            }
        }

        /// <summary>
        /// If the value of the date changes clear any error messages as the date is correct (we validate
        /// if we can parse it above).
        /// </summary>
        private void LMDateEdit_EditValueChanged(object sender, System.EventArgs e)
        {
            // Any change of value clears the error, including a change to null through Delete.
            errorProvider.SetError(this, "");
        }

        /// <summary>
        /// The default behaviour when a user enters a date in an emptry field is to
        /// default the date to today. This interferes as we want to have the option
        /// of entering blank dates.
        /// </summary>
        private void LMDateEdit_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            cntDateEdit control = (cntDateEdit)sender;

            if (e.KeyCode == Keys.Delete)
            {
                // With null input off, Delete does nothing to the value.
                if (control.Properties.AllowNullInput == DefaultBoolean.True)
                {
                    (sender as DevExpress.XtraEditors.DateEdit).EditValue = null;
                }
                // This is handled even when nothing was cleared, so the base editor's own Delete
                // handling never runs.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Resets the AllowNullInput property of bound controls and clears the
        /// value of an empty control when it gets the focus.
        /// </summary>
        private void LMDateEdit_GotFocus(object sender, System.EventArgs e)
        {
            cntDateEdit control = (cntDateEdit)sender;

            // Bound controls lose null input on first focus, so from then on Delete no longer
            // blanks them.
            if (control.DataBindings.Count > 0)
            {
                control.Properties.AllowNullInput = DefaultBoolean.False;
            }
            // An empty box holding a leftover value is made truly null, so the editor does not
            // fill in today's date on entry.
            if (control.Text == string.Empty)
            {
                control.EditValue = null;
            }
        }
        #endregion Event Handlers

        #region Designer Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Method for designer
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.Properties.CloseUpKey = new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.F5);

            this.Properties.Name = "LMProperties";
            this.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.DateTimeAdvancingCaret;
            this.Properties.DisplayFormat.FormatString = "dd/MM/yyyy";
            this.Properties.Mask.EditMask = "dd/MM/yyyy";
            this.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.Properties.ValidateOnEnterKey = true;

            // Size
            this.Size = new System.Drawing.Size(88, 19);

            // Event Handlers
            this.ParseEditValue += new DevExpress.XtraEditors.Controls.ConvertEditValueEventHandler(this.LMDateEdit_ParseEditValue);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LMDateEdit_KeyDown);
            this.EditValueChanged += new System.EventHandler(this.LMDateEdit_EditValueChanged);
            this.GotFocus += new EventHandler(LMDateEdit_GotFocus);
            this.TabStop = true;
        }
        #endregion Designer Methods
    }
}
