namespace SolriVex.Litigation.DataLayer
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;

	/// <summary>
	/// A custom collection of parameters.
	/// A re-implementation of the collection classes in the the <see cref="System.Data">
	/// System.Data namespace</see> (e.g. SqlParameterCollection) for use with all data
	/// providers.
	/// </summary>
	[Serializable]
	public class LMParameterCollection : ICollection, IEnumerable
	{
		/// <summary>
		/// The data provider (passed in in the constructor).
		/// </summary>
		private IDataProvider dataProvider;

		/// <summary>
		/// The list which will contain the parameters.
		/// </summary>
		private IList<System.Data.IDbDataParameter> innerList;

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="dataProvider">
		/// The data provider; used to provide parameter instances.
		/// </param>
		public LMParameterCollection(IDataProvider dataProvider)
		{
			// Every Add overload asks this provider to create the parameter, so it must not be
			// null before any Add call.
			this.dataProvider = dataProvider;
			this.innerList = new List<IDbDataParameter>();
		}

		/// <summary>
		/// Gets the <see cref="IDbDataParameter"/> at the specified index.
		/// </summary>
		/// <param name="index">
		/// The index.
		/// </param>
		/// <returns>
		/// The <see cref="IDbDataParameter"/>.
		/// </returns>
		public IDbDataParameter this[int index]
		{
			// Throws ArgumentOutOfRangeException when the index is outside 0 to Count - 1.
			get { return this.innerList[index]; }
		}

		/// <summary>
		/// Gets the number of elements contained in the collection.
		/// </summary>
		/// <value>
		/// The number of elements contained in the collection.
		/// </value>
		public int Count
		{
			get { return this.innerList.Count; }
		}

		public bool IsSynchronized
		{
			get { return ((ICollection) this.innerList).IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return ((ICollection) this.innerList).SyncRoot; }
		}

		/// <summary>
		/// Adds an input parameter. Duplicate names are not checked, and both copies go onto any
		/// command built from this collection.
		/// </summary>
		public void Add(string parameterName, object value)
		{
			Add(parameterName, value, ParameterDirection.Input);
		}

		public void Add(string parameterName, object value,
			ParameterDirection direction)
		{
			IDbDataParameter parameter = this.dataProvider.CreateParameter(
				parameterName, value, direction);
			this.innerList.Add(parameter);
		}

		public void Add(string parameterName, SqlDbType dbType, int size,
			string sourceColumn)
		{
			IDbDataParameter parameter = this.dataProvider.CreateParameter(
				parameterName, dbType, size, sourceColumn);
			this.innerList.Add(parameter);
		}

		public void Add(string parameterName, SqlDbType dbType, int size,
			string sourceColumn, ParameterDirection direction)
		{
			IDbDataParameter parameter = this.dataProvider.CreateParameter(parameterName,
				dbType, size, sourceColumn, direction);
			this.innerList.Add(parameter);
		}

		/// <summary>
		/// Enumerates in the order added, which is also the order LMDataAdapter copies the
		/// parameters onto commands.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return this.innerList.GetEnumerator();
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection) this.innerList).CopyTo(array, index);
		}

		public void CopyTo(string[] array, int index)
		{
			for (int i = 0; i < this.innerList.Count; i++)
			{
				array[index + i] = this.innerList[i].ParameterName;
			}
		}
	}
}
