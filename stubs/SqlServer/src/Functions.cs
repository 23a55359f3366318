// SQL Server stand-in (not SQL Server): the T-SQL built-in functions that the code's own SQL text uses and SQLite
// lacks, as SQLite functions (ISNUMERIC, CHARINDEX, and RIGHT under the name sqlserver_right, since RIGHT is a
// keyword of SQLite's; Runner translates the name).
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
  internal static class Functions
  {
    private static bool _registered;

    public static void Register()
    {
      if (_registered) return;
      _registered = true;
      SqliteFunction.RegisterFunction(typeof(IsNumeric));
      SqliteFunction.RegisterFunction(typeof(CharIndex));
      SqliteFunction.RegisterFunction(typeof(Right));
    }

    private static bool IsNull(object v) => v == null || v is DBNull;

    /// <summary>ISNUMERIC(x): 1 when x converts to a number, else 0.</summary>
    [SqliteFunction(Name = "isnumeric", Arguments = 1, FuncType = FunctionType.Scalar)]
    private sealed class IsNumeric : SqliteFunction
    {
      public override object Invoke(object[] args) =>
        !IsNull(args[0]) && decimal.TryParse(Convert.ToString(args[0], CultureInfo.InvariantCulture).Trim(),
          NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol, CultureInfo.InvariantCulture, out _) ? 1L : 0L;
    }

    /// <summary>CHARINDEX(find, text): the 1-based position of find in text (any case), 0 when absent.</summary>
    [SqliteFunction(Name = "charindex", Arguments = 2, FuncType = FunctionType.Scalar)]
    private sealed class CharIndex : SqliteFunction
    {
      public override object Invoke(object[] args) =>
        IsNull(args[0]) || IsNull(args[1]) ? (object)DBNull.Value
          : (long)(Convert.ToString(args[1], CultureInfo.InvariantCulture).IndexOf(Convert.ToString(args[0], CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase) + 1);
    }

    /// <summary>RIGHT(text, n): the last n characters of text.</summary>
    [SqliteFunction(Name = "sqlserver_right", Arguments = 2, FuncType = FunctionType.Scalar)]
    private sealed class Right : SqliteFunction
    {
      public override object Invoke(object[] args)
      {
        if (IsNull(args[0]) || IsNull(args[1])) return DBNull.Value;
        var text = Convert.ToString(args[0], CultureInfo.InvariantCulture);
        var n = Math.Max(0, Convert.ToInt32(args[1], CultureInfo.InvariantCulture));
        return n >= text.Length ? text : text.Substring(text.Length - n);
      }
    }
  }
}
