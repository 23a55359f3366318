/*
 * Reads and maintains a client's stored connections, the credentials for them and the mappings
 * that pair a connection with a credential, and logs each use of a connection or credential. Every
 * method is a single SqlHelper call on a stored procedure. Updates pass a typed table and return
 * the helper's integer result, and deletes pass a DeleteDataSet with the procedure's date, user
 * and id parameter names. Reads fill typed ClientInfoDataSet tables, and the two usage reads take
 * a row cap. No state is held, so methods can be called in any order.
 */
using SolriVex.PracticeManagement.DataSets;
using System;
using System.Collections.Generic;


namespace SolriVex.PracticeManagement.ApplicationService.ClientInfo
{
    public class ClientInfoManager : MarshalByRefObject
    {
        // Connections

        public int UpdateConnection(ClientInfoDataSet.ClientInfo_ConnectionsDataTable connections)
        {
            // Unlike the BrandsManager updates, a fourth column-style argument is given (con_id
            // here; crd_id and map_id in the same position below), and the helper's integer result
            // is passed back to the caller unchanged.
            return SqlHelper.UpdateRecords(
                "gsp_rf_con_Update",
                connections,
                "Unable to update record(s)",
                "con_id");
        }

        // Credentials

        public int UpdateCredential(ClientInfoDataSet.ClientInfo_CredentialsDataTable credentials)
        {
            return SqlHelper.UpdateRecords(
                "gsp_rf_crd_Update",
                credentials,
                "Unable to update record(s)",
                "crd_id");
        }

        // Credential Mappings

        public int UpdateCredentialMapping(ClientInfoDataSet.ClientInfo_Credentials_MappingDataTable mappings)
        {
            return SqlHelper.UpdateRecords(
                "gsp_rf_map_update",
                mappings,
                "Unable to update record(s)",
                "map_id");
        }

        public void DeleteConnection(DeleteDataSet dds)
        {
            // Uses the same three-name order as the other deletes in this service: the _act_date,
            // _act_user and _id parameters, here with the con prefix; the credential and mapping
            // deletes below keep that order.
            SqlHelper.DeleteRecords(
                "gsp_rf_con_Delete",
                dds,
                "p_con_act_date",
                "p_con_act_user",
                "p_con_id",
                "Unable to delete record(s)");
        }

        public void DeleteCredential(DeleteDataSet dds)
        {
            SqlHelper.DeleteRecords(
                "gsp_rf_crd_Delete",
                dds,
                "p_crd_act_date",
                "p_crd_act_user",
                "p_crd_id",
                "Unable to delete record(s)");
        }

        public void DeleteCredentialMapping(DeleteDataSet dds)
        {
            SqlHelper.DeleteRecords(
                "gsp_rf_map_Delete",
                dds,
                "p_map_act_date",
                "p_map_act_user",
                "p_map_id",
                "Unable to delete record(s)");
        }

        public void LogConnectionUse(
            int connectionId, string userId, string machineName, string windowsUserName, string networkAddress)
        {
            // The timestamp is DateTime.Now on the machine running this service, in its local time
            // zone, not a time supplied by the caller; the caller's user id is sent as p_res_no.
            SqlHelper.ExecuteNonQuery("usp_rf_conu_Update", new Dictionary<string, object>
            {
                { "p_con_id", connectionId },
                { "p_res_no", userId},
                { "p_time", DateTime.Now },
                { "p_machine_name", machineName },
                { "p_windows_name", windowsUserName },
                { "p_network_address", networkAddress }
            },
            "Failed to log connection use");
        }

        public void LogCredentialUse(
            int credentialId, string userId, string machineName, string windowsUserName, string networkAddress)
        {
            // Mirrors LogConnectionUse for credentials, with the same server-side local timestamp,
            // and passes its own failure message so the two logs are distinguishable.
            SqlHelper.ExecuteNonQuery("usp_rf_crdu_Update", new Dictionary<string, object>
            {
                { "p_crd_id", credentialId },
                { "p_res_no", userId},
                { "p_time", DateTime.Now },
                { "p_machine_name", machineName },
                { "p_windows_name", windowsUserName },
                { "p_network_address", networkAddress }
            },
            "Failed to log credential use");
        }

