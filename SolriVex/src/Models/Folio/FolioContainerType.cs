/*
 * Folio container kinds, with every kind except Unknown tagged with a one-letter code.
 */
using SolriVex.Common;

namespace SolriVex.Models.Folio
{
    public enum FolioContainerType
    {
        Unknown,
        [Code("M")]
        Matter,
        [Code("D")]
        Deed,
        [Code("C")]
        Cabinet
    }
}
