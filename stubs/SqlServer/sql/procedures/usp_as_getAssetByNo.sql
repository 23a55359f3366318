-- Stand-in for the database procedure: the asset of an asset number.
-- @p_as_asset_no varchar
SELECT * FROM Assets WHERE as_asset_no = @p_as_asset_no;
