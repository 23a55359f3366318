-- Stand-in for the database procedure: the transit register entries received and not yet forwarded (no paid
-- date), oldest first (at most p_max_records; 0 no limit).
-- @p_max_records int = 0
SELECT * FROM Transit_Reg WHERE cmt_date_pd IS NULL ORDER BY cmt_date_rec, cmt_id
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;
