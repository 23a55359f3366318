-- Stand-in for the database procedure: changes the narrative of one cost (Cost_History.mc_ID) if its action date is
-- still the one read (error 50000 if not, or if it no longer exists) and returns its new action date.
-- @p_id int
-- @p_nar varchar
-- @p_act_date datetime OUTPUT
-- @p_login_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The cost was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Cost_History WHERE mc_ID = @p_id AND mc_act_date = @p_act_date);
UPDATE Cost_History SET mc_nar = @p_nar, mc_act_date = @now, mc_act_user = @p_login_user WHERE mc_ID = @p_id;
SELECT @now AS "@p_act_date";
