-- Stand-in for the database procedure: the transit register entries received between two dates, inclusive
-- (at most p_max_records; 0 no limit).
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_max_records int = 0
SELECT * FROM Transit_Reg WHERE cmt_date_rec >= @p_date_from AND cmt_date_rec <= @p_date_to ORDER BY cmt_date_rec, cmt_id
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;
