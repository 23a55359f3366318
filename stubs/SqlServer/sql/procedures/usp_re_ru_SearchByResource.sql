-- Stand-in for the database procedure: the unavailability of resource p_ru_res_no, newest first.
-- @p_ru_res_no varchar
SELECT * FROM Resource_Unavailability WHERE ru_res_no = @p_ru_res_no ORDER BY ru_date_from DESC, ru_ID DESC;
