/*
 * Holds a folio number that is set only through the constructor and cannot change afterward.
 */
namespace SolriVex.DocumentManagement.Models
{
    public class FolioCreated
    {
        public int FolioNo { get; }

        public FolioCreated(int folioNo) { FolioNo = folioNo; }
    }
}
