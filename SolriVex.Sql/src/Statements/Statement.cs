/*
 * Base for SQL statements: each read of Command builds a new command whose text is ToString and
 * whose parameters come from AddParameters, with no connection set.
 */
using System.Data;
using SolriVex.Sql;

namespace SolriVex.Sql.Statements
{
  public abstract class Statement
  {
    #region Instance Methods
    public abstract override string ToString();

    protected abstract void AddParameters(IDbCommand command);
    #endregion

    #region Instance Properties

    public virtual IDbCommand Command
    {
      get
      {
        IDbCommand command = SqlManager.CreateDBCommand();
        command.CommandText = ToString();
        AddParameters(command);
        return command;
      }
    }
    #endregion
  }
}
