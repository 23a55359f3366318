using System;

namespace SolriVex.Common
{
    /// <summary>
    /// The short code stored in the database for an enum member (read by Enums.Extensions.GetCode).
    /// </summary>
    public class CodeAttribute : Attribute
    {
        public CodeAttribute(string code)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
