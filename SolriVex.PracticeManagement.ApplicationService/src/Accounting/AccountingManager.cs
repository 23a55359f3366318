using System;
using System.Collections.Generic;
using System.Data;
using SolriVex.Common.ExtensionMethods;
using SolriVex.Models.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting
{
    /// <summary>
    /// Bank-level accounting data shared by the accounting managers.
    /// </summary>
    public class AccountingManager : MarshalByRefObject
    {
        /// <summary>
        /// The bank's number, title, type (general or trust) and its balances on the cash and accrual
        /// basis, one item per matching bank (none for an unknown bank). Columns map to the
        /// BankBalanceDetails properties by name.
        /// </summary>
        public List<BankBalanceDetails> GetBankDetails(string bank)
        {
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection(true);

                StoredProcStatement sp = new StoredProcStatement("usp_cs_bk_GetBankDetails");
                sp.Parameters.Add(new Parameter("p_bank_no", bank));

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                var table = new DataTable();
                SqlManager.CreateDataAdapter(cmd).Fill(table);
                return table.FromDataTable<BankBalanceDetails>();
            }
            catch (SystemException e)
            {
                throw new ServiceException("Unable to obtain the details of Bank: " + bank, e);
            }
            finally
            {
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
    }
}
