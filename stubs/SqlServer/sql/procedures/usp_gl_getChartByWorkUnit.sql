-- Stand-in for the database procedure: the accounts of a company (empty: all) whose work unit starts with the one given.
-- @p_gl_co varchar
-- @p_gl_work_unit varchar
-- @p_max_records int
SELECT * FROM Chart WHERE (ifnull(@p_gl_co, '') = '' OR gl_co = @p_gl_co) AND gl_work_unit LIKE ifnull(@p_gl_work_unit, '') || '%'
ORDER BY gl_work_unit, gl_acct_no LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
