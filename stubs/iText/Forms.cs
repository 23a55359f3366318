// Stand-in for iText 7's iText.Forms (not served): only the members PDFLibrary calls, on PDFsharp's AcroForm.
using System.Collections.Generic;
using iText.Forms.Fields;
using iText.Kernel.Pdf;
using Sharp = PdfSharp.Pdf;

namespace iText.Forms
{
    public class PdfAcroForm
    {
        private readonly Sharp.AcroForms.PdfAcroForm _form;
        private PdfAcroForm(Sharp.AcroForms.PdfAcroForm form) { _form = form; }

        /// <summary>The document's interactive form; null when it has none and none is to be made.</summary>
        public static PdfAcroForm GetAcroForm(PdfDocument document, bool createIfNotExist)
        {
            // PDFsharp's AcroForm getter throws where the catalog has no /AcroForm entry.
            var exists = document.Doc.Internals.Catalog.Elements.ContainsKey("/AcroForm");
            if (!exists && createIfNotExist)
            {
                var form = new Sharp.PdfDictionary(document.Doc);
                form.Elements["/Fields"] = new Sharp.PdfArray(document.Doc);
                document.Doc.Internals.AddObject(form);
                document.Doc.Internals.Catalog.Elements["/AcroForm"] = form.Reference;
                exists = true;
            }
            return exists ? new PdfAcroForm(document.Doc.AcroForm) : null;
        }

        /// <summary>Every field by its fully qualified name.</summary>
        public IDictionary<string, PdfFormField> GetFormFields()
        {
            var fields = new Dictionary<string, PdfFormField>();
            foreach (var name in _form.Fields.DescendantNames) fields[name] = new PdfFormField(_form.Fields[name]);
            return fields;
        }
    }
}

namespace iText.Forms.Fields
{
    public class PdfFormField
    {
        private readonly Sharp.AcroForms.PdfAcroField _field;
        internal PdfFormField(Sharp.AcroForms.PdfAcroField field) { _field = field; }

        /// <summary>The field's value (/V): text as is, a name without its slash, empty when unset.</summary>
        public string GetValueAsString()
        {
            var value = _field.Elements["/V"];
            if (value is Sharp.Advanced.PdfReference reference) value = reference.Value;
            switch (value)
            {
                case Sharp.PdfString text: return text.Value;
                case Sharp.PdfName name: return name.Value.TrimStart('/');
                case null: return "";
                default: return value.ToString();
            }
        }

        /// <summary>Sets the value; a text field also gets its appearance drawn anew by PDFsharp.</summary>
        public PdfFormField SetValue(string value)
        {
            if (_field is Sharp.AcroForms.PdfTextField text)
                text.Text = value;
            else if (_field is Sharp.AcroForms.PdfCheckBoxField || _field is Sharp.AcroForms.PdfRadioButtonField)
                _field.Elements["/V"] = new Sharp.PdfName("/" + value);
            else
                _field.Elements["/V"] = new Sharp.PdfString(value);
            return this;
        }
    }
}
