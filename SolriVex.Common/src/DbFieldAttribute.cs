using System;

namespace SolriVex.Common
{
    /// <summary>
    /// The database column a property is mapped from (DataSetExtensions.FromDataTableRows).
    /// </summary>
    public class DbFieldAttribute : Attribute
    {
        public DbFieldAttribute(string field)
        {
            Field = field;
        }

        public string Field { get; }
    }
}
