-- Stand-in for the database procedure: the sales (disposals) of an asset, oldest first.
-- @p_as_asset_no varchar
SELECT * FROM Asset_Sale WHERE ass_asset_no = @p_as_asset_no ORDER BY ass_sold_da, ass_id;
