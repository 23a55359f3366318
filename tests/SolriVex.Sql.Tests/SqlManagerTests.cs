using System;
using System.Data;
using System.IO;
using System.Linq;
using SolriVex.Protect;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using Xunit;

public class SqlManagerTests
{
    const string Conn = "Server=127.0.0.1;Database=SolriVexTest;User ID=u;Password=p;Encrypt=false";

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ReadSetupFile_reads_plain_or_encrypted_connection_beside_the_dll(bool encrypted)
    {
        // Encrypted strings are keyed by the upper-cased service name.
        var stored = encrypted ? new ProtectLibrary(ProtectLibrary.Store.File).Encrypt(Conn, "SVC") : Conn;
        var file = Path.Combine(Path.GetDirectoryName(typeof(SqlManager).Assembly.Location), "ApplicationService.config");
        File.WriteAllText(file, "<ServerRecord><BusinessLayerInfo><Service_Name>svc</Service_Name><Database_Connection>" + stored
            + "</Database_Connection><Connection_Time_Out>15</Connection_Time_Out></BusinessLayerInfo></ServerRecord>");

        Assert.Equal(Conn + ";Connect Timeout=15", SqlManager.ReadSetupFile());
    }

    [Fact]
    public void StoredProcStatement_builds_a_stored_procedure_command()
    {
        var statement = new StoredProcStatement("usp_test");
        statement.Parameters.Add(new Parameter("id", null));
        statement.Parameters.Add(new Parameter("amount", 1.5m, DbType.Currency));
        statement.Parameters.Add(new Bind("name", "col_name", DbType.String));

        var command = statement.Command;
        var p = command.Parameters.Cast<IDbDataParameter>().ToArray();
        Assert.Equal(CommandType.StoredProcedure, command.CommandType);
        Assert.Equal("usp_test", command.CommandText);
        Assert.Equal(new[] { "@id", "@amount", "@name" }, p.Select(x => x.ParameterName));
        Assert.Equal(DBNull.Value, p[0].Value);
        Assert.Equal(4, p[1].Scale);
        Assert.Equal("col_name", p[2].SourceColumn);
    }
}
