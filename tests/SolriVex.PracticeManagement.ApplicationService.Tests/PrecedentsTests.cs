using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Brands;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.Forms;
using SolriVex.PracticeManagement.ApplicationService.PrecedentReg;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

/// <summary>The precedent (document template) register, forms and brands through their managers.</summary>
[Collection("database")]
public class PrecedentsTests
{
    private readonly SqlServerFixture _db;

    public PrecedentsTests(SqlServerFixture db) { _db = db; }

    private static int AddTemplate(PrecedentRegManager manager, string type, string desc, string group)
    {
        var ds = manager.GetNewPrecedentRegRecord("I34U");
        ds.Precedent_Reg[0].pre_type = type;
        ds.Precedent_Reg[0].pre_desc = desc;
        ds.Precedent_Reg[0].pre_group = group;
        ds.Precedent_Reg[0].pre_field_list = "Name, Address";
        return manager.UpdatePrecedentReg(ds);
    }

    private static DeleteDataSet Delete(int id, DateTime actDate)
    {
        var dds = new DeleteDataSet();
        dds.Delete.AddDeleteRow(id, actDate, "I34U");
        return dds;
    }

    [Fact]
    public void TemplatesAreRegisteredSearchedAndDeletedOnlyAsLastRead()
    {
        var manager = new PrecedentRegManager();
        var letter = AddTemplate(manager, "I34LET", "I34 Letter of demand", "I34G");
        AddTemplate(manager, "I34LEA", "I34 Lease", "I34G");

        Assert.Equal(new[] { "I34LEA", "I34LET" }, manager.SearchByType("I34LE").Precedent_Reg.Select(r => r.pre_type));
        Assert.Equal("I34 Lease", manager.GetDescription("I34LEA"));
        Assert.Equal(new[] { "Name", "Address" }, manager.GetFieldList("I34LET").PrecedentFieldList.Rows.Cast<DataRow>().Select(r => r["w_field_title"]));
        Assert.Equal("", manager.GetInfoTypeOrDefault("I34NONE"));

        var stale = manager.GetById(letter);
        stale.Precedent_Reg[0].pre_desc = "changed";
        stale.Precedent_Reg[0].pre_act_date = DateTime.Now.AddDays(-1);
        Assert.Throws<ServiceException>(() => manager.UpdatePrecedentReg(stale));
        Assert.Throws<ServiceException>(() => manager.DeletePrecedentReg(Delete(letter, DateTime.Now.AddDays(-1))));
        manager.DeletePrecedentReg(Delete(letter, manager.GetById(letter).Precedent_Reg[0].pre_act_date));
        Assert.Empty(manager.SearchByTypeExact("I34LET").Precedent_Reg);
    }

    [Fact]
    public void BrandedVariantsAreFoundWithTheirTemplatesAndByTheirDocumentStoreIds()
    {
        var manager = new PrecedentRegManager();
        var id = AddTemplate(manager, "I34WILL", "I34 Will", "I34W");
        var brands = manager.GetBrandedPrecDetailsById(-1);
        var row = brands.NewRow();
        row["prb_id"] = -1;
        row["prb_pre_id"] = id;
        row["prb_brand"] = "I34ACME";
        row["prb_desc"] = "I34 Acme will";
        brands.Rows.Add(row);
        var prb = manager.UpdateBrandedPrecedentReg(brands);

        var group = manager.SearchByGroup("I34W", false, 0, true).Precedent_Reg;
        Assert.Equal(new[] { id.ToString(), "B-" + prb }, group.Select(r => r.w_prec_dms_id));
        Assert.True(group[1].w_isbranded);
        Assert.Equal("I34 Acme will", manager.SearchByTypeExact("I34WILL", "I34ACME").Precedent_Reg.Single().pre_desc);
        Assert.Equal(new[] { "I34 Acme will" }, manager.SearchByDmsIds(new[] { "B-" + prb, "34999" }, 0).Precedent_Reg.Select(r => r.pre_desc));
        Assert.Single(manager.SearchByGroup("I34W", false).Precedent_Reg);

        brands = manager.GetBrandedPrecDetailsById(-1);
        row = brands.NewRow();
        row["prb_id"] = -1;
        row["prb_pre_id"] = 34999;
        row["prb_brand"] = "I34ACME";
        brands.Rows.Add(row);
        Assert.Throws<ServiceException>(() => manager.UpdateBrandedPrecedentReg(brands));
    }

