/*
 * Declares folio operations for a matter. Searches return an EvidenceViewDataSet filtered by
 * attribute, date, number, notation or review status, and most are capped by maxRecords; several
 * also take security levels. The interface also covers numbering, duplicate and validation checks
 * over from–to ranges, and saves.
 */
using System;
using System.Collections;
using System.Data;
using SolriVex.Litigation.DataSets;

namespace SolriVex.Litigation.DataLayer
{
    public interface IMatterFolioDA
    {
        void DeleteMatterFolio(int id, DateTime actionDate, string actionUser);
        /// <summary>
        /// Takes its criteria as a Hashtable of loosely typed entries rather than fixed parameters.
        /// </summary>
        EvidenceViewDataSet GeneralSearch(Hashtable ht);
        /// <summary>
        /// Shares the number, startPos, length, numberStart and numberInc arguments of
        /// IDocumentNumberDA.GenerateDocumentNumbers, but bounds the run by a from–to range instead
        /// of numberLast.
        /// </summary>
        void GenerateDiscoveryListNumbers(int matter, string from, string to, bool regenerate, string number, int startPos, int length, int numberStart, int numberInc);
        DupDocumentsDataSet GetDuplicateDocuments(int matterNumber, string from, string to);
        EvidenceViewDataSet GetFolio(int folioNumber);
        EvidenceViewDataSet GetFolios(int matterNumber, string secLevel, int maxRecords);
        /// <summary>
        /// Combines an attribute filter (field id, data type, value id) with a date window, an
        /// include string, security levels and the requesting user.
        /// </summary>
        EvidenceViewDataSet GetFoliosByAttribute(int matterNumber, string fieldId, string dataType, int dataValue, DateTime from, DateTime to, string include, string securityLevels, string userId, int maxRecords);
        EvidenceViewDataSet GetFoliosByDocumentDate(int matterNumber, DateTime from, DateTime to, int maxRecords);
        EvidenceViewDataSet GetFoliosByDocumentNo(int matterNumber, string documentNo, string secLevel,
                                                         int maxRecords);
        EvidenceViewDataSet GetFoliosByFolioNumber(int matterNumber, string folioNumber, string secLevel, int maxRecords);
        EvidenceViewDataSet GetFoliosByNotation(int matterNumber, string notation, string securityLevels, string userId, int maxRecords);
        EvidenceViewDataSet GetFoliosByOurDiscoveryNo(int matterNumber, string ourDiscoveryNo, string secLevel, int maxRecords);
        EvidenceViewDataSet GetFoliosByReviewedStatus(int matterNumber, bool reviewed, DateTime dateFrom, DateTime dateTo, string reviewedBy, string securityLevels, string userId, int maxRecords);
        EvidenceViewDataSet GetFoliosByTheirDiscoveryNo(int matterNumber, string theirDiscoveryNo, int party, string secLevels,
                                                        int maxRecords, string actionUser);
        EvidenceViewDataSet GetNonRelatedDocuments(int matterNumber, int folioNumber, string fromDocument, int maxRecords);
        EvidenceViewDataSet GetRecentFolios(int matterNumber, string secLevel, int maxRecords);
        DataSet ImportFileNotes(int matter, string userId);
        /// <summary>
        /// Takes the evidence rows together with separate attribute index datasets for document
        /// types, authors, addressees, parties and issues, so one call can save a document with its
        /// attributes.
        /// </summary>
        EvidenceViewDataSet UpdateDocument(EvidenceViewDataSet dataSet, AttributeIndexViewDataSet documentTypes, AttributeIndexViewDataSet authors,
                                           AttributeIndexViewDataSet addressees, AttributeIndexViewDataSet parties, AttributeIndexViewDataSet issues, string userId);
        EvidenceViewDataSet UpdateMatterFolios(EvidenceViewDataSet ds, String userId);
        ValidateDocDataSet ValidateAttributes(int matterNumber, string from, string to, bool discovery);
    }
}
