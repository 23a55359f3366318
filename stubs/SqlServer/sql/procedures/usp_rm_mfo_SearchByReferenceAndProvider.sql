-- Stand-in for the database procedure: the folios filed under reference p_mfo_ref_no, oldest first (a
-- search provider's order numbers are its own: p_provider is not kept in the register) (FoliosDataSet.Folios).
-- @p_mfo_ref_no varchar
-- @p_provider varchar
SELECT f.* FROM vw_Folios f
WHERE f.mfo_ref_no = @p_mfo_ref_no
ORDER BY f.Folio_No;
