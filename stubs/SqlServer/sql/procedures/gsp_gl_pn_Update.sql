-- Stand-in for the database procedure: saves one budget note. 'Add' inserts it, 'Modify' updates it if its action date
-- is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_pn_act_date varchar
-- @p_pn_act_user varchar
-- @p_pn_code varchar
-- @p_pn_id int
-- @p_pn_notes varchar
-- @p_pn_pno varchar
-- @p_pn_type varchar
-- @p_pn_ybd varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The note was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM BudgetNotes WHERE pn_id = @p_pn_id AND pn_act_date = @p_pn_act_date);
INSERT INTO BudgetNotes (pn_code, pn_notes, pn_pno, pn_type, pn_ybd, pn_act_date, pn_act_user)
SELECT @p_pn_code, @p_pn_notes, @p_pn_pno, @p_pn_type, @p_pn_ybd, @now, @p_pn_act_user WHERE @p_action = 'Add';
UPDATE BudgetNotes SET pn_code = @p_pn_code, pn_notes = @p_pn_notes, pn_pno = @p_pn_pno, pn_type = @p_pn_type, pn_ybd = @p_pn_ybd,
  pn_act_date = @now, pn_act_user = @p_pn_act_user
WHERE @p_action = 'Modify' AND pn_id = @p_pn_id;
