/*
 * Carries one document to index or remove, with its DMS location, full-text setting, path and row
 * version, and estimates the size of the indexing request for it. The estimate is a fixed base
 * plus the lengths of the document's string fields and the printed lengths of its file number and
 * id. A deletion gets a small flat figure instead.
 */
using SolriVex.Indexing.Elasticsearch.DataTypes;
using SolriVex.Indexing.SqlTypes;

namespace SolriVex.Indexing
{
    public class IndexingJobData
    {
        public FolioDocument DocumentToIndex { get; set; }

        public bool Deleted { get; set; }

        public string DmsServer { get; set; }

        public string DmsAddress { get; set; }

        public bool DmsFullTextEnabled { get; set; }

        public string DocumentPath { get; set; }

        public SqlRowVersion RowVer { get; set; }

        public long RequestSizeEstimate
        {
            get
            {
                // A deletion returns a flat 100 and never reads DocumentToIndex, even when one is
                // set.
                if (Deleted)
                {
                    return 100;
                }

                // The base of 500 applies even when DocumentToIndex is null, so a non-deleted job
                // with no document estimates exactly 500.
                long size = 500;

                if (DocumentToIndex != null)
                {
                    size += string.IsNullOrEmpty(DocumentToIndex.Author) ? 0 : DocumentToIndex.Author.Length;
                    size += 40;
                    size += string.IsNullOrEmpty(DocumentToIndex.DocTemplate) ? 0 : DocumentToIndex.DocTemplate.Length;
                    // Null and empty strings both add 0, so missing fields never throw here;
                    // DocumentText is usually the largest term.
                    size += string.IsNullOrEmpty(DocumentToIndex.DocumentText) ? 0 : DocumentToIndex.DocumentText.Length;
                    size += string.IsNullOrEmpty(DocumentToIndex.FileInd) ? 0 : DocumentToIndex.FileInd.Length;
                    // FileNo and Id add the length of their ToString() text, e.g. Author "Smith",
                    // 1000 characters of DocumentText, FileNo 42, Id 7 and every other string
                    // empty give 500+5+40+1000+2+1 = 1548.
                    size += DocumentToIndex.FileNo.ToString().Length;
                    size += DocumentToIndex.Id.ToString().Length;
                    size += string.IsNullOrEmpty(DocumentToIndex.Precis) ? 0 : DocumentToIndex.Precis.Length;
                    size += string.IsNullOrEmpty(DocumentToIndex.OverrideFileName) ? 0 : DocumentToIndex.OverrideFileName.Length;
                    size += string.IsNullOrEmpty(DocumentToIndex.RegisterType) ? 0 : DocumentToIndex.RegisterType.Length;
                    size += string.IsNullOrEmpty(DocumentToIndex.RowVersion) ? 0 : DocumentToIndex.RowVersion.Length;
                    size += string.IsNullOrEmpty(DocumentToIndex.SecurityLevel) ? 0 : DocumentToIndex.SecurityLevel.Length;
                    size += string.IsNullOrEmpty(DocumentToIndex.ToFrom) ? 0 : DocumentToIndex.ToFrom.Length;
                }

                return size;
            }
        }
    }
}
