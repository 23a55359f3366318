/*
 * Three public fields: a field name, a merged flag and error text.
 */
namespace PDFLibrary
{
    public struct MergeResult
    {
        public string fieldName;
        public bool merged;
        public string errorText;
    }
}
