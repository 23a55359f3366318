-- Stand-in for the database procedure: the control totals of assets whose number matches (a LIKE pattern): cost
-- (purchases), depreciation to date, sale proceeds and the written-down value (cost less depreciation), at most
-- p_max_records.
-- @p_as_asset_no varchar
-- @p_max_records int
SELECT as_asset_no, as_desc,
  (SELECT ifnull(sum(asp_purch_pr), 0) FROM Asset_Purchase WHERE asp_asset_no = as_asset_no) AS asc_cost,
  (SELECT ifnull(sum(asd_dep), 0) FROM Asset_dep WHERE asd_asset_no = as_asset_no) AS asc_depreciation,
  (SELECT ifnull(sum(ass_sold_pr), 0) FROM Asset_Sale WHERE ass_asset_no = as_asset_no) AS asc_sold,
  (SELECT ifnull(sum(asp_purch_pr), 0) FROM Asset_Purchase WHERE asp_asset_no = as_asset_no)
    - (SELECT ifnull(sum(asd_dep), 0) FROM Asset_dep WHERE asd_asset_no = as_asset_no) AS asc_wdv
FROM Assets WHERE as_asset_no LIKE @p_as_asset_no ORDER BY as_asset_no LIMIT @p_max_records;
