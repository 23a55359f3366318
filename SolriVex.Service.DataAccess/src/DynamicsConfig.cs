namespace SolriVex.Service.DataAccess
{
    /// <summary>
    /// Fluent setup of the procedure names; an unset name makes that operation throw
    /// NotSupportedException.
    /// </summary>
    public interface IDynamicsConfigFluent
    {
        /// <summary>
        /// Gets or sets name of the add procedure used to add values.
        /// </summary>
        string AddProc { get; set; }

        /// <summary>
        /// Gets or sets name of the get procedure used to get all values.
        /// </summary>
        string GetProc { get; set; }

        /// <summary>
        /// Gets or sets name of the get by id procedure used to get all values.
        /// </summary>
        string GetByIdProc { get; set; }

        /// <summary>
        /// Gets or sets name of the update procedure used to update values.
        /// </summary>
        string UpdateProc { get; set; }

        /// <summary>
        /// Gets or sets name of the delete procedure used to delete values.
        /// </summary>
        string DeleteProc { get; set; }

        /// <summary>
        /// Sets name of the procedure used to add values.
        /// </summary>
        /// <param name="procName">The procedure name.</param>
        /// <returns>Self for fluent syntax.</returns>
        IDynamicsConfigFluent SetAddProc(string procName);

        /// <summary>
        /// Sets name of the procedure used to get all values.
        /// </summary>
        /// <param name="procName">The procedure name.</param>
        /// <returns>Self for fluent syntax.</returns>
        IDynamicsConfigFluent SetGetProc(string procName);

        /// <summary>
        /// Sets name of the procedure used to get by id all values.
        /// </summary>
        /// <param name="procName">The procedure name.</param>
        /// <returns>Self for fluent syntax.</returns>
        IDynamicsConfigFluent SetGetByIdProc(string procName);

        /// <summary>
        /// Sets name of the procedure used to update values.
        /// </summary>
        /// <param name="procName">The procedure name.</param>
        /// <returns>Self for fluent syntax.</returns>
        IDynamicsConfigFluent SetUpdateProc(string procName);

        /// <summary>
        /// Sets name of the procedure used to delete values.
        /// </summary>
        /// <param name="procName">The procedure name.</param>
        /// <returns>Self for fluent syntax.</returns>
        IDynamicsConfigFluent SetDeleteProc(string procName);
    }

    /// <summary>
    /// TableForMetaMapping is not on the fluent interface, so it is set through the property. When
    /// it is null, no field renaming or Y/N conversion is applied.
    /// </summary>
    public class DynamicsConfig : IDynamicsConfigFluent
    {
        public string AddProc { get; set; }
        public string GetProc { get; set; }
        public string GetByIdProc { get; set; }
        public string UpdateProc { get; set; }
        public string DeleteProc { get; set; }

        public string TableForMetaMapping { get; set; }

        /// <summary>
        /// Each setter returns the same instance so the calls can be chained.
        /// </summary>
        public IDynamicsConfigFluent SetAddProc(string procName)
        {
            AddProc = procName;
            return this;
        }

        public IDynamicsConfigFluent SetGetProc(string procName)
        {
            GetProc = procName;
            return this;
        }

        public IDynamicsConfigFluent SetGetByIdProc(string procName)
        {
            GetByIdProc = procName;
            return this;
        }

        public IDynamicsConfigFluent SetUpdateProc(string procName)
        {
            UpdateProc = procName;
            return this;
        }

        public IDynamicsConfigFluent SetDeleteProc(string procName)
        {
            DeleteProc = procName;
            return this;
        }
    }
}
