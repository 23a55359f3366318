/*
 * Loads the service's data-access configuration once by running the stored procedure
 * service_get_config. Each result row becomes a ConfigData that holds a service path, a metadata
 * table and the names of the get, get-by-id, update, add and delete procedures. The static
 * DataAccessConfigs property reads the list through a Lazy wrapper, so the database read runs on
 * first use and not at startup.
 */
using System;
using System.Collections.Generic;
using SolriVex.Sql;
using System.Data.SqlClient;

namespace SolriVex.Service.Config
{
    public class LMServiceConfig
    {

        List<ConfigData> _dataAccessConfigs;

        /// <summary>
        /// The first read runs the private constructor. Lazy's default mode lets only one thread
        /// build the instance while others wait, and it caches a failure and rethrows it on every
        /// later read.
        /// </summary>
        public static List<ConfigData> DataAccessConfigs => _lazyLoadConfig.Value._dataAccessConfigs;

        private LMServiceConfig()
        {
            _dataAccessConfigs = new List<ConfigData>();

            using (SqlConnection conn = SqlManager.CreateConnection(true))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "service_get_config";

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are looked up by name. A NULL in any of the seven columns
                            // makes GetString throw, which aborts the whole load.
                            _dataAccessConfigs.Add(
                                    new ConfigData
                                    {
                                        ServicePath = reader.GetString(reader.GetOrdinal("service_path")),
                                        TableForMeta = reader.GetString(reader.GetOrdinal("table_for_meta")),
                                        GetProc = reader.GetString(reader.GetOrdinal("get_proc")),
                                        GetByIdProc = reader.GetString(reader.GetOrdinal("get_by_id_proc")),
                                        UpdateProc = reader.GetString(reader.GetOrdinal("update_proc")),
                                        AddProc = reader.GetString(reader.GetOrdinal("add_proc")),
                                        DeleteProc = reader.GetString(reader.GetOrdinal("delete_proc"))
                                    }
                                );
                        }
                    }
                }
            }
        }

        private static readonly Lazy<LMServiceConfig> _lazyLoadConfig =
            new Lazy<LMServiceConfig>(() => new LMServiceConfig());


    }
}
