-- Stand-in for the database procedure: the diary appointments of matter p_di_matter, from p_di_date on (on that day
-- only when p_day is 'Y'), in time order; p_max_records 0 gives all.
-- @p_di_matter int
-- @p_di_date datetime
-- @p_day varchar
-- @p_max_records int
SELECT * FROM Diary
WHERE di_matter = @p_di_matter
  AND di_date >= date(@p_di_date) AND (@p_day <> 'Y' OR di_date < date(@p_di_date, '+1 day'))
ORDER BY di_date, di_ID
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
