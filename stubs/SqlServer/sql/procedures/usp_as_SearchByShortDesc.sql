-- Stand-in for the database procedure: the assets whose the short description matches (a LIKE pattern), by asset
-- number, at most p_max_records.
-- @p_as_sdesc varchar
-- @p_max_records int
SELECT * FROM Assets WHERE as_sdesc LIKE @p_as_sdesc ORDER BY as_asset_no LIMIT @p_max_records;
