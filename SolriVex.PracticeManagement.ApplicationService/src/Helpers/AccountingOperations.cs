/*
 * Reads chart-of-account rows through the usp_gl_getChartByNumbers stored procedure, either for a
 * list of account numbers or for one. Each method opens its own connection, loads the reader fully
 * into a DataTable so the results outlive the connection, and wraps system exceptions raised while
 * loading into ServiceException.
 */
using System.Data;
using SolriVex.Models.Gl;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.Helpers
{
    public static class AccountingOperations
    {
        /// <summary>
        /// Returns the chart of account lines matching the Account Numbers
        /// </summary>
        /// <param name="accountIds">Account numbers</param>
        /// <returns>Collection of Account</returns>
        public static IEnumerable<Account> GetAccounts(IEnumerable<string> accountIds)
        {
            var proc = new StoredProcStatement("usp_gl_getChartByNumbers");
            // Numbers are sent as one comma-wrapped list, e.g. "100" and "210" become ",100,210,";
            // an empty input becomes ",,".
            proc.Parameters.Add(new Parameter("AccountNumbers", "," + string.Join(",", accountIds) + ","));

            // The connection and reader are disposed when the method returns, which is after the
            // table has been loaded.
            using var connection = SqlManager.CreateConnection(true);
            var cmd = proc.Command;
            cmd.Connection = connection;
            using var dataReader = cmd.ExecuteReader();

            try
            {
                var datatable = new DataTable();
                datatable.Load(dataReader);
                // The projection runs lazily over the in-memory table: IsControl is true only for
                // exactly "Y", and CompanyCode keeps just the first character of gl_co.
                return datatable
                    .AsEnumerable()
                    .Select(o => new Account
                    {
                        Id = o.Field<int>("gl_ID"),
                        Number = o.Field<string>("gl_acct_no"),
                        Description = o.Field<string>("gl_descript"),
                        IsControl = o.Field<string>("gl_control") == "Y",
                        CompanyCode = o.Field<string>("gl_co")![0]
                    });
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to retrieve account details by account numbers", ex);
            }
        }
        
        /// <summary>
        /// Returns the gl_co value for one account number, or null when the procedure yields zero
        /// rows or more than one.
        /// </summary>
        public static string? GetCompanyNumberByAccount(string accountId)
        {
            var proc = new StoredProcStatement("usp_gl_getChartByNumbers");
            proc.Parameters.Add(new Parameter("AccountNumbers", "," + accountId + ","));

            using var connection = SqlManager.CreateConnection(true);
            var cmd = proc.Command;
            cmd.Connection = connection;
            using var dataReader = cmd.ExecuteReader();

            try
            {
                var datatable = new DataTable();
                datatable.Load(dataReader);
                var result = datatable
                    .AsEnumerable()
                    .Select(o => o.Field<string>("gl_co")).ToArray();
                return result.Length == 1
                    ? result.First()!
                    : null;
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to retrieve account details by account number", ex);
            }
        }   
    }
}
