using System;

namespace SolriVex.Common
{
    /// <summary>
    /// The New Zealand wording of an enum member's description (Enums.Extensions.GetDescription).
    /// </summary>
    public class NzDescriptionAttribute : Attribute
    {
        public NzDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
