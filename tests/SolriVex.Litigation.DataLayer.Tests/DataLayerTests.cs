using System;
using System.Data;
using System.Linq;
using SolriVex.Litigation.DataLayer;
using SolriVex.Litigation.DataSets;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using Xunit;

/// <summary>
/// The data-access classes of 009 against the SQL Server stand-in (stubs/SqlServer, procedures gsp_ls_*, usp_ls_*):
/// each saves new rows (CommandBuilder action Add), saves a change and a deleted row (Modify, Delete), reads
/// the result back and deletes the last row through its own delete method. Each test works in its own matter.
/// </summary>
public class DataLayerTests : IClassFixture<SqlServerFixture>
{
    private const string User = "tester";
    private readonly SqlServerFixture _server;

    public DataLayerTests(SqlServerFixture server)
    {
        _server = server;
    }

    /// <summary>Saves both rows of the set (Add), then sets column on the first and deletes the second and saves again (Modify, Delete).</summary>
    private static void AddModifyDelete<T>(T ds, Func<T, T> save, string column, object value) where T : DataSet
    {
        DataTable table = ds.Tables[0];
        Assert.Same(ds, save(ds));
        table.Rows[0][column] = value;
        table.Rows[1].Delete();
        save(ds);
        Assert.Equal(1, table.Rows.Count);
    }

    /// <summary>Two new rows as the DA's New method makes them.</summary>
    private static T Two<T>(Func<T> make) where T : DataSet
    {
        T ds = make();
        ds.Merge(make());
        return ds;
    }

    [Fact]
    public void PartyDA_saves_reads_and_deletes_parties()
    {
        var da = new PartyDA();
        var ds = new PartiesDataSet();
        foreach (var name in new[] { "Smith", "Jones" })
        {
            var row = ds.Parties.NewPartiesRow();
            row.pa_matter_no = 901;
            row.pa_party_name = name;
            row.pa_party_type = "Plaintiff";
            ds.Parties.AddPartiesRow(row);
        }

        AddModifyDelete(ds, d => da.UpdateParties(d, User), "pa_party_name", "Smith Ltd");

        var party = da.GetParties(901).Parties.Single();
        Assert.Equal((ds.Parties[0].pa_id, "Smith Ltd"), (party.pa_id, party.pa_party_name));
        da.DeleteParty(party.pa_id, party.pa_act_date, User);
        Assert.Empty(da.GetParties(901).Parties);
    }

    [Fact]
    public void BoxDA_saves_reads_and_deletes_boxes_and_names_a_duplicate_box_number()
    {
        var da = new BoxDA();
        var ds = Two(() => da.NewBox(902, User));
        ds.Boxes[0].bx_box_no = "B1";
        ds.Boxes[1].bx_box_no = "B2";

        AddModifyDelete(ds, d => da.UpdateBoxes(d, User), "bx_location", "Shelf 4");

        var box = da.GetBoxes(902).Boxes.Single();
        Assert.Equal((ds.Boxes[0].bx_id, "B1", "Shelf 4"), (box.bx_id, box.bx_box_no, box.bx_location));
        Assert.True(box.Isbx_ret_dateNull());

        var again = da.NewBox(902, User);
        again.Boxes[0].bx_box_no = "B1";
        var e = Assert.Throws<ServiceException>(() => da.UpdateBoxes(again, User));
        Assert.Equal("Failed to update boxes, box number already exists.", e.Message);

        da.DeleteBox(box.bx_id, box.bx_act_date, User);
        Assert.Empty(da.GetBoxes(902).Boxes);
    }

    [Fact]
    public void CaseMatterDA_saves_reads_and_deletes_cases()
    {
        var da = new CaseMatterDA();
        var ds = new MatterCaseDataSet();
        foreach (var matter in new[] { 9031, 9032 })
        {
            var row = ds.MatterCases.NewMatterCasesRow();
            row.lcma_matter = matter;
            row.lcma_desc = "Case " + matter;
            row.lcma_sec_level = "01";
            ds.MatterCases.AddMatterCasesRow(row);
        }

        AddModifyDelete(ds, d => da.UpdateCases(d, User), "lcma_desc", "Smith v Jones");

        Assert.Empty(da.GetCase(9032).MatterCases);
        var found = da.GetCase(9031).MatterCases.Single();
        Assert.Equal("Smith v Jones", found.lcma_desc);
        da.DeleteCase(9031, found.lcma_act_date, User);
        Assert.Empty(da.GetCase(9031).MatterCases);
    }

