-- Stand-in for the database procedure: the notes of a type (e.g. budget notes) on a key (the account) for a year and
-- period (0: every period).
-- @p_type varchar
-- @p_key varchar
-- @p_ybd datetime
-- @p_pno int
SELECT * FROM BudgetNotes WHERE pn_type = @p_type AND pn_code = @p_key AND date(pn_ybd) = date(@p_ybd)
  AND (@p_pno = 0 OR CAST(pn_pno AS int) = @p_pno)
ORDER BY CAST(pn_pno AS int), pn_id;
