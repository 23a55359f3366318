-- Stand-in for the database procedure: the assets whose parent is the asset, by asset number, at most p_max_records.
-- @p_as_asset_no varchar
-- @p_max_records int
SELECT * FROM Assets WHERE as_parent = @p_as_asset_no ORDER BY as_asset_no LIMIT @p_max_records;
