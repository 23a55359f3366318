using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.Classes;
using SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions;
using SolriVex.PracticeManagement.DataSets.ModelConverters;
using Xunit;

public class FoliosDataSetTests
{
    // As 001 ASPFolios.CreateFolio: a new folio record, a few fields set, converted for the DMS upload.
    // The codes left unset must satisfy the model's rules (RegisterType [IOX], RetentionType one letter).
    [Fact]
    public void NewFolioRecordConvertsToADmsFolio()
    {
        var row = new FoliosDataSet().Folios.NewFoliosRow();
        row.SetDefaults();
        row.mfo_matter = 45;
        row.wt_text = "Signed contract";
        row.mfo_type = "INWARDS";
        row.mfo_discoverable = "Y";
        row.mfo_author = "JS";

        var folio = FolioModelConverter.FromDataRow(row);

        Assert.Equal(("M", 45, "Signed contract", "INWARDS", "JS"), (folio.FileInd, folio.FileNo, folio.Precis, folio.DocumentType, folio.Author));
        Assert.Equal(("I", "U", 1, ""), (folio.RegisterType, folio.RetentionType, folio.VersionNo, folio.SecurityLevel));
        Assert.True(folio.Discoverable);
        Assert.False(folio.Important);
        Assert.Null(folio.DateSentReceived);
        Assert.Null(folio.PartNo);
    }
}
