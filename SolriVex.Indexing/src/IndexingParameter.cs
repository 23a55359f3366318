/*
 * Exposes indexing and Elasticsearch settings as properties over the first row of the inherited
 * ParamDS parameters, filed under the type and code given by the overrides. The folio flag,
 * address, index name and lag read and write that row directly and are left out of XML
 * serialisation. The two other flags are plain auto-properties.
 */
using System.Xml.Serialization;
using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace SolriVex.Indexing
{
    public class IndexingParameter : ExtensibleParameter
    {
        public const string DEFAULT_ES_ADDRESS = "http://localhost:9200";

        public const string DEFAULT_ES_INDEX_NAME = "";

        public const int DEFAULT_INDEX_LAG = 5000;

        [XmlIgnore]
        public bool UseElasticSearchForFolios
        {
            // ToUpper makes the check case-insensitive, so "y" reads as true and any other value
            // reads as false; the setter always writes upper-case "Y" or "N".
            get => ParamDS.Parameters[0].Par_Flag.ToUpper() == "Y" ? true : false;
            set => ParamDS.Parameters[0].Par_Flag = value ? "Y" : "N";
        }

        /// <summary>
        /// Neither this flag nor the next is stored in ParamDS; because they lack XmlIgnore, they
        /// persist only through the object's XML form.
        /// </summary>
        public bool UseElasticSearchForIndexing { get; set; }

        public bool UseElasticSearchForSearching { get; set; }

        [XmlIgnore]
        public string ElasticSearchAddress
        {
            get => ParamDS.Parameters[0].par_details_1;
            set => ParamDS.Parameters[0].par_details_1 = value;
        }

        [XmlIgnore]
        public string ElasticSearchIndexName
        {
            get => ParamDS.Parameters[0].par_details_2;
            set => ParamDS.Parameters[0].par_details_2 = value;
        }

        [XmlIgnore]
        public int IndexingLag
        {
            get => ParamDS.Parameters[0].Par_Num2;
            set => ParamDS.Parameters[0].Par_Num2 = value;
        }

        protected override string DefaultParType => "00";

        protected override string DefaultParCode => "INDEXING";

        protected override string DefaultParDescription => "Indexing / Elasticsearch configuration";
    }
}
