-- Stand-in for the database procedure: deletes an unpaid trust requisition if its action date is still the one read
-- (error 50000 if not, or when it has been paid).
-- @p_action varchar
-- @p_tr_act_date datetime
-- @p_tr_act_user varchar
-- @p_tr_voucher_no int
SELECT 'The requisition was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Requisition WHERE tr_voucher_no = @p_tr_voucher_no AND tr_act_date = @p_tr_act_date);
SELECT 'Requisition ' || tr_voucher_no || ' has been paid.' AS "@error" FROM Requisition WHERE tr_voucher_no = @p_tr_voucher_no AND tr_pay_date IS NOT NULL;
DELETE FROM Requisition WHERE tr_voucher_no = @p_tr_voucher_no;
