-- Stand-in for the database procedure: the termination payment details of pay p_etp_pay_no of bank p_etp_bank
-- (EmployeeEarningsDataSet.EarningsTermination).
-- @p_etp_bank varchar
-- @p_etp_pay_no int
SELECT etp_id, etp_act_date, etp_act_user, etp_bank, etp_death_benefit, etp_death_benefit_type, etp_part_earlier_year, etp_pay_no,
  etp_transitional
FROM Earn_Termination WHERE etp_bank = @p_etp_bank AND etp_pay_no = @p_etp_pay_no ORDER BY etp_id;
