// Example for 033 (README): the document properties, form field values and page count of a PDF (PDF=path).
using PDFLibrary;

var file = Environment.GetEnvironmentVariable("PDF");
var properties = PDFHelper7.GetFormProperties(file);
Console.WriteLine("title: " + properties.title + ", author: " + properties.author + ", subject: " + properties.subject + properties.errorText);
foreach (var field in properties.staticMergeFields) Console.WriteLine("field " + field.Key + " = " + field.Value);
Console.WriteLine("pages: " + PDFHelper7.GetPDFPageCount(file));
