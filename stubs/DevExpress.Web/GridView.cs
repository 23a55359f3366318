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
        internal ASPxGridViewTableRowEventArgs(GridViewRowType rowType, TableRow row, object dataItem)
        {
            RowType = rowType; Row = row; _dataItem = dataItem;
        }
        public GridViewRowType RowType { get; }
        public TableRow Row { get; }
        public object GetValue(string fieldName) { return DataBinder.GetPropertyValue(_dataItem, fieldName); }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridView : WebControl, INamingContainer
    {
        private readonly Table _table = new Table();

        public ASPxGridView() : base(HtmlTextWriterTag.Div) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        public object DataSource { get; set; }

        public event EventHandler<ASPxGridViewColumnDisplayTextEventArgs> CustomColumnDisplayText;
        public event EventHandler<ASPxGridViewTableRowEventArgs> HtmlRowPrepared;

        /// <summary>Column captions, then each bound row's display texts (HTML), as the exporter writes them.</summary>
        internal Table Table { get { return _table; } }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            Controls.Clear();
            _table.Rows.Clear();
            var header = new TableHeaderRow();
            foreach (var column in Columns)
                header.Cells.Add(new TableHeaderCell { Text = HttpUtility.HtmlEncode(column.Caption.Length > 0 ? column.Caption : column.FieldName) });
            _table.Rows.Add(header);

            var source = DataSource is IListSource ? ((IListSource)DataSource).GetList() : DataSource as IEnumerable;
            foreach (var item in source ?? new object[0])
            {
                var row = new TableRow();
                foreach (var column in Columns)
                {
                    var cell = new TableCell();
                    if (column.FieldName.Length > 0)
                    {
                        var args = new ASPxGridViewColumnDisplayTextEventArgs { Column = column, Value = DataBinder.GetPropertyValue(item, column.FieldName) };
                        args.DisplayText = HttpUtility.HtmlEncode(Convert.ToString(args.Value));
                        CustomColumnDisplayText?.Invoke(this, args);
                        cell.Text = args.DisplayText;
                    }
                    row.Cells.Add(cell);
                }
                _table.Rows.Add(row);
                HtmlRowPrepared?.Invoke(this, new ASPxGridViewTableRowEventArgs(GridViewRowType.Data, row, item));
            }
            Controls.Add(_table);
        }
    }
}
