-- Stand-in for the database procedure: 1 when employee p_ehp_emp_no, paid as a death beneficiary (employment basis
-- code p_emp_basis_code 'D'), has pays in the current payroll year (Parameters PP/YB) other than termination payments
-- (ehp_etp 'Y'), else 0.
-- @p_ehp_emp_no varchar
-- @p_emp_basis_code varchar
SELECT CASE WHEN @p_emp_basis_code = 'D' AND EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_emp_no = @p_ehp_emp_no AND ifnull(ehp_etp, 'N') <> 'Y'
    AND ehp_ybd = (SELECT Par_Date FROM Parameters WHERE Par_Type = 'PP' AND Par_Code = 'YB')) THEN 1 ELSE 0 END AS has_non_etp_earnings;
