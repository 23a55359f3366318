/*
 * Settable string holder for a service path, TableForMeta, and one name each for the get,
 * get-by-id, update, add and delete operations.
 */
namespace SolriVex.Service.Config
{
	public class ConfigData
	{
		public string ServicePath { get; set; }
		public string TableForMeta { get; set; }

		public string GetProc { get; set; }

		public string GetByIdProc { get; set; }

		public string UpdateProc { get; set; }

		public string AddProc { get; set; }

		public string DeleteProc { get; set; }
	}
}
