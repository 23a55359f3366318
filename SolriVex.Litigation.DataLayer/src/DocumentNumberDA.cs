/*
 * Reads, generates and deletes document numbers for a matter through stored procedures, and every
 * method creates its own connection and closes it in a finally block through
 * DataHelper.CloseConnection. The two data set readers fill the DocsNos table of a new
 * DocNoDataSet through a data adapter built on the stored procedure's command, while the range
 * reader streams rows through a data reader and keeps only one column as strings. Generation and
 * range deletion run server procedures without returning data, and only deletion runs inside an
 * explicit transaction that is committed or rolled back. Caught exceptions are rethrown as
 * ServiceException with the original as the inner exception.
 */
using System;
using System.Collections.Generic;

using SolriVex.Litigation.DataSets;
using SolriVex.Sql;
using SolriVex.PracticeManagement.ApplicationService.Exception;

using IDbCommand = System.Data.IDbCommand;
using System.Data.Common;
using System.Data;
using IDbConnection = System.Data.IDbConnection;

namespace SolriVex.Litigation.DataLayer
{
    /// <summary>
    /// Provides data io related to document numbers
    /// </summary>
    public sealed class DocumentNumberDA : MarshalByRefObject, IDocumentNumberDA
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DocumentNumberDA"/> class.
        /// </summary>
        public DocumentNumberDA()
        {
        }

        /// <summary>
        /// Gets a data set containing the document numbers for a matter.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <returns>A data set containing document numbers</returns>
        public DocNoDataSet GetDocumentNumbers(int matterNumber)
        {
            // The connection is created outside the try block so that the finally block can close
            // it even when Open or a later step fails.
            IDbConnection connection = SqlManager.CreateConnection(false);
            try
            {
                connection.Open();

                var dataValues = new DocNoDataSet();
                // The command is bound to the connection opened just above, so the adapter runs it
                // on that connection.
                var storedProcedure = new StoredProcedure("usp_ls_vd_GetDocumentNumbers", connection);
                storedProcedure.AddParameter("p_vd_matter", matterNumber);
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(storedProcedure.Command);
                adapter.Fill(dataValues.DocsNos);
                // A filled data set keeps its rows without the connection, so closing the
                // connection in the finally block after this return leaves the returned rows
                // intact.
                return dataValues;
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to retrieve document numbers", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Gets a data set containing the document number for the document.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="docNo">The document number.</param>
        /// <returns>A data set containing the document number</returns>
        public DocNoDataSet GetDocNumber(int matterNumber, string docNo)
        {
            IDbConnection connection = SqlManager.CreateConnection(false);
            try
            {
                connection.Open();

                var dataValues = new DocNoDataSet();
                var storedProcedure = new StoredProcedure("usp_ls_vd_GetDocumentNumber", connection);
                storedProcedure.AddParameter("p_vd_matter", matterNumber);
                storedProcedure.AddParameter("p_vd_no", docNo);
                DbDataAdapter adapter = SqlManager.CreateDataAdapter(storedProcedure.Command);
                // An unknown number leaves DocsNos empty rather than raising an error, because
                // Fill adds only the rows the procedure returns.
                adapter.Fill(dataValues.DocsNos);
                return dataValues;
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to retrieve document number", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Gets the document numbers that meet the criteria.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <returns>A list of document numbers</returns>
        public string[] GetDocumentNumbers(int matterNumber, string from, string to)
        {
            // Results are gathered in a list so that the array is built after the connection has
            // been closed.
            var docNos = new List<string>();
            IDbConnection connection = SqlManager.CreateConnection(false);
            try
            {
                connection.Open();

                var storedProcedure = new StoredProcedure("usp_ls_vd_GetDocumentRange", connection);
                storedProcedure.AddParameter("p_vd_matter", matterNumber);
                storedProcedure.AddParameter("p_from", from);
                storedProcedure.AddParameter("p_to", to);
                IDataReader reader = storedProcedure.ExecuteReader();
                while (reader.Read())
                {
                    // Ordinal 1 is the second column of each row, so only that column's value is
                    // returned and any other columns the procedure yields are ignored.
                    docNos.Add(reader.GetString(1));
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                throw new ServiceException("Unable to retrieve document numbers", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }

            // When no rows fall in the range, the result is an empty array, not null.
            return docNos.ToArray();
        }

        /// <summary>
        /// Generates document numbers.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="number">The number.</param>
        /// <param name="startPos">The start pos.</param>
        /// <param name="length">The length.</param>
        /// <param name="numberStart">The number start.</param>
        /// <param name="numberInc">The number inc.</param>
        /// <param name="numberLast">The number last.</param>
        public void GenerateDocumentNumbers(int matterNumber, string number, int startPos, int length, int numberStart,
                                            int numberInc, int numberLast)
        {
            IDbConnection connection = SqlManager.CreateConnection(false);
            try
            {
                connection.Open();

                // The seven arguments are passed to the procedure unchanged, and any checks on
                // position, length or the numbering sequence are left to the server.
                var command = new StoredProcedure("srvls_lsgdn", connection);
                command.AddParameter("w_matter_no", matterNumber);
                command.AddParameter("w_number", number);
                command.AddParameter("w_st_position", startPos);
                command.AddParameter("w_length", length);
                command.AddParameter("w_num_start", numberStart);
                command.AddParameter("w_num_inc", numberInc);
                command.AddParameter("w_num_last", numberLast);
                command.ExecuteNonQuery();
            }
            catch (SystemException ex)
            {
                throw new ServiceException("Unable to generate document numbers", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Deletes the document numbers.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        public void DeleteDocNumbers(int matterNumber, string from, string to)
        {
            IDbConnection connection = SqlManager.CreateConnection(false);
            IDbTransaction transaction = null;
            try
            {
                connection.Open();
                transaction = connection.BeginTransaction();

                // The procedure is built without a connection, so the steps below attach the
                // transaction's connection and the transaction itself to the underlying command
                // before it runs.
                var command = new StoredProcedure("srvls_lsddn");
                command.AddParameter("w_matter_no", matterNumber);
                command.AddParameter("w_docf", from);
                command.AddParameter("w_doct", to);
                IDbCommand dbCommand = command.Command;
                dbCommand.Connection = transaction.Connection;
                dbCommand.Transaction = transaction;
                SqlManager.ExecuteNonQuery(dbCommand);

                // The commit is reached only when execution succeeds, so a failed delete leaves no
                // partial range committed.
                transaction.Commit();
            }
            catch (SystemException ex)
            {
                // The rollback is wrapped in its own try with an empty catch so that a rollback
                // failure does not replace the original error. This also covers a null transaction
                // when Open or BeginTransaction threw, in which case the resulting exception is
                // swallowed.
                try
                {
                    transaction.Rollback();
                }
                catch
                {
                }
                // The wrapped exception keeps the original failure from the delete or commit as
                // its inner exception.
                throw new ServiceException("Unable to delete document number range.", ex);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }
        }
    }
}
