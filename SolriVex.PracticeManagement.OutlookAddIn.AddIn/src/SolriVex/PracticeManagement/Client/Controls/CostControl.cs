/*
 * A Windows Forms user control that gathers an activity code, units, scale units, amount and
 * narrative for one cost entry and books it through a client instance that the add-in returns for
 * the current server. Setting Server or FileType runs UpdateEnabledStatus, which shows the control
 * only when both the assembly version and the server qualify, enables it only for matters, and
 * pre-fills a default code. Leaving or validating a field runs a chain of server lookups:
 * UpdateCodeAndAmount calls UpdateCode, which calls ValidateCode, and then UpdateAmount.
 * ValidateCode sets the shared _codeIsValid and _narrativeDefault state that the later steps read.
 * Callers run Validate with an ErrorProvider and then CreateCost, which returns the server's
 * result, or 0 when nothing is sent or the call fails.
 */
using System;
using System.Windows.Forms;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;
using CommonGlobals = SolriVex.PracticeManagement.OutlookAddIn.Common.Globals;
using NLog;

namespace SolriVex.PracticeManagement.Client.Controls
{
    public partial class CostControl : UserControl
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private string _server;
        private int _matterNo;
        private FileInd _fileType = FileInd.Matter;
        /// <summary>
        /// Holds the result of the last server code lookup in ValidateCode. UpdateAmount and the
        /// MatterNo setter both depend on it.
        /// </summary>
        private bool _codeIsValid = false;
        /// <summary>
        /// The server's reply from the last code lookup, used as the narrative text. It is empty or
        /// null when the code was rejected.
        /// </summary>
        private string _narrativeDefault;

        public CostControl()
        {
            InitializeComponent();
            // The quantity and narrative boxes start disabled. tbCode_Leave enables them once the
            // code box has text.
            EnableDisableControls(false);
        }

        #region Public Properties

        public string Server
        {
            get { return _server; }
            set
            {
                // Null or empty values are ignored, so a server cannot be cleared through this
                // property. Repeating the same value skips the server round trip in
                // UpdateEnabledStatus.
                if (string.IsNullOrEmpty(value))
                    return;

                if (_server == value)
                    return;

                _server = value;
                UpdateEnabledStatus();
            }
        }

        public FileInd FileType
        {
            get { return _fileType; }
            set
            {
                if (_fileType == value)
                    return;

                _fileType = value;
                UpdateEnabledStatus();
            }
        }

        public int MatterNo
        {
            get { return _matterNo; }
            set
            {
                // Values of zero or less are ignored. A new matter reprices through UpdateAmount
                // and fills an empty narrative with the default from the last valid code lookup.
                if (value <= 0 || _matterNo == value)
                    return;

                _matterNo = value;
                UpdateAmount();

                if (_codeIsValid == true
                    && string.IsNullOrEmpty(tbNarrative.Text) == true
                    && string.IsNullOrEmpty(_narrativeDefault) == false)
                    tbNarrative.Text = _narrativeDefault;
            }
        }

        public bool HasValue
        {
            get { return IsEmpty == false; }
        }

        public bool IsEmpty
        {
            // Unparseable text reads as -1 in ToDecimal, so it counts as not empty here.
            get { return Units == 0 && ScaleUnits == 0 && Amount == 0; }
        }

        public bool LoginCancelled { get; set; }
        public bool CodeIsEmpty
        {
            get { return string.IsNullOrEmpty(tbCode.Text); }
        }

        /// <summary>
        /// Negative entries and unparseable text, which reads as -1, both fail this check.
        /// </summary>
        public bool UnitsIsValid
        {
            get { return Units >= 0; }
        }

        public bool ScaleIsValid
        {
            get { return ScaleUnits >= 0; }
        }

        public bool AmountIsValid
        {
            get { return Amount >= 0; }
        }

        public string CodeValue
        {
            get { return tbCode.Text; }
        }

        #endregion

        /// <summary>
        /// Blank text yields 0 and unparseable text yields -1, so callers treat anything below 0 as
        /// invalid instead of catching exceptions. For example, " 2.5 " gives 2.5 and "abc" gives
        /// -1.
        /// </summary>
        private decimal ToDecimal(string src)
        {
            if (string.IsNullOrWhiteSpace(src))
                return 0;

            decimal result;
            if (decimal.TryParse(src.Trim(), out result))
                return result;
            return -1;
        }

        public decimal Units
        {
            get { return ToDecimal(tbUnits.Text); }
            private set { tbUnits.Text = value.ToString(); }
        }
        public decimal ScaleUnits
        {
            get { return ToDecimal(tbScale.Text); }
            private set { tbScale.Text = value.ToString(); }
        }

        public decimal Amount
        {
            get { return ToDecimal(tbAmount.Text); }
            // Rounds to two places before formatting. For example, 12.345 becomes 12.34 because
            // decimal.Round rounds halves to the even digit.
            private set { tbAmount.Text = decimal.Round(value, 2).ToString("0.00"); }
        }

        public string Narrative
        {
            get { return tbNarrative.Text; }
        }

