-- Stand-in for the database procedure: saves one line of a standing journal. p_action 'Add' inserts it; 'Modify'
-- updates the line of p_glsjt_id if its action date is still the one read (error 50000 if not). A line must belong
-- to a standing journal that exists.
-- @p_action varchar
-- @p_glsjt_acct_no varchar
-- @p_glsjt_act_date datetime
-- @p_glsjt_act_user varchar
-- @p_glsjt_amount decimal
-- @p_glsjt_id int
-- @p_glsjt_jrnl_no varchar
-- @p_glsjt_mv_code varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Standing journal ' || @p_glsjt_jrnl_no || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Standing_Journal WHERE glsh_jrnl_no = @p_glsjt_jrnl_no);
SELECT 'The standing journal line was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Standing_Journal_Trans WHERE glsjt_ID = @p_glsjt_id AND glsjt_act_date = @p_glsjt_act_date);
INSERT INTO Standing_Journal_Trans (glsjt_acct_no, glsjt_act_date, glsjt_act_user, glsjt_amount, glsjt_jrnl_no, glsjt_mv_code)
SELECT @p_glsjt_acct_no, @now, @p_glsjt_act_user, @p_glsjt_amount, @p_glsjt_jrnl_no, @p_glsjt_mv_code
WHERE @p_action = 'Add';
UPDATE Standing_Journal_Trans SET glsjt_acct_no = @p_glsjt_acct_no, glsjt_act_date = @now, glsjt_act_user = @p_glsjt_act_user,
  glsjt_amount = @p_glsjt_amount, glsjt_jrnl_no = @p_glsjt_jrnl_no, glsjt_mv_code = @p_glsjt_mv_code
WHERE @p_action = 'Modify' AND glsjt_ID = @p_glsjt_id;
