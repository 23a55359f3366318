-- Stand-in for the database procedure: checks the header of a timesheet before it is searched for (w_action 'S' or
-- 'SEARCH') or saved (any other action). A pay number of 0 gets the bank's next one (w_pay_no, returned). w_message
-- returns the first problem found, or null when there is none: an unknown employee, one terminated before the pay
-- date (unless it is a termination payment, w_etp 'Y', which needs a terminated employee), a searched pay that the
-- bank lacks, a pay of another employee, a cheque number (method 'C') that another pay of the bank already has.
-- @w_action varchar
-- @w_bank_no varchar
-- @w_pay_no int OUTPUT
-- @w_emp_no varchar
-- @w_date datetime
-- @w_method varchar
-- @w_chq_no int
-- @w_message varchar(128) OUTPUT
-- @w_etp varchar = 'N'
SELECT NULL AS "@w_message";
SELECT ifnull((SELECT max(ehp_pay_no) FROM Earn_Hist WHERE ehp_bank = @w_bank_no), 0) + 1 AS "@w_pay_no" WHERE ifnull(@w_pay_no, 0) = 0;
SELECT 'Employee ' || ifnull(@w_emp_no, '') || ' does not exist.' AS "@w_message"
WHERE NOT EXISTS (SELECT 1 FROM Employee WHERE em_emp_no = @w_emp_no);
SELECT 'Employee ' || em_emp_no || ' was terminated on ' || strftime('%d/%m/%Y', em_term_da) || '.' AS "@w_message"
FROM Employee WHERE @w_message IS NULL AND em_emp_no = @w_emp_no AND ifnull(@w_etp, 'N') <> 'Y' AND em_term_da < @w_date;
SELECT 'Employee ' || em_emp_no || ' has not been terminated.' AS "@w_message"
FROM Employee WHERE @w_message IS NULL AND em_emp_no = @w_emp_no AND @w_etp = 'Y' AND em_term_da IS NULL;
SELECT 'Pay ' || @w_pay_no || ' does not exist in bank ' || ifnull(@w_bank_no, '') || '.' AS "@w_message"
WHERE @w_message IS NULL AND upper(ifnull(@w_action, '')) IN ('S', 'SEARCH')
  AND NOT EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_bank = @w_bank_no AND ehp_pay_no = @w_pay_no);
SELECT 'Pay ' || ehp_pay_no || ' of bank ' || ehp_bank || ' belongs to employee ' || ehp_emp_no || '.' AS "@w_message"
FROM Earn_Hist WHERE @w_message IS NULL AND ehp_bank = @w_bank_no AND ehp_pay_no = @w_pay_no AND ehp_emp_no <> @w_emp_no;
SELECT 'Cheque ' || @w_chq_no || ' has already been used for pay ' || ehp_pay_no || '.' AS "@w_message"
FROM Earn_Hist WHERE @w_message IS NULL AND @w_method = 'C' AND ifnull(@w_chq_no, 0) > 0 AND ehp_bank = @w_bank_no AND ehp_chq_no = @w_chq_no
  AND ehp_pay_no <> @w_pay_no;
