-- Stand-in for the database procedure: gives pay w_recid (Earn_Hist.ehp_id), paid by cheque, the cheque number w_new_no
-- as w_login_user. The pay must exist and be paid by cheque, and no pay of another employee in its bank may have that
-- number (error 50000 if not).
-- @w_login_user varchar
-- @w_new_no int
-- @w_recid int
SELECT 'Pay record ' || ifnull(@w_recid, '') || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_id = @w_recid);
SELECT 'Pay ' || ehp_pay_no || ' of bank ' || ehp_bank || ' is not paid by cheque.' AS "@error"
FROM Earn_Hist WHERE ehp_id = @w_recid AND ifnull(ehp_method, '') <> 'C';
SELECT 'Cheque ' || @w_new_no || ' has already been used for pay ' || o.ehp_pay_no || '.' AS "@error"
FROM Earn_Hist p JOIN Earn_Hist o ON o.ehp_bank = p.ehp_bank AND o.ehp_chq_no = @w_new_no AND o.ehp_id <> p.ehp_id AND o.ehp_emp_no <> p.ehp_emp_no
WHERE p.ehp_id = @w_recid;
UPDATE Earn_Hist SET ehp_chq_no = @w_new_no, ehp_act_usr = @w_login_user,
  ehp_act_date = max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), strftime('%Y-%m-%d %H:%M:%S.000', ehp_act_date, '+1 second'))
WHERE ehp_id = @w_recid;
