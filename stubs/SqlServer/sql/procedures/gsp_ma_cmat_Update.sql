-- Stand-in for the database procedure: saves one attendance (a person invited to a matter, MatterManager and
-- MatterPartyManager). p_action 'Add' inserts it unless the person is already invited to the matter,
-- 'Modify' updates p_cmat_id if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_cmat_act_date datetime
-- @p_cmat_act_user varchar
-- @p_cmat_id int
-- @p_cmat_matter int
-- @p_cmat_person varchar
-- @p_cmat_remarks varchar
-- @p_cmat_status varchar
-- @p_cmat_status_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The attendance was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Matter_Attendances WHERE cmat_id = @p_cmat_id AND cmat_act_date = @p_cmat_act_date);
INSERT INTO Matter_Attendances (cmat_act_date, cmat_act_user, cmat_matter, cmat_person, cmat_remarks, cmat_status, cmat_status_date)
SELECT @now, @p_cmat_act_user, @p_cmat_matter, @p_cmat_person, @p_cmat_remarks, @p_cmat_status, @p_cmat_status_date
WHERE @p_action = 'Add' AND NOT EXISTS (SELECT 1 FROM Matter_Attendances WHERE cmat_matter = @p_cmat_matter AND cmat_person = @p_cmat_person);
UPDATE Matter_Attendances SET cmat_act_date = @now, cmat_act_user = @p_cmat_act_user, cmat_matter = @p_cmat_matter, cmat_person = @p_cmat_person,
  cmat_remarks = @p_cmat_remarks, cmat_status = @p_cmat_status, cmat_status_date = @p_cmat_status_date
WHERE @p_action = 'Modify' AND cmat_id = @p_cmat_id;
