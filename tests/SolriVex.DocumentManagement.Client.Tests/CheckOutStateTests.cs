using System;
using System.IO;
using SolriVex.DocumentManagement.Client;
using SolriVex.DocumentManagement.Client.Http.Errors;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

public class CheckOutStateTests
{
    private static DmsDataSet.FolioDocumentRow Row(string checkedOut, string holder, string referredTo = null, string status = null)
    {
        var row = new DmsDataSet().FolioDocument.NewFolioDocumentRow();
        row.fs_id = 7;
        row.wt_checked_out = checkedOut;
        row.fes_holder = holder;
        if (referredTo != null) row.wt_referred_to = referredTo;
        if (status != null) row.fs_status = status;
        return row;
    }

    [Fact]
    public void CanEdit_FollowsCheckoutThenReferralThenFinalisation()
    {
        Assert.True(EditHelper.CanEdit(Row("y", "ANNA", status: "Z"), "anna"));
        Assert.False(EditHelper.CanEdit(Row("Y", "BOB"), "anna"));
        Assert.True(EditHelper.CanEdit(Row("N", "", referredTo: "Anna"), "anna"));
        Assert.False(EditHelper.CanEdit(Row("N", "", referredTo: "BOB"), "anna"));
        Assert.False(EditHelper.CanEdit(Row("N", "", status: "Z"), "anna"));
        Assert.True(EditHelper.CanEdit(Row("N", "", referredTo: "", status: ""), "anna"));
        Assert.False(EditHelper.CanEdit(null, "anna"));
    }

    [Fact]
    public void CheckoutIsVisibleOnlyForThisMachinesExistingFile_AndClearingEndsIt()
    {
        var file = Path.GetTempFileName();
        try
        {
            var row = Row("Y", "anna");
            row.fes_location = "[" + Environment.MachineName + "]" + file;
            Assert.True(CheckOutHelper.IsCheckoutUserAndIsAttachmentVisibleOnThisMachine(row, "ANNA"));

            row.fes_location = "[OTHER-PC]" + file;
            Assert.False(CheckOutHelper.IsCheckoutUserAndIsAttachmentVisibleOnThisMachine(row, "anna"));

            row.fes_location = "[" + Environment.MachineName + "]" + file + ".gone";
            Assert.False(CheckOutHelper.IsCheckoutUserAndIsAttachmentVisibleOnThisMachine(row, "anna"));

            CheckOutHelper.ClearCheckoutData(row);
            Assert.False(CheckOutHelper.IsRowCheckedOut(row));
            Assert.Equal("", row.fes_location);
            Assert.True(row.Isfes_dateNull());
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void DocumentInfo_RoundTripsThroughAStorageRow()
    {
        var row = Row("N", "");
        row.mfo_file_ind = "F";
        row.mfo_matter = 12;
        row.fs_folio_no = 55;
        row.fs_storage = "docx";
        row.fs_server = "DMS1";
        row.fs_locator = "2024/55";
        row.fs_client_web_access = "Y";
        row.fs_file_name = "letter.docx";

        var info = DocInfoHelper.Convert(row);
        Assert.Equal(12, info.FileNo);
        Assert.True(info.ClientWebAccess);

        var back = DocInfoHelper.Convert(info);
        Assert.Equal(new object[] { 7, "F", 55, "docx", "DMS1", "2024/55", "Y", "letter.docx" },
            new object[] { back.fs_id, back.mfo_file_ind, back.fs_folio_no, back.fs_storage, back.fs_server, back.fs_locator, back.fs_client_web_access, back.fs_file_name });
    }

    [Fact]
    public void ModelStateException_ShowsAGivenMessage_ElseTheFixedText()
    {
        Assert.Equal("Folio 55 was not found.", new ModelStateException("Folio 55 was not found.", new Exception("inner")).Message);
        Assert.Equal("Unknown ModelState error", new ModelStateException(new ServiceError()).Message);
        Assert.Equal("Unknown ModelState error", new ModelStateException().Message);
    }
}