        public ClientInfoDataSet.ClientInfo_Connections_UsageDataTable GetConnectionUsage(int connectionId, int maxRecords)
        {
            // maxRecords goes straight to the procedure as p_max_records with no range check here,
            // so zero or a negative value means whatever the procedure makes of it.
            return SqlHelper.FillDataTable<ClientInfoDataSet.ClientInfo_Connections_UsageDataTable>(
                "usp_rf_conu_GetById",
                new Dictionary<string, object> { { "p_con_id", connectionId }, { "p_max_records", maxRecords } },
                "Error fetching connection usage.");
        }

        public ClientInfoDataSet.ClientInfo_Credentials_UsageDataTable GetCredentialUsage(int credentialId, int maxRecords)
        {
            return SqlHelper.FillDataTable<ClientInfoDataSet.ClientInfo_Credentials_UsageDataTable>(
                "usp_rf_crdu_GetById",
                new Dictionary<string, object> { { "p_crd_id", credentialId}, { "p_max_records", maxRecords } },
                "Error fetching credential usage.");
        }

        public ClientInfoDataSet.ClientInfo_ConnectionsDataTable GetConnectionsByClient(string clientNo)
        {
            // Selects by client number; GetConnectionsById fills the same table type, so callers
            // always receive a table whether none, one or many connections match.
            return SqlHelper.FillDataTable<ClientInfoDataSet.ClientInfo_ConnectionsDataTable>
                ("usp_rf_con_GetByClient",
                new Dictionary<string, object> { { "p_client_no", clientNo } },
                "Unable to retrieve data");
        }

        public ClientInfoDataSet.ClientInfo_ConnectionsDataTable GetConnectionsById(int id)
        {
            return SqlHelper.FillDataTable<ClientInfoDataSet.ClientInfo_ConnectionsDataTable>
                ("usp_rf_con_GetById",
                new Dictionary<string, object> { { "p_con_id", id } },
                "Unable to retrieve data");
        }

        public ClientInfoDataSet.ClientInfo_CredentialsDataTable GetCredentialsByClient(string clientNo)
        {
            return SqlHelper.FillDataTable<ClientInfoDataSet.ClientInfo_CredentialsDataTable>(
                "usp_rf_crd_GetByClient",
                new Dictionary<string, object> { { "p_client_no", clientNo } },
                "Unable to retrieve data");
        }

        public ClientInfoDataSet.ClientInfo_CredentialsDataTable GetCredentialsById(int id)
        {
            return SqlHelper.FillDataTable<ClientInfoDataSet.ClientInfo_CredentialsDataTable>(
                "usp_rf_crd_GetById",
                new Dictionary<string, object> { { "p_crd_id", id } },
                "Unable to retrieve data");
        }

        /// <summary>
        /// Selects credentials by the connection id p_con_id and fills the same credentials table
        /// type as the by-client and by-id reads.
        /// </summary>
        public ClientInfoDataSet.ClientInfo_CredentialsDataTable GetCredentialsByConnectionid(int id)
        {
            return SqlHelper.FillDataTable<ClientInfoDataSet.ClientInfo_CredentialsDataTable>(
                "usp_rf_crd_GetByConnectionId",
                new Dictionary<string, object> { { "p_con_id", id } },
                "Unable to retrieve data");
        }

        public ClientInfoDataSet.ClientInfo_Credentials_MappingDataTable GetCredentialMappingByIds(int connectionId, int credentialId)
        {
            // Both ids are needed, since the mapping is selected by the connection and credential
            // pair rather than by its own map_id.
            return SqlHelper.FillDataTable<ClientInfoDataSet.ClientInfo_Credentials_MappingDataTable>
                ("usp_rf_map_GetByIds",
                new Dictionary<string, object> { { "p_con_id", connectionId }, { "p_crd_id", credentialId } },
                "Unable to retrieve data");
        }
    }
}
