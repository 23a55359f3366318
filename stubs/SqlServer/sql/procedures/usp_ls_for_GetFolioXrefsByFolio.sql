-- Stand-in for the database procedure: the cross-references of a folio within a matter.
-- @p_for_matter_no int
-- @p_for_folio_no int
SELECT * FROM ls_RelatedFolios WHERE for_matter_no = @p_for_matter_no AND for_folio_no = @p_for_folio_no ORDER BY for_id;
