/*
 * Describes one work attribute definition with its type code, prompt and initial value.
 */
namespace SolriVex.Service.Models
{
    public class WorkAttribute
    {
        public int Id { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// True only for a three-character Type ending in "A" or "a", so "DTA" gives true and "DA"
        /// false; a null Type throws.
        /// </summary>
        public bool TypeIsArray { get { return (Type.Length == 3 && Type.ToUpper().EndsWith("A")); } }

        public bool Mandatory { get; set; }

        public string Party { get; set; }

        public string Prompt { get; set; }

        public string InitValue { get; set; }

        public string ParType { get; set; }
    }
}
