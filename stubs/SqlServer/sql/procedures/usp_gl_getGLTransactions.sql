-- Stand-in for the database procedure: the GL transactions of an account for a year (p_ybd) and its periods p_period_from
-- to p_period_to, from p_tran_date on where given, in date order. p_archive_ind 'Y' asks for a past year's archive,
-- which this database keeps in the same table.
-- @p_archive_ind varchar
-- @p_acct_no varchar
-- @p_tran_date datetime
-- @p_ybd datetime
-- @p_period_from int
-- @p_period_to int
-- @p_max_records int
SELECT * FROM gl_history
WHERE glf_acct_no = @p_acct_no AND date(glf_ybd) = date(@p_ybd) AND glf_pno BETWEEN @p_period_from AND @p_period_to
  AND (@p_tran_date IS NULL OR glf_date >= @p_tran_date)
ORDER BY glf_date, glf_ID LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
