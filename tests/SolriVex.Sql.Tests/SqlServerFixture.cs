using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using SolriVex.Sql;

/// <summary>
/// Starts the SQL Server stand-in (stubs/SqlServer, copied beside the tests by a ProjectReference) on a free
/// local port over an empty database file, with a copy of its SQL files that tests may add procedures to,
/// and points SqlManager at it through ApplicationService.config beside SolriVex.Sql.dll. Stops it afterwards.
/// Other test projects use it by linking this file and referencing stubs/SqlServer/SqlServer.csproj.
/// </summary>
public sealed class SqlServerFixture : IDisposable
{
    private readonly Process _server;
    private readonly string _work = Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + Guid.NewGuid().ToString("N"));
    private readonly string _config = Path.Combine(Path.GetDirectoryName(typeof(SqlManager).Assembly.Location), "ApplicationService.config");

    public string ConnectionString { get; }

    /// <summary>The stand-in's SQL folder (schema.sql, procedures/, functions/) for this run.</summary>
    public string SqlFolder => Path.Combine(_work, "sql");

    public SqlServerFixture()
    {
        // The build folder (CodeBase): the test runner runs a shadow copy of the DLLs (Location) without sql/.
        var bin = Path.GetDirectoryName(new Uri(typeof(SqlServerFixture).Assembly.CodeBase).LocalPath);
        foreach (var file in Directory.GetFiles(Path.Combine(bin, "sql"), "*.sql", SearchOption.AllDirectories))
        {
            var copy = SqlFolder + file.Substring(Path.Combine(bin, "sql").Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        Directory.CreateDirectory(Path.Combine(SqlFolder, "procedures"));
        Directory.CreateDirectory(Path.Combine(SqlFolder, "functions"));

        var start = new ProcessStartInfo("mono", $"\"{Path.Combine(bin, "SqlServer.exe")}\" 0 \"{Path.Combine(_work, "db.sqlite")}\" \"{SqlFolder}\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        _server = Process.Start(start);
        // "SQL Server stand-in listening on 127.0.0.1,PORT"
        var line = _server.StandardOutput.ReadLine();
        if (line == null)
        {
            throw new InvalidOperationException("The SQL Server stand-in did not start: " + _server.StandardError.ReadToEnd());
        }

        ConnectionString = "Server=" + line.Substring(line.LastIndexOf(' ') + 1) + ";Database=SolriVex;User ID=solrivex;Password=solrivex;Encrypt=false";
        File.WriteAllText(_config, "<ServerRecord><BusinessLayerInfo><Service_Name>SolriVex</Service_Name><Database_Connection>"
            + ConnectionString + "</Database_Connection></BusinessLayerInfo></ServerRecord>");
    }

    /// <summary>Runs SQL with its @parameters on a connection of its own (test data set up beside SqlManager).</summary>
    public void Execute(string sql, params (string Name, object Value)[] parameters)
    {
        using (var conn = new SqlConnection(ConnectionString))
        using (var cmd = new SqlCommand(sql, conn))
        {
            foreach (var p in parameters)
            {
                cmd.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
            }
            conn.Open();
            cmd.ExecuteNonQuery();
        }
    }

    public void Dispose()
    {
        _server.Kill();
        _server.WaitForExit(10000);
        SqlConnection.ClearAllPools();
        File.Delete(_config);
        Directory.Delete(_work, true);
    }
}
