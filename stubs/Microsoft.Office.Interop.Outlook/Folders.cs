// Stand-in for the folders, item collections and tables of the Microsoft Outlook COM interop assembly
// (Microsoft.Office.Interop.Outlook): a folder keeps its items in memory and raises ItemAdd and ItemChange as items
// are saved into it; a table lists the folder's items that a DASL date filter admits, one row a time, with the
// columns asked for. Only the members the callers use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);

    public class MAPIFolder : MarshalByRefObject
    {
        internal MAPIFolder(Application application, string name)
        {
            Items = new Items(application);
            Name = name;
        }

        public string Name { get; }

        public Items Items { get; }

        /// <summary>
        /// The folder's items that the filter admits. The stand-in understands what the callers send: "@SQL=" and
        /// comparisons of "urn:schemas:httpmail:date" (the mail's date, here its received time, in UTC) with a date
        /// written as the user's short date and time (the culture's "g" pattern, as Outlook reads it), joined by AND.
        /// </summary>
        public Table GetTable(object Filter = null, object TableContents = null)
        {
            IEnumerable<OutlookItem> items = Items.List;
            var filter = Filter as string;
            if (!string.IsNullOrEmpty(filter))
            {
                if (!filter.StartsWith("@SQL=", StringComparison.Ordinal))
                    throw new ArgumentException("The stand-in reads only @SQL filters.", nameof(Filter));
                var conditions = Regex.Matches(filter, "\"urn:schemas:httpmail:date\"\\s*(>=|<=|=|<|>)\\s*'([^']*)'");
                if (conditions.Count == 0)
                    throw new ArgumentException("Condition not understood: " + filter, nameof(Filter));
                foreach (Match condition in conditions)
                {
                    var op = condition.Groups[1].Value;
                    var date = DateTime.ParseExact(condition.Groups[2].Value, "g", CultureInfo.CurrentCulture);
                    items = items.Where(i => i is MailItem m && Compare(m.ReceivedTime.ToUniversalTime(), op, date)).ToList();
                }
            }
            return new Table(items.ToList());
        }

        private static bool Compare(DateTime value, string op, DateTime date)
        {
            var c = value.CompareTo(date);
            return op == ">=" ? c >= 0 : op == "<=" ? c <= 0 : op == ">" ? c > 0 : op == "<" ? c < 0 : c == 0;
        }
    }

    public class Folder : MAPIFolder
    {
        internal Folder(Application application, string name) : base(application, name) { }
    }

    public class Items
    {
        private readonly Application _application;

        internal Items(Application application) { _application = application; }

        internal List<OutlookItem> List { get; } = new List<OutlookItem>();

        public int Count => List.Count;

        /// <summary>1-based, as every Outlook collection.</summary>
        public object this[object Index] => List[Convert.ToInt32(Index) - 1];

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public event ItemsEvents_ItemChangeEventHandler ItemChange;

        internal void Store(OutlookItem item)
        {
            if (List.Contains(item))
            {
                Application.Raise(ItemChange, h => h(item));
                return;
            }
            List.Add(item);
            Application.Raise(ItemAdd, h => h(item));
        }
    }

    public class Table
    {
        private readonly List<OutlookItem> _items;
        private int _next;

        internal Table(List<OutlookItem> items) { _items = items; }

        public Columns Columns { get; } = new Columns();

        public bool EndOfTable => _next >= _items.Count;

        public int GetRowCount() => _items.Count;

        /// <summary>Sorts by the item property named in brackets, e.g. "[ReceivedTime]".</summary>
        public void Sort(string SortProperty, object Descending = null)
        {
            var name = SortProperty.Trim('[', ']');
            var sorted = _items.OrderBy(i => Row.Read(i, name)).ToList();
            if (Descending is bool d && d) sorted.Reverse();
            _items.Clear();
            _items.AddRange(sorted);
        }

        public Row GetNextRow() => new Row(_items[_next++], Columns);
    }

    public class Columns
    {
        internal List<string> Names { get; } = new List<string>();

        public void RemoveAll() => Names.Clear();

        public void Add(string Name) => Names.Add(Name);
    }

    public class Row
    {
        private readonly OutlookItem _item;
        private readonly Columns _columns;

        internal Row(OutlookItem item, Columns columns)
        {
            _item = item;
            _columns = columns;
        }

        /// <summary>The value of a column of the table (names compare without case), by column name or 1-based index.</summary>
        public object this[object Index]
        {
            get
            {
                var name = Index is string s ? _columns.Names.FirstOrDefault(n => n.Equals(s, StringComparison.OrdinalIgnoreCase))
                    : _columns.Names[Convert.ToInt32(Index) - 1];
                if (name == null) throw new ArgumentException("The table has no column " + Index + ".");
                return Read(_item, name);
            }
        }

        internal static object Read(OutlookItem item, string property)
        {
            var info = item.GetType().GetProperty(property, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (info == null) throw new ArgumentException("Outlook items have no property " + property + ".");
            return info.GetValue(item);
        }
    }
}
