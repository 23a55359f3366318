-- Stand-in for the database procedure: the aged debtors of author p_cma_ppl: the bills still owing (OpenItem, balance
-- not 0) on the matters they are responsible for (cma_ppl), raised by the end of period p_pno (periods are months) of
-- the financial year beginning p_ybd; one row per matter with its description and client, aged by bill date as at
-- that day: current (under 30 days), 30, 60 and 90 days and over, and the total.
-- @p_cma_ppl varchar
-- @p_ybd datetime
-- @p_pno int
SELECT julianday(date(@p_ybd, '+' || @p_pno || ' months', '-1 day')) AS "@asat";
SELECT m.cma_matter, m.cma_desc, m.cma_client,
  round(sum(CASE WHEN @asat - julianday(date(o.moi_date)) < 30 THEN o.moi_balance ELSE 0 END), 2) AS current_balance,
  round(sum(CASE WHEN @asat - julianday(date(o.moi_date)) >= 30 AND @asat - julianday(date(o.moi_date)) < 60 THEN o.moi_balance ELSE 0 END), 2) AS days_30,
  round(sum(CASE WHEN @asat - julianday(date(o.moi_date)) >= 60 AND @asat - julianday(date(o.moi_date)) < 90 THEN o.moi_balance ELSE 0 END), 2) AS days_60,
  round(sum(CASE WHEN @asat - julianday(date(o.moi_date)) >= 90 THEN o.moi_balance ELSE 0 END), 2) AS days_90,
  round(sum(o.moi_balance), 2) AS total
FROM OpenItem o JOIN Matter m ON m.cma_matter = o.moi_matter
WHERE m.cma_ppl = @p_cma_ppl AND ifnull(o.moi_balance, 0) <> 0 AND julianday(date(o.moi_date)) <= @asat
GROUP BY m.cma_matter, m.cma_desc, m.cma_client ORDER BY m.cma_matter;
