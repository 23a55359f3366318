using System;
using System.Linq;
using SolriVex.Common.Enums;
using SolriVex.PracticeManagement.ApplicationService.GeneralLedger.CsvImport;
using SolriVex.PracticeManagement.ApplicationService.Helpers.CsvParser;
using Xunit;

/// <summary>GeneralLedger: journal lines imported from a CSV file.</summary>
public class GeneralLedgerTests
{
    [Fact]
    public void Csv_journal_lines_carry_the_gst_within_their_amount()
    {
        var parser = new CsvContentParser<FileData, FileDataMap>();
        Assert.True(parser.Parse("4000,2023-07-01,INV1,Fees,1150.00,TI\n5000,2023-07-02,,Stamp duty,80.00,FE\n", false));

        var lines = parser.Records
            .Select(r => new ProcessedResultData(r, "GJ", r.Account, 0.15m, new DateTime(2023, 7, 1), 1, false))
            .ToList();

        Assert.Equal(GstStatus.IncomeTaxable, lines[0].GstStatus);
        Assert.Equal(150.00m, lines[0].GstAmount);
        Assert.Equal(0m, lines[1].GstAmount);
    }
}
