/*
 * Exposes brand records and the mappings of work units to brand codes, each public method making
 * one SqlHelper call against a named stored procedure. Reads return typed BrandsDataSet tables.
 * Updates hand a whole typed table to the helper, and deletes pass a DeleteDataSet with the
 * procedure's date, user and id parameter names. No fields are kept, so calls can come in any
 * order, and deriving from MarshalByRefObject lets an instance be used across an application
 * domain boundary through a proxy.
 */
using SolriVex.PracticeManagement.DataSets;
using System.Collections.Generic;
using static SolriVex.PracticeManagement.DataSets.BrandsDataSet;

namespace SolriVex.PracticeManagement.ApplicationService.Brands
{
    public class BrandsManager : System.MarshalByRefObject
    {
        // Brand functions

        /// <summary> 
        /// This method should be used to populate ALL brands.
        /// </summary>
        public BrandsDataTable GetAllBrands()
        {
            return SqlHelper.FillDataTable<BrandsDataTable>("usp_rm_br_GetAll");
        }

        /// <summary>
        /// The id goes in as p_br_id and the filled table is returned as is; no row count check is
        /// made here, unlike PartyManager.GetPartyRecord, which demands exactly one row.
        /// </summary>
        public BrandsDataTable GetBrandById(int id)
        {
            return SqlHelper.FillDataTable<BrandsDataTable>("usp_rm_br_GetById", new Dictionary<string, object>
            {
                { "p_br_id", id }
            });
        }

        public BrandsDataTable GetBrandByCode(string brandCode)
        {
            return SqlHelper.FillDataTable<BrandsDataTable>("usp_rm_br_GetByCode", new Dictionary<string, object>
            {
                { "p_br_brand_code", brandCode }
            });
        }

        /// <summary>
        /// Update a brand record
        /// </summary>
        /// <param name="brandsDT"></param>
        public void UpdateBrands(BrandsDataTable brandsDT)
        {
            // No fourth column-style argument is passed, unlike the ClientInfoManager updates, and
            // the helper's integer result is not returned.
            SqlHelper.UpdateRecords("gsp_rm_br_Update", brandsDT, "Unable to update record(s)");
        }

        /// <summary>
        /// Delete a brand record
        /// </summary>
        /// <param name="dds"></param>
        public void DeleteBrands(DeleteDataSet dds)
        {
            // The three names follow the order PartyManager.DeleteParty builds by hand for its own
            // procedure: the _act_date, the _act_user and then the _id parameter.
            SqlHelper.DeleteRecords("gsp_rm_br_Delete", dds,
                "p_br_act_date", "p_br_act_user", "p_br_id",
                "Unable to delete record(s)");
        }

        /// <summary>
        /// This method should be used to query all brand mappings.
        /// </summary>
        public MappingsDataTable GetBrandMappings()
        {
            // Fills a MappingsDataTable, a different table type from the Brands_MappingDataTable
            // that GetAllBrandMappings returns, and uses a separate procedure.
            return SqlHelper.FillDataTable<MappingsDataTable>("usp_rm_brm_GetMappings");
        }

        public Brands_MappingDataTable GetAllBrandMappings()
        {
            return SqlHelper.FillDataTable<Brands_MappingDataTable>("usp_rm_brm_GetAll");
        }

        public Brands_MappingDataTable GetBrandMappingById(int id)
        {
            return SqlHelper.FillDataTable<Brands_MappingDataTable>(
                "usp_rm_brm_GetById",
                new Dictionary<string, object> { { "p_brm_id", id } });
        }

        /// <summary>
        /// This method allows updating of multiple work unit brand codes 
        /// </summary>
        public void UpdateBrandMapping(List<string> workUnits, string brandCode, string actUser)
        {
            // The work units travel as one comma-joined string, so ["A1", "B2"] becomes "A1,B2"
            // and an empty list becomes an empty string. A null list makes string.Join throw
            // before the procedure runs, and a work unit that itself holds a comma cannot be told
            // apart from two.
            SqlHelper.ExecuteNonQuery(
                "usp_rm_brm_UpdateMappings",
                new Dictionary<string, object>
                {
                    { "p_work_units", string.Join(",", workUnits) },
                    { "p_brand_code", brandCode },
                    { "p_act_user", actUser }
                },
                "Unable to execute query");

        }

        /// <summary>
        /// This method allows updating of specific brand mapping record
        /// </summary>
        /// <param name="mappingDT"></param>
        public void UpdateBrandMapping(Brands_MappingDataTable mappingDT)
        {
            SqlHelper.UpdateRecords("gsp_rm_brm_Update", mappingDT, "Unable to update record(s)");
        }


        public void DeleteBrandMapping(DeleteDataSet dds)
        {
            SqlHelper.DeleteRecords("gsp_rm_brm_Delete", dds,
                "p_brm_act_date", "p_brm_act_user", "p_brm_id",
                "Unable to delete record(s)");
        }

        public Brands_MappingDataTable SearchBrandMappingByWorkUnit(string workUnit)
        {
            return SqlHelper.FillDataTable<Brands_MappingDataTable>(
                "usp_rm_brm_SearchByWorkUnit",
                new Dictionary<string, object> { { "p_work_unit", workUnit } });
        }

    }
}
