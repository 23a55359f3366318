-- Stand-in for the database procedure: the tech library items due for review between two dates, the earliest
-- first, at most p_max_records (0: all).
-- @p_review_datef datetime
-- @p_review_datet datetime
-- @p_max_records int
SELECT * FROM Tech_Library WHERE date(tl_review_date) BETWEEN date(@p_review_datef) AND date(@p_review_datet)
ORDER BY tl_review_date, Item_No
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
