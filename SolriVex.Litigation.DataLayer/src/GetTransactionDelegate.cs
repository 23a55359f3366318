/*
 * Declares a parameterless callback that returns the database transaction to use.
 */
using System.Data;

namespace SolriVex.Litigation.DataLayer
{
    public delegate IDbTransaction GetTransactionDelegate();
}
