-- Stand-in for the database procedure: saves the layout of program p_pl_code (ProgramLayout): p_action 'Add' inserts
-- it, any other action replaces the stored one if its action date is still p_pl_act_date (error 50000 if not).
-- @p_action varchar
-- @p_pl_code varchar
-- @p_pl_layout varchar
-- @p_pl_act_date datetime
-- @p_pl_act_user varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The program layout was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM ProgramLayout WHERE pl_code = @p_pl_code AND pl_act_date IS @p_pl_act_date);
INSERT INTO ProgramLayout (pl_code, pl_layout, pl_act_date, pl_act_user)
SELECT @p_pl_code, @p_pl_layout, @now, @p_pl_act_user WHERE @p_action = 'Add';
UPDATE ProgramLayout SET pl_layout = @p_pl_layout, pl_act_date = @now, pl_act_user = @p_pl_act_user
WHERE @p_action <> 'Add' AND pl_code = @p_pl_code;
