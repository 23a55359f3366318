using System;

namespace SolriVex.Indexing.Elasticsearch.DataTypes
{
    /// <summary>
    /// One folio as it is stored in the Elasticsearch index; the document id is the folio number
    /// (<see cref="Id"/>), and the fields are named in camel case ("precis", "toFrom", ...).
    /// </summary>
    public class FolioDocument
    {
        public int Id { get; set; }
        public int FileNo { get; set; }
        public string FileInd { get; set; }
        public string Author { get; set; }
        public string DocTemplate { get; set; }
        public string Precis { get; set; }
        public string ToFrom { get; set; }
        public string OverrideFileName { get; set; }
        public string RegisterType { get; set; }
        public string SecurityLevel { get; set; }
        public DateTime? DateOfWriting { get; set; }
        public string RowVersion { get; set; }
        /// <summary>The text of the documents attached to the folio, fetched from its DMS.</summary>
        public string DocumentText { get; set; }
    }
}
