-- Stand-in for the database procedure: saves one asset sale (disposal). p_action 'Add' inserts it; 'Modify' updates
-- it if its action date is still the one read (error 50000 if not). Both stamp a new action date.
-- @p_action varchar
-- @p_ass_act_date datetime
-- @p_ass_act_usr varchar
-- @p_ass_asset_no varchar
-- @p_ass_id int
-- @p_ass_sold_to varchar
-- @p_ass_sold_da datetime
-- @p_ass_sold_pr decimal
-- @p_ass_cost_pr decimal
-- @p_ass_acct_dep decimal
-- @p_ass_rec_dep decimal
-- @p_ass_sale_pol decimal
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The asset sale was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Asset_Sale WHERE ass_id = @p_ass_id AND ass_act_date = @p_ass_act_date);
INSERT INTO Asset_Sale (ass_id, ass_acct_dep, ass_act_date, ass_act_usr, ass_asset_no, ass_cost_pr, ass_rec_dep, ass_sale_pol,
  ass_sold_da, ass_sold_pr, ass_sold_to)
SELECT nullif(@p_ass_id, 0), @p_ass_acct_dep, @now, @p_ass_act_usr, @p_ass_asset_no, @p_ass_cost_pr, @p_ass_rec_dep,
  @p_ass_sale_pol, @p_ass_sold_da, @p_ass_sold_pr, @p_ass_sold_to
WHERE @p_action = 'Add';
UPDATE Asset_Sale SET ass_acct_dep = @p_ass_acct_dep, ass_act_date = @now, ass_act_usr = @p_ass_act_usr,
  ass_asset_no = @p_ass_asset_no, ass_cost_pr = @p_ass_cost_pr, ass_rec_dep = @p_ass_rec_dep, ass_sale_pol = @p_ass_sale_pol,
  ass_sold_da = @p_ass_sold_da, ass_sold_pr = @p_ass_sold_pr, ass_sold_to = @p_ass_sold_to
WHERE @p_action <> 'Add' AND ass_id = @p_ass_id;
