-- Stand-in for the database procedure: saves one standing journal header. p_action 'Add' inserts it; 'Modify'
-- updates the header of p_glsh_id if its action date is still the one read (error 50000 if not). Both stamp a new
-- action date.
-- @p_action varchar
-- @p_glsh_act_date datetime
-- @p_glsh_act_user varchar
-- @p_glsh_amountc decimal
-- @p_glsh_amountd decimal
-- @p_glsh_basis varchar
-- @p_glsh_date_fi datetime
-- @p_glsh_date_lc datetime
-- @p_glsh_date_re datetime
-- @p_glsh_date_st datetime
-- @p_glsh_freq int
-- @p_glsh_freq_ind varchar
-- @p_glsh_id int
-- @p_glsh_jrnl_no varchar
-- @p_glsh_nar varchar
-- @p_glsh_ref_no varchar
-- @p_glsh_remarks varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The standing journal was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Standing_Journal WHERE glsh_ID = @p_glsh_id AND glsh_act_date = @p_glsh_act_date);
INSERT INTO Standing_Journal (glsh_act_date, glsh_act_user, glsh_amountc, glsh_amountd, glsh_basis, glsh_date_fi, glsh_date_lc,
  glsh_date_re, glsh_date_st, glsh_freq, glsh_freq_ind, glsh_jrnl_no, glsh_nar, glsh_ref_no, glsh_remarks)
SELECT @now, @p_glsh_act_user, @p_glsh_amountc, @p_glsh_amountd, @p_glsh_basis, @p_glsh_date_fi, @p_glsh_date_lc,
  @p_glsh_date_re, @p_glsh_date_st, @p_glsh_freq, @p_glsh_freq_ind, @p_glsh_jrnl_no, @p_glsh_nar, @p_glsh_ref_no, @p_glsh_remarks
WHERE @p_action = 'Add';
UPDATE Standing_Journal SET glsh_act_date = @now, glsh_act_user = @p_glsh_act_user, glsh_amountc = @p_glsh_amountc,
  glsh_amountd = @p_glsh_amountd, glsh_basis = @p_glsh_basis, glsh_date_fi = @p_glsh_date_fi, glsh_date_lc = @p_glsh_date_lc,
  glsh_date_re = @p_glsh_date_re, glsh_date_st = @p_glsh_date_st, glsh_freq = @p_glsh_freq, glsh_freq_ind = @p_glsh_freq_ind,
  glsh_jrnl_no = @p_glsh_jrnl_no, glsh_nar = @p_glsh_nar, glsh_ref_no = @p_glsh_ref_no, glsh_remarks = @p_glsh_remarks
WHERE @p_action = 'Modify' AND glsh_ID = @p_glsh_id;
