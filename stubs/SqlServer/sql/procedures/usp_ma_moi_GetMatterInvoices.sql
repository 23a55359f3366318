-- Stand-in for the database procedure: all the bills of a matter, latest first (at most p_max_records; 0 no limit).
-- @p_moi_matter int
-- @p_max_records int = 0
SELECT * FROM OpenItem WHERE moi_matter = @p_moi_matter ORDER BY moi_date DESC, moi_id DESC
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;
