using System;
using System.Globalization;

namespace SolriVex.Indexing.SqlTypes
{
    /// <summary>
    /// A SQL Server rowversion (8 bytes, big-endian) held as a number, written as "0x" and 16 hex digits.
    /// </summary>
    [Serializable]
    public struct SqlRowVersion
    {
        public SqlRowVersion(ulong value)
        {
            Value = value;
        }

        public ulong Value { get; }

        /// <summary>The version before every row: 0x0000000000000000.</summary>
        public static SqlRowVersion StartingVersion() => new SqlRowVersion(0);

        /// <summary>Reads "0x..." (or bare hex); null or empty gives the starting version.</summary>
        public static SqlRowVersion FromHexString(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return StartingVersion();
            }

            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                hex = hex.Substring(2);
            }

            return new SqlRowVersion(ulong.Parse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
        }

        public static SqlRowVersion operator +(SqlRowVersion version, int increment) => new SqlRowVersion(version.Value + (ulong)increment);

        public override string ToString() => "0x" + Value.ToString("X16", CultureInfo.InvariantCulture);
    }
}
