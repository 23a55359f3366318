// SQL Server stand-in (not SQL Server): runs one session's requests against SQLite - text batches (with a
// minimal T-SQL to SQLite translation and EXEC), procedure and function calls, transactions - and writes
// the answers as TDS tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
  internal sealed class Runner : IDisposable
  {
    private const RegexOptions I = RegexOptions.IgnoreCase;
    private static readonly Regex Exec = new Regex(@"^EXEC(?:UTE)?\s+((?:\[?\w+\]?\.)?\[?\w+\]?)\s*(.*)$", I | RegexOptions.Singleline);
    private static readonly Regex SchemaCall = new Regex(@"\[?dbo\]?\.\[?(\w+)\]?\s*\(", I);
    private static readonly Regex Variable = new Regex(@"(?<![@\w])@\w+");
    private static readonly Regex RowCount = new Regex(@"^SET\s+ROWCOUNT\s+(\d+)\s+(SELECT\b.*)$", I | RegexOptions.Singleline);
    private static readonly Regex Top = new Regex(@"^SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?", I);
    private static readonly KeyValuePair<Regex, string>[] Translations =
    {
      Pair(@"(?<![\w'])N'", "'"),
      Pair(@"\[dbo\]\.|\bdbo\.", ""),
      Pair(@"\bWITH\s*\(\s*NOLOCK\s*\)|\(\s*NOLOCK\s*\)", ""),
      Pair(@"\bISNULL\s*\(", "ifnull("),
      Pair(@"\bLEN\s*\(", "length("),
      Pair(@"\bGETDATE\s*\(\s*\)", "datetime('now', 'localtime')"),
      Pair(@"\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY", "last_insert_rowid()"),
      Pair(@"\binformation_schema\.parameters\b", "temp.information_schema_parameters"),
      Pair(@"\bRIGHT\s*\(", "sqlserver_right("),
      // + beside a string literal joins strings, as in T-SQL ('000' + x, @x + '-%').
      Pair(@"(?<![\w'])('(?:[^']|'')*')\s*\+", "$1 ||"),
      Pair(@"\+\s*('(?:[^']|'')*')(?![\w'])", "|| $1"),
    };

    private readonly Database _db;
    private readonly SqliteConnection _conn;
    private readonly TokenWriter _out;
    private static int _sessions;
    private readonly string _savepoint = "t" + Interlocked.Increment(ref _sessions);
    private long _transaction;

    public Runner(Database db, TokenWriter output)
    {
      _db = db;
      _out = output;
      _conn = db.Shared;
    }

    /// <summary>A session that goes away rolls back the transaction it left open.</summary>
    public void Dispose()
    {
      lock (_db.Gate) Reset();
    }

    private static KeyValuePair<Regex, string> Pair(string pattern, string replacement) =>
      new KeyValuePair<Regex, string>(new Regex(pattern, I), replacement);

    /// <summary>A text batch (SQL batch request, or sp_executesql with its parameters as variables).</summary>
    public void Batch(string sql, Dictionary<string, object> vars, byte doneToken)
    {
      foreach (var piece in Split(sql))
      {
        var statement = piece.Trim();
        // "SET ROWCOUNT n SELECT ..." in one statement: the SELECT with at most n rows (0: all).
        var rowCount = RowCount.Match(statement);
        if (rowCount.Success)
        {
          statement = rowCount.Groups[2].Value + " LIMIT " + (rowCount.Groups[1].Value == "0" ? "-1" : rowCount.Groups[1].Value);
        }

        var exec = Exec.Match(statement);
        if (exec.Success)
        {
          var args = SplitTopLevel(exec.Groups[2].Value).Select(a => ExecArg(a, vars)).ToList();
          Call(exec.Groups[1].Value, args, false);
        }
        else if (!Regex.IsMatch(statement, @"^SET\s+(?!@)", I))
        {
          Statement(Translate(Expand(statement)), vars, doneToken);
        }
      }
    }

    /// <summary>EXEC or RPC of a procedure file (result sets, return status, output parameters) or of a function file (its value).</summary>
    public void Call(string name, List<RpcParam> args, bool rpc)
    {
      var routine = _db.FindRoutine(Regex.Replace(name, @"^(\[?\w+\]?\.)|[\[\]]", ""));
      if (routine == null)
      {
        throw new SqlError(2812, $"Could not find stored procedure '{name}'.", 62);
      }

      try
      {
        var vars = Bind(routine, args);
        if (routine.IsFunction)
        {
          var rows = Query(Expand(routine.Body), vars, out var columns);
          var value = rows.Count > 0 ? rows[0][0] : null;
          _out.ReturnValue(0, "", 2, columns.Count > 0 ? columns[0] : new Column("", SqlType.NVarChar), value);
        }
        else
        {
          foreach (var statement in Split(routine.Body))
          {
            Statement(Expand(statement), vars, TokenWriter.DONEINPROC);
          }

          _out.ReturnStatus(vars.TryGetValue("@return", out var status) && status != null ? Convert.ToInt32(status, CultureInfo.InvariantCulture) : 0);
          for (int i = 0; i < args.Count; i++)
          {
            if (args[i].IsOutput && rpc)
            {
              var param = args[i].Name.Length > 0 ? routine.Find(args[i].Name) : routine.Params[i];
              _out.ReturnValue((ushort)i, args[i].Name, 1, args[i].Type, vars[param.Name]);
            }
          }
        }
      }
      catch (SqlError e)
      {
        e.Procedure = routine.Name;
        throw;
      }

      if (!rpc)
      {
        _out.Done(TokenWriter.DONEPROC, TokenWriter.DoneMore, 0, 0);
      }
    }

    /// <summary>Matches the call's arguments to the file's @parameters as SQL Server does (errors 8144, 8145, 8162, 201).</summary>
    private Dictionary<string, object> Bind(Routine routine, List<RpcParam> args)
    {
      var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
      for (int i = 0; i < args.Count; i++)
      {
        RoutineParam param;
        if (args[i].Name.Length == 0)
        {
          if (i >= routine.Params.Count)
            throw new SqlError(8144, $"Procedure or function {routine.Name} has too many arguments specified.");
          param = routine.Params[i];
        }
        else
        {
          param = routine.Find(args[i].Name)
            ?? throw new SqlError(8145, $"{args[i].Name} is not a parameter for procedure {routine.Name}.");
        }

        if (args[i].IsOutput && !param.IsOutput)
          throw new SqlError(8162, $"The formal parameter \"{param.Name}\" was not declared as an OUTPUT parameter, but the actual parameter passed in requested output.");
        vars[param.Name] = args[i].Value;
      }

      foreach (var param in routine.Params.Where(p => !vars.ContainsKey(p.Name)))
      {
        if (param.Default == null)
          throw new SqlError(201, $"Procedure or function '{routine.Name}' expects parameter '{param.Name}', which was not supplied.");
        vars[param.Name] = Scalar("SELECT " + param.Default, vars);
      }

      return vars;
    }

    /// <summary>
    /// Runs one SQLite statement: a result set, a row count, or - when every column is named @something -
    /// assignments to variables (@return is the return status, @error raises error 50000).
    /// </summary>
    private void Statement(string sql, Dictionary<string, object> vars, byte doneToken)
    {
      if (Regex.Replace(sql, @"--[^\n]*|/\*.*?\*/|\s", "", RegexOptions.Singleline).Length == 0) return;
      if (sql.IndexOf("information_schema_parameters", StringComparison.OrdinalIgnoreCase) >= 0) FillParameterCatalog();

      var rows = Query(sql, vars, out var columns, out var changes);
      if (columns.Count == 0)
      {
        _out.Done(doneToken, (ushort)(TokenWriter.DoneMore | (changes >= 0 ? TokenWriter.DoneCount : 0)), 0, Math.Max(changes, 0));
      }
      else if (columns.All(c => c.Name.StartsWith("@")))
      {
        if (rows.Count == 0) return;
        for (int i = 0; i < columns.Count; i++)
        {
          if (columns[i].Name.Equals("@error", StringComparison.OrdinalIgnoreCase) && rows[0][i] != null)
            throw new SqlError(50000, Convert.ToString(rows[0][i], CultureInfo.InvariantCulture));
          vars[columns[i].Name] = rows[0][i];
        }
      }
      else
      {
        _out.ResultSet(columns, rows);
        _out.Done(doneToken, TokenWriter.DoneMore | TokenWriter.DoneCount, 0xC1, rows.Count);
      }
    }

    private List<object[]> Query(string sql, Dictionary<string, object> vars, out List<Column> columns) =>
      Query(sql, vars, out columns, out _);

    private List<object[]> Query(string sql, Dictionary<string, object> vars, out List<Column> columns, out int changes)
    {
      var rows = new List<object[]>();
      columns = new List<Column>();
      try
      {
        using (var cmd = _conn.CreateCommand())
        {
          cmd.CommandText = sql;
          foreach (var name in Variable.Matches(Code(sql)).Cast<Match>().Select(m => m.Value).Distinct(StringComparer.OrdinalIgnoreCase))
          {
            if (!vars.TryGetValue(name, out var value))
              throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
            cmd.Parameters.AddWithValue(name, ToSqlite(value));
          }

          using (var reader = cmd.ExecuteReader())
          {
            changes = reader.FieldCount == 0 ? reader.RecordsAffected : -1;
            while (reader.Read())
            {
              var row = new object[reader.FieldCount];
              for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
              rows.Add(row);
            }

            for (int i = 0; i < reader.FieldCount; i++)
            {
              // An unnamed expression column is named by its text in SQLite, but has no name in SQL Server (and
              // a TDS column name is at most 128 characters).
              var name = reader.GetName(i);
              columns.Add(Describe(name.Length > 128 ? "" : name, reader.GetDataTypeName(i), rows.Select(r => r[i])));
            }
          }
        }
      }
      catch (SqliteException e)
      {
        throw Translate(e);
      }

      return rows;
    }

    private object Scalar(string sql, Dictionary<string, object> vars)
    {
      var rows = Query(Translate(sql), vars, out _);
      return rows.Count > 0 ? rows[0][0] : null;
    }

    /// <summary>The TDS type of a result column: from its declared SQLite type, else from its values.</summary>
    private static Column Describe(string name, string declared, IEnumerable<object> values)
    {
      var d = (declared ?? "").ToLowerInvariant();
      var scale = Regex.Match(d, @"\(\s*\d+\s*,\s*(\d+)\s*\)");
      var first = values.FirstOrDefault(v => v != null);
      SqlType type =
        d.Contains("uniqueidentifier") || d.Contains("guid") ? SqlType.Guid :
        d.Contains("bigint") ? SqlType.BigInt :
        d.Contains("smallint") ? SqlType.SmallInt :
        d.Contains("tinyint") ? SqlType.TinyInt :
        d.Contains("int") ? SqlType.Int :
        d.Contains("bit") || d.Contains("bool") ? SqlType.Bit :
        d.Contains("money") ? SqlType.Money :
        d.Contains("dec") || d.Contains("numeric") ? SqlType.Decimal :
        d.Contains("real") ? SqlType.Real :
        d.Contains("float") || d.Contains("double") ? SqlType.Float :
        d.Contains("date") || d.Contains("time") ? SqlType.DateTime :
        d.Contains("char") || d.Contains("text") || d.Contains("xml") ? SqlType.NVarChar :
        d.Contains("binary") || d.Contains("blob") || d.Contains("image") ? SqlType.VarBinaryMax :
        first is long && values.Any(v => v is double) ? SqlType.Float :
        first is long ? (values.All(v => !(v is long l) || l >= int.MinValue && l <= int.MaxValue) ? SqlType.Int : SqlType.BigInt) :
        first is int || first is short || first is byte ? SqlType.Int :
        first is double || first is float ? SqlType.Float :
        first is decimal ? SqlType.Decimal :
        first is DateTime ? SqlType.DateTime :
        first is bool ? SqlType.Bit :
        first is Guid ? SqlType.Guid :
        first is byte[] ? SqlType.VarBinaryMax :
        SqlType.NVarChar;
      if (type == SqlType.NVarChar && (d.Contains("max") || values.Any(v => v != null && Convert.ToString(v, CultureInfo.InvariantCulture).Length > 4000)))
      {
        type = SqlType.NVarCharMax;
      }

      return new Column(name, type, scale.Success ? byte.Parse(scale.Groups[1].Value) : (byte)4);
    }

    /// <summary>Values as SQLite stores them: dates as text 'yyyy-MM-dd HH:mm:ss.fff', flags as 1/0, decimals as reals.</summary>
    private static object ToSqlite(object v)
    {
      switch (v)
      {
        case null: return DBNull.Value;
        case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        case bool b: return b ? 1L : 0L;
        case decimal m: return (double)m;
        case Guid g: return g.ToString().ToUpperInvariant();
        default: return v;
      }
    }

    private static SqlError Translate(SqliteException e)
    {
      var message = e.Message.Split('\n').Last().Trim();
      var m = Regex.Match(message, @"^no such (table|column): (.*)$");
      return
        message.StartsWith("UNIQUE constraint failed") ? new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key ({message}).") :
        message.StartsWith("NOT NULL constraint failed") ? new SqlError(515, $"Cannot insert the value NULL into column ({message}).") :
        message.StartsWith("FOREIGN KEY constraint failed") ? new SqlError(547, "The statement conflicted with a FOREIGN KEY constraint.") :
        m.Success && m.Groups[1].Value == "table" ? new SqlError(208, $"Invalid object name '{m.Groups[2].Value}'.") :
        m.Success ? new SqlError(207, $"Invalid column name '{m.Groups[2].Value}'.") :
        message.Contains("syntax error") ? new SqlError(102, "Incorrect syntax: " + message) :
        new SqlError(0, "SQLite: " + message);
    }

    /// <summary>The minimal T-SQL to SQLite translation of text batches (see README.md).</summary>
    private static string Translate(string sql)
    {
      foreach (var t in Translations) sql = t.Key.Replace(sql, t.Value);
      var top = Top.Match(sql);
      return top.Success ? "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value : sql;
    }

    /// <summary>An EXEC argument: [@name =] value [OUTPUT], the value a literal or a variable, evaluated by SQLite.</summary>
    private RpcParam ExecArg(string text, Dictionary<string, object> vars)
    {
      var m = Regex.Match(text.Trim(), @"^(?:(@\w+)\s*=\s*)?(.*?)(\s+OUT(?:PUT)?)?$", I | RegexOptions.Singleline);
      var value = Scalar("SELECT " + m.Groups[2].Value, vars);
      return new RpcParam { Name = m.Groups[1].Value, Value = value, Type = new Column(m.Groups[1].Value, SqlType.NVarChar) };
    }

    /// <summary>Replaces dbo.NAME(args) of a function file by (its SELECT with @parameters replaced by the arguments).</summary>
    private string Expand(string sql)
    {
      for (int start = 0, count = 0; count < 100; count++)
      {
        var m = SchemaCall.Match(sql, start);
        if (!m.Success) break;
        var fn = _db.FindRoutine(m.Groups[1].Value);
        int open = m.Index + m.Length - 1, close = Close(sql, open);
        if (fn == null || !fn.IsFunction || close < 0)
        {
          start = m.Index + m.Length;
          continue;
        }

        var args = SplitTopLevel(sql.Substring(open + 1, close - open - 1));
        var body = Variable.Replace(fn.Body.Trim().TrimEnd(';'), v =>
        {
          int index = fn.Params.FindIndex(p => p.Name.Equals(v.Value, StringComparison.OrdinalIgnoreCase));
          return index < 0 ? v.Value : "(" + (index < args.Count ? args[index] : fn.Params[index].Default ?? "NULL") + ")";
        });
        sql = sql.Substring(0, m.Index) + "(" + body + "\n)" + sql.Substring(close + 1);
        start = m.Index;
      }

      return sql;
    }

    /// <summary>information_schema.parameters, as SQL Server lists the @parameters of procedures and functions.</summary>
    private void FillParameterCatalog()
    {
      Database.Execute(_conn, "CREATE TEMP TABLE IF NOT EXISTS information_schema_parameters (specific_name nvarchar, parameter_name nvarchar, ordinal_position int, parameter_mode nvarchar); DELETE FROM temp.information_schema_parameters;");
      foreach (var routine in _db.AllRoutines())
      {
        for (int i = 0; i < routine.Params.Count; i++)
        {
          using (var cmd = _conn.CreateCommand())
          {
            cmd.CommandText = "INSERT INTO temp.information_schema_parameters VALUES (@name, @param, @position, @mode)";
            cmd.Parameters.AddWithValue("@name", routine.Name);
            cmd.Parameters.AddWithValue("@param", routine.Params[i].Name);
            cmd.Parameters.AddWithValue("@position", i + 1);
            cmd.Parameters.AddWithValue("@mode", routine.Params[i].IsOutput ? "INOUT" : "IN");
            cmd.ExecuteNonQuery();
          }
        }
      }
    }

    /// <summary>
    /// Transaction manager requests (SqlTransaction): begin, commit, rollback, savepoints. The session's transaction
    /// is a savepoint of the shared SQLite transaction, which opens with the first session transaction and commits
    /// when the last one ends. A rollback undoes what was written after the session began, by any session.
    /// </summary>
    public void TransactionRequest(ushort type, string name)
    {
      var descriptor = BitConverter.GetBytes(_transaction);
      try
      {
        switch (type)
        {
          case 5:
            if (_db.OpenTransactions.Count == 0) Database.Execute(_conn, "BEGIN IMMEDIATE");
            Database.Execute(_conn, "SAVEPOINT " + _savepoint);
            _db.OpenTransactions.Add(_savepoint);
            _transaction++;
            _out.EnvChange(8, BitConverter.GetBytes(_transaction), new byte[0]);
            break;
          case 7:
            End(false);
            _out.EnvChange(9, new byte[0], descriptor);
            break;
          case 8 when name.Length > 0:
            Database.Execute(_conn, "ROLLBACK TO \"" + _savepoint + "_" + name.Replace("\"", "\"\"") + "\"");
            break;
          case 8:
            End(true);
            _out.EnvChange(10, new byte[0], descriptor);
            break;
          case 9:
            Database.Execute(_conn, "SAVEPOINT \"" + _savepoint + "_" + name.Replace("\"", "\"\"") + "\"");
            break;
          default:
            throw new SqlError(0, $"The stand-in does not take transaction manager request {type}.");
        }
      }
      catch (SqliteException e)
      {
        throw Translate(e);
      }

      _out.Done(TokenWriter.DONE, 0, 0, 0);
    }

    /// <summary>Ends the session's transaction; the shared SQLite transaction commits once no session's is open.</summary>
    private void End(bool rollback)
    {
      if (!_db.OpenTransactions.Remove(_savepoint))
      {
        throw rollback ? new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.")
          : new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
      }

      try
      {
        if (rollback) Database.Execute(_conn, "ROLLBACK TO " + _savepoint);
        Database.Execute(_conn, "RELEASE " + _savepoint);
      }
      catch (SqliteException)
      {
        // an earlier session's savepoint, released or rolled back, took this later one with it
      }

      if (_db.OpenTransactions.Count == 0) Database.Execute(_conn, "COMMIT");
    }

    /// <summary>Rolls back what a pooled connection left open when the client resets it.</summary>
    public void Reset()
    {
      if (_db.OpenTransactions.Contains(_savepoint)) End(true);
    }

    /// <summary>Splits SQL at the semicolons that are outside quotes, brackets and comments.</summary>
    private static List<string> Split(string sql)
    {
      var parts = new List<string>();
      int begin = 0;
      for (int i = 0; i < sql.Length; i++)
      {
        i = SkipQuoted(sql, i);
        if (i < sql.Length && sql[i] == ';')
        {
          parts.Add(sql.Substring(begin, i - begin));
          begin = i + 1;
        }
      }

      parts.Add(sql.Substring(begin));
      return parts;
    }

    /// <summary>Splits an argument list at the commas outside parentheses, quotes and comments.</summary>
    private static List<string> SplitTopLevel(string text)
    {
      var parts = new List<string>();
      int begin = 0, depth = 0;
      for (int i = 0; i < text.Length; i++)
      {
        i = SkipQuoted(text, i);
        if (i >= text.Length) break;
        if (text[i] == '(') depth++;
        else if (text[i] == ')') depth--;
        else if (text[i] == ',' && depth == 0)
        {
          parts.Add(text.Substring(begin, i - begin).Trim());
          begin = i + 1;
        }
      }

      var last = text.Substring(begin).Trim();
      if (last.Length > 0 || parts.Count > 0) parts.Add(last);
      return parts;
    }

    /// <summary>The index of the parenthesis closing the one at open, or -1.</summary>
    private static int Close(string sql, int open)
    {
      int depth = 0;
      for (int i = open; i < sql.Length; i++)
      {
        i = SkipQuoted(sql, i);
        if (i >= sql.Length) break;
        if (sql[i] == '(') depth++;
        else if (sql[i] == ')' && --depth == 0) return i;
      }

      return -1;
    }

    /// <summary>The SQL without its quoted parts and comments.</summary>
    private static string Code(string sql)
    {
      var code = new StringBuilder();
      for (int i = 0; i < sql.Length; i++)
      {
        int next = SkipQuoted(sql, i);
        if (next > i) code.Append(' ');
        if (next < sql.Length) code.Append(sql[next]);
        i = next;
      }

      return code.ToString();
    }

    /// <summary>At a quote, bracket or comment start, returns the index just past its end; else i.</summary>
    private static int SkipQuoted(string s, int i)
    {
      while (i < s.Length)
      {
        char c = s[i];
        string end = c == '\'' ? "'" : c == '"' ? "\"" : c == '[' ? "]" :
          c == '-' && i + 1 < s.Length && s[i + 1] == '-' ? "\n" :
          c == '/' && i + 1 < s.Length && s[i + 1] == '*' ? "*/" : null;
        if (end == null) return i;
        int close = s.IndexOf(end, i + 1, StringComparison.Ordinal);
        i = close < 0 ? s.Length : close + end.Length;
      }

      return i;
    }
  }
}
