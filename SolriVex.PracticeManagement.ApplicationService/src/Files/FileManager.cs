/*
 * Reads one file record by number through usp_rm_f_GetFile into a new FilesDataSet. The connection
 * is closed on every path, and a SystemException is rethrown as ServiceException.
 */
using System;
using System.Data;
using System.Data.Common;

using SolriVex.Sql;
using SolriVex.Sql.Tokens;
using SolriVex.Sql.Statements;
using SolriVex.PracticeManagement.DataSets;


using SolriVex.PracticeManagement.ApplicationService.Exception;

namespace SolriVex.PracticeManagement.ApplicationService.Files
{
	public class FileManager : MarshalByRefObject
	{
		public FileManager()
		{
		}

		public FilesDataSet GetFile(int fileNo)
		{
			IDbConnection conn = null;
			try
			{
				conn = SqlManager.CreateConnection(true);
			
				FilesDataSet ds = new FilesDataSet();
				
				StoredProcStatement sp = new StoredProcStatement("usp_rm_f_GetFile");
				sp.Parameters.Add(new Parameter("p_f_file_no", fileNo));

				IDbCommand cmd = sp.Command;
				cmd.Connection = conn;
				
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				// Only the Files table is filled, so any other table of the returned dataset stays
				// empty. When no row matches, Files is empty rather than the result being null.
				adapter.Fill(ds.Files);

				return ds;
			}
			catch(System.SystemException ex)
			{
				throw new ServiceException("Unable to retrieve file", ex);
			}
			finally
			{
				if(conn != null)
				{
					conn.Close();
				}
			}
		}
	}
}
