/*
 * Describes one split request: a start page, an end page and a file name.
 */
namespace PDFLibrary
{
    public struct SplitInput
    {
        public int pageStart;
        public int pageEnd;
        public string fileName;
    }
}
