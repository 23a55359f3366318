-- Stand-in for the database procedure: saves an instalment arrangement for a matter's bill (which must exist).
-- p_action 'ADD' inserts it (one per bill); 'UPDATE' updates the arrangement of p_ins_id if its action date is still
-- the one read (error 50000 if not). Each save is recorded in the audit trail (AuditTrail, table Installment, keyed
-- by matter as usp_ma_ins_Audit reads it).
-- @p_action varchar
-- @p_ins_act_date datetime
-- @p_ins_act_user varchar
-- @p_ins_dd_reference varchar
-- @p_ins_first_installment decimal
-- @p_ins_id int
-- @p_ins_ins_bf decimal
-- @p_ins_installment decimal
-- @p_ins_last_pay_date datetime
-- @p_ins_matter int
-- @p_ins_ref_no varchar
-- @p_ins_remarks varchar
-- @p_ins_repayments int
-- @p_ins_start_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Bill ' || ifnull(@p_ins_ref_no, '') || ' of matter ' || @p_ins_matter || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM OpenItem WHERE moi_matter = @p_ins_matter AND moi_ref_no = @p_ins_ref_no);
SELECT 'Bill ' || @p_ins_ref_no || ' is already paid by instalments.' AS "@error"
WHERE @p_action = 'ADD' AND EXISTS (SELECT 1 FROM Installment WHERE ins_matter = @p_ins_matter AND ins_ref_no = @p_ins_ref_no);
SELECT 'The instalment arrangement was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'ADD' AND NOT EXISTS (SELECT 1 FROM Installment WHERE ins_ID = @p_ins_id AND ins_act_date = @p_ins_act_date);
INSERT INTO Installment (ins_act_date, ins_act_user, ins_dd_reference, ins_first_installment, ins_ins_bf, ins_installment, ins_last_pay_date,
  ins_matter, ins_ref_no, ins_remarks, ins_repayments, ins_start_date)
SELECT @now, @p_ins_act_user, @p_ins_dd_reference, @p_ins_first_installment, @p_ins_ins_bf, @p_ins_installment, @p_ins_last_pay_date,
  @p_ins_matter, @p_ins_ref_no, @p_ins_remarks, @p_ins_repayments, @p_ins_start_date
WHERE @p_action = 'ADD';
UPDATE Installment SET ins_act_date = @now, ins_act_user = @p_ins_act_user, ins_dd_reference = @p_ins_dd_reference,
  ins_first_installment = @p_ins_first_installment, ins_ins_bf = @p_ins_ins_bf, ins_installment = @p_ins_installment,
  ins_last_pay_date = @p_ins_last_pay_date, ins_remarks = @p_ins_remarks, ins_repayments = @p_ins_repayments, ins_start_date = @p_ins_start_date
WHERE @p_action <> 'ADD' AND ins_ID = @p_ins_id;
INSERT INTO AuditTrail (at_table, at_id, at_key, at_date, at_user, at_action, at_field, at_old_value, at_new_value)
SELECT 'Installment', ins_ID, CAST(ins_matter AS text), @now, @p_ins_act_user, @p_action, 'ins_installment', NULL, ins_installment
FROM Installment WHERE ins_act_date = @now
  AND (CASE WHEN @p_action = 'ADD' THEN ins_matter = @p_ins_matter AND ins_ref_no = @p_ins_ref_no ELSE ins_ID = @p_ins_id END);
