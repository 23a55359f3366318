namespace SolriVex.Service.DataAccess.DataMapping
{
    /// <summary>
    /// One column of a table as the service shows it: the name it goes by and whether it holds a Y/N flag.
    /// </summary>
    public class ZlmPropertiesMapperData
    {
        public string ColumnName { get; set; }
        public string ServiceFieldName { get; set; }
        public bool FlagField { get; set; }
    }
}
