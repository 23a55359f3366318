-- Stand-in for the database procedure: the assets whose the serial number matches (a LIKE pattern), by asset
-- number, at most p_max_records.
-- @p_as_serial_no varchar
-- @p_max_records int
SELECT * FROM Assets WHERE as_serial_no LIKE @p_as_serial_no ORDER BY as_asset_no LIMIT @p_max_records;
