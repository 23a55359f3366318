/*
 * Token naming a command parameter that takes its value from a data source column, typed by
 * DbType; it renders as the parameter name prefixed with @.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace SolriVex.Sql.Tokens
{
  public class Bind : Token
  {
    private string _parameter;
    private string _column;
    private DbType _type;

    public Bind(string parameter, string column, DbType type)
    {
      _parameter = parameter;
      _column = column;
      _type = type;
    }

    public string Parameter
    {
      get => _parameter;
      set => _parameter = value;
    }

    public string Column
    {
      get => _column;
      set => _column = value;
    }

    public DbType Type
    {
      get => _type;
      set => _type = value;
    }

    public override void ToSql(StringBuilder sql)
    {
      // For example, parameter id renders as @id.
      sql.Append("@" + _parameter);
    }
  }
}
