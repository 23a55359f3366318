-- Stand-in for the database procedure: calculates the pay of timesheet w_ehp_pay_no of bank w_ehp_bank. Each pay item
-- and allowance earns its units at its rate (or its amount where it has no units); the gross is their total.
-- Deductions flagged 'Y' (etdd_tax_flag) come off before tax. Tax is withheld on the taxable lines (etd_tax_flag
-- other than 'N') by the employee's tax scale (Tax_Scale, em_tax_scale): for weekly earnings x (whole dollars plus
-- 99 cents, over ehp_weeks weeks) below a scale row's limit, a x - b rounded to whole dollars, for each week.
-- Returns the gross, tax, deductions and nett pay, and in w_message what the user should know (a nett below nil,
-- a missing tax scale). With w_final 'Y' the pay is settled as w_login_user: the header takes the amounts (ordinary
-- pay from the 'H' items, other pay from the allowances) and is marked processed (ehp_proc 'Y'), each line its
-- amount, and the employer's superannuation guarantee (em_er_sup percent of the ordinary pay) goes into the super
-- register (es_type 'SG'). An unknown pay, or settling a processed one, fails (error 50000).
-- @w_login_user varchar
-- @w_ehp_bank varchar
-- @w_ehp_pay_no int
-- @w_final varchar
-- @w_gross decimal OUTPUT
-- @w_calc_tax decimal OUTPUT
-- @w_deduct decimal OUTPUT
-- @w_nett decimal OUTPUT
-- @w_message varchar(1024) OUTPUT
SELECT 'Pay ' || ifnull(@w_ehp_pay_no, '') || ' of bank ' || ifnull(@w_ehp_bank, '') || ' was not found.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_bank = @w_ehp_bank AND ehp_pay_no = @w_ehp_pay_no);
SELECT 'Pay ' || ehp_pay_no || ' of bank ' || ehp_bank || ' has already been processed.' AS "@error"
FROM Earn_Hist WHERE ehp_bank = @w_ehp_bank AND ehp_pay_no = @w_ehp_pay_no AND @w_final = 'Y' AND ehp_proc = 'Y';
SELECT h.ehp_emp_no AS "@emp_no", CASE WHEN ifnull(h.ehp_weeks, 0) > 0 THEN h.ehp_weeks ELSE 1 END AS "@weeks", e.em_tax_scale AS "@scale",
  ifnull(e.em_er_sup, 0) AS "@er_sup"
FROM Earn_Hist h JOIN Employee e ON e.em_emp_no = h.ehp_emp_no WHERE h.ehp_bank = @w_ehp_bank AND h.ehp_pay_no = @w_ehp_pay_no;
CREATE TEMP TABLE IF NOT EXISTS pay_lines (etd_id int, etd_pay_code varchar, etd_tax_flag varchar, amount decimal);
DELETE FROM pay_lines;
INSERT INTO pay_lines
SELECT etd_id, etd_pay_code, etd_tax_flag,
  CASE WHEN ifnull(etd_units, 0) * ifnull(etd_rate, 0) <> 0 THEN round(etd_units * etd_rate, 2) ELSE ifnull(etd_gross, 0) END
FROM Earn_Tran_Det WHERE etd_bank = @w_ehp_bank AND etd_pay_no = @w_ehp_pay_no;
SELECT ifnull(sum(amount), 0) AS "@w_gross", ifnull(sum(CASE WHEN ifnull(etd_tax_flag, 'Y') <> 'N' THEN amount ELSE 0 END), 0) AS "@taxable",
  ifnull(sum(CASE WHEN etd_pay_code = 'H' THEN amount ELSE 0 END), 0) AS "@ord_pay", ifnull(sum(CASE WHEN etd_pay_code = 'H' THEN 0 ELSE amount END), 0) AS "@oth_pay"
FROM pay_lines;
SELECT ifnull(sum(etdd_amt), 0) AS "@w_deduct", ifnull(sum(CASE WHEN etdd_tax_flag = 'Y' THEN etdd_amt ELSE 0 END), 0) AS "@pre_tax"
FROM Earn_Tran_Ded WHERE etdd_bank_no = @w_ehp_bank AND etdd_pay_no = @w_ehp_pay_no;
SELECT CAST(max(@taxable - @pre_tax, 0) / @weeks AS int) + 0.99 AS "@weekly";
SELECT 0 AS "@w_calc_tax", 'No tax scale ' || ifnull(@scale, '') || ' for weekly earnings of ' || @weekly || '; no tax was withheld.' AS "@w_message";
SELECT max(round(ts_a * @weekly - ts_b), 0) * @weeks AS "@w_calc_tax", '' AS "@w_message"
FROM Tax_Scale WHERE ts_scale = @scale AND ts_limit > @weekly ORDER BY ts_limit LIMIT 1;
SELECT round(@w_gross - @w_calc_tax - @w_deduct, 2) AS "@w_nett";
SELECT 'Nett pay is below nil: ' || @w_nett || '.' AS "@w_message" WHERE @w_nett < 0;
UPDATE Earn_Tran_Det SET etd_gross = (SELECT amount FROM pay_lines WHERE pay_lines.etd_id = Earn_Tran_Det.etd_id)
WHERE @w_final = 'Y' AND etd_bank = @w_ehp_bank AND etd_pay_no = @w_ehp_pay_no;
UPDATE Earn_Hist SET ehp_gross = @w_gross, ehp_tax = @w_calc_tax, ehp_ded = @w_deduct, ehp_nett = @w_nett, ehp_ord_pay = @ord_pay,
  ehp_oth_pay = @oth_pay, ehp_proc = 'Y', ehp_act_usr = @w_login_user,
  ehp_ybd = ifnull(ehp_ybd, (SELECT Par_Date FROM Parameters WHERE Par_Type = 'PP' AND Par_Code = 'YB')),
  ehp_act_date = max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), strftime('%Y-%m-%d %H:%M:%S.000', ehp_act_date, '+1 second'))
WHERE @w_final = 'Y' AND ehp_bank = @w_ehp_bank AND ehp_pay_no = @w_ehp_pay_no;
INSERT INTO Super_Reg (es_act_date, es_act_usr, es_amount, es_audit_no, es_date, es_emp_no, es_nar, es_ord_pay, es_ord_units, es_ref_no, es_type, es_ybd)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @w_login_user, round(@ord_pay * @er_sup / 100, 2), 0, ehp_date, ehp_emp_no,
  'Guarantee on pay ' || ehp_pay_no, @ord_pay,
  (SELECT ifnull(sum(etd_units), 0) FROM Earn_Tran_Det WHERE etd_bank = @w_ehp_bank AND etd_pay_no = @w_ehp_pay_no AND etd_pay_code = 'H'),
  ehp_bank || '/' || ehp_pay_no, 'SG', ehp_ybd
FROM Earn_Hist WHERE @w_final = 'Y' AND @er_sup > 0 AND @ord_pay > 0 AND ehp_bank = @w_ehp_bank AND ehp_pay_no = @w_ehp_pay_no;
