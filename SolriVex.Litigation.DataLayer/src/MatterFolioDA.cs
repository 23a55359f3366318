namespace SolriVex.Litigation.DataLayer
{
    using SolriVex.Litigation.DataSets;
    using SolriVex.PracticeManagement.ApplicationService.Exception;
    using SolriVex.PracticeManagement.DataSets;
    using SolriVex.Sql;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;

    /// <summary>
    /// MatterFolioDA holds data services related to matters.
    /// </summary>
    public sealed class MatterFolioDA : MarshalByRefObject, IMatterFolioDA
    {
        /// <summary>
        /// Creates a new instance of the <see cref="MatterFolioDA"/> class.
        /// </summary>
        public MatterFolioDA()
        {
        }

        /// <summary>
        /// Performs a general matter folio search
        /// </summary>
        /// <param name="ht">The hashtable containing the inforamtion on the seach</param>
        /// <returns>The search results as an <see cref="EvidenceViewDataSet"/> object.</returns>
        public EvidenceViewDataSet GeneralSearch(Hashtable ht)
        {
            if (ht == null)
            {
                throw new System.ArgumentNullException("ht");
            }

            StoredProcedure proc = new StoredProcedure("usp_ls_lfo_GeneralSearch");
            // Each of these keys must be present with a non-null value, because ToString is called
            // on it directly; a missing key throws NullReferenceException before the procedure
            // runs.
            proc.AddParameter("p_bracket1", ht["p_bracket1"].ToString());
            proc.AddParameter("p_search1", ht["p_search1"].ToString());
            proc.AddParameter("p_ebracket1", ht["p_ebracket1"].ToString());
            proc.AddParameter("p_operator2", ht["p_operator2"].ToString());
            proc.AddParameter("p_bracket2", ht["p_bracket2"].ToString());
            proc.AddParameter("p_search2", ht["p_search2"].ToString());
            proc.AddParameter("p_ebracket2", ht["p_ebracket2"].ToString());
            proc.AddParameter("p_operator3", ht["p_operator3"].ToString());
            proc.AddParameter("p_bracket3", ht["p_bracket3"].ToString());
            proc.AddParameter("p_search3", ht["p_search3"].ToString());
            proc.AddParameter("p_ebracket3", ht["p_ebracket3"].ToString());
            proc.AddParameter("p_operator4", ht["p_operator4"].ToString());
            proc.AddParameter("p_bracket4", ht["p_bracket4"].ToString());
            proc.AddParameter("p_search4", ht["p_search4"].ToString());
            proc.AddParameter("p_ebracket4", ht["p_ebracket4"].ToString());
            proc.AddParameter("p_operator5", ht["p_operator5"].ToString());
            proc.AddParameter("p_bracket5", ht["p_bracket5"].ToString());
            proc.AddParameter("p_search5", ht["p_search5"].ToString());
            proc.AddParameter("p_ebracket5", ht["p_ebracket5"].ToString());
            proc.AddParameter("p_register", ht["p_register"].ToString());
            proc.AddParameter("p_doc_nof", ht["p_doc_nof"].ToString());
            proc.AddParameter("p_doc_not", ht["p_doc_not"].ToString());
            // Only a key that is missing or holds null sends DBNull; any other value must parse as
            // a date, or DateTime.Parse throws.
            DateTime dt = new DateTime(1900, 1, 1);
            if (ht["p_datef"] == null)
            {
                proc.AddParameter("p_datef", DBNull.Value);
            }
            else
            {
                dt = DateTime.Parse(ht["p_datef"].ToString());
                proc.AddParameter("p_datef", dt);
            }

            if (ht["p_datet"] == null)
            {
                proc.AddParameter("p_datet", DBNull.Value);
            }
            else
            {
                dt = DateTime.Parse(ht["p_datet"].ToString());
                proc.AddParameter("p_datet", dt);
            }

            proc.AddParameter("p_exhibitf", ht["p_exhibitf"].ToString());
            proc.AddParameter("p_exhibitt", ht["p_exhibitt"].ToString());
            proc.AddParameter("p_discoveryf", ht["p_discoveryf"].ToString());
            proc.AddParameter("p_discoveryt", ht["p_discoveryt"].ToString());
            proc.AddParameter("p_privileged", ht["p_privileged"].ToString());
            proc.AddParameter("p_order_by", ht["p_order_by"].ToString());
            proc.AddParameter("p_asc", ht["p_asc"].ToString());
            // The maximum records and matter values must be stored as boxed int; any other type
            // throws InvalidCastException on unboxing.
            proc.AddParameter("p_max_records", (int)ht["p_max_records"]);
            proc.AddParameter("p_sec_levels", ht["p_sec_levels"].ToString());
            proc.AddParameter("p_act_user", ht["p_act_user"].ToString());
            proc.AddParameter("p_matter", (int)ht["p_matter"]);
            // This value is passed as it is, without ToString, so a missing key yields a null
            // parameter rather than an exception.
            proc.AddParameter("p_across_cases", ht["p_across_cases"]);

            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            DataHelper.FillDataTable(
                ds.Evidence,
                proc,
                "Failed to retrieve folio record");
            return ds;
        }

        /// <summary>
        /// Gets a matter folio record.
        /// </summary>
        /// <param name="folioNumber">The folio number.</param>
        /// <returns>
        /// The folio record retrieved as a <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetFolio(int folioNumber)
        {
            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetFolio");
            sp.AddParameter("p_Folio_No", folioNumber);
            DataHelper.FillDataTable(ds.Evidence, sp, "Failed to retrieve folio record");
            return ds;
        }

        /// <summary>
        /// Gets a list of matter folios.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="secLevel">The security level.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <returns>
        /// The list of matter folios retrieved as a <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetFolios(int matterNumber, string secLevel, int maxRecords)
        {
            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetFolios");
            sp.AddParameter("p_lfo_matter", matterNumber);
            sp.AddParameter("p_lfo_sec_levels", secLevel);
            sp.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(
                ds.Evidence,
                sp,
                "Failed to retrieve matter folios");
            return ds;
        }

        /// <summary>
        /// Gets a list of folios with unique folio id
        /// </summary>
        /// <param name="folioNos">The list of unique folio id.</param>
        /// <returns>
        /// The list of folios retrieved as a <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetFolios(List<int> folioNos)
        {
            // The folio numbers are joined into one comma separated string, for example 3, 17 and
            // 42 become "3,17,42". An empty list sends an empty string, and a null list throws.
            StringBuilder folioNos1 = new StringBuilder();
            foreach (int i in folioNos)
            {
                if (folioNos1.Length > 0)
                {
                    folioNos1.Append(",");
                }

                folioNos1.Append(i.ToString());
            }

            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetFoliosByFolioNos");
            sp.AddParameter("p_FolioNos", folioNos1.ToString());
            DataHelper.FillDataTable(
                ds.Evidence,
                sp,
                "Failed to retrieve matter folios");
            return ds;
        }

        /// <summary>
        /// Gets a list of recent matter folios.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="secLevel">The security level.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <returns>
        /// The list of recent matter folios retrieved as a
        /// <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetRecentFolios(int matterNumber, string secLevel, int maxRecords)
        {
            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetRecentFolios");
            sp.AddParameter("p_lfo_matter", matterNumber);
            sp.AddParameter("p_sec_levels", secLevel);
            sp.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(
                ds.Evidence,
                sp,
                "Failed to retrieve matter matter folios");
            return ds;
        }

        /// <summary>
        /// Gets a list of folios using document number as the filter.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="documentNo">The document number.</param>
        /// <param name="secLevel">The security level.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <returns>
        /// The list of filtered matter folios retrieved as a <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetFoliosByDocumentNo(int matterNumber, string documentNo, string secLevel, int maxRecords)
        {
            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            // Spaces become wildcards and a trailing wildcard is added, so "AB 12" becomes
            // "AB%12%" and matches any document number starting with AB and containing 12 later. A
            // null value is passed through unchanged.
            if (documentNo != null)
            {
                documentNo = documentNo.Replace(" ", "%") + "%";
            }

            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetFoliosByDocumentNo");
            sp.AddParameter("p_lfo_matter", matterNumber);
            sp.AddParameter("p_lfo_document_no", documentNo);
            sp.AddParameter("p_lfo_sec_levels", secLevel);
            sp.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(
                ds.Evidence,
                sp,
                "Failed to retrieve matter folios");
            return ds;
        }

        /// <summary>
        /// Gets a list of folios using folio number as the filter.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="folioNumber">The folio number.</param>
        /// <param name="secLevel">The security level.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <returns>
        /// The list of filtered matter folios retrieved as a <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetFoliosByFolioNumber(int matterNumber, string folioNumber, string secLevel, int maxRecords)
        {
            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetFoliosByFolioNo");
            sp.AddParameter("p_lfo_matter", matterNumber);
            sp.AddParameter("p_folio_no", folioNumber);
            sp.AddParameter("p_sec_levels", secLevel);
            sp.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(
                ds.Evidence,
                sp,
                "Failed to retrieve matter folios");
            return ds;
        }

        /// <summary>
        /// Gets a list of folios using our discovery number as the filter.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="ourDiscoveryNo">Our discovery number.</param>
        /// <param name="secLevel">The security level.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <returns>
        /// The list of filtered matter folios retrieved as a
        /// <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetFoliosByOurDiscoveryNo(int matterNumber, string ourDiscoveryNo, string secLevel, int maxRecords)
        {
            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetFoliosByOurDiscoveryNo");
            sp.AddParameter("p_lfo_matter", matterNumber);
            sp.AddParameter("p_lfo_our_disc", ourDiscoveryNo);
            sp.AddParameter("p_sec_levels", secLevel);
            sp.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(
                ds.Evidence,
                sp,
                "Failed to retrieve matter folios");
            return ds;
        }

        /// <summary>
        /// Gets a list of folios using their discovery number as the filter.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="theirDiscoveryNo">Their discovery number.</param>
        /// <param name="party">Party id.</param>
        /// <param name="secLevels">The security level.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <param name="actionUser">The action user.</param>
        /// <returns>
        /// The list of filtered matter folios retrieved as a
        /// <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetFoliosByTheirDiscoveryNo(int matterNumber, string theirDiscoveryNo, int party, string secLevels, int maxRecords, string actionUser)
        {
            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetFoliosByTheirDiscoveryNo");
            sp.AddParameter("p_lfo_matter", matterNumber);
            sp.AddParameter("p_td_discovery_no", theirDiscoveryNo);
            sp.AddParameter("p_pa_id", party);
            sp.AddParameter("p_act_user", actionUser);
            sp.AddParameter("p_sec_levels", secLevels);
            sp.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(
                ds.Evidence,
                sp,
                "Failed to retrieve matter folios");
            return ds;
        }

        /// <summary>
        /// Gets a list of folios using document date as the filter.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="from">The document date from.</param>
        /// <param name="to">The document date to.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <returns>
        /// The list of filtered matter folios retrieved as a <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetFoliosByDocumentDate(int matterNumber, DateTime from, DateTime to, int maxRecords)
        {
            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetFoliosByDocumentDate");
            sp.AddParameter("p_lfo_matter", matterNumber);
            sp.AddParameter("p_date_from", from);
            sp.AddParameter("p_date_to", to);
            sp.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(
                ds.Evidence,
                sp,
                "Failed to retrieve matter folios");
            return ds;
        }

        /// <summary>
        /// Gets a list of folios by an attribute.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="fieldId">The field id.</param>
        /// <param name="dataType">The data type.</param>
        /// <param name="dataValue">The data value.</param>
        /// <param name="from">The date from.</param>
        /// <param name="to">The date to.</param>
        /// <param name="include">If the to and from dates are inclusive or not.</param>
        /// <param name="securityLevels">The security level.</param>
        /// <param name="userId">The user id.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <returns>
        /// The list of filtered matter folios retrieved as a
        /// <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetFoliosByAttribute(int matterNumber, string fieldId, string dataType, int dataValue, DateTime from, DateTime to, string include, string securityLevels, string userId, int maxRecords)
        {
            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetFoliosByAttribute");
            sp.AddParameter("p_lfo_matter", matterNumber);
            sp.AddParameter("p_dai_field_id", fieldId);
            sp.AddParameter("p_dai_data_type", dataType);
            sp.AddParameter("p_dai_dv_id", dataValue);
            sp.AddParameter("p_date_from", from);
            sp.AddParameter("p_date_to", to);
            sp.AddParameter("p_include", include);
            sp.AddParameter("p_sec_levels", securityLevels);
            sp.AddParameter("p_act_user", userId);
            sp.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(
                ds.Evidence,
                sp,
                "Failed to retrieve matter folios");
            return ds;
        }

        /// <summary>
        /// Gets a list of reviewed matter folios.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="reviewed">true if reviewed. false otherwise</param>
        /// <param name="dateFrom">The date from.</param>
        /// <param name="dateTo">The date to.</param>
        /// <param name="reviewedBy">The reviewed by.</param>
        /// <param name="securityLevels">The security level.</param>
        /// <param name="userId">The user id.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <returns>
        /// The list of matter folios retrieved as a
        /// <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetFoliosByReviewedStatus(int matterNumber, bool reviewed, DateTime dateFrom, DateTime dateTo, string reviewedBy, string securityLevels, string userId, int maxRecords)
        {
            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetFoliosByReviewedStatus");
            sp.AddParameter("p_lfo_matter", matterNumber);
            sp.AddParameter("p_reviewed", reviewed ? "Y" : "N");
            // Date range and reviewer filters are sent only when searching reviewed folios; for
            // unreviewed ones they are replaced by nulls and an empty reviewer.
            if (reviewed)
            {
                sp.AddParameter("p_lfo_review_date_from", dateFrom);
                sp.AddParameter("p_lfo_review_date_to", dateTo);
                sp.AddParameter("p_lfo_reviewed_by", reviewedBy);
            }
            else
            {
                sp.AddParameter("p_lfo_review_date_from", DBNull.Value);
                sp.AddParameter("p_lfo_review_date_to", DBNull.Value);
                sp.AddParameter("p_lfo_reviewed_by", "");
            }

            sp.AddParameter("p_lfo_sec_levels", securityLevels);
            sp.AddParameter("p_act_user", userId);
            sp.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(
                ds.Evidence,
                sp,
                "Failed to retrieve matter folios");
            return ds;
        }

        /// <summary>
        /// Gets a list of folios using notation as the filter.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="notation">The notation string.</param>
        /// <param name="securityLevels">The security levels.</param>
        /// <param name="userId">The user id.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <returns>
        /// The list of filtered matter folios retrieved as a <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetFoliosByNotation(int matterNumber, string notation, string securityLevels, string userId, int maxRecords)
        {
            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetFoliosByNotation");
            sp.AddParameter("p_lfo_matter", matterNumber);
            sp.AddParameter("p_notation", notation);
            sp.AddParameter("p_lfo_sec_levels", securityLevels);
            sp.AddParameter("p_act_user", userId);
            sp.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(
                ds.Evidence,
                sp,
                "Failed to retrieve matter folios");
            return ds;
        }

        /// <summary>
        /// Gets a list of no related documents.
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="folioNumber">The folio number.</param>
        /// <param name="fromDocument">The from document number.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <returns>
        /// The list of related documents retrieved as a
        /// <see cref="EvidenceViewDataSet"/> object.
        /// </returns>
        public EvidenceViewDataSet GetNonRelatedDocuments(int matterNumber, int folioNumber, string fromDocument, int maxRecords)
        {
            EvidenceViewDataSet ds = new EvidenceViewDataSet();
            StoredProcedure sp = new StoredProcedure("usp_ls_lfo_GetNonRelatedDocs");
            sp.AddParameter("p_lfo_matter", matterNumber);
            sp.AddParameter("p_folio_no", folioNumber);
            sp.AddParameter("p_lfo_document_no", fromDocument);
            sp.AddParameter("p_max_records", maxRecords);
            DataHelper.FillDataTable(ds.NonRelatedDocs, sp, "Unable to retrieve non-related documents.\nAdditional messages may provide more information");
            return ds;
        }

        /// <summary>
        /// Updates the matter folios.
        /// </summary>
        /// <param name="ds">The folio to update as a <see cref="EvidenceViewDataSet"/> object.</param>
        /// <param name="userId">The userId performing the update.</param>
        /// <returns>The updated folio as a <see cref="EvidenceViewDataSet"/> object.</returns>
        public EvidenceViewDataSet UpdateMatterFolios(EvidenceViewDataSet ds, string userId)
        {
            IDbConnection cn = null;
            IDbTransaction transaction = null;
            try
            {
                // The connection is created with true here, and no Open call follows, unlike the
                // other transactional methods that pass false and open it themselves.
                cn = SqlManager.CreateConnection(true);
                transaction = cn.BeginTransaction();

                // The update runs in its own transaction so that number assignment and every row
                // write commit or roll back together.
                UpdateMatterFolios(ds, userId, transaction);

                transaction.Commit();
            }
            catch (SystemException se)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }

                // Only SystemException is caught, so a ServiceException raised inside, such as
                // from GetNextFolioNo, skips the rollback and propagates unwrapped while the
                // finally block still closes the connection.
                throw new ServiceException("Unable to update folio", se);
            }
            finally
            {
                DataHelper.CloseConnection(cn);
            }

            return ds;
        }

        /// <summary>
        /// Deletes a matter folio row.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="actionDate">The action date.</param>
        /// <param name="actionUser">The action user.</param>
        public void DeleteMatterFolio(int id, DateTime actionDate, string actionUser)
        {
            IDbConnection connection = SqlManager.CreateConnection(false);
            IDbTransaction transaction = null;

            try
            {
                /////
                //// Open connection and start transaction
                /////
                connection.Open();
                transaction = connection.BeginTransaction();

                // The delete runs through a single procedure call in an explicit transaction,
                // which is committed only if that call raises no exception.
                DeleteMatterFolio(id, actionDate, actionUser, connection, transaction);

                /////
                //// Since we didn't have any exceptions
                //// commit transaction
                /////
                transaction.Commit();
            }
            catch (SystemException se)
            {
                /////
                //// Rollback transaction
                /////
                if (transaction != null)
                {
                    transaction.Rollback();
                }

                throw new ServiceException("Unable to delete folio record.", se);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Updates the document.
        /// </summary>
        /// <param name="dataSet">The document to update as a <see cref="EvidenceViewDataSet"/> object.</param>
        /// <param name="documentTypes">The document types as a <see cref="AttributeIndexViewDataSet"/> object.</param>
        /// <param name="authors">The authors as a <see cref="AttributeIndexViewDataSet"/> object.</param>
        /// <param name="addressees">The addressees as a <see cref="AttributeIndexViewDataSet"/> object.</param>
        /// <param name="parties">The parties to the agreement as a <see cref="AttributeIndexViewDataSet"/> object.</param>
        /// <param name="issues">The issues as a <see cref="AttributeIndexViewDataSet"/> object.</param>
        /// <param name="userId">The userId performing the update.</param>
        /// <returns>The updated folio as a <see cref="EvidenceViewDataSet"/> object.</returns>
        public EvidenceViewDataSet UpdateDocument(EvidenceViewDataSet dataSet, AttributeIndexViewDataSet documentTypes, AttributeIndexViewDataSet authors, AttributeIndexViewDataSet addressees, AttributeIndexViewDataSet parties, AttributeIndexViewDataSet issues, string userId)
        {
            // A dataset with no pending changes is returned as it is, without opening a
            // connection.
            if (!dataSet.HasChanges())
            {
                return dataSet; //// nothing to do
            }

            // Only a dataset holding exactly one evidence row is saved; zero or several rows
            // return the input unchanged with nothing written.
            if (dataSet.Evidence.Count != 1)
            {
                /////
                //// Nothing to update. The number of rows be either 1
                //// if document is in edit i.e. being inserted or updated)
                //// so check if the list contains any rows.
                /////
                return dataSet;
            }

            IDbConnection connection = SqlManager.CreateConnection(false);
            IDbTransaction transaction = null;
            try
            {
                /////
                //// Open connection and start transaction
                /////
                connection.Open();
                transaction = connection.BeginTransaction();
                DataRowState initialState = dataSet.Evidence[0].RowState;
                // The operation is read before UpdateMatterFolios runs, because updating the rows
                // accepts their changes and the row state would no longer show Added afterwards.
                string operation = initialState == DataRowState.Added ? "Add" : "Modify"; //// assuming only added or modified can get through here

                dataSet = UpdateMatterFolios(dataSet, userId, transaction);
                // The folio number is read after the update so that a newly added folio carries
                // the number assigned inside UpdateMatterFolios, not the placeholder value it had
                // on entry.
                int folioNumber = dataSet.Evidence[0].folio_no;

                AttributeIndexDA da = new AttributeIndexDA();
                // Every attribute row is stamped with the folio number before saving, so indexes
                // created alongside a new folio point at the number it has just been given. All
                // five sets must be non-null, or PropagateFolioNo throws on the loop.
                da.UpdateAttributeIndexes(PropagateFolioNo(documentTypes, folioNumber), userId, transaction);
                da.UpdateAttributeIndexes(PropagateFolioNo(authors, folioNumber), userId, transaction);
                da.UpdateAttributeIndexes(PropagateFolioNo(addressees, folioNumber), userId, transaction);
                da.UpdateAttributeIndexes(PropagateFolioNo(parties, folioNumber), userId, transaction);
                da.UpdateAttributeIndexes(PropagateFolioNo(issues, folioNumber), userId, transaction);

                // Witness maintenance runs last and inside the same transaction, so a failure here
                // rolls back the folio and all five attribute updates together.
                UpdateWit(dataSet.Evidence[0].lfo_matter, operation, folioNumber, userId, connection, transaction);

                /////
                //// Since we didn't have any exceptions
                //// commit transaction
                /////
                transaction.Commit();
            }
            catch (SystemException se)
            {
                /////
                //// Rollback transaction
                /////
                if (transaction != null)
                {
                    transaction.Rollback();
                }

                throw new ServiceException("Unable to update folio", se);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }

            return dataSet;
        }

        /// <summary>
        /// Get duplicate documents
        /// </summary>
        /// <param name="matterNumber">The matter number.</param>
        /// <param name="from">The from document number.</param>
        /// <param name="to">The to document number.</param>
        /// <returns>Duplicate documents</returns>
        public DupDocumentsDataSet GetDuplicateDocuments(int matterNumber, string from, string to)
        {
            DupDocumentsDataSet ds = new DupDocumentsDataSet();
            StoredProcedure proc = new StoredProcedure("srvls_lspdd");
            proc.AddParameter("w_matter_no", matterNumber);
            proc.AddParameter("w_docf", from);
            proc.AddParameter("w_doct", to);
            DataHelper.FillDataTable(ds.DuplicateDocuments, proc, "Failed to get duplicate documents");
            return ds;
        }

        /// <summary>
        /// Generate discovery list numbers
        /// </summary>
        /// <param name="matter">The matter number</param>
        /// <param name="from">The from document number.</param>
        /// <param name="to">The to document number.</param>
        /// <param name="regenerate">Regenerate numbers</param>
        /// <param name="number">The number to use when generating discovery numbers</param>
        /// <param name="startPos">Start position</param>
        /// <param name="length">The maximum length of the generated number</param>
        /// <param name="numberStart">The number to start from</param>
        /// <param name="numberInc">The number to increment by</param>
        public void GenerateDiscoveryListNumbers(int matter, string from, string to, bool regenerate, string number, int startPos, int length, int numberStart, int numberInc)
        {
            IDbConnection cn = SqlManager.CreateConnection(false);
            try
            {
                cn.Open();
                StoredProcedure proc = new StoredProcedure("srvls_lsgdl", cn);
                proc.AddParameter("w_matter_no", matter);
                proc.AddParameter("w_docf", from);
                proc.AddParameter("w_doct", to);
                proc.AddParameter("w_regen", regenerate ? "Y" : "N");
                proc.AddParameter("w_number", number);
                proc.AddParameter("w_st_position", startPos);
                proc.AddParameter("w_length", length);
                proc.AddParameter("w_num_start", numberStart);
                proc.AddParameter("w_num_inc", numberInc);
                proc.ExecuteNonQuery();
            }
            catch (ServiceException se)
            {
                throw new ServiceException("Unable to generate discovery list", se);
            }
            finally
            {
                DataHelper.CloseConnection(cn);
            }
        }

        /// <summary>
        /// Validates folio attributes in a document
        /// </summary>
        /// <param name="matterNumber">The matter number</param>
        /// <param name="from">The from document number.</param>
        /// <param name="to">The to document number.</param>
        /// <param name="discovery">Indicates whether or not documents have been identified as discoverable</param>
        /// <returns>Atribute validation results</returns>
        public ValidateDocDataSet ValidateAttributes(int matterNumber, string from, string to, bool discovery)
        {
            ValidateDocDataSet ds = new ValidateDocDataSet();
            StoredProcedure proc = new StoredProcedure("srvls_lsvdd");
            proc.AddParameter("w_matter_no", matterNumber);
            proc.AddParameter("w_docf", from);
            proc.AddParameter("w_doct", to);
            proc.AddParameter("w_discovery", discovery ? "Y" : "N");
            DataHelper.FillDataTable(ds.ValidatedDocs, proc, "Failed to validate attributes");
            return ds;
        }

        /// <summary>
        /// Imports file notes from the SolriVex.Legal database
        /// </summary>
        /// <param name="matter">Matter number</param>
        /// <param name="userId">The user importing file notes</param>
        /// <returns>DataSet containing file notes</returns>
        public DataSet ImportFileNotes(int matter, string userId)
        {
            DataSet ds = new DataSet();
            StoredProcedure proc = new StoredProcedure("srvls_import_lm");
            proc.AddParameter("w_matter", matter);
            proc.AddParameter("w_login_user", userId);
            DataHelper.FillDataSet(ds, proc, "Unable to import File Notes from the SolriVex.Legal Database");
            return ds;
        }

        /// <summary>
        /// Imports only the specified file notes from the SolriVex.Legal database
        /// </summary>
        /// <param name="matter">Matter number</param>
        /// <param name="userId">The user importing file notes</param>
        /// <param name="folios">The only file notes to import</param>
        /// <returns>DataSet containing file notes</returns>
        public DataSet ImportFileNotes(int matter, string userId, string folios)
        {
            DataSet ds = new DataSet();
            StoredProcedure proc = new StoredProcedure("srvls_import_lm");
            proc.AddParameter("w_matter", matter);
            proc.AddParameter("w_login_user", userId);
            // This overload adds the folio filter; the other overload omits the parameter
            // entirely.
            proc.AddParameter("w_folios", folios);
            DataHelper.FillDataSet(ds, proc, "Unable to import File Notes from the SolriVex.Legal Database");
            return ds;
        }

        /// <summary>
        /// Updates the matter folios as a batch.
        /// The folio priority attribute index is calculated for each updated folio
        /// </summary>
        /// <param name="evidenceDataSet">The folio to update as a <see cref="EvidenceViewDataSet"/> object.</param>
        /// <param name="userId">The user updating the folio.</param>
        /// <param name="bulkDocumentTypes">The document types to process and update for the folios</param>
        /// <param name="bulkAuthors">The authors types to process and update for the folios</param>
        /// <param name="bulkAddressees">The addressees types to process and update for the folios</param>
        /// <param name="bulkPartiesToAgreement">The parties to the agreement types to process and update for the folios</param>
        /// <param name="bulkIssues">The issues types to process and update for the folios</param>
        /// <returns>The updated folio as a <see cref="EvidenceViewDataSet"/> object.</returns>
        public EvidenceViewDataSet UpdateMatterFolios(EvidenceViewDataSet evidenceDataSet, string userId, Dictionary<int, AttributeIndexViewDataSet> bulkDocumentTypes, Dictionary<int, AttributeIndexViewDataSet> bulkAuthors, Dictionary<int, AttributeIndexViewDataSet> bulkAddressees, Dictionary<int, AttributeIndexViewDataSet> bulkPartiesToAgreement, Dictionary<int, AttributeIndexViewDataSet> bulkIssues)
        {
            IDbConnection connection = SqlManager.CreateConnection(false);
            IDbTransaction transaction = null;
            AttributeIndexDA attributeDA = new AttributeIndexDA();

            try
            {
                /////
                //// Open connection and start transaction
                /////
                connection.Open();
                transaction = connection.BeginTransaction();

                // Folios are saved first so that added rows have their numbers before witness
                // maintenance runs for each row. Every row is reported as "Modify", including rows
                // that were just added.
                evidenceDataSet = UpdateMatterFolios(evidenceDataSet, userId, transaction);
                foreach (EvidenceViewDataSet.EvidenceRow er in evidenceDataSet.Evidence)
                {
                    UpdateWit(er.lfo_matter, "Modify", er.folio_no, userId, connection, transaction);
                }

                // The bulk attribute sets are saved as given; unlike UpdateDocument, no folio
                // number is propagated to them, so each set must already carry its folio number. A
                // null dictionary throws and rolls back everything.
                foreach (int i in bulkDocumentTypes.Keys)
                {
                    attributeDA.UpdateAttributeIndexes(bulkDocumentTypes[i], userId, transaction);
                }

                foreach (int i in bulkAuthors.Keys)
                {
                    attributeDA.UpdateAttributeIndexes(bulkAuthors[i], userId, transaction);
                }

                foreach (int i in bulkAddressees.Keys)
                {
                    attributeDA.UpdateAttributeIndexes(bulkAddressees[i], userId, transaction);
                }

                foreach (int i in bulkPartiesToAgreement.Keys)
                {
                    attributeDA.UpdateAttributeIndexes(bulkPartiesToAgreement[i], userId, transaction);
                }

                foreach (int i in bulkIssues.Keys)
                {
                    attributeDA.UpdateAttributeIndexes(bulkIssues[i], userId, transaction);
                }

                /////
                //// Since we didn't have any exceptions
                //// commit transaction
                /////
                transaction.Commit();
            }
            catch (SystemException se)
            {
                /////
                //// Rollback transaction
                /////
                if (transaction != null)
                {
                    transaction.Rollback();
                }

                throw new ServiceException("Unable to update folio", se);
            }
            finally
            {
                DataHelper.CloseConnection(connection);
            }

            return evidenceDataSet;
        }

        /// <summary>
        /// Returns the next folio number from the shared numbering procedure under application code
        /// "FO"; the call runs on the caller's connection and transaction.
        /// </summary>
        private static int GetNextFolioNo(IDbTransaction transaction)
        {
            int no = 0;
            try
            {
                // SRVSYS-NEXTNOC
                StoredProcedure proc = new StoredProcedure("srvsys_nextnoc", transaction.Connection, transaction);
                proc.AddParameter("w_application", "FO");
                // The cast assumes the procedure returns an int; a null or differently typed
                // result throws an InvalidCastException or NullReferenceException, which the catch
                // below wraps.
                no = (int)proc.ExecuteScalar();
            }
            catch (SystemException se)
            {
                throw new ServiceException("Unable to obtain next folio number.", se);
            }

            return no;
        }

        /// <summary>
        /// A helper method that updates a folio to the database.
        /// </summary>
        /// <param name="dataSet">The folio to update as a <see cref="EvidenceViewDataSet"/> object.</param>
        /// <param name="userId">The userId performing the update.</param>
        /// <param name="transaction">the transaction.</param>
        /// <returns>The updated folio as a <see cref="EvidenceViewDataSet"/> object.</returns>
        private static EvidenceViewDataSet UpdateMatterFolios(EvidenceViewDataSet dataSet, string userId, IDbTransaction transaction)
        {
            /////
            //// We need to do the following before actually updating the datasource
            /////
            //// Lets go get the next working folio number if we have new rows
            //// and adjust the location as well
            for (int i = 0; i < dataSet.Evidence.Count; i++)
            {
                EvidenceViewDataSet.EvidenceRow er = dataSet.Evidence[i];
                if (er.RowState == DataRowState.Added)
                {
                    // Each added row costs one call to srvsys_nextnoc inside the caller's
                    // transaction, so a rollback also undoes the number request if that
                    // procedure's own work is transactional.
                    er.folio_no = MatterFolioDA.GetNextFolioNo(transaction);
                    // A new row takes its folio number before the insert, and the location's stem
                    // is replaced by that number while its extension is kept: "draft.pdf" with
                    // folio 1234 becomes "1234.pdf". A location with no dot is left as it is, and
                    // a null location would throw here.
                    int location = er.lfo_location.LastIndexOf(".");
                    if (location >= 0)
                    {
                        er.lfo_location = er.folio_no.ToString() + er.lfo_location.Substring(location);
                    }
                }
            }

            // Create a helper object and pass the dataset object
            CommandBuilder command = new CommandBuilder(
                transaction.Connection,
                transaction,
                "ls",
                "lfo",
                userId,
                "folio_no");

            // The sizes given here cap each value sent for the column, such as 16 for the document
            // number or 30 for the location.
            command.AddParameter("p_lfo_date_crt", System.Data.SqlDbType.DateTime, 0, "lfo_date_crt");
            command.AddParameter("p_lfo_date_end", System.Data.SqlDbType.DateTime, 0, "lfo_date_end");
            command.AddParameter("p_lfo_date_flag", System.Data.SqlDbType.VarChar, 3, "lfo_date_flag");
            command.AddParameter("p_lfo_date_recd", System.Data.SqlDbType.DateTime, 0, "lfo_date_recd");
            command.AddParameter("p_lfo_description", System.Data.SqlDbType.VarChar, 50, "lfo_description");
            command.AddParameter("p_lfo_discoverable", System.Data.SqlDbType.VarChar, 1, "lfo_discoverable");
            command.AddParameter("p_lfo_document_no", System.Data.SqlDbType.VarChar, 16, "lfo_document_no");
            command.AddParameter("p_lfo_exhibit_comments", System.Data.SqlDbType.VarChar, 256, "lfo_exhibit_comments");
            command.AddParameter("p_lfo_exhibit_no", System.Data.SqlDbType.VarChar, 20, "lfo_exhibit_no");
            command.AddParameter("p_lfo_host_document_no", System.Data.SqlDbType.VarChar, 16, "lfo_host_document_no");
            command.AddParameter("p_lfo_ins_user", System.Data.SqlDbType.VarChar, 8, "lfo_ins_user");
            command.AddParameter("p_lfo_location", System.Data.SqlDbType.VarChar, 30, "lfo_location");
            command.AddParameter("p_lfo_matter", System.Data.SqlDbType.Int, 0, "lfo_matter");
            command.AddParameter("p_lfo_no_pages", System.Data.SqlDbType.Int, 0, "lfo_no_pages");
            command.AddParameter("p_lfo_non_paper", System.Data.SqlDbType.VarChar, 1, "lfo_non_paper");
            command.AddParameter("p_lfo_orig_fol", System.Data.SqlDbType.VarChar, 1, "lfo_orig_fol");
            command.AddParameter("p_lfo_our_disc", System.Data.SqlDbType.VarChar, 14, "lfo_our_disc");
            command.AddParameter("p_lfo_page", System.Data.SqlDbType.Int, 0, "lfo_page");
            command.AddParameter("p_lfo_priv_basis", System.Data.SqlDbType.VarChar, 50, "lfo_priv_basis");
            command.AddParameter("p_lfo_privileged", System.Data.SqlDbType.VarChar, 1, "lfo_privileged");
            command.AddParameter("p_lfo_register", System.Data.SqlDbType.Char, 1, "lfo_register");
            command.AddParameter("p_lfo_in_discovery_list", System.Data.SqlDbType.VarChar, 50, "lfo_in_discovery_list");
            command.AddParameter("p_lfo_review_date", System.Data.SqlDbType.DateTime, 0, "lfo_review_date");
            command.AddParameter("p_lfo_reviewed_by", System.Data.SqlDbType.VarChar, 8, "lfo_reviewed_by");
            command.AddParameter("p_lfo_sec_level", System.Data.SqlDbType.VarChar, 2, "lfo_sec_level");
            command.AddParameter("p_lfo_source", System.Data.SqlDbType.Int, 0, "lfo_source");
            command.AddParameter("p_lfo_text_word7", System.Data.SqlDbType.VarChar, 2048, "lfo_text_word7");
            command.AddParameter("p_lfo_transcript", System.Data.SqlDbType.VarChar, 256, "lfo_transcript");
            command.AddParameter("p_lfo_volume", System.Data.SqlDbType.VarChar, 10, "lfo_volume");

            ////////
            //// Update
            command.Update(dataSet, "Evidence");

            return dataSet;
        }

        /// <summary>
        /// A helper method that deletes a matter folio on the database.
        /// </summary>
        /// <param name="id">The unique folio id.</param>
        /// <param name="actionDate">The action date.</param>
        /// <param name="actionUser">The action user.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction.</param>
        private static void DeleteMatterFolio(int id, DateTime actionDate, string actionUser, IDbConnection connection, IDbTransaction transaction)
        {
            StoredProcedure proc = new StoredProcedure(
                "gsp_ls_lfo_Delete",
                connection,
                transaction);

            proc.AddParameter("p_action", "Delete");
            proc.AddParameter("p_lfo_act_date", actionDate);
            proc.AddParameter("p_lfo_act_user", actionUser);

            proc.AddParameter("p_folio_no", id);
            proc.ExecuteNonQuery();
        }

        /// <summary>
        /// A helper method that propagates the foilo number to all the attribute indexes
        /// </summary>
        /// <param name="ds">The attribute indexes to update as a <see cref="AttributeIndexViewDataSet"/> object.</param>
        /// <param name="folioNumber">The folio number.</param>
        /// <returns>Fixed dataset with the propagated folio number for later updates.</returns>
        private static AttributeIndexViewDataSet PropagateFolioNo(AttributeIndexViewDataSet ds, int folioNumber)
        {
            // Every row is changed, including rows that are not otherwise modified, which marks
            // them as modified in the dataset.
            foreach (AttributeIndexViewDataSet.AttributeIndexesRow row in ds.AttributeIndexes)
            {
                row.dai_folio_no = folioNumber;
            }

            return ds;
        }

        /// <summary>
        /// Runs WITMAINT on the added, modified, or deleted folios
        /// </summary>
        /// <param name="matter">The matter to run the witness building procedure on</param>
        /// <param name="action">The action being taken</param>
        /// <param name="folio">The folio in question</param>
        /// <param name="user">The user performing the action</param>
        /// <param name="connection">The IDBConnection to use</param>
        /// <param name="transaction">The IDbTransaction to use</param>
        private static void UpdateWit(int matter, string action, int folio, string user, IDbConnection connection, IDbTransaction transaction)
        {
            // The command is built by hand with "@"-prefixed parameter names and untyped values,
            // instead of through StoredProcedure, and is bound to the caller's transaction.
            IDbCommand proc = connection.CreateCommand();
            proc.CommandText = "srvls_build_wit1";
            proc.CommandType = CommandType.StoredProcedure;
            proc.Transaction = transaction;

            IDbDataParameter p = proc.CreateParameter();
            p.ParameterName = "@w_matter";
            p.Value = matter;
            proc.Parameters.Add(p);

            p = proc.CreateParameter();
            p.ParameterName = "@w_folio_no";
            p.Value = folio;
            proc.Parameters.Add(p);

            p = proc.CreateParameter();
            p.ParameterName = "@w_action";
            p.Value = action;
            proc.Parameters.Add(p);

            p = proc.CreateParameter();
            p.ParameterName = "@w_login_user";
            p.Value = user;
            proc.Parameters.Add(p);

            SqlManager.ExecuteNonQuery(proc);
        }
    }
}
