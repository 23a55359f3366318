// Stand-in for the DevExpress.Web grid (not served): an HTML table of the bound rows, one column per declared
// column, raising CustomColumnDisplayText for each cell and HtmlRowPrepared for each row as it is built.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    public enum GridViewRowType { Header, Data }

    /// <summary>A column: the data field it shows (none for a column filled in code), its caption and name.</summary>
    public class GridViewDataColumn
    {
        public string FieldName { get; set; } = "";
        public string Caption { get; set; } = "";
        public string Name { get; set; } = "";
        public int Index { get; internal set; }
        /// <summary>Instantiated into each data cell of the column, in place of the field's text.</summary>
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewDataItemTemplateContainer))]
        public ITemplate DataItemTemplate { get; set; }
    }

    /// <summary>Holds one cell's instance of a column's DataItemTemplate, bound to its row (Eval in the template reads it).</summary>
    public class GridViewDataItemTemplateContainer : Control, INamingContainer, IDataItemContainer
    {
        public object DataItem { get; internal set; }
        public int DataItemIndex { get; internal set; }
        public int DisplayIndex { get { return DataItemIndex; } }
    }

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public string Parameters { get; internal set; } = "";
    }

    /// <summary>Script run in the browser: RowDblClick, a function(s, e), is called on a double click of a data row.</summary>
    public class GridViewClientSideEvents
    {
        public string RowDblClick { get; set; } = "";
    }

    /// <summary>The declared columns; a string finds a column by Name, else FieldName, else Caption.</summary>
    public class GridViewColumnCollection : Collection<GridViewDataColumn>
    {
        public GridViewDataColumn this[string name]
        {
            get
            {
                return this.FirstOrDefault(c => c.Name == name) ?? this.FirstOrDefault(c => c.FieldName == name)
                    ?? this.FirstOrDefault(c => c.Caption == name);
            }
        }

        protected override void InsertItem(int index, GridViewDataColumn item)
        {
            base.InsertItem(index, item);
            for (int i = 0; i < Count; i++) this[i].Index = i;
        }
    }

    public class ASPxGridViewColumnDisplayTextEventArgs : EventArgs
    {
        public GridViewDataColumn Column { get; internal set; }
        public object Value { get; internal set; }
        /// <summary>The cell's HTML; the encoded value unless a handler sets it.</summary>
        public string DisplayText { get; set; }
    }

    public class ASPxGridViewTableRowEventArgs : EventArgs
    {
        private readonly object _dataItem;
        internal ASPxGridViewTableRowEventArgs(GridViewRowType rowType, TableRow row, object dataItem, int visibleIndex)
        {
            RowType = rowType; Row = row; _dataItem = dataItem; VisibleIndex = visibleIndex;
        }
        /// <summary>The data row's index among the bound rows.</summary>
        public int VisibleIndex { get; }
        public GridViewRowType RowType { get; }
        public TableRow Row { get; }
        public object GetValue(string fieldName) { return DataBinder.GetPropertyValue(_dataItem, fieldName); }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridView : WebControl, INamingContainer
    {
        private readonly Table _table = new Table();
        private readonly System.Collections.Generic.List<object> _items = new System.Collections.Generic.List<object>();

        public ASPxGridView() : base(HtmlTextWriterTag.Div) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        public object DataSource { get; set; }

        /// <summary>The field that identifies a row.</summary>
        public string KeyFieldName { get; set; }

        public GridViewClientSideEvents ClientSideEvents { get; } = new GridViewClientSideEvents();

        /// <summary>The ID of a data source control (e.g. an ObjectDataSource) to bind from, before rendering unless bound already.</summary>
        public string DataSourceID { get; set; }
        private bool _bound;

        /// <summary>The chosen row's index among the bound rows.</summary>
        public int FocusedRowIndex
        {
            get { return (int?)ViewState["FocusedRowIndex"] ?? 0; }
            set { ViewState["FocusedRowIndex"] = value; }
        }

        /// <summary>The bound DataRow at visibleIndex, or null when there is none or the row is no DataRow.</summary>
        public System.Data.DataRow GetDataRow(int visibleIndex)
        {
            EnsureBound();
            return visibleIndex >= 0 && visibleIndex < _items.Count ? (_items[visibleIndex] as System.Data.DataRowView)?.Row : null;
        }

        /// <summary>The value of one field of the bound row at visibleIndex (an array for several fields); null without that row.</summary>
        public object GetRowValues(int visibleIndex, params string[] fieldNames)
        {
            EnsureBound();
            if (visibleIndex < 0 || visibleIndex >= _items.Count) return null;
            var values = fieldNames.Select(f => DataBinder.GetPropertyValue(_items[visibleIndex], f)).ToArray();
            return values.Length == 1 ? values[0] : values;
        }

        /// <summary>The control with the id in the column's template instance of the row at visibleIndex.</summary>
        public Control FindRowCellTemplateControl(int visibleIndex, GridViewDataColumn column, string id)
        {
            var cell = _table.Rows[visibleIndex + 1].Cells[column.Index];
            return cell.Controls.Count > 0 ? cell.Controls[0].FindControl(id) : null;
        }

        public event EventHandler<ASPxGridViewColumnDisplayTextEventArgs> CustomColumnDisplayText;
        public event EventHandler<ASPxGridViewTableRowEventArgs> HtmlRowPrepared;

        /// <summary>Column captions, then each bound row's display texts (HTML), as the exporter writes them.</summary>
        internal Table Table { get { return _table; } }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            _bound = true;
            Controls.Clear();
            _table.Rows.Clear();
            _items.Clear();
            var header = new TableHeaderRow();
            foreach (var column in Columns)
                header.Cells.Add(new TableHeaderCell { Text = HttpUtility.HtmlEncode(column.Caption.Length > 0 ? column.Caption : column.FieldName) });
            _table.Rows.Add(header);
            Controls.Add(_table);

            if (DataSource == null && !string.IsNullOrEmpty(DataSourceID))
                ((IDataSource)NamingContainer.FindControl(DataSourceID)).GetView("").Select(DataSourceSelectArguments.Empty, data => DataSource = data);
            var source = DataSource is IListSource ? ((IListSource)DataSource).GetList() : DataSource as IEnumerable;
            foreach (var item in source ?? new object[0])
            {
                var row = new TableRow();
                foreach (var column in Columns)
                {
                    var cell = new TableCell();
                    if (column.DataItemTemplate != null)
                    {
                        var container = new GridViewDataItemTemplateContainer { DataItem = item, DataItemIndex = _items.Count };
                        column.DataItemTemplate.InstantiateIn(container);
                        cell.Controls.Add(container);
                    }
                    else if (column.FieldName.Length > 0)
                    {
                        var args = new ASPxGridViewColumnDisplayTextEventArgs { Column = column, Value = DataBinder.GetPropertyValue(item, column.FieldName) };
                        args.DisplayText = HttpUtility.HtmlEncode(Convert.ToString(args.Value));
                        CustomColumnDisplayText?.Invoke(this, args);
                        cell.Text = args.DisplayText;
                    }
                    row.Cells.Add(cell);
                }
                if (ClientSideEvents.RowDblClick.Length > 0) row.Attributes["ondblclick"] = "(" + ClientSideEvents.RowDblClick + ")(this, event)";
                _table.Rows.Add(row);
                foreach (TableCell cell in row.Cells)
                    foreach (Control container in cell.Controls) container.DataBind();
                _items.Add(item);
                HtmlRowPrepared?.Invoke(this, new ASPxGridViewTableRowEventArgs(GridViewRowType.Data, row, item, _items.Count - 1));
            }
            if (!string.IsNullOrEmpty(DataSourceID)) DataSource = null;
        }

        protected override void OnPreRender(EventArgs e)
        {
            EnsureBound();
            base.OnPreRender(e);
        }

        /// <summary>Binds from the data source control when the rows are first needed (rendering, or reading a row).</summary>
        private void EnsureBound()
        {
            if (!_bound && !string.IsNullOrEmpty(DataSourceID)) DataBind();
        }
    }
}
