/*
 * Declares how callers obtain SQL Server connections and data adapters and run non-query commands.
 * `CreateConnection` opens the connection unless asked not to.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace SolriVex.Common
{
    public interface IConnectionManager
    {
        SqlConnection CreateConnection(bool openConnection = true);

        DbDataAdapter CreateDataAdapter(IDbCommand cmd);

        int ExecuteNonQuery(IDbCommand cmd);
    }
}
