-- Stand-in for the database procedure: the purchases of an asset, oldest first.
-- @p_as_asset_no varchar
SELECT * FROM Asset_Purchase WHERE asp_asset_no = @p_as_asset_no ORDER BY asp_purch_da, asp_id;
