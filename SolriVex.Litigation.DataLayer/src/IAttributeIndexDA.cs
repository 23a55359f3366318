/*
 * Declares how attribute index rows are read, deleted and saved. Each read returns an
 * AttributeIndexViewDataSet and is keyed either by a single attribute index id or by a matter
 * number and folio number pair.
 */
using SolriVex.Litigation.DataSets;
using System;
using System.Data;

namespace SolriVex.Litigation.DataLayer
{
    public interface IAttributeIndexDA
    {
        void DeleteAttributeIndex(int attributeId, DateTime actionDate, string actionUser);
        AttributeIndexViewDataSet GetAddresseeOrgs(int matterNumber, int folioNumber);
        AttributeIndexViewDataSet GetAddresseePositions(int matterNumber, int folioNumber);
        AttributeIndexViewDataSet GetAddressees(int matterNumber, int folioNumber);
        AttributeIndexViewDataSet GetAttributeIndex(int attributeIndexId);
        /// <summary>
        /// Takes a field id and a data type on top of the matter and folio pair that the next
        /// overload takes alone.
        /// </summary>
        AttributeIndexViewDataSet GetAttributeIndexes(int matterNumber, int folioNumber, string fieldId, string dataType);
        AttributeIndexViewDataSet GetAttributeIndexes(int matterNumber, int folioNumber);
        AttributeIndexViewDataSet GetAuthorOrgs(int matterNumber, int folioNumber);
        AttributeIndexViewDataSet GetAuthorPositions(int matterNumber, int folioNumber);
        AttributeIndexViewDataSet GetAuthors(int matterNumber, int folioNumber);
        AttributeIndexViewDataSet GetDocumentType(int matterNumber, int folioNumber);
        AttributeIndexViewDataSet GetIssues(int matterNumber, int folioNumber);
        AttributeIndexViewDataSet GetPartiesToAgreement(int matterNumber, int folioNumber);
        AttributeIndexViewDataSet GetWitnesses(int matterNumber, int folioNumber);
        /// <summary>
        /// This overload takes a transaction from the caller, so the save can be one step of a
        /// larger unit of work. The overload below takes no transaction.
        /// </summary>
        void UpdateAttributeIndexes(AttributeIndexViewDataSet attributeIndexes, string actionUser, IDbTransaction transaction);
        void UpdateAttributeIndexes(AttributeIndexViewDataSet attributeIndexes, string actionUser);
    }
}
