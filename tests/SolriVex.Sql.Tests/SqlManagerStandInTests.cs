using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using Xunit;

// SqlManagerTests writes ApplicationService.config too: the classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>SqlManager against the SQL Server stand-in (stubs/SqlServer).</summary>
public class SqlManagerStandInTests : IClassFixture<SqlServerFixture>
{
    private const string Insert = "insert into Parameters (Par_Type, Par_Code, Par_Acct1, Par_Num2) values (@type, @code, @acct1, @num2)";
    private readonly SqlServerFixture _server;

    public SqlManagerStandInTests(SqlServerFixture server)
    {
        _server = server;
        // Timeouts that the first connection reads (EXEC usp_sys_par_SearchByParType 'TO'): of two rows
        // with the same search text, the higher Par_Code wins.
        _server.Execute("delete from Parameters where Par_Type = 'TO'");
        _server.Execute(Insert, ("@type", "TO"), ("@code", "001"), ("@acct1", "usp_sys_par_SearchByParTypeAndCode"), ("@num2", 50));
        _server.Execute(Insert, ("@type", "TO"), ("@code", "002"), ("@acct1", "usp_sys_par_SearchByParTypeAndCode"), ("@num2", 77));
    }

    private static IDbCommand Search(string type, string code, IDbConnection conn, IDbTransaction tran = null)
    {
        var sp = new StoredProcStatement("usp_sys_par_SearchByParTypeAndCode");
        sp.Parameters.Add(new Parameter("p_par_type", type));
        sp.Parameters.Add(new Parameter("p_par_code", code));
        sp.Parameters.Add(new Parameter("p_exact", "Y"));
        var cmd = sp.Command;
        cmd.Connection = conn;
        cmd.Transaction = tran;
        return cmd;
    }

    [Fact]
    public void First_connection_reads_the_procedure_timeouts()
    {
        using (var conn = SqlManager.CreateConnection())
        {
            Assert.Equal(ConnectionState.Open, conn.State);
            var matching = Search("TO", "001", conn);
            SqlManager.ExecuteReader(matching).Dispose();
            var sp = new StoredProcStatement("usp_sys_par_SearchByParType");
            sp.Parameters.Add(new Parameter("p_par_type", "TO"));
            var other = sp.Command;
            other.Connection = conn;
            SqlManager.ExecuteScalar(other);

            Assert.Equal(77, matching.CommandTimeout);
            Assert.Equal(SqlManager.CommandTimeoutStandard, other.CommandTimeout);
        }
    }

    [Fact]
    public void StoredProcStatement_fills_a_DataTable()
    {
        var sp = new StoredProcStatement("usp_sys_par_SearchByParType");
        sp.Parameters.Add(new Parameter("p_par_type", "TO"));
        sp.Parameters.Add(new Parameter("p_order", "DESC"));
        sp.Parameters.Add(new Parameter("p_par_visible", "%"));
        var table = new DataTable();
        using (var conn = SqlManager.CreateConnection())
        {
            var cmd = sp.Command;
            cmd.Connection = conn;
            SqlManager.CreateDataAdapter(cmd).Fill(table);
        }

        Assert.Equal(new[] { "002", "001" }, table.AsEnumerable().Select(r => r.Field<string>("Par_Code")));
        Assert.Equal(77, table.Rows[0].Field<int>("Par_Num2"));
    }

    [Fact]
    public void Output_parameters_and_return_value_come_back()
    {
        File.WriteAllText(Path.Combine(_server.SqlFolder, "procedures", "usp_test_count_type.sql"),
            "-- @p_par_type varchar\n-- @w_count int OUTPUT\n-- @w_last varchar OUTPUT\n"
            + "SELECT count(*) AS \"@w_count\", max(Par_Code) AS \"@w_last\", 3 AS \"@return\" FROM Parameters WHERE Par_Type = @p_par_type;");
        var sp = new StoredProcStatement("usp_test_count_type");
        sp.Parameters.Add(new Parameter("p_par_type", "TO"));
        sp.Parameters.Add(new Parameter("w_count", 0, ParameterDirection.Output, DbType.Int32));
        sp.Parameters.Add(new Parameter("w_last", null, ParameterDirection.Output, DbType.String, 10));
        sp.Parameters.Add(new Parameter("return", 0, ParameterDirection.ReturnValue, DbType.Int32));
        using (var conn = SqlManager.CreateConnection())
        {
            var cmd = sp.Command;
            cmd.Connection = conn;
            SqlManager.ExecuteNonQuery(cmd);

            Assert.Equal(2, ((IDataParameter)cmd.Parameters["@w_count"]).Value);
            Assert.Equal("002", ((IDataParameter)cmd.Parameters["@w_last"]).Value);
            Assert.Equal(3, ((IDataParameter)cmd.Parameters["@return"]).Value);
        }
    }

    [Fact]
    public void Rolled_back_transaction_leaves_no_rows()
    {
        using (var conn = SqlManager.CreateConnection())
        {
            var tran = conn.BeginTransaction();
            var insert = SqlManager.CreateDBCommand();
            insert.CommandText = Insert;
            insert.Parameters.AddWithValue("@type", "ZZ");
            insert.Parameters.AddWithValue("@code", "ROLLBACK");
            insert.Parameters.AddWithValue("@acct1", DBNull.Value);
            insert.Parameters.AddWithValue("@num2", 1);
            insert.Connection = conn;
            insert.Transaction = tran;
            Assert.Equal(1, SqlManager.ExecuteNonQuery(insert));
            Assert.NotNull(SqlManager.ExecuteScalar(Search("ZZ", "ROLLBACK", conn, tran)));

            tran.Rollback();
            Assert.Null(SqlManager.ExecuteScalar(Search("ZZ", "ROLLBACK", conn)));
        }
    }

    [Fact]
    public void Unknown_procedure_raises_SqlException_2812()
    {
        using (var conn = SqlManager.CreateConnection())
        {
            var cmd = new StoredProcStatement("usp_no_such_procedure").Command;
            cmd.Connection = conn;

            var e = Assert.Throws<SqlException>(() => SqlManager.ExecuteNonQuery(cmd));
            Assert.Equal(2812, e.Number);
            Assert.Equal("Could not find stored procedure 'usp_no_such_procedure'.", e.Errors[0].Message);
        }
    }
}
