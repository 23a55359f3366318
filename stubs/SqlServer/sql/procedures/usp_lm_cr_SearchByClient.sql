-- Stand-in for the database procedure: a client's revenue records, newest year and period first, at most p_max_records.
-- @p_client_no varchar
-- @p_max_records int
SELECT * FROM Client_Revenue WHERE cr_client_no = @p_client_no ORDER BY cr_ybd DESC, cr_pno DESC, cr_id DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
