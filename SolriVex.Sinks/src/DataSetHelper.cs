using System;
using System.Data;

namespace SolriVex.Sinks
{
    /// <summary>
    /// DataSet helpers for data sent over the remoting channels.
    /// </summary>
    public static class DataSetHelper
    {
        /// <summary>
        /// Sets the DateTimeMode of every DateTime column of the table, so that its values are
        /// (or are not) shifted by time zone when the table is serialised to the other side.
        /// </summary>
        public static void EnforceDateTimeMode(DataTable table, DataSetDateTime mode)
        {
            foreach (DataColumn column in table.Columns)
            {
                if (column.DataType == typeof(DateTime))
                {
                    column.DateTimeMode = mode;
                }
            }
        }
    }
}
