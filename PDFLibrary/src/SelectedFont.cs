/*
 * Internal holder for a font's name, file path, and bold and italic flags.
 */
namespace PDFLibrary
{
    internal class SelectedFont
    {
        public string FontName { get; set; }

        public string FontFile { get; set; }

        public bool Bold { get; set; }

        public bool Italic { get; set; }
    }
}