        #region Validation

        /// <summary>
        /// Clears earlier errors on all four boxes first, so only current problems show. The code
        /// check calls the server through ValidateCode, which also uppercases tbCode and refreshes
        /// _codeIsValid.
        /// </summary>
        public bool Validate(ErrorProvider errorProvider)
        {
            bool result = true;
            errorProvider.SetError(tbCode, "");
            errorProvider.SetError(tbUnits, "");
            errorProvider.SetError(tbScale, "");
            errorProvider.SetError(tbAmount, "");

            // A code is required only when some quantity is positive. The else belongs to the
            // CodeIsEmpty test, so the server lookup runs only for a non-empty code.
            if (Units > 0 || ScaleUnits > 0 || Amount > 0)
                if (CodeIsEmpty)
                {
                    errorProvider.SetError(tbCode, "Activity code is required");
                    result = false;
                }
                else
                    if (!ValidateCode())
                    {
                        errorProvider.SetError(tbCode, "Activity code is invalid");
                        result = false;
                    }

            if (!UnitsIsValid)
            {
                errorProvider.SetError(tbUnits, "Units are invalid");
                result = false;
            }

            if (!ScaleIsValid)
            {
                errorProvider.SetError(tbScale, "Scale Units are invalid");
                result = false;
            }

            if (!AmountIsValid)
            {
                errorProvider.SetError(tbAmount, "Amount is invalid");
                result = false;
            }

            return result;
        }
        #endregion

        #region Event Handlers
        private void buttonCode_Click(object sender, EventArgs e)
        {
            // With no server there is nothing to browse, so the click does nothing.
            if (string.IsNullOrEmpty(_server))
                return;
            try
            {
                var instance = Globals.ThisAddIn.GetClientInstance(_server, false);
                _logger.Debug("Got SolriVex Client Instance");
                string activity = instance.AddInEntryPoint.SelectActivityCode(_matterNo);
                _logger.Debug($"Got activity code {activity} for File {_matterNo}");
                // An empty reply leaves the current code as it is. Focus returns to tbCode either
                // way.
                if (string.IsNullOrEmpty(activity) == false)
                {
                    tbCode.Text = activity;
                    // This calls UpdateCodeAndAmount with overwrite true, so units that were empty
                    // or "0" become 1 before pricing.
                    UpdateCodeAndAmount();
                    _logger.Debug("Done code and amountupdate");
                }
                tbCode.Focus();
            }
            catch (Exception exception)
            {
                CommonGlobals.ShowError(exception);
            }
        }

        private void tbCode_Validated(object sender, EventArgs e)
        {
            // The update runs only while the box still holds focus. tbCode_Leave also runs the
            // same update.
            if (tbCode.ContainsFocus)
                UpdateCodeAndAmount();
        }

        private void tbUnits_Validated(object sender, EventArgs e)
        {
            if (tbUnits.ContainsFocus)
                UpdateAmount();
        }

        private void tbScale_Validated(object sender, EventArgs e)
        {
            if (tbScale.ContainsFocus)
                UpdateAmount();
        }

        private void tbAmount_Validated(object sender, EventArgs e)
        {
            // Negative amounts, including unparseable text read as -1, are left as typed for
            // Validate to flag. Any other amount is normalised to two places, for example "5"
            // becomes "5.00".
            if (tbAmount.ContainsFocus == false)
                return;

            decimal dollarAmount = this.Amount;

            if (dollarAmount < 0)
                return;

            string newValue = decimal.Round(dollarAmount, 2).ToString("0.00");
            if (tbAmount.Text != newValue)
                tbAmount.Text = newValue;
        }

        private void tbUnits_Leave(object sender, EventArgs e)
        {
            UpdateAmount();
        }

        private void tbScale_Leave(object sender, EventArgs e)
        {
            UpdateAmount();
        }

        private void tbCode_Leave(object sender, EventArgs e)
        {
            // The code lookup runs first and checks only the control's own Enabled and Visible
            // state, not the child boxes that are switched afterwards.
            UpdateCodeAndAmount();
            if (tbCode.Text.Trim().Length > 0)
                EnableDisableControls(true);
            else
                EnableDisableControls(false);
        }

        #endregion EventHandlers

