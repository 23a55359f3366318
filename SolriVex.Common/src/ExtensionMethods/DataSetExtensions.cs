/*
 * Converts between `DataSet`/`DataTable` and other forms. A `DataSet` can go to and from XML text.
 * A typed list can become a table whose columns are named by each property's `Description` or by
 * its name. Table rows can be turned back into new records, matching columns by `Description`, by
 * `DbField`, or by property name. `FromDataTable` and `FromDataTableRow` both feed into
 * `FromDataTableRows`, so all three follow the same mapping rules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;

namespace SolriVex.Common.ExtensionMethods
{
    public static class DataSetExtensions
    {
        /// <summary>
        /// Allows an xml string converted using ToXmlString to be imported into DataSet object.
        /// </summary>
        public static void FromXmlString(this DataSet ds, string xmlString)
        {
            // An empty string leaves the `DataSet` unchanged, so reading back the output of an
            // empty `ToXmlString` does nothing.
            if (!xmlString.Length.Equals(0))
            {
                var stringReader = new StringReader(xmlString);
                // Auto mode uses an inline schema when the XML has one and otherwise infers a
                // schema from the elements.
                ds.ReadXml(stringReader, XmlReadMode.Auto);
            }
        }

        /// <summary>
        /// Allows a DataSet object to be converted to an xml string.
        /// </summary>
        public static string ToXmlString(this DataSet ds)
        {
            if (ds == null)
            {
                throw new InvalidCastException("Cannot convert null Dataset to string");
            }

            var writer = new StringWriter();
            // The schema is left out, so when `FromXmlString` reads this text back the schema is
            // inferred and column types may come back as strings.
            ds.WriteXml(writer, XmlWriteMode.IgnoreSchema);
            return writer.ToString();
        }

        /// <summary>
        /// Builds a column for each included property and a row for each item, with values taken
        /// through `TypeDescriptor`. An empty list still produces the columns, with no rows.
        /// </summary>
        public static DataTable ToDataTable<T>(this IList<T> data)
        {
            var props = TypeDescriptor.GetProperties(typeof(T));
            var dataTable = new DataTable();
            var columnHeaders = new Dictionary<string, string>();

            foreach (PropertyDescriptor prop in props)
            {
                var readOnlyAttributes = prop.Attributes.OfType<ReadOnlyAttribute>().ToArray();
                // A property is kept when it has no `ReadOnly` attribute or has `ReadOnly(true)`;
                // `ReadOnly(false)` leaves it out of the table.
                if (!readOnlyAttributes.Any() || readOnlyAttributes.First().IsReadOnly)
                {
                    var descriptionAttributes = prop.Attributes.OfType<DescriptionAttribute>().ToArray();
                    // The `Description` becomes the column name. Two properties with the same
                    // description would make `Columns.Add` throw a `DuplicateNameException`.
                    var columnHeader = descriptionAttributes.Any()
                                           ? descriptionAttributes.First().Description
                                           : prop.Name;

                    columnHeaders.Add(prop.Name, columnHeader);
                    // Nullable types are unwrapped because `DataColumn` does not accept
                    // `Nullable<T>`, so an `int?` property becomes an `int` column whose nulls are
                    // stored as `DBNull`.
                    dataTable.Columns.Add(columnHeader, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }
            }

            foreach (var item in data)
            {
                var row = dataTable.NewRow();
                foreach (PropertyDescriptor prop in props)
                {
                    // Only the properties chosen above are written, which skips the excluded
                    // read-only ones.
                    if (columnHeaders.Keys.Contains(prop.Name))
                    {
                        row[columnHeaders[prop.Name]] = prop.GetValue(item) ?? DBNull.Value;
                    }
                }

                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        /// <summary>
        /// Creates one `TRecord` per row and fills each property from the column that its mapping
        /// names. Unlike `ToDataTable`, every property is mapped here, and `ReadOnly` is ignored.
        /// </summary>
        public static List<TRecord> FromDataTableRows<TRecord>(this IEnumerable<DataRow> rows, bool useFieldAttribute = false)
            where TRecord : new()
        {
            var props = TypeDescriptor.GetProperties(typeof(TRecord));
            var columnHeaders = new Dictionary<string, string>();

            foreach (PropertyDescriptor prop in props)
            {
                string field = prop.Name;

                // With `useFieldAttribute`, a `DbField` attribute overrides the property name and
                // `Description` is ignored. Otherwise `Description` overrides the name. For
                // example, a property `Amt` with `Description("Amount")` reads the column
                // "Amount".
                if (useFieldAttribute)
                {
                    var fieldAttributes = prop.Attributes.OfType<DbFieldAttribute>().ToArray();
                    if (fieldAttributes.Any())
                    {
                        field = fieldAttributes.First().Field;
                    }
                }
                else
                {
                    var descriptionAttributes = prop.Attributes.OfType<DescriptionAttribute>().ToArray();
                    if (descriptionAttributes.Any())
                    {
                        field = descriptionAttributes.First().Description;
                    }
                }

                columnHeaders.Add(prop.Name, field);
            }

            var data = new List<TRecord>();

            foreach (var row in rows)
            {
                var item = new TRecord();

                foreach (PropertyDescriptor prop in props)
                {
                    if (columnHeaders.Keys.Contains(prop.Name))
                    {
                        string column = columnHeaders[prop.Name];

                        // A missing column or a `DBNull` cell leaves the property at whatever
                        // value the `TRecord` constructor gave it.
                        if (row.Table.Columns.Contains(column))
                        {
                            object cell = row[column];
                            if (cell != DBNull.Value)
                            {
                                // The cell value is assigned without conversion, so the column
                                // type must be assignable to the property type or the set fails.
                                prop.SetValue(item, cell);
                            }
                        }
                    }
                }

                data.Add(item);
            }

            return data;
        }

        public static List<TRecord> FromDataTable<TRecord>(this DataTable table, bool useFieldAttribute = false)
            where TRecord : new()
        {
            // `Select()` with no filter returns the table's current rows, so deleted rows are
            // skipped.
            return FromDataTableRows<TRecord>(table.Select(), useFieldAttribute);
        }

        public static TRecord FromDataTableRow<TRecord>(this DataRow row, bool useFieldAttribute = false)
            where TRecord : new()
        {
            // The single-row array always yields exactly one record, so `SingleOrDefault` returns
            // that record.
            return new[] { row }.FromDataTableRows<TRecord>(useFieldAttribute).SingleOrDefault();
        }
    }
}
