-- Stand-in for the database procedure: the Security records of user p_sec_user_id, with its default user (the
-- sec_program of its type '1' record, '' when none) in sec_def_user; with p_follow_default_to_user 1 the records
-- of that default user follow the user's own.
-- @p_sec_user_id varchar
-- @p_follow_default_to_user bit = 0
SELECT sec_ID, sec_act_date, sec_act_user, sec_enquiry, sec_label, sec_program, sec_type, sec_user_id,
  ifnull((SELECT sec_program FROM Security WHERE sec_user_id = @p_sec_user_id AND sec_type = '1'), '') AS sec_def_user
FROM Security
WHERE sec_user_id = @p_sec_user_id
   OR (@p_follow_default_to_user = 1
       AND sec_user_id = (SELECT sec_program FROM Security WHERE sec_user_id = @p_sec_user_id AND sec_type = '1'))
ORDER BY sec_user_id <> @p_sec_user_id, sec_type, sec_program, sec_ID;
