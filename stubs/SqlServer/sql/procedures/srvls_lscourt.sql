-- Stand-in for the database procedure: the court book data of a matter (FormsDataSet.FormData): with w_ours 'Y' its
-- documents under our discovery numbers (lfo_our_disc), else those party w_their_id gave a discovery number
-- (ls_TheirDiscovery), one row per document by discovery number, with the case and party names.
-- @w_matter_no int
-- @w_ours varchar
-- @w_their_id int
SELECT c.lcma_desc, p.pa_party_name, d.discovery_no, f.lfo_document_no, f.folio_no, f.lfo_date_crt, f.lfo_description,
  f.lfo_no_pages, f.lfo_exhibit_no, f.lfo_privileged
FROM (SELECT folio_no, lfo_our_disc AS discovery_no, NULL AS party_id FROM ls_Folios
      WHERE @w_ours = 'Y' AND lfo_matter = @w_matter_no AND ifnull(lfo_our_disc, '') <> ''
      UNION ALL
      SELECT td_folio_no, td_discovery_no, td_party_id FROM ls_TheirDiscovery
      WHERE @w_ours <> 'Y' AND td_matter_no = @w_matter_no AND td_party_id = @w_their_id) d
JOIN ls_Folios f ON f.folio_no = d.folio_no
LEFT JOIN ls_MatterCases c ON c.lcma_matter = @w_matter_no
LEFT JOIN ls_Parties p ON p.pa_id = d.party_id
ORDER BY d.discovery_no, f.folio_no;
