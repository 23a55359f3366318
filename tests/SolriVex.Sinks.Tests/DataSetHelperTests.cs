using System;
using System.Data;
using System.IO;
using Xunit;

namespace SolriVex.Sinks.Tests
{
    public class DataSetHelperTests
    {
        // FoliosStorageManager sends the copied folio documents with their dates in Unspecified mode:
        // serialised without a time zone offset, the other side reads back the same clock time.
        [Fact]
        public void EnforceDateTimeMode_DatesSerialisedWithoutOffset()
        {
            var table = new DataTable("FolioDocument");
            table.Columns.Add("fs_act_date", typeof(DateTime));
            table.Columns.Add("fs_file_name", typeof(string));
            table.Rows.Add(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local), "a.doc");

            DataSetHelper.EnforceDateTimeMode(table, DataSetDateTime.Unspecified);

            Assert.Equal(DataSetDateTime.Unspecified, table.Columns["fs_act_date"].DateTimeMode);
            var xml = new StringWriter();
            table.WriteXml(xml);
            Assert.Contains("<fs_act_date>2020-01-02T03:04:05</fs_act_date>", xml.ToString());
        }
    }
}
