-- Stand-in for the database procedure: saves one asset purchase. p_action 'Add' inserts it (under p_asp_id when one
-- is given: the asset's id, as UpdateAssetAndPurchaseAndDisposal sets it); 'Modify' updates it if its action date
-- is still the one read (error 50000 if not). Both stamp a new action date.
-- @p_action varchar
-- @p_asp_act_date datetime
-- @p_asp_act_usr varchar
-- @p_asp_asset_no varchar
-- @p_asp_id int
-- @p_asp_purch_da datetime
-- @p_asp_purch_fr varchar
-- @p_asp_purch_pr decimal
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The asset purchase was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Asset_Purchase WHERE asp_id = @p_asp_id AND asp_act_date = @p_asp_act_date);
INSERT INTO Asset_Purchase (asp_id, asp_act_date, asp_act_usr, asp_asset_no, asp_purch_da, asp_purch_fr, asp_purch_pr)
SELECT nullif(@p_asp_id, 0), @now, @p_asp_act_usr, @p_asp_asset_no, @p_asp_purch_da, @p_asp_purch_fr, @p_asp_purch_pr
WHERE @p_action = 'Add';
UPDATE Asset_Purchase SET asp_act_date = @now, asp_act_usr = @p_asp_act_usr, asp_asset_no = @p_asp_asset_no,
  asp_purch_da = @p_asp_purch_da, asp_purch_fr = @p_asp_purch_fr, asp_purch_pr = @p_asp_purch_pr
WHERE @p_action <> 'Add' AND asp_id = @p_asp_id;