        #region Private Methods
        public void UpdateEnabledStatus()
        {
            // A missing server or an earlier cancelled login hides and disables the control
            // without contacting the server.
            if (string.IsNullOrEmpty(_server) || this.LoginCancelled)
            {
                this.Visible = false;
                this.Enabled = false;
                return;
            }

            try
            {
                var instance = Globals.ThisAddIn.GetClientInstance(_server, false);
                string newValue = null;
                // The control shows only if this assembly's version is at least this value and the
                // server's default outbound email charge lookup returns true.
                var requiredApplicationVersion = new Version("10.12.0666.0");
                var ourApplicationVersion = typeof(CostControl).Assembly.GetName().Version;
                bool ourVersionIsValid = (ourApplicationVersion >= requiredApplicationVersion);
                // The lookup also returns the default activity code through the ref argument.
                bool serverVersionIsValid = instance.AddInEntryPoint.LookupDefaultOutboundEmailCharge(ref newValue);
                this.Visible = ourVersionIsValid && serverVersionIsValid;
                // For any FileType other than Matter the control stays visible but disabled.
                this.Enabled = this.Visible && _fileType == FileInd.Matter;

                if (!this.Enabled)
                    return;

                if (string.IsNullOrEmpty(newValue))
                    return;

                tbCode.Text = newValue;
                // Passing overwrite false keeps existing units and keeps the current amount unless
                // the server returns a positive one.
                UpdateCodeAndAmount(false);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);

                // Matching this exact message records the cancellation, so later calls hide the
                // control at once. Any other failure leaves the control visible but disabled.
                if (exception.Message == "Login cancelled by user.")
                    LoginCancelled = true;

                this.Visible = true;
                this.Enabled = false;
            }
        }


        /// <summary>
        /// Reprices only when the code lookup succeeds. With overwrite true, units that are empty
        /// or "0" become 1, so picking a code on a blank entry prices one unit straight away.
        /// </summary>
        private void UpdateCodeAndAmount(bool overwrite = true)
        {
            if (UpdateCode())
            {
                if (overwrite == true && _codeIsValid == true)
                    if (string.IsNullOrEmpty(tbUnits.Text)
                        || tbUnits.Text == "0")
                        tbUnits.Text = "1";

                UpdateAmount(overwrite);
            }
        }



        private bool UpdateCode()
        {
            if (this.Enabled && this.Visible && string.IsNullOrEmpty(_server) == false
                && CodeIsEmpty == false)
            {
                // A successful lookup replaces the narrative with the server's default,
                // overwriting any typed text.
                if (ValidateCode())
                    tbNarrative.Text = _narrativeDefault;
                return _codeIsValid;
            }
            return false;
        }

        private bool ValidateCode()
        {
            // When these conditions fail, _codeIsValid and _narrativeDefault keep their previous
            // values.
            if (this.Enabled && this.Visible && string.IsNullOrEmpty(_server) == false
                && CodeIsEmpty == false)
            {
                // The code is uppercased in place before the lookup, so the box shows the
                // normalised code.
                tbCode.Text = tbCode.Text.ToUpper();

                try
                {
                    ClientInstance instance = Globals.ThisAddIn.GetClientInstance(_server, false);
                    string code = instance.AddInEntryPoint.LookupActivityCodeByMatter(
                                MatterNo, tbCode.Text);
                    // An empty reply marks the code invalid and clears the default narrative.
                    _codeIsValid = string.IsNullOrEmpty(code) == false;
                    _narrativeDefault = code;
                    return _codeIsValid;
                }
                catch (Exception ex)
                {
                    CommonGlobals.ShowError(ex);
                    return false;
                }
            }
            return false;
        }

        private bool UpdateAmount(bool overwrite = true)
        {
            // Every condition must hold for a lookup. For example, units 0 with scale 0, or a
            // matter number below 1, leaves the amount untouched.
            if (this.Enabled && this.Visible && string.IsNullOrEmpty(_server) == false
                && CodeIsEmpty == false && _codeIsValid && UnitsIsValid && ScaleIsValid
                && (Units != 0 || ScaleUnits != 0) && _matterNo >= 1)
            {
                try
                {
                    ClientInstance instance = Globals.ThisAddIn.GetClientInstance(_server, false);
                    decimal newValue = instance.AddInEntryPoint.LookupCostAmount(_matterNo,
                            tbCode.Text, Units, ScaleUnits);

                    // With overwrite false, a result of zero or less keeps the current amount.
                    if (overwrite || newValue > 0)
                        tbAmount.Text = decimal.Round(newValue, 2).ToString("0.00");
                    return true;
                }
                catch (Exception ex)
                {
                    CommonGlobals.ShowError(ex);
                    return false;
                }
            }

            return false;
        }

        #region Cost Methods

        public int CreateCost()
        {
            // Nothing is sent when the control is disabled, hidden or empty, and 0 is returned,
            // the same as on a caught error. This method does not check the code, so Validate is
            // meant to run first.
            if (this.Enabled && this.Visible && HasValue)
            {
                try
                {
                    var instance = Globals.ThisAddIn.GetClientInstance(_server, false);
                    var result = instance.AddInEntryPoint.CreateCost(_matterNo, tbCode.Text, Units,
                          ScaleUnits, Amount, tbNarrative.Text);
                    return result;
                }
                catch (Exception exception)
                {
                    CommonGlobals.ShowError(exception);
                    return 0;
                }
            }

            return 0;
        }

        #endregion
        #endregion

        /// <summary>
        /// tbCode and buttonCode are never changed here, so a code can always be entered to unlock
        /// the other boxes.
        /// </summary>
        private void EnableDisableControls(bool enable)
        {
            tbUnits.Enabled = enable;
            tbScale.Enabled = enable;
            tbAmount.Enabled = enable;
            tbNarrative.Enabled = enable;
        }
    }
}
