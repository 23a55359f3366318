/*
 * Plain settings holder for indexing and search; each property is an unvalidated auto-property, so
 * null strings and zero or negative numbers pass through unchanged.
 */
using System;

namespace SolriVex.Indexing
{
    /// <summary>
    /// The attribute lets runtime serializers that honor it persist instances, capturing each
    /// auto-property's backing field.
    /// </summary>
    [Serializable]
    public class IndexingConfig
    {
        public bool UseElasticSearchForIndexing { get; set; }
        public bool UseElasticSearchForSearching { get; set; }
        public string ElasticSearchAddress { get; set; }
        public string ElasticSearchIndexName { get; set; }
        public int IndexingLag { get; set; }
        public string ActUser { get; set; }
        public System.DateTime ActDate { get; set; }
        public string DatabaseName { get; set; }
    }
}
