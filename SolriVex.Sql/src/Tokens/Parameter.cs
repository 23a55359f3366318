/*
 * Named value token for commands. The constructor overloads chain to one that defaults direction
 * to Input, type to String and size to 0. It renders as @ plus the name.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace SolriVex.Sql.Tokens
{
  public class Parameter : Token
  {
    public Parameter(string name, Object val)
      : this(name, val, ParameterDirection.Input)
    {
    }

    public Parameter(string name, Object val, ParameterDirection direction)
      : this(name, val, direction, DbType.String)
    {
    }

    public Parameter(string name, Object val, ParameterDirection direction, DbType type)
      : this(name, val, direction, type, 0)
    {
    }

    public Parameter(string name, Object val, DbType type)
      : this(name, val, ParameterDirection.Input, type)
    {
    }

    public Parameter(string name, Object val, ParameterDirection direction, int size)
      : this(name, val, direction, DbType.String, size)
    {
    }

    public Parameter(string name, Object val, ParameterDirection direction, DbType type, int size)
    {
      Name = name;
      Value = val;
      Direction = direction;
      Size = size;
      Type = type;

      // Currency and Decimal get a scale of 4; e.g. new Parameter("amt", 1.5m, DbType.Decimal) has
      // Input direction, size 0 and scale 4.
      if (new[] { DbType.Currency, DbType.Decimal }.Contains(type))
      {
        Scale = 4;
      }
    }

    /// <summary>
    /// Name and value are fixed after construction; direction, size, scale and type stay settable.
    /// </summary>
    public string Name { get; private set; }

    public object Value { get; private set; }

    public ParameterDirection Direction { get; set; }

    public int Size { get; set; }

    public byte Scale { get; set; }

    public DbType Type { get; set; }

    public override void ToSql(StringBuilder sql)
    {
      sql.Append("@" + Name);
    }
  }
}
