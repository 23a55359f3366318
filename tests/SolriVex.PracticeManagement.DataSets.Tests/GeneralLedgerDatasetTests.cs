using SolriVex.PracticeManagement.DataSets;
using Xunit;

public class GeneralLedgerDatasetTests
{
    // As JournalManager.GLJournalInput: each new line is added before the next; a tax line points at its line's glf_ID.
    [Fact]
    public void NewChartHistoryRowsAreStampedAndNumberedApart()
    {
        var table = new GeneralLedgerDataset().ChartHistory;
        var line = table.NewChartHistoryRow("JS");
        table.AddChartHistoryRow(line);
        var tax = table.NewChartHistoryRow("JS");

        Assert.Equal(("JS", "", 0), (line.glf_act_user, line.glf_gst_status, line.glf_audit_no));
        Assert.NotEqual(0, line.glf_ID);
        Assert.NotEqual(line.glf_ID, tax.glf_ID);
    }
}