    [Fact]
    public void CaseAttributeDA_saves_reads_and_deletes_case_attributes()
    {
        var da = new CaseAttributeDA();
        var ds = Two(() => da.GetNewDataValue(User));
        ds.CaseAttributes[0].lcaf_matter = ds.CaseAttributes[1].lcaf_matter = 904;

        AddModifyDelete(ds, d => da.UpdateCaseAttributes(d, User), "lcaf_desc", "Court");

        var id = ds.CaseAttributes[0].lcaf_id;
        var found = da.GetCaseAttributes(id).CaseAttributes.Single();
        Assert.Equal((904, "Court"), (found.lcaf_matter, found.lcaf_desc));
        da.DeleteCaseAttribute(id, found.lcaf_act_date, User);
        Assert.Empty(da.GetCaseAttributes(id).CaseAttributes);
    }

    [Fact]
    public void DataTypeDA_saves_reads_and_deletes_data_types()
    {
        var da = new DataTypeDA();
        var ds = Two(() => da.NewDataType(User));
        ds.DataTypes[0].dt_matter = ds.DataTypes[1].dt_matter = 905;

        AddModifyDelete(ds, d => da.UpdateDataTypes(d, User), "dt_desc", "Witness");

        var found = da.GetDataTypes(905, 10).DataTypes.Single();
        Assert.Equal((ds.DataTypes[0].dt_id, "Witness"), (found.dt_id, found.dt_desc));
        da.DeleteDataType(found.dt_id, found.dt_act_date, User);
        Assert.Empty(da.GetDataTypes(905, 10).DataTypes);
    }

    [Fact]
    public void DataValueDA_saves_reads_and_deletes_data_values()
    {
        var da = new DataValueDA();
        var ds = Two(() => da.GetNewDataValue(User));
        ds.DataValues[0].dtv_matter = ds.DataValues[1].dtv_matter = 906;

        AddModifyDelete(ds, d => da.UpdateDataValues(d, User), "dtv_value", "Contract");

        var found = da.GetDataValues(906, 10).DataValues.Single();
        Assert.Equal((ds.DataValues[0].dtv_id, "Contract"), (found.dtv_id, found.dtv_value));
        da.DeleteDataValue(found.dtv_id, found.dtv_act_date, User);
        Assert.Empty(da.GetDataValues(906, 10).DataValues);
    }

    [Fact]
    public void NotationDA_saves_reads_and_deletes_notations()
    {
        var da = new NotationDA();
        var ds = Two(() => da.GetNewNotation(User));
        ds.Notations[0].Folio_No = ds.Notations[1].Folio_No = 9071;
        ds.Notations[0].Officer_Id = "JS";

        AddModifyDelete(ds, d => da.UpdateNotations(d, User), "no_info7", "Signed copy");

        var found = da.GetNotations(9071).Notations.Single();
        Assert.Equal((ds.Notations[0].no_id, "Signed copy", "JS"), (found.no_id, found.no_info7, found.Officer_Id));
        da.DeleteNotation(found.no_id, found.no_act_date, User);
        Assert.Empty(da.GetNotations(9071).Notations);
    }

    [Fact]
    public void RelatedDataDA_saves_reads_and_deletes_related_data()
    {
        var da = new RelatedDataDA();
        var ds = Two(() => da.GetNewRelatedData(User));
        ds.RelatedData[0].rdv_parent = ds.RelatedData[1].rdv_parent = 9081;

        AddModifyDelete(ds, d => da.UpdateRelatedData(d, User), "rdv_reason", "Employer");

        var found = da.GetRelatedDataByParent(9081).RelatedData.Single();
        Assert.Equal((ds.RelatedData[0].rdv_ID, "Employer"), (found.rdv_ID, found.rdv_reason));
        da.DeleteRelatedData(found.rdv_ID, found.rdv_act_date, User);
        Assert.Empty(da.GetRelatedDataByParent(9081).RelatedData);
    }

    [Fact]
    public void RelatedFolioDA_saves_reads_and_deletes_cross_references()
    {
        var da = new RelatedFolioDA();
        var ds = Two(() => da.New(User));
        foreach (var row in ds.RelatedFolio)
        {
            row.for_matter_no = 909;
            row.for_folio_no = 11;
        }

        AddModifyDelete(ds, d => da.Update(d, User), "for_rel_fno", 12);

        var found = da.Load(909, 11).RelatedFolio.Single();
        Assert.Equal((ds.RelatedFolio[0].for_id, 12), (found.for_id, found.for_rel_fno));
        da.Delete(found.for_id, found.for_act_date, User);
        Assert.Empty(da.Load(909, 11).RelatedFolio);
    }

