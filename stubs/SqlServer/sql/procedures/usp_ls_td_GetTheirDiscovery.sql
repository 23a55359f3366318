-- Stand-in for the database procedure: the other side's discovery numbers of a folio within a matter.
-- @p_td_matter_no int
-- @p_td_folio_no int
SELECT * FROM ls_TheirDiscovery WHERE td_matter_no = @p_td_matter_no AND td_folio_no = @p_td_folio_no ORDER BY td_id;
