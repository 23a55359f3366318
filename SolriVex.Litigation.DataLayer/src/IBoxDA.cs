/*
 * Declares how boxes of a matter are fetched, created as new datasets, saved and deleted by box
 * id.
 */
using SolriVex.Litigation.DataSets;
using System;

namespace SolriVex.Litigation.DataLayer
{
    public interface IBoxDA
    {
        void DeleteBox(int boxId, DateTime actionDate, string actionUser);
        BoxDataSet GetBox(int matterNumber, string boxNumber);
        BoxDataSet GetBoxes(int matterNumber);
        BoxDataSet NewBox(int matterNumber, string actionUser);
        BoxDataSet UpdateBoxes(BoxDataSet boxes, string actionUser);
    }
}
