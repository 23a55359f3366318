-- Stand-in for the database procedure: the discovery list of a matter (FormsDataSet.FormData): its discoverable
-- documents (lfo_discoverable 'Y'), part 1 those not privileged, part 2 the privileged ones with the basis of the
-- privilege, each part by our discovery number, with the case's description.
-- @p_matter_no int
SELECT c.lcma_desc, CASE WHEN f.lfo_privileged = 'Y' THEN 2 ELSE 1 END AS part, f.lfo_our_disc, f.lfo_document_no, f.folio_no,
  f.lfo_date_crt, f.lfo_description, f.lfo_no_pages, f.lfo_privileged, f.lfo_priv_basis
FROM ls_Folios f LEFT JOIN ls_MatterCases c ON c.lcma_matter = f.lfo_matter
WHERE f.lfo_matter = @p_matter_no AND f.lfo_discoverable = 'Y'
ORDER BY part, f.lfo_our_disc, f.lfo_document_no, f.folio_no;
