/*
 * Base of all SQL tokens, each appending its own text to a builder.
 */
using System.Text;

namespace SolriVex.Sql.Tokens
{
  public abstract class Token
  {
    public abstract void ToSql(StringBuilder sql);
  }
}
