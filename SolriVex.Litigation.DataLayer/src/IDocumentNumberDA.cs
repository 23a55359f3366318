/*
 * Declares how a matter's document numbers are generated, looked up, listed and deleted. Range
 * operations are bounded by from and to strings.
 */
using SolriVex.Litigation.DataSets;

namespace SolriVex.Litigation.DataLayer
{
    public interface IDocumentNumberDA
    {
        void DeleteDocNumbers(int matterNumber, string from, string to);
        void GenerateDocumentNumbers(int matterNumber, string number, int startPos, int length, int numberStart, int numberInc, int numberLast);
        DocNoDataSet GetDocNumber(int matterNumber, string docNo);
        DocNoDataSet GetDocumentNumbers(int matterNumber);
        string[] GetDocumentNumbers(int matterNumber, string from, string to);
    }
}
