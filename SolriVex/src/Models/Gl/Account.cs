/*
 * A serializable general ledger account, holding its number, description, control flag and
 * one-character company code.
 */
using System;

namespace SolriVex.Models.Gl
{
    [System.Serializable]
    public class Account
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Description { get; set; }
        public bool IsControl { get; set; }
        public char CompanyCode { get; set; }
    }
}
