-- Stand-in for the database procedure: saves one estimated disbursement. p_action 'Add' inserts it; 'Modify'
-- updates it if its action date is still the one read (error 50000 if not, or if it no longer exists). Both
-- stamp a new action date. The file it belongs to is p_mde_file_ind and p_mde_file_no ('M' a matter, which must
-- exist: error 50000).
-- @p_action varchar
-- @p_mde_id int
-- @p_mde_file_ind varchar
-- @p_mde_file_no int
-- @p_mde_code varchar
-- @p_mde_units decimal(15,2)
-- @p_mde_amount decimal(15,2)
-- @p_mde_remarks varchar
-- @p_mde_act_date datetime
-- @p_mde_act_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The estimated disbursement was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Matter_Est_Disbursements WHERE mde_id = @p_mde_id AND (@p_mde_act_date IS NULL OR mde_act_date = @p_mde_act_date));
SELECT 'Matter ' || ifnull(@p_mde_file_no, '') || ' does not exist.' AS "@error"
WHERE @p_action IN ('Add',
  'Modify') AND @p_mde_file_ind = 'M' AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_mde_file_no);
INSERT INTO Matter_Est_Disbursements (mde_act_date, mde_act_user, mde_file_ind, mde_file_no, mde_code, mde_units,
  mde_amount, mde_remarks)
SELECT @now, @p_mde_act_user, @p_mde_file_ind, @p_mde_file_no, @p_mde_code, @p_mde_units, @p_mde_amount,
  @p_mde_remarks WHERE @p_action = 'Add';
UPDATE Matter_Est_Disbursements SET mde_act_date = @now, mde_act_user = @p_mde_act_user,
  mde_file_ind = @p_mde_file_ind, mde_file_no = @p_mde_file_no, mde_code = @p_mde_code, mde_units = @p_mde_units,
  mde_amount = @p_mde_amount, mde_remarks = @p_mde_remarks
WHERE @p_action = 'Modify' AND mde_id = @p_mde_id;
