// Stand-in for the DevExpress WinForms date editor (DevExpress.XtraEditors.DateEdit and the types its settings use),
// which no registry serves: a text box holding a date. Leaving it (or Enter, where ValidateOnEnterKey is set) parses
// the text by the edit mask, raises ParseEditValue (a handler may give the value itself) and takes the result as its
// EditValue, raising EditValueChanged when that changes; the value is shown in the display format. Blank text gives
// no date where AllowNullInput is True. Only the members the callers use.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True = 0, False = 1, Default = 2 }

    public class KeyShortcut
    {
        public KeyShortcut(Keys key) { Key = key; }

        public Keys Key { get; }
    }

    public class FormatInfo
    {
        public string FormatString { get; set; } = "";
    }
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None = 0, DateTime = 1, DateTimeAdvancingCaret = 2 }

    public class MaskProperties
    {
        public MaskType MaskType { get; set; }
        public string EditMask { get; set; } = "";
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public delegate void ConvertEditValueEventHandler(object sender, ConvertEditValueEventArgs e);

    public class ConvertEditValueEventArgs : EventArgs
    {
        public ConvertEditValueEventArgs(object value) { Value = value; }

        public object Value { get; set; }
        public bool Handled { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    using DevExpress.Utils;
    using DevExpress.XtraEditors.Mask;

    /// <summary>The settings of a date editor.</summary>
    public class RepositoryItemDateEdit
    {
        public string Name { get; set; }
        public DefaultBoolean VistaEditTime { get; set; } = DefaultBoolean.Default;
        public FormatInfo DisplayFormat { get; } = new FormatInfo { FormatString = "d" };
        public MaskProperties Mask { get; } = new MaskProperties { MaskType = MaskType.DateTime, EditMask = "d" };
        public DefaultBoolean AllowNullInput { get; set; } = DefaultBoolean.Default;
        public KeyShortcut CloseUpKey { get; set; }
        public bool ValidateOnEnterKey { get; set; }
    }
}

namespace DevExpress.XtraEditors
{
    using DevExpress.Utils;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;

    public class DateEdit : TextBox
    {
        private object _editValue;

        public RepositoryItemDateEdit Properties { get; } = new RepositoryItemDateEdit();

        public event ConvertEditValueEventHandler ParseEditValue;

        public event EventHandler EditValueChanged;

        /// <summary>The date (a DateTime), or null for none.</summary>
        public object EditValue
        {
            get => _editValue;
            set
            {
                var changed = !Equals(_editValue, value);
                _editValue = value;
                Text = value is DateTime d ? d.ToString(Properties.DisplayFormat.FormatString, CultureInfo.CurrentCulture) : "";
                if (changed) EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The date; DateTime.MinValue for none.</summary>
        public DateTime DateTime
        {
            get => _editValue is DateTime d ? d : DateTime.MinValue;
            set => EditValue = value;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && e.KeyCode == Keys.Enter && Properties.ValidateOnEnterKey) ParseText();
        }

        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            ParseText();
            base.OnValidating(e);
        }

        private void ParseText()
        {
            if (Text.Trim().Length == 0 && Properties.AllowNullInput != DefaultBoolean.False)
            {
                EditValue = null;
                return;
            }
            var args = new ConvertEditValueEventArgs(DateTime.TryParseExact(Text.Trim(), Properties.Mask.EditMask, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out var parsed) ? (object)parsed : Text);
            ParseEditValue?.Invoke(this, args);
            if (args.Value is DateTime date) EditValue = date;
            else Text = EditValue is DateTime d ? d.ToString(Properties.DisplayFormat.FormatString, CultureInfo.CurrentCulture) : "";
        }
    }
}
