/*
 * Carries one attribute value for a file, keyed by FileInd, FileNo and FieldId. It has separate
 * string, date, amount and entity slots plus optional indexed array entries, and nothing here
 * validates them or picks which slot holds the value.
 */
using System;
using System.Collections.Generic;

namespace SolriVex.Service.Models
{
    public class Attribute
    {
        public string FileInd { get; set; }

        public int FileNo { get; set; }

        public string FieldId { get; set; }

        public string FieldType { get; set; }

        public string Value { get; set; }

        public DateTime? ValueDate { get; set; }

        public decimal ValueAmount { get; set; }

        public string ValueEntityId { get; set; }

        public IEnumerable<AttributeArrayValues> ArrayValues { get; set; }
    }
}
