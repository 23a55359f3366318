namespace SolriVex.Litigation.DataLayer
{
	/// <summary>
	/// The sole mechanism for obtaining the one instance of a <see cref="IDataProvider">
	/// data provider</see>, accessed via a static property.
	/// This data layer supports SQL Server data sources.
	/// </summary>
	public sealed class DataProvider
	{
		/// <summary>
		/// Made on first use and then reused. There is no lock, so two threads that arrive together
		/// may each build an instance, and one of them will be lost.
		/// </summary>
		private static IDataProvider dataProvider;

		/// <summary>
		/// Construction prohibited.
		/// </summary>
		private DataProvider()
		{
		}

		/// <summary>
		/// The instance of the data provider assigned at runtime.
		/// </summary>
		public static IDataProvider Provider
		{
			// SQL Server is the only provider this getter ever returns.
			get
			{
				// If the data provider is SQL Server.
				if (dataProvider == null)
				{
					dataProvider = new SqlDataProvider();
				}

				return dataProvider;
			}
		}
	}
}
