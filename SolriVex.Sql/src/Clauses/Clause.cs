/*
 * Base for SQL clauses: a CollectionBase list of tokens that renders itself as SQL text and may
 * add command parameters; the indexer casts each stored item back to Token.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using SolriVex.Sql.Tokens;

namespace SolriVex.Sql.Clauses
{
  public abstract class Clause : CollectionBase
  {
    public abstract void ToSql(StringBuilder sql);

    public virtual void AddParameters(IDbCommand command)
    {
    }

    public virtual Token this[int index]
    {
      get
      {
        if (index < 0 || index >= Count)
        {
          throw new ArgumentOutOfRangeException("index", index, "Index is out of range");
        }

        return (Token)InnerList[index];
      }
    }
  }
}
