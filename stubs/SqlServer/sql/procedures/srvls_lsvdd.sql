-- Stand-in for the database procedure: validates the attributes of a matter's documents among document numbers
-- w_docf to w_doct (only the discoverable ones when w_discovery is 'Y') against the matter's mandatory case
-- attributes (lcaf_mandatory 'Y'): one row (ValidateDocDataSet.ValidatedDocs) per document and mandatory field it
-- has no attribute index on, by document number and display order.
-- @w_matter_no int
-- @w_docf varchar
-- @w_doct varchar
-- @w_discovery varchar
SELECT f.lfo_document_no, f.folio_no, f.lfo_description, c.lcaf_field_id, c.lcaf_desc,
  c.lcaf_desc || ' is mandatory but not entered.' AS message
FROM ls_Folios f
JOIN ls_CaseAttributes c ON c.lcaf_matter = f.lfo_matter AND c.lcaf_mandatory = 'Y'
WHERE f.lfo_matter = @w_matter_no AND f.lfo_document_no BETWEEN @w_docf AND @w_doct
  AND (@w_discovery <> 'Y' OR f.lfo_discoverable = 'Y')
  AND NOT EXISTS (SELECT 1 FROM ls_AttributeIndexes a WHERE a.dai_matter = f.lfo_matter AND a.dai_folio_no = f.folio_no
    AND a.dai_field_id = c.lcaf_field_id)
ORDER BY f.lfo_document_no, f.folio_no, c.lcaf_disp_seq, c.lcaf_id;
