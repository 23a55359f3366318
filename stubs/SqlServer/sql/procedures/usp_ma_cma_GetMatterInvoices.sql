-- Stand-in for the database procedure: the bills of a matter still owing (MatterInvoicesDataSet.OpenItem), oldest
-- first.
-- @p_moi_matter int
SELECT * FROM OpenItem WHERE moi_matter = @p_moi_matter AND moi_balance <> 0 ORDER BY moi_date, moi_id;
