using System;
using System.Collections.Generic;
using System.Data;
using SolriVex.Indexing.Elasticsearch.DataTypes;
using SolriVex.Indexing.SqlTypes;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;

namespace SolriVex.Indexing.Repositories
{
    /// <summary>
    /// Reads the folio changes to index from the database: srvmfrt_rowver_jobdata returns one row per
    /// change with the columns named as <see cref="FolioDocument"/>'s properties and IndexingJobData's
    /// Deleted, DmsServer, DmsAddress, DmsFullTextEnabled and DocumentPath (RowVersion as "0x" hex);
    /// srvmfrt_rowver_remaining returns the count still to index.
    /// </summary>
    internal class IndexingJobRepository : IIndexingJobRepository
    {
        public IEnumerable<IndexingJobData> GetJobData(int maxRecords, ulong nextRowVer)
        {
            var jobs = new List<IndexingJobData>();
            using (var connection = SqlManager.CreateConnection(true))
            {
                var statement = new StoredProcStatement("srvmfrt_rowver_jobdata");
                statement.Parameters.Add(new Parameter("p_max_records", maxRecords));
                statement.Parameters.Add(new Parameter("p_next_row_ver", new SqlRowVersion(nextRowVer).ToString()));
                var command = statement.Command;
                command.Connection = connection;
                using (var reader = SqlManager.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        var document = new FolioDocument
                        {
                            Id = Convert.ToInt32(reader["Id"]),
                            FileNo = Convert.ToInt32(reader["FileNo"]),
                            FileInd = Text(reader, "FileInd"),
                            Author = Text(reader, "Author"),
                            DocTemplate = Text(reader, "DocTemplate"),
                            Precis = Text(reader, "Precis"),
                            ToFrom = Text(reader, "ToFrom"),
                            OverrideFileName = Text(reader, "OverrideFileName"),
                            RegisterType = Text(reader, "RegisterType"),
                            SecurityLevel = Text(reader, "SecurityLevel"),
                            DateOfWriting = reader["DateOfWriting"] is DBNull ? (DateTime?)null : Convert.ToDateTime(reader["DateOfWriting"]),
                            RowVersion = Text(reader, "RowVersion")
                        };
                        jobs.Add(new IndexingJobData
                        {
                            DocumentToIndex = document,
                            Deleted = Convert.ToBoolean(reader["Deleted"]),
                            DmsServer = Text(reader, "DmsServer"),
                            DmsAddress = Text(reader, "DmsAddress"),
                            DmsFullTextEnabled = !(reader["DmsFullTextEnabled"] is DBNull) && Convert.ToBoolean(reader["DmsFullTextEnabled"]),
                            DocumentPath = Text(reader, "DocumentPath"),
                            RowVer = SqlRowVersion.FromHexString(document.RowVersion)
                        });
                    }
                }
            }

            return jobs;
        }

        public int GetJobDataCountRemaining(ulong nextRowVer)
        {
            using (var connection = SqlManager.CreateConnection(true))
            {
                var statement = new StoredProcStatement("srvmfrt_rowver_remaining");
                statement.Parameters.Add(new Parameter("p_next_row_ver", new SqlRowVersion(nextRowVer).ToString()));
                var command = statement.Command;
                command.Connection = connection;
                return Convert.ToInt32(SqlManager.ExecuteScalar(command));
            }
        }

        private static string Text(IDataRecord record, string column)
        {
            return record[column] is DBNull ? null : (string)record[column];
        }
    }
}
