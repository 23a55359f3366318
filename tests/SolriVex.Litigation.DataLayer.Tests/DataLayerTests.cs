using System;
using System.Collections;
using System.Collections.Generic;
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

    /// <summary>The values of a column, as text ("" for null).</summary>
    private static string[] Col(DataTable table, string column) =>
        table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToArray();

    /// <summary>Saves folios of a matter, each "document no|description|date|discoverable|privileged|security level|text"; their numbers.</summary>
    private static int[] Folios(int matter, params string[] folios)
    {
        var ds = new EvidenceViewDataSet();
        foreach (var v in folios.Select(f => f.Split('|')))
        {
            var row = ds.Evidence.NewEvidenceRow();
            (row.lfo_matter, row.lfo_document_no, row.lfo_location, row.lfo_description, row.lfo_date_crt) = (matter, v[0], v[0] + ".pdf", v[1], DateTime.Parse(v[2]));
            (row.lfo_discoverable, row.lfo_privileged, row.lfo_sec_level, row.lfo_text_word7, row.lfo_ins_user) = (v[3], v[4], v[5], v[6], User);
            ds.Evidence.AddEvidenceRow(row);
        }
        return new MatterFolioDA().UpdateMatterFolios(ds, User).Evidence.Select(e => e.folio_no).ToArray();
    }

    private static string[] Docs(EvidenceViewDataSet ds) => Col(ds.Evidence, "lfo_document_no");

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
        Assert.Equal(box.bx_id, da.GetBox(902, "B1").Boxes.Single().bx_id);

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
        Assert.Contains(da.GetCases("v Jon", 0).MatterCases, c => c.lcma_matter == 9031);
        da.DeleteCase(9031, found.lcma_act_date, User);
        Assert.Empty(da.GetCase(9031).MatterCases);
        Assert.Equal(new[] { "9031", "9032" }, Col(da.GetDeletedCases().Tables[0], "lcma_matter").Where(m => m.StartsWith("903")).OrderBy(m => m));
    }

    [Fact]
    public void CaseAttributeDA_saves_reads_and_deletes_case_attributes()
    {
        var da = new CaseAttributeDA();
        var ds = Two(() => da.GetNewDataValue(User));
        ds.CaseAttributes[0].lcaf_matter = ds.CaseAttributes[1].lcaf_matter = 904;
        ds.CaseAttributes[0].lcaf_field_id = "FA";

        AddModifyDelete(ds, d => da.UpdateCaseAttributes(d, User), "lcaf_desc", "Court");

        var id = ds.CaseAttributes[0].lcaf_id;
        var found = da.GetCaseAttributes(id).CaseAttributes.Single();
        Assert.Equal((904, "Court"), (found.lcaf_matter, found.lcaf_desc));
        Assert.Equal(id, da.GetSystemCaseAttributes(904).CaseAttributes.Single().lcaf_id);
        Assert.Equal(id, da.GetCaseAttributes(904, "", 10).CaseAttributes.Single().lcaf_id);
        da.DeleteCaseAttribute(id, found.lcaf_act_date, User);
        Assert.Empty(da.GetCaseAttributes(id).CaseAttributes);
    }

    [Fact]
    public void DataTypeDA_saves_reads_and_deletes_data_types()
    {
        var da = new DataTypeDA();
        var ds = Two(() => da.NewDataType(User));
        ds.DataTypes[0].dt_matter = ds.DataTypes[1].dt_matter = 905;
        ds.DataTypes[0].dt_data_type = "WT";

        AddModifyDelete(ds, d => da.UpdateDataTypes(d, User), "dt_desc", "Witness");

        var found = da.GetDataTypes(905, 10).DataTypes.Single();
        Assert.Equal((ds.DataTypes[0].dt_id, "Witness"), (found.dt_id, found.dt_desc));
        Assert.Equal("Witness", da.GetDataType(905, "WT").DataTypes.Single().dt_desc);
        Assert.Equal("WT", da.GetDataTypes(found.dt_id).DataTypes.Single().dt_data_type);
        da.DeleteDataType(found.dt_id, found.dt_act_date, User);
        Assert.Empty(da.GetDataTypes(905, 10).DataTypes);
    }

    [Fact]
    public void DataValueDA_saves_reads_and_deletes_data_values()
    {
        var da = new DataValueDA();
        var ds = Two(() => da.GetNewDataValue(User));
        ds.DataValues[0].dtv_matter = ds.DataValues[1].dtv_matter = 906;
        ds.DataValues[0].dtv_data_type = "IS";

        AddModifyDelete(ds, d => da.UpdateDataValues(d, User), "dtv_value", "Contract");

        var found = da.GetDataValues(906, 10).DataValues.Single();
        Assert.Equal((ds.DataValues[0].dtv_id, "Contract"), (found.dtv_id, found.dtv_value));
        Assert.Equal("Contract", da.GetDataValues(906, "IS", 10).DataValues.Single().dtv_value);
        Assert.Equal("IS", da.GetDataValues(found.dtv_id).DataValues.Single().dtv_data_type);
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
        Assert.Equal("Signed copy", da.GetNotation(found.no_id).Notations.Single().no_info7);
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
        Assert.Equal("Employer", da.GetRelatedData(found.rdv_ID).RelatedData.Single().rdv_reason);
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
        Assert.Equal(12, da.Load(found.for_id).RelatedFolio.Single().for_rel_fno);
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
        Assert.Equal("D-001A", da.GetTheirDiscovery(found.td_id).TheirDiscovery.Single().td_discovery_no);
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
        Assert.Equal(7, da.GetAttributeIndex(found.dai_id).AttributeIndexes.Single().dai_dv_id);
        Assert.Equal(found.dai_id, da.GetAuthors(912, 31).AttributeIndexes.Single().dai_id);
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
        Assert.Single(da.GetDocNumber(913, "D002").DocsNos);
        da.DeleteDocNumbers(913, "D001", "D002");
        Assert.Equal("D003", da.GetDocumentNumbers(913).DocsNos.Single()["vd_no"]);
    }

    [Fact]
    public void PartyDA_refuses_a_save_and_a_delete_with_a_changed_action_date()
    {
        var da = new PartyDA();
        var ds = new PartiesDataSet();
        ds.Parties.AddPartiesRow(ds.Parties.NewPartiesRow());
        (ds.Parties[0].pa_matter_no, ds.Parties[0].pa_party_name, ds.Parties[0].pa_party_type) = (26600, "Smith", "Plaintiff");
        da.UpdateParties(ds, User);

        var stale = ds.Parties[0].pa_act_date.AddMinutes(-1);
        var read = da.GetParties(26600);
        (read.Parties[0].pa_act_date, read.Parties[0].pa_party_name) = (stale, "Changed");
        Assert.Throws<ServiceException>(() => da.UpdateParties(read, User));
        Assert.Throws<ServiceException>(() => da.DeleteParty(ds.Parties[0].pa_id, stale, User));
        Assert.Equal("Smith", da.GetParties(26600).Parties.Single().pa_party_name);
    }

    [Fact]
    public void MatterFolioDA_lists_and_finds_folios_by_number_date_and_review_within_the_security_levels()
    {
        var da = new MatterFolioDA();
        var f = Folios(26500, "D001|Contract|2020-01-10|Y|N||", "D002|Letter|2020-02-01|Y|N|02|", "D003|Memo|2020-03-01|N|N|$|");
        _server.Execute("update ls_Folios set lfo_act_date = '2030-01-01' where folio_no = @f", ("@f", f[0]));
        _server.Execute("update ls_Folios set lfo_review_date = '2021-05-01', lfo_reviewed_by = 'JS' where folio_no = @f", ("@f", f[1]));

        Assert.Equal(new[] { "D001" }, Docs(da.GetFolios(26500, "01", 10)));
        Assert.Equal(new[] { "D001", "D002" }, Docs(da.GetFolios(26500, "01,02", 0)));
        Assert.Equal(new[] { "D002", "D003" }, Docs(da.GetFolios(new List<int> { f[1], f[2] })));
        Assert.Equal(new[] { "D001" }, Docs(da.GetRecentFolios(26500, "02", 1)));
        Assert.Equal(new[] { "D002" }, Docs(da.GetFoliosByDocumentNo(26500, "D 2", "02", 10)));
        Assert.Equal(new[] { "D001" }, Docs(da.GetFoliosByFolioNumber(26500, f[0].ToString(), "", 10)));
        Assert.Equal(new[] { "D001", "D002" }, Docs(da.GetFoliosByDocumentDate(26500, new DateTime(2020, 1, 1), new DateTime(2020, 2, 28), 0)));
        Assert.Equal(new[] { "D002" }, Docs(da.GetFoliosByReviewedStatus(26500, true, new DateTime(2021, 1, 1), new DateTime(2021, 12, 31), "JS", "02", User, 0)));
        Assert.Equal(new[] { "D001", "D003" }, Docs(da.GetFoliosByReviewedStatus(26500, false, DateTime.Now, DateTime.Now, "", "", User, 0)));
        Assert.Equal(new[] { "D001" }, Docs(da.GetFoliosByReviewedStatus(26500, false, DateTime.Now, DateTime.Now, "", "", "other", 0)));
    }

    [Fact]
    public void MatterFolioDA_finds_folios_by_their_discovery_number_attribute_notation_and_those_not_yet_related()
    {
        var da = new MatterFolioDA();
        var f = Folios(26510, "D001|Contract|2020-01-10|Y|N||", "D002|Letter|2020-02-01|Y|N||", "D003|Memo|2020-03-01|Y|N||");
        _server.Execute("insert into ls_TheirDiscovery (td_matter_no, td_folio_no, td_party_id, td_discovery_no) values (26510, @a, 7, 'T-01'), (26510, @b, 8, 'T-02')", ("@a", f[1]), ("@b", f[2]));
        _server.Execute("insert into ls_AttributeIndexes (dai_matter, dai_folio_no, dai_field_id, dai_data_type, dai_dv_id) values (26510, @a, 'FA', 'EN', 5), (26510, @b, 'FA', 'EN', 5)", ("@a", f[0]), ("@b", f[2]));
        _server.Execute("insert into ls_Notations (folio_no, no_matter, no_info7) values (@a, 26510, 'Initialled by the witness')", ("@a", f[2]));
        _server.Execute("insert into ls_RelatedFolios (for_matter_no, for_folio_no, for_rel_fno) values (26510, @a, @b)", ("@a", f[0]), ("@b", f[1]));

        Assert.Equal(new[] { "D002" }, Docs(da.GetFoliosByTheirDiscoveryNo(26510, "T-0", 7, "", 0, User)));
        Assert.Equal(new[] { "D001", "D003" }, Docs(da.GetFoliosByAttribute(26510, "FA", "EN", 5, new DateTime(2020, 1, 10), new DateTime(2020, 3, 1), "Y", "", User, 0)));
        Assert.Empty(da.GetFoliosByAttribute(26510, "FA", "EN", 5, new DateTime(2020, 1, 10), new DateTime(2020, 3, 1), "N", "", User, 0).Evidence);
        Assert.Equal(new[] { "D003" }, Docs(da.GetFoliosByNotation(26510, "initial", "", User, 0)));
        Assert.Equal(new[] { "D003" }, Col(da.GetNonRelatedDocuments(26510, f[0], "D001", 0).NonRelatedDocs, "lfo_document_no"));
    }

    [Fact]
    public void MatterFolioDA_general_search_joins_its_words_by_their_operators_and_brackets_and_filters()
    {
        var da = new MatterFolioDA();
        Folios(26520, "D001|Contract|2020-01-10|Y|N||the contract and its payment", "D002|Minutes|2020-02-01|Y|N||minutes of a meeting", "D003|Demand|2020-03-01|Y|Y||demand under the contract");
        Func<string[], Hashtable> search = pairs =>
        {
            var ht = new Hashtable { ["p_max_records"] = 0, ["p_matter"] = 26520 };
            foreach (var key in "p_bracket1 p_search1 p_ebracket1 p_operator2 p_bracket2 p_search2 p_ebracket2 p_operator3 p_bracket3 p_search3 p_ebracket3 p_operator4 p_bracket4 p_search4 p_ebracket4 p_operator5 p_bracket5 p_search5 p_ebracket5 p_register p_doc_nof p_doc_not p_exhibitf p_exhibitt p_discoveryf p_discoveryt p_privileged p_order_by p_asc p_sec_levels p_act_user".Split(' '))
            {
                ht[key] = "";
            }
            for (int i = 0; i < pairs.Length; i += 2)
            {
                ht[pairs[i]] = pairs[i + 1];
            }
            return ht;
        };

        Assert.Equal(new[] { "D001", "D003" }, Docs(da.GeneralSearch(search(new[] { "p_search1", "contract" }))));
        Assert.Equal(new[] { "D002", "D003" }, Docs(da.GeneralSearch(search(new[] { "p_search1", "minutes", "p_operator2", "OR", "p_search2", "contract", "p_operator3", "AND", "p_search3", "demand" }))));
        Assert.Equal(new[] { "D003" }, Docs(da.GeneralSearch(search(new[] { "p_bracket1", "(", "p_search1", "minutes", "p_operator2", "OR", "p_search2", "contract", "p_ebracket2", ")", "p_operator3", "AND", "p_search3", "demand" }))));
        Assert.Equal(new[] { "D003" }, Docs(da.GeneralSearch(search(new[] { "p_privileged", "Y" }))));
        Assert.Equal(new[] { "D003", "D002" }, Docs(da.GeneralSearch(search(new[] { "p_doc_nof", "D002", "p_asc", "N" }))));
    }

    [Fact]
    public void MatterFolioDA_UpdateDocument_saves_a_document_with_its_attributes_and_builds_its_witnesses()
    {
        var da = new MatterFolioDA();
        var attributes = new AttributeIndexDA();
        Func<string, string, int[], AttributeIndexViewDataSet> indexes = (field, type, values) =>
        {
            var ds = new AttributeIndexViewDataSet();
            foreach (var value in values)
            {
                var row = ds.AttributeIndexes.NewAttributeIndexesRow();
                (row.dai_id, row.dai_act_date, row.dai_matter, row.dai_folio_no, row.dai_field_id, row.dai_data_type, row.dai_dv_id) = (0, DateTime.Now, 26530, 0, field, type, value);
                ds.AttributeIndexes.AddAttributeIndexesRow(row);
            }
            return ds;
        };
        var doc = new EvidenceViewDataSet();
        doc.Evidence.AddEvidenceRow(doc.Evidence.NewEvidenceRow());
        (doc.Evidence[0].lfo_matter, doc.Evidence[0].lfo_location, doc.Evidence[0].lfo_description) = (26530, "letter.doc", "Letter");

        da.UpdateDocument(doc, indexes("DT", "DT", new[] { 9 }), indexes("FA", "EN", new[] { 1, 2 }), indexes("AA", "EN", new[] { 3 }), indexes("PA", "EN", new[] { 1 }), indexes("IS", "IS", new[] { 4 }), User);

        var folio = doc.Evidence[0].folio_no;
        Assert.Equal(folio + ".doc", da.GetFolio(folio).Evidence.Single().lfo_location);
        Assert.Equal(new[] { 1, 2 }, attributes.GetAuthors(26530, folio).AttributeIndexes.Select(a => a.dai_dv_id));
        Assert.Equal(new[] { 1, 2, 3 }, attributes.GetWitnesses(26530, folio).AttributeIndexes.Select(a => a.dai_dv_id));
        Assert.Equal(3, attributes.GetAttributeIndexes(26530, folio, "AA", "EN").AttributeIndexes.Single().dai_dv_id);
        Assert.Equal((9, 4), (attributes.GetDocumentType(26530, folio).AttributeIndexes.Single().dai_dv_id, attributes.GetIssues(26530, folio).AttributeIndexes.Single().dai_dv_id));

        var stale = da.GetFolio(folio);
        (stale.Evidence[0].lfo_act_date, stale.Evidence[0].lfo_description) = (stale.Evidence[0].lfo_act_date.AddMinutes(-1), "Changed");
        Assert.Throws<ServiceException>(() => da.UpdateDocument(stale, indexes("DT", "DT", new int[0]), indexes("FA", "EN", new int[0]), indexes("AA", "EN", new int[0]), indexes("PA", "EN", new int[0]), indexes("IS", "IS", new int[0]), User));
        Assert.Equal("Letter", da.GetFolio(folio).Evidence.Single().lfo_description);
    }

    [Fact]
    public void MatterFolioDA_finds_duplicate_documents_and_those_missing_a_mandatory_attribute()
    {
        var da = new MatterFolioDA();
        var f = Folios(26540, "D001|Contract|2020-01-10|Y|N||", "D002|Letter|2020-02-01|Y|N||", "D003|contract|2020-01-10|N|N||");
        _server.Execute("insert into ls_CaseAttributes (lcaf_matter, lcaf_field_id, lcaf_desc, lcaf_mandatory) values (26540, 'FA', 'Author', 'Y'), (26540, 'IS', 'Issue', 'N')");
        _server.Execute("insert into ls_AttributeIndexes (dai_matter, dai_folio_no, dai_field_id, dai_data_type, dai_dv_id) values (26540, @a, 'FA', 'EN', 1)", ("@a", f[0]));

        var duplicates = da.GetDuplicateDocuments(26540, "D001", "D009").DuplicateDocuments;
        Assert.Equal(new[] { "D001", "D003" }, Col(duplicates, "lfo_document_no"));
        Assert.Equal(new[] { "D001", "D001" }, Col(duplicates, "dup_of_document_no"));
        Assert.Equal(new[] { "D002", "D003" }, Col(da.ValidateAttributes(26540, "D001", "D009", false).ValidatedDocs, "lfo_document_no"));
        Assert.Equal(new[] { "FA" }, Col(da.ValidateAttributes(26540, "D001", "D009", true).ValidatedDocs, "lcaf_field_id"));
    }

    [Fact]
    public void Discovery_numbers_then_the_discovery_list_and_court_book_from_them()
    {
        var folios = new MatterFolioDA();
        var cases = new CaseMatterDA();
        var f = Folios(26550, "D001|Contract|2020-01-10|Y|N||", "D002|Advice|2020-02-01|Y|Y||", "D003|Memo|2020-03-01|N|N||");
        _server.Execute("insert into ls_TheirDiscovery (td_matter_no, td_folio_no, td_party_id, td_discovery_no) values (26550, @a, 5, 'X-1')", ("@a", f[2]));

        folios.GenerateDiscoveryListNumbers(26550, "D001", "D009", false, "OUR.0000", 5, 4, 1, 1);
        Assert.Equal(new[] { "OUR.0001", "OUR.0002", "" }, Col(folios.GetFolios(26550, "", 0).Evidence, "lfo_our_disc"));
        folios.GenerateDiscoveryListNumbers(26550, "D001", "D009", false, "B.00", 3, 2, 7, 1);
        Assert.Equal(new[] { "D002" }, Docs(folios.GetFoliosByOurDiscoveryNo(26550, "OUR.0002", "", 0)));
        folios.GenerateDiscoveryListNumbers(26550, "D001", "D009", true, "B.00", 3, 2, 7, 5);
        Assert.Equal(new[] { "B.07", "B.12", "" }, Col(folios.GetFolios(26550, "", 0).Evidence, "lfo_our_disc"));

        var list = cases.GenerateDiscoveryList(26550).FormData;
        Assert.Equal(new[] { "D001:1", "D002:2" }, Col(list, "lfo_document_no").Zip(Col(list, "part"), (d, p) => d + ":" + p));
        Assert.Equal(new[] { "B.07", "B.12" }, Col(cases.GetCourtBookData(26550, "Y", 0).FormData, "discovery_no"));
        Assert.Equal(new[] { "D003" }, Col(cases.GetCourtBookData(26550, "N", 5).FormData, "lfo_document_no"));
    }

    [Fact]
    public void CaseMatterDA_copies_a_cases_framework_to_another_case_once()
    {
        _server.Execute("insert into ls_MatterCases (lcma_matter, lcma_desc) values (26560, 'Source'), (26561, 'Copy')");
        _server.Execute("insert into ls_DataTypes (dt_matter, dt_data_type, dt_desc) values (26560, 'EN', 'Names')");
        _server.Execute("insert into ls_DataValues (dtv_id, dtv_matter, dtv_data_type, dtv_value) values (265601, 26560, 'EN', 'Smith'), (265602, 26560, 'EN', 'Jones')");
        _server.Execute("insert into ls_RelatedData (rdv_matter, rdv_parent, rdv_child, rdv_data_type, rdv_reason) values (26560, 265601, 265602, 'EN', 'Employer')");
        _server.Execute("insert into ls_CaseAttributes (lcaf_matter, lcaf_field_id, lcaf_desc, lcaf_mandatory) values (26560, 'FA', 'Author', 'Y')");
        var da = new CaseMatterDA();

        da.CopyFramework(26560, 26561, User);
        da.CopyFramework(26560, 26561, User);

        Assert.Equal("Names", new DataTypeDA().GetDataTypes(26561, 10).DataTypes.Single().dt_desc);
        var values = new DataValueDA().GetDataValues(26561, 10).DataValues;
        Assert.Equal(new[] { "Jones", "Smith" }, values.Select(v => v.dtv_value));
        Assert.Equal(values[0].dtv_id, new RelatedDataDA().GetRelatedDataByParent(values[1].dtv_id).RelatedData.Single().rdv_child);
        Assert.Equal("Author", new CaseAttributeDA().GetCaseAttributes(26561, "", 0).CaseAttributes.Single().lcaf_desc);
        Assert.Throws<ServiceException>(() => da.CopyFramework(26569, 26561, User));
    }

    [Fact]
    public void File_notes_of_a_case_are_imported_once_as_its_documents()
    {
        _server.Execute("insert into ls_MatterCases (lcma_matter, lcma_desc) values (26570, 'Case')");
        _server.Execute("insert into Matter_Folios (Folio_No, mfo_matter, mfo_file_ind, mfo_date_crt, mfo_text_word7) values (926571, 26570, 'M', '2022-01-01', 'Phone call'), (926572, 26570, 'M', '2022-01-02', 'Letter'), (926573, 26570, 'M', '2022-01-03', 'Email'), (926579, 26579, 'M', '2022-01-04', 'No case')");
        var da = new MatterFolioDA();

        Assert.Equal(new[] { "926572" }, Col(da.ImportFileNotes(26570, User, "926572").Tables[0], "folio_no"));
        Assert.Equal(new[] { "926571", "926573" }, Col(da.ImportFileNotes(26570, User).Tables[0], "folio_no"));
        Assert.Empty(da.ImportFileNotes(26570, User).Tables[0].Rows);
        _server.Execute("insert into Matter_Folios (Folio_No, mfo_matter, mfo_file_ind, mfo_text_word7) values (926574, 26570, 'M', 'Later note')");
        new CaseMatterDA().ImportFilesNotesFromSolriVex(26570);
        Assert.Equal((26570, "Later note"), (da.GetFolio(926574).Evidence.Single().lfo_matter, da.GetFolio(926574).Evidence.Single().lfo_description));
        Assert.Throws<ServiceException>(() => da.ImportFileNotes(26579, User));
    }

    [Fact]
    public void DataValueDA_combines_data_values_into_one_wherever_they_are_used()
    {
        var da = new DataValueDA();
        var ds = new DataValueViewDataSet();
        foreach (var value in new[] { "J Smith", "John Smith", "Jones" })
        {
            var row = da.GetNewDataValue(User);
            (row.DataValues[0].dtv_matter, row.DataValues[0].dtv_data_type, row.DataValues[0].dtv_value) = (26580, "EN", value);
            ds.Merge(row);
        }
        da.UpdateDataValues(ds, User);
        int old = ds.DataValues[0].dtv_id, kept = ds.DataValues[1].dtv_id, jones = ds.DataValues[2].dtv_id;
        _server.Execute("insert into ls_AttributeIndexes (dai_matter, dai_folio_no, dai_field_id, dai_data_type, dai_dv_id) values (26580, 1, 'FA', 'EN', @o), (26580, 1, 'FA', 'EN', @k), (26580, 2, 'FA', 'EN', @o)", ("@o", old), ("@k", kept));
        _server.Execute("insert into ls_RelatedData (rdv_matter, rdv_parent, rdv_child, rdv_data_type) values (26580, @o, @j, 'EN')", ("@o", old), ("@j", jones));

        Assert.Throws<ServiceException>(() => da.CombineDataValues(26580, "EN", new[] { old }, 999999, User));
        da.CombineDataValues(26580, "EN", new[] { old }, kept, User);

        Assert.Equal(new[] { "John Smith", "Jones" }, da.GetDataValues(26580, 10).DataValues.Select(v => v.dtv_value));
        var authors = new AttributeIndexDA();
        Assert.Equal(kept, authors.GetAuthors(26580, 1).AttributeIndexes.Single().dai_dv_id);
        Assert.Equal(kept, authors.GetAuthors(26580, 2).AttributeIndexes.Single().dai_dv_id);
        Assert.Equal(jones, new RelatedDataDA().GetRelatedDataByParent(kept).RelatedData.Single().rdv_child);

        new NotationDA().DeleteDataValue(jones, da.GetDataValues(jones).DataValues[0].dtv_act_date, User);
        Assert.Empty(da.GetDataValues(jones).DataValues);
    }

    [Fact]
    public void DocumentNumberDA_generates_a_matters_document_numbers_keeping_those_it_has()
    {
        var da = new DocumentNumberDA();
        da.GenerateDocumentNumbers(26590, "DOC-0000", 5, 4, 1, 2, 7);
        Assert.Equal(new[] { "DOC-0001", "DOC-0003", "DOC-0005", "DOC-0007" }, Col(da.GetDocumentNumbers(26590).DocsNos, "vd_no"));

        da.GenerateDocumentNumbers(26590, "DOC-0000", 5, 4, 1, 1, 3);
        Assert.Equal(new[] { "DOC-0001", "DOC-0002", "DOC-0003" }, da.GetDocumentNumbers(26590, "DOC-0001", "DOC-0003"));
        Assert.Throws<ServiceException>(() => da.GenerateDocumentNumbers(26590, "DOC-0000", 5, 4, 1, 0, 3));
    }
}
