-- Stand-in for the database procedure: the duplicate documents of a matter among document numbers w_docf to w_doct
-- (DupDocumentsDataSet.DuplicateDocuments): documents with the same document date and description as another of
-- the matter, each with the document number of the first of its group (dup_of_document_no), by group.
-- @w_matter_no int
-- @w_docf varchar
-- @w_doct varchar
SELECT f.lfo_document_no, f.folio_no, f.lfo_date_crt, f.lfo_description,
  (SELECT min(o.lfo_document_no) FROM ls_Folios o WHERE o.lfo_matter = f.lfo_matter AND o.lfo_date_crt IS f.lfo_date_crt
     AND upper(o.lfo_description) = upper(f.lfo_description)) AS dup_of_document_no
FROM ls_Folios f
WHERE f.lfo_matter = @w_matter_no AND f.lfo_document_no BETWEEN @w_docf AND @w_doct
  AND EXISTS (SELECT 1 FROM ls_Folios o WHERE o.lfo_matter = f.lfo_matter AND o.folio_no <> f.folio_no
    AND o.lfo_date_crt IS f.lfo_date_crt AND upper(o.lfo_description) = upper(f.lfo_description))
ORDER BY dup_of_document_no, f.lfo_document_no, f.folio_no;
