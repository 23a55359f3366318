// Stand-in for the DevExpress.Web editors and containers (not served): plain System.Web.UI controls rendering basic HTML.
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    /// <summary>A submit button.</summary>
    public class ASPxButton : Button { }

    /// <summary>A span of text.</summary>
    public class ASPxLabel : Label { }

    /// <summary>An image.</summary>
    public class ASPxImage : Image { }

    /// <summary>A link.</summary>
    public class ASPxHyperLink : HyperLink { }

    /// <summary>A div holding its content.</summary>
    public class ASPxRoundPanel : Panel { }

    /// <summary>A div holding its content; hidden, as a popup is until shown, unless ShowOnPageLoad is set.</summary>
    public class ASPxPopupControl : Panel
    {
        public bool ShowOnPageLoad { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (!ShowOnPageLoad) writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
        }
    }

    /// <summary>The content of a round panel or popup: a div.</summary>
    public class PanelContent : Panel { }

    /// <summary>A tab page control: a div holding its pages one after another.</summary>
    public class ASPxPageControl : Panel { }

    /// <summary>The content of a tab page: a div.</summary>
    public class ContentControl : Panel { }

    /// <summary>A check box.</summary>
    public class ASPxCheckBox : CheckBox { }

    /// <summary>A callback endpoint; renders nothing.</summary>
    public class ASPxCallback : Control { }

    /// <summary>A textarea; IsValid false shows ErrorText beside it.</summary>
    public class ASPxMemo : ASPxTextBox
    {
        public ASPxMemo() { TextMode = TextBoxMode.MultiLine; }
    }

    /// <summary>An HTML date input (yyyy-MM-dd); Date is DateTime.MinValue while empty or unreadable.</summary>
    public class ASPxDateEdit : TextBox
    {
        public DateTime Date
        {
            get
            {
                DateTime date;
                return DateTime.TryParseExact(Text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
            }
            set { Text = value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "date");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }
    }
}
