-- Stand-in for the database procedure: the diary appointments of the officers of work unit w_workUnit (their office,
-- re_office), from p_di_date on (on that day only when p_day is 'Y'), in time order; p_max_records 0 gives all.
-- @w_workUnit varchar
-- @p_di_date datetime
-- @p_day varchar
-- @p_max_records int
SELECT * FROM Diary
WHERE upper(di_officer) IN (SELECT upper(re_res_no) FROM Resources WHERE re_office = @w_workUnit)
  AND di_date >= date(@p_di_date) AND (@p_day <> 'Y' OR di_date < date(@p_di_date, '+1 day'))
ORDER BY di_date, di_ID
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