    [Fact]
    public void TheirDiscoveryDA_saves_reads_and_deletes_discovery_numbers()
    {
        var da = new TheirDiscoveryDA();
        var ds = new TheirDiscoveryDataSet();
        foreach (var number in new[] { "D-001", "D-002" })
        {
            var row = ds.TheirDiscovery.NewTheirDiscoveryRow();
            row.td_matter_no = 910;
            row.td_folio_no = 21;
            row.td_party_id = 3;
            row.td_discovery_no = number;
            ds.TheirDiscovery.AddTheirDiscoveryRow(row);
        }

        AddModifyDelete(ds, d => da.UpdateTheirDiscovery(d, User), "td_discovery_no", "D-001A");

        var found = da.GetTheirDiscovery(910, 21).TheirDiscovery.Single();
        Assert.Equal((ds.TheirDiscovery[0].td_id, "D-001A"), (found.td_id, found.td_discovery_no));
        da.DeleteTheirDiscovery(found.td_id, found.td_act_date, User);
        Assert.Empty(da.GetTheirDiscovery(910, 21).TheirDiscovery);
    }

    [Fact]
    public void MatterFolioDA_numbers_new_folios_names_their_files_after_them_and_deletes()
    {
        var da = new MatterFolioDA();
        var ds = new EvidenceViewDataSet();
        foreach (var location in new[] { "draft.pdf", "memo.doc" })
        {
            var row = ds.Evidence.NewEvidenceRow();
            row.lfo_matter = 911;
            row.lfo_location = location;
            row.lfo_description = location;
            ds.Evidence.AddEvidenceRow(row);
        }

        AddModifyDelete(ds, d => da.UpdateMatterFolios(d, User), "lfo_description", "Signed draft");

        var folio = ds.Evidence[0].folio_no;
        var found = da.GetFolio(folio).Evidence.Single();
        Assert.Equal((folio + ".pdf", "Signed draft"), (found.lfo_location, found.lfo_description));
        da.DeleteMatterFolio(folio, found.lfo_act_date, User);
        Assert.Empty(da.GetFolio(folio).Evidence);
    }

    [Fact]
    public void AttributeIndexDA_saves_reads_and_deletes_attribute_indexes()
    {
        var da = new AttributeIndexDA();
        var ds = new AttributeIndexViewDataSet();
        foreach (var value in new[] { 1, 2 })
        {
            var row = ds.AttributeIndexes.NewAttributeIndexesRow();
            row.dai_id = 0;
            row.dai_act_date = DateTime.Now;
            row.dai_matter = 912;
            row.dai_folio_no = 31;
            row.dai_field_id = "FA";
            row.dai_data_type = "EN";
            row.dai_dv_id = value;
            ds.AttributeIndexes.AddAttributeIndexesRow(row);
        }
        da.UpdateAttributeIndexes(ds, User);

        // This DA sends no keys back: the changes go to rows read again.
        var saved = da.GetAttributeIndexes(912, 31);
        saved.AttributeIndexes[0].dai_dv_id = 7;
        saved.AttributeIndexes[1].Delete();
        da.UpdateAttributeIndexes(saved, User);

        var found = da.GetAttributeIndexes(912, 31).AttributeIndexes.Single();
        Assert.Equal((saved.AttributeIndexes[0].dai_id, 7), (found.dai_id, found.dai_dv_id));
        da.DeleteAttributeIndex(found.dai_id, found.dai_act_date, User);
        Assert.Empty(da.GetAttributeIndexes(912, 31).AttributeIndexes);
    }

    [Fact]
    public void DocumentNumberDA_reads_a_range_and_deletes_it()
    {
        foreach (var number in new[] { "D001", "D002", "D003" })
        {
            _server.Execute("insert into ls_DocumentNumbers (vd_matter, vd_no) values (913, @no)", ("@no", number));
        }
        var da = new DocumentNumberDA();

        Assert.Equal(3, da.GetDocumentNumbers(913).DocsNos.Count);
        Assert.Equal(new[] { "D002", "D003" }, da.GetDocumentNumbers(913, "D002", "D009"));
        da.DeleteDocNumbers(913, "D001", "D002");
        Assert.Equal("D003", da.GetDocumentNumbers(913).DocsNos.Single()["vd_no"]);
    }
}
