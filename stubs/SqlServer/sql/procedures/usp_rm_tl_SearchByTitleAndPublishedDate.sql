-- Stand-in for the database procedure: the tech library items whose title holds every word of p_search, dated
-- (tl_date_op) between the two dates (a null date leaves that side open), at most p_max_records (0: all).
-- @p_search varchar
-- @p_max_records int
-- @p_date_from datetime
-- @p_date_to datetime
SELECT * FROM Tech_Library
WHERE dbo.fn_rm_has_words(tl_desc7, @p_search)
  AND (@p_date_from IS NULL OR date(tl_date_op) >= date(@p_date_from)) AND (@p_date_to IS NULL OR date(tl_date_op) <= date(@p_date_to))
ORDER BY tl_date_op DESC, Item_No
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
