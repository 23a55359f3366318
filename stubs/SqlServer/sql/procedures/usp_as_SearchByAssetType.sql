-- Stand-in for the database procedure: the assets whose the asset type matches (a LIKE pattern), by asset number,
-- at most p_max_records.
-- @p_as_type varchar
-- @p_max_records int
SELECT * FROM Assets WHERE as_type LIKE @p_as_type ORDER BY as_asset_no LIMIT @p_max_records;
