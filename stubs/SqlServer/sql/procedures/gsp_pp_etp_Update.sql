-- Stand-in for the database procedure: saves the termination payment details of pay p_etp_pay_no of bank p_etp_bank
-- (death benefit and its type, part from an earlier year, transitional). p_action 'Add' inserts them (the pay must
-- exist), 'Modify' updates p_etp_id if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_etp_act_date datetime
-- @p_etp_act_user varchar
-- @p_etp_bank varchar
-- @p_etp_death_benefit varchar
-- @p_etp_death_benefit_type varchar
-- @p_etp_id int
-- @p_etp_part_earlier_year varchar
-- @p_etp_pay_no int
-- @p_etp_transitional varchar
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', etp_act_date, '+1 second') FROM Earn_Termination WHERE etp_id = @p_etp_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'Pay ' || ifnull(@p_etp_pay_no, '') || ' of bank ' || ifnull(@p_etp_bank, '') || ' was not found.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_bank = @p_etp_bank AND ehp_pay_no = @p_etp_pay_no);
SELECT 'The termination payment was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Earn_Termination WHERE etp_id = @p_etp_id AND etp_act_date = @p_etp_act_date);
INSERT INTO Earn_Termination (etp_act_date, etp_act_user, etp_bank, etp_death_benefit, etp_death_benefit_type, etp_part_earlier_year, etp_pay_no,
  etp_transitional)
SELECT @now, @p_etp_act_user, @p_etp_bank, @p_etp_death_benefit, @p_etp_death_benefit_type, @p_etp_part_earlier_year, @p_etp_pay_no, @p_etp_transitional
WHERE @p_action = 'Add';
UPDATE Earn_Termination SET etp_act_date = @now, etp_act_user = @p_etp_act_user, etp_death_benefit = @p_etp_death_benefit,
  etp_death_benefit_type = @p_etp_death_benefit_type, etp_part_earlier_year = @p_etp_part_earlier_year, etp_transitional = @p_etp_transitional
WHERE @p_action = 'Modify' AND etp_id = @p_etp_id;
