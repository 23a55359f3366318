using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using SolriVex.DocumentManagement.Client;
using SolriVex.DocumentManagement.Models;
using Xunit;

/// <summary>
/// The folio properties written into a .docx (OpenXML), with the DP/DOP parameter switched on in the
/// SQL Server stand-in.
/// </summary>
[CollectionDefinition("sql")]
public class SqlCollection : ICollectionFixture<SqlServerFixture> { }

[Collection("sql")]
public class WordPropertiesTests : IDisposable
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");

    public WordPropertiesTests(SqlServerFixture sql)
    {
        sql.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Flag) VALUES ('DP', 'DOP', 'Y')");
        using (var document = WordprocessingDocument.Create(_file, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            var main = document.AddMainDocumentPart();
            main.Document = new Document(new Body(new Paragraph(new Run(new Text("Ref: DP_LMFolioVersionNo end") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }))));
            main.AddNewPart<DocumentSettingsPart>().Settings = new Settings();
        }
    }

    public void Dispose() => File.Delete(_file);

    [Fact]
    public void SetWordProperties_WritesTheFolioOnce_AndPlaceholdersBecomeFields()
    {
        var folio = new Folio { Id = 55, OriginalFolioId = 120, VersionNo = 3, FileNo = 9, FileInd = "F" };
        var properties = new LMCustomDocumentProperties { FileName = _file };

        Assert.False(properties.DocumentHasLmFields());
        properties.EnableLMFields();
        Assert.True(properties.DocumentHasLmFields());

        Assert.True(properties.SetWordProperties(folio, CustomPropertyMode.Edit, "anna"));
        Assert.True(properties.PropertyValueMatchesWithDocument("LMFolioVersionNo", "120v3"));
        Assert.True(properties.PropertyValueMatchesWithDocument("LMFolioNo", "55"));
        using (var document = WordprocessingDocument.Open(_file, false))
        {
            Assert.Single(document.MainDocumentPart.DocumentSettingsPart.Settings.Elements<UpdateFieldsOnOpen>());
            Assert.DoesNotContain("DP_", document.MainDocumentPart.Document.Body.InnerText);
        }

        // Same values already in the document: nothing to write.
        Assert.False(properties.SetWordProperties(folio, CustomPropertyMode.Edit, "anna"));
    }
}
