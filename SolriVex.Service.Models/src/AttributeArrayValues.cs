/*
 * Holds one array element of an attribute, placed by ArrayIndex, with the same string, date,
 * amount and entity value slots.
 */
using System;

namespace SolriVex.Service.Models
{
    public class AttributeArrayValues
    {
        public int ArrayIndex { get; set; }

        public string Value { get; set; }

        public DateTime? ValueDate { get; set; }

        public decimal ValueAmount { get; set; }

        public string ValueEntityId {get;set;}
    }
}
