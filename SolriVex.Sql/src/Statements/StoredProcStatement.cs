/*
 * Builds a stored procedure call from a name and a ParameterClause: the name becomes the command
 * text, each token becomes a command parameter, and the command type is set to stored procedure.
 */
using System;
using System.Data;
using SolriVex.Sql.Clauses;
using SolriVex.Sql.Tokens;

namespace SolriVex.Sql.Statements
{
  public class StoredProcStatement : Statement
  {
    private string _name;
    private ParameterClause _parameters = new ParameterClause();

    public StoredProcStatement()
    {
      _name = "";
    }

    public StoredProcStatement(string name)
    {
      _name = name;
    }

    public string Name
    {
      get => _name;
      set => _name = value;
    }

    public ParameterClause Parameters
    {
      get => _parameters;
    }

    public override string ToString()
    {
      return _name;
    }

    protected override void AddParameters(IDbCommand command)
    {
      for (int i = 0; i < _parameters.Count; i++)
      {
        // Tokens are added in clause order, each name prefixed with @.
        Token token = _parameters[i];

        if (token is Parameter)
        {
          Parameter parameter = (Parameter)token;
          IDbDataParameter dataParameter = command.CreateParameter();

          dataParameter.ParameterName = "@" + parameter.Name;
          dataParameter.Direction = parameter.Direction;
          dataParameter.Size = parameter.Size;

          // For String the DbType is left unset, so the provider infers it from the value.
          if (parameter.Type != DbType.String)
          {
            dataParameter.DbType = parameter.Type;
          }

          // Only a non-zero scale, such as the 4 given to Currency or Decimal, is copied.
          if (parameter.Scale != 0)
          {
            dataParameter.Scale = parameter.Scale;
          }

          if (parameter.Value != null)
          {
            dataParameter.Value = parameter.Value;
          }
          else
          {
            // A null value is sent as DBNull, so the procedure gets SQL NULL instead of the
            // parameter being left out.
            dataParameter.Value = DBNull.Value;
          }

          command.Parameters.Add(dataParameter);
        }
        else if (token is Bind)
        {
          Bind bind = (Bind)token;
          IDbDataParameter dataParameter = command.CreateParameter();
          // A bind has no value; its SourceColumn ties it to a DataRow column when a data adapter
          // runs the command.
          dataParameter.ParameterName = "@" + bind.Parameter;
          dataParameter.SourceColumn = bind.Column;
          dataParameter.DbType = bind.Type;
          command.Parameters.Add(dataParameter);
        }
      }
    }

    public override IDbCommand Command
    {
      get
      {
        // The base builds the text and parameters first; only the command type is changed here.
        IDbCommand command = base.Command;
        command.CommandType = CommandType.StoredProcedure;
        return command;
      }
    }
  }
}
