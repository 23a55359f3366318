/*
 * Holds a folio number and creation date, with a comparer that treats results as equal by folio
 * number alone.
 */
namespace SolriVex.DocumentManagement.Models
{
    using System;
    using System.Collections.Generic;

    public class FolioSearchResult
    {
        public int FolioNo { get; set; }

        public DateTime DateCreated { get; set; }

        /// <summary>
        /// DateCreated is ignored. For example, two results for folio 7 with different dates are
        /// equal, so Distinct keeps only the first.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<FolioSearchResult>
        {
            public bool Equals(FolioSearchResult x, FolioSearchResult y)
            {
                return x.FolioNo == y.FolioNo;
            }

            public int GetHashCode(FolioSearchResult obj)
            {
                return obj.FolioNo.GetHashCode();
            }
        }
    }
}
