-- Stand-in for the database procedure: reverses pay p_ehp_pay_no of bank p_ehp_bank as p_login_user: a new pay of the
-- bank (its next number) for the same employee, date and cheque, whose amounts, lines and deductions are the
-- original's negated, calculated for good at once, with the superannuation guarantee of the original taken back.
-- The pay must exist, be calculated for good and not be reversed already (error 50000 if not).
-- @p_ehp_bank varchar
-- @p_ehp_pay_no int
-- @p_login_user varchar
SELECT 'Pay ' || ifnull(@p_ehp_pay_no, '') || ' of bank ' || ifnull(@p_ehp_bank, '') || ' was not found.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_bank = @p_ehp_bank AND ehp_pay_no = @p_ehp_pay_no);
SELECT 'Pay ' || ehp_pay_no || ' of bank ' || ehp_bank || ' has not been calculated for good.' AS "@error"
FROM Earn_Hist WHERE ehp_bank = @p_ehp_bank AND ehp_pay_no = @p_ehp_pay_no AND ifnull(ehp_proc, 'N') <> 'Y';
SELECT 'Pay ' || o.ehp_pay_no || ' of bank ' || o.ehp_bank || ' was reversed by pay ' || r.ehp_pay_no || '.' AS "@error"
FROM Earn_Hist o JOIN Earn_Hist r ON r.ehp_bank = o.ehp_bank AND r.ehp_emp_no = o.ehp_emp_no AND r.ehp_pay_no <> o.ehp_pay_no
  AND r.ehp_date = o.ehp_date AND ifnull(r.ehp_chq_no, 0) = ifnull(o.ehp_chq_no, 0) AND r.ehp_gross = -o.ehp_gross AND r.ehp_tax = -o.ehp_tax
WHERE o.ehp_bank = @p_ehp_bank AND o.ehp_pay_no = @p_ehp_pay_no;
SELECT max(ehp_pay_no) + 1 AS "@new_pay_no", strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now" FROM Earn_Hist WHERE ehp_bank = @p_ehp_bank;
INSERT INTO Earn_Hist (ehp_act_date, ehp_act_usr, ehp_audit_no, ehp_bank, ehp_chq_no, ehp_chq_no1, ehp_chq_no2, ehp_chq_no3, ehp_chq_no4, ehp_date,
  ehp_date_from, ehp_date_to, ehp_ded, ehp_emp_no, ehp_etp, ehp_gross, ehp_method, ehp_nett, ehp_ord_pay, ehp_ot_pay, ehp_oth_pay, ehp_pay_no,
  ehp_proc, ehp_tax, ehp_tax_flag, ehp_weeks, ehp_ybd)
SELECT @now, @p_login_user, ehp_audit_no, ehp_bank, ehp_chq_no, ehp_chq_no1, ehp_chq_no2, ehp_chq_no3, ehp_chq_no4, ehp_date, ehp_date_from,
  ehp_date_to, -ehp_ded, ehp_emp_no, ehp_etp, -ehp_gross, ehp_method, -ehp_nett, -ehp_ord_pay, -ehp_ot_pay, -ehp_oth_pay, @new_pay_no, 'Y',
  -ehp_tax, ehp_tax_flag, ehp_weeks, ehp_ybd
FROM Earn_Hist WHERE ehp_bank = @p_ehp_bank AND ehp_pay_no = @p_ehp_pay_no;
INSERT INTO Earn_Tran_Det (etd_act_date, etd_act_usr, etd_bank, etd_gl_acct, etd_gross, etd_lv_from, etd_lv_to, etd_pay_code, etd_pay_no, etd_rate,
  etd_remarks, etd_tax_flag, etd_units)
SELECT @now, @p_login_user, etd_bank, etd_gl_acct, -etd_gross, etd_lv_from, etd_lv_to, etd_pay_code, @new_pay_no, etd_rate, etd_remarks, etd_tax_flag,
  -etd_units
FROM Earn_Tran_Det WHERE etd_bank = @p_ehp_bank AND etd_pay_no = @p_ehp_pay_no;
INSERT INTO Earn_Tran_Ded (etdd_act_date, etdd_act_user, etdd_amt, etdd_bank_no, etdd_code, etdd_pay_no, etdd_ref_no, etdd_remarks, etdd_tax_flag)
SELECT @now, @p_login_user, -etdd_amt, etdd_bank_no, etdd_code, @new_pay_no, etdd_ref_no, etdd_remarks, etdd_tax_flag
FROM Earn_Tran_Ded WHERE etdd_bank_no = @p_ehp_bank AND etdd_pay_no = @p_ehp_pay_no;
INSERT INTO Super_Reg (es_act_date, es_act_usr, es_amount, es_audit_no, es_date, es_emp_no, es_nar, es_ord_pay, es_ord_units, es_ref_no, es_type, es_ybd)
SELECT @now, @p_login_user, -es_amount, es_audit_no, es_date, es_emp_no, 'Reversal of pay ' || @p_ehp_pay_no, -es_ord_pay, -es_ord_units,
  @p_ehp_bank || '/' || @new_pay_no, es_type, es_ybd
FROM Super_Reg WHERE es_ref_no = @p_ehp_bank || '/' || @p_ehp_pay_no AND es_type = 'SG';
