-- Stand-in for the database procedure: the folios kept for an archived matter, newest first, at most
-- p_max_records.
-- @p_matter int
-- @p_max_records int
SELECT * FROM Matter_Folios WHERE mfo_matter = @p_matter ORDER BY mfo_date_crt DESC, Folio_No DESC LIMIT @p_max_records;
