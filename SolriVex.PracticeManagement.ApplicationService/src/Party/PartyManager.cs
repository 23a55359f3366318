/*
 * Reads, searches, creates and saves matter party rows in PartyDataSet.VMatterParty1 through
 * stored procedures. Public single-record, save and delete methods open their own connection and
 * transaction, wrap SystemException failures in ServiceException, and delegate to internal
 * overloads. Those overloads take an IDbTransaction, run on its connection and leave commit,
 * rollback and closing to the caller. Public searches run through ExecutePartySearch on a plain
 * connection, and IsEntityPlural runs one inline query through Dapper.
 */
using System;
using System.Data;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using System.Linq;
using Dapper;

namespace SolriVex.PracticeManagement.ApplicationService.Party
{
    public class PartyManager : MarshalByRefObject
    {
        public PartyDataSet GetPartyRecord(int cmp_id)
        {
            IDbConnection conn = null;
            IDbTransaction tran = null;

            // Created outside the try, so an error here propagates as is rather than as a
            // ServiceException.
            conn = SqlManager.CreateConnection();

            try
            {
                tran = conn.BeginTransaction();

                PartyDataSet ds = GetPartyRecord(cmp_id, tran);

                tran.Commit();

                return ds;
            }
            catch (System.SystemException ex)
            {
                // Rollback errors are swallowed, including the null tran left when
                // BeginTransaction itself fails, so the exception that gets wrapped is the
                // original one.
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Get party error", ex);
            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
        }

        /// <summary>
        /// Runs on the caller's transaction and its connection and neither commits nor closes. The
        /// fetch must return exactly one row, so both a missing record and a duplicate raise
        /// ServiceException.
        /// </summary>
        internal PartyDataSet GetPartyRecord(int cmp_id, IDbTransaction tran)
        {
            PartyDataSet ds = new PartyDataSet();

            Sql.Statements.StoredProcStatement sp =
                new Sql.Statements.StoredProcStatement("usp_ma_cmp_GetMatterPartyRecord");

            sp.Parameters.Add(new Parameter("p_cmp_id ", cmp_id));

            IDbCommand cmd = sp.Command;
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;

            var da = SqlManager.CreateDataAdapter(cmd);
            da.Fill(ds.VMatterParty1);

            if (ds.VMatterParty1.Rows.Count != 1)
                throw new ServiceException("Matter party record not found");

            return ds;
        }

        /// <summary>
        /// Builds a dataset holding one unsaved row with blank text fields, ids of 0 and the
        /// current time. Since the row is added rather than loaded, its state is Added, so passing
        /// the dataset to UpdateParties sends it with action "Add" and restamps cmp_act_date.
        /// </summary>
        public PartyDataSet GetNewParty()
        {
            PartyDataSet ds = new PartyDataSet();

            PartyDataSet.VMatterParty1Row dr = ds.VMatterParty1.NewVMatterParty1Row();

            dr.cmp_act_date = DateTime.Now;
            dr.cmp_act_usr = "";
            dr.cmp_ID = 0;
            dr.cmp_matter = 0;
            dr.cmp_person = "";
            dr.cmp_remarks = "";
            dr.cmp_type = "";

            ds.VMatterParty1.Rows.Add(dr);

            return ds;
        }

        /// <summary>
        /// Shared by the public searches. It runs the prepared procedure on a new connection with
        /// no transaction, wraps SystemException failures as a search error and closes the
        /// connection if one was created. No row count check is made, so no match gives an empty
        /// table, not an error.
        /// </summary>
        private PartyDataSet ExecutePartySearch(Sql.Statements.StoredProcStatement sp)
        {
            PartyDataSet ds = new PartyDataSet();
            IDbConnection conn = null;

            try
            {
                conn = SqlManager.CreateConnection();

                IDbCommand cmd = sp.Command;
                cmd.Connection = conn;

                var da = SqlManager.CreateDataAdapter(cmd);
                da.Fill(ds.VMatterParty1);
            }
            catch (System.SystemException ex)
            {
                throw new ServiceException("Party search error", ex);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return ds;
        }

        public PartyDataSet SearchPartiesByFileNo(int fileNo, string partyType)
        {
            Sql.Statements.StoredProcStatement sp =
                new Sql.Statements.StoredProcStatement("usp_ma_cmp_SearchByFileNo");

            sp.Parameters.Add(new Parameter("p_file_no", fileNo));
            sp.Parameters.Add(new Parameter("p_cmp_party_ind", partyType));

            return ExecutePartySearch(sp);
        }

        public PartyDataSet SearchPartiesByFileNoAndClientNo(int fileNo, string client, string partyType)
        {
            Sql.Statements.StoredProcStatement sp =
                new Sql.Statements.StoredProcStatement("usp_ma_cmp_SearchByFileNoClientNo");

            sp.Parameters.Add(new Parameter("p_file_no", fileNo));
            sp.Parameters.Add(new Parameter("p_cmp_party_ind", partyType));
            sp.Parameters.Add(new Parameter("p_client_no", client));

            return ExecutePartySearch(sp);
        }

        /// <summary>
        /// Same procedure and parameters as the public overload below, but it runs inside the
        /// caller's transaction and lets exceptions propagate unwrapped.
        /// </summary>
        internal PartyDataSet SearchPartiesByFileNoAndType(int fileNo, string type, IDbTransaction tran, string partyType)
        {
            Sql.Statements.StoredProcStatement sp =
                new Sql.Statements.StoredProcStatement("usp_ma_cmp_SearchByFileNoAndType");

            sp.Parameters.Add(new Parameter("p_file_no", fileNo));
            sp.Parameters.Add(new Parameter("p_cmp_type", type));
            sp.Parameters.Add(new Parameter("p_cmp_party_ind", partyType));

            PartyDataSet ds = new PartyDataSet();

            IDbCommand cmd = sp.Command;
            cmd.Transaction = tran;
            cmd.Connection = tran.Connection;

            var da = SqlManager.CreateDataAdapter(cmd);
            da.Fill(ds.VMatterParty1);

            return ds;
        }

        public PartyDataSet SearchPartiesByFileNoAndType(int fileNo, string type, string partyType)
        {
            Sql.Statements.StoredProcStatement sp =
                new Sql.Statements.StoredProcStatement("usp_ma_cmp_SearchByFileNoAndType");

            sp.Parameters.Add(new Parameter("p_file_no", fileNo));
            sp.Parameters.Add(new Parameter("p_cmp_type", type));
            sp.Parameters.Add(new Parameter("p_cmp_party_ind", partyType));

            return ExecutePartySearch(sp);
        }

        /// <summary>
        /// Saves all rows in one transaction, so a failure part way rolls back every row already
        /// sent; the returned id is the one described on the internal overload.
        /// </summary>
        public int UpdateParties(PartyDataSet dsMatterParty)
        {
            int new_id = 0;
            IDbConnection conn = SqlManager.CreateConnection();
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();

                new_id = UpdateParties(dsMatterParty, tran);

                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Unable to add/update matter parties", ex);

            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }

            return new_id;
        }

        /// <summary>
        /// Sends each non-deleted row to gsp_ma_cmp_Update in table order and returns the id the
        /// procedure writes back for the last one, or 0 when no row is sent. For rows Added,
        /// Deleted, Modified in that order, the first and third are sent and the third row's id is
        /// returned.
        /// </summary>
        internal int UpdateParties(PartyDataSet dsMatterParty, IDbTransaction trans)
        {
            int new_id = 0;

            foreach (PartyDataSet.VMatterParty1Row dr in dsMatterParty.VMatterParty1.Rows)
            {
                string action = "";

                // Deleted rows are skipped because reading their current column values throws in
                // ADO.NET.
                if (dr.RowState == DataRowState.Deleted)
                    continue;

                // The "M" default is written into the row itself, so the caller's dataset sees the
                // change.
                if (dr.cmp_party_ind == null)
                    dr.cmp_party_ind = "M";

                // Added rows are stamped with the current time before sending, and Modified rows
                // keep their date. Any other state, such as Unchanged, is still sent with an empty
                // action.
                switch (dr.RowState)
                {
                    case DataRowState.Added:
                        dr.cmp_act_date = DateTime.Now;
                        action = "Add";
                        break;

                    case DataRowState.Modified:
                        action = "Modify";
                        break;
                }

                Sql.Statements.StoredProcStatement sp =
                    new Sql.Statements.StoredProcStatement("gsp_ma_cmp_Update");

                sp.Parameters.Add(new Parameter("p_action", action));
                sp.Parameters.Add(new Parameter("p_cmp_act_date", dr.cmp_act_date));
                sp.Parameters.Add(new Parameter("p_cmp_act_usr", dr.cmp_act_usr));
                // InputOutput so the procedure's id comes back on the command; it is read after
                // execution under the "@"-prefixed name and overwritten on each pass.
                sp.Parameters.Add(new Parameter("p_cmp_id", dr.cmp_ID, ParameterDirection.InputOutput));
                sp.Parameters.Add(new Parameter("p_cmp_matter", dr.cmp_matter));
                sp.Parameters.Add(new Parameter("p_cmp_person", dr.cmp_person));
                sp.Parameters.Add(new Parameter("p_cmp_remarks", dr.cmp_remarks));
                sp.Parameters.Add(new Parameter("p_cmp_type", dr.cmp_type));
                sp.Parameters.Add(new Parameter("p_cmp_party_ind", dr.cmp_party_ind));

                IDbCommand cmd = sp.Command;
                cmd.Transaction = trans;
                cmd.Connection = trans.Connection;

                SqlManager.ExecuteNonQuery(cmd);
                new_id = (int)((IDataParameter)cmd.Parameters["@p_cmp_id"]).Value;
            }

            return new_id;
        }

        /// <summary>
        /// Deletes every listed party in one transaction, so a failure rolls back the deletes
        /// already made; SystemException failures are wrapped as a ServiceException.
        /// </summary>
        public void DeleteParty(DeleteDataSet dds)
        {
            IDbConnection conn = SqlManager.CreateConnection();
            IDbTransaction tran = null;

            try
            {
                tran = conn.BeginTransaction();

                DeleteParty(dds, tran);

                tran.Commit();
            }
            catch (System.SystemException ex)
            {
                try
                {
                    tran.Rollback();
                }
                catch { }

                throw new ServiceException("Delete matter party", ex);

            }
            finally
            {
                if (conn.State.Equals(ConnectionState.Open))
                    conn.Close();
            }
        }
        /// <summary>
        /// Makes one delete call per DeleteDataSet row inside the caller's transaction; an empty
        /// set makes no call.
        /// </summary>
        internal void DeleteParty(DeleteDataSet dds, IDbTransaction tran)
        {
            foreach (DeleteDataSet.DeleteRow dr in dds.Delete.Rows)
            {
                Sql.Statements.StoredProcStatement sp =
                    new Sql.Statements.StoredProcStatement("gsp_ma_cmp_Delete");

                sp.Parameters.Add(new Parameter("p_action", "Delete"));

                // An act_date equal to the date parsed from "01/01/01" is sent as DBNull; any
                // other date is passed through as given.
                if (dr.act_date == DateTime.Parse("01/01/01"))
                    sp.Parameters.Add(new Parameter("p_cmp_act_date", DBNull.Value));
                else
                    sp.Parameters.Add(new Parameter("p_cmp_act_date", dr.act_date));

                sp.Parameters.Add(new Parameter("p_cmp_act_usr", dr.act_user));
                sp.Parameters.Add(new Parameter("p_cmp_id", dr.id));

                IDbCommand cmd = sp.Command;
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;

                SqlManager.ExecuteNonQuery(cmd);
            }
        }


        public bool IsEntityPlural(string client)
        {
            using (var connection = SqlManager.CreateConnection())
            {
                return connection.Query<bool>(
                    @"
                        SELECT 1
                        FROM Client JOIN Parameters ON par_type = 'ET' and par_code = cm_type
                        WHERE cm_client_no = @client
                        AND par_details_1 = 'Y'",
                    new { client }
                ).FirstOrDefault();
            }
        }
    }
}
