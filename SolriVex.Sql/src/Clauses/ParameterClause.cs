/*
 * Holds the Parameter and Bind tokens of a statement and renders them as a comma-separated list;
 * the typed overloads admit only those two token kinds into the underlying list.
 */
using System.Text;

using SolriVex.Sql.Tokens;

namespace SolriVex.Sql.Clauses
{
  public class ParameterClause : Clause
  {
    public ParameterClause() : base()
    {
    }

    public override void ToSql(StringBuilder sql)
    {
      if (InnerList.Count == 0)
      {
        return;
      }

      Token token;
      for (int i = 0; i < (InnerList.Count - 1); i++)
      {
        token = (Token)InnerList[i];
        token.ToSql(sql);
        sql.Append(", ");
      }

      token = (Token)InnerList[InnerList.Count - 1];
      token.ToSql(sql);
    }

    /// <summary>
    /// Parameters and binds share one ordered list, and StoredProcStatement adds them to a command
    /// in that order.
    /// </summary>
    public void Add(Parameter parameter)
    {
      InnerList.Add(parameter);
    }

    public void Add(Bind bind)
    {
      InnerList.Add(bind);
    }

    public bool Contains(Parameter parameter)
    {
      return InnerList.Contains(parameter);
    }

    public bool Contains(Bind bind)
    {
      return InnerList.Contains(bind);
    }

    public int IndexOf(Parameter parameter)
    {
      return InnerList.IndexOf(parameter);
    }

    public int IndexOf(Bind bind)
    {
      return InnerList.IndexOf(bind);
    }

    public void Insert(int index, Parameter parameter)
    {
      InnerList.Insert(index, parameter);
    }

    public void Insert(int index, Bind bind)
    {
      InnerList.Insert(index, bind);
    }

    public void Remove(Parameter parameter)
    {
      InnerList.Remove(parameter);
    }

    public void Remove(Bind bind)
    {
      InnerList.Remove(bind);
    }

    public void CopyTo(Parameter[] array, int index)
    {
      InnerList.CopyTo(array, index);
    }

    public void CopyTo(Bind[] array, int index)
    {
      InnerList.CopyTo(array, index);
    }
  }
}
