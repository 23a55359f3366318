-- Stand-in for the database procedure: marks an unpaid voucher released from payment runs, if its action date is
-- still the
-- one read (error 50000 if not).
-- @p_csp_id int
-- @p_csp_act_date datetime
-- @p_csp_act_usr varchar
SELECT 'The voucher was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Voucher WHERE csp_id = @p_csp_id AND csp_act_date = @p_csp_act_date);
SELECT 'Voucher ' || csp_voucher || ' has been paid.' AS "@error" FROM Voucher WHERE csp_id = @p_csp_id AND csp_chq_no <> 0;
UPDATE Voucher SET csp_hold = 'N', csp_act_usr = @p_csp_act_usr, csp_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE csp_id = @p_csp_id;
