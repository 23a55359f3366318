-- Stand-in for the database procedure: the assets at a location (exact code), by asset number, at most p_max_records.
-- @p_as_Location varchar
-- @p_max_records int
SELECT * FROM Assets WHERE as_location = @p_as_Location ORDER BY as_asset_no LIMIT @p_max_records;
