using System;
using System.Collections.Generic;
using System.Data;
using SolriVex.PracticeManagement.ApplicationService.General;

namespace SolriVex.Service.DataAccess.DataMapping
{
    /// <summary>
    /// Reads a table's field properties (ZLM_Properties, through the application service's search by table)
    /// as column name (lm_name), service field name (lm_service_field_name) and Y/N flag (lm_flag_field).
    /// </summary>
    public class ZlmPropertiesMapper
    {
        public List<ZlmPropertiesMapperData> GetMetaData(string tableName)
        {
            List<ZlmPropertiesMapperData> results = new List<ZlmPropertiesMapperData>();
            foreach (DataRow row in new GeneralManager().SearchPropertiesByFields(tableName).ZLM_Properties.Rows)
            {
                results.Add(new ZlmPropertiesMapperData
                {
                    ColumnName = (string)row["lm_name"],
                    ServiceFieldName = row["lm_service_field_name"] as string,
                    FlagField = "Y".Equals(row["lm_flag_field"] as string, StringComparison.OrdinalIgnoreCase)
                });
            }

            return results;
        }
    }
}
