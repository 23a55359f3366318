/*
 * These serializable records describe work attributes with their type, initial value and prompt,
 * and list which attribute names are attached to a matter.
 */
using System;

namespace SolriVex.Models.Attribute
{
    [System.Serializable]
    public class WorkAttribute
    {
        public string AttributeName { get; set; }
        public int MatterNo { get; set; }
        public int AttributeId { get; set; }
        public string Description { get; set; }
        public string DataType { get; set; }
        /// <summary>
        /// InitialValue is held as a string whatever DataType says, and DecimalPlaces sits
        /// alongside it.
        /// </summary>
        public string InitialValue { get; set; }
        public int DecimalPlaces { get; set; }
        public string VariablePrompt { get; set; }
        public string ParCode { get; set; }
    }

    /// <summary>
    /// Used for list a matter work attribute types currently in the matter
    /// </summary>
    [System.Serializable]
    public class MatterAttribute
    {
        public int MatterNo { get; set; }
        public string AttributeName { get; set; }
        public int MatterAttributeId { get; set; }
    }
}
