-- Stand-in for the database procedure: the SolriVex user whose Windows login (Security type '0', sec_program) is
-- p_os_user, compared without case; error 50000 "... is not authorised ..." when no user has it.
-- @p_os_user varchar
SELECT 'Windows user ' || @p_os_user || ' is not authorised to use SolriVex.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Security WHERE sec_type = '0' AND lower(sec_program) = lower(@p_os_user));
SELECT sec_user_id FROM Security WHERE sec_type = '0' AND lower(sec_program) = lower(@p_os_user) ORDER BY sec_ID LIMIT 1;
