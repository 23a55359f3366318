// SQL Server stand-in (not SQL Server): the SQLite database file and the SQL files beside the program that
// stand for the database's tables (sql/schema.sql), stored procedures (sql/procedures/NAME.sql) and
// functions (sql/functions/NAME.sql). The file convention is described at the top of README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
  internal sealed class RoutineParam
  {
    public string Name;      // with its @
    public string Default;   // SQL expression, or null when the caller must pass it
    public bool IsOutput;
  }

  /// <summary>A stored procedure or function file: its @parameters (header comment lines) and its SQL body.</summary>
  internal sealed class Routine
  {
    // "-- @name [type] [= default] [OUTPUT]"
    private static readonly Regex ParamLine = new Regex(@"^--\s*(@\w+)[^=]*?(?:=\s*(.*?))?\s*(\bOUT(?:PUT)?)?\s*$", RegexOptions.IgnoreCase);

    public string Name;
    public bool IsFunction;
    public readonly List<RoutineParam> Params = new List<RoutineParam>();
    public string Body;

    public Routine(string path, bool isFunction)
    {
      Name = Path.GetFileNameWithoutExtension(path);
      IsFunction = isFunction;
      Body = File.ReadAllText(path);
      foreach (var line in Body.Split('\n').Select(l => l.Trim()).TakeWhile(l => l.StartsWith("--") || l.Length == 0))
      {
        var m = ParamLine.Match(line);
        if (m.Success)
        {
          Params.Add(new RoutineParam
          {
            Name = m.Groups[1].Value,
            Default = m.Groups[2].Success && m.Groups[2].Value.Length > 0 ? m.Groups[2].Value : null,
            IsOutput = m.Groups[3].Success,
          });
        }
      }
    }

    // As SQL Server compares names, trailing blanks aside ("@p_id " finds @p_id).
    public RoutineParam Find(string name) =>
      Params.FirstOrDefault(p => string.Equals(p.Name, (name.StartsWith("@") ? name : "@" + name).TrimEnd(), StringComparison.OrdinalIgnoreCase));
  }

  internal sealed class Database
  {
    public readonly string FilePath;
    public readonly string SqlFolder;

    /// <summary>
    /// The one SQLite connection that every session runs on, one request at a time (lock Gate): SQLite lets one
    /// connection write at a time, while SQL Server lets independent transactions of several connections run
    /// side by side. Each session's transaction is a savepoint of one SQLite transaction, which commits when the
    /// last open session transaction ends (see Runner.TransactionRequest).
    /// </summary>
    public readonly object Gate = new object();
    public readonly List<string> OpenTransactions = new List<string>();
    private SqliteConnection _shared;

    public Database(string filePath, string sqlFolder)
    {
      Functions.Register();
      FilePath = filePath;
      SqlFolder = sqlFolder;
    }

    public SqliteConnection Shared => _shared ?? (_shared = Open());

    public SqliteConnection Open()
    {
      var conn = new SqliteConnection("Data Source=" + FilePath + ";Version=3");
      conn.Open();
      Execute(conn, "PRAGMA busy_timeout = 30000; PRAGMA foreign_keys = ON;");
      return conn;
    }

    /// <summary>Creates the tables of sql/schema.sql (written with IF NOT EXISTS, so data already in the file stays).</summary>
    public void CreateSchema()
    {
      using (var conn = Open())
      {
        Execute(conn, "PRAGMA journal_mode = WAL;");
        Execute(conn, File.ReadAllText(Path.Combine(SqlFolder, "schema.sql")));
      }
    }

    public static void Execute(SqliteConnection conn, string sql)
    {
      using (var cmd = conn.CreateCommand())
      {
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>The procedure or function file of that name (without schema prefix), or null.</summary>
    public Routine FindRoutine(string name)
    {
      return Routines().FirstOrDefault(r => string.Equals(r.Key, name, StringComparison.OrdinalIgnoreCase)).Value?.Invoke();
    }

    public IEnumerable<Routine> AllRoutines() => Routines().Select(r => r.Value());

    private IEnumerable<KeyValuePair<string, Func<Routine>>> Routines()
    {
      foreach (var kind in new[] { "procedures", "functions" })
      {
        var folder = Path.Combine(SqlFolder, kind);
        if (!Directory.Exists(folder)) continue;
        foreach (var path in Directory.GetFiles(folder, "*.sql").OrderBy(p => p, StringComparer.Ordinal))
        {
          var file = path;
          yield return new KeyValuePair<string, Func<Routine>>(Path.GetFileNameWithoutExtension(file), () => new Routine(file, kind == "functions"));
        }
      }
    }
  }
}
