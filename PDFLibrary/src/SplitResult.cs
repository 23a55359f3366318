/*
 * Pairs a file name with a flag telling whether that file was created.
 */
namespace PDFLibrary
{
    public struct SplitResult
    {
        public string fileName;
        public bool created;
    }
}
