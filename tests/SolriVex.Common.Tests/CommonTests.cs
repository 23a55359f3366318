using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SolriVex.Common;
using SolriVex.Common.Enums;
using SolriVex.Common.ExtensionMethods;
using SolriVex.Common.GlobalParameters;
using Xunit;

public class CommonTests
{
    [Fact]
    public void Gst_uses_the_rate_in_force_on_the_date()
    {
        var gst = new Gst(new Dictionary<DateTime, decimal> { { new DateTime(2000, 7, 1), 0.10m }, { new DateTime(2011, 10, 1), 0.15m } });
        Assert.Equal(0.10m, gst.GetGstRate(new DateTime(1990, 1, 1)));
        Assert.Equal(0.10m, gst.GetGstRate(new DateTime(2011, 9, 30)));
        Assert.Equal(115.00m, gst.GetAmountInclGst(100m, new DateTime(2011, 10, 1)));
        Assert.Equal(100.00m, gst.GetAmountExcltGst(110m, new DateTime(2005, 1, 1)));
        Assert.Equal(15.00m, gst.GetGstFromAmountInclGst(115m, new DateTime(2012, 1, 1)));
        Assert.Throws<ArgumentException>(() => new Gst(new Dictionary<DateTime, decimal> { { DateTime.Today, 15m } }));
    }

    [Fact]
    public void FinancialPeriod_finds_the_period_of_a_date_and_its_neighbours()
    {
        var july = new FinancialPeriod(new DateTime(2024, 7, 1), 1);
        Assert.Equal(new FinancialPeriod(new DateTime(2023, 7, 1), 9), july.GetFinancialPeriodForCurrentYbd(new DateTime(2024, 3, 15)));
        Assert.Equal(new FinancialPeriod(new DateTime(2025, 7, 1), 3), july.GetFinancialPeriodForCurrentYbd(new DateTime(2025, 9, 15)));

        var prior = july.GetPriorPeriod();
        Assert.Equal(new FinancialPeriod(new DateTime(2023, 7, 1), 12), prior);
        Assert.True(prior.CompareTo(july) < 0);
        Assert.Equal(SimplifiedPeriod.Previous, july.GetRelativePeriod(prior));
        Assert.Equal(SimplifiedPeriod.Current, july.GetRelativePeriod(new DateTime(2024, 7, 1), 1));
        Assert.Throws<Exception>(() => july.GetRelativePeriod(new DateTime(2024, 7, 1), 3));
    }

    [Theory]
    [InlineData(@"docs\a.txt", true)]
    [InlineData(@"..\a.txt", false)]
    [InlineData(@"C:\a.txt", false)]
    [InlineData("docs//a.txt", false)]
    public void RelativeFilePath_rejects_leaving_the_folder(string path, bool allowed)
    {
        Assert.Equal(allowed, FileHelper.RelativeFilePath(path));
    }

    [Fact]
    public void TruncateFileName_caps_path_and_name()
    {
        Assert.Equal("abcdefghij.docx", FileHelper.TruncateFileName(new string('p', 190), "abcdefghijklmnop.docx"));
        Assert.Equal("a.txt", FileHelper.TruncateFileName("dir", " a.txt "));
        Assert.Equal("Re h.msg", FileHelper.TruncateFileName(new string('p', 140), "Re: hello world.msg", true));
        Assert.Throws<ApplicationException>(() => FileHelper.TruncateFileName(new string('p', 200), "a.txt"));
    }

    public class Record
    {
        [DbField("r_id")] public int Id { get; set; }
        [DbField("r_name")] public string Name { get; set; }
    }

    [Fact]
    public void FromDataTable_maps_columns_through_DbField()
    {
        var table = new DataTable();
        table.Columns.Add("r_id", typeof(int));
        table.Columns.Add("r_name", typeof(string));
        table.Rows.Add(7, DBNull.Value);

        var record = table.FromDataTable<Record>(true).Single();
        Assert.Equal(7, record.Id);
        Assert.Null(record.Name);
        Assert.Equal(0, table.FromDataTable<Record>().Single().Id);
    }
}
