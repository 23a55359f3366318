-- Stand-in for the database procedure: the Security records of type p_sec_type, by user and program.
-- @p_sec_type varchar
SELECT * FROM Security WHERE sec_type = @p_sec_type ORDER BY sec_user_id, sec_program, sec_ID;
