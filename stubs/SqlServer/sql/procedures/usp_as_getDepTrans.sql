-- Stand-in for the database procedure: the depreciation transactions of an asset, newest first, at most p_max_records.
-- @p_as_asset_no varchar
-- @p_max_records int
SELECT * FROM Asset_dep WHERE asd_asset_no = @p_as_asset_no ORDER BY asd_date DESC, asd_ID DESC LIMIT @p_max_records;
