-- Stand-in for the database procedure: the documents of a matter, from document number p_lfo_document_no on, that are
-- not yet related to folio p_folio_no (ls_RelatedFolios) nor that folio itself (EvidenceViewDataSet.NonRelatedDocs),
-- by document number; p_max_records 0 gives all.
-- @p_lfo_matter int
-- @p_folio_no int
-- @p_lfo_document_no varchar
-- @p_max_records int
SELECT f.folio_no, f.lfo_document_no, f.lfo_description, f.lfo_date_crt FROM ls_Folios f
WHERE f.lfo_matter = @p_lfo_matter AND f.folio_no <> @p_folio_no AND ifnull(f.lfo_document_no, '') >= ifnull(@p_lfo_document_no, '')
  AND NOT EXISTS (SELECT 1 FROM ls_RelatedFolios r WHERE r.for_matter_no = @p_lfo_matter
    AND ((r.for_folio_no = @p_folio_no AND r.for_rel_fno = f.folio_no) OR (r.for_folio_no = f.folio_no AND r.for_rel_fno = @p_folio_no)))
ORDER BY f.lfo_document_no, f.folio_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