    [Fact]
    public void AnImportAddsTheTemplateWithItsClientsAndTiesItsAttributesToTheNewClients()
    {
        var manager = new PrecedentRegManager();
        var id = AddTemplate(manager, "I34SRC", "I34 Source", "I34I");
        var clients = manager.GetEntities("I34SRC");
        clients.Precedent_Reg_Client.AddPrecedent_Reg_ClientRow(DateTime.Now, "I34U", "Debtor", -1, "1", "DEBTOR", id, "P");
        manager.UpdatePrecedentRegClient(clients);
        var client = manager.GetEntities("I34SRC").Precedent_Reg_Client.Single().prc_id;
        var attributes = manager.GetVariables("I34SRC");
        foreach (var field in new[] { "[Name]", "[Amount]" })
        {
            attributes.Precedent_Reg_Attributes.AddPrecedent_Reg_AttributesRow(DateTime.Now, "I34U", "N", field, "(debtor)", -1, "Y", client, id);
        }
        manager.UpdatePrecedentRegAttribute(attributes);

        var export = manager.GetById(id);
        export.Merge(manager.GetVariables("I34SRC"));
        export.Merge(manager.GetEntities("I34SRC"));
        export.Precedent_Reg[0].pre_type = "I34IMP";
        var imported = manager.ImportPrecedentReg(export, false);

        Assert.NotEqual(id, imported);
        var newClient = manager.GetEntities("I34IMP").Precedent_Reg_Client.Single().prc_id;
        Assert.NotEqual(client, newClient);
        Assert.All(manager.GetVariables("I34IMP").Precedent_Reg_Attributes, a => Assert.Equal(newClient, a.pra_prc_id));

        // An attribute tied to a client the import does not carry stops the whole import.
        var again = manager.GetById(imported);
        again.Merge(manager.GetVariables("I34IMP"));
        Assert.Throws<ServiceException>(() => manager.ImportPrecedentReg(again, true));
        Assert.Equal(2, manager.GetVariables("I34IMP").Precedent_Reg_Attributes.Count);
    }

    [Fact]
    public void FormsAndTheirBrandedVariantsAreFoundByNumberBrandAndTemplate()
    {
        var manager = new FormsManager();
        var forms = manager.SearchFormsByFormNo("I34NONE");
        foreach (var no in new[] { "I34F1", "I34F2" })
        {
            var row = forms.NewRow();
            row["wp_form_no"] = no;
            row["wp_template"] = no + ".pdf";
            row["wp_visible"] = no == "I34F1" ? "Y" : "N";
            forms.Rows.Add(row);
        }
        manager.UpdateForms(forms);
        var branded = new FormsDataSet().Forms_Brand;
        branded.AddForms_BrandRow(0, "I34F1", "I34ACME", "I34F1-acme.pdf", DateTime.Now, "I34U");
        manager.UpdateFormsBranded(branded);
        _db.Execute("INSERT INTO FormDefinition (fd_form_no, fd_field_name, fd_order) VALUES ('I34F1', 'I34Name', 1), ('I34F1', 'I34Date', 2)");

        Assert.Equal("I34F1-acme.pdf", manager.SearchFormsByFormNo("I34F1", "I34ACME").Rows[0]["wp_template"]);
        Assert.Equal("I34F1.pdf", manager.SearchFormsByFormNo("I34F1", "I34OTHER").Rows[0]["wp_template"]);
        Assert.Empty(manager.SearchFormsByFormNo("I34F2", "", false).Rows);
        Assert.Equal("I34ACME", manager.SearchFormsByBrandParent("I34F1").Rows.Cast<DataRow>().Single()["wpb_brand"]);
        Assert.Equal("I34F1", manager.SearchFormsByTemplate("I34F1-acme.pdf").Rows[0]["wp_form_no"]);
        Assert.Equal(new object[] { "I34Name", "I34Date" },
            manager.GetFormDefinitions().FormDefinition.Rows.Cast<DataRow>().Where(r => (string)r["fd_form_no"] == "I34F1").Select(r => r["fd_field_name"]));

        branded = new FormsDataSet().Forms_Brand;
        branded.AddForms_BrandRow(0, "I34NONE", "I34ACME", "x.pdf", DateTime.Now, "I34U");
        Assert.Throws<ServiceException>(() => manager.UpdateFormsBranded(branded));
    }

    [Fact]
    public void BrandsAreSavedAndMappedToWorkUnits()
    {
        var manager = new BrandsManager();
        var brands = manager.GetBrandById(-1);
        foreach (var code in new[] { "I34B1", "I34B2" })
        {
            var row = brands.NewRow();
            row["br_brand_code"] = code;
            row["br_description"] = "Brand " + code;
            brands.Rows.Add(row);
        }
        manager.UpdateBrands(brands);

        manager.UpdateBrandMapping(new List<string> { "I34WU1", "I34WU2" }, "I34B1", "I34U");
        manager.UpdateBrandMapping(new List<string> { "I34WU2" }, "I34B2", "I34U");
        Assert.Equal("I34B1", manager.SearchBrandMappingByWorkUnit("I34WU1").Rows[0]["brm_brand_code"]);
        Assert.Equal("Brand I34B2", manager.GetBrandMappings().Rows.Cast<DataRow>().Single(r => (string)r["brm_work_unit"] == "I34WU2")["br_description"]);
        Assert.Throws<ServiceException>(() => manager.UpdateBrandMapping(new List<string> { "I34WU3" }, "I34NONE", "I34U"));

        var b2 = manager.GetBrandByCode("I34B2").Rows[0];
        Assert.Throws<ServiceException>(() => manager.DeleteBrands(Delete((int)b2["br_id"], DateTime.Now.AddDays(-1))));
        manager.DeleteBrands(Delete((int)b2["br_id"], (DateTime)b2["br_act_date"]));
        Assert.Empty(manager.SearchBrandMappingByWorkUnit("I34WU2").Rows);
        Assert.Equal(new object[] { "I34B1" }, manager.GetAllBrands().Rows.Cast<DataRow>().Select(r => r["br_brand_code"]).Where(c => ((string)c).StartsWith("I34")));
    }
}
