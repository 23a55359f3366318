-- Stand-in for the database procedure: a matter's folios whose document date (lfo_date_crt) lies from p_date_from to
-- p_date_to, by that date; p_max_records 0 gives all.
-- @p_lfo_matter int
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_max_records int
SELECT * FROM ls_Folios
WHERE lfo_matter = @p_lfo_matter AND lfo_date_crt >= @p_date_from AND lfo_date_crt <= @p_date_to
ORDER BY lfo_date_crt, lfo_document_no, folio_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
