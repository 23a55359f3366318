// Stand-in for the DevExpress.Web text box, combo box, menus and timer (not served): plain System.Web.UI controls
// rendering basic HTML (an input, a select, lists of links); a combo box keeps its items in view state.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    /// <summary>A text input; IsValid false shows ErrorText beside it.</summary>
    public class ASPxTextBox : TextBox
    {
        public bool IsValid { get; set; } = true;
        public string ErrorText { get; set; } = "";

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!IsValid) writer.Write("<span class=\"error\">" + System.Web.HttpUtility.HtmlEncode(ErrorText) + "</span>");
        }
    }

    /// <summary>An option: the text shown and the value it stands for.</summary>
    public class ListEditItem
    {
        public ListEditItem() { }
        public ListEditItem(string text, object value) { Text = text; Value = value; }
        public string Text { get; set; }
        public object Value { get; set; }
    }

    public class ListEditItemCollection : Collection<ListEditItem>
    {
        public ListEditItem Add(string text, object value)
        {
            var item = new ListEditItem(text, value);
            Add(item);
            return item;
        }
    }

    /// <summary>A select of its items (from markup or code, kept in view state); Value and Text are the chosen item's.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxComboBox : WebControl, IPostBackDataHandler
    {
        public ASPxComboBox() : base(HtmlTextWriterTag.Select) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ListEditItemCollection Items { get; } = new ListEditItemCollection();
        public bool IsValid { get; set; } = true;
        public string ErrorText { get; set; } = "";

        public int SelectedIndex
        {
            get { return (int?)ViewState["SelectedIndex"] ?? -1; }
            set { ViewState["SelectedIndex"] = value; }
        }

        public ListEditItem SelectedItem
        {
            get { return SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        public object Value { get { return SelectedItem?.Value; } }
        public string Text { get { return SelectedItem?.Text ?? ""; } }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), Items.Select(i => new Pair(i.Text, i.Value)).ToArray());
        }

        protected override void LoadViewState(object savedState)
        {
            var state = (Pair)savedState;
            base.LoadViewState(state.First);
            Items.Clear();
            foreach (Pair item in (Pair[])state.Second) Items.Add((string)item.First, item.Second);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.RegisterRequiresPostBack(this);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            int index;
            if (int.TryParse(postCollection[postDataKey], out index)) SelectedIndex = index;
            return false;
        }

        public void RaisePostDataChangedEvent() { }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, i.ToString());
                if (i == SelectedIndex) writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(Items[i].Text);
                writer.RenderEndTag();
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!IsValid) writer.Write("<span class=\"error\">" + System.Web.HttpUtility.HtmlEncode(ErrorText) + "</span>");
        }
    }

    /// <summary>A menu entry: its text and the link it follows.</summary>
    public class MenuItem
    {
        public string Text { get; set; } = "";
        public string NavigateUrl { get; set; } = "";
    }

    public class MenuItemCollection : Collection<MenuItem>
    {
        public MenuItem FindByText(string text) { return this.FirstOrDefault(i => i.Text == text); }
    }

    public class MenuItemEventArgs : EventArgs
    {
        public MenuItemEventArgs(MenuItem item) { Item = item; }
        public MenuItem Item { get; }
    }

    /// <summary>A list of links; an item without NavigateUrl posts back and raises ItemClick.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxMenu : WebControl, IPostBackEventHandler
    {
        public ASPxMenu() : base(HtmlTextWriterTag.Ul) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public MenuItemCollection Items { get; } = new MenuItemCollection();

        public event EventHandler<MenuItemEventArgs> ItemClick;

        public void RaisePostBackEvent(string eventArgument)
        {
            ItemClick?.Invoke(this, new MenuItemEventArgs(Items[int.Parse(eventArgument)]));
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                var url = Items[i].NavigateUrl.StartsWith("~") ? ResolveClientUrl(Items[i].NavigateUrl)
                    : Items[i].NavigateUrl.Length > 0 ? Items[i].NavigateUrl : Page.ClientScript.GetPostBackClientHyperlink(this, i.ToString(), true);
                writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(Items[i].Text);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
        }
    }

    /// <summary>A context menu: rendered as a menu.</summary>
    public class ASPxPopupMenu : ASPxMenu { }

    /// <summary>A timer ticking in the browser; renders nothing.</summary>
    public class ASPxTimer : Control { }
}
